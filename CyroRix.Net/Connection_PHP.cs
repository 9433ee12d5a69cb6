/*
 * Posts a multipart form to a URL supplied by the subclass, on a BackgroundWorker, and turns the
 * server's reply into a success flag and text for the caller's callback. GenerateWWWRequest packs
 * its arguments into WorkerArgs. Worker_DoWork adds the subclass's constant entries before the
 * per-call ones, logs the per-call ones, and hands off to WWWForm.SendPost with a
 * WWWFormPostResultArg as the round-trip argument. HandlePostComplete unpacks that argument,
 * decodes the reply and calls the caller's handler. These steps share the _isBusy flag, which
 * allows one request per instance at a time, and Output forwards log lines to the OutputHandler
 * event.
 */
using System.ComponentModel;
using System.Linq;

namespace CyroRix.Net
{
    public abstract class Connection_PHP
    {
        /// <summary>
        /// Receives each log line from Output; the lines include field names and values, payload
        /// sizes and error messages.
        /// </summary>
        public delegate void WWWOutputHandler(string message);
        public event WWWOutputHandler OutputHandler;

        /// <summary>
        /// One form entry, either a name/value field or a file path; each constructor sets MyType,
        /// so only the members for that kind are filled.
        /// </summary>
        protected class FormData
        {
            internal DataType MyType;

            internal string Name;
            internal string Value;

            internal string FilePath;

            public FormData(string name, string value)
            {
                MyType = DataType.Field;
                Name = name;
                Value = value;
            }

            public FormData(string filePath)
            {
                MyType = DataType.File;
                FilePath = filePath;
            }

            internal enum DataType
            {
                Field,
                File
            }
        }

        /// <summary>
        /// Carries the parameters of GenerateWWWRequest to Worker_DoWork through the single
        /// argument of RunWorkerAsync.
        /// </summary>
        private class WorkerArgs
        {
            internal WWWForm.ProgressKind ProgressMethod;
            internal WWWForm.WWWFormPostProgressHandler ProgressHandler;
            internal WWWResponseHandler CompleteHandler;
            internal object Arg;
            internal FormData[] ExtraFormData;
        }

        protected delegate void WWWResponseHandler(bool success, string response, object arg);
        /// <summary>
        /// Travels through WWWForm.SendPost as its opaque arg and comes back in
        /// WWWFormPostResponse.Arg, which is how HandlePostComplete finds the caller's handler and
        /// argument.
        /// </summary>
        private class WWWFormPostResultArg
        {
            internal WWWResponseHandler CompleteHandler;
            internal object Arg;
        }

        /// <summary>
        /// Set when a request starts and cleared at the top of HandlePostComplete; while it is set,
        /// GenerateWWWRequest returns at once and its handler is never called.
        /// </summary>
        private bool _isBusy = false;

        protected abstract string ConnectionUrl { get; }

        protected void GenerateWWWRequest(WWWResponseHandler completeHandler, object arg, WWWForm.WWWFormPostProgressHandler progressHandler, WWWForm.ProgressKind progressMethod, params FormData[] extraData)
        {
            if (_isBusy)
            {
                return;
            }
            _isBusy = true;
            
            WorkerArgs workArgs = new WorkerArgs
            {
                ProgressMethod = progressMethod,
                ProgressHandler = progressHandler,

                CompleteHandler = completeHandler,
                Arg = arg,
                ExtraFormData = extraData,
            };

            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += Worker_DoWork;
            // An exception while building or sending the form completes the request as a failure.
            worker.RunWorkerCompleted += (o, e) =>
            {
                if (e.Error != null)
                {
                    HandlePostComplete(new WWWFormPostResponse
                    {
                        Result = ResponseType.Failure,
                        Response = e.Error.Message,
                        Arg = new WWWFormPostResultArg { CompleteHandler = completeHandler, Arg = arg },
                    });
                }
            };
            // The whole form is built and sent off the calling thread; all handlers, including
            // OutputHandler, run on worker or I/O threads, except that failure, which runs on the
            // caller's synchronization context if it has one.
            worker.RunWorkerAsync(workArgs);
        }

