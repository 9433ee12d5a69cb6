/*
 * Builds a multipart/form-data POST from text fields and files, streams it to a URL
 * asynchronously, and returns the reply either as text or as a downloaded temp file. AddField and
 * AddFile fill _fields and _files. SendPost precomputes each part's header bytes and the exact
 * body length, then begins getting the request stream. WriteToStreamCallback writes fields, then
 * files, then the trailer, and begins getting the response; ReadHttpResponseCallback reads that
 * response and calls the complete handler. Both callbacks share one AsyncWriteData, and _posting
 * blocks a second SendPost on the same instance until the response has been handled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net;
using System.Text;

namespace CyroRix.Net
{
    public class WWWForm
    {
        /// <summary>
        /// Each field part is this header followed directly by its value; the boundary written
        /// before it supplies the leading line break.
        /// </summary>
        private const string FieldHeaderFormat = "Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}";
        /// <summary>
        /// A file part's header ends with the blank line, and the raw bytes of the file follow it.
        /// </summary>
        private const string FileHeaderFormat = "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: {2}\r\n\r\n";

        /// <summary>
        /// Write reports progress during file upload, Read reports it around the request and during
        /// a download, and None reports neither; the final "Done" at 1 is reported whatever the
        /// kind.
        /// </summary>
        public enum ProgressKind
        {
            None,
            Write,
            Read
        }

        public delegate void WWWFormPostProgressHandler(float percent, string message);
        public delegate void WWWFormPostCompleteHandler(WWWFormPostResponse response);

        /// <summary>
        /// Fields are written in the dictionary's enumeration order and files in the order they
        /// were added; a file's index in _files gives its part name, file0, file1 and so on.
        /// </summary>
        private readonly Dictionary<string, string> _fields = new Dictionary<string, string>();
        private readonly List<string> _files = new List<string>();

        /// <summary>
        /// Quick and familiar syntax for adding fields to the data to send to the server
        /// </summary>
        public void AddField(string key, string value)
        {
            // Keys must be unique: a repeated key throws instead of overwriting the earlier value.
            if (_fields.ContainsKey(key))
            {
                throw new InvalidOperationException(string.Format("Field {0} already exists with value {1}", key, _fields[key]));
            }
            _fields[key] = value;
        }

        /// <summary>
        /// Adds a file to upload with the form
        /// </summary>
        public void AddFile(string absFilePath)
        {
            _files.Add(absFilePath);
        }

        private bool _posting = false;

        /// <summary>
        /// State shared by both asynchronous callbacks: the precomputed bytes, the request, the
        /// caller's handlers and argument, and any error text from writing.
        /// </summary>
        class AsyncWriteData
        {
            internal byte[] BoundaryBytes;
            internal byte[] Trailer;
            internal WebRequest Request;
            internal IEnumerable<byte[]> CalculatedFields;
            internal byte[][] CalculatedFileHeaders;

            internal string Error;
            internal object CallerArg;
            internal ProgressKind ProgressMethod;
            internal WWWFormPostProgressHandler ProgressHandler;
            internal WWWFormPostCompleteHandler CompleteHandler;
        }

        public void SendPost(string url, WWWFormPostCompleteHandler completeHandler, object arg = null, WWWFormPostProgressHandler progressHandler = null, ProgressKind progressMethod = ProgressKind.None)
        {
            // The flag is cleared only at the end of ReadHttpResponseCallback, so a second call
            // made before the response has been handled throws.
            if (_posting)
            {
                throw new InvalidOperationException("Multiple calls unsupported");
            }
            _posting = true;

            // The boundary is a run of dashes plus the current tick count in hex, so it changes
            // with each call; each delimiter is that text with CRLF and two dashes in front, and
            // the trailer adds two more dashes at the end.
            string boundaryText = "---------------------------" + DateTime.Now.Ticks.ToString("x");
            byte[] boundary = Encoding.ASCII.GetBytes("\r\n--" + boundaryText + "\r\n");
            byte[] trailer = Encoding.ASCII.GetBytes("\r\n--" + boundaryText + "--\r\n");

            // fields is a lazy query, so its bytes are rebuilt from _fields each time it is
            // enumerated: once for the length below and again while writing. The file headers are
            // materialised into an array so they can be indexed by file position.
            var fields = _fields.Select(kvp => System.Text.Encoding.UTF8.GetBytes(string.Format(FieldHeaderFormat, kvp.Key, kvp.Value)));
            var fileHeaders = _files.Select((f, i) => System.Text.Encoding.UTF8.GetBytes(string.Format(FileHeaderFormat, "file" + i, Path.GetFileName(f), "application/octet-stream"))).ToArray();

            // ContentLength must equal exactly the bytes written later. Example: a 48-byte
            // delimiter, a 60-byte field part, a 120-byte file header, a 1000-byte file and a
            // 50-byte trailer give 48+60+48+120+1000+50 = 1326.
            long length = 0;
            foreach (var field in fields)
            {
                length += boundary.Length + field.Length;
            }
            foreach (var header in fileHeaders)
            {
                length += boundary.Length + header.Length;
            }
            foreach (var file in _files)
            {
                // Each file's size is read now, so a missing file throws here, synchronously, out
                // of SendPost.
                length += new FileInfo(file).Length;
            }
            length += trailer.Length;

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "multipart/form-data; boundary=" + boundaryText;
            request.KeepAlive = false;
            request.Credentials = CredentialCache.DefaultCredentials;
            // With write-stream buffering off and HTTP/1.0, which has no chunked encoding, the
            // precomputed ContentLength is what lets the body stream out as it is written.
            request.ContentLength = length;
            request.ProtocolVersion = HttpVersion.Version10;
            request.AllowWriteStreamBuffering = false;
            request.ServicePoint.ConnectionLimit = 24;

            // Only posts that include files get the ten-minute request and read/write timeouts;
            // posts with only fields keep the defaults.
            if (_files.Count != 0)
            {
                request.AllowWriteStreamBuffering = false;
                // Ten minutes for file uploads
                request.Timeout = 10 * 60 * 1000;
                request.ReadWriteTimeout = 10 * 60 * 1000;
            }

            AsyncWriteData data = new AsyncWriteData
            {
                BoundaryBytes = boundary,
                Trailer = trailer,
                Request = request,
                CalculatedFields = fields,
                CalculatedFileHeaders = fileHeaders,

                CallerArg = arg,
                ProgressMethod = progressMethod,
                ProgressHandler = progressHandler,
                CompleteHandler = completeHandler
            };

            // SendPost returns here; the rest runs in callbacks on I/O threads, with data as the
            // shared state.
            request.BeginGetRequestStream(WriteToStreamCallback, data);
        }

        private void WriteToStreamCallback(IAsyncResult asynchronousResult)
        {
            AsyncWriteData args = asynchronousResult.AsyncState as AsyncWriteData;
            try
            {
                // In Read mode the write phase reports 0, so progress stays empty until a download
                // starts.
                if (args.ProgressMethod == ProgressKind.Read && args.ProgressHandler != null)
                {
                    args.ProgressHandler(0, "Creating POST");
                }

                // offset counts every byte written so far, headers included, and is the numerator
                // of Write-mode progress.
                int offset = 0;
                using (Stream requestStream = args.Request.EndGetRequestStream(asynchronousResult))
                {
                    if (requestStream.CanTimeout)
                    {
                        requestStream.ReadTimeout = 10 * 60 * 1000;
                        requestStream.WriteTimeout = 10 * 60 * 1000;
                    }

                    foreach (byte[] field in args.CalculatedFields)
                    {
                        requestStream.Write(args.BoundaryBytes, 0, args.BoundaryBytes.Length);
                        offset += args.BoundaryBytes.Length;

                        requestStream.Write(field, 0, field.Length);
                        offset += field.Length;
                    }

                    // Positions in _files and CalculatedFileHeaders line up because both were
                    // built from _files in the same order.
                    for (int i = 0; i < _files.Count; i++)
                    {
                        string filePath = _files[i];
                        byte[] headerBytes = args.CalculatedFileHeaders[i];
                        requestStream.Write(args.BoundaryBytes, 0, args.BoundaryBytes.Length);
                        offset += args.BoundaryBytes.Length;

                        requestStream.Write(headerBytes, 0, headerBytes.Length);
                        offset += headerBytes.Length;

                        using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                        {
                            byte[] fileBuffer = new byte[4096];
                            int fileReadInt;
                            // Files are copied in 4096-byte chunks, with a flush after each.
                            // Example: with ContentLength 1,000,000 and 300 bytes of parts already
                            // written, the first full chunk reports 4396 / 1000000 ≈ 0.0044.
                            while ((fileReadInt = fs.Read(fileBuffer, 0, fileBuffer.Length)) != 0)
                            {
                                requestStream.Write(fileBuffer, 0, fileReadInt);
                                offset += fileReadInt;
                                requestStream.Flush();
                                if (args.ProgressMethod == ProgressKind.Write && args.ProgressHandler != null)
                                {
                                    args.ProgressHandler(((float)offset) / args.Request.ContentLength, string.Format("Uploading File {0}/{1}", i, _files.Count));
                                }
                            }
                        }
                    }

                    requestStream.Write(args.Trailer, 0, args.Trailer.Length);
                    offset += args.Trailer.Length;

                    requestStream.Flush();

                    if (args.ProgressMethod == ProgressKind.Write && args.ProgressHandler != null)
                    {
                        // 0.99 rather than 1 marks that the body is sent but the reply is still
                        // pending.
                        args.ProgressHandler(0.99f, "Waiting for Response");
                    }
                }
            }
            catch (Exception ex)
            {
                // A write failure is only recorded here; the code below turns it into a Failure
                // response instead of requesting the reply.
                args.Error = string.Format("Exception in WWWForm Request: {0}", ex);
            }

            if (string.IsNullOrEmpty(args.Error))
            {
                if (args.ProgressMethod == ProgressKind.Read && args.ProgressHandler != null)
                {
                    args.ProgressHandler(0, "Waiting for Response...");
                }

                // The same state object moves on to the response callback.
                args.Request.BeginGetResponse(ReadHttpResponseCallback, args);
            }
            else
            {
                if (args.CompleteHandler != null)
                {
                    args.CompleteHandler(new WWWFormPostResponse
                    {
                        Result = ResponseType.Failure,
                        Arg = args.CallerArg,
                        Response = args.Error
                    });
                }
            }
        }

        private void ReadHttpResponseCallback(IAsyncResult asynchronousResult)
        {
            AsyncWriteData args = asynchronousResult.AsyncState as AsyncWriteData;
            WWWFormPostResponse response = new WWWFormPostResponse
            {
                Result = ResponseType.Success,
                Arg = args.CallerArg
            };

            try
            {
                // Handle response and return results
                using (WebResponse webResponse = args.Request.EndGetResponse(asynchronousResult))
                {
                    // Only these two content types, compared as whole strings, are saved to a
                    // file; any other type is read as text into Response.
                    if (webResponse.ContentType == "application/octet-stream" || webResponse.ContentType == "application/zip")
                    {
                        try
                        {
                            // Get ContentDisposition, if not found use GetFileName on the Uri
                            string filename;
                            string contentDisposition = webResponse.Headers["Content-Disposition"];
                            if (string.IsNullOrEmpty(contentDisposition))
                            {
                                // Content-Disposition not set
                                filename = Path.GetFileName(webResponse.ResponseUri.OriginalString);
                            }
                            else
                            {
                                // Content-Disposition header present, create object
                                ContentDisposition contentDispositionObject = new ContentDisposition(contentDisposition);
                                // GetFileName drops any directory part, keeping the saved file
                                // inside the temp folder; without a filename the Uri's is used.
                                filename = Path.GetFileName(contentDispositionObject.Filename ?? webResponse.ResponseUri.OriginalString);
                            }

                            // Use the system temp directory and return the full path
                            string fullFilePath = Path.Combine(Path.GetTempPath(), filename);

                            // Download file
                            int byteReadCount = 0;
                            using (Stream responseStream = webResponse.GetResponseStream())
                            {
                                using (BinaryReader reader = new BinaryReader(responseStream))
                                {
                                    // File.Create replaces any earlier file of the same name in
                                    // the temp folder.
                                    using (FileStream writer = File.Create(fullFilePath))
                                    {
                                        byte[] readBuffer = new byte[4096];
                                        int bytesRead;
                                        while ((bytesRead = reader.Read(readBuffer, 0, readBuffer.Length)) != 0)
                                        {
                                            writer.Write(readBuffer, 0, bytesRead);
                                            byteReadCount += bytesRead;
                                            if (args.ProgressMethod == ProgressKind.Read && args.ProgressHandler != null)
                                            {
                                                // ContentLength is -1 when the server sends no
                                                // length; the ratio is then reported as 0.
                                                args.ProgressHandler(webResponse.ContentLength > 0 ? ((float)byteReadCount) / webResponse.ContentLength : 0, "Downloading...");
                                            }
                                        }
                                    }
                                }
                            }

                            if (args.ProgressMethod == ProgressKind.Read && args.ProgressHandler != null)
                            {
                                args.ProgressHandler(1, "Done");
                            }

                            // Fill response
                            response.Result = ResponseType.File;
                            response.Response = fullFilePath;
                        }
                        catch (Exception ex)
                        {
                            // A failure while naming or saving the file, such as a
                            // Content-Disposition value that the parser rejects, becomes a Failure
                            // result carrying the exception message.
                            response.Result = ResponseType.Failure;
                            response.Response = ex.Message;
                        }
                    }
                    else
                    {
                        // Without an explicit encoding, StreamReader decodes as UTF-8 unless a
                        // byte order mark says otherwise.
                        using (Stream stream = webResponse.GetResponseStream())
                        {
                            using (StreamReader sr = new StreamReader(stream))
                            {
                                response.Response = sr.ReadToEnd();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // EndGetResponse throws WebException for error statuses and connection failures,
                // so these arrive here and keep only the exception message.
                response.Result = ResponseType.Failure;
                response.Response = ex.Message;
                // An error status's response is disposed here, as the using above never got it.
                (ex as WebException)?.Response?.Dispose();
            }

            // This final report runs whenever a handler is set, whatever ProgressMethod is.
            if (args.ProgressHandler != null)
            {
                args.ProgressHandler(1, "Done");
            }

            if (args.CompleteHandler != null)
            {
                args.CompleteHandler(response);
            }

            // Cleared after the handler returns, so a SendPost made from inside the complete
            // handler throws.
            _posting = false;
        }
    }

    /// <summary>
    /// File means Response holds a temp file path; Success and Failure mean it holds text.
    /// </summary>
    public enum ResponseType
    {
        Success,
        Failure,
        File
    };

    public class WWWFormPostResponse
    {
        public ResponseType Result;
        public string Response;
        public object Arg;
    }
}
