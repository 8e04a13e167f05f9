/*
 * Builds a lazily loaded tree of SharePoint sites, document libraries and folders by calling the
 * Webs, Lists and SiteData SOAP services, and returns the user's chosen location through public
 * fields once the form closes. The constructor sets credentials and an optional proxy on the three
 * shared service clients, then adds one root node per configured site collection. Each node's
 * ImageIndex records its kind (0 site, 1 library, 2 folder, 4 error, 5 to 7 empty placeholders),
 * its Name holds the web URL used for later service calls, and its Tag holds the location handed
 * back on Save. Clicking a childless node calls the loader that matches its kind, and every loader
 * adds at least one child before expanding the node.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Net;
using System.Xml;

namespace SharePointTreeView
{
    public partial class TreeViewForm : Form
    {
        /// <summary>
        /// Settings passed in as strings; the switch-like ones are compared with exact,
        /// case-sensitive literals such as "Yes" and "No", so any other value counts as neither.
        /// </summary>
        private string SiteCollectionURLs;
        private string SitesInDomain;
        private string UseProxy;
        private string ExternalUserName;
        private string ExternalPassword;
        private string ExternalDomain;
        private string ProxyAddress;
        private int ProxyPort;
        private string ProxyUserName;
        private string ProxyPassword;
        private string ProxyDomain;
        private string LimitToContentTypes;
        private string ShowFolders;
        private string ShowCopyMove;

        /// <summary>
        /// The three service clients are shared by every loader, and each loader points the
        /// client's Url at the target web just before calling it, so the Url must be set before
        /// every call.
        /// </summary>
        private WebProxy proxy;
        private TreeViewClassLib.SPWebsService.Webs websServ;
        private TreeViewClassLib.SPListsService.Lists listsServ;
        private TreeViewClassLib.SPSiteDataService.SiteData siteDataServ;
        /// <summary>
        /// Results read by the caller after the form closes: Save fills them from the selected
        /// node, and Cancel resets them to empty strings.
        /// </summary>
        public string saveLocation;
        public string webURL;
        public string copyMove;
        public string libraryName;

        public TreeViewForm(string SiteCollectionURLsIN, string SitesInDomainIN, string UseProxyIN, string ExternalUserNameIN, string ExternalPasswordIN,
            string ExternalDomainIN, string ProxyAddressIN, int ProxyPortIN, string ProxyUserNameIN, string ProxyPasswordIN, string ProxyDomainIN, string LimitToContentTypesIN,
            string ShowFoldersIN, string ShowCopyMoveIN)
        {
            SiteCollectionURLs = SiteCollectionURLsIN;
            SitesInDomain = SitesInDomainIN;
            UseProxy = UseProxyIN;
            ExternalUserName = ExternalUserNameIN;
            ExternalPassword = ExternalPasswordIN;
            ExternalDomain = ExternalDomainIN;
            ProxyAddress = ProxyAddressIN;
            ProxyPort = ProxyPortIN;
            ProxyUserName = ProxyUserNameIN;
            ProxyPassword = ProxyPasswordIN;
            ProxyDomain = ProxyDomainIN;
            LimitToContentTypes = LimitToContentTypesIN;
            ShowFolders = ShowFoldersIN;
            ShowCopyMove = ShowCopyMoveIN;
            // copyMove is left out here; it only gets a value when copy/move is hidden, on Save
            // with copy/move shown, or on Cancel.
            saveLocation = "";
            webURL = "";
            libraryName = "";
            // InitializeComponent must run before the panel and tree controls used below are
            // touched.
            InitializeComponent();

            websServ = new TreeViewClassLib.SPWebsService.Webs();
            listsServ = new TreeViewClassLib.SPListsService.Lists();
            siteDataServ = new TreeViewClassLib.SPSiteDataService.SiteData();

            if (ShowCopyMove == "No") { pnlCopyMove.Visible = false; copyMove = ""; }
            // Any value other than "No" uses the current Windows login for all three services.
            if (SitesInDomain == "No")
            {
                websServ.Credentials = new NetworkCredential(ExternalUserName, ExternalPassword, ExternalDomain);
                listsServ.Credentials = new NetworkCredential(ExternalUserName, ExternalPassword, ExternalDomain);
                siteDataServ.Credentials = new NetworkCredential(ExternalUserName, ExternalPassword, ExternalDomain);
            }
            else
            {
                websServ.Credentials = CredentialCache.DefaultCredentials;
                listsServ.Credentials = CredentialCache.DefaultCredentials;
                siteDataServ.Credentials = CredentialCache.DefaultCredentials;
            }

            // The same proxy object and credentials are shared by all three clients.
            if (UseProxy == "Yes")
            {
                proxy = new WebProxy(ProxyAddress, ProxyPort);
                proxy.Credentials = new NetworkCredential(ProxyUserName, ProxyPassword, ProxyDomain);
                listsServ.Proxy = proxy;
                websServ.Proxy = proxy;
                siteDataServ.Proxy = proxy;
            }

            // A semicolon-separated list; empty entries, such as the one left by a trailing
            // semicolon, are skipped below.
            String[] colURLs = SiteCollectionURLs.Split(';');
            TreeNode tn1;

            for (int count = 0; count < colURLs.Length; count++)
            {
                if (colURLs[count].ToString().Length > 0)
                {
                    if (colURLs[count].Substring(colURLs[count].Length - 1, 1) == "/") { colURLs[count] = colURLs[count].Substring(0, colURLs[count].Length - 1); }
                    // If GetTopSiteName throws, the node has not yet been added, so the catch adds
                    // a single error node for that URL.
                    try
                    {
                        tn1 = new TreeNode();
                        tn1.Name = colURLs[count];
                        tn1.ImageIndex = 0;
                        tn1.Tag = colURLs[count];
                        tn1.Text = GetTopSiteName(colURLs[count]);
                        treeView1.Nodes.Add(tn1);
                    }
                    catch
                    {
                        tn1 = new TreeNode();
                        tn1.Name = colURLs[count];
                        tn1.ImageIndex = 4;
                        tn1.SelectedImageIndex = 4;
                        tn1.Tag = colURLs[count];
                        tn1.Text = "Error retrieving site: " + colURLs[count];
                        treeView1.Nodes.Add(tn1);
                    }
                }
            }
        }

        private string GetTopSiteName(string siteColUrlForName)
        {
            string retVal = string.Empty;
            // Points the shared Webs client at this site collection and reads the Title attribute
            // of the web it returns; any failure propagates to the constructor's catch.
            websServ.Url = siteColUrlForName + "/_vti_bin/Webs.asmx";
            XmlNode nw = websServ.GetWeb("");
            retVal = nw.Attributes["Title"].Value.ToString();

            return retVal;
        }

        /// <summary>
        /// Adds one site node per child web of url, using its Title as text and its Url as both
        /// Name and Tag.
        /// </summary>
        private void GetWebs(string url, TreeNode parent)
        {
            TreeNode tn;

            try
            {
                websServ.Url = url + "/_vti_bin/Webs.asmx";
                XmlNode wc = websServ.GetWebCollection();
                if (wc.HasChildNodes)
                {
                    foreach (XmlElement el in wc)
                    {
                        tn = new TreeNode();
                        tn.Name = el.Attributes["Url"].Value.ToString();
                        tn.ImageIndex = 0;
                        tn.SelectedImageIndex = 0;
                        tn.Text = el.Attributes["Title"].Value.ToString();
                        tn.Tag = el.Attributes["Url"].Value.ToString();
                        parent.Nodes.Add(tn);
                    }
                }
                else
                {
                    // A placeholder child keeps the node from being reloaded, since the click
                    // handler only loads nodes that have no children.
                    tn = new TreeNode();
                    tn.Name = "no site";
                    tn.ImageIndex = 5;
                    tn.SelectedImageIndex = 5;
                    tn.Text = "(No sub sites)";
                    tn.Tag = "no site";
                    parent.Nodes.Add(tn);
                }
            }
            catch 
            {
                tn = new TreeNode();
                tn.Name = "error";
                tn.ImageIndex = 4;
                tn.SelectedImageIndex = 4;
                tn.Text = "Error retrieving web collection";
                tn.Tag = "error";
                parent.Nodes.Add(tn);
            }

            parent.Expand();
        }

        /// <summary>
        /// Adds a library node under parent for each list whose ServerTemplate is 101, optionally
        /// limited to libraries that have one of the configured content types.
        /// </summary>
        private void GetLists(string url, TreeNode parent)
        {
            TreeNode tn;

            try
            {
                listsServ.Url = url + "/_vti_bin/Lists.asmx";
                string baseURL;
                string[] urlparts = url.Split('/');
                baseURL = urlparts[0] + "//" + urlparts[2];

                XmlNode lc = listsServ.GetListCollection();

                int defaultDocs = 0;

                foreach (XmlElement el in lc)
                {
                    // The comparison is on the attribute's text, so only the exact string "101"
                    // matches.
                    if (el.Attributes["ServerTemplate"].Value.ToString() == "101")
                    {
                        if (LimitToContentTypes != "")
                        {
                            string[] contentTypes = LimitToContentTypes.Split(';');

                            // One extra service call per matching list, fetching its content types
                            // by list title.
                            XmlNode ctc = listsServ.GetListContentTypes(el.Attributes["Title"].Value.ToString(), "");

                            bool ctFound = false;
                            // ctFound stops the outer loop and break stops the inner one, so a
                            // library is added once however many content types match.
                            for (int i = 0; i < contentTypes.Length && ctFound == false; i++)
                            {
                                if (contentTypes[i].ToString().Length > 0)
                                {
                                    foreach (XmlElement ct in ctc)
                                    {
                                        if (ct.Attributes["Name"].Value.ToString() == contentTypes[i].ToString())
                                        {
                                            string tagURL = el.Attributes["DefaultViewUrl"].Value.ToString();
                                            // Removes the last path segment and the six characters
                                            // before that slash, e.g. "/sites/a/Shared
                                            // Documents/Forms/AllItems.aspx" becomes
                                            // "/sites/a/Shared Documents".
                                            tagURL = tagURL.Substring(0, tagURL.LastIndexOf("/") - 6);

                                            tn = new TreeNode();
                                            // Name holds the library's full web URL for later
                                            // Lists and SiteData calls, while Tag holds the
                                            // library's own URL as the save location.
                                            tn.Name = baseURL + el.Attributes["WebFullUrl"].Value.ToString();
                                            tn.ImageIndex = 1;
                                            tn.SelectedImageIndex = 1;
                                            tn.Text = el.Attributes["Title"].Value.ToString();
                                            tn.Tag = baseURL + tagURL;
                                            parent.Nodes.Add(tn);
                                            defaultDocs += 1;
                                            ctFound = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            string tagURL = el.Attributes["DefaultViewUrl"].Value.ToString();
                            tagURL = tagURL.Substring(0, tagURL.LastIndexOf("/") - 6);

                            tn = new TreeNode();
                            tn.Name = baseURL + el.Attributes["WebFullUrl"].Value.ToString();
                            tn.ImageIndex = 1;
                            tn.SelectedImageIndex = 1;
                            tn.Text = el.Attributes["Title"].Value.ToString();
                            tn.Tag = baseURL + tagURL;
                            parent.Nodes.Add(tn);
                            defaultDocs += 1;
                        }
                    }
                }
                // defaultDocs counts only libraries added, so lists that were filtered out still
                // lead to this placeholder.
                if (defaultDocs == 0)
                {
                    tn = new TreeNode();
                    tn.Name = "no library";
                    tn.ImageIndex = 6;
                    tn.SelectedImageIndex = 6;
                    tn.Text = "(No available libraries)";
                    tn.Tag = "no library";
                    parent.Nodes.Add(tn);
                }
            }
            catch
            {
                tn = new TreeNode();
                tn.Name = "error";
                tn.ImageIndex = 4;
                tn.SelectedImageIndex = 4;
                tn.Text = "Error retrieving list collection";
                tn.Tag = "error";
                parent.Nodes.Add(tn);
            }

            parent.Expand();
        }

        /// <summary>
        /// Loads the folders of library listName from the web at url through a GetListItems query.
        /// </summary>
        private void GetFolders(string url, TreeNode parent, string listName)
        {
            TreeNode tn;

            try
            {
                listsServ.Url = url + "/_vti_bin/Lists.asmx";

                XmlDocument xDoc = new XmlDocument();
                // The namespace manager is needed so the rs and z prefixes in the XPath below
                // resolve against the rowset response.
                XmlNamespaceManager nsManager = new XmlNamespaceManager(xDoc.NameTable);
                nsManager.AddNamespace("soap", "http://schemas.xmlsoap.org/soap/envelope/");
                nsManager.AddNamespace("namespace", "http://schemas.microsoft.com/sharepoint/soap/");
                nsManager.AddNamespace("rs", "urn:schemas-microsoft-com:rowset");
                nsManager.AddNamespace("z", "#RowsetSchema");

                XmlNode query = xDoc.CreateNode(XmlNodeType.Element, "Query", "");
                XmlNode viewFields = xDoc.CreateNode(XmlNodeType.Element, "ViewFields", "");
                XmlNode queryOptions = xDoc.CreateNode(XmlNodeType.Element, "QueryOptions", "");

                queryOptions.InnerXml = "";
                viewFields.InnerXml = "";
                // The query returns only items whose FSObjType field equals 1.
                query.InnerXml = "<Where><Eq><FieldRef Name=\"FSObjType\" /><Value Type=\"Lookup\">1</Value></Eq></Where>";

                XmlNode ndQuery = listsServ.GetListItems(listName, null, query, viewFields, null, queryOptions, null);
                XmlNodeList rows = ndQuery.SelectNodes("rs:data/z:row", nsManager);

                if (rows.Count > 0)
                {
                    foreach (XmlElement row in rows)
                    {
                        // Rows without an ows_Title attribute are skipped; folder nodes keep the
                        // web URL in Name and the folder's encoded absolute URL in Tag.
                        if (row.Attributes["ows_Title"] != null)
                        {
                            tn = new TreeNode();
                            tn.Name = url;
                            tn.ImageIndex = 2;
                            tn.SelectedImageIndex = 2;
                            tn.Text = row.Attributes["ows_Title"].Value.ToString();
                            tn.Tag = row.Attributes["ows_EncodedAbsUrl"].Value.ToString();
                            parent.Nodes.Add(tn);
                        }
                    }
                }
                else
                {
                    tn = new TreeNode();
                    tn.Name = "no folder";
                    tn.ImageIndex = 7;
                    tn.SelectedImageIndex = 7;
                    tn.Text = "(No folders)";
                    tn.Tag = "no folder";
                    parent.Nodes.Add(tn);
                }
            }
            catch
            {
                tn = new TreeNode();
                tn.Name = "error";
                tn.ImageIndex = 4;
                tn.SelectedImageIndex = 4;
                tn.Text = "Error retrieving folder collection";
                tn.Tag = "error";
                parent.Nodes.Add(tn);
            }
            parent.Expand();
        }

        /// <summary>
        /// Lists the child folders of parentFolderURL through SiteData.EnumerateFolder, skipping
        /// items that are not folders.
        /// </summary>
        private void GetSubFolders(string url, TreeNode parent, string parentFolderURL)
        {
            TreeNode tn;

            try
            {
                siteDataServ.Url = url + "/_vti_bin/SiteData.asmx";

                TreeViewClassLib.SPSiteDataService._sFPUrl[] childItems;
                siteDataServ.EnumerateFolder(parentFolderURL, out childItems);
                // A null result gives the placeholder, while an empty array adds no children.
                if (childItems != null)
                {
                    foreach (TreeViewClassLib.SPSiteDataService._sFPUrl childItem in childItems)
                    {
                        if (childItem.IsFolder)
                        {
                            tn = new TreeNode();
                            tn.Name = url;
                            tn.ImageIndex = 2;
                            tn.SelectedImageIndex = 2;
                            // Text is the last path segment, e.g. "Shared Documents/A/B" gives
                            // "B"; Tag joins the web URL and the item's relative URL.
                            tn.Text = childItem.Url.Substring(childItem.Url.LastIndexOf("/") + 1);
                            tn.Tag = url + "/" + childItem.Url.ToString();
                            parent.Nodes.Add(tn);
                        }
                    }
                }
                else
                {
                    tn = new TreeNode();
                    tn.Name = "no sub folder";
                    tn.ImageIndex = 7;
                    tn.SelectedImageIndex = 7;
                    tn.Text = "(No sub folders)";
                    tn.Tag = "no sub folder";
                    parent.Nodes.Add(tn);
                }
            }
            catch
            {
                tn = new TreeNode();
                tn.Name = "error";
                tn.ImageIndex = 4;
                tn.SelectedImageIndex = 4;
                tn.Text = "Error retrieving subfolder collection";
                tn.Tag = "error";
                parent.Nodes.Add(tn);
            }
            parent.Expand();
        }

        private void treeView1_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            // Only nodes without children are loaded, so each node is fetched once; placeholder
            // and error children also stop any retry.
            if (e.Node.Nodes.Count == 0)
            {
                if (e.Node.ImageIndex == 0)
                {
                    // A site node gets its child sites first and its libraries after them, under
                    // the same parent.
                    GetWebs(e.Node.Name.ToString(), e.Node);
                    GetLists(e.Node.Name.ToString(), e.Node);
                    cmdSave.Enabled = false;
                }
                else if (e.Node.ImageIndex == 1)
                {
                    // The library's display text is passed as the list name for GetListItems.
                    if (ShowFolders == "Yes") { GetFolders(e.Node.Name.ToString(), e.Node, e.Node.Text.ToString()); }
                    cmdSave.Enabled = true;
                }
                else if (e.Node.ImageIndex == 2)
                {
                    // The folder's Tag serves as the folder URL to enumerate.
                    GetSubFolders(e.Node.Name.ToString(), e.Node, e.Node.Tag.ToString());
                    cmdSave.Enabled = true;
                }
            }

            // This final check sets Save for every click, whatever the branches above did: only
            // library and folder nodes enable it.
            if (e.Node.ImageIndex == 1 || e.Node.ImageIndex == 2)
            {
                cmdSave.Enabled = true;
            }
            else
            {
                cmdSave.Enabled = false;
            }
        }

        private void treeView1_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Save also follows the selection, so moving it with the keyboard off a library or
            // folder node disables Save again.
            cmdSave.Enabled = e.Node.ImageIndex == 1 || e.Node.ImageIndex == 2;
        }

        /// <summary>
        /// Save is enabled only while a library or folder node is selected, so SelectedNode is
        /// expected to be one of these; for a folder, libraryName receives the folder's name.
        /// </summary>
        private void cmdSave_Click(object sender, EventArgs e)
        {
            saveLocation = treeView1.SelectedNode.Tag.ToString();
            webURL = treeView1.SelectedNode.Name.ToString();
            libraryName = treeView1.SelectedNode.Text.ToString();

            // With copy/move shown, the checked radio button decides the value; with it hidden,
            // copyMove keeps the empty string set in the constructor.
            if (ShowCopyMove == "Yes" && rdoCopy.Checked) { copyMove = "Copy"; }
            else if (ShowCopyMove == "Yes" && rdoMove.Checked) { copyMove = "Move"; }

            this.Close();
        }

        /// <summary>
        /// Clearing every output lets the caller treat an empty saveLocation as no selection.
        /// </summary>
        private void cmdCancel_Click(object sender, EventArgs e)
        {
            saveLocation = "";
            webURL = "";
            copyMove = "";
            libraryName = "";
            this.Close();
        }        

        private void rdoCopy_CheckedChanged(object sender, EventArgs e)
        {

        }
    }
}
