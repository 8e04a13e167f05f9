/*
 * The web part renders a two-pane mail reader over one SharePoint library, with shared properties
 * setting the library name and the pane sizes. PreRender registers the external script once per
 * page. CreateChildControls queries the library for items of content type M2S_Email, newest first,
 * and collects each message's fields and attachments. Each message becomes a clickable row in the
 * left pane that passes its data to the client function selectEmail. The right pane holds header
 * spans with fixed ids and an iframe. The newest row's selectEmail call is also emitted as an
 * inline script, so a message is shown as soon as the page loads.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Workflow;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using System.Runtime.InteropServices;
using System.IO;
using System.Web;

namespace Mail2SharePointServer
{
    [Guid("d8628d06-ef33-42f3-82ab-9dc62e76932e")]
    public class M2S_EmailViewer : System.Web.UI.WebControls.WebParts.WebPart
    {
        public M2S_EmailViewer()
        {
            // PreRender is hooked here so that the script tag is registered on every request
            // before the page renders.
            this.PreRender += new EventHandler(EmailViewer_PreRender);
        }

        /// <summary>
        /// The name must match a list title in the current web, because CreateChildControls looks
        /// the list up by this string; with no match the lookup fails and only the error message is
        /// shown.
        /// </summary>
        private string libName = "M2S_Email";

        /// <summary>
        /// Shared personalization means that every user sees the value an editor sets in the tool
        /// pane.
        /// </summary>
        [WebBrowsable(true), Personalizable(PersonalizationScope.Shared), WebPartStorage(Storage.Shared), SPWebCategoryName("Mail2SharePoint Settings"), FriendlyName("Library Name"), WebDescription("Name of Email library to display")]
        public string LibName
        {
            get { return libName; }
            set { libName = value; }
        }

        /// <summary>
        /// The value goes into the CSS width without a range check, so zero or a negative number is
        /// written as it stands.
        /// </summary>
        private int leftWidth = 330;

        [WebBrowsable(true), Personalizable(PersonalizationScope.Shared), WebPartStorage(Storage.Shared), SPWebCategoryName("Mail2SharePoint Settings"), FriendlyName("Left panel width (px)"), WebDescription("Left panel width (px)")]
        public int LeftWidth
        {
            get { return leftWidth; }
            set { leftWidth = value; }
        }

        private int rightWidth = 600;

        [WebBrowsable(true), Personalizable(PersonalizationScope.Shared), WebPartStorage(Storage.Shared), SPWebCategoryName("Mail2SharePoint Settings"), FriendlyName("Right panel width (px)"), WebDescription("Right panel width (px)")]
        public int RightWidth
        {
            get { return rightWidth; }
            set { rightWidth = value; }
        }

        /// <summary>
        /// The same height is applied to both panes and is also passed to selectEmail as its last
        /// argument.
        /// </summary>
        private int totalHeight = 500;

        [WebBrowsable(true), Personalizable(PersonalizationScope.Shared), WebPartStorage(Storage.Shared), SPWebCategoryName("Mail2SharePoint Settings"), FriendlyName("Total Height (px)"), WebDescription("Total Height (px)")]
        public int TotalHeight
        {
            get { return totalHeight; }
            set { totalHeight = value; }
        }

        void EmailViewer_PreRender(object sender, EventArgs e)
        {
            String cstext1 = @"Mail2SharePointScript";
            String cstext2 = @"<script type=""text/javascript"" src=""/_layouts/Mail2SharePoint/EmailViewScript.js""></script>";
            // The check on the key stops a second script tag when several of these web parts sit
            // on one page.
            if (!Page.ClientScript.IsClientScriptBlockRegistered(cstext1))
                Page.ClientScript.RegisterClientScriptBlock(Page.ClientScript.GetType(), cstext1, cstext2);
        }

        protected override void CreateChildControls()
        {
            try
            {
                CssRegistration.Register(@"/_layouts/Mail2SharePoint/Mail2SharePoint.css");
                base.CreateChildControls();
                string currentMessageGUID = string.Empty;
                string subject, senderName, sentOn, to, cc, fileUrl, guid;
                string openMessage = string.Empty;
                bool firstRow = false;
                // jsString escapes a value for a single-quoted JavaScript literal.
                Func<string, string> jsString = HttpUtility.JavaScriptStringEncode;
                // The onclick call sits inside a double-quoted HTML attribute, so values are
                // JavaScript-escaped first and then attribute-encoded. For example, a sender "A&B"
                // is written as A&amp;B, and the browser turns it back into A&B before the script
                // runs.
                Func<string, string> jsStringInAttribute = value => HttpUtility.HtmlAttributeEncode(jsString(value));
                Panel outerLeftPanel = new Panel();
                Panel outerRightPanel = new Panel();
                Panel outerWrapper = new Panel();
                outerWrapper.CssClass = "outerPanel";
                outerLeftPanel.CssClass = "emailOuter";
                outerLeftPanel.Attributes.Add("name", "emailOuter");
                outerLeftPanel.Style.Add("width", LeftWidth + "px");
                outerLeftPanel.Style.Add("height", TotalHeight + "px");
                outerRightPanel.CssClass = "emailViewOuter";
                outerRightPanel.Style.Add("width", RightWidth + "px");
                outerRightPanel.Style.Add("height", TotalHeight + "px");
                SPSite cSite = SPContext.Current.Site;
                SPWeb cWeb = SPContext.Current.Web;
                SPList parentList = cWeb.Lists[this.LibName];
                SPQuery query = new SPQuery();
                // CAML sorts by M2S_SentOn descending, and the Where clause keeps only message
                // items, so attachment items stored in the same library are left out of the list.
                query.Query = "<OrderBy><FieldRef Name=\"M2S_SentOn\" Ascending=\"FALSE\"/></OrderBy>";
                query.Query += "<Where><Eq><FieldRef Name=\"ContentType\"/><Value Type=\"Text\">M2S_Email</Value></Eq></Where>";
                SPQuery attachmentQuery;
                SPListItemCollection attachmentItems;
                string attachmentList = string.Empty;
                SPListItemCollection items = parentList.GetItems(query);
                if (items != null && items.Count > 0)
                {
                    foreach (SPListItem item in items)
                    {
                        // Any exception while building one row is swallowed, so that message is
                        // dropped silently and the remaining rows still render.
                        try
                        {
                            // Every value is reset here so that a field missing on this item
                            // cannot carry over the previous message's value.
                            attachmentList = string.Empty;
                            currentMessageGUID = string.Empty;
                            subject = string.Empty;
                            senderName = string.Empty;
                            sentOn = string.Empty;
                            to = string.Empty;
                            cc = string.Empty;
                            fileUrl = string.Empty;
                            guid = string.Empty;
                            currentMessageGUID = item["FileLeafRef"].ToString();
                            // The last four characters of the file name are removed, so 'k1.abc'
                            // becomes 'k1'. The result is the key matched against the attachments'
                            // M2S_ParentGUID. A name shorter than four characters throws, and the
                            // row is skipped.
                            currentMessageGUID = currentMessageGUID.Substring(0, currentMessageGUID.Length - 4);
                            guid = item["FileRef"].ToString();
                            // Both kinds of quote are removed before any encoding, so a subject
                            // "It's done" appears as "Its done" in the list and in the viewer.
                            if (item.Fields.ContainsField("M2S_Subject") && item["M2S_Subject"] != null)
                                subject = item["M2S_Subject"].ToString().Replace("'", "").Replace("\"", "");
                            if (item.Fields.ContainsField("M2S_SenderName") && item["M2S_SenderName"] != null)
                                senderName = item["M2S_SenderName"].ToString().Replace("'", "").Replace("\"", "");
                            if (item.Fields.ContainsField("M2S_SentOn") && item["M2S_SentOn"] != null)
                                sentOn = item["M2S_SentOn"].ToString().Replace("'", "").Replace("\"", "");
                            if (item.Fields.ContainsField("M2S_To") && item["M2S_To"] != null)
                                to = item["M2S_To"].ToString().Replace("'", "").Replace("\"", "");
                            if (item.Fields.ContainsField("M2S_CC") && item["M2S_CC"] != null)
                                cc = item["M2S_CC"].ToString().Replace("'", "").Replace("\"", "");
                            if (item.Fields.ContainsField("M2S_HasAttachments") && item["M2S_HasAttachments"] != null)
                            {
                                // Only the exact text "1" triggers the attachment query; any other
                                // value is treated as no attachments.
                                if (item["M2S_HasAttachments"].ToString() == "1")
                                {
                                    attachmentQuery = new SPQuery();
                                    attachmentQuery.Query = "<OrderBy><FieldRef Name=\"Title\" Ascending=\"TRUE\"/></OrderBy>";
                                    // Attachments are other items in the same library with content
                                    // type M2S_Attachment whose parent key equals this message's
                                    // trimmed name, sorted by Title.
                                    attachmentQuery.Query += "<Where><And><Eq><FieldRef Name=\"ContentType\"/><Value Type=\"Text\">M2S_Attachment</Value></Eq>";
                                    attachmentQuery.Query += "<Eq><FieldRef Name=\"M2S_ParentGUID\"/><Value Type=\"Text\">" + currentMessageGUID + "</Value></Eq></And></Where>";
                                    attachmentItems = parentList.GetItems(attachmentQuery);
                                    if (attachmentItems != null && attachmentItems.Count > 0)
                                    {
                                        foreach (SPListItem attachmentItem in attachmentItems)
                                        {
                                            // Each attachment adds "fileRef,iconUrl,filename;"
                                            // with a trailing semicolon. Two attachments give
                                            // "/l/a.pdf,i1.gif,a.pdf;/l/b.doc,i2.gif,b.doc;". A
                                            // null M2S_Filename throws here and drops the whole
                                            // message row.
                                            attachmentList += attachmentItem["FileRef"].ToString() + "," + attachmentItem.File.IconUrl + "," + attachmentItem["M2S_Filename"].ToString() + ";";
                                        }
                                    }
                                }
                            }
                            // The anchor's ID is the list item ID. The twelve arguments are, in
                            // order: item ID, trimmed name, site URL, web server-relative URL,
                            // library, subject, sender, sent on, to, cc, attachment list and
                            // height, and selectEmail receives them in that order. The item ID and
                            // the height are numbers, so they are written without encoding.
                            outerLeftPanel.Controls.Add(new LiteralControl("<a class=\"emailRow\" onclick=\"selectEmail('" + item.ID.ToString() + "','" + jsStringInAttribute(currentMessageGUID) + "','" + jsStringInAttribute(cSite.Url.ToString()) + "','" + jsStringInAttribute(cWeb.ServerRelativeUrl.ToString()) + "','" + jsStringInAttribute(LibName) + "','" + jsStringInAttribute(subject) + "','" + jsStringInAttribute(senderName) + "','" + jsStringInAttribute(sentOn) + "','" + jsStringInAttribute(to) + "','" + jsStringInAttribute(cc) + "','" + jsStringInAttribute(attachmentList) + "','" + TotalHeight + "')\" ID=\"" + item.ID.ToString() + "\" >"));
                            // Visible text is HTML-encoded separately from the JavaScript
                            // arguments, because here it is element content and not script.
                            outerLeftPanel.Controls.Add(new LiteralControl("<div class=\"emailRowUpper\"><span class=\"senderName\">" + HttpUtility.HtmlEncode(senderName) + "</span>"));
                            outerLeftPanel.Controls.Add(new LiteralControl("<span class=\"sentOn\">" + HttpUtility.HtmlEncode(sentOn) + "</span></div>"));
                            outerLeftPanel.Controls.Add(new LiteralControl("<div class=\"emailRowLower\"><span class=\"subject\">" + HttpUtility.HtmlEncode(subject) + "</span>"));
                            // The icon depends on matching attachments actually being found, so a
                            // message flagged "1" with none shows no icon.
                            if (attachmentList != string.Empty)
                                outerLeftPanel.Controls.Add(new LiteralControl("<span class=\"attachmentIcon\"><img src=\"/_layouts/Mail2SharePoint/attachmenticon.gif\" alt=\"Attachments\"/></span>"));
                            outerLeftPanel.Controls.Add(new LiteralControl("</div></a>"));
                            // Query order puts the most recent message first, so only that
                            // message's call is kept for opening on load.
                            if (!firstRow)
                            {
                                // This is the same call as the row's onclick, but it is only
                                // JavaScript-escaped, because it is placed inside a script element
                                // rather than an attribute.
                                openMessage = "selectEmail('" + item.ID.ToString() + "','" + jsString(currentMessageGUID) + "','" + jsString(cSite.Url.ToString()) + "','" + jsString(cWeb.ServerRelativeUrl.ToString()) + "','" + jsString(LibName) + "','" + jsString(subject) + "','" + jsString(senderName) + "','" + jsString(sentOn) + "','" + jsString(to) + "','" + jsString(cc) + "','" + jsString(attachmentList) + "','" + TotalHeight + "')";
                                firstRow = true;
                            }
                        }
                        catch { }
                    }
                }
                // The header sits in the first table row and the iframe fills the second. The ids
                // M2S_ViewSubject, M2S_ViewSender and the others are fixed strings, giving the
                // client script stable element ids.
                outerRightPanel.Controls.Add(new LiteralControl("<table cellpadding=\"0\" cellspacing=\"0\" border=\"0\" width=\"100%\" height=\"100%\"><tr><td>"));
                outerRightPanel.Controls.Add(new LiteralControl("<div id=\"M2S_EmailHeader\"><span id=\"M2S_ViewSubject\" class=\"viewSubject\"></span>"));
                outerRightPanel.Controls.Add(new LiteralControl("<span id=\"M2S_ViewSender\" class=\"viewSender\"></span>"));
                outerRightPanel.Controls.Add(new LiteralControl("<span class=\"viewSentOn\"><span class=\"viewSentOnLabel\">Sent: </span><span id=\"M2S_ViewSentOn\"></span></span>"));
                outerRightPanel.Controls.Add(new LiteralControl("<span class=\"viewTo\"><span class=\"viewToLabel\">To: </span><span id=\"M2S_ViewTo\"></span></span>"));
                outerRightPanel.Controls.Add(new LiteralControl("<span class=\"viewCC\"><span class=\"viewCCLabel\" id=\"viewCCLabel\">CC: </span><span id=\"M2S_ViewCC\"></span></span>"));
                outerRightPanel.Controls.Add(new LiteralControl("<div style=\"width:100%;border-bottom:1px #cccccc solid;height:2px;font-size:1px;clear:both;margin-bottom:4px;\"></div>"));
                outerRightPanel.Controls.Add(new LiteralControl("<div class=\"M2S_AllAttachments\"><span id=\"M2S_OpenMessage\"></span>"));
                outerRightPanel.Controls.Add(new LiteralControl("<span id=\"M2S_Attachments\"></span></div>"));
                // The extra closing div closes M2S_EmailHeader, which was opened further up.
                outerRightPanel.Controls.Add(new LiteralControl("<div style=\"width:100%;border-bottom:1px #cccccc solid;height:2px;font-size:1px;clear:both;margin-bottom:2px;\"></div></div>"));
                outerRightPanel.Controls.Add(new LiteralControl("</td></tr><tr><td style=\"height:100%\">"));
                outerRightPanel.Controls.Add(new LiteralControl("<iframe id=\"emailViewFrame\" scrolling=\"auto\" style=\"height:100%\" width=\"100%;\" frameborder=\"0\" name=\"emailViewFrame\" src=\"about:blank\"></iframe>"));
                outerRightPanel.Controls.Add(new LiteralControl("</td></tr></table>"));
                // When the library has no messages, openMessage stays empty and an empty script
                // element is emitted.
                outerRightPanel.Controls.Add(new LiteralControl("<script type=\"text/javascript\">" + openMessage + "</script>"));
                // Both panes are attached only after they are fully built, so an exception before
                // this point leaves the part with no panes at all.
                outerWrapper.Controls.Add(outerLeftPanel);
                outerWrapper.Controls.Add(outerRightPanel);
                this.Controls.Add(outerWrapper);
            }
            catch (Exception ex)
            {
                // Any failure outside the per-row handler, such as an unknown library name,
                // replaces the whole part with the HTML-encoded exception message.
                this.Controls.Add(new LiteralControl(HttpUtility.HtmlEncode(ex.Message)));
            }
        }
    }
}
