/*
 * End-to-end tests of the Send to SharePoint button against a SharePointStandIn server. Send
 * drives the explorer and picker forms through a scripted sequence and collects any message box,
 * and Items reads the Mails list back through the Lists web service. Each test writes settings,
 * starts Outlook, sends some rows and checks the resulting list items, the message texts and the
 * explorer's remaining items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using SharePointTreeView;
using Xunit;

namespace EnterpriseApplications.Tests
{
    public class SendToSharePointTests
    {
        // Selects the explorer's rows, clicks Send to SharePoint, picks Site A > Mails with Copy or
        // Move, and returns the texts of the message boxes that follow.
        private static List<string> Send(Outlook outlook, int[] rows, bool move = false, Action beforeSave = null)
        {
            List<string> messages = new List<string>();
            // Looked up on each use, because SendToSP may replace the picker with a new instance.
            Func<TreeViewForm> tree = () => Application.OpenForms.OfType<TreeViewForm>().Single();
            ListView items = Ui.Find<ListView>(outlook.Explorer, "items");
            Ui.Drive(outlook.Explorer.ShowDialog,
                () => { foreach (int row in rows) items.Items[row].Selected = true; },
                () => outlook.Explorer.BeginInvoke((MethodInvoker)outlook.Button("Send to SharePoint").PerformClick),
                () => Ui.Click(tree(), "Site A", "Mails"),
                () =>
                {
                    Ui.Find<RadioButton>(tree(), move ? "rdoMove" : "rdoCopy").Checked = true;
                    if (beforeSave != null) beforeSave();
                    Ui.Find<Button>(tree(), "cmdSave").PerformClick();
                },
                () => { if (Application.OpenForms.Cast<Form>().Any(f => f.GetType().Name == "MessageBoxForm")) messages.Add(Ui.CloseMessageBox()); },
                () => outlook.Explorer.Close());
            return messages;
        }

        private static List<Dictionary<string, string>> Items(SharePointStandIn sp)
        {
            // Lists every row of the Mails list on site a. Attribute names lose their
            // four-character ows_ prefix, e.g. ows_M2S_Subject becomes M2S_Subject.
            TreeViewClassLib.SPListsService.Lists lists = new TreeViewClassLib.SPListsService.Lists { Url = sp.Url + "/sites/a/_vti_bin/Lists.asmx" };
            return lists.GetListItems("Mails", null, null, null, null, null, null).SelectNodes("//*[local-name()='row']").Cast<XmlElement>()
                .Select(r => r.Attributes.Cast<XmlAttribute>().ToDictionary(a => a.Name.Substring(4), a => a.Value)).ToList();
        }

        [Fact]
        public void AMailIsSavedInThePickedLibraryWithItsMetadata()
        {
            using (SharePointStandIn sp = new SharePointStandIn())
            {
                Outlook.SetSettings(sp.Url + "/sites/a");
                Outlook outlook = new Outlook();
                // A successful copy shows no message box.
                Assert.Empty(Send(outlook, new[] { 0 }));
                Dictionary<string, string> mail = Items(sp).Single(i => i["ContentType"] == "M2S_Email");
                Assert.Matches("^[0-9a-f-]{36}\\.msg$", mail["FileLeafRef"]);
                // Dates appear unpadded, the escaped HTML body comes back as the original markup,
                // and HasAttachments is "0" because SaveAttachments is "No".
                Assert.Equal(new[] { "Hello", "Anna Berg", "anna@example.com", "2024-3-28 9:15:0", "2024-3-28 9:16:10", "2024-3-28 9:16:11", "Carl Dahl", "Eva Fischer", "Carl Dahl;Eva Fischer;", "Carl Dahl", "<p>Hi & bye</p>", "0" },
                    new[] { "Subject", "SenderName", "SenderEmailAddress", "SentOn", "ReceivedTime", "CreationTime", "To", "CC", "Recipients", "ReceivedByName", "Body", "HasAttachments" }.Select(f => mail["M2S_" + f]));
                // Copy leaves all three explorer items in place.
                Assert.Equal(3, Ui.Find<ListView>(outlook.Explorer, "items").Items.Count);
            }
        }

        [Fact]
        public void MoveDeletesTheSentMailFromOutlook()
        {
            using (SharePointStandIn sp = new SharePointStandIn())
            {
                Outlook.SetSettings(sp.Url + "/sites/a");
                Outlook outlook = new Outlook();
                Send(outlook, new[] { 1 }, true);
                // Row 1 is the Plain mail; after a move only it exists in SharePoint.
                Assert.Equal("Plain", Items(sp).Single(i => i["ContentType"] == "M2S_Email")["M2S_Subject"]);
                Assert.Equal(new[] { "Hello", "Not a mail" }, Ui.Find<ListView>(outlook.Explorer, "items").Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text));
            }
        }

        [Fact]
        public void AttachmentsAreSavedBesideTheMailOnlyWhenTheSettingSaysSo()
        {
            using (SharePointStandIn sp = new SharePointStandIn())
            {
                Outlook.SetSettings(sp.Url + "/sites/a", "Yes");
                Send(new Outlook(), new[] { 0 });
                Dictionary<string, string> mail = Items(sp).Single(i => i["ContentType"] == "M2S_Email");
                string guid = mail["FileLeafRef"].Replace(".msg", "");
                List<Dictionary<string, string>> attachments = Items(sp).Where(i => i["ContentType"] == "M2S_Attachment").ToList();
                Assert.Equal("1", mail["M2S_HasAttachments"]);
                // All three attachments are saved, including "notes", which shares a.txt's file.
                Assert.Equal(new[] { "a.txt", "b.csv", "notes" }, attachments.Select(a => a["M2S_Filename"]).OrderBy(n => n));
                Assert.All(attachments, a => Assert.Equal(guid, a["M2S_ParentGUID"]));
                Assert.All(attachments, a => Assert.Equal(sp.Url + "/sites/a/Mails/" + guid + ".msg", a["M2S_ParentEmailLink"]));
                // Stored file names are GUIDs, never the original names.
                Assert.All(attachments, a => Assert.NotEqual(a["M2S_Filename"], a["FileLeafRef"]));

                Outlook.SetSettings(sp.Url + "/sites/a", "No");
                Send(new Outlook(), new[] { 0 });
                // With the setting off, a second send adds no attachments and flags its mail "0".
                Assert.Equal(3, Items(sp).Count(i => i["ContentType"] == "M2S_Attachment"));
                Assert.Equal(new[] { "1", "0" }, Items(sp).Where(i => i["ContentType"] == "M2S_Email").Select(i => i["M2S_HasAttachments"]));
            }
        }

        [Fact]
        public void AnAttachmentThatCannotBeSavedGivesTheUploadErrorAndTheRestIsSaved()
        {
            using (SharePointStandIn sp = new SharePointStandIn())
            {
                Outlook.SetSettings(sp.Url + "/sites/a", "Yes");
                // b.csv points at a file that does not exist, so only that attachment fails and a
                // single error message appears.
                Assert.Equal(new[] { "Error uploading items" }, Send(new Outlook(Outlook.Mailbox.Replace("Path='b.csv'", "Path='missing.csv'")), new[] { 0 }));
                Assert.Equal(new[] { "a.txt", "notes" }, Items(sp).Where(i => i["ContentType"] == "M2S_Attachment").Select(a => a["M2S_Filename"]).OrderBy(n => n));
                Assert.Single(Items(sp), i => i["ContentType"] == "M2S_Email");
            }
        }

        [Fact]
        public void AnItemThatIsNotAMailIsRefusedAndTheMailsAreStillSent()
        {
            using (SharePointStandIn sp = new SharePointStandIn())
            {
                Outlook.SetSettings(sp.Url + "/sites/a");
                // Rows 1 and 2 are the Plain mail and the post; the post is refused while the mail
                // is still saved.
                Assert.Equal(new[] { "Current mail item not supported" }, Send(new Outlook(), new[] { 1, 2 }));
                Assert.Single(Items(sp), i => i["ContentType"] == "M2S_Email");
            }
        }

        [Fact]
        public void ALibraryOnAStoppedServerGivesTheUploadError()
        {
            // Not in a using block because Dispose runs as the beforeSave step, after the picker
            // has listed the sites but before Save starts the upload.
            SharePointStandIn sp = new SharePointStandIn();
            Outlook.SetSettings(sp.Url + "/sites/a");
            Assert.Equal(new[] { "Error uploading items" }, Send(new Outlook(), new[] { 0 }, false, sp.Dispose));
        }

        [Fact]
        public void SitesChangedInTheOptionsAreUsedByTheNextSend()
        {
            using (SharePointStandIn sp = new SharePointStandIn())
            {
                Outlook.SetSettings(sp.Url + "/sites/b");
                Outlook outlook = new Outlook();
                // Changed after startup, so the send must see the difference and rebuild the
                // picker; Site A exists only in the new picker.
                Outlook.SetSettings(sp.Url + "/sites/a");
                Send(outlook, new[] { 1 });
                Assert.Single(Items(sp), i => i["ContentType"] == "M2S_Email");
            }
        }
    }
}
