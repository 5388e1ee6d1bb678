/*
 * Portlet control that shows one image inside the inherited ContentPanel, with optional HTML text,
 * margin, size and click behaviour, all set through string properties. CreateChildControls runs
 * the base setup and adds a new Image control to the panel. RenderPortletControl then configures
 * it from the fields: size and margins, a click target, the image URL (set only if the file exists
 * on disk) and an HTML label added after the image. When windowState is set and is not "max" and
 * referPage is empty, the panel also gets hover borders and a double-click that opens an HTML
 * editor for InnerHTML. Nothing is configured when designMode is "true".
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;

namespace PelsaTia
{
    [
 DefaultProperty("Text"),
 ToolboxData("<{0}:PortletGeneralControl runat=server></{0}:PortletGeneralControl>")
 ]
    public class PortletImageControl : PortletEventBaseControlcs
    {
        #region General attributes
        /// <summary>
        /// The image path picked in the editor; it takes precedence over uploadImageUrl when both
        /// are set, both for display and for click-to-open.
        /// </summary>
        protected string innerImageUrl = "";
        /// <summary>
        /// When "true", the image control is removed from the panel if neither image URL is set.
        /// </summary>
        private string allowRawOutput = "true";
        /// <summary>
        /// Path of an uploaded image, used only when innerImageUrl is blank.
        /// </summary>
        protected string uploadImageUrl = "";
        /// <summary>
        /// Compared with "left", "top" and "right" to choose which side gets marginWidth; it is
        /// also written as the img align attribute when InnerHTML is set.
        /// </summary>
        protected string imageAlign = "";
        /// <summary>
        /// A CSS length applied as the margin on the side named by imageAlign.
        /// </summary>
        protected string marginWidth = "10px";
        /// <summary>
        /// Width and height are applied only when this is not "false"; when it is exactly "true"
        /// and no link is set, clicking opens the image itself.
        /// </summary>
        protected string imageScale = "false";
        /// <summary>
        /// Parsed into a Unit, so values such as "120px" or "50%" work, and an invalid string makes
        /// the Unit constructor throw during child control creation.
        /// </summary>
        protected string imageWidth = "";
        protected string imageHeight = "";        
        /// <summary>
        /// When non-blank, a click opens this URL in the window named by contentLinkWindow, and
        /// click-to-enlarge is skipped.
        /// </summary>
        protected string imageLink = "";
        /// <summary>
        /// Assigned to a Label's Text, so it is rendered as markup.
        /// </summary>
        protected string innerHTML = "";
        #endregion
        #region Local control
        /// <summary>
        /// Created anew in each CreateChildControls call and given the ID "PortLetImageContainer".
        /// </summary>
        protected Image innerImgControl;
        #endregion
        #region Properties
        [PortletEditableAttribute("Display behavior", "true")]
        [PortletControlType("dropdownlist", "true|false")]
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
        [PropertyDescription("Image URL")]
        [PortletEditableAttribute("Content", "true")]
        [PortletControlType("imagelist", "")]
        public string ImageURL
        {
            get
            {
                return innerImageUrl;
            }
            set
            {
                innerImageUrl = value;
            }
        }
        [PropertyDescription("upload a image file from local ")]
        [PortletEditableAttribute("Content", "true")]
        [PortletControlType("filelink", "png|gif|jpg")]
        public string UploadImageFile
        {
            get
            {
                return uploadImageUrl;
            }
            set
            {
                uploadImageUrl = value;
            }
        }
        [PortletControlType("dropdownlist", "top|left|right")]
        [PropertyDescription("Text align around image")]
        [PortletEditableAttribute("Content", "true")]
        public string ImageAlign
        {
            get
            {
                return imageAlign;
            }
            set
            {
                imageAlign = value;
            }
        }
        public string MarginWidth
        {
            get
            {
                return marginWidth;
            }
            set
            {
                marginWidth = value;
            }
        }
        [PropertyDescription("image automatic resize")]
        [PortletEditableAttribute("Content", "true")]
        [PortletControlType("dropdownlist", "false|true")]
        public string ImageScale
        {
            get
            {
                return imageScale;
            }
            set
            {
                imageScale = value;
            }
        }
        [PropertyDescription("image width")]
        [PortletEditableAttribute("Content", "true")]
        public string ImageWidth
        {
            get
            {
                return imageWidth;
            }
            set
            {
                imageWidth = value;
            }
        }
        [PropertyDescription("image height")]
        [PortletEditableAttribute("Content", "true")]
        public string ImageHeight
        {
            get
            {
                return imageHeight;
            }
            set
            {
                imageHeight = value;
            }
        }


        [PropertyDescription("image link")]
        [PortletEditableAttribute("Content", "true")]
        [PortletControlType("multitext", "1")]
        public string ImageLink
        {
            get
            {
                return imageLink;
            }
            set
            {
                imageLink = value;
            }
        }

        [PropertyDescription("Html around image")]
        [PortletEditableAttribute("Content", "true")]
        [PortletControlType("htmleditor", "1")]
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
        
        #endregion
        #region Event handler
        /// <summary>
        /// The image is added before RenderPortletControl runs, so any label added there follows
        /// it, and RenderPortletControl can still remove it when no image URL is set.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            renderGeneralControl();
            ContentPanel.Controls.Add(innerImgControl);

            RenderPortletControl();
        }
        private void renderGeneralControl()
        {
            innerImgControl = new Image();
            innerImgControl.ID = "PortLetImageContainer";
        }
        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);

        }

        private void RenderPortletControl()
        {
            Label innerLabel = new Label();
            // In design mode the image keeps no URL, size or behaviour.
            if (designMode != "true")
            {
                string jsLink = "";
                // Example: imageScale "true" with imageHeight "200px" and an empty imageWidth sets
                // only the height.
                if (imageHeight != "" && imageScale != "false")
                {
                    innerImgControl.Height = new Unit(imageHeight);
                }
                if (imageWidth != "" && imageScale != "false")
                {
                    innerImgControl.Width = new Unit(imageWidth);
                }

                if (imageAlign == "left")
                {
                    innerImgControl.Style.Add("margin-right", marginWidth);
                }
                else if (imageAlign == "top")
                {
                    innerImgControl.Style.Add("margin-bottom", marginWidth);
                }
                else if (imageAlign == "right")
                {
                    innerImgControl.Style.Add("margin-left", marginWidth);
                }


                // An explicit link wins; otherwise a scaled image opens its own URL on click,
                // preferring ImageURL to the upload.
                if (imageLink.Trim() != "")
                {
                    jsLink = "window.open('" + imageLink + "','" + contentLinkWindow + "')";
                    innerImgControl.Attributes.Add("onclick", jsLink);
                    innerImgControl.Style.Add("cursor", "pointer");
                }
                else
                {
                    string showImageUrl = "";
                    if (ImageURL.Trim() != "" && imageScale == "true")
                    {
                        showImageUrl = ImageURL;
                    }
                    else if (uploadImageUrl.Trim() != "" && imageScale == "true")
                    {
                        showImageUrl = uploadImageUrl;
                    }
                    if (showImageUrl != "")
                    {
                        jsLink = "window.open('" + showImageUrl + "','" + contentLinkWindow + "');";
                        innerImgControl.Attributes.Add("onclick", jsLink);
                        innerImgControl.Style.Add("cursor", "pointer");
                    }
                }

                if (innerImageUrl.Trim() != "")
                {
                    // The file is checked on disk through MapPath. A missing file leaves ImageUrl
                    // unset, while the size, margins and click handler set above still apply.
                    if (System.IO.File.Exists(this.Context.Server.MapPath(innerImageUrl)))
                    {
                        innerImgControl.ImageUrl = innerImageUrl;
                    }
                    // With HTML text the image gets the align attribute and an extra 10px margin
                    // style, and the text label is added after it.
                    if (innerHTML.Trim() != "")
                    {
                        innerImgControl.Attributes.Add("align", imageAlign);
                        innerImgControl.Style.Add("margin", "10px");

                        innerLabel = new Label();
                        innerLabel.Text = innerHTML;
                        ContentPanel.Controls.Add(innerLabel);
                    }
                }
                else if (uploadImageUrl.Trim() != "")
                {
                    if (System.IO.File.Exists(this.Context.Server.MapPath(uploadImageUrl.Trim())))
                    {
                        innerImgControl.ImageUrl = uploadImageUrl;
                    }
                    // Unlike the ImageURL case, no 10px margin style is added here.
                    if (innerHTML.Trim() != "")
                    {
                        innerImgControl.Attributes.Add("align", imageAlign);

                        innerLabel = new Label();
                        innerLabel.Text = innerHTML;
                        ContentPanel.Controls.Add(innerLabel);
                    }
                }
                else
                {
                    // With no image source the image is dropped only when raw output is allowed;
                    // otherwise an empty image stays in the panel.
                    if (allowRawOutput == "true")
                    {
                        ContentPanel.Controls.Remove(innerImgControl);
                    }
                }

                //edit html via window mode
                if (windowState != "" && windowState.ToLower() != "max")
                {
                    // Editing is offered only in a windowed, non-maximised portlet with no
                    // referring page.
                    if (referPage == "")
                    {

                        XmlDocument xDoc = new XmlDocument();
                        // Requires a SiteKey request value, which is mapped to the site config
                        // file on disk.
                        xDoc.Load(this.Context.Server.MapPath(this.Page.Request["SiteKey"].ToString()));
                        XmlNode rootNode = xDoc.SelectSingleNode("//Site");

                        XmlNode editSiteUser = PelsaTia.CommonHelper.SiteUserHelper.GetSiteUserNode(xDoc, userID, Page.Request.UserHostAddress, Page.Request.Browser.Browser);

                        string htmlEditor = "";
                        // A non-empty HTMLEditor attribute on the matched user or site node
                        // overrides the default on the Site element.
                        if (editSiteUser != null && editSiteUser.Attributes["HTMLEditor"] != null && editSiteUser.Attributes["HTMLEditor"].Value != "")
                        {
                            htmlEditor = editSiteUser.Attributes["HTMLEditor"].Value;
                        }
                        else
                        {
                            htmlEditor = rootNode.Attributes["HTMLEditor"].Value;
                        }

                        // The editor is reached through the current site page with Target naming
                        // the editor, as in ~/SiteName/Page?Target=editor, and ~ is then resolved
                        // against the application root.
                        htmlEditor = "~/" + Page.Request["SiteName"].ToString() + "/" + Page.Request["Page"].ToString() + "?Target=" + htmlEditor;
                        htmlEditor = ResolveUrl(htmlEditor);
                        // The editor is told which label to update (its ClientID) and which
                        // portlet instance and property to save. The whole URL is
                        // JavaScript-string encoded before it is quoted in the openEditor call.
                        jsLink = "openEditor('" + HttpUtility.JavaScriptStringEncode(htmlEditor + "&EditMode=direct&ID=" + innerLabel.ClientID + "&PortletName=" + name + "&Instance=" + instance + "&Property=InnerHTML") + "','Edit HTML');";

                        ContentPanel.Attributes.Add("title", "Double click to edit content");
                        // Hovering shows a pointer and a pink border and mouse-out restores a grey
                        // border, marking the panel as editable.
                        ContentPanel.Attributes.Add("onmouseover", "document.getElementById('" + ContentPanel.ClientID + "').style.cursor='pointer';document.getElementById('" + ContentPanel.ClientID + "').style.border=\"1px solid #FF10CF\";");
                        ContentPanel.Attributes.Add("onmouseout", "document.getElementById('" + ContentPanel.ClientID + "').style.border=\"1px solid #B5BEC6\";");
                        ContentPanel.Attributes.Add("ondblclick", jsLink);

                    }
                }

            }

        }



        #endregion
    }
}
