// Stand-in for Outlook's object model: the members the add-in calls, over a mailbox loaded
// from a file. Saving an item or attachment to an http path PUTs it there, as Outlook's save
// to a web folder does; any other path is written as a file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;

namespace Microsoft.Office.Interop.Outlook
{
    public delegate void ApplicationEvents_11_OptionsPagesAddEventHandler(PropertyPages Pages);

    public class Application
    {
        internal Explorer Explorer;

        /// <summary>
        /// Outlook's Application is created without arguments over the user's profile; this one
        /// takes a mailbox file and builds only Mailbox &gt; Inbox from it.
        /// </summary>
        public Application(string mailboxPath)
        {
            Session = new NameSpace();
            MAPIFolder inbox = new MAPIFolder("Inbox");
            MAPIFolder mailbox = new MAPIFolder("Mailbox");
            mailbox.Folders.Items.Add(inbox);
            Session.Folders.Items.Add(mailbox);
            XmlDocument doc = new XmlDocument();
            doc.Load(mailboxPath);
            string dir = Path.GetDirectoryName(Path.GetFullPath(mailboxPath));
            foreach (XmlElement el in doc.DocumentElement.ChildNodes.OfType<XmlElement>())
                inbox.Items.Add(el.Name == "Mail" ? (object)new MailItem(el, dir, inbox) : new PostItem(el.GetAttribute("Subject")));
            Explorer = new Explorer(inbox);
        }

        public NameSpace Session { get; private set; }

        public Explorer ActiveExplorer() { return Explorer; }

        public event ApplicationEvents_11_OptionsPagesAddEventHandler OptionsPagesAdd;

        internal void RaiseOptionsPagesAdd(PropertyPages pages)
        {
            if (OptionsPagesAdd != null) OptionsPagesAdd(pages);
        }

        internal static void Save(string path, byte[] content)
        {
            if (path.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || path.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                using (WebClient client = new WebClient { UseDefaultCredentials = true })
                    client.UploadData(path, "PUT", content);
            }
            else File.WriteAllBytes(path, content);
        }
    }

    public class NameSpace
    {
        public Folders Folders { get; } = new Folders();
    }

    public class Folders
    {
        internal readonly List<MAPIFolder> Items = new List<MAPIFolder>();

        /// <summary>
        /// Only a folder name works here: a numeric index, which Outlook also accepts, fails the
        /// string cast.
        /// </summary>
        public MAPIFolder this[object Index] { get { return Items.First(f => f.Name == (string)Index); } }
    }

    public class MAPIFolder
    {
        internal readonly List<object> Items = new List<object>();
        internal event EventHandler ItemsChanged;

        internal MAPIFolder(string name) { Name = name; }

        public string Name { get; private set; }

        public Folders Folders { get; } = new Folders();

        internal void Remove(object item)
        {
            Items.Remove(item);
            if (ItemsChanged != null) ItemsChanged(this, EventArgs.Empty);
        }
    }

    public class Explorer
    {
        internal readonly List<object> Selected = new List<object>();

        internal Explorer(MAPIFolder folder) { CurrentFolder = folder; }

        internal MAPIFolder CurrentFolder { get; private set; }

        public Microsoft.Office.Core.CommandBars CommandBars { get; } = new Microsoft.Office.Core.CommandBars();

        public Selection Selection { get { return new Selection(Selected); } }
    }

    public class Selection : IEnumerable
    {
        private readonly List<object> items;

        internal Selection(IEnumerable<object> items) { this.items = items.ToList(); }

        public IEnumerator GetEnumerator() { return items.GetEnumerator(); }
    }

    // An item of the mailbox that is not a mail.
    public class PostItem
    {
        internal PostItem(string subject) { Subject = subject; }

        public string Subject { get; private set; }
    }

    public class MailItem
    {
        private readonly MAPIFolder parent;

