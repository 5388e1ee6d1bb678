/*
 * Portlet that hosts a user control, given in UserControlURL as either an .ascx virtual path or a
 * type name. CreateChildControls adds an iframe to the inherited ContentPanel, then
 * RenderPortletControl chooses how to show the control. When AllowFrame is "true", the iframe
 * points at a site page that is passed the control path. Otherwise the iframe is removed and the
 * loaded control is added directly, after its properties are set by reflection from a Dependency
 * node found in the page, site or shared portlet configuration. In windowed mode a double-click
 * opens a property editor, and errors caught during loading end up in the inherited ErrorMessgae,
 * which replaces the panel's content with an error label.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;
using System.Web.UI.HtmlControls;
using System.Collections.Specialized;
using System.Reflection;
using System.Drawing;
using PelsaTia.CommonHelper;

namespace PelsaTia
{
    [
    DefaultProperty("Text"),
        ToolboxData("<{0}:PoerletUserControl runat=server></{0}:PoerletUserControl>")
    ]
    public class PortletUserControl : PortletWebControl
    {
        #region General attributes
        /// <summary>
        /// A value ending in ".ascx" is loaded as a virtual path; any other value is treated as a
        /// type name for Type.GetType.
        /// </summary>
        protected string userCtrUrl = "";
        #endregion
        #region Local control
        /// <summary>
        /// Created in CreateChildControls and removed again when the control is rendered inline.
        /// </summary>
        protected HtmlGenericControl ContentIFrame;
        #endregion
        #region Poperties and Methods

        [AllowMultiDependency("true")]
        [PortletEditableAttribute("Content", "true")]
        [PortletControlType("filelink", "ascx")]
        public string UserControlURL
        {
            get
            {
                return userCtrUrl;
            }
            set
            {
                userCtrUrl = value;
            }
        }

       
        #endregion
        #region Event Handler

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            // Added up front: the inline branch removes it again and the frame branch gives it a
            // src.
            ContentIFrame = new HtmlGenericControl("iframe");
            ContentIFrame.ID = "ContentIFrame";
            ContentIFrame.Attributes.Add("frameborder", "0");
            ContentIFrame.Style.Add("width", "100%");

            ContentPanel.Controls.Add(ContentIFrame);

            RenderPortletControl();
        }
        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);
        }

        private void RenderPortletControl()
        {
            

             // Nothing is loaded in design mode or when the portlet is shown as an icon, but a
             // pending ErrorMessgae is still shown at the end.
             if (this.designMode !="true"  && allowIcon.ToLower() != "true")
            {
               
                if (userCtrUrl.Trim() != "")
                {

                    //edit control properties via window mode
                    if (windowState != "" && windowState.ToLower() != "max")
                     {
                            if (referPage == "")
                             {
                                // Requires ViewConfig and SiteKey request values. The editor URL
                                // carries the control path, the URL-encoded ViewConfig, portlet
                                // name, instance, site key and page, all JavaScript-string
                                // encoded.
                                string Js = "openEditor('" + System.Web.HttpUtility.JavaScriptStringEncode("~/Component/EditControlProperty.aspx?path=" + userCtrUrl + "&ViewConfig=" + this.Context.Server.UrlEncode(this.Context.Request["ViewConfig"].ToString()) + "&PortletName=" + name + "&Instance=" + instance + "&SiteKey=" + this.Context.Request["SiteKey"].ToString() + "&Page="+pageKey) + "','Edit Control');";

                                 // After the editor opens, the portlet's properties are shown, and
                                 // the handler returns false.
                                 Js += "DisplayPortletProperty('" + name + "','" + instance + "');return false;";
                            ContentPanel.Attributes.Add("title", "Double click to edit content");
                            ContentPanel.Attributes.Add("onmouseover", "document.getElementById('" + ContentPanel.ClientID + "').style.cursor='pointer';document.getElementById('" + ContentPanel.ClientID + "').style.border=\"1px solid #FF10CF\";");
                            ContentPanel.Attributes.Add("onmouseout", "document.getElementById('" + ContentPanel.ClientID + "').style.border=\"1px solid #B5BEC6\";");
                            ContentPanel.Attributes.Add("ondblclick", Js);
                        }
                    }

                    try
                    {
                        Control userControl = null;
                        // Page is tried before containerPage, and the ".ascx" suffix test is
                        // case-sensitive.
                        if (this.Page != null && userCtrUrl.EndsWith(".ascx"))//virtual path
                        {

                            userControl = Page.LoadControl(userCtrUrl);

                        }
                        else if (containerPage != null && userCtrUrl.EndsWith(".ascx"))
                        {
                            userControl = containerPage.LoadControl(userCtrUrl);

                        }
                        else if (Page != null)
                        {
                            // For other values the name must be resolvable by Type.GetType, which
                            // needs an assembly-qualified name unless the type is in the calling
                            // assembly or mscorlib.
                            Type myControlType = System.Type.GetType(userCtrUrl);//namespace.xx
                            userControl = Page.LoadControl(myControlType, null);

                        }
                        else if (containerPage != null)
                        {
                            Type myControlType = System.Type.GetType(userCtrUrl);//namespace.xx
                            userControl = containerPage.LoadControl(myControlType, null);

                        }
                        // If neither Page nor containerPage is available, nothing is shown and no
                        // error is set.
                        if (userControl == null)
                            return;

                        // In frame mode the loaded control is not added to the panel; the iframe
                        // URL passes the control path in its Control parameter instead.
                        if (AllowFrame == "true")
                        {
                            if (userPageUrl != "")
                            {
                                // Only pixel or unitless heights are copied. Example: "300px" is
                                // cut at the first "p" to "300", giving a style height of 297px
                                // and a height attribute of 300; "2" sets only the attribute. A
                                // non-numeric height makes int.Parse throw into the outer catch.
                                if (height.Trim() != "" && !height.Contains("%"))
                                {
                                    string heightStr = "";
                                    if (height.IndexOf("p") == -1)
                                    {
                                        heightStr = height;
                                    }
                                    else
                                    {
                                        heightStr = height.Substring(0, height.IndexOf("p"));
                                    }
                                    // The 3px reduction is applied only above 3, so the style
                                    // height stays positive.
                                    if (int.Parse(heightStr) > 3)
                                        ContentIFrame.Style.Add("height", (int.Parse(heightStr) - 3).ToString() + "px");

                                    ContentIFrame.Attributes.Add("height", heightStr);

                                }

                                // The iframe target is the current site's root page, resolved
                                // against the application root.
                                string iframeTargetUrl = "~/" + (this.Context.Request["SiteName"].ToString()) + "";
                                iframeTargetUrl = ResolveUrl(iframeTargetUrl);

                                iframeTargetUrl += "?Page=" + pageKey + "&Target=" + userPageUrl + "&Control=" + userCtrUrl + "&PortletName=" + name + "&Instance=" + instance;
                                try
                                {
                                    NameValueCollection queryCollections = this.Context.Request.QueryString;
                                    string[] allKeys = queryCollections.AllKeys;
                                    // Other query-string keys are forwarded unless the key is
                                    // ViewConfig or already occurs anywhere in the URL, compared
                                    // case-insensitively; for example, a key "Name" is skipped
                                    // because "PortletName" contains it.
                                    foreach (string key in allKeys)
                                    {
                                        if (!iframeTargetUrl.ToLower().Contains(key.ToLower()) && key.ToLower() != "viewconfig")
                                        {
                                            iframeTargetUrl += "&" + key + "=" + queryCollections[key];
                                        }
                                    }
                                }
                                catch (Exception)
                                {
                                }

                                ContentIFrame.Attributes.Add("src", iframeTargetUrl);
                            }
                        }
                        else
                        {

                            // Inline mode: the iframe is dropped, and the control itself is
                            // configured and added.
                            ContentPanel.Controls.Remove(ContentIFrame);
                            //get user control parameters ;
                            XmlDocument xDoc = new XmlDocument();
                            // Lookup order: this page's Portlet with matching name and instance,
                            // then the site config's Portlet by name only, then the shared list
                            // named by PortletList/@ShareListLink.
                            xDoc.Load(pageConfigPath);
                            XmlElement rootNode = xDoc.DocumentElement;

                            XmlNode ctlNode = rootNode.SelectSingleNode("//Portlet[@Name=" + SiteUserHelper.XPathLiteral(name) + " and @Instance=" + SiteUserHelper.XPathLiteral(instance) + "]");

                            if (ctlNode == null)//if not in page, go to site portlet list searching it
                            {
                                XmlDocument siteDoc = new XmlDocument();
                                siteDoc.Load(this.Context.Server.MapPath(this.Context.Request["SiteKey"].ToString()));
                                ctlNode = siteDoc.DocumentElement.SelectSingleNode("//Portlet[@Name=" + SiteUserHelper.XPathLiteral(name) + "]");

                                //if not in site portlet list, go to share portlet list searching it
                                if (ctlNode == null)
                                {

                                    // Requires a PortletList element with a ShareListLink
                                    // attribute in the site config; a blank link ends the search.
                                    string shareList = siteDoc.DocumentElement.SelectSingleNode("//PortletList").Attributes["ShareListLink"].Value;
                                    if (shareList.Trim() != "")
                                    {
                                        siteDoc.Load(this.Context.Server.MapPath(shareList));
                                        ctlNode = siteDoc.DocumentElement.SelectSingleNode("//Portlet[@Name=" + SiteUserHelper.XPathLiteral(name) + "]");
                                    }
                                }
                            }



                            // If no Portlet matches anywhere, the control is left out without any
                            // error message.
                            if (ctlNode == null)
                                return;
                            //replace user control properties with page configuration
                            if (userCtrUrl != "")
                            {

                                Type userCtrType = userControl.GetType();

                                // The Dependency node for this control path with Type 'Attribute'
                                // holds one XML attribute per property to set; its own Name and
                                // Type attributes are skipped.
                                XmlNode dependencyNode = ctlNode.SelectSingleNode("Dependency[@Name='" + userCtrUrl + "' and @Type='Attribute']");


                                if (dependencyNode != null)
                                {


                                    // Each attribute is handled in its own try, so a missing
                                    // property (GetProperty returns null) or a failing parse skips
                                    // only that attribute; read-only properties are skipped by the
                                    // CanWrite test.
                                    for (int i = 0; i < dependencyNode.Attributes.Count; i++)
                                    {
                                        try
                                        {
                                            if (dependencyNode.Attributes[i].Name != "Name" && dependencyNode.Attributes[i].Name != "Type")
                                            {
                                                if (userCtrType.GetProperty(dependencyNode.Attributes[i].Name).CanWrite)
                                                {
                                                    PropertyInfo writeProInfo = userCtrType.GetProperty(dependencyNode.Attributes[i].Name);
                                                    string writeTypeName = writeProInfo.PropertyType.Name;
                                                    // Conversion is chosen by the property type's short
                                                    // name, and types not listed are left unset.
                                                    switch (writeTypeName)
                                                    {
                                                        case "String":
                                                            userCtrType.GetProperty(dependencyNode.Attributes[i].Name).SetValue(userControl, dependencyNode.Attributes[i].Value, null);
                                                            break;
                                                        case "Unit":
                                                            userCtrType.GetProperty(dependencyNode.Attributes[i].Name).SetValue(userControl, new Unit(dependencyNode.Attributes[i].Value), null);
                                                            break;
                                                        case "Int32":
                                                            userCtrType.GetProperty(dependencyNode.Attributes[i].Name).SetValue(userControl, int.Parse(dependencyNode.Attributes[i].Value), null);
                                                            break;
                                                        case "Int16":
                                                            userCtrType.GetProperty(dependencyNode.Attributes[i].Name).SetValue(userControl, short.Parse(dependencyNode.Attributes[i].Value), null);
                                                            break;
                                                        case "DateTime":
                                                            userCtrType.GetProperty(dependencyNode.Attributes[i].Name).SetValue(userControl, DateTime.Parse(dependencyNode.Attributes[i].Value), null);
                                                            break;
                                                        case "Boolean":
                                                            // Any value other than "true", compared
                                                            // case-insensitively, sets false.
                                                            if (dependencyNode.Attributes[i].Value.ToLower() == "true")
                                                                userCtrType.GetProperty(dependencyNode.Attributes[i].Name).SetValue(userControl, true, null);
                                                            else
                                                                userCtrType.GetProperty(dependencyNode.Attributes[i].Name).SetValue(userControl, false, null);
                                                            break;
                                                        case "Color":
                                                            // The colour is looked up by name, for example
                                                            // "Red".
                                                            userCtrType.GetProperty(dependencyNode.Attributes[i].Name).SetValue(userControl, System.Drawing.Color.FromName(dependencyNode.Attributes[i].Value), null);
                                                            break;
                                                        case "ListItemCollection":
                                                            ListItemCollection listItems = new ListItemCollection();
                                                            // The format is "text,value|text,value":
                                                            // "One,1|Two,2" gives the items One/1 and Two/2. An
                                                            // item with no comma throws and skips the whole
                                                            // attribute before anything is assigned.
                                                            string[] items = dependencyNode.Attributes[i].Value.Split('|');
                                                            foreach (string item in items)
                                                            {
                                                                ListItem listItem = new ListItem();
                                                                listItem.Text = item.Split(',')[0];
                                                                listItem.Value = item.Split(',')[1];
                                                                listItems.Add(listItem);
                                                            }
                                                            if (listItems != null)
                                                            {
                                                                // The list goes to the control's DataSource property
                                                                // rather than the property named by the attribute,
                                                                // and DataBind runs straight away.
                                                                userCtrType.GetProperty("DataSource").SetValue(userControl, listItems, null);
                                                                userControl.DataBind();
                                                            }
                                                            break;
                                                        default:
                                                            break;

                                                    }
                                                }

                                            }
                                        }
                                        catch (Exception)
                                        {
                                        }

                                       
                                    }

                                    // The control is added only when a Dependency node exists,
                                    // after all its properties have been applied.
                                    ContentPanel.Controls.Add(userControl);
           
                                }
                                else
                                {
                                    
                                    // The check at the end of the method turns this message into
                                    // the visible error label.
                                    ErrorMessgae = "Configuration cannot be found :" + userCtrUrl;
                                }
                            }
                        }

                    }
                    catch (Exception e)
                    {
                        // Loader and configuration exceptions are reported by their message
                        // instead of propagating.
                        ErrorMessgae = e.Message;
                    }
                }

            }
                 // Runs whether or not anything was loaded: a non-blank message clears the panel,
                 // including the iframe or the user control, and shows only the error label.
                 if (ErrorMessgae.Trim() != "")
                 {
                     Label errorLabel = new Label();                   
                     errorLabel.Text = "User control error :" + ErrorMessgae;
                     ContentPanel.Controls.Clear();
                     ContentPanel.Controls.Add(errorLabel);
                 }




        }

        #endregion
    }
}
