/*
 * Drives the Outlook add-in's startup and its options dialog. Each test clears or seeds the stored
 * settings and creates an Outlook, then works the dialog's controls by name in the steps passed to
 * Ui.Drive and checks what was stored through Outlook.Setting. Values read inside the steps are
 * copied to locals and asserted only after the dialog is gone.
 */
using System.Linq;
using System.Windows.Forms;
using OutlookStandIn;
using Xunit;

namespace EnterpriseApplications.Tests
{
    public class AddInTests
    {
        [Fact]
        public void StartingWithoutSettingsWritesTheDefaultsAddsTheButtonAndTheOptionsPage()
        {
            Outlook.ClearSettings();
            Outlook outlook = new Outlook();
            Assert.NotNull(outlook.Button("Send to SharePoint"));
            Assert.Equal(new[] { "", "No", "Yes", "No", "80", "", "" },
                new[] { "SiteColURLs", "SaveAttachments", "SitesInDomain", "UseProxy", "ProxyPort", "ExternalPassword", "ExternalUsername" }.Select(Outlook.Setting));

            // The dialog shows a single tab, and with the defaults Apply starts disabled and the
            // external username box is hidden, since external connections are off.
            OptionsDialog dialog = new OptionsDialog(outlook.App);
            string title = null, sites = null;
            bool applyEnabled = true, externalShown = true;
            Ui.Drive(dialog.ShowDialog,
                () =>
                {
                    title = Ui.Find<TabControl>(dialog, "tabs").TabPages.Cast<TabPage>().Single().Text;
                    sites = Ui.Find<TextBox>(dialog, "txtSiteColURLs").Text;
                    applyEnabled = Ui.Find<Button>(dialog, "apply").Enabled;
                    externalShown = Ui.Find<TextBox>(dialog, "txtExternalUsername").Visible;
                },
                () => dialog.Close());
            Assert.Equal("Mail2SharePoint", title);
            Assert.Equal("", sites);
            Assert.False(applyEnabled);
            Assert.False(externalShown);
        }

        [Fact]
        public void StartingKeepsSettingsThatExist()
        {
            // Seeds four settings, which a later Outlook must read back unchanged instead of
            // overwriting them with the defaults.
            Outlook.SetSettings("http://127.0.0.1:1/sites/a", "Yes", "Yes", "3128");
            new Outlook();
            Assert.Equal(new[] { "http://127.0.0.1:1/sites/a", "Yes", "Yes", "3128" },
                new[] { "SiteColURLs", "SaveAttachments", "UseProxy", "ProxyPort" }.Select(Outlook.Setting));
        }

        [Fact]
        public void TheOptionsPageSavesWhatIsEnteredAndShowsItAgain()
        {
            Outlook.ClearSettings();
            Outlook outlook = new Outlook();
            OptionsDialog dialog = new OptionsDialog(outlook.App);
            bool applyEnabled = false, proxyShown = false;
            Ui.Drive(dialog.ShowDialog,
                () =>
                {
                    // The blank middle line is dropped on saving: the two URLs are stored joined
                    // by ';' and shown again one per line.
                    Ui.Find<TextBox>(dialog, "txtSiteColURLs").Lines = new[] { "http://a.example/sites/a", "", "http://b.example/sites/b" };
                    Ui.Find<CheckBox>(dialog, "chkSaveAttachments").Checked = true;
                    // chkInDomain is the external-connection switch: checking it is stored as
                    // SitesInDomain No, and the second dialog shows it checked again.
                    Ui.Find<CheckBox>(dialog, "chkInDomain").Checked = true;
                    Ui.Find<TextBox>(dialog, "txtExternalDomain").Text = "EXT";
                    Ui.Find<TextBox>(dialog, "txtExternalUsername").Text = "carl";
                    Ui.Find<TextBox>(dialog, "txtExternalPassword").Text = "s3cret";
                    // Checking chkUseProxy must reveal the proxy address box, and proxyShown reads
                    // that before the box is filled in.
                    Ui.Find<CheckBox>(dialog, "chkUseProxy").Checked = true;
                    proxyShown = Ui.Find<TextBox>(dialog, "txtProxyAddress").Visible;
                    Ui.Find<TextBox>(dialog, "txtProxyAddress").Text = "proxy.example";
                    Ui.Find<TextBox>(dialog, "txtProxyPort").Text = "3128";
                    Ui.Find<TextBox>(dialog, "txtProxyUsername").Text = "puser";
                    Ui.Find<TextBox>(dialog, "txtProxyPassword").Text = "ppass";
                    applyEnabled = Ui.Find<Button>(dialog, "apply").Enabled;
                },
                () => Ui.Find<Button>(dialog, "ok").PerformClick());
            Assert.True(applyEnabled);
            Assert.True(proxyShown);
            // Both passwords are stored encoded, not as typed, while the second dialog shows them
            // as they were entered.
            Assert.Equal(new[] { "http://a.example/sites/a;http://b.example/sites/b", "Yes", "No", "EXT", "carl", "czNjcmV0", "Yes", "proxy.example", "3128", "puser", "cHBhc3M=" },
                new[] { "SiteColURLs", "SaveAttachments", "SitesInDomain", "ExternalDomain", "ExternalUsername", "ExternalPassword", "UseProxy", "ProxyAddress", "ProxyPort", "ProxyUsername", "ProxyPassword" }.Select(Outlook.Setting));

            OptionsDialog again = new OptionsDialog(outlook.App);
            string[] shown = null;
            Ui.Drive(again.ShowDialog,
                () => shown = new[] { "txtSiteColURLs", "txtExternalPassword", "txtProxyPort", "txtProxyPassword" }.Select(n => Ui.Find<TextBox>(again, n).Text.Replace("\r\n", "|").Replace("\n", "|"))
                    .Concat(new[] { Ui.Find<CheckBox>(again, "chkInDomain").Checked.ToString(), Ui.Find<CheckBox>(again, "chkUseProxy").Checked.ToString() }).ToArray(),
                () => again.Close());
            Assert.Equal(new[] { "http://a.example/sites/a|http://b.example/sites/b", "s3cret", "3128", "ppass", "True", "True" }, shown);
        }

