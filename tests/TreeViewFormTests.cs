/*
 * Opens a TreeViewForm on sites served by the shared SharePointStandIn fixture, clicks through its
 * tree by node text and checks the nodes shown and the outputs after Save or Cancel: saveLocation,
 * webURL, libraryName and copyMove. Each test builds a fresh form through Open, which fixes every
 * constructor argument except the site URLs, content type filter, copy/move switch and proxy
 * settings.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using SharePointTreeView;
using Xunit;

namespace EnterpriseApplications.Tests
{
    /// <summary>
    /// xUnit creates one SharePointStandIn for all tests in this class, so they share its server,
    /// and sp.Url is its base address.
    /// </summary>
    public class TreeViewFormTests : IClassFixture<SharePointStandIn>
    {
        private readonly SharePointStandIn sp;

        public TreeViewFormTests(SharePointStandIn sp) { this.sp = sp; }

        private TreeViewForm Open(string urls, string contentTypes = "", string showCopyMove = "Yes", string useProxy = "No", int proxyPort = 80)
        {
            return new TreeViewForm(urls, "Yes", useProxy, "", "", "", "127.0.0.1", proxyPort, "", "", "", contentTypes, "Yes", showCopyMove);
        }

        [Fact]
        public void PicksAFolderOfALibrary()
        {
            // The trailing '/' on site B still yields a root node, and the roots follow the order
            // of the URLs.
            TreeViewForm form = Open(sp.Url + "/sites/a;" + sp.Url + "/sites/b/", "M2S_Email");
            Ui.Drive(form.ShowDialog,
                () => Assert.Equal(new[] { "Site A", "Site B" }, form.Controls.Find("treeView1", true).Cast<TreeView>().Single().Nodes.Cast<TreeNode>().Select(n => n.Text)),
                () => Ui.Click(form, "Site A", "Mails", "2024"),
                () => Ui.Find<Button>(form, "cmdSave").PerformClick());
            // Saving on folder 2024 gives its full URL, the site's URL and the folder's own name
            // as libraryName. The copy/move choice defaults to Copy.
            Assert.Equal(sp.Url + "/sites/a/Mails/2024", form.saveLocation);
            Assert.Equal(sp.Url + "/sites/a", form.webURL);
            Assert.Equal("2024", form.libraryName);
            Assert.Equal("Copy", form.copyMove);
        }

        [Fact]
        public void SubSitesComeBeforeLibrariesAndTheContentTypeFilterLimitsThem()
        {
            TreeViewForm all = Open(sp.Url + "/sites/a");
            // This filter holds an empty entry and an unknown type, yet Mails still matches while
            // Docs drops out, and the sub site stays.
            TreeViewForm filtered = Open(sp.Url + "/sites/a;" + sp.Url + "/sites/b", "Nothing;;M2S_Email");
            string[] allNodes = null, filteredNodes = null, siteB = null;
            Ui.Drive(all.ShowDialog, () => allNodes = Ui.Texts(Ui.Click(all, "Site A")), () => all.Close());
            Ui.Drive(filtered.ShowDialog, () => filteredNodes = Ui.Texts(Ui.Click(filtered, "Site A")),
                () => siteB = Ui.Texts(Ui.Click(filtered, "Site B")), () => filtered.Close());
            Assert.Equal(new[] { "Sub A", "Mails", "Docs" }, allNodes);
            Assert.Equal(new[] { "Sub A", "Mails" }, filteredNodes);
            Assert.Equal(new[] { "(No sub sites)", "(No available libraries)" }, siteB);
        }

        [Fact]
        public void UnreachableSitesAndEmptyLevelsGetTheirNodes()
        {
            // The unreachable site is listed first, in the order given, as an error node that
            // cannot be saved to. Each empty level gets its own placeholder text.
            TreeViewForm form = Open(sp.Url + "/sites/missing;" + sp.Url + "/sites/a");
            string[] roots = null, sub = null, docs = null, q1 = null;
            bool saveOnError = true;
            Ui.Drive(form.ShowDialog,
                () => roots = form.Controls.Find("treeView1", true).Cast<TreeView>().Single().Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray(),
                () => { Ui.Click(form, "Error retrieving site: " + sp.Url + "/sites/missing"); saveOnError = Ui.Find<Button>(form, "cmdSave").Enabled; },
                () => sub = Ui.Texts(Ui.Click(form, "Site A", "Sub A")),
                () => docs = Ui.Texts(Ui.Click(form, "Site A", "Docs")),
                () => q1 = Ui.Texts(Ui.Click(form, "Site A", "Mails", "2024", "Q1")),
                () => form.Close());
            Assert.Equal(new[] { "Error retrieving site: " + sp.Url + "/sites/missing", "Site A" }, roots);
            Assert.False(saveOnError);
            Assert.Equal(new[] { "(No sub sites)", "(No available libraries)" }, sub);
            Assert.Equal(new[] { "(No folders)" }, docs);
            Assert.Equal(new[] { "(No sub folders)" }, q1);
        }

        [Fact]
        public void SaveOnALibraryWithMoveThenCancelClearsTheOutputs()
        {
            TreeViewForm form = Open(sp.Url + "/sites/a");
            Ui.Drive(form.ShowDialog,
                () => Ui.Click(form, "Site A", "Mails"),
                () => { Ui.Find<RadioButton>(form, "rdoMove").Checked = true; Ui.Find<Button>(form, "cmdSave").PerformClick(); });
            // Saving on the library itself gives the library name as libraryName, and choosing
            // rdoMove gives Move.
            Assert.Equal(new[] { sp.Url + "/sites/a/Mails", sp.Url + "/sites/a", "Mails", "Move" }, new[] { form.saveLocation, form.webURL, form.libraryName, form.copyMove });

            TreeViewForm cancelled = Open(sp.Url + "/sites/a");
            Ui.Drive(cancelled.ShowDialog, () => Ui.Click(cancelled, "Site A", "Mails"), () => Ui.Find<Button>(cancelled, "cmdCancel").PerformClick());
            // Cancel leaves all four outputs as empty strings even after a node was picked.
            Assert.Equal(new[] { "", "", "", "" }, new[] { cancelled.saveLocation, cancelled.webURL, cancelled.libraryName, cancelled.copyMove });
        }

        [Fact]
        public void ShowCopyMoveNoHidesThePanelAndLeavesCopyMoveEmpty()
        {
            TreeViewForm form = Open(sp.Url + "/sites/a", "", "No");
            bool panelShown = true;
            Ui.Drive(form.ShowDialog,
                () => { panelShown = Ui.Find<Panel>(form, "pnlCopyMove").Visible; Ui.Click(form, "Site A", "Mails", "2024", "Q1"); },
                () => Ui.Find<Button>(form, "cmdSave").PerformClick());
            // With the panel hidden, copyMove stays empty instead of taking the Copy default.
            Assert.False(panelShown);
            Assert.Equal(sp.Url + "/sites/a/Mails/2024/Q1", form.saveLocation);
            Assert.Equal("Q1", form.libraryName);
            Assert.Equal("", form.copyMove);
        }

        [Fact]
        public void TheProxySettingIsUsedForTheServices()
        {
            // A proxy that takes the request and closes the connection: the site gets the error node.
            System.Net.Sockets.TcpListener proxy = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            proxy.Start();
            string requestLine = null;
            proxy.BeginAcceptTcpClient(ar =>
            {
                using (System.Net.Sockets.TcpClient client = proxy.EndAcceptTcpClient(ar))
                    requestLine = new System.IO.StreamReader(client.GetStream()).ReadLine();
            }, null);
            TreeViewForm form = Open("http://sharepoint-host.example/sites/a", "", "Yes", "Yes", ((System.Net.IPEndPoint)proxy.LocalEndpoint).Port);
            string[] roots = null;
            Ui.Drive(form.ShowDialog, () => roots = form.Controls.Find("treeView1", true).Cast<TreeView>().Single().Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray(), () => form.Close());
            proxy.Stop();
            // The request line carries the absolute URL of Webs.asmx on the configured host, which
            // is the form a client sends to an HTTP proxy. So the request went to the listener and
            // not to that host.
            Assert.Equal(new[] { "Error retrieving site: http://sharepoint-host.example/sites/a" }, roots);
            Assert.Equal("POST http://sharepoint-host.example/sites/a/_vti_bin/Webs.asmx HTTP/1.1", requestLine);
        }
    }
}
