// Stand-in for SharePoint's server object model: the members the web part calls, reading the
// same in-memory store as the SOAP services.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using SharePointStandIn;

namespace Microsoft.SharePoint
{
    public class SPContext
    {
        // The page being served sets the context of its site and web.
        public static SPContext Current { get { return (SPContext)HttpContext.Current.Items[typeof(SPContext)]; } }

        internal SPContext(SPSite site, SPWeb web)
        {
            Site = site;
            Web = web;
        }

        public SPSite Site { get; private set; }

        public SPWeb Web { get; private set; }
    }

    public class SPSite
    {
        internal SPSite(string url) { Url = url; }

        public string Url { get; private set; }
    }

    public class SPWeb
    {
        internal SPWeb(SharePointStandIn.Web web) { ServerRelativeUrl = web.Url; Lists = new SPListCollection(web); }

        public string ServerRelativeUrl { get; private set; }

        public SPListCollection Lists { get; private set; }
    }

    public class SPListCollection
    {
        private readonly SharePointStandIn.Web web;

        internal SPListCollection(SharePointStandIn.Web web) { this.web = web; }

        public SPList this[string strListName] { get { return new SPList(SharePointServer.Store.FindList(web, strListName)); } }
    }

    public class SPList
    {
        private readonly SPListData list;

        internal SPList(SPListData list) { this.list = list; }

        public SPListItemCollection GetItems(SPQuery query)
        {
            return new SPListItemCollection(Store.Query(list, query.Query).Select(i => new SPListItem(i)).ToList());
        }
    }

    public class SPQuery
    {
        public string Query { get; set; }
    }

    public class SPListItemCollection : IEnumerable
    {
        private readonly List<SPListItem> items;

        internal SPListItemCollection(List<SPListItem> items) { this.items = items; }

        public int Count { get { return items.Count; } }

        public IEnumerator GetEnumerator() { return items.GetEnumerator(); }
    }

    public class SPListItem
    {
        private readonly SPItemData item;

        internal SPListItem(SPItemData item)
        {
            this.item = item;
            Fields = new SPFieldCollection(item);
            File = new SPFile(item);
        }

        public object this[string fieldName] { get { return item[fieldName]; } }

        public int ID { get { return item.Id; } }

        public SPFieldCollection Fields { get; private set; }

        public SPFile File { get; private set; }
    }

    public class SPFieldCollection
    {
        private readonly SPItemData item;

        internal SPFieldCollection(SPItemData item) { this.item = item; }

        /// <summary>
        /// Looks only at this item's own field keys, where SharePoint checks the list's field
        /// definitions by internal or display name.
        /// </summary>
        public bool ContainsField(string fieldName) { return item.Fields.ContainsKey(fieldName); }
    }

    public class SPFile
    {
        private readonly SPItemData item;

        internal SPFile(SPItemData item) { this.item = item; }

        // The document icon SharePoint names after the file's extension, under /_layouts/images/.
        public string IconUrl
        {
            get
            {
                string name = item["FileLeafRef"];
                return "ic" + (name.Contains(".") ? name.Substring(name.LastIndexOf('.') + 1).ToLowerInvariant() : "gen") + ".gif";
            }
        }
    }
}

// The web part imports these namespaces and uses none of their types; each holds one so that
// the namespace exists.
namespace Microsoft.SharePoint.Administration { internal static class NamespaceMarker { } }

namespace Microsoft.SharePoint.Utilities { internal static class NamespaceMarker { } }

namespace Microsoft.SharePoint.Workflow { internal static class NamespaceMarker { } }

namespace Microsoft.SharePoint.WebControls
{
    public class CssRegistration
    {
        // The page links each registered style sheet in its head.
        public static void Register(string name)
        {
            List<string> sheets = (List<string>)HttpContext.Current.Items[typeof(CssRegistration)];
            if (sheets == null) HttpContext.Current.Items[typeof(CssRegistration)] = sheets = new List<string>();
            if (!sheets.Contains(name)) sheets.Add(name);
        }
    }
}

namespace Microsoft.SharePoint.WebPartPages
{
    public enum Storage { None, Personal, Shared }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class WebPartStorageAttribute : Attribute
    {
        public WebPartStorageAttribute(Storage storage) { }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class SPWebCategoryNameAttribute : Attribute
    {
        public SPWebCategoryNameAttribute(string category) { }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class FriendlyNameAttribute : Attribute
    {
        public FriendlyNameAttribute(string friendlyName) { }
    }
}
