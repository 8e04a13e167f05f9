// Stand-in for a SharePoint server: listens on 127.0.0.1 and answers the SOAP services
// (Webs.asmx, Lists.asmx, SiteData.asmx) from the in-memory store.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

namespace SharePointStandIn
{
    public class SharePointServer : MarshalByRefObject
    {
        private static readonly XNamespace soapNs = "http://schemas.microsoft.com/sharepoint/soap/";
        private static readonly XNamespace rsNs = "urn:schemas-microsoft-com:rowset";
        private static readonly XNamespace zNs = "#RowsetSchema";
        public static Store Store;
        private HttpListener listener;

        public void Start(string seedPath, int port)
        {
            Store = Store.Load(seedPath);
            listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Thread thread = new Thread(Serve) { IsBackground = true };
            thread.Start();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    // One background thread takes requests one at a time, each under the store
                    // lock, so a slow request such as a page render holds up all others, where
                    // SharePoint serves requests concurrently.
                    lock (Store) Handle(context);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex);
                }
                finally
                {
                    context.Response.Close();
                }
            }
        }

        private void Handle(HttpListenerContext context)
        {
            string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath);
            string baseUrl = "http://" + context.Request.Url.Authority;
            int vti = path.IndexOf("/_vti_bin/", StringComparison.OrdinalIgnoreCase);
            if (vti >= 0 && context.Request.HttpMethod == "POST")
            {
                XDocument request = XDocument.Load(context.Request.InputStream);
                XElement call = request.Descendants().First(e => e.Name.LocalName == "Body").Elements().First();
                try
                {
                    Web web = Store.FindWeb(path.Substring(0, vti));
                    if (web == null) throw new ArgumentException("Web not found: " + path.Substring(0, vti));
                    XElement result = Call(web, path.Substring(vti + 10), call, baseUrl);
                    Reply(context, 200, result);
                }
                catch (Exception ex)
                {
                    // The fault carries only faultcode and faultstring, with no detail element
                    // holding errorstring and errorcode as SharePoint's faults do.
                    Reply(context, 500, new XElement(XName.Get("Fault", "http://schemas.xmlsoap.org/soap/envelope/"),
                        new XElement("faultcode", "soap:Server"), new XElement("faultstring", ex.Message)));
                }
                return;
            }
            if (context.Request.HttpMethod == "PUT")
            {
                string folder;
                SPListData list = Store.ListOfPath(path.Substring(0, path.LastIndexOf('/')), out folder);
                if (list == null || (folder != list.Url && !list.Items.Any(i => i.FileRef == folder))) { context.Response.StatusCode = 409; return; }
                SPItemData item = list.Items.FirstOrDefault(i => i.FileRef == path) ?? list.Add(path, false);
                MemoryStream content = new MemoryStream();
                context.Request.InputStream.CopyTo(content);
                item.Content = content.ToArray();
                context.Response.StatusCode = 201;
                return;
            }
            if (path.StartsWith("/_layouts/", StringComparison.OrdinalIgnoreCase))
            {
                string local = Path.Combine(Store.Layouts, path.Substring(10));
                if (!File.Exists(local)) { context.Response.StatusCode = 404; return; }
                context.Response.ContentType = System.Web.MimeMapping.GetMimeMapping(local);
                byte[] bytes = File.ReadAllBytes(local);
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                return;
            }
            if (Store.Pages.Any(p => string.Equals(p.GetAttribute("Url"), path, StringComparison.OrdinalIgnoreCase)))
            {
                StringWriter html = new StringWriter();
                PageRequest request = new PageRequest(path, context.Request.Url.Query.TrimStart('?'), html, context.Request.Url.Authority);
                System.Web.HttpRuntime.ProcessRequest(request);
                request.Done.WaitOne();
                byte[] bytes = Encoding.UTF8.GetBytes(html.ToString());
                context.Response.ContentType = "text/html; charset=utf-8";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                return;
            }
            string ignored;
            SPListData owner = Store.ListOfPath(path, out ignored);
            SPItemData file = owner == null ? null : owner.Items.FirstOrDefault(i => i.FileRef == path && i["FSObjType"] == "0");
            if (file == null) { context.Response.StatusCode = 404; return; }
            context.Response.OutputStream.Write(file.Content, 0, file.Content.Length);
        }

        private static void Reply(HttpListenerContext context, int status, XElement body)
        {
            XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
            XDocument envelope = new XDocument(new XElement(soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", soap), new XElement(soap + "Body", body)));
            byte[] bytes = Encoding.UTF8.GetBytes(envelope.ToString(SaveOptions.DisableFormatting));
            context.Response.StatusCode = status;
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        private static string Arg(XElement call, string name)
        {
            XElement arg = call.Elements().FirstOrDefault(e => e.Name.LocalName == name);
            return arg == null ? "" : arg.Value;
        }

        private static XElement Call(Web web, string service, XElement call, string baseUrl)
        {
            string method = call.Name.LocalName;
            object result;
            switch (service.ToLowerInvariant() + "/" + method)
            {
                case "webs.asmx/GetWeb":
                    result = WebElement(web, baseUrl);
                    break;
                case "webs.asmx/GetWebCollection":
                    result = new XElement(soapNs + "Webs", web.Webs.Select(w => WebElement(w, baseUrl)));
                    break;
                case "lists.asmx/GetListCollection":
                    result = new XElement(soapNs + "Lists", web.Lists.Select(l => ListElement(l)));
                    break;
                case "lists.asmx/GetListContentTypes":
                    // Each content type carries only its Name; SharePoint's answer also gives its
                    // ID, description and other attributes.
                    result = new XElement(soapNs + "ContentTypes", Store.FindList(web, Arg(call, "listName")).ContentTypes.Select(c => new XElement(soapNs + "ContentType", new XAttribute("Name", c))));
                    break;
                case "lists.asmx/GetListItems":
                    SPListData list = Store.FindList(web, Arg(call, "listName"));
                    XElement query = call.Elements().FirstOrDefault(e => e.Name.LocalName == "query");
                    XmlDocument queryDoc = new XmlDocument();
                    if (query != null) queryDoc.LoadXml(new XElement("query", query.Elements().Select(StripNamespace)).ToString());
                    // Only the listName and query arguments are read: viewName, viewFields,
                    // rowLimit and queryOptions are ignored, so rows come back with every field
                    // and with no row limit or ListItemCollectionPositionNext paging, which
                    // SharePoint applies from rowLimit or the view's limit.
                    var rows = Store.Query(list, query == null ? null : queryDoc.DocumentElement).Select(i => RowElement(i, baseUrl)).ToList();
                    result = new XElement(soapNs + "listitems", new XAttribute(XNamespace.Xmlns + "rs", rsNs), new XAttribute(XNamespace.Xmlns + "z", zNs),
                        new XElement(rsNs + "data", new XAttribute("ItemCount", rows.Count), rows));
                    break;
                case "lists.asmx/GetListAndView":
                    SPListData viewed = Store.FindList(web, Arg(call, "listName"));
                    result = new XElement(soapNs + "ListAndView", ListElement(viewed),
                        new XElement(soapNs + "View", new XAttribute("Name", viewed.ViewId.ToString("B").ToUpperInvariant()), new XAttribute("DefaultView", "TRUE")));
                    break;
                case "lists.asmx/UpdateListItems":
                    result = UpdateListItems(Store.FindList(web, Arg(call, "listName")), call.Elements().First(e => e.Name.LocalName == "updates"), baseUrl);
                    break;
                case "sitedata.asmx/EnumerateFolder":
                    return EnumerateFolder(web, Arg(call, "strFolderUrl"));
                default:
                    throw new NotSupportedException("Method not served: " + service + "/" + method);
            }
            return new XElement(soapNs + (method + "Response"), new XElement(soapNs + (method + "Result"), result));
        }

        private static XElement StripNamespace(XElement e)
        {
            return new XElement(e.Name.LocalName, e.Attributes().Where(a => !a.IsNamespaceDeclaration).Select(a => new XAttribute(a.Name.LocalName, a.Value)),
                e.Nodes().Select(n => n is XElement ? (object)StripNamespace((XElement)n) : n));
        }

        private static XElement WebElement(Web web, string baseUrl)
        {
            return new XElement(soapNs + "Web", new XAttribute("Title", web.Title), new XAttribute("Url", baseUrl + web.Url));
        }

        private static XElement ListElement(SPListData list)
        {
            return new XElement(soapNs + "List", new XAttribute("Name", list.Id.ToString("B").ToUpperInvariant()), new XAttribute("Title", list.Title),
                new XAttribute("ServerTemplate", list.Template), new XAttribute("DefaultViewUrl", list.Url + "/Forms/AllItems.aspx"), new XAttribute("WebFullUrl", list.Web.Url));
        }

        private static XElement RowElement(SPItemData item, string baseUrl)
        {
            XElement row = new XElement(zNs + "row", new XAttribute("ows_ID", item.Id), new XAttribute("ows_EncodedAbsUrl", baseUrl + Uri.EscapeUriString(item.FileRef)));
            foreach (var field in item.Fields) row.SetAttributeValue("ows_" + field.Key, field.Value);
            return row;
        }

        // Applies each Update method of the batch to the item of its ID, setting each field.
        private static XElement UpdateListItems(SPListData list, XElement updates, string baseUrl)
        {
            XElement results = new XElement(soapNs + "Results");
            // The batch's OnError setting is ignored, so every Method runs even after a failed
            // one, where SharePoint's default Return stops at the first error.
            foreach (XElement method in updates.Descendants().Where(e => e.Name.LocalName == "Method"))
            {
                XElement result = new XElement(soapNs + "Result", new XAttribute("ID", method.Attribute("ID").Value + "," + method.Attribute("Cmd").Value));
                var fields = method.Elements().Where(e => e.Name.LocalName == "Field").ToList();
                XElement idField = fields.FirstOrDefault(f => f.Attribute("Name").Value == "ID");
                SPItemData item = idField == null ? null : list.Items.FirstOrDefault(i => i.Id.ToString() == idField.Value.Trim());
                // Only Cmd Update is carried out; New and Delete, which SharePoint supports, get
                // the same 0x81020016 error as an update of a missing item.
                if (method.Attribute("Cmd").Value != "Update" || item == null)
                {
                    result.Add(new XElement(soapNs + "ErrorCode", "0x81020016"), new XElement(soapNs + "ErrorText", "Item does not exist. It may have been deleted by another user."));
                }
                else
                {
                    foreach (XElement field in fields.Where(f => f != idField)) item.Fields[field.Attribute("Name").Value] = field.Value;
                    result.Add(new XElement(soapNs + "ErrorCode", "0x00000000"), RowElement(item, baseUrl));
                }
                results.Add(result);
            }
            return results;
        }

        private static XElement EnumerateFolder(Web web, string folderUrl)
        {
            string folder;
            string path = Uri.UnescapeDataString(new Uri(folderUrl).AbsolutePath).TrimEnd('/');
            SPListData list = Store.ListOfPath(path, out folder);
            if (list == null) throw new ArgumentException("Folder not found: " + folderUrl);
            // Each entry has only Url and IsFolder; SharePoint's _sFPUrl also carries
            // LastModified.
            var children = list.Items.Where(i => i.Folder == folder).Select(i => new XElement(soapNs + "_sFPUrl",
                new XElement(soapNs + "Url", i.FileRef.Substring(web.Url.Length + 1)), new XElement(soapNs + "IsFolder", i["FSObjType"] == "1" ? "true" : "false"))).ToList();
            return new XElement(soapNs + "EnumerateFolderResponse", new XElement(soapNs + "EnumerateFolderResult", 0),
                children.Count > 0 ? new XElement(soapNs + "vUrls", children) : null);
        }
    }
}
