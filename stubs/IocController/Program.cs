// Stand-in for the IOC controller web service (a server that manages indicators for other machines; not
// rebuilt here). It lets the IOC toolset's fixindicators and upload commands run against this machine:
// an HTTP server on the loopback prefix given as argument, over a folder of .ioc resource files.
//   GET  <prefix>version          the version as text (-version:<v>, 1.6.0.0 by default)
//   GET  <any path ending in />    an Atom feed of the folder's .ioc files (20 entries a page, "next" links);
//                                  each entry's self link is <that path><file name without .ioc>
//   GET  <path>/<name>             the resource file <name>.ioc
//   POST <path>/attributes/        a label: answered with the posted label resource (kept in labels.log)
//   POST <any path ending in />    a new indicator: stored as <id>.ioc (<id>-2.ioc ... when taken), answered with it
//   POST <path>/<name>             replaces <name>.ioc, answered with the stored resource
// With -user:<u> -pass:<p> every request needs those Basic credentials.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel.Syndication;
using System.Text;
using System.Xml;

namespace IocController
{
    /// <summary>
    /// The stand-in controller: serves and stores the .ioc files of one folder over HTTP.
    /// </summary>
    public class ControllerServer : IDisposable
    {
        private const string IocNamespace = "http://schemas.quarizo.com/2010/ioc";
        private const int PageSize = 20;

        private readonly HttpListener listener = new HttpListener();
        private readonly string folder;
        private readonly string version;
        private readonly string user;
        private readonly string pass;
        private readonly object sync = new object();

        /// <summary>
        /// Creates a server for prefix (e.g. http://127.0.0.1:8099/) over folder.
        /// </summary>
        public ControllerServer(string prefix, string folder, string version, string user, string pass)
        {
            this.folder = folder;
            this.version = version ?? "1.6.0.0";
            this.user = user;
            this.pass = pass;
            listener.Prefixes.Add(prefix.EndsWith("/") ? prefix : prefix + "/");
            if (user != null)
            {
                listener.AuthenticationSchemes = AuthenticationSchemes.Basic;
            }
        }

        /// <summary>
        /// Starts listening; requests are served on the thread pool.
        /// </summary>
        public void Start()
        {
            Directory.CreateDirectory(folder);
            listener.Start();
            listener.BeginGetContext(OnContext, null);
        }

        /// <summary>
        /// Stops the server.
        /// </summary>
        public void Dispose()
        {
            listener.Close();
        }

        private void OnContext(IAsyncResult ar)
        {
            HttpListenerContext context;
            try
            {
                context = listener.EndGetContext(ar);
                listener.BeginGetContext(OnContext, null);
            }
            catch (Exception)
            {
                return;
            }
            try
            {
                lock (sync)
                {
                    Handle(context);
                }
            }
            catch (Exception ex)
            {
                Reply(context, 500, "text/plain", ex.Message);
            }
        }

        private void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            if (user != null)
            {
                var identity = context.User == null ? null : context.User.Identity as HttpListenerBasicIdentity;
                if (identity == null || identity.Name != user || identity.Password != pass)
                {
                    Reply(context, 401, "text/plain", "Unauthorized");
                    return;
                }
            }
            string path = request.Url.AbsolutePath;
            Console.WriteLine("{0} {1}", request.HttpMethod, request.Url);
            if (request.HttpMethod == "GET")
            {
                if (path.TrimEnd('/').EndsWith("/version") || path == "/version")
                {
                    Reply(context, 200, "text/plain", version);
                }
                else if (path.EndsWith("/"))
                {
                    Reply(context, 200, "application/atom+xml", Feed(request.Url));
                }
                else
                {
                    string file = FileOf(path);
                    if (file == null || !File.Exists(file))
                    {
                        Reply(context, 404, "text/plain", "No indicator at " + path);
                    }
                    else
                    {
                        Reply(context, 200, "application/xml", File.ReadAllText(file));
                    }
                }
                return;
            }
            if (request.HttpMethod == "POST" || request.HttpMethod == "PUT")
            {
                string body;
                using (var reader = new StreamReader(request.InputStream, request.ContentEncoding ?? Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }
                if (path.EndsWith("/attributes/"))
                {
                    File.AppendAllText(Path.Combine(folder, "labels.log"), path + "\t" + body.Replace("\n", " ") + Environment.NewLine);
                    Reply(context, 201, "application/xml", body);
                    return;
                }
                var doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(body);
                XmlElement ioc = FindIoc(doc);
                if (ioc == null)
                {
                    Reply(context, 400, "text/plain", "The posted document holds no ioc element");
                    return;
                }
                string file;
                if (path.EndsWith("/"))
                {
                    string id = ioc.GetAttribute("id");
                    string name = String.IsNullOrEmpty(id) ? Guid.NewGuid().ToString() : id;
                    file = Path.Combine(folder, name + ".ioc");
                    for (int n = 2; File.Exists(file); n++)
                    {
                        file = Path.Combine(folder, name + "-" + n + ".ioc");
                    }
                }
                else
                {
                    file = FileOf(path);
                    if (file == null || !File.Exists(file))
                    {
                        Reply(context, 404, "text/plain", "No indicator at " + path);
                        return;
                    }
                }
                doc.Save(file);
                Reply(context, path.EndsWith("/") ? 201 : 200, "application/xml", File.ReadAllText(file));
                return;
            }
            Reply(context, 405, "text/plain", "Method not allowed");
        }

