// Stand-in for Outlook: the program. It loads a mailbox file, shows the explorer window (its
// items, the toolbar where add-in buttons appear, Tools > Options...), and loads the add-in
// class marked StartupObject from the assembly given, running its VSTO lifecycle.
// Usage: mono Outlook.exe <add-in assembly> <mailbox.xml>
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools.Outlook;
using Microsoft.VisualStudio.Tools.Applications.Runtime;

namespace OutlookStandIn
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            Microsoft.Office.Interop.Outlook.Application app = new Microsoft.Office.Interop.Outlook.Application(args[1]);
            ExplorerForm explorer = new ExplorerForm(app);
            OutlookAddIn addIn = LoadAddIn(app, Path.GetFullPath(args[0]));
            System.Windows.Forms.Application.Run(explorer);
            addIn.Stop();
        }

        public static OutlookAddIn LoadAddIn(Microsoft.Office.Interop.Outlook.Application app, string assemblyPath)
        {
            // As the VSTO runtime does, the add-in's dependencies load from the add-in's folder.
            AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
            {
                string path = Path.Combine(Path.GetDirectoryName(assemblyPath), new AssemblyName(e.Name).Name + ".dll");
                return File.Exists(path) ? Assembly.LoadFrom(path) : null;
            };
            Type type = Assembly.LoadFrom(assemblyPath).GetTypes().Single(t => t.IsDefined(typeof(StartupObjectAttribute), false));
            OutlookAddIn addIn = (OutlookAddIn)Activator.CreateInstance(type);
            addIn.Start(app);
            return addIn;
        }
    }

    public class ExplorerForm : Form
    {
        private readonly Microsoft.Office.Interop.Outlook.Application app;
        private readonly ListView items = new ListView { Dock = DockStyle.Fill, View = View.Details, MultiSelect = true, FullRowSelect = true, HideSelection = false, Name = "items" };

        public ExplorerForm(Microsoft.Office.Interop.Outlook.Application app)
        {
            this.app = app;
            Text = "Inbox - Outlook (stand-in)";
            Size = new System.Drawing.Size(800, 500);
            ToolStrip toolbar = new ToolStrip { Name = "Standard" };
            MenuStrip menu = new MenuStrip();
            ToolStripMenuItem tools = new ToolStripMenuItem("Tools");
            tools.DropDownItems.Add("Options...", null, delegate { new OptionsDialog(app).ShowDialog(this); });
            menu.Items.Add(tools);
            items.Columns.Add("From", 180);
            items.Columns.Add("Subject", 360);
            items.Columns.Add("Received", 160);
            items.SelectedIndexChanged += delegate
            {
                app.Explorer.Selected.Clear();
                app.Explorer.Selected.AddRange(items.SelectedItems.Cast<ListViewItem>().Select(i => i.Tag));
            };
            Controls.Add(items);
            Controls.Add(toolbar);
            Controls.Add(menu);
            MainMenuStrip = menu;
            app.Explorer.CommandBars.Add("Standard", toolbar);
            app.Explorer.CurrentFolder.ItemsChanged += delegate { Fill(); };
            Fill();
        }

        private void Fill()
        {
            items.Items.Clear();
            // Only the Inbox is ever listed: the window has no folder pane, so CurrentFolder never
            // changes, unlike Outlook.
            foreach (object item in app.Explorer.CurrentFolder.Items)
            {
                MailItem mail = item as MailItem;
                ListViewItem row = mail != null
                    ? new ListViewItem(new[] { mail.SenderName, mail.Subject, mail.ReceivedTime.ToString("g") })
                    : new ListViewItem(new[] { "", ((PostItem)item).Subject, "" });
                row.Tag = item;
                items.Items.Add(row);
            }
        }
    }
}
