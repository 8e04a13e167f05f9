// Stand-in for a SharePoint server: a page of the seed file holding its web part, served by
// ASP.NET in-process. The zone renders the part's contents, since Mono's WebPart can't render
// itself; the page links the style sheets registered with CssRegistration in its head.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Xml;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;

namespace SharePointStandIn
{
    /// <summary>
    /// For each request OnInit takes the seed Page whose Url equals the path, the deepest web whose
    /// Url prefixes it and that web's root site, and puts an SPContext for them in Context.Items.
    /// It then builds the part from the seed's Assembly and Type and sets each same-named public
    /// property from its attribute text. OnPreRenderComplete links the style sheets that
    /// CssRegistration left in Context.Items.
    /// </summary>
    public class WebPartPage : Page
    {
        protected override void OnInit(EventArgs e)
        {
            XmlElement seed = SharePointServer.Store.Pages.First(p => string.Equals(p.GetAttribute("Url"), Request.Path, StringComparison.OrdinalIgnoreCase));
            Web web = SharePointServer.Store.AllWebs().Where(w => Request.Path.StartsWith(w.Url + "/", StringComparison.OrdinalIgnoreCase)).OrderBy(w => w.Url.Length).Last();
            Web site = web;
            while (site.Parent != null) site = site.Parent;
            Context.Items[typeof(SPContext)] = new SPContext(new SPSite("http://" + Request.Url.Authority + site.Url), new SPWeb(web));

            Control part = (Control)Activator.CreateInstance(Assembly.LoadFrom(seed.GetAttribute("Assembly")).GetType(seed.GetAttribute("Type"), true));
            foreach (XmlAttribute a in seed.Attributes)
            {
                PropertyInfo property = part.GetType().GetProperty(a.Name);
                if (property != null && a.Name != "Url") property.SetValue(part, TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(a.Value));
            }
            HtmlForm form = new HtmlForm();
            PartZone zone = new PartZone();
            zone.Controls.Add(part);
            form.Controls.Add(zone);
            Controls.Add(new LiteralControl("<!DOCTYPE html>\n<html>"));
            Controls.Add(new HtmlHead { Title = web.Title });
            Controls.Add(new LiteralControl("<body>"));
            Controls.Add(form);
            Controls.Add(new LiteralControl("</body></html>"));
            base.OnInit(e);
        }

        protected override void OnPreRenderComplete(EventArgs e)
        {
            base.OnPreRenderComplete(e);
            foreach (string sheet in (List<string>)Context.Items[typeof(CssRegistration)] ?? new List<string>())
            {
                HtmlLink link = new HtmlLink { Href = sheet };
                link.Attributes["rel"] = "stylesheet";
                link.Attributes["type"] = "text/css";
                Header.Controls.Add(link);
            }
        }

        private class PartZone : Control
        {
            protected override void Render(HtmlTextWriter writer)
            {
                foreach (Control child in Controls[0].Controls) child.RenderControl(writer);
            }
        }
    }

    // A request handed to ASP.NET, with the Host of the original request.
    internal class PageRequest : SimpleWorkerRequest
    {
        public readonly ManualResetEvent Done = new ManualResetEvent(false);
        private readonly string host;

        private readonly string path;

        public PageRequest(string path, string query, TextWriter output, string host) : base(path.TrimStart('/'), query, output)
        {
            this.path = path;
            this.host = host;
        }

        // The whole path names the page; none of it is path info.
        public override string GetUriPath() { return path; }

        public override string GetFilePath() { return path; }

        public override string GetPathInfo() { return ""; }

        public override string GetKnownRequestHeader(int index)
        {
            return index == HeaderHost ? host : base.GetKnownRequestHeader(index);
        }

        public override int GetLocalPort() { return new Uri("http://" + host).Port; }

        public override void EndOfRequest() { Done.Set(); }
    }
}
