/*
 * Fetches the body of a URL as UTF-8 text on a BackgroundWorker and reports it to a callback as a
 * WWWResponseData. The constructor starts the request at once, passing url and callback as a
 * tuple. Worker_DoWork reads the whole response and packs success, text and callback into the
 * worker's result, and Worker_RunWorkerCompleted unpacks that result and calls the callback.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Text;

namespace CyroRix.Net
{
    public class WWW
    {
        internal delegate void WWWResponseHandler(WWWResponseData output);

        private BackgroundWorker _worker;

        /// <summary>
        /// There is no other entry point: constructing the object is what sends the request.
        /// </summary>
        internal WWW(string url, WWWResponseHandler responseCallback)
        {
            _worker = new BackgroundWorker();
            _worker.DoWork += Worker_DoWork;
            _worker.RunWorkerCompleted += Worker_RunWorkerCompleted;

            _worker.RunWorkerAsync(new Tuple<string, WWWResponseHandler>(url, responseCallback));
        }

        private void Worker_DoWork(object obj, DoWorkEventArgs eventArgs)
        {
            Tuple<string, WWWResponseHandler> args = eventArgs.Argument as Tuple<string, WWWResponseHandler>;
            string url = args.Item1;
            WWWResponseHandler responseCallback = args.Item2;

            bool success = false;
            string response = string.Empty;
            try
            {
                Encoding encoding = Encoding.GetEncoding("utf-8");

                // Create the Web Request
                WebRequest request = WebRequest.Create(url);
                using (WebResponse webResponse = request.GetResponse())
                {
                    using (Stream responseStream = webResponse.GetResponseStream())
                    {
                        using (StreamReader sr = new StreamReader(responseStream, encoding))
                        {
                            response = sr.ReadToEnd();
                        }
                    }
                }
                success = true;
            }
            catch (Exception ex)
            {
                // Any failure, from creating the request to reading the body, yields success false
                // with the full exception text as the output.
                response = ex.ToString();
            }

            eventArgs.Result = new Tuple<bool, string, WWWResponseHandler>(success, response, responseCallback);
        }

        private void Worker_RunWorkerCompleted(object obj, RunWorkerCompletedEventArgs eventArgs)
        {
            Tuple<bool, string, WWWResponseHandler> args = eventArgs.Result as Tuple<bool, string, WWWResponseHandler>;
            bool success = args.Item1;
            string response = args.Item2;
            WWWResponseHandler callback = args.Item3;

            // RunWorkerCompleted runs on the synchronization context of the constructing thread
            // when it has one, so the callback does too.
            callback(new WWWResponseData
            {
                Success = success,
                Output = response
            });
        }
    }

    public class WWWResponseData
    {
        public bool Success;
        public string Output;
    }
}