        private void Worker_DoWork(object obj, DoWorkEventArgs e)
        {
            WorkerArgs args = e.Argument as WorkerArgs;

            WWWForm form = new WWWForm();
            // Constant entries go in first, so an extra field with the same name makes AddField
            // throw; that exception ends DoWork and the request is reported as a failure.
            foreach (FormData data in GetConstantFormData())
            {
                if (data.MyType == FormData.DataType.Field)
                {
                    form.AddField(data.Name, data.Value);
                }
                else if(data.MyType == FormData.DataType.File)
                {
                    form.AddFile(data.FilePath);
                }
            }

            for (int i = 0; i < args.ExtraFormData.Length; i++)
            {
                FormData d = args.ExtraFormData[i];
                if (d.MyType == FormData.DataType.Field)
                {
                    form.AddField(d.Name, d.Value);
                }
                else if (d.MyType == FormData.DataType.File)
                {
                    form.AddFile(d.FilePath);
                }
            }

            // Only the per-call data is logged, not the constant data; a field logs as "
            // name=value" and a file as its path.
            if (OutputHandler != null)
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder("Request: ");
                for (int i = 0; i < args.ExtraFormData.Length; i++)
                {
                    FormData d = args.ExtraFormData[i];
                    if (d.MyType == FormData.DataType.Field)
                    {
                        sb.Append(string.Format(" {0}={1}", d.Name, d.Value));
                    }
                    else if (d.MyType == FormData.DataType.File)
                    {
                        sb.Append(string.Format(" {0}", d.FilePath));
                    }
                }
                Output(sb.ToString());
            }
            
            WWWFormPostResultArg resultArg = new WWWFormPostResultArg
            {
                CompleteHandler = args.CompleteHandler,
                Arg = args.Arg,
            };
            // SendPost returns once the asynchronous request has begun; HandlePostComplete runs
            // later on an I/O thread, with resultArg in response.Arg.
            form.SendPost(ConnectionUrl, HandlePostComplete, resultArg, args.ProgressHandler, args.ProgressMethod);
        }

        /// <summary>
        /// Subclasses override this to send the same entries with every request; the default adds
        /// none.
        /// </summary>
        protected virtual FormData[] GetConstantFormData()
        {
            return new FormData[0];
        }

        private void HandlePostComplete(WWWFormPostResponse response)
        {
            _isBusy = false;

            WWWFormPostResultArg arg = response.Arg as WWWFormPostResultArg;

            bool success = true;
            string output = string.Empty;
            // The first character of the body is a flag, '1' for success and '0' for failure:
            // '1abc' gives success true, output "abc" and the log "Success: 3 bytes", while '0bad'
            // gives false and "bad". An empty body or any other first character logs a message and
            // leaves success true with empty output.
            switch (response.Result)
            {
                case ResponseType.Success:
                    {
                        if (response.Response.Length == 0)
                        {
                            Output("Zero Response Size -- this should be impossible");
                        }
                        else if (response.Response[0] != '0' && response.Response[0] != '1')
                        {
                            Output(string.Format("Invalid success state: '{0}'\r\n{1}", response.Response[0], response.Response));
                        }
                        else
                        {
                            success = response.Response[0] == '1';
                            output = response.Response.Substring(1);
                            Output(string.Format("{0}: {1}", success ? "Success" : "Failed", success ? output.Length + " bytes" : output));
                        }
                    }
                    break;
                // A File result carries the path of the downloaded temp file, which becomes the
                // output; the log reads its size from disk.
                case ResponseType.File:
                    output = response.Response;
                    Output(string.Format("Success: {0} bytes", new System.IO.FileInfo(output).Length));
                    break;
                case ResponseType.Failure:
                    success = false;
                    output = response.Response;
                    Output(string.Format("Connection Error: {0}", response.Response));
                    break;
            }

            // The handler receives the decoded flag and text plus the arg first passed to
            // GenerateWWWRequest.
            if (arg.CompleteHandler != null)
            {
                arg.CompleteHandler(success, output, arg.Arg);
            }
        }

        protected void Output(string message)
        {
            if (OutputHandler != null)
            {
                OutputHandler(message);
            }
        }
    }
}
