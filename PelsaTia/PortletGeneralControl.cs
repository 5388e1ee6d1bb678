/*
 * Portlet control that shows one content source chosen from its editable properties: inline HTML,
 * inline text, a URL (framed, or fetched and inlined), an HTML file or a text file.
 * CreateChildControls builds a div and an iframe and places them inside the base's ContentPanel or
 * directly in this control, depending on raw-output mode. RenderPortletControl then fills them or
 * hides them. In raw-output mode, Render writes only a literal and the iframe and skips the base
 * output, so content is routed to plainContentContainer instead of the div. For inline HTML with a
 * non-max window state and no referring page, the panel also gets double-click editing that opens
 * the site's HTML editor.
 */
using System;
using System.Text;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.Design;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Security.Permissions;
using System.Xml;
using PelsaTia.CommonHelper;

namespace PelsaTia
{
    [DefaultProperty("Text"), ToolboxData("<{0}:PortletGeneralControl runat=server></{0}:PortletGeneralControl>")]
    public class PortletGeneralControl : PortletEventBaseControlcs
    {
        /// <summary>
        /// Used only when ContentURL is blank; in that case it takes precedence over every other
        /// source. The empty check is not trimmed, so whitespace counts as content.
        /// </summary>
        [PortletControlType("htmleditor", "1"), PortletEditable("Content", "true")]
        public string InnerHTML
        {
            get
            {
                return innerHTML;
            }
            set
            {
                innerHTML = value;
            }
        }

        /// <summary>
        /// Used only when ContentURL is blank and InnerHTML is empty. In the div it is written as
        /// encoded text, but in raw-output mode it goes through the literal unencoded.
        /// </summary>
        [PortletControlType("multitext", "1"), PortletEditable("Content", "true")]
        public string InnerText
        {
            get
            {
                return innerText;
            }
            set
            {
                innerText = value;
            }
        }

        /// <summary>
        /// When set, it is used only if InnerHTML is empty. A non-blank URL together with non-empty
        /// InnerHTML falls through to the file properties.
        /// </summary>
        [PortletControlType("hyperlink", ""), PortletEditable("Content", "true")]
        public string ContentURL
        {
            get
            {
                return contentURL;
            }
            set
            {
                contentURL = value;
            }
        }

        /// <summary>
        /// Reached only when no earlier source applies; the file is read through getFileStream each
        /// time RenderPortletControl runs.
        /// </summary>
        [PortletControlType("filelink", "html|htm"), PortletEditable("Content", "true")]
        public string InnerHTMLFile
        {
            get
            {
                return innerHTMLFile;
            }
            set
            {
                innerHTMLFile = value;
            }
        }

        [PortletControlType("filelink", "txt|csv"), PortletEditable("Content", "true")]
        public string InnerTextFile
        {
            get
            {
                return innerTextFile;
            }
            set
            {
                innerTextFile = value;
            }
        }

        /// <summary>
        /// Only the exact lower-case string "true" switches to raw output, and design mode always
        /// forces the normal panel layout.
        /// </summary>
        [PortletControlType("dropdownlist", "true|false"), PortletEditable("Display behavior","true")]
        public override string AllowRawOutput
        {
            get
            {
                return allowRawOutput;
            }
            set
            {
                allowRawOutput = value;
            }
        }

        /// <summary>
        /// Used only on the fetched-URL path. Its format is start,end marker pairs joined by '|',
        /// which are handed to FilterByTag.
        /// </summary>
        [PortletEditable("Content", "true"),  PropertyDescription("content filter to remove the htlm element pair")]
        public string ContentFilter
        {
            get
            {
                return contentFilter;
            }
            set
            {
                contentFilter = value;
            }
        }

        protected string contentFilter = "";
        protected string innerText = "";
        protected string innerHTML = "";     
        protected string contentURL = "";
        protected string innerHTMLFile = "";
        protected string innerTextFile = "";

        protected string allowRawOutput = "";

        protected HtmlGenericControl PortLetContentContainer;

        /// <summary>
        /// Holds content in raw-output mode. It is not added to Controls here; Render writes it
        /// directly instead.
        /// </summary>
        protected LiteralControl plainContentContainer;

        protected HtmlGenericControl ContentIFrame;
        
