/*
 * Turns a portlet's script settings into script elements when its child controls are created. Each
 * element goes either into the page head or into a placeholder named clientScriptBlock. ScriptURL
 * gives one external script per line. ScriptBlock is then used as the path of a saved script file
 * or as inline code, depending on the saveToFile flag. The inherited fileBlockURL is used only
 * when ScriptBlock is blank. Nothing is added in design mode, or when the placeholder is absent.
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
    public class PortletClientScriptControl : PortletIncludeBaseControl
    {
        /// <summary>
        /// Raw multi-line text from ScriptURL; each line is later used as one script source
        /// address.
        /// </summary>
        private string clientScriptSrc = "";
        private string clientScriptBlock="";

        [PortletEditable("Content", "true")]
        [PropertyDescription("support multi java script url by multiline")]
        [PortletControlType("saveblock","js")] 
        public string ScriptURL
        {
            set
            {
                clientScriptSrc = value;
            }
            get {
                return clientScriptSrc;
            }
        }

        [PortletControlType("saveblock", "js")]
        [EditContentType("js")]
        [PropertyDescription("single embed or link script")] 
        [PortletEditable("Content", "true")]
        public string ScriptBlock
        {
            set
            {
                clientScriptBlock = value;
            }
            get {
                return clientScriptBlock; 
            }
        }

        /// <summary>
        /// Chooses placement: an empty value or "body head" sends tags to the page head; any other
        /// value, such as "body end", sends them to the clientScriptBlock placeholder.
        /// </summary>
        protected string scriptLocation = "";

        /// <summary>
        /// The dropdown setting lists the allowed texts, separated by a pipe.
        /// </summary>
        [PortletControlType("dropdownlist", "body head|body end")]
        [PropertyDescription("")]
        [PortletEditable("Content", "true")]
        public virtual string ScriptLocation
        {
            set { scriptLocation = value; }
            get { return scriptLocation; }
        }

        /// <summary>
        /// Script tags are built here, during child-control creation, so they are already in the
        /// head or the placeholder before the page renders.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            RenderPortletControl();
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // This only suppresses the control's own markup while windowState is empty. Script
            // tags added to the head or the placeholder belong to those controls and still render.
            if (windowState != "")
                base.Render(writer);
        }

        private void RenderPortletControl()
        {
            String scriptBlockConent="";
            // Only the exact text "true" counts as design mode and skips all script output.
            if (designMode != "true")
            {
                
                //render client script
                PlaceHolder clientScriptBlockHolder;
                // Any failure in the lookup ends the method silently. Examples are a null Parent,
                // or a control by that name that is not a PlaceHolder (InvalidCastException).
                try
                {
                    clientScriptBlockHolder = (PlaceHolder)this.Parent.Page.FindControl("clientScriptBlock");
                }
                catch (Exception ex)
                {
                    return;
                }

                // The placeholder is required even for head placement; without it no script tag of
                // any kind is added.
                if (clientScriptBlockHolder == null)
                {
                    return;
                }
                
                if (clientScriptSrc.Trim() != "")
                {
                    string line = null;

                    // ReadLine splits on \r\n, \n or \r, so each address line becomes its own tag;
                    // a blank line between addresses still yields a tag with an empty src.
                    StringReader myReader = new StringReader(clientScriptSrc);
                    // Parse the file and display each of the lines.
                    while ((line = myReader.ReadLine()) != null)
                    {
                        HtmlGenericControl jstagControl = new HtmlGenericControl("script");
                        jstagControl.Attributes["type"] = "text/javascript";
                        jstagControl.Attributes["src"] = line;
                        // Page.Header is null unless the page's head element runs at server, so
                        // head placement depends on that markup.
                        if (scriptLocation == "" || scriptLocation == "body head")
                        {
                            this.Page.Header.Controls.Add(jstagControl);
                        }
                        else {
                            clientScriptBlockHolder.Controls.Add(jstagControl);
                        }
                    }
                }
                
                /* javascript iner block is active when find a js file refer to scriptPath value
                 * else it will be content parameter to merge dom document.
                 */
                if (clientScriptBlock.Trim() != "" && saveToFile.ToLower() =="true")
                {
                    // This branch runs when saveToFile is "true", compared case-insensitively, and
                    // ScriptBlock then holds a path rather than code. Any exception while building
                    // the tag is swallowed, and the page goes without that tag.
                    try
                    {
                        String version = "";
                        // Only the exact text "false" adds a random query such as
                        // ?version=1234567. The browser then sees a new address on each page load
                        // and fetches the file again.
                        if (allowScriptCache == "false")
                        {
                            Random rdom = new Random();
                            version = "?version=" + rdom.Next().ToString();
                        }
                        HtmlGenericControl jstagControl = new HtmlGenericControl("script");
                        jstagControl.Attributes["type"] = "text/javascript";
                        // ResolveUrl turns an application-relative path such as ~/js/a.js into a
                        // URL the browser can use.
                        string scriptFileURL = this.ResolveUrl(clientScriptBlock);
                        jstagControl.Attributes["src"] = scriptFileURL + version;
                        if (scriptLocation == "" || scriptLocation == "body head")
                        {
                            this.Page.Header.Controls.Add(jstagControl);
                        }
                        else
                        {
                            clientScriptBlockHolder.Controls.Add(jstagControl);
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                }
                else if (clientScriptBlock.Trim() != "" && saveToFile.ToLower() != "true")
                {
                    
                    // When allowCompress is "true", the code is minified with the Ajax Minifier
                    // before it is embedded; otherwise it goes in unchanged.
                    if (allowCompress != "true")
                        scriptBlockConent = clientScriptBlock;
                    else
                    {
                        Minifier minifier = new Minifier();
                        scriptBlockConent = minifier.MinifyJavaScript(clientScriptBlock);
                    }
                    // Any value other than the exact text "false" wraps the code in a generated
                    // script element.
                    if (allowScriptHeader != "false")
                    {
                        HtmlGenericControl jstagControl = new HtmlGenericControl("script");
                        jstagControl.Attributes["type"] = "text/javascript";
                        jstagControl.InnerHtml = scriptBlockConent;
                        if (scriptLocation == "" || scriptLocation == "body head")
                        {
                            this.Page.Header.Controls.Add(jstagControl);
                        }
                        else
                        {
                            clientScriptBlockHolder.Controls.Add(jstagControl);
                        }
                    }
                    else
                    {
                        // The literal text is written as is, so the block must then carry its own
                        // script tags.
                        LiteralControl jstagControl = new LiteralControl();
                        jstagControl.Text = scriptBlockConent;
                        if (scriptLocation == "" || scriptLocation == "body head")
                            this.Page.Header.Controls.Add(jstagControl);
                        else clientScriptBlockHolder.Controls.Add(jstagControl);
                    }
                }
                else if (fileBlockURL.Trim() != "")
                {
                    // The script is linked only if the path, mapped onto the server's disk,
                    // exists; a missing file adds nothing. Unlike the saved-block branch, the src
                    // is written as given, without ResolveUrl.
                    if (System.IO.File.Exists(this.Context.Server.MapPath(fileBlockURL)))
                    {
                        String version = "";
                        if (allowScriptCache == "false")
                        {
                            Random rdom = new Random();
                            version = "?version=" + rdom.Next().ToString();
                        }
                        HtmlGenericControl jstagControl = new HtmlGenericControl("script");
                        jstagControl.Attributes["type"] = "text/javascript";
                        jstagControl.Attributes["src"] = fileBlockURL + version;
                        if (scriptLocation == "" || scriptLocation == "body head")
                            this.Page.Header.Controls.Add(jstagControl);
                        else clientScriptBlockHolder.Controls.Add(jstagControl);
                    }
                }
            }
        }
    }
}
