/*
 * Outlook add-in that copies or moves the selected mails into a SharePoint library through the
 * Lists web service. Startup writes default settings to the registry if none exist, loads them
 * into fields, builds the library picker form and adds a Send to SharePoint button whose click
 * runs SendToSP. Each click rereads the registry and rebuilds the picker when any value differs
 * from the fields. It then shows the picker and saves each selected mail as a .msg under the
 * picked location. Finally it finds the new item by its file name and updates its content type and
 * metadata fields, optionally uploading and linking its attachments first.
 */
using System;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using System.Net;
using System.Text;
using Microsoft.Win32;
using SharePointTreeView;
using Mail2SharePoint.SPWebService;
using System.Xml;

namespace Mail2SharePoint
{
    public partial class M2SAddin
    {
        /// <summary>
        /// Library picker form; built at startup and rebuilt by SendToSP when settings change. Its
        /// saveLocation, webURL, copyMove and libraryName are read after ShowDialog returns.
        /// </summary>
        private TreeViewForm tree;
        /// <summary>
        /// Picker results for the current send, reset to empty before each dialog so an earlier
        /// pick is never reused.
        /// </summary>
        private string saveLocation;
        private string saveWebURL;
        private string copyMove;
        private string libraryName;
        private WebProxy proxy;
        /// <summary>
        /// Settings copied from the registry by LoadSettings, kept as the strings stored there and
        /// compared against the registry on every send.
        /// </summary>
        private string siteColURLs;
        private string saveAttachments;
        private string sitesInDomain;
        private string externalDomain;
        private string externalUsername;
        /// <summary>
        /// Base64 text as stored in the registry; passed through base64Decode wherever a credential
        /// is built.
        /// </summary>
        private string externalPassword;
        private string useProxy;
        private string proxyAddress;
        private int proxyPort;
        private string proxyDomain;
        private string proxyUsername;
        private string proxyPassword;
        /// <summary>
        /// Set once at startup to M2S_Email and passed to every picker; LoadSettings leaves it
        /// alone.
        /// </summary>
        private string contentTypeName;
        /// <summary>
        /// Kept in a field so the button and its Click handler stay referenced for the add-in's
        /// lifetime.
        /// </summary>
        private CommandBarButton sendButton;

        /// <summary>
        /// Leaves a folder's property pages unchanged.
        /// </summary>
        void ns_OptionsPagesAdd(PropertyPages Pages, MAPIFolder Folder)
        { }

        /// <summary>
        /// Adds the add-in's own page, titled Mail2SharePoint, to Outlook's Options dialog.
        /// </summary>
        void Application_OptionsPagesAdd(PropertyPages Pages)
        {
            Pages.Add(new M2SOptionPage(), "Mail2SharePoint");
        }