        /// <summary>
        /// The override method that will call when the CreateChildControls() method is called
        /// this method calls RenderPortletControl to render the Portlet control at runntime
        /// </summary>
        protected override void CreateChildControls()
        {
            // In normal mode, ContentPanel is used only after base.CreateChildControls has run.
            // Raw mode skips the base, so the div and the iframe go straight into this control.
            if (allowRawOutput != "true" || designMode == "true")
            {
                base.CreateChildControls();
             
                renderGeneralControl();

                ContentPanel.Controls.Add(PortLetContentContainer);
                ContentPanel.Controls.Add(ContentIFrame);
            }
            else
            {               
              
                renderGeneralControl();

                this.Controls.Add(PortLetContentContainer);
                this.Controls.Add(ContentIFrame);
               
            }

            // Runs after both controls are created and placed, because it sets their attributes,
            // visibility and content. The edit hook also reads PortLetContentContainer.ClientID,
            // which depends on the control's position in the tree.
            RenderPortletControl();
        }

        /// <summary>
        /// Creates fresh instances on every call, replacing any earlier ones. plainContentContainer
        /// starts empty, so raw mode writes nothing for it unless a content branch sets its Text.
        /// </summary>
        private void renderGeneralControl()
        {
            PortLetContentContainer = new HtmlGenericControl("div");
            plainContentContainer = new LiteralControl("");
            PortLetContentContainer.ID = "PortLetContentContainer";

            ContentIFrame = new HtmlGenericControl("iframe");
            ContentIFrame.ClientIDMode = ClientIDMode.Static;
            // Example: the title "Latest News" gives the static id and name "Latest_News_IFrame";
            // only spaces are replaced. Two portlets with the same title on one page therefore get
            // the same iframe id.
            ContentIFrame.ID = title.Replace(" ", "_") + "_IFrame";
            ContentIFrame.Attributes.Add("name", ContentIFrame.ID);
            ContentIFrame.Attributes.Add("frameborder", "0");
            ContentIFrame.Attributes.Add("width", "100%");
            ContentIFrame.Attributes.Add("frameborder", "0");
        }
        /// <summary>
        /// The override method that will call when the Render() method is called
        /// this method will render the pure text or html, no display controller
        /// </summary>
        /// <param name="writer"></param>
        protected override void Render(HtmlTextWriter writer)
        {
            // Raw mode writes only the literal and the iframe, not the div, so in that mode only
            // text routed to plainContentContainer appears.
            if (allowRawOutput != "true" || designMode == "true")
            {
                base.Render(writer);
            }
            else
            {
                plainContentContainer.RenderControl(writer);
                ContentIFrame.RenderControl(writer);
            }
            if (horAlign != "")
            {
                PortLetContentContainer.Style.Add("align", horAlign);
            }
        }

