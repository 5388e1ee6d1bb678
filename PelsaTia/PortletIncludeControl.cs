/*
 * Adds stylesheet and script links, or inline blocks, to the page head from the portlet's settings
 * when child controls are created. StyleURL and ScriptURL each give one element per line.
 * StyleBlock is inlined only while ScriptFileBlockURL is blank; otherwise that URL is linked as a
 * stylesheet if the file exists. Stylesheets are added before scripts, and nothing is added in
 * design mode. Display always reports "false".
 */
using System;
using System.ComponentModel;
using System.Security.Permissions;
using System.Web.UI;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.Security;
using System.IO;
using Microsoft.Ajax.Utilities;


namespace PelsaTia
{
    [AspNetHostingPermission(SecurityAction.Demand,
    Level = AspNetHostingPermissionLevel.Minimal)]
    [AspNetHostingPermission(SecurityAction.InheritanceDemand,
        Level = AspNetHostingPermissionLevel.Minimal)]

    [DefaultProperty("Text")]
    [ToolboxData("<{0}:PortletPortletIncludeControl runat=server></{0}:PortletIncludeControl>")]
    [DefaultEvent("Submit")]
    public class PortletIncludeControl : PortletWebControl
    {
        protected HtmlGenericControl PortLetContentContainer;
        protected HtmlGenericControl ContentIFrame;
        private string scriptFileType = "";

        private string clientScriptSrc = "";
        private string clientScriptBlock = "";
        private string clientStyleSrc = "";
        private string clientStyleFile = "";
        private string clientStyleBlock = "";

        [PortletControlType("dropdownlist", "css|js")]
        [PortletEditable("Content", "true")]
        [PropertyDescription("css file extension")]
        public string FileSaveType
        {
            get { return scriptFileType; }
            set { scriptFileType = value; }
        }
        [PortletEditable("Content", "true")]
        [PortletControlType("multitext", "1")]
        public string ScriptURL
        {
            set {clientScriptSrc = value; }
            get { return clientScriptSrc; }
        }
        [PortletEditable("Content", "true")]
        [PortletControlType("multitext", "1")]
        public string ScriptBlock
        {
            set {clientScriptBlock = value; }
            get { return clientScriptBlock; }
        }
        /// <summary>
        /// <link rel="stylesheet" type="text/css" href="css/portlet.css" media="all" />
        /// </summary>
        [PortletEditable("Content", "true")]
        [PortletControlType("multitext", "1")]
        public string StyleURL
        {
            set {clientStyleSrc = value; }
            get { return clientStyleSrc; }
        }

        /// <summary>
        /// Backs clientStyleFile, which the rendering treats as a stylesheet path; once it is set,
        /// StyleBlock is ignored. It has no PortletEditable mark.
        /// </summary>
        public string ScriptFileBlockURL
        {
            set {clientStyleFile = value; }
            get { return clientStyleFile; }
        }

        [PortletEditable("Content", "true")]
        [PropertyDescription("direct script")]
        [PortletControlType("saveblock", "")]
        public string StyleBlock
        {
            set {clientStyleBlock = value; }
            get { return clientStyleBlock; }
        }

        /// <summary>
        /// The getter returns "false" whatever was set, while the setter still stores into the
        /// inherited visible field.
        /// </summary>
        [PortletEditable("Basic", "true")]
        [PortletControlType("dropdownlist", "true|false")]
        public override string Display
        {
            get
            {
                return "false";
            }
            set
            {
                visible = value;
            }
        }

        /// <summary>
        /// Links and blocks are added during child-control creation, so they sit in Page.Header
        /// before the page renders; Page.Header is null unless the head element runs at server.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            RenderPortletControl();
        }

        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);
        }

        private void RenderPortletControl()
        {
            // Only the exact text "true" suppresses all output.
            if (designMode != "true")
            {
                //render css file
                if (clientStyleSrc.Trim() != "")
                {
                    string line = null;

                    // ReadLine splits on any line break, so each line becomes one stylesheet link,
                    // blank lines included.
                    StringReader myReader = new StringReader(clientStyleSrc);
                    // Parse the file and display each of the lines.
                    while ((line = myReader.ReadLine()) != null)
                    {
                        HtmlLink cssLink = new HtmlLink();
                        cssLink.Attributes["rel"] = "stylesheet";
                        cssLink.Attributes["type"] = "text/css";
                        cssLink.Attributes["media"] = "all";
                        cssLink.Href = line;
                        this.Page.Header.Controls.Add(cssLink);
                    }
                }

                // A set style file URL takes over from StyleBlock. If that file is then missing on
                // disk, neither is added.
                if (clientStyleBlock.Trim() != "" && clientStyleFile.Trim() == "")
                {
                    HtmlGenericControl csstagControl = new HtmlGenericControl("style");
                    csstagControl.Attributes["type"] = "text/css";
                    csstagControl.InnerHtml = clientStyleBlock;
                    this.Page.Header.Controls.Add(csstagControl);
                }
                else if (clientStyleFile.Trim() != "")
                {
                    // The existence check maps the URL onto the server's disk; the Href itself is
                    // written unchanged.
                    if (System.IO.File.Exists(this.Page.Server.MapPath(clientStyleFile)))
                    {
                        HtmlLink cssLink = new HtmlLink();
                        cssLink.Attributes["rel"] = "stylesheet";
                        cssLink.Attributes["type"] = "text/css";
                        cssLink.Attributes["media"] = "all";
                        cssLink.Href = clientStyleFile;
                        this.Page.Header.Controls.Add(cssLink);
                    }
                }

                //render client script

                if (clientScriptSrc.Trim() != "")
                {
                    string line = null;

                    StringReader myReader = new StringReader(clientScriptSrc);
                    // Parse the file and display each of the lines.
                    while ((line = myReader.ReadLine()) != null)
                    {
                        HtmlGenericControl jstagControl = new HtmlGenericControl("script");
                        jstagControl.Attributes["type"] = "text/javascript";
                        jstagControl.Attributes["src"] = line;
                        this.Page.Header.Controls.Add(jstagControl);
                    }
                }

                // The block is embedded verbatim, with no minifying, and always in the head. The
                // client-script portlet can compress it or place it elsewhere.
                if (clientScriptBlock.Trim() != "")
                {
                    HtmlGenericControl jstagControl = new HtmlGenericControl("script");
                    jstagControl.Attributes["type"] = "text/javascript";
                    jstagControl.InnerHtml = clientScriptBlock;
                    this.Page.Header.Controls.Add(jstagControl);
                }

            }
        }
    }
}
