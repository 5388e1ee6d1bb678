/*
 * Hosts an object in a portlet, created at runtime from the type name in ObjectTypeName and
 * configured from the page configuration XML. During child-control creation, outside design mode
 * and when allowIcon is not "true", CreateObjectInstance builds the object. Control types are
 * loaded through the page and added to ContentPanel; other types are instantiated with Activator.
 * It then finds this portlet's node by name and instance in the file at pageConfigPath and copies
 * each attribute of matching Dependency elements onto the object's same-named property, converting
 * the text by property type. Creation errors appear as a label in the content panel, while errors
 * on one attribute are ignored.
 */
using System;
using System.ComponentModel;
using System.Security.Permissions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Reflection;
using System.Xml;

[assembly: WebResource("PelsaTia.Resources.Image.Delete.gif", "image/gif")]
[assembly: WebResource("PelsaTia.Resources.Image.Max.gif", "image/gif")]
[assembly: WebResource("PelsaTia.Resources.Image.Min.gif", "image/gif")]
[assembly: WebResource("PelsaTia.Resources.Image.Restore.gif", "image/gif")]
[assembly: WebResource("PelsaTia.Resources.Image.WinMin.gif", "image/gif")]
namespace PelsaTia
{
    [DefaultProperty("Text")]
    [ToolboxData("<{0}:PoerletUserControl runat=server></{0}:PoerletUserControl>")]
    public class PortletObjectControl:PortletWebControl 
    {
        [PortletEditable("Content", "true")]
        public string ObjectTypeName
        {
            get { return objTypeName; }
            set { objTypeName = value; }
        }
        [PortletEditable("Content", "true")]
        public string AssemblyName
        {
            get { return assemblyName; }
            set { assemblyName = value; }
        }       
       [PortletEditable("Content", "false")]
        public object ObjectInstance
        {
            get { return objectInstance; }
        }
        #region public control  method
        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            RenderPortletControl();
        }
        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);
        }

        #endregion
        #region  method
        private void CreateObjectInstance()
        {
            // Type.GetType needs an assembly-qualified name unless the type is in the calling
            // assembly or mscorlib. An unresolved name yields null, IsAssignableFrom(null) is
            // false, and Activator.CreateInstance(null) then throws, which shows up as the label
            // message.
            if (typeof(Control).IsAssignableFrom(System.Type.GetType(objTypeName)))
            {
                // Loading through the page and adding to ContentPanel lets the control join the
                // page life cycle and render inside the portlet.
                objectInstance = this.Parent.Page.LoadControl(System.Type.GetType(objTypeName), null);
                ContentPanel.Controls.Add((Control)objectInstance);
            }
            else
            {
                objectInstance = Activator.CreateInstance(System.Type.GetType(objTypeName));
            }
            XmlDocument doc = new XmlDocument();
            doc.Load(pageConfigPath);
            // Matches on both Name and Instance, with values quoted by XPathLiteral. If nothing
            // matches, portletNode is null and the SelectNodes call below throws; the message
            // becomes a label, and an already added control stays in the panel.
            XmlNode portletNode = doc.DocumentElement.SelectSingleNode("//Portlet" + "[@Name=" + CommonHelper.SiteUserHelper.XPathLiteral(name) + " and @Instance=" + CommonHelper.SiteUserHelper.XPathLiteral(instance) + "]");
            if (objTypeName != "")
            {
                Type objectType = System.Type.GetType(objTypeName);
                // Only Dependency elements whose Name equals the type name and whose Type is
                // Attribute apply; each of their other attributes names a property to set.
                XmlNodeList dependencyNodes = portletNode.SelectNodes("Dependency" + "[@Name='" + objTypeName + "' and @Type='Attribute']");
                for (int j = 0; j < dependencyNodes.Count; j++)
                {
                    XmlNode dependencyNode = dependencyNodes[j];
                    // The try is the inner loop body, so one failing attribute (an unknown
                    // property giving a null prop, or bad number or date text) is skipped and the
                    // next still applies.
                    for (int i = 0; i < (dependencyNode.Attributes.Count); i++)
                        try
                        {
                            if (dependencyNode.Attributes[i].Name != "Name" && dependencyNode.Attributes[i].Name != "Type")
                            {
                                PropertyInfo prop = objectType.GetProperty(dependencyNode.Attributes[i].Name);
                                // Conversion is chosen by the short type name; a property of any
                                // other type is left unchanged.
                                switch (prop.PropertyType .Name )
                                {
                                    case "String":
                                        objectType.GetProperty(dependencyNode.Attributes[i].Name).SetValue(objectInstance, dependencyNode.Attributes[i].Value, null);
                                        break;
                                    case "Unit":
                                        // Unit parses text such as "120px" or "50%".
                                        objectType.GetProperty(dependencyNode.Attributes[i].Name).SetValue(objectInstance, new Unit(dependencyNode.Attributes[i].Value), null);
                                        break;
                                    case "Int32":
                                        objectType.GetProperty(dependencyNode.Attributes[i].Name).SetValue(objectInstance, Int32.Parse(dependencyNode.Attributes[i].Value), null);
                                        break;
                                    case "Int16":
                                        objectType.GetProperty(dependencyNode.Attributes[i].Name).SetValue(objectInstance, Int16.Parse(dependencyNode.Attributes[i].Value), null);
                                        break;
                                    case "DateTime":
                                        objectType.GetProperty(dependencyNode.Attributes[i].Name).SetValue(objectInstance, DateTime.Parse(dependencyNode.Attributes[i].Value), null);
                                        break;
                                    case "Boolean":
                                        // Case-insensitive, so "True" and "TRUE" give true; any
                                        // other text, empty included, gives false.
                                        if (dependencyNode.Attributes[i].Value.ToLower() == "true")
                                            objectType.GetProperty(dependencyNode.Attributes[i].Name).SetValue(objectInstance, true, null);
                                        else
                                            objectType.GetProperty(dependencyNode.Attributes[i].Name).SetValue(objectInstance, false, null);
                                        break;
                                    case "Color":
                                        objectType.GetProperty(dependencyNode.Attributes[i].Name).SetValue(objectInstance, System.Drawing.Color.FromName(dependencyNode.Attributes[i].Value), null);
                                        break;
                                    case "ListItemCollection":
                                        ListItemCollection itemCollection = new ListItemCollection();
                                        // Format is text,value pairs split on '|': "One,1|Two,2"
                                        // gives items One/1 and Two/2. A pair without a comma
                                        // throws IndexOutOfRange and the whole attribute is
                                        // skipped.
                                        string[] textValuePairs = dependencyNode.Attributes[i].Value.Split('|');
                                        for (int k = 0; k < textValuePairs.Length; k++)
                                        {
                                            string textValuePair = textValuePairs[k];
                                            ListItem item = new ListItem();
                                            item.Text = textValuePair.Split(',')[0];
                                            item.Value = textValuePair.Split(',')[1];
                                            itemCollection.Add(item);
                                        }
                                        if (itemCollection != null)
                                        {
                                            // The list goes to the object's DataSource property,
                                            // not the property the attribute names, and DataBind
                                            // casts the object to Control, which throws for
                                            // non-control types.
                                            objectType.GetProperty("DataSource").SetValue(objectInstance, itemCollection, null);
                                            ((Control)objectInstance).DataBind();
                                        }
                                        break;
                                }
                            }
                        }
                        catch (Exception e)
                        {
                        }
                }
            }

        }
        private void RenderPortletControl()
        {
            
            // allowIcon is compared case-insensitively, designMode exactly.
            if (designMode != "true"  && allowIcon.ToLower ()!="true")
            {
               if (objTypeName.Trim() != "")
                  {
                    // Creation failures show their message in a Label rather than escaping
                    // child-control creation.
                    try
                    {
                       CreateObjectInstance();
                    }
                    catch (Exception e)
                    {
                       Label label = new Label();
                       label.Text = e.Message;
                       this.ContentPanel.Controls.Add(label);
                    }
               }
            }
        }
         #endregion
        /// <summary>
        /// Type name read by CreateObjectInstance; a blank value skips creation.
        /// </summary>
        protected string objTypeName = "";
        protected string assemblyName = "";
        /// <summary>
        /// Set by CreateObjectInstance and exposed read-only through ObjectInstance; null until
        /// child controls are created.
        /// </summary>
        private object objectInstance=null;        
    }
}
