/*
 * Loads one portlet's content into the ControlContainer placeholder, as directed by request
 * parameters. SiteKey and ViewConfig name two XML files, the site config and the view config. A
 * Portlet node is looked up by name and instance in the view config, then by name in the site
 * config, then by name in a shared list. That node either supplies raw HTML from one of its
 * attributes, or it must declare a Dependency for the requested control. In the second case, the
 * Dependency's other attributes are copied onto the control's writable properties by reflection.
 * The fields carry state between the steps of LoadUserControl.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Xml;

using System.Reflection;
using System.Drawing;

public partial class ControlContainerPage : System.Web.UI.Page
{
    /// <summary>
    /// configPath and pagePath hold physical file paths, resolved from the SiteKey and ViewConfig
    /// parameters.
    /// </summary>
    string configPath="";
    string pagePath="";
    string portletName="";
    string portletInstance="";
    string controlURL="";

    string siteName="";
    
    /// <summary>
    /// portletDoc starts as the site config, but LoadUserControl reloads it in place from the
    /// shared list when the fallback runs.
    /// </summary>
    XmlDocument portletDoc ;
    XmlDocument pageDoc ;

    /// <summary>
    /// selectedDependNode is the Dependency element whose attributes, other than Name and Type,
    /// become property values on the loaded control.
    /// </summary>
    XmlNode selectedPortletNode;
    XmlNode selectedDependNode;


    protected void Page_Load(object sender, EventArgs e)
    {
        LoadUserControl();
    }

    /// <summary>
    /// XPath 1.0 literals have no escape character, so the quote type is picked to suit the value.
    /// For example, O'Neil becomes "O'Neil". A value holding both kinds, a'b"c, becomes
    /// concat('a',"'",'b"c').
    /// </summary>
    private static string XPathLiteral(string value)
    {
        if (!value.Contains("'"))
            return "'" + value + "'";
        if (!value.Contains("\""))
            return "\"" + value + "\"";
        return "concat('" + value.Replace("'", "',\"'\",'") + "')";
    }

    private void LoadUserControl()
    {        
        // Response.End stops the request, so no later step runs without SiteKey.
        if (Request["SiteKey"] == null) Response.End();

        if (Request["SiteName"] != null)
            siteName = Request["SiteName"].ToString();


        // ResolveUrl expands a leading ~ to the application root, and MapPath turns the result
        // into a disk path for XmlDocument.Load.
        configPath = Server.MapPath(ResolveUrl(Request["SiteKey"].ToString()));

        pagePath = Server.MapPath(ResolveUrl(Request["ViewConfig"].ToString()));


        // PortletName and Instance are required, because ToString on a missing value throws.
        portletName = Request["PortletName"].ToString();
        portletInstance = Request["Instance"].ToString();
        

        portletDoc = new XmlDocument();
        portletDoc.Load(configPath);


        pageDoc = new XmlDocument();
        pageDoc.Load(pagePath);


        // The first match in the view config needs both Name and Instance to match.
        selectedPortletNode = pageDoc.DocumentElement.SelectSingleNode("//Portlet[@Name=" + XPathLiteral(portletName) + " and @Instance=" + XPathLiteral(portletInstance) + "]");

        //if is shared ,then read portlets from share url
        if ( selectedPortletNode == null)
        {
            // The fallback ignores Instance and takes the first Portlet with the matching Name
            // anywhere in the site config.
            selectedPortletNode = portletDoc.DocumentElement.SelectSingleNode("//Portlet[@Name=" + XPathLiteral(portletName) + "]");

            if (selectedPortletNode == null)
            {
                // The site config must contain a PortletList element with a ShareListLink
                // attribute. A blank link leaves the node null.
                string shareLinkValue =portletDoc.DocumentElement.SelectSingleNode("//PortletList").Attributes["ShareListLink"].Value;
                if (shareLinkValue.Trim() != "")
                {
                    portletDoc.Load(Server.MapPath(shareLinkValue));
                    selectedPortletNode = portletDoc.DocumentElement.SelectSingleNode("//Portlet[@Name=" + XPathLiteral(portletName) + "]");
                }
            }
            
        }



        // With no portlet found, nothing is added and the placeholder renders empty.
        if (selectedPortletNode == null)        
            return;

        #region //Add support for:RichText content
        // HTMLContent names an attribute of the portlet node. That attribute's value is written
        // unencoded as inner HTML of a span, and the method returns before any control loading.
        if (Request["HTMLContent"] != null && Request["HTMLContent"].ToString()!="")
        {
            HtmlGenericControl div = new HtmlGenericControl();
            div.InnerHtml = selectedPortletNode.Attributes[Request["HTMLContent"].ToString()].Value;
            ControlContainer.Controls.Add(div);

            return;
        }
        #endregion


        #region Extend The Control 
        if (Request["control"] != null && Request["control"].ToString() != "")
        {
            controlURL = Request["control"].ToString();

            Control ctl=null;

            // only a control that the portlet's configuration names as its dependency is loaded
            string dependURL = Request.ApplicationPath != "/" ? controlURL.Replace(Request.ApplicationPath, "~") : (controlURL.StartsWith("~") ? controlURL : "~" + controlURL);
            // With application path /portal, /portal/Controls/News.ascx becomes
            // ~/Controls/News.ascx. At the root, /Controls/News.ascx gets the same ~ form.
            if (selectedPortletNode.SelectSingleNode("Dependency[@Name=" + XPathLiteral(dependURL) + " and @Type='Attribute']") == null)
            {
                Response.Write("Configuration cannot be found :" + HttpUtility.HtmlEncode(dependURL));
                return;
            }

            // An .ascx value is loaded by virtual path. Any other value is treated as a type name
            // for Type.GetType.
            if (controlURL.EndsWith(".ascx"))
                ctl = LoadControl(controlURL);
            else
            {
                Type controlTypeByName = Type.GetType(controlURL);
                ctl = LoadControl(controlTypeByName, null);
            }

            if (ctl == null) return;

            Type ctype = ctl.GetType();

            // This repeats the dependURL normalization, so the lookup below finds the same
            // Dependency node the earlier check found.
            if (Request.ApplicationPath != "/")
                controlURL = controlURL.Replace(Request.ApplicationPath, "~");
            else if (!controlURL.StartsWith("~"))
                controlURL = "~" + controlURL;


            selectedDependNode = selectedPortletNode.SelectSingleNode("Dependency[@Name=" + XPathLiteral(controlURL) + " and @Type='Attribute']");

            if (selectedDependNode != null)
            {
                for (int i = 0; i < selectedDependNode.Attributes.Count; i++)
                {
                    // Each attribute gets its own try. A missing property, where GetProperty
                    // returns null, or a parse failure writes the message and moves on to the next
                    // attribute.
                    try
                    {
                        if (selectedDependNode.Attributes[i].Name != "Name" && selectedDependNode.Attributes[i].Name != "Type")
                        {

                            // Read-only properties are skipped.
                            if (!ctype.GetProperty(selectedDependNode.Attributes[i].Name).CanWrite)
                                continue;


                            PropertyInfo pInfo = ctype.GetProperty(selectedDependNode.Attributes[i].Name);
                            string pType = pInfo.PropertyType.Name;

                            // Conversion is chosen by the property type's short name. Types not
                            // listed here are left unset.
                            switch (pType)
                            {
                                case "String":
                                    ctype.GetProperty(selectedDependNode.Attributes[i].Name).SetValue(ctl, selectedDependNode.Attributes[i].Value, null);
                                    break;
                                case "Unit":
                                    ctype.GetProperty(selectedDependNode.Attributes[i].Name).SetValue(ctl, new Unit(selectedDependNode.Attributes[i].Value), null); break;

                                // int.Parse, short.Parse and DateTime.Parse use the current
                                // culture.
                                case "Int32": ctype.GetProperty(selectedDependNode.Attributes[i].Name).SetValue(ctl, int.Parse(selectedDependNode.Attributes[i].Value), null); break;

                                case "Int16": ctype.GetProperty(selectedDependNode.Attributes[i].Name).SetValue(ctl, short.Parse(selectedDependNode.Attributes[i].Value), null); break;

                                case "DateTime": ctype.GetProperty(selectedDependNode.Attributes[i].Name).SetValue(ctl, DateTime.Parse(selectedDependNode.Attributes[i].Value), null); break;


                                // Only "true", in any letter case, sets true. Every other value
                                // sets false.
                                case "Boolean":
                                    if (selectedDependNode.Attributes[i].Value.ToLower() == "true")
                                        ctype.GetProperty(selectedDependNode.Attributes[i].Name).SetValue(ctl, true, null);
                                    else
                                        ctype.GetProperty(selectedDependNode.Attributes[i].Name).SetValue(ctl, false, null);
                                    break;
                                case "Color":
                                    ctype.GetProperty(selectedDependNode.Attributes[i].Name).SetValue(ctl, Color.FromName(selectedDependNode.Attributes[i].Value), null);
                                    break;
                                // A value such as Red,1|Blue,2 yields two items, with text Red and
                                // value 1, then text Blue and value 2. A pair without a comma
                                // throws and is reported by the catch. The items go to DataSource
                                // and are bound, rather than being set on the named property.
                                case "ListItemCollection":
                                    {
                                        ListItemCollection items = new ListItemCollection();
                                        string[] itemPairs = selectedDependNode.Attributes[i].Value.Split('|');
                                        for (int j = 0; j < itemPairs.Length; j++)
                                        {
                                            string itemPair = itemPairs[j];
                                            ListItem newItem = new ListItem();
                                            newItem.Text = itemPair.Split(',')[0];
                                            newItem.Value = itemPair.Split(',')[1];
                                            items.Add(newItem);
                                        }
                                        if (items != null)
                                        {
                                            ctype.GetProperty("DataSource").SetValue(ctl, items, null);
                                            ctl.DataBind();
                                        }                                        
                                    }
                                    break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Response.Write(ex.Message);
                    }
                }

                // The control is added even when some attributes failed to apply.
                ControlContainer.Controls.Add(ctl);
            }
            else
            {
                Response.Write("Configuration cannot be found :" + controlURL);
            }
            
        }
        #endregion



    }

}