        /// <summary>
        /// The main method to process the content control and iframe control rendering
        /// This is the heart of the Portlet
        /// </summary>
        private void RenderPortletControl()
        {
            // Only a case-insensitive "false" turns iframe scrolling off; any other value leaves
            // the attribute unset.
            if (allowScroll.ToLower() == "false")
            {
                ContentIFrame.Attributes["scrolling"] = "no";
            }

            // In design mode, or when the portlet is shown as an icon, neither control receives
            // content or visibility changes, so both keep their defaults from
            // renderGeneralControl.
            if (designMode != "true" && allowIcon.ToLower() != "true")
            {
                // The chain picks exactly one source, tried in this order: inline HTML, inline
                // text, framed URL, fetched URL, HTML file, text file. If none applies, both
                // controls are hidden.
                if (contentURL.Trim() == "" && innerHTML != "")
                {
                    // The edit hook is added only when windowState is non-empty and not "max"
                    // (case-insensitive) and referPage is empty.
                    if (windowState != "" && windowState.ToLower() != "max")
                    {
                        if (referPage == "")
                        {
                            XmlDocument xmlDoc = new XmlDocument();
                            // SiteKey is the virtual path of a site XML file and is mapped to disk
                            // on each render. This path has no try block, so a missing SiteKey or
                            // an unreadable file throws here.
                            xmlDoc.Load(this.Context.Server.MapPath(this.Page.Request["SiteKey"].ToString()));

                            XmlNode siteNode = xmlDoc.SelectSingleNode("//Site");

                            // The user node is looked up by userID together with the client
                            // address and browser name; with no match, the edit hook is skipped.
                            XmlNode userNode = SiteUserHelper.GetSiteUserNode(xmlDoc, userID, this.Page.Request.UserHostAddress, this.Page.Request.Browser.Browser);                                                
                               
                            if (userNode != null)
                            {
                                String editorTarget = "";
                                // A non-empty HTMLEditor attribute on the user node overrides the
                                // site's setting; otherwise the site node must carry that
                                // attribute.
                                if (userNode.Attributes["HTMLEditor"] != null && userNode.Attributes["HTMLEditor"].Value != "")
                                {
                                    editorTarget = userNode.Attributes["HTMLEditor"].Value;
                                }
                                else
                                {
                                    editorTarget = siteNode.Attributes["HTMLEditor"].Value;
                                }

                                // Example: SiteName=site1, Page=home.aspx and editor value ed.aspx
                                // give ~/site1/home.aspx?Target=ed.aspx, which ResolveUrl then
                                // turns into an application-rooted path.
                                editorTarget = "~/" + this.Page.Request["SiteName"].ToString() + "/" + this.Page.Request["Page"].ToString() + "?Target=" + editorTarget;
                                editorTarget = this.ResolveUrl(editorTarget);

                                // The appended query uses the request keys that EditorPage reads.
                                // EditMode=direct makes it look up ID in window.parent's document,
                                // and PortletName, Instance and Property feed its post script.
                                // That post script still also needs Page and PreviewViewConfig
                                // before it is defined.
                                String editScript = "openEditor('" + HttpUtility.JavaScriptStringEncode(editorTarget + "&EditMode=direct&ID=" + PortLetContentContainer.ClientID + "&PortletName=" + name + "&Instance=" + instance + "&Property=InnerHTML") + "','Edit HTML');";
                                if (ContentPanel != null)
                                {
                                    ContentPanel.Attributes.Add("title", "Double click to edit content");
                                    // The hover handlers change the panel's border colour to mark
                                    // it as editable and restore it on mouse-out.
                                    ContentPanel.Attributes.Add("onmouseover", "document.getElementById('" + ContentPanel.ClientID + "').style.cursor='pointer';document.getElementById('" + ContentPanel.ClientID + "').style.border=\"1px solid #FF10CF\";");
                                    ContentPanel.Attributes.Add("onmouseout", "document.getElementById('" + ContentPanel.ClientID + "').style.border=\"1px solid #B5BEC6\";");
                                    ContentPanel.Attributes.Add("ondblclick", editScript);
                                }
                            }
                        }
                    }

                    // Without frames, the HTML is written into this response. With frames, the
                    // HTML is not written here; instead, the iframe points at the site page with
                    // query values naming this portlet, its instance and the InnerHTML property.
                    if (allowFrame.ToLower() != "true")
                    {
                        if (allowRawOutput != "true" || designMode == "true")
                            PortLetContentContainer.InnerHtml = InnerHTML;
                        else
                            plainContentContainer.Text = InnerHTML;

                        ContentIFrame.Visible = false;
                    }
                    else
                    {
                        if (height.Trim() != "")
                            ContentIFrame.Attributes.Add("height", height);

                        // The values are joined without URL encoding, so each must be free of
                        // characters such as & and # for the query to parse as intended.
                        ContentIFrame.Attributes.Add("src", siteName
                            + "?Page=" + pageKey
                            + "&Target=" + userPageUrl
                            + "&HTMLContent=InnerHTML&PortletName=" + name
                            + "&SiteKey=" + siteKey
                            + "&Instance=" + instance);

                        ContentIFrame.Visible = true;
                    }
                }
                else if (contentURL.Trim() == "" && innerText != "")
                {
                    // The div encodes the text, while the literal used in raw mode writes it
                    // unencoded.
                    if (allowRawOutput != "true" || designMode == "true")
                        PortLetContentContainer.InnerText = InnerText;
                    else
                        plainContentContainer.Text = InnerText;

                    ContentIFrame.Visible = false;
                }
                else if (contentURL.Trim() != "" && innerHTML == "" && allowFrame.ToLower() == "true")
                {
                    // Framed URL: the div is hidden and the browser loads the URL in the iframe
                    // directly.
                    PortLetContentContainer.Visible = false;
                    if (height.Trim() != "")
                    {
                        ContentIFrame.Attributes.Add("height", height);
                    }
                    ContentIFrame.Attributes.Add("src", contentURL);
                    ContentIFrame.Visible = true;
                }
                else if (contentURL.Trim() != "" && innerHTML == "" && allowFrame.ToLower() != "true")
                {
                    try
                    {
                        ContentIFrame.Visible = false;

                        PortLetContentContainer.Visible = true;

                        // This is the only branch that applies the background setting to the
                        // control's own style.
                        this.Style.Add("background", background);

                        //capture contenturl on the container page
                        System.IO.StringWriter contentContainer;

                        string content = "";

                        // A URL that does not start with "http" is executed on the server with
                        // Server.Execute and its output is captured. Both http and https URLs are
                        // fetched with GetInternetFile.
                        if (!contentURL.StartsWith("http"))
                        {
                            contentContainer = new System.IO.StringWriter();
                            containerPage.Server.Execute(contentURL, contentContainer);
                            content = contentContainer.ToString();
                        }
                        else
                        {
                            content = GetInternetFile(contentURL);
                        }

                        // The filter runs on the captured text before it is inlined. If a marker
                        // is missing, FilterByTag returns an exception message in place of the
                        // content.
                        if (contentFilter.Trim() != "")
                        {
                            content = FilterByTag(content, contentFilter);
                        }

                        // The fetched content is inserted as HTML, unencoded, in both modes.
                        if (allowRawOutput != "true" || designMode == "true")
                            PortLetContentContainer.InnerHtml = content;
                        else
                            plainContentContainer.Text = content;
                    }
                    catch (Exception le)
                    {
                        // Any failure while fetching or filtering replaces the div's text with the
                        // message; the div was already made visible above.
                        PortLetContentContainer.InnerText = "loading error:" + le.Message;
                    }
                }
                else if (innerHTMLFile.Trim() != "")
                {
                    try
                    {
                        PortLetContentContainer.Visible = true;
                        if (allowRawOutput != "true" || designMode == "true")
                            PortLetContentContainer.InnerHtml = getFileStream(InnerHTMLFile);
                        else
                            plainContentContainer.Text = getFileStream(InnerHTMLFile);
                        ContentIFrame.Visible = false;
                    }
                    catch (Exception le)
                    {
                        PortLetContentContainer.InnerText = "loading error:" + le.Message;
                    }
                }
                else if (innerTextFile.Trim() != "")
                {
                    try
                    {
                        PortLetContentContainer.Visible = true;
                        // Text file contents are encoded in the div but written as-is through the
                        // literal in raw mode.
                        if (allowRawOutput != "true" || designMode == "true")
                            PortLetContentContainer.InnerText = getFileStream(InnerTextFile);
                        else
                            plainContentContainer.Text = getFileStream(InnerTextFile);

                        ContentIFrame.Visible = false;
                    }
                    catch (Exception le)
                    {
                        PortLetContentContainer.InnerText = "loading error:" + le.Message;
                    }
                }
                else
                {
                    // With no source set, both controls are hidden, so in normal mode only the
                    // base's own output remains.
                    PortLetContentContainer.Visible = false;
                    ContentIFrame.Visible = false;
                }
            }
        }