        /// <summary>
        /// Each case leaves out one thing: no site; external on without credentials; proxy on with
        /// an empty port and no address or credentials; a full proxy set with the non-numeric port
        /// 'eighty'. The message text must contain the expected message, Apply must stay enabled
        /// and nothing may reach SiteColURLs.
        /// </summary>
        [Theory]
        [InlineData("", false, false, "", "You must enter at least one site collection")]
        [InlineData("http://a.example", true, false, "", "You must supply a username and password for external connections")]
        [InlineData("http://a.example", false, true, "", "You must supply a proxy address, port, username and password")]
        [InlineData("http://a.example", false, true, "eighty", "You must supply a valid proxy port")]
        public void ApplyRefusesMissingOrBadInputAndStaysDirty(string sites, bool external, bool proxy, string port, string message)
        {
            Outlook.ClearSettings();
            Outlook outlook = new Outlook();
            OptionsDialog dialog = new OptionsDialog(outlook.App);
            string shown = null;
            bool stillDirty = false;
            Ui.Drive(dialog.ShowDialog,
                () =>
                {
                    Ui.Find<TextBox>(dialog, "txtSiteColURLs").Text = sites;
                    Ui.Find<CheckBox>(dialog, "chkSaveAttachments").Checked = true;
                    Ui.Find<CheckBox>(dialog, "chkInDomain").Checked = external;
                    Ui.Find<CheckBox>(dialog, "chkUseProxy").Checked = proxy;
                    // A port value means the other proxy fields get filled, so only the port can
                    // fail. With no port and proxy on, the port box is blanked so the default 80
                    // does not count as entered.
                    if (port != "")
                    {
                        Ui.Find<TextBox>(dialog, "txtProxyAddress").Text = "proxy.example";
                        Ui.Find<TextBox>(dialog, "txtProxyUsername").Text = "puser";
                        Ui.Find<TextBox>(dialog, "txtProxyPassword").Text = "ppass";
                        Ui.Find<TextBox>(dialog, "txtProxyPort").Text = port;
                    }
                    else if (proxy) Ui.Find<TextBox>(dialog, "txtProxyPort").Text = "";
                    // Posted, so that the message box it opens does not hold up the next step.
                    dialog.BeginInvoke((MethodInvoker)Ui.Find<Button>(dialog, "apply").PerformClick);
                },
                () => shown = Ui.CloseMessageBox(),
                () => { stillDirty = Ui.Find<Button>(dialog, "apply").Enabled; dialog.Close(); });
            Assert.Contains(message, shown);
            Assert.True(stillDirty);
            Assert.Equal("", Outlook.Setting("SiteColURLs"));
        }
    }
}