        internal MailItem(XmlElement el, string dir, MAPIFolder parent)
        {
            this.parent = parent;
            Subject = Value(el, "Subject");
            SenderName = el.GetAttribute("SenderName");
            SenderEmailAddress = el.GetAttribute("SenderEmailAddress");
            To = Value(el, "To");
            CC = Value(el, "CC");
            ReceivedByName = el.GetAttribute("ReceivedByName");
            SentOn = DateTime.Parse(el.GetAttribute("SentOn"));
            ReceivedTime = DateTime.Parse(el.GetAttribute("ReceivedTime"));
            CreationTime = DateTime.Parse(el.GetAttribute("CreationTime"));
            XmlNode html = el.SelectSingleNode("HTMLBody"), plain = el.SelectSingleNode("Body");
            HTMLBody = html == null ? null : html.InnerText;
            Body = plain == null ? null : plain.InnerText;
            foreach (XmlElement r in el.SelectNodes("Recipient")) Recipients.Items.Add(new Recipient { Name = r.GetAttribute("Name") });
            foreach (XmlElement a in el.SelectNodes("Attachment"))
                Attachments.Items.Add(new Attachment(a.GetAttribute("FileName"), Path.Combine(dir, a.GetAttribute("Path")), a.HasAttribute("Position") ? int.Parse(a.GetAttribute("Position")) : 0));
        }

        private static string Value(XmlElement el, string name) { return el.HasAttribute(name) ? el.GetAttribute(name) : null; }

        public string Subject { get; private set; }
        public string SenderName { get; private set; }
        public string SenderEmailAddress { get; private set; }
        public string To { get; private set; }
        public string CC { get; private set; }
        public string ReceivedByName { get; private set; }
        public DateTime SentOn { get; private set; }
        public DateTime ReceivedTime { get; private set; }
        public DateTime CreationTime { get; private set; }
        public string HTMLBody { get; private set; }
        public string Body { get; private set; }
        public Recipients Recipients { get; } = new Recipients();
        public Attachments Attachments { get; } = new Attachments();

        // The stand-in's message file: the headers, then the body.
        public void SaveAs(string Path, object Type)
        {
            string text = "From: " + SenderName + " <" + SenderEmailAddress + ">\r\nTo: " + To + "\r\nCC: " + CC + "\r\nSubject: " + Subject +
                "\r\nDate: " + SentOn.ToString("R") + "\r\n\r\n" + (HTMLBody ?? Body);
            Application.Save(Path, Encoding.UTF8.GetBytes(text));
        }

        /// <summary>
        /// The item is dropped from the folder outright, whereas Outlook moves a deleted item to
        /// Deleted Items.
        /// </summary>
        public void Delete() { parent.Remove(this); }
    }

    public class Recipient
    {
        public string Name { get; internal set; }
    }

    public class Recipients : IEnumerable
    {
        internal readonly List<Recipient> Items = new List<Recipient>();

        public IEnumerator GetEnumerator() { return Items.GetEnumerator(); }
    }

    public class Attachments
    {
        internal readonly List<Attachment> Items = new List<Attachment>();

        public int Count { get { return Items.Count; } }

        public Attachment this[object Index] { get { return Items[(int)Index - 1]; } }
    }

    public class Attachment
    {
        private readonly string source;

        internal Attachment(string fileName, string source, int position)
        {
            FileName = fileName;
            this.source = source;
            Position = position;
        }

        public string FileName { get; private set; }

        public int Position { get; private set; }

        public void SaveAsFile(string Path) { Application.Save(Path, File.ReadAllBytes(source)); }
    }

    public interface PropertyPage
    {
        bool Dirty { get; }
        void Apply();
        void GetPageInfo(ref string HelpFile, ref int HelpContext);
    }

    public interface PropertyPageSite
    {
        void OnStatusChange();
    }

    public class PropertyPages
    {
        internal readonly List<KeyValuePair<string, object>> Pages = new List<KeyValuePair<string, object>>();

        public void Add(object Page, string Title) { Pages.Add(new KeyValuePair<string, object>(Title, Page)); }
    }
}