        /// <summary>
        /// Click handler of the Send to SharePoint button.
        /// </summary>
        private void SendToSP(Microsoft.Office.Core.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Office\Outlook\Addins\Mail2SharePoint\Settings");
            try
            {
                // Any value that differs from the loaded fields, for example sites edited on the
                // options page since startup, triggers a reload. A missing registry value makes
                // ToString throw, and a non-numeric ProxyPort makes int.Parse throw.
                if (siteColURLs != key.GetValue("SiteColURLs").ToString() || saveAttachments != key.GetValue("SaveAttachments").ToString() || sitesInDomain != key.GetValue("SitesInDomain").ToString() || externalDomain != key.GetValue("ExternalDomain").ToString() ||
                    externalUsername != key.GetValue("ExternalUsername").ToString() || externalPassword != key.GetValue("ExternalPassword").ToString() || useProxy != key.GetValue("UseProxy").ToString() ||
                    proxyAddress != key.GetValue("ProxyAddress").ToString() || proxyPort != int.Parse(key.GetValue("ProxyPort").ToString()) || proxyDomain != key.GetValue("ProxyDomain").ToString() || proxyUsername != key.GetValue("ProxyUsername").ToString() ||
                    proxyPassword != key.GetValue("ProxyPassword").ToString())
                {
                    LoadSettings();
                    // The picker takes the settings at construction, so a new one is built to show
                    // the new sites.
                    tree = new TreeViewForm(siteColURLs, sitesInDomain, useProxy, externalUsername, base64Decode(externalPassword), externalDomain, proxyAddress, proxyPort, proxyUsername, base64Decode(proxyPassword), proxyDomain, contentTypeName, "No", "Yes");
                }
            }
            finally
            {
                // Closed in finally so the key is released even when a read throws.
                key.Close();
            }
            saveLocation = string.Empty;
            saveWebURL = string.Empty;
            copyMove = string.Empty;
            libraryName = string.Empty;
            string fileName = string.Empty;
            string senderName = string.Empty;
            string senderEmailAddress = string.Empty;
            string receivedBy = string.Empty;
            String timeSent = string.Empty;
            string timeProcessed = string.Empty;
            string recipients = string.Empty;
            string cc = string.Empty;
            string to = string.Empty;
            string subject = string.Empty;
            string body = string.Empty;
            string attachmentFileName = string.Empty;
            String timeCreate = string.Empty;
            string itemFullName = string.Empty;
            // Modal; the picked location is only known after the user closes the form.
            tree.ShowDialog();
            saveLocation = tree.saveLocation;
            saveWebURL = tree.webURL;
            copyMove = tree.copyMove;
            libraryName = tree.libraryName;
            // When the form returns no location, nothing is uploaded.
            if (saveLocation != string.Empty)
            {
                Lists listObj = new Lists();
                // Only the exact value "No" uses the stored account; any other value uses the
                // current Windows user's default credentials.
                if (sitesInDomain == "No")
                    listObj.Credentials = new System.Net.NetworkCredential(externalUsername, base64Decode(externalPassword), externalDomain);
                else
                    listObj.Credentials = System.Net.CredentialCache.DefaultCredentials;
                // The Lists web service of the web the user picked.
                listObj.Url = saveWebURL + "/_vti_bin/Lists.asmx";
                // Only the exact value "Yes" routes the calls through the proxy, with its own
                // decoded credentials.
                if (useProxy == "Yes")
                {
                    proxy = new WebProxy(proxyAddress, proxyPort);
                    proxy.Credentials = new System.Net.NetworkCredential(proxyUsername, base64Decode(proxyPassword), proxyDomain);
                    listObj.Proxy = proxy;
                }
                
                string attachmentsListName = string.Empty;
                string attachmentsViewName = string.Empty;
                string mailItemsListName = string.Empty;
                string mailItemsViewName = string.Empty;

                try
                {
                    // With an empty view name, the result's first child describes the list and its
                    // second child the view. Their Name attributes are used as the list name for
                    // UpdateListItems and as the Batch ViewName.
                    XmlNode mailItemsListView = listObj.GetListAndView(libraryName, "");
                    mailItemsListName = mailItemsListView.ChildNodes[0].Attributes["Name"].Value;
                    mailItemsViewName = mailItemsListView.ChildNodes[1].Attributes["Name"].Value;
                    // The same library is asked again, so attachment items land in the same list
                    // as the mails.
                    XmlNode attachmentsListView = listObj.GetListAndView(libraryName, "");
                    attachmentsListName = attachmentsListView.ChildNodes[0].Attributes["Name"].Value;
                    attachmentsViewName = attachmentsListView.ChildNodes[1].Attributes["Name"].Value;
                    XmlDocument sharepointQueryDoc = new XmlDocument();
                    // Update batch for mail items; its inner Method is replaced for every mail, so
                    // one element serves the whole selection.
                    XmlElement sharepointQueryElem = sharepointQueryDoc.CreateElement("Batch");
                    sharepointQueryElem.SetAttribute("OnError", "Continue");
                    sharepointQueryElem.SetAttribute("ListVersion", "1");
                    sharepointQueryElem.SetAttribute("ViewName", mailItemsViewName);
                    XmlDocument xmlCommandDoc = new XmlDocument();
                    // Query parts shared by every lookup below; only the ID field is requested.
                    XmlNode queryNode = xmlCommandDoc.CreateNode(XmlNodeType.Element, "Query", "");
                    XmlNode viewFieldsNode = xmlCommandDoc.CreateNode(XmlNodeType.Element, "ViewFields", "");
                    XmlNode queryOptionsNode = xmlCommandDoc.CreateNode(XmlNodeType.Element, "QueryOptions", "");
                    queryOptionsNode.InnerXml = "";
                    viewFieldsNode.InnerXml = "<FieldRef Name='ID' />";

                    XmlNameTable nameTable = xmlCommandDoc.NameTable;
                    XmlNamespaceManager nsmRequest = new XmlNamespaceManager(nameTable);
                    // Prefixes for the rowset namespaces of the GetListItems result, needed by the
                    // rs:data/z:row path.
                    nsmRequest.AddNamespace("rs", "urn:schemas-microsoft-com:rowset");
                    nsmRequest.AddNamespace("z", "#RowsetSchema");

                    // Each selected item is handled in turn; the per-mail values are cleared first
                    // so a field absent on this mail does not keep the previous mail's text.
                    foreach (object obj in Application.ActiveExplorer().Selection)
                    {
                        cc = string.Empty;
                        senderName = string.Empty;
                        senderEmailAddress = string.Empty;
                        receivedBy = string.Empty;
                        timeSent = string.Empty;
                        timeProcessed = string.Empty;
                        subject = string.Empty;
                        body = string.Empty;
                        recipients = string.Empty;
                        timeCreate = string.Empty;
                        to = string.Empty;
                        itemFullName = string.Empty;
                        // Stays "0" unless an attachment is actually saved.
                        string hasAttachments = "0";
                        if (obj is MailItem)
                        {
                            // A new GUID names the .msg, so repeated sends of one mail never
                            // collide. The same GUID becomes M2S_ParentGUID of its attachments.
                            fileName = System.Guid.NewGuid().ToString();
                            // This full path is also written into each attachment's
                            // M2S_ParentEmailLink.
                            itemFullName = saveLocation + @"/" + fileName + ".msg";
                            ((MailItem)obj).SaveAs(itemFullName, this.missing);
                            // Finds the item just saved by its leaf name; the GUID holds only hex
                            // digits and dashes, so it needs no escaping.
                            queryNode.InnerXml = "<Where><Eq><FieldRef Name='FileLeafRef'/><Value Type='Text'>" + fileName + ".msg" + "</Value></Eq></Where>";

                            XmlNode mailItems = listObj.GetListItems(libraryName, null, queryNode, viewFieldsNode, null, queryOptionsNode, null);
                            // ID of the first matching row. If no row matches, SelectSingleNode
                            // returns null and the outer catch reports the error.
                            string mailItemId = mailItems.SelectSingleNode("rs:data/z:row", nsmRequest).Attributes["ows_ID"].Value.ToString();

                            if (((MailItem)obj).CC != null)
                                cc = ((MailItem)obj).CC.ToString();
                            DateTime cre = ((MailItem)obj).CreationTime;
                            // Fields are not zero-padded. For example, 28 March 2024 09:16:11
                            // becomes "2024-3-28 9:16:11".
                            timeCreate = cre.Year + "-" + cre.Month + "-" + cre.Day + " " + cre.Hour + ":" + cre.Minute + ":" + cre.Second;
                            receivedBy = ((MailItem)obj).ReceivedByName.ToString();
                            DateTime received = ((MailItem)obj).ReceivedTime;
                            timeProcessed = received.Year + "-" + received.Month + "-" + received.Day + " " + received.Hour + ":" + received.Minute + ":" + received.Second;
                            foreach (Recipient recipient in ((MailItem)obj).Recipients)
                                recipients = recipients + recipient.Name + ";";
                            senderName = ((MailItem)obj).SenderName.ToString();
                            senderEmailAddress = ((MailItem)obj).SenderEmailAddress.ToString();
                            DateTime sent = ((MailItem)obj).SentOn;
                            timeSent = sent.Year + "-" + sent.Month + "-" + sent.Day + " " + sent.Hour + ":" + sent.Minute + ":" + sent.Second;
                            if (((MailItem)obj).Subject != null)
                            {
                                subject = ((MailItem)obj).Subject.ToString();
                                // The subject goes into the batch without SecurityElement.Escape,
                                // so markup characters are removed and & becomes +. For example,
                                // "A & <B>" becomes "A + B". NUL and U+0001 are dropped because
                                // XML cannot carry them.
                                subject = subject.Replace("<", "").Replace(">", "").Replace("&", "+").Replace("\0", "").Replace("\u0001", "");
                            }
                            if (((MailItem)obj).HTMLBody != null)
                            {
                                // The HTML body is preferred; the plain body is used only when
                                // there is no HTML body.
                                body = ((MailItem)obj).HTMLBody.ToString();
                                // & is replaced first so the &lt; and &gt; added next are not
                                // escaped twice. For example, "<p>Hi & bye</p>" becomes
                                // "&lt;p&gt;Hi &amp; bye&lt;/p&gt;", which the batch XML turns
                                // back into the original HTML.
                                body = body.Replace("&", "&amp;").Replace(">", "&gt;").Replace("<", "&lt;").Replace("\0", "").Replace("\u0001", "");
                            }
                            else if (((MailItem)obj).Body != null)
                            {
                                body = ((MailItem)obj).Body.ToString();
                                // Same cleaning as the subject, since a plain body is also
                                // inserted unescaped.
                                body = body.Replace("<", "").Replace(">", "").Replace("&", "+").Replace("\0", "").Replace("\u0001", "");
                            }
                            if (((MailItem)obj).To != null)
                            {
                                to = ((MailItem)obj).To.ToString();
                            }
                            // Attachments are uploaded only when the setting is exactly "Yes";
                            // otherwise HasAttachments stays "0" even for a mail that has some.
                            if (((MailItem)obj).Attachments.Count > 0 && saveAttachments == "Yes")
                            {
                                // Separate batch for attachment items, created once per mail and
                                // reused for each of its attachments.
                                XmlElement sharepointQueryElem2 = sharepointQueryDoc.CreateElement("Batch");
                                sharepointQueryElem2.SetAttribute("OnError", "Continue");
                                sharepointQueryElem2.SetAttribute("ListVersion", "1");
                                sharepointQueryElem2.SetAttribute("ViewName", attachmentsViewName);
                                XmlNode queryNode2 = xmlCommandDoc.CreateNode(XmlNodeType.Element, "Query", "");
                                XmlNode viewFieldsNode2 = xmlCommandDoc.CreateNode(XmlNodeType.Element, "ViewFields", "");
                                XmlNode queryOptionsNode2 = xmlCommandDoc.CreateNode(XmlNodeType.Element, "QueryOptions", "");
                                queryOptionsNode2.InnerXml = "";
                                viewFieldsNode2.InnerXml = "<FieldRef Name='ID' />";
                                string attachmentId = "";
                                // Outlook's attachment collection is indexed from 1 to Count.
                                for (int i = 1; i <= ((MailItem)obj).Attachments.Count; i++)
                                {
                                    Microsoft.Office.Interop.Outlook.Attachment newAttachment = ((MailItem)obj).Attachments[i];
                                    try
                                    {
                                        // Only attachments whose Position is 0 are uploaded; the
                                        // rest are skipped without a message.
                                        if (newAttachment.Position == 0)
                                        {
                                            attachmentFileName = System.Guid.NewGuid().ToString();
                                            // Stored under a new GUID with the original extension,
                                            // so a name without an extension such as "notes"
                                            // becomes just the GUID. The original name is kept in
                                            // M2S_Filename.
                                            string attachFullPath = saveWebURL + "/" + libraryName + "/" + attachmentFileName + System.IO.Path.GetExtension(newAttachment.FileName);
                                            newAttachment.SaveAsFile(attachFullPath);
                                            // Set once the file is written, so the mail is flagged
                                            // even if the metadata update below fails.
                                            hasAttachments = "1";
                                            queryNode2.InnerXml = "<Where><Eq><FieldRef Name='FileLeafRef'/><Value Type='Text'>" + attachmentFileName + System.IO.Path.GetExtension(newAttachment.FileName) + "</Value></Eq></Where>";

                                            // Looks the uploaded file up by its GUID name, as for
                                            // the mail.
                                            XmlNode mailItems2 = listObj.GetListItems(libraryName, null, queryNode2, viewFieldsNode2, null, queryOptionsNode2, null);
                                            attachmentId = mailItems2.SelectSingleNode("rs:data/z:row", nsmRequest).Attributes["ows_ID"].Value.ToString();

                                            // Links the attachment to its mail through the mail's
                                            // full path and GUID; the attachment's own name is
                                            // escaped.
                                            sharepointQueryElem2.InnerXml = "<Method ID='1' Cmd='Update'><Field Name='ID'>" + attachmentId + "</Field>" + "<Field Name='ContentType'>M2S_Attachment</Field>" + "<Field Name='M2S_Filename'>" + System.Security.SecurityElement.Escape(newAttachment.FileName) + "</Field>" + "<Field Name='M2S_ParentEmailLink'>" + System.Security.SecurityElement.Escape(itemFullName) + "</Field>" + "<Field Name='M2S_ParentGUID'>" + fileName + "</Field></Method>";
                                            listObj.UpdateListItems(attachmentsListName, sharepointQueryElem2);
                                        }
                                    }
                                    catch (System.Exception)
                                    {
                                        // A failure affects only this attachment; the loop goes on
                                        // with the next one and the mail is still updated.
                                        MessageBox.Show("Error uploading items");
                                    }
                                }
                            }
                            // Free-text fields are escaped here. Subject and body were already
                            // made XML-safe above, and the dates and the 0/1 flag hold no markup.
                            sharepointQueryElem.InnerXml = "<Method ID='1' Cmd='Update'><Field Name='ID'>" + mailItemId + "</Field>" + "<Field Name='ContentType'>M2S_Email</Field>" + "<Field Name='M2S_CC'>" + System.Security.SecurityElement.Escape(cc) + "</Field>" + "<Field Name='M2S_CreationTime'>" + timeCreate + "</Field>" + "<Field Name='M2S_ReceivedByName'>" + System.Security.SecurityElement.Escape(receivedBy) + "</Field>" + "<Field Name='M2S_ReceivedTime'>" + timeProcessed + "</Field>" + "<Field Name='M2S_Recipients'>" + System.Security.SecurityElement.Escape(recipients) + "</Field>" + "<Field Name='M2S_SenderName'>" + System.Security.SecurityElement.Escape(senderName) + "</Field>" + "<Field Name='M2S_SenderEmailAddress'>" + System.Security.SecurityElement.Escape(senderEmailAddress) + "</Field>" + "<Field Name='M2S_SentOn'>" + timeSent + "</Field>" + "<Field Name='M2S_Subject'>" + subject + "</Field>" + "<Field Name='M2S_To'>" + System.Security.SecurityElement.Escape(to) + "</Field>" + "<Field Name='M2S_Body'>" + body + "</Field>" + "<Field Name='M2S_HasAttachments'>" + hasAttachments + "</Field>" + "</Method>";
                            // Sets content type and metadata on the item that SaveAs created.
                            listObj.UpdateListItems(mailItemsListName, sharepointQueryElem);
                            // Move deletes the Outlook mail only after its SharePoint update call
                            // has returned.
                            if (copyMove == "Move")
                            {
                                ((MailItem)obj).Delete();
                            }
                        }
                        else
                        {
                            // Items that are not mails, such as posts, get this message and the
                            // loop continues with the next selected item.
                            MessageBox.Show("Current mail item not supported");
                        }
                    }
                }
                catch (System.Exception)
                {
                    // Any other failure ends the whole send; items already processed stay in
                    // SharePoint and the rest are not sent.
                    MessageBox.Show("Error uploading items");
                }
            }
        }

