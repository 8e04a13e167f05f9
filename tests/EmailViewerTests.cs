/*
 * Downloads the saved-mails page from the shared SharePointStandIn fixture and checks its markup.
 * Each mail row is an anchor whose onclick calls selectEmail with single-quoted string arguments.
 * Call parses such a call into its argument strings, and Rows applies it to every row in page
 * order. The assertions compare whole argument arrays, so argument positions matter.
 */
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

        // The arguments of a selectEmail call as the browser's script reads its string literals.
        private static string[] Call(string script)
        {
            // Each argument is a quoted literal in which any character may be backslash-escaped,
            // optionally followed by a comma. The repeated group keeps one capture per argument,
            // e.g. selectEmail('a','O\'Brien') yields "a" and "O\'Brien" before unescaping.
            Match call = Regex.Match(script, @"^selectEmail\((?:'((?:[^'\\]|\\.)*)',?)*\)$");
            if (!call.Success) throw new Xunit.Sdk.XunitException("Not a call of string literals: " + script);
            // Regex.Unescape turns escapes such as \' back into the plain character.
            return call.Groups[1].Captures.Cast<Capture>().Select(c => Regex.Unescape(c.Value)).ToArray();
        }

        // The arguments of each selectEmail call of the mail rows, in the order of the list.
        private static string[][] Rows(string html)
        {
            // The onclick attribute is HTML-encoded, so it is decoded before the call is parsed.
            return Regex.Matches(html, "<a class=\"emailRow\" onclick=\"([^\"]*)\"").Cast<Match>()
                .Select(m => Call(WebUtility.HtmlDecode(m.Groups[1].Value))).ToArray();
        }

        [Fact]
        public void ThePageListsTheSavedMailsNewestFirstAndOpensTheFirst()
        {
            string html = new WebClient().DownloadString(sp.Url + "/sites/c/Saved.aspx");
            string[][] rows = Rows(html);
            // The sixth argument of each row, in list order, must read Newest, New, Old.
            Assert.Equal(new[] { "Newest", "New", "Old" }, rows.Select(r => r[5]));
            // The date uses the same unpadded form the add-in writes, e.g. "2024-10-12 9:0:0".
            Assert.Equal(new[] { "g3", sp.Url + "/sites/c", "/sites/c", "Saved", "Newest", "Ivan Jansen <ivan@example.org>", "2024-10-12 9:0:0" }, rows[0].Skip(1).Take(7));
            // The row's visible sender text is HTML-encoded, unlike the decoded call argument.
            Assert.Contains("<span class=\"senderName\">Ivan Jansen &lt;ivan@example.org&gt;</span>", html);
            // The inline script opens the first mail, so its call must match the first row's
            // arguments exactly.
            Assert.Equal(rows[0], Call(Regex.Match(html, "<script type=\"text/javascript\">(selectEmail.*?)</script>").Groups[1].Value));
            Assert.Contains("<link href=\"/_layouts/Mail2SharePoint/Mail2SharePoint.css\"", html);
            Assert.Contains("src=\"/_layouts/Mail2SharePoint/EmailViewScript.js\"", html);
        }

        [Fact]
        public void EachMailCarriesItsOwnAttachmentsAndOnlyThoseWithAttachmentsShowTheIcon()
        {
            string html = new WebClient().DownloadString(sp.Url + "/sites/c/Saved.aspx");
            string[][] rows = Rows(html);
            // Argument 10 lists attachments as "path,icon,name;" entries, is empty for a mail
            // without attachments, and keeps apostrophes intact.
            Assert.Equal(new[] { "/sites/c/Saved/a3.pdf,icpdf.gif,three.pdf;", "", "/sites/c/Saved/a1.txt,ictxt.gif,O'Brien's notes.txt;" }, rows.Select(r => r[10]));
            string[] rowHtml = Regex.Split(html, "<a class=\"emailRow\"").Skip(1).ToArray();
            // Each row's markup is cut at its own closing anchor, so an icon in a later row cannot
            // count for an earlier one.
            Assert.Equal(new[] { true, false, true }, rowHtml.Select(r => r.Substring(0, r.IndexOf("</a>")).Contains("attachmenticon.gif")));
        }

        [Fact]
        public void ThePanelsAreSizedFromThePartsProperties()
        {
            string html = new WebClient().DownloadString(sp.Url + "/sites/c/Saved.aspx");
            Assert.Contains("class=\"emailOuter\" name=\"emailOuter\" style=\"width:200px;height:300px;\"", html);
            Assert.Contains("class=\"emailViewOuter\" style=\"width:400px;height:300px;\"", html);
            // Argument 11 carries the panel height, the same 300 used in both styles.
            Assert.All(Rows(html), r => Assert.Equal("300", r[11]));
        }
    }
}
