// Stand-in for the product's support web site, which DalsaRex reaches for update checks and
// comments; only for running DalsaRex on this machine. It listens on 127.0.0.1 at the port it is
// given. A GET of any address answers the update feed, read from the RSS file it is given. A POST is
// the form FrmContact sends (Name, Email, Comment, Product, ProductVersion): the comment is appended
// to the comments file it is given and the reply is <Reply><Success>...</Success></Reply>; a blank
// comment is not stored and gets <Reply><Error>reason</Error></Reply>.
//
// Start: mono SupportSite.exe <port> <feed.rss> <comments.txt>   (Ctrl+C stops it)
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace SupportSite
{
    public class SupportSiteServer
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _feedFile;
        private readonly string _commentsFile;

        public SupportSiteServer(int port, string feedFile, string commentsFile)
        {
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _feedFile = feedFile;
            _commentsFile = commentsFile;
        }

        public static void Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.WriteLine("Usage: SupportSite <port> <feed.rss> <comments.txt>");
                return;
            }

            new SupportSiteServer(int.Parse(args[0]), args[1], args[2]).Start();
            Console.WriteLine($"Support site stand-in on http://127.0.0.1:{args[0]}/, feed {args[1]}, comments to {args[2]}");
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return; // stopped
                }

                try
                {
                    Answer(context);
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"{context.Request.HttpMethod} {context.Request.Url}: {ex.Message}");
                    context.Response.StatusCode = 500;
                    context.Response.Close();
                }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            string body, contentType = "text/xml";
            if (context.Request.HttpMethod == "POST")
            {
                string form;
                using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    form = reader.ReadToEnd();
                }
                body = TakeComment(ParseForm(form));
            }
            else
            {
                body = File.ReadAllText(_feedFile);
                contentType = "application/rss+xml";
            }

            byte[] bytes = Encoding.UTF8.GetBytes(body);
            context.Response.ContentType = contentType + "; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        /// <summary>
        /// Reads a form-encoded body (name=value&amp;...).
        /// </summary>
        private static NameValueCollection ParseForm(string form)
        {
            var fields = new NameValueCollection();
            foreach (string pair in form.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] nameValue = pair.Split(new[] { '=' }, 2);
                fields.Add(Decode(nameValue[0]), nameValue.Length > 1 ? Decode(nameValue[1]) : string.Empty);
            }
            return fields;
        }

        private static string Decode(string formText)
        {
            return Uri.UnescapeDataString(formText.Replace('+', ' '));
        }

        private string TakeComment(NameValueCollection fields)
        {
            string comment = fields["Comment"];
            if (string.IsNullOrWhiteSpace(comment))
            {
                Console.WriteLine("Blank comment refused");
                return new XElement("Reply", new XElement("Error", "The comment is blank.")).ToString();
            }

            File.AppendAllText(_commentsFile,
                $"{DateTime.Now:u} Name: {fields["Name"]} Email: {fields["Email"]} Product: {fields["Product"]} {fields["ProductVersion"]}\n{comment}\n\n");
            Console.WriteLine($"Comment stored from [{fields["Name"]}]");
            return new XElement("Reply", new XElement("Success", "Thank you")).ToString();
        }
    }
}
