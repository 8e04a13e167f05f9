// Stand-in for Outlook's Options dialog: it raises OptionsPagesAdd, shows each page added in a
// tab under its title, enables Apply while a page is dirty, and applies the pages on Apply and
// OK. As the OLE container does on Windows, it gives each page its site: a page asks for it
// through System.Windows.Forms.UnsafeNativeMethods.IOleObject.GetClientSite, which Mono's Windows
// Forms lacks, so the dialog answers Mono's TypeResolve for that type with the class below.
using System;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;

namespace OutlookStandIn
{
    public class OptionsDialog : Form, PropertyPageSite
    {
        internal static PropertyPageSite CurrentSite;
        private readonly PropertyPages pages = new PropertyPages();
        private readonly Button apply = new Button { Text = "Apply", Name = "apply", Enabled = false };

        static OptionsDialog()
        {
            AppDomain.CurrentDomain.TypeResolve += (sender, e) =>
                e.Name.StartsWith("System.Windows.Forms.UnsafeNativeMethods") ? typeof(OptionsDialog).Assembly : null;
        }

        public OptionsDialog(Microsoft.Office.Interop.Outlook.Application app)
        {
            // The page reads System.Windows.Forms.dll from a path relative to "/".
            Environment.CurrentDirectory = "/";
            CurrentSite = this;
            Text = "Options";
            Size = new System.Drawing.Size(480, 560);
            TabControl tabs = new TabControl { Name = "tabs", Location = new System.Drawing.Point(8, 8), Size = new System.Drawing.Size(456, 470) };
            app.RaiseOptionsPagesAdd(pages);
            foreach (var page in pages.Pages)
            {
                TabPage tab = new TabPage(page.Key);
                ((Control)page.Value).Dock = DockStyle.Fill;
                tab.Controls.Add((Control)page.Value);
                tabs.TabPages.Add(tab);
            }
            Button ok = new Button { Text = "OK", Name = "ok", Location = new System.Drawing.Point(224, 490) };
            Button cancel = new Button { Text = "Cancel", Name = "cancel", Location = new System.Drawing.Point(304, 490) };
            apply.Location = new System.Drawing.Point(384, 490);
            ok.Click += delegate { ApplyPages(); Close(); };
            cancel.Click += delegate { Close(); };
            apply.Click += delegate { ApplyPages(); };
            Controls.AddRange(new Control[] { tabs, ok, cancel, apply });
        }

        private void ApplyPages()
        {
            foreach (PropertyPage page in pages.Pages.Select(p => p.Value).OfType<PropertyPage>()) page.Apply();
            OnStatusChange();
        }

        public void OnStatusChange()
        {
            apply.Enabled = pages.Pages.Select(p => p.Value).OfType<PropertyPage>().Any(p => p.Dirty);
        }
    }
}

namespace System.Windows.Forms
{
    public static class UnsafeNativeMethods
    {
        public static class IOleObject
        {
            public static Microsoft.Office.Interop.Outlook.PropertyPageSite GetClientSite() { return OutlookStandIn.OptionsDialog.CurrentSite; }
        }
    }
}
