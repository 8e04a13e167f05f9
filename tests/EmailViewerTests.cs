using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace EnterpriseApplications.Tests
{
    public class EmailViewerTests : IClassFixture<SharePointStandIn>
    {
        private readonly SharePointStandIn sp;

        public EmailViewerTests(SharePointStandIn sp) { this.sp = sp; }

        // The arguments of each selectEmail call of the mail rows, in the order of the list.
        private static string[][] Rows(string html)
        {
            return Regex.Matches(html, "<a class=\"emailRow\" onclick=\"selectEmail\\('(.*?)'\\)\"").Cast<Match>()
                .Select(m => m.Groups[1].Value.Split(new[] { "','" }, System.StringSplitOptions.None)).ToArray();
        }

        [Fact]
        public void ThePageListsTheSavedMailsNewestFirstAndOpensTheFirst()
        {
            string html = new WebClient().DownloadString(sp.Url + "/sites/c/Saved.aspx");
            string[][] rows = Rows(html);
            Assert.Equal(new[] { "Newest", "New", "Old" }, rows.Select(r => r[5]));
            Assert.Equal(new[] { "g3", sp.Url + "/sites/c", "/sites/c", "Saved", "Newest", "Ivan", "2024-10-12 9:0:0" }, rows[0].Skip(1).Take(7));
            // The first row's call is repeated in a script, which opens the newest mail when the
            // page loads.
            Assert.Contains("<script type=\"text/javascript\">selectEmail('" + string.Join("','", rows[0]) + "')</script>", html);
            Assert.Contains("<link href=\"/_layouts/Mail2SharePoint/Mail2SharePoint.css\"", html);
            Assert.Contains("src=\"/_layouts/Mail2SharePoint/EmailViewScript.js\"", html);
        }

        [Fact]
        public void EachMailCarriesItsOwnAttachmentsAndOnlyThoseWithAttachmentsShowTheIcon()
        {
            string html = new WebClient().DownloadString(sp.Url + "/sites/c/Saved.aspx");
            string[][] rows = Rows(html);
            Assert.Equal(new[] { "/sites/c/Saved/a3.pdf,icpdf.gif,three.pdf;", "", "/sites/c/Saved/a1.txt,ictxt.gif,one.txt;" }, rows.Select(r => r[10]));
            // Each piece is cut at its first "</a>", so an icon is counted only inside its own
            // row.
            string[] rowHtml = Regex.Split(html, "<a class=\"emailRow\"").Skip(1).ToArray();
            Assert.Equal(new[] { true, false, true }, rowHtml.Select(r => r.Substring(0, r.IndexOf("</a>")).Contains("attachmenticon.gif")));
        }

        [Fact]
        public void ThePanelsAreSizedFromThePartsProperties()
        {
            string html = new WebClient().DownloadString(sp.Url + "/sites/c/Saved.aspx");
            Assert.Contains("class=\"emailOuter\" name=\"emailOuter\" style=\"width:200px;height:300px;\"", html);
            Assert.Contains("class=\"emailViewOuter\" style=\"width:400px;height:300px;\"", html);
            Assert.All(Rows(html), r => Assert.Equal("300", r[11]));
        }
    }
}