        private string FileOf(string path)
        {
            string name = Uri.UnescapeDataString(path.Substring(path.LastIndexOf('/') + 1));
            if (name.Length == 0 || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || name.Contains(".."))
            {
                return null;
            }
            return Path.Combine(folder, name + ".ioc");
        }

        private static XmlElement FindIoc(XmlDocument doc)
        {
            XmlElement root = doc.DocumentElement;
            if (root == null)
            {
                return null;
            }
            if (root.LocalName == "ioc" && root.NamespaceURI == IocNamespace)
            {
                return root;
            }
            return root.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.LocalName == "ioc" && e.NamespaceURI == IocNamespace);
        }

        private string Feed(Uri url)
        {
            var files = Directory.GetFiles(folder, "*.ioc").OrderBy(f => f, StringComparer.Ordinal).ToList();
            int page = 1;
            string pageText = url.Query.TrimStart('?').Split('&').Where(p => p.StartsWith("page=")).Select(p => p.Substring(5)).FirstOrDefault();
            if (pageText != null)
            {
                int.TryParse(pageText, out page);
            }
            page = Math.Max(page, 1);
            string pagePath = url.GetLeftPart(UriPartial.Path);
            var items = new List<SyndicationItem>();
            foreach (string file in files.Skip((page - 1) * PageSize).Take(PageSize))
            {
                string name = Path.GetFileNameWithoutExtension(file);
                var doc = new XmlDocument();
                doc.XmlResolver = null;
                string title = name;
                try
                {
                    doc.Load(file);
                    XmlElement ioc = FindIoc(doc);
                    if (ioc != null)
                    {
                        XmlElement shortDescription = ioc.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.LocalName == "short_description");
                        title = shortDescription != null ? shortDescription.InnerText : name;
                    }
                }
                catch (XmlException)
                {
                }
                var item = new SyndicationItem { Id = pagePath + Uri.EscapeDataString(name), Title = new TextSyndicationContent(title), LastUpdatedTime = File.GetLastWriteTimeUtc(file) };
                item.Links.Add(new SyndicationLink(new Uri(pagePath + Uri.EscapeDataString(name)), "self", null, "application/xml", 0));
                items.Add(item);
            }
            var feed = new SyndicationFeed("Indicators", null, new Uri(pagePath), pagePath, DateTimeOffset.UtcNow, items);
            if (page * PageSize < files.Count)
            {
                feed.Links.Add(new SyndicationLink(new Uri(pagePath + "?page=" + (page + 1)), "next", null, null, 0));
            }
            using (var stream = new MemoryStream())
            {
                using (XmlWriter writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
                {
                    feed.SaveAsAtom10(writer);
                }
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        private static void Reply(HttpListenerContext context, int status, string contentType, string text)
        {
            byte[] bytes = new UTF8Encoding(false).GetBytes(text);
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType + "; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.OutputStream.Close();
        }
    }

    /// <summary>
    /// Starts the stand-in: IocController.exe &lt;prefix&gt; &lt;folder&gt; [-version:v] [-user:u -pass:p]
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Serves until Enter is pressed (or, with input closed, until the process is ended).
        /// </summary>
        public static int Main(string[] args)
        {
            var positional = args.Where(a => !a.StartsWith("-")).ToList();
            Func<string, string> option = name => args.Where(a => a.StartsWith("-" + name + ":")).Select(a => a.Substring(name.Length + 2)).FirstOrDefault();
            if (positional.Count < 2)
            {
                Console.Error.WriteLine("Usage: IocController.exe <prefix, e.g. http://127.0.0.1:8099/> <folder of .ioc files> [-version:1.6.0.0] [-user:u -pass:p]");
                return 1;
            }
            using (var server = new ControllerServer(positional[0], positional[1], option("version"), option("user"), option("pass")))
            {
                server.Start();
                Console.WriteLine("IOC controller stand-in on {0} serving {1}", positional[0], Path.GetFullPath(positional[1]));
                if (Console.In.ReadLine() == null)
                {
                    System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
                }
            }
            return 0;
        }
    }
}
