// A stand-in for the SMS gateway that SmsNotifier's SmsSender posts to (its SendSM form post),
// written from SmsSender's calls. It listens on a localhost port, appends each message it is
// given to a file and answers 200; a post without a number (sMSISDN) or text (sSM) gets 400.
// Start: mono SmsGateway.exe <port> <file>; point the SmsGatewayUrl setting at
// http://localhost:<port>/SendSM.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

namespace SmsGateway
{
    public class SmsGateway : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _file;
        private readonly object _fileLock = new object();

        public SmsGateway(int port, string file)
        {
            _file = file;
            _listener.Prefixes.Add($"http://localhost:{port}/");
        }

        public void Start()
        {
            _listener.Start();
            _listener.BeginGetContext(OnRequest, null);
        }

        private void OnRequest(IAsyncResult result)
        {
            HttpListenerContext context;
            try
            {
                context = _listener.EndGetContext(result);
                _listener.BeginGetContext(OnRequest, null);
            }
            catch (Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException)
            {
                return; // stopped
            }

            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();
            NameValueCollection form = HttpUtility.ParseQueryString(body, Encoding.UTF8);

            string number = form["sMSISDN"], text = form["sSM"];
            if (string.IsNullOrEmpty(number) || string.IsNullOrEmpty(text))
            {
                Answer(context, 400, "sMSISDN and sSM must be set.");
                return;
            }

            lock (_fileLock)
                File.AppendAllText(_file, $"{DateTime.Now:s}\t{number}\t{form["sOriginator"]}\t{form["nForeignID"]}\t{form["sUser"]}\t{text.Replace("\n", "\\n")}{Environment.NewLine}");
            Answer(context, 200, "OK");
        }

        private static void Answer(HttpListenerContext context, int status, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            context.Response.StatusCode = status;
            context.Response.ContentType = "text/plain; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        public static int Main(string[] args)
        {
            if (args.Length != 2 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("Usage: SmsGateway <port> <file>");
                return 2;
            }
            using (var gateway = new SmsGateway(port, args[1]))
            {
                gateway.Start();
                Console.WriteLine($"SMS gateway stand-in on http://localhost:{port}/SendSM, messages to {args[1]}; Enter or end of input stops it.");
                Console.ReadLine();
            }
            return 0;
        }
    }
}
