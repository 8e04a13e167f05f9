// Stand-in for a SharePoint server: the in-memory store of webs, lists and items that the
// SOAP services (and the object model) answer from, loaded from a seed file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace SharePointStandIn
{
    /// <summary>
    /// Holds site collections as a tree of Web objects whose lists keep flat item records keyed by
    /// FileRef, all built once by Load from a seed XML file in which folders nest and every
    /// attribute but Name becomes a field. Lookups walk that tree: FindWeb and ListOfPath go by
    /// server-relative URL, FindList by title or Guid, and Query filters a list's root-folder items
    /// by a CAML Where and sorts them by its OrderBy.
    /// </summary>
    public class Web
    {
        public string Url;      // server-relative, without a trailing "/"
        public string Title;
        public Web Parent;
        public List<Web> Webs = new List<Web>();
        public List<SPListData> Lists = new List<SPListData>();
    }

    public class SPListData
    {
        public Guid Id = Guid.NewGuid();
        public Guid ViewId = Guid.NewGuid();
        public string Title;
        public int Template;
        public Web Web;
        public List<string> ContentTypes = new List<string>();
        public List<SPItemData> Items = new List<SPItemData>();
        public int NextId = 1;
        public string Url { get { return Web.Url + "/" + Title; } }

        public SPItemData Add(string fileRef, bool folder)
        {
            SPItemData item = new SPItemData { Id = NextId++ };
            item.Fields["FileRef"] = fileRef;
            item.Fields["FileLeafRef"] = fileRef.Substring(fileRef.LastIndexOf('/') + 1);
            item.Fields["FSObjType"] = folder ? "1" : "0";
            item.Fields["ContentType"] = folder ? "Folder" : "Document";
            if (folder) item.Fields["Title"] = item.Fields["FileLeafRef"];
            Items.Add(item);
            return item;
        }
    }

    public class SPItemData
    {
        public int Id;
        public Dictionary<string, string> Fields = new Dictionary<string, string>();
        public byte[] Content = new byte[0];
        public string FileRef { get { return Fields["FileRef"]; } }
        public string Folder { get { return FileRef.Substring(0, FileRef.LastIndexOf('/')); } }
        public string this[string name] { get { string v; return name == "ID" ? Id.ToString() : Fields.TryGetValue(name, out v) ? v : null; } }
    }

    public class Store
    {
        public List<Web> SiteCollections = new List<Web>();
        public List<XmlElement> Pages = new List<XmlElement>();
        public string Layouts;

        public static Store Load(string seedPath)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(seedPath);
            Store store = new Store();
            foreach (XmlElement el in doc.DocumentElement.SelectNodes("Web"))
                store.SiteCollections.Add(LoadWeb(el, null));
            // Paths in the seed file are relative to it.
            string dir = System.IO.Path.GetDirectoryName(seedPath);
            store.Layouts = System.IO.Path.Combine(dir, doc.DocumentElement.GetAttribute("Layouts"));
            foreach (XmlElement el in doc.DocumentElement.SelectNodes("Page"))
            {
                el.SetAttribute("Assembly", System.IO.Path.GetFullPath(System.IO.Path.Combine(dir, el.GetAttribute("Assembly"))));
                store.Pages.Add(el);
            }
            return store;
        }

        private static Web LoadWeb(XmlElement el, Web parent)
        {
            Web web = new Web { Url = el.GetAttribute("Url").TrimEnd('/'), Title = el.GetAttribute("Title"), Parent = parent };
            foreach (XmlElement child in el.SelectNodes("Web")) web.Webs.Add(LoadWeb(child, web));
            foreach (XmlElement child in el.SelectNodes("List"))
            {
                SPListData list = new SPListData { Title = child.GetAttribute("Title"), Web = web };
                list.Template = child.HasAttribute("Template") ? int.Parse(child.GetAttribute("Template")) : 101;
                list.ContentTypes.AddRange(child.GetAttribute("ContentTypes").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
                LoadItems(child, list, list.Url);
                web.Lists.Add(list);
            }
            return web;
        }

        private static void LoadItems(XmlElement el, SPListData list, string folder)
        {
            foreach (XmlElement child in el.ChildNodes.OfType<XmlElement>())
            {
                SPItemData item = list.Add(folder + "/" + child.GetAttribute("Name"), child.Name == "Folder");
                foreach (XmlAttribute a in child.Attributes)
                    if (a.Name != "Name") item.Fields[a.Name] = a.Value;
                if (child.Name == "Folder") LoadItems(child, list, item.FileRef);
                else item.Content = System.Text.Encoding.UTF8.GetBytes(child.InnerText);
            }
        }

        public IEnumerable<Web> AllWebs()
        {
            Stack<Web> todo = new Stack<Web>(SiteCollections);
            while (todo.Count > 0)
            {
                Web web = todo.Pop();
                yield return web;
                foreach (Web sub in web.Webs) todo.Push(sub);
            }
        }

        public Web FindWeb(string serverRelativeUrl)
        {
            string url = serverRelativeUrl.TrimEnd('/');
            return AllWebs().FirstOrDefault(w => string.Equals(w.Url, url, StringComparison.OrdinalIgnoreCase));
        }

        public SPListData FindList(Web web, string titleOrId)
        {
            Guid id;
            bool isId = Guid.TryParse(titleOrId, out id);
            SPListData list = web.Lists.FirstOrDefault(l => isId ? l.Id == id : string.Equals(l.Title, titleOrId, StringComparison.OrdinalIgnoreCase));
            if (list == null) throw new ArgumentException("List does not exist: " + titleOrId);
            return list;
        }

        // The list whose folder holds the given server-relative path, or null.
        public SPListData ListOfPath(string path, out string folder)
        {
            folder = path.TrimEnd('/');
            foreach (Web web in AllWebs())
                foreach (SPListData list in web.Lists)
                    if (string.Equals(folder, list.Url, StringComparison.OrdinalIgnoreCase) || folder.StartsWith(list.Url + "/", StringComparison.OrdinalIgnoreCase))
                        return list;
            return null;
        }

        // Items of the list's root folder matching the CAML query's Where, sorted by its OrderBy.
        public static List<SPItemData> Query(SPListData list, XmlNode query)
        {
            XmlElement where = query == null ? null : query.SelectSingleNode("descendant-or-self::Where") as XmlElement;
            XmlElement orderBy = query == null ? null : query.SelectSingleNode("descendant-or-self::OrderBy/FieldRef") as XmlElement;
            List<SPItemData> items = list.Items.Where(i => i.Folder == list.Url && (where == null || Matches(i, where.FirstChild as XmlElement))).ToList();
            if (orderBy != null)
            {
                string field = orderBy.GetAttribute("Name");
                Comparison<SPItemData> compare = (a, b) => CompareValues(a[field], b[field]);
                items.Sort(compare);
                if (orderBy.GetAttribute("Ascending").ToUpperInvariant() == "FALSE") items.Reverse();
            }
            return items;
        }

        public static List<SPItemData> Query(SPListData list, string caml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<Query>" + caml + "</Query>");
            return Query(list, doc.DocumentElement);
        }

        private static bool Matches(SPItemData item, XmlElement op)
        {
            if (op == null) return true;
            XmlElement[] args = op.ChildNodes.OfType<XmlElement>().ToArray();
            switch (op.Name)
            {
                case "And": return Matches(item, args[0]) && Matches(item, args[1]);
                case "Eq":
                    XmlElement fieldRef = args.First(a => a.Name == "FieldRef");
                    XmlElement value = args.First(a => a.Name == "Value");
                    return item[fieldRef.GetAttribute("Name")] == value.InnerText;
                // Only And (on its first two children) and Eq are understood here, whereas
                // SharePoint's CAML also has Or, Neq, Lt, Gt, Contains and more, which in this
                // stub end in NotSupportedException.
                default: throw new NotSupportedException("CAML operator not supported: " + op.Name);
            }
        }

        private static int CompareValues(string a, string b)
        {
            DateTime da, db;
            if (DateTime.TryParse(a, CultureInfo.InvariantCulture, DateTimeStyles.None, out da) && DateTime.TryParse(b, CultureInfo.InvariantCulture, DateTimeStyles.None, out db))
                return da.CompareTo(db);
            return string.CompareOrdinal(a, b);
        }
    }
}