        /// <summary>
        /// Resolves a folder path such as "Mailbox/Inbox/Sub" by separator-separated names from the
        /// session's top-level folders.
        /// </summary>
        private MAPIFolder GetFolderFromPath(string path)
        {
            // Both separators are accepted, and empty segments from leading, trailing or doubled
            // separators are dropped.
            path = path.Replace(@"/", @"\");
            string[] folders = path.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
            // The first segment names a top-level folder; a path with no segments has no element 0
            // and indexing it throws.
            MAPIFolder folder = Application.Session.Folders[folders[0]];
            for (int i = 1; i < folders.Length; i++)
            {
                // Each further segment is looked up among the previous folder's subfolders.
                folder = folder.Folders[folders[i]];
            }
            return folder;
        }

        /// <summary>
        /// Runs once when the add-in loads, before the button exists.
        /// </summary>
        private void M2SAddin_Startup(object sender, System.EventArgs e)
        {
            RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Office\Outlook\Addins\Mail2SharePoint\Settings");
            // On first run the key does not exist yet, so it is created with defaults that
            // LoadSettings and SendToSP can read.
            if (key == null)
            {
                // The values the options page saves when nothing is entered (an empty password is
                // empty in base64 too).
                key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Office\Outlook\Addins\Mail2SharePoint\Settings");
                key.SetValue("SiteColURLs", "");
                key.SetValue("SaveAttachments", "No");
                key.SetValue("SitesInDomain", "Yes");
                key.SetValue("ExternalDomain", "");
                key.SetValue("ExternalUsername", "");
                key.SetValue("ExternalPassword", "");
                key.SetValue("UseProxy", "No");
                key.SetValue("ProxyAddress", "");
                key.SetValue("ProxyPort", "80");
                key.SetValue("ProxyDomain", "");
                key.SetValue("ProxyUsername", "");
                key.SetValue("ProxyPassword", "");
            }
            // Closed before LoadSettings, which opens the key again itself.
            key.Close();
            LoadSettings();
            // Must be set before the picker is built, because the picker receives it at
            // construction.
            contentTypeName = "M2S_Email";
            tree = new TreeViewForm(siteColURLs, sitesInDomain, useProxy, externalUsername, base64Decode(externalPassword), externalDomain, proxyAddress, proxyPort, proxyUsername, base64Decode(proxyPassword), proxyDomain, contentTypeName, "No", "Yes");

            // Registers the handler that puts the add-in's page into Outlook's Options dialog.
            Application.OptionsPagesAdd += new ApplicationEvents_11_OptionsPagesAddEventHandler(Application_OptionsPagesAdd);
            // Adds the button to the active explorer's Standard command bar; the final true makes
            // the control temporary.
            sendButton = (CommandBarButton)Application.ActiveExplorer().CommandBars["Standard"].Controls.Add(MsoControlType.msoControlButton, missing, missing, missing, true);
            sendButton.Caption = "Send to SharePoint";
            // Each click of the button runs SendToSP.
            sendButton.Click += new _CommandBarButtonEvents_ClickEventHandler(SendToSP);
        }

        // Reads the settings that the options page saves into the fields SendToSP compares.
        private void LoadSettings()
        {
            // Opened for reading only; the values are written by Startup defaults or the options
            // page.
            RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Office\Outlook\Addins\Mail2SharePoint\Settings");
            try
            {
                siteColURLs = key.GetValue("SiteColURLs").ToString();
                saveAttachments = key.GetValue("SaveAttachments").ToString();
                sitesInDomain = key.GetValue("SitesInDomain").ToString();
                externalDomain = key.GetValue("ExternalDomain").ToString();
                externalUsername = key.GetValue("ExternalUsername").ToString();
                externalPassword = key.GetValue("ExternalPassword").ToString();
                useProxy = key.GetValue("UseProxy").ToString();
                proxyAddress = key.GetValue("ProxyAddress").ToString();
                // A non-numeric port throws FormatException, and a missing value throws on
                // ToString; finally still closes the key.
                proxyPort = int.Parse(key.GetValue("ProxyPort").ToString());
                proxyDomain = key.GetValue("ProxyDomain").ToString();
                proxyUsername = key.GetValue("ProxyUsername").ToString();
                proxyPassword = key.GetValue("ProxyPassword").ToString();
            }
            finally
            {
                key.Close();
            }
        }

        /// <summary>
        /// Nothing is released on shutdown.
        /// </summary>
        private void M2SAddin_Shutdown(object sender, System.EventArgs e)
        {
        }
        #region VSTO generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InternalStartup()
        {
            // Wires startup and shutdown; the button and options page exist only after Startup has
            // run.
            this.Startup += new System.EventHandler(M2SAddin_Startup);
            this.Shutdown += new System.EventHandler(M2SAddin_Shutdown);
        }

        /// <summary>
        /// Decodes base64 text as UTF-8. Text that is not valid base64 makes
        /// Convert.FromBase64String throw FormatException.
        /// </summary>
        public string base64Decode(string sData)
        {
            // Create a UTF8Encoding object we will use to decode our byte[] into a string
            UTF8Encoding encoder = new UTF8Encoding();
            // A Decoder is used so the character count can be computed before allocating the
            // array.
            Decoder utf8Decode = encoder.GetDecoder();

            // Convert the base 64 string into a byte[]
            byte[] todecode_byte = Convert.FromBase64String(sData);

            // Allocate a char[] based on the byte count
            int charCount = utf8Decode.GetCharCount(todecode_byte, 0, todecode_byte.Length);
            // Sized exactly from GetCharCount, so GetChars fills the whole array.
            char[] decoded_char = new char[charCount];

            // Decode the byte[] into our char[]
            utf8Decode.GetChars(todecode_byte, 0, todecode_byte.Length, decoded_char, 0);

            // Put the string back together
            string result = new String(decoded_char);
            return result;
        }
        #endregion
    }

}