        /// <summary>
        /// A processing method to filter HTML that remove the form, html tag
        /// so that it will not be nested
        /// </summary>
        /// <param name="source">input HTML string</param>
        /// <returns>output HTML string</returns>
        protected string FilterHTMLString(string source)
        {
            // Example: "<html><body class=x><form id=f>Hi</form></body></html>" becomes "Hi". The
            // text is cut to just after the first > following <body, then just after <form, and
            // then the closing tags are removed. Matching is case-sensitive, so "<BODY" is left
            // untouched.
            if (source.IndexOf("<body") != -1)
            {
                source = source.Substring(source.IndexOf("<body"));
                source = source.Substring(source.IndexOf(">") + 1);
            }

            if (source.IndexOf("<form") != -1)
            {
                source = source.Substring(source.IndexOf("<form"));

                source = source.Substring(source.IndexOf(">") + 1);
            }

            source = source.Replace("</form>", "");
            source = source.Replace("</body>", "");
            source = source.Replace("</html>", "");

            return source;
        }
        //A processing link to display a fragment of successive html/xml sources
        // by given strings to match the openning tag and closing tag eg. "<form!</form" or <body!</body"
        protected string FilterByTag(string source, string tagList)
        {
            // Each pair searches only the text left after the previous match, so the pairs must
            // appear in source order. Example: "a<b>1</b>c<i>2</i>" with "<b>,</b>|<i>,</i>"
            // yields "<table><tr><b>1</b><i>2</i></tr></table>".
            StringBuilder sbResult = new StringBuilder();
            string src = source;
            string rest = "";
            sbResult.Append("<table><tr>");
            try
            {
                string[] tagArr = tagList.Split('|');
                foreach (string tag in tagArr)
                {
                    string[] tagPair = tag.Split(',');

                    src = src.Substring(src.IndexOf(tagPair[0]));

                    rest = src.Substring(src.IndexOf(tagPair[1]) + tagPair[1].Length);

                    src = src.Substring(0, src.IndexOf(tagPair[1]) + tagPair[1].Length);

                    sbResult.Append(src);

                    src = rest;
                }
            }

            catch (Exception e)
            {
                // A start marker that is not found makes Substring(-1) throw, as does a pair
                // without a comma; in either case the exception message is returned instead of the
                // filtered HTML.
                return e.Message;
            }
            sbResult.Append("</tr></table>");
            return sbResult.ToString();
        }
    }
}
