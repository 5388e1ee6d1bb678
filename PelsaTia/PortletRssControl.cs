/*
 * Renders a portlet that turns XML into HTML with an XSL stylesheet. The XML comes from RSSURL
 * when it is set, otherwise from the DirectXML text, and the stylesheet comes from RSSParser.
 * CreateChildControls builds a span and an iframe, places them inside the base ContentPanel or
 * directly in the control depending on raw output and design mode, then calls
 * RenderPortletControl, which wires double-click editing and fills the span. LoadXmlDocument first
 * turns the source into an XML string, and ParseRss transforms it, writing any error as text into
 * the output.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Xml;
using System.Xml.Xsl;

namespace PelsaTia
{
    [DefaultProperty("Text"),
     ToolboxData("<{0}:PortletGeneralControl runat=server></{0}:PortletGeneralControl>")]
    [DefaultEvent("Submit")]
    [AspNetHostingPermission(System.Security.Permissions.SecurityAction.Demand,
    Level = AspNetHostingPermissionLevel.Minimal)]
    [AspNetHostingPermission(System.Security.Permissions.SecurityAction.InheritanceDemand,
    Level = AspNetHostingPermissionLevel.Minimal)]
    public class PortletRssControl : PortletWebControl
    {
        /// <summary>
        /// Feed location; when it is non-blank it takes precedence over innerXML as the XML source.
        /// </summary>
        protected string rssPath = "";
        protected string rssParser = "";
        protected string allowRawOutput = "";
        /// <summary>
        /// Inline XML, used as the source only when rssPath is blank.
        /// </summary>
        string innerXML = "";

        public PortletRssControl() { }

        protected HtmlGenericControl PortLetContentContainer;
        protected HtmlGenericControl ContentIFrame;

        [PortletEditable("Content", "true")]
        [PortletControlType("multitext", "1")]
        public string DirectXML
        {
            get { return innerXML; }
            set { innerXML = value; }
        }

        [PortletEditable("Content", "true")]
        public string RSSURL
        {
            get { return rssPath; }
            set { rssPath = value; }
        }

        [PortletEditable("Content", "true")]
        public string RSSParser
        {
            get { return rssParser; }
            set { rssParser = value; }
        }

        [PortletEditable("Display behavior", "true"), PortletControlType("dropdownlist", "true|false")]
        public override string AllowRawOutput
        {
            get { return allowRawOutput; }
            set { allowRawOutput = value; }
        }

        protected override void CreateChildControls()
        {
            // Unless raw output is requested outside design mode, the base chrome is built and the
            // containers go inside its ContentPanel. With raw output they are added straight to
            // this control, so only the span and iframe are emitted.
            if ((allowRawOutput != "true") || (designMode == "true"))
            {
                base.CreateChildControls();
                renderXmlContainer();
                this.ContentPanel.Controls.Add(PortLetContentContainer);
                this.ContentPanel.Controls.Add(ContentIFrame);
            }
            else
            {
                renderXmlContainer();
                this.Controls.Add(PortLetContentContainer);
                this.Controls.Add(ContentIFrame);
            }
            // Must follow renderXmlContainer, since it sets PortLetContentContainer.InnerHtml.
            RenderPortletControl();
        }

        #region rendering portlet display
        private void renderXmlContainer()
        {
            PortLetContentContainer = new HtmlGenericControl("span");
            PortLetContentContainer.ID = "PortLetContentContainer";
            PortLetContentContainer.Style.Add("Width", "100%");
            ContentIFrame = new HtmlGenericControl("iframe");
            ContentIFrame.ID = "ContentIFrame";
            ContentIFrame.Attributes.Add("frameborder", "0");
            ContentIFrame.Style.Add("Width", "100%");
        }

        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);
            if (horAlign != "")
            {
                this.PortLetContentContainer.Style.Add("align", horAlign);
            }

        }

        private void RenderPortletControl()
        {
            // Editing hooks are wired only outside design mode, when allowIcon isn't "true" in any
            // letter case and both feed and stylesheet are set. WindowState must also be non-empty
            // and referPage empty.
            if ((designMode != "true") && (allowIcon.ToLower() != "true") && rssPath.Trim() != "" && rssParser.Trim() != "")
            {
                if ((WindowState != "")  && (rssPath.Trim() != "") )
                {
                    if (referPage == "")
                    {
                        // The double-click script opens the text editor on the stylesheet path and
                        // then shows the property panel for this portlet's name and instance.
                        string loadscript = "openEditor('~/Component/EditTextFile.aspx?path=" + rssParser + "');";
                        System.Text.StringBuilder scriptStr = new StringBuilder();
                        scriptStr.Append(loadscript);
                        scriptStr.Append("DisplayPortletProperty('");
                        scriptStr.Append(this.name);
                        scriptStr.Append("','");
                        scriptStr.Append(this.instance);
                        scriptStr.Append("');");
                        loadscript = scriptStr.ToString();
                        ContentPanel.Attributes.Add("title", "Double click to edit content");
                        // Hovering switches to a pointer cursor and a highlighted border; leaving
                        // restores the default border colour.
                        ContentPanel.Attributes.Add("onmouseover",
                            "document.getElementById('"
                            + ContentPanel.ClientID
                            + "').style.cursor='pointer';"
                            + "document.getElementById('"
                            + ContentPanel.ClientID
                            + "').style.border=\"1px solid #FF10CF\";");
                        ContentPanel.Attributes.Add("onmouseout",
                            "document.getElementById('"
                            + ContentPanel.ClientID
                            + "').style.border=\"1px solid #B5BEC6\";");
                        ContentPanel.Attributes.Add("ondblclick", loadscript);
                    }
                }
            }
            // Content needs only a stylesheet: with a blank RSSURL the DirectXML text is used
            // instead. LoadXmlDocument returns XML text, which then reaches ParseRss as its first
            // argument and is parsed as markup.
            if ((designMode != "true") && (allowIcon.ToLower() != "true") && rssParser.Trim() != "")
                PortLetContentContainer.InnerHtml = ParseRss(LoadXmlDocument(rssPath.Trim() != "" ? rssPath : innerXML), rssParser);
        }
       
        #endregion

        /// <summary>
        /// Transforms XML with an XSL stylesheet and returns the result as a string. Each argument
        /// is classified the same way. A non-http value ending in .xml (or .xsl) is a virtual path
        /// passed through MapPath, and a value starting with http is used as an address. Any other
        /// value is literal markup, so "~/rss/news.xml" is mapped while "&lt;rss&gt;…&lt;/rss&gt;"
        /// is parsed in place. The checks are case-sensitive.
        /// </summary>
        protected string ParseRss(string rsspath, string rssparser)
        {
            bool xmlAsContent = false;
            bool xslAsContent = false;
            StringBuilder rssBuilder = new StringBuilder();
            StringWriter rssWriter = new StringWriter(rssBuilder);
            try
            {
                XmlDocument xml = new XmlDocument();
                // A null resolver stops the document from fetching external DTDs or entities while
                // loading.
                xml.XmlResolver = null;
                string xmlPath = "";
                if ((!rsspath.StartsWith("http")) && (rsspath.EndsWith(".xml")))
                    xmlPath = containerPage.MapPath(rsspath);
                else if ((!rsspath.StartsWith("http")) && (!rsspath.EndsWith(".xml")))
                {
                    xmlAsContent = true;
                }
                else
                {
                    xmlPath = rsspath;
                }

                try
                {
                    if (xmlAsContent)
                        xml.LoadXml(rsspath);
                    else
                        xml.Load(xmlPath);
                }
                catch (Exception)
                {
                    // If loading fails, the text from GetInternetFile is parsed instead; an
                    // exception here goes to the outer handler.
                    string outerXml = GetInternetFile(xmlPath);
                    xml.LoadXml(outerXml);
                }
                XslCompiledTransform oXslTransform = new XslCompiledTransform();
                // Load the style sheet. 
                string xslPath = "";
                if ((!rssparser.StartsWith("http")) && (rssparser.EndsWith(".xsl")))
                    xslPath = containerPage.MapPath(rssparser);
                else if ((!rssparser.StartsWith("http")) && (!rssparser.EndsWith(".xsl")))
                {
                    xslAsContent = true;
                }
                else
                {
                    xslPath = rssparser;
                }
                try
                {
                    if (xslAsContent)
                    {
                        TextWriter tw = new StringWriter();
                        tw.Write(rssparser);
                        TextReader sr = new StringReader(tw.ToString());
                        XmlTextReader xr = new XmlTextReader(sr);
                        // Inline stylesheets are compiled with the document() function and
                        // embedded scripts disabled.
                        XsltSettings settings = new XsltSettings(false, false);
                        oXslTransform.Load(xr, settings, new XmlUrlResolver());
                    }
                    else
                    {
                        oXslTransform.Load(xslPath);
                    }
                }
                catch (Exception)
                {
                    // Same fallback as for the XML: on failure the stylesheet text is obtained
                    // through GetInternetFile.
                    oXslTransform.Load(XmlReader.Create(new StringReader(GetInternetFile(xslPath))));
                }

                XmlWriterSettings setting = new XmlWriterSettings();
                setting.Encoding = new UTF8Encoding(true);
                XmlWriter oXmlTextWriter = XmlWriter.Create(rssBuilder, setting);
                // Perform the transform. 
                oXslTransform.Transform(xml, null, oXmlTextWriter);
            }
            catch (Exception oException)
            {
                // Any failure in loading or transforming becomes readable text in the output, so
                // the portlet shows a message rather than breaking the page. Text already written
                // stays in front of the message.
                rssBuilder.Append("Coetent isn't available due to : <p>" + oException.Message + "</p>");
            }

            return rssBuilder.ToString();
        }

        /// <summary>
        /// Returns the source as an XML string. Paths ending in .xml or .xsl are mapped, http
        /// values are loaded as addresses, and anything else is parsed as markup. A successful load
        /// returns InnerXml, so the result is markup re-serialised by XmlDocument.
        /// </summary>
        protected string LoadXmlDocument(string xmlpath)
        {
            bool xmlAsContent = false;
            StringBuilder sb = new StringBuilder();
            StringWriter xmlWriter = new StringWriter(sb);
            string xmlData = "";
            XmlDocument xml = new XmlDocument();
            xml.XmlResolver = null;
            string fullpath = "";
            if ((!xmlpath.StartsWith("http")) && ((xmlpath.EndsWith(".xml")) || (xmlpath.EndsWith(".xsl"))))
            {
                fullpath = containerPage.MapPath(xmlpath);
            }
            else if ((!xmlpath.StartsWith("http")) && (!xmlpath.EndsWith(".xml")) && (!xmlpath.EndsWith(".xsl")))
            {
                xmlAsContent = true;
            }
            else
            {

                fullpath = xmlpath;
            }

            try
            {
                if (!xmlAsContent)
                    xml.Load(fullpath);
                else
                    xml.LoadXml(xmlpath);

                xmlData = xml.InnerXml;
            }
            catch (Exception)
            {
                // On failure the text from GetInternetFile is returned without being parsed.
                xmlData = GetInternetFile(fullpath);
            }

            return xmlData;
        }

        /// <summary>
        /// Escapes the five XML special characters. &amp; is replaced first so the ampersands of
        /// the entities added afterwards are not escaped again; for example a&lt;b&amp;c becomes
        /// a&amp;lt;b&amp;amp;c.
        /// </summary>
        protected string replaceCharInXml(string xmlStr)
        {
            if (xmlStr.IndexOf("&") != -1) xmlStr = xmlStr.Replace("&", "&amp;");
            if (xmlStr.IndexOf("<") != -1) xmlStr = xmlStr.Replace("<", "&lt;");
            if (xmlStr.IndexOf(">") != -1) xmlStr = xmlStr.Replace(">", "&gt;");
            if (xmlStr.IndexOf("'") != -1) xmlStr = xmlStr.Replace("'", "&apos;");
            if (xmlStr.IndexOf("\"") != -1) xmlStr = xmlStr.Replace("\"", "&quot;");        

            return xmlStr;
        }

        /// <summary>
        /// Turns the five entities written by replaceCharInXml back into characters, for example
        /// a&amp;lt;b becomes a&lt;b.
        /// </summary>
        protected string reverseCharInXml(string xmlStr)
        {
            if (xmlStr.IndexOf("&amp;") != -1) xmlStr = xmlStr.Replace("&amp;", "&");
            if (xmlStr.IndexOf("&lt;") != -1) xmlStr = xmlStr.Replace("&lt;", "<");
            if (xmlStr.IndexOf("&gt;") != -1) xmlStr = xmlStr.Replace("&gt;", ">");
            if (xmlStr.IndexOf("&apos;") != -1) xmlStr = xmlStr.Replace("&apos;", "'");
            if (xmlStr.IndexOf("&quot;") != -1) xmlStr = xmlStr.Replace("&quot;", "\"");
        
            return xmlStr;
        }

    }
}
