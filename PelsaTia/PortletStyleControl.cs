/*
 * Adds stylesheets to the page head for a portlet. StyleURL holds one URL per line, and each line
 * becomes a link element. StyleBlock is either inline CSS or, when SaveToFile is "true", the
 * virtual path of a saved CSS file that is linked if it exists. FileBlockURL is linked only when
 * StyleBlock is blank. Inline CSS can be minified and is wrapped in a style element unless
 * GenerateHeader is "false". The base class runs first, so its temporary-folder setup comes before
 * this work, and nothing is added in design mode.
 */
using System;
using System.ComponentModel;
using System.Security.Permissions;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.IO;

namespace PelsaTia
{
    [DefaultProperty("Text")]
    [ToolboxData("<{0}:PortletPortletIncludeControl runat=server></{0}:PortletIncludeControl>")]
    [DefaultEvent("Submit")]
    [AspNetHostingPermission(SecurityAction.InheritanceDemand, Level = AspNetHostingPermissionLevel.Minimal),
    AspNetHostingPermission(SecurityAction.Demand, Level = AspNetHostingPermissionLevel.Minimal)]
    public class PortletStyleControl : PortletIncludeBaseControl
    {
        private string clientStyleSrc = "";
        private string clientStyleBlock="";
        [PropertyDescription("mutli css seperate by by multiline")]
        [PortletEditable("Content", "true")]
        [PortletControlType("saveblock", "css")]
        public string StyleURL
        {
            get { return clientStyleSrc; }
            set { clientStyleSrc = value; }
        }
        [EditContentType("css")]
        [PortletControlType("saveblock", "css")]
        [PropertyDescription("embed or link stylet")]
        [PortletEditable("Content", "true")]
        public string StyleBlock
        {
            get { return clientStyleBlock; }
            set { clientStyleBlock = value; }
        }
        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            RenderPortletControl();
        }
        protected override void Render(HtmlTextWriter writer)
        {
            // The control renders its own markup only when windowState is non-empty; head entries
            // added during child creation are not affected.
            if (windowState != "")
                base.Render(writer);
        }
        private void RenderPortletControl()
        {
            string scriptText = "";            
            if (designMode != "true")
            {
               
                // Only the whole text is tested for blankness, so every line read, empty ones
                // included, becomes a link with that line as its href.
                if (clientStyleSrc.Trim() != "")
                {
                    //remote css file
                    string line = null;
                    // ReadLine splits on \n, \r or \r\n and returns null at the end of the text,
                    // which ends the loop.
                    StringReader sr = new StringReader(clientStyleSrc);
                    while (true)
                    {                        
                        line = sr.ReadLine();
                        if (line != null)
                        {
                            HtmlLink css = new HtmlLink();
                            css.Attributes["rel"] = "stylesheet";
                            css.Attributes["type"] = "text/css";
                            css.Attributes["media"] = "all";
                            css.Href = line;
                            this.Page.Header.Controls.Add(css);
                        }
                        else
                        {
                            break;
                        }
                    }                   
                }
                // SaveToFile is compared case-insensitively here, so "True" also selects the file
                // branch below.
                if (clientStyleBlock.Trim() != "" && saveToFile.ToLower() != "true")
                {
                    // Any value other than exact "true" leaves the CSS as written.
                    if (allowCompress != "true")
                        scriptText = clientStyleBlock;
                    else
                    {
                        scriptText = new Microsoft.Ajax.Utilities.Minifier().MinifyStyleSheet(clientStyleBlock);
                    }
                    // Only exact "false" drops the wrapper; an empty or any other value wraps the
                    // CSS.
                    if (allowScriptHeader != "false")
                    {
                        HtmlGenericControl style = new HtmlGenericControl("style");
                        style.Attributes["type"] = "text/css";
                        style.InnerHtml = scriptText;
                        Page.Header.Controls.Add(style);
                    }
                    else
                    {
                        // The text goes into the head as is, without a style element around it.
                        LiteralControl litera = new LiteralControl();
                        litera.Text = scriptText;
                        Page.Header.Controls.Add(litera);
                    }
                }
                else if (clientStyleBlock.Trim() != "" && saveToFile.ToLower() == "true")
                {
                    try
                    {
                        // StyleBlock is treated as a virtual path and linked only if the mapped
                        // file exists; mapping or IO failures are ignored.
                        if (File.Exists(Context.Server.MapPath( clientStyleBlock)))
                        {
                            string requestURL= this.ResolveUrl(clientStyleBlock);
                            string version = "";
                            // Only exact "false" appends a random version such as
                            // "?version=123456", so the URL differs on each request; other values
                            // keep the bare URL.
                            if (allowScriptCache == "false")
                            {
                                Random random = new Random();
                                 version = "?version="+random.Next().ToString ();
                            }
                            HtmlLink css = new HtmlLink();

                            css.Attributes["rel"] = "stylesheet";
                            css.Attributes["type"] = "text/css";
                            css.Attributes["media"] = "all";
                            css.Href = requestURL + version;
                            this.Page.Header.Controls.Add(css);
                        }
                    }
                    catch( Exception e)
                    { }
                }
                else if (fileBlockURL.Trim() != "")
                {
                    #region build load script path
                    try
                    {
                        // Reached only when StyleBlock is blank; FileBlockURL gets the same
                        // existence check and version rule as the saved block.
                        if (File.Exists(Context.Server.MapPath(fileBlockURL)))
                        {                            
                            string requestURL = this.ResolveUrl(fileBlockURL);
                            string version = "";
                            if (allowScriptCache == "false")
                            {
                                Random random = new Random();
                                version = "?version=" + random.Next().ToString();
                            }

                            HtmlLink css = new HtmlLink();

                            css.Attributes["rel"] = "stylesheet";
                            css.Attributes["type"] = "text/css";
                            css.Attributes["media"] = "all";
                            css.Href = requestURL + version;
                            this.Page.Header.Controls.Add(css);
                        }
                    }
                    catch (Exception e)
                    { }
                    #endregion
                }                               
            }          
        }
    }
}
