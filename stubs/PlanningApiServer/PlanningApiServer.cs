// Stand-in for the Planning web API server (not the product's server): a small HTTP listener on localhost that answers
// the XML calls ElvaVio.Planning.Client sends (log on, the export calls, custom report values, the cell explorer URL)
// from the model and data rows of a data file (planning-data.xml), computing each answer from the request. The browser
// log-on gets a plain sign-in page that hands out a ticket; the single sign-on services have no stand-in.
namespace PlanningApiServer
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading.Tasks;
    using System.Web;
    using System.Xml.Linq;

    /// <summary>
    /// The Planning API stand-in: <c>POST /api/…</c> takes a <c>call</c> document and answers a <c>response</c> document;
    /// <c>/app</c> is the sign-in page and <c>/cellExplorer</c> the page a cell explorer URL opens.
    /// </summary>
    public sealed class PlanningApiServer : IDisposable
    {
        private const string UncategorizedName = "Uncategorized";

        /// <summary>
        /// The id the model gives the uncategorized member of a dimension, attribute or level N is this base plus N.
        /// </summary>
        private const int UncategorizedIdBase = -2147483645;

        private readonly XElement data;
        private readonly HttpListener listener = new HttpListener();
        private readonly ConcurrentDictionary<string, XElement> tickets = new ConcurrentDictionary<string, XElement>();

        public PlanningApiServer(string dataFile, int port = 0)
        {
            this.data = XDocument.Load(dataFile ?? throw new ArgumentNullException(nameof(dataFile))).Root;
            this.Port = port > 0 ? port : GetFreePort();
            this.BaseUri = new Uri(string.Format(CultureInfo.InvariantCulture, "http://localhost:{0}/", this.Port));
            this.listener.Prefixes.Add(this.BaseUri.AbsoluteUri);
        }

        public int Port { get; }

        /// <summary>The server's root; the API answers under <c>api/</c>, the sign-in page at <c>app</c>.</summary>
        public Uri BaseUri { get; }

        /// <summary>The number of API calls answered so far, by method name.</summary>
        public ConcurrentDictionary<string, int> Calls { get; } = new ConcurrentDictionary<string, int>();

        public void Start()
        {
            this.listener.Start();
            Task.Run(this.ListenAsync);
        }

        public void Dispose()
        {
            if (this.listener.IsListening)
            {
                this.listener.Stop();
            }

            this.listener.Close();
        }

        private static int GetFreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private async Task ListenAsync()
        {
            while (this.listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await this.listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception) when (!this.listener.IsListening)
                {
                    return;
                }
                catch (HttpListenerException)
                {
                    return;
                }

                _ = Task.Run(() => this.Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            try
            {
                var path = context.Request.Url.AbsolutePath.TrimEnd('/');
                if (path.EndsWith("/app", StringComparison.OrdinalIgnoreCase))
                {
                    this.SignIn(context);
                }
                else if (path.EndsWith("/cellExplorer", StringComparison.OrdinalIgnoreCase))
                {
                    var query = context.Request.QueryString;
                    WriteHtml(context, "Cell Explorer",
                        string.Join("", query.AllKeys.Select(k => "<div id=\"" + HttpUtility.HtmlAttributeEncode(k) + "\">" + HttpUtility.HtmlEncode(query[k]) + "</div>")));
                }
                else if (context.Request.HttpMethod == "POST" && path.Split('/').Contains("api"))
                {
                    XElement call;
                    using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    {
                        call = XDocument.Load(reader).Root;
                    }

                    var response = this.Answer(call, context.Request.Headers["Authorization"]);
                    var bytes = Encoding.UTF8.GetBytes(new XDocument(new XDeclaration("1.0", "utf-8", null), response).ToString());
                    context.Response.ContentType = "text/xml;charset=UTF-8";
                    context.Response.ContentLength64 = bytes.Length;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("PlanningApiServer: " + e);
                context.Response.StatusCode = 500;
            }
            finally
            {
                context.Response.Close();
            }
        }

        #region Sign-in page

        private void SignIn(HttpListenerContext context)
        {
            string error = null;
            if (context.Request.HttpMethod == "POST")
            {
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }

                var form = HttpUtility.ParseQueryString(body);
                var user = this.FindUser(form["login"], form["password"]);
                if (user != null)
                {
                    var ticket = Guid.NewGuid().ToString("N");
                    this.tickets[ticket] = user;
                    WriteHtml(context, "Signed in",
                        "<div id=\"ticket\">" + ticket + "</div>" +
                        "<div id=\"user_email\">" + HttpUtility.HtmlEncode((string)user.Attribute("login")) + "</div>" +
                        "<div id=\"session_timeout_secs\">" + ((string)user.Attribute("ticketTimeoutSecs") ?? "1800") + "</div>");
                    return;
                }

                error = "<p id=\"error\">The login or password is not valid.</p>";
            }

            WriteHtml(context, "Sign in",
                error + "<form method=\"post\" action=\"" + HttpUtility.HtmlAttributeEncode(context.Request.Url.PathAndQuery) + "\">" +
                "<input name=\"login\" /><input name=\"password\" type=\"password\" /><button type=\"submit\">Sign in</button></form>");
        }

        private static void WriteHtml(HttpListenerContext context, string title, string body)
        {
            var bytes = Encoding.UTF8.GetBytes("<!DOCTYPE html><html><head><title>" + title + " (Planning API stand-in)</title></head><body>" + body + "</body></html>");
            context.Response.ContentType = "text/html;charset=UTF-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        #endregion

        #region Calls

        private XElement Answer(XElement call, string authorization)
        {
            var method = (string)call.Attribute("method");
            this.Calls.AddOrUpdate(method ?? string.Empty, 1, (k, n) => n + 1);

            var credentials = call.Element("credentials");
            XElement user = null;
            if (authorization != null && authorization.StartsWith("Bearer ", StringComparison.Ordinal))
            {
                this.tickets.TryGetValue(authorization.Substring(7).Trim(), out user);
            }
            else if (credentials?.Attribute("ticket") != null)
            {
                this.tickets.TryGetValue((string)credentials.Attribute("ticket"), out user);
            }
            else if (credentials != null)
            {
                user = this.FindUser((string)credentials.Attribute("login"), (string)credentials.Attribute("password"));
            }

            if (user == null)
            {
                return Failure("invalid-credentials", "The login or password is not valid.");
            }

            if ((bool?)user.Attribute("locked") == true)
            {
                return Failure("error-authentication-failure", "The user is locked.");
            }

            if (method == "exportInstances")
            {
                return Success(this.ExportInstances(user, call.Element("include")));
            }

            var instanceCode = (string)credentials?.Attribute("instanceCode")
                ?? (string)user.Elements("access").FirstOrDefault(a => (bool?)a.Attribute("default") == true)?.Attribute("instance");
            var access = user.Elements("access").FirstOrDefault(a => (string)a.Attribute("instance") == instanceCode);
            var instance = this.data.Elements("instance").FirstOrDefault(i => (string)i.Attribute("code") == instanceCode);
            if (access == null || instance == null)
            {
                return Failure("error-authorization-failure", "The user has no access to instance " + instanceCode + ".");
            }

            var model = new Model(instance);
            switch (method)
            {
                case "exportAccounts":
                    return Success(new XElement("accounts", SeqNo(model.Accounts), model.Accounts.Elements("account").Select(CopyAccount)));
                case "exportAttributes":
                    return Success(ExportAttributes(model, call.Element("include")));
                case "exportActiveCurrencies":
                    return Success(new XElement("currencies", SeqNo(model.Currencies),
                        model.Currencies.Elements("currency").Select(c => new XElement("currency", c.Attributes().Where(a => a.Name != "rate")))));
                case "exportDimensions":
                    return Success(ExportDimensions(model, call.Element("include")));
                case "exportLevels":
                    return Success(new XElement("levels", SeqNo(model.Levels), model.Levels.Elements("level").Select(CopyLevel)));
                case "exportTime":
                    return Success(model.Calendar.ToXml());
                case "exportVersions":
                    return Success(new XElement("versions", SeqNo(model.Versions), model.Versions.Elements("version").Select(CopyTree)));
                case "exportSecuredDimensions":
                    return Success(new XElement("securedDimensions", instance.Element("securedDimensions")?.Elements("dimension").Select(CopyTree)));
                case "exportModelElementSequenceNumbers":
                    return Success(new XElement("modelElements",
                        new[] { ("ACCOUNT", model.Accounts), ("ATTRIBUTE", model.Attributes), ("CURRENCY", model.Currencies), ("DIMENSION", model.Dimensions),
                                ("LEVEL", model.Levels), ("TIME", model.Time), ("VERSION", model.Versions) }
                        .Where(e => e.Item2 != null)
                        .Select(e => new XElement("modelElement", new XAttribute("id", e.Item1), SeqNo(e.Item2), new XAttribute("type", e.Item1)))));
                case "getCellExplorerUrl":
                    return Success(new XElement("url", this.CellExplorerUrl(instanceCode, call)));
                case "customReportValues":
                    return new ValueQuery(model, call.Element("report")).Answer();
                default:
                    return Failure("unknown-method", "The method " + method + " is not known.");
            }
        }

        private XElement FindUser(string login, string password)
        {
            return this.data.Element("users").Elements("user").FirstOrDefault(u =>
                string.Equals((string)u.Attribute("login"), login, StringComparison.OrdinalIgnoreCase) && (string)u.Attribute("password") == password);
        }

        private IEnumerable<XElement> ExportInstances(XElement user, XElement include)
        {
            var permission = (string)include?.Attribute("userPermissions");
            yield return new XElement("instances", user.Elements("access").Select(access =>
            {
                var instance = this.data.Elements("instance").First(i => (string)i.Attribute("code") == (string)access.Attribute("instance"));
                return new XElement("instance",
                    instance.Attributes().Where(a => a.Name != "userPermissions"),
                    string.IsNullOrEmpty(permission)
                        ? null
                        : new XAttribute("userPermissions", string.Join(",", permission.Split(',').Select(p =>
                            p == "OFFICE_CONNECT" && (bool?)access.Attribute("officeConnect") == true ? "true" : "false"))),
                    new XAttribute("passwordExpired", "false"),
                    new XAttribute("userLocked", "false"),
                    (bool?)access.Attribute("default") == true ? new XAttribute("isDefault", "true") : null);
            }));
        }

        private string CellExplorerUrl(string instanceCode, XElement call)
        {
            var parameters = call.Element("params");
            var query = HttpUtility.ParseQueryString(string.Empty);
            query["instance"] = instanceCode;
            foreach (var attribute in parameters?.Attributes() ?? Enumerable.Empty<XAttribute>())
            {
                query[attribute.Name.LocalName] = attribute.Value;
            }

            foreach (var pair in call.Descendants().Where(e => e.Attribute("dimId") != null || e.Attribute("attrId") != null))
            {
                var id = (string)pair.Attribute("dimId") ?? (string)pair.Attribute("attrId");
                query[pair.Name.LocalName + id] = (string)pair.Attribute("dimValueId") ?? (string)pair.Attribute("attrValueId");
            }

            return new UriBuilder(new Uri(this.BaseUri, "cellExplorer")) { Query = query.ToString() }.Uri.AbsoluteUri;
        }

        private static XElement ExportAttributes(Model model, XElement include)
        {
            var ids = SplitIds((string)include?.Attribute("attributeIDs"));
            var uncategorized = (bool?)include?.Attribute("uncategorized") == true;
            return new XElement("attributes", model.Attributes.Elements("attribute")
                .Where(a => ids.Count == 0 || ids.Contains((string)a.Attribute("id")))
                .Select(a => new XElement("attribute",
                    a.Attribute("id"), a.Attribute("name"), new XAttribute("seqNo", "1"), a.Attribute("type"), a.Attribute("dimension-id"),
                    a.Elements("attributeValue").Select(CopyMember("attributeValue")),
                    uncategorized ? Uncategorized("attributeValue", (int)a.Attribute("id")) : null)));
        }

        private static XElement ExportDimensions(Model model, XElement include)
        {
            var ids = SplitIds((string)include?.Attribute("dimensionIDs"));
            var uncategorized = (bool?)include?.Attribute("uncategorized") == true;
            return new XElement("dimensions", model.Dimensions.Elements("dimension")
                .Where(d => ids.Count == 0 || ids.Contains((string)d.Attribute("id")))
                .Select(d => new XElement("dimension",
                    d.Attributes(), new XAttribute("seqNo", "1"),
                    d.Elements("dimensionValue").Select(CopyMember("dimensionValue")),
                    uncategorized ? Uncategorized("dimensionValue", (int)d.Attribute("id")) : null)));
        }

        private static XElement Uncategorized(string name, int ownerId)
        {
            return new XElement(name, new XAttribute("id", (UncategorizedIdBase + ownerId).ToString(CultureInfo.InvariantCulture)),
                new XAttribute("name", UncategorizedName), new XAttribute("isUncategorized", "1"));
        }

        private static Func<XElement, XElement> CopyMember(string name)
        {
            return element => new XElement(name, element.Attributes().Where(a => a.Name != "members"), new XAttribute("isUncategorized", "0"),
                element.Elements(name).Select(CopyMember(name)));
        }

        private static XElement CopyAccount(XElement account)
        {
            return new XElement("account", account.Attributes(), account.Elements("account").Select(CopyAccount));
        }

        private static XElement CopyLevel(XElement level)
        {
            return new XElement("level", level.Attributes(), new XAttribute("hasChildren", XmlBool(level.Elements("level").Any())),
                level.Elements("level").Select(CopyLevel));
        }

        private static XElement CopyTree(XElement element)
        {
            return new XElement(element.Name, element.Attributes(), element.Elements(element.Name).Select(CopyTree));
        }

        private static XAttribute SeqNo(XElement container)
        {
            return new XAttribute("seqNo", (string)container?.Attribute("seqNo") ?? "0");
        }

        internal static HashSet<string> SplitIds(string ids)
        {
            return new HashSet<string>((ids ?? string.Empty).Split(',').Select(s => s.Trim()).Where(s => s.Length > 0));
        }

        internal static string XmlBool(bool value)
        {
            return value ? "true" : "false";
        }

        internal static XElement Success(params object[] output)
        {
            return new XElement("response", new XAttribute("success", "true"), new XElement("output", output));
        }

        internal static XElement Failure(string key, string text)
        {
            return new XElement("response", new XAttribute("success", "false"),
                new XElement("messages", new XElement("message", new XAttribute("type", "ERROR"), new XAttribute("key", key), text)));
        }

        #endregion
    }
}
