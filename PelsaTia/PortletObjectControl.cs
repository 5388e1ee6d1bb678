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
            if (typeof(Control).IsAssignableFrom(System.Type.GetType(objTypeName)))
            {
                objectInstance = this.Parent.Page.LoadControl(System.Type.GetType(objTypeName), null);
                ContentPanel.Controls.Add((Control)objectInstance);
            }
            else
            {
                objectInstance = Activator.CreateInstance(System.Type.GetType(objTypeName));
            }
            string filePath = pageConfigPath;
            XmlDocument doc = new XmlDocument();
            doc.Load(filePath);
            XmlNode node = doc.DocumentElement.SelectSingleNode("//Portlet" + "[@Name=" + CommonHelper.SiteUserHelper.XPathLiteral(name) + " and @Instance=" + CommonHelper.SiteUserHelper.XPathLiteral(instance) + "]");
            if (objTypeName != "")
            {
                Type propType = System.Type.GetType(objTypeName);
                XmlNodeList list = node.SelectNodes("Dependency" + "[@Name='" + objTypeName + "' and @Type='Attribute']");
                for (int j = 0; j < list.Count; j++)
                {
                    XmlNode node2 = list[j];
                    for (int i = 0; i < (node2.Attributes.Count); i++)
                        try
                        {
                            if (node2.Attributes[i].Name != "Name" && node2.Attributes[i].Name != "Type")
                            {
                                PropertyInfo prop = propType.GetProperty(node2.Attributes[i].Name);
                                switch (prop.PropertyType .Name )
                                {
                                    case "String":
                                        propType.GetProperty(node2.Attributes[i].Name).SetValue(objectInstance, node2.Attributes[i].Value, null);
                                        break;
                                    case "Unit":
                                        propType.GetProperty(node2.Attributes[i].Name).SetValue(objectInstance, new Unit(node2.Attributes[i].Value), null);
                                        break;
                                    case "Int32":
                                        propType.GetProperty(node2.Attributes[i].Name).SetValue(objectInstance, Int32.Parse(node2.Attributes[i].Value), null);
                                        break;
                                    case "Int16":
                                        propType.GetProperty(node2.Attributes[i].Name).SetValue(objectInstance, Int16.Parse(node2.Attributes[i].Value), null);
                                        break;
                                    case "DateTime":
                                        propType.GetProperty(node2.Attributes[i].Name).SetValue(objectInstance, DateTime.Parse(node2.Attributes[i].Value), null);
                                        break;
                                    case "Boolean":
                                        if (node2.Attributes[i].Value.ToLower() == "true")
                                            propType.GetProperty(node2.Attributes[i].Name).SetValue(objectInstance, true, null);
                                        else
                                            propType.GetProperty(node2.Attributes[i].Name).SetValue(objectInstance, false, null);
                                        break;
                                    case "Color":
                                        propType.GetProperty(node2.Attributes[i].Name).SetValue(objectInstance, System.Drawing.Color.FromName(node2.Attributes[i].Value), null);
                                        break;
                                    case "ListItemCollection":
                                        ListItemCollection itemCollection = new ListItemCollection();
                                        string[] strs = node2.Attributes[i].Value.Split('|');
                                        for (int k = 0; k < strs.Length; k++)
                                        {
                                            string str = strs[k];
                                            ListItem item = new ListItem();
                                            item.Text = str.Split(',')[0];
                                            item.Value = str.Split(',')[1];
                                            itemCollection.Add(item);
                                        }
                                        if (itemCollection != null)
                                        {
                                            propType.GetProperty("DataSource").SetValue(objectInstance, itemCollection, null);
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
            
            if (designMode != "true"  && allowIcon.ToLower ()!="true")
            {
               if (objTypeName.Trim() != "")
                  {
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
        protected string objTypeName = "";
        protected string assemblyName = "";
        private object objectInstance=null;        
    }
}
