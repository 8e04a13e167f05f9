/*
 * Test helper that sets up Outlook with a mailbox from XML, opens its explorer and loads the built
 * Mail2SharePoint add-in. Static helpers write, read and delete the add-in's registry settings.
 * Settings must be written before an Outlook is created, because the add-in reads them at startup
 * and then on each send.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using OutlookStandIn;

namespace EnterpriseApplications.Tests
{
    // The stand-in Outlook as its program joins it: a mailbox, the explorer and the add-in started
    // by the stand-in's loader. Settings live in the registry key the add-in and its page use.
    public class Outlook
    {
        /// <summary>
        /// Must match the path the add-in opens.
        /// </summary>
        public const string SettingsKey = @"Software\Microsoft\Office\Outlook\Addins\Mail2SharePoint\Settings";
        /// <summary>
        /// Fixture mailbox. The first mail has an HTML body, a CC and three attachments, the last
        /// of which reuses a.txt under another name; the second mail has only a plain body; the
        /// third item is a post, not a mail.
        /// </summary>
        public const string Mailbox = @"<Mailbox>
  <Mail Subject='Hello' SenderName='Anna Berg' SenderEmailAddress='anna@example.com' To='Carl Dahl' CC='Eva Fischer' ReceivedByName='Carl Dahl'
        SentOn='2024-03-28T09:15:00' ReceivedTime='2024-03-28T09:16:10' CreationTime='2024-03-28T09:16:11'>
    <Recipient Name='Carl Dahl' /><Recipient Name='Eva Fischer' />
    <HTMLBody>&lt;p&gt;Hi &amp; bye&lt;/p&gt;</HTMLBody>
    <Attachment FileName='a.txt' Path='a.txt' /><Attachment FileName='b.csv' Path='b.csv' /><Attachment FileName='notes' Path='a.txt' />
  </Mail>
  <Mail Subject='Plain' SenderName='Eva Fischer' SenderEmailAddress='eva@example.com' To='Carl Dahl' ReceivedByName='Carl Dahl'
        SentOn='2024-04-02T11:02:00' ReceivedTime='2024-04-02T11:02:30' CreationTime='2024-04-02T11:02:30'>
    <Recipient Name='Carl Dahl' /><Body>Lunch?</Body>
  </Mail>
  <Post Subject='Not a mail' />
</Mailbox>";

        public readonly Microsoft.Office.Interop.Outlook.Application App;
        public readonly ExplorerForm Explorer;

        public Outlook(string mailbox = Mailbox)
        {
            // A fresh temporary folder per instance keeps the mailbox and attachment files of
            // separate tests apart.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "mailbox.xml"), mailbox);
            // Files named by the attachments' Path attributes; a Path with no file here makes that
            // attachment fail to save.
            File.WriteAllText(Path.Combine(dir, "a.txt"), "attachment a");
            File.WriteAllText(Path.Combine(dir, "b.csv"), "x,y");
            App = new Microsoft.Office.Interop.Outlook.Application(Path.Combine(dir, "mailbox.xml"));
            Explorer = new ExplorerForm(App);
            // The add-in is loaded from the test output folder after the explorer exists, so its
            // Startup can add the button.
            Program.LoadAddIn(App, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Mail2SharePoint.dll"));
        }

        /// <summary>
        /// Writes every value LoadSettings reads, so none is missing. The proxy address is fixed
        /// but used only when useProxy is "Yes".
        /// </summary>
        public static void SetSettings(string sites, string saveAttachments = "No", string useProxy = "No", string proxyPort = "80")
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SettingsKey))
            {
                foreach (string name in new[] { "ExternalDomain", "ExternalUsername", "ExternalPassword", "ProxyDomain", "ProxyUsername", "ProxyPassword" })
                    key.SetValue(name, "");
                key.SetValue("SiteColURLs", sites);
                key.SetValue("SaveAttachments", saveAttachments);
                key.SetValue("SitesInDomain", "Yes");
                key.SetValue("UseProxy", useProxy);
                key.SetValue("ProxyAddress", "127.0.0.1");
                key.SetValue("ProxyPort", proxyPort);
            }
        }

        public static string Setting(string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(SettingsKey))
                return key.GetValue(name).ToString();
        }

        /// <summary>
        /// Passing false means deleting a key that does not exist raises no error.
        /// </summary>
        public static void ClearSettings() { Registry.CurrentUser.DeleteSubKeyTree(SettingsKey, false); }

        public ToolStripItem Button(string text)
        {
            // Single throws unless exactly one toolbar item has this text, so a button added twice
            // fails the lookup.
            return Ui.Find<ToolStrip>(Explorer, "Standard").Items.Cast<ToolStripItem>().Single(i => i.Text == text);
        }
    }
}
