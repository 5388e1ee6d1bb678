/*
 * Opens an editor for the attribute settings of one control inside a portlet and writes them back
 * to XML. Page_Load loads the site portlet list from SiteKey and the page layout from ViewConfig
 * or PreviewViewConfig. It then picks the portlet node to edit: the page entry matching Name and
 * Instance first, then the site entry by Name, then the entry in a shared list file named by
 * ShareListLink. BindControlProperty fills PropertyTable from that node's Dependency element.
 * SaveButton_Click reads the table back, updates or creates the Dependency, and saves the document
 * the node came from, as recorded in portletFrom.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Xml;
using System.Web.Profile;

using PelsaTia;
using PelsaTia.CommonHelper;

public partial class Design_EditUserControlProperty : System.Web.UI.UserControl
{
    /// <summary>
    /// Site portlet list document. When the portlet is found only in the shared list, it is
    /// reloaded from that file and configPath follows, so a save goes to the shared file.
    /// </summary>
    XmlDocument portletDoc;
    XmlDocument pageDoc;
    XmlAttributeCollection xa;
    /// <summary>
    /// The portlet node being edited. It belongs to portletDoc or pageDoc, and the save writes the
    /// document that owns it.
    /// </summary>
    XmlNode selectedPortletNode;
    XmlNode pagePortletNode;

    string configPath = "";

    string pagePath = "";

    string portletName = "";

    string portletInstance = "";

    /// <summary>
    /// Set to "site" or "page" in Page_Load. SaveButton_Click uses it to choose between
    /// portletDoc/configPath and pageDoc/pagePath.
    /// </summary>
    string portletFrom = "";

    /// <summary>
    /// Value of the "path" request parameter, used as the Name of the Dependency element. An empty
    /// value turns binding off.
    /// </summary>
    string controlURL = "";

    protected DefaultProfile Profile
    {
        get { return (DefaultProfile)Context.Profile; }
    }
    protected System.Web.HttpApplication ApplicationInstance
    {
        get
        {
            return Context.ApplicationInstance;
        }
    }
    protected void Page_Load(object sender, EventArgs e)
    {
        // With no server caching and Expires -1, each opening of the editor fetches fresh settings
        // rather than a cached copy.
        Response.Cache.SetNoServerCaching();
        Response.Expires = -1;

        configPath = Server.MapPath(Request["SiteKey"].ToString());
        
        if (Request["ViewConfig"] != null) 
        pagePath = Server.MapPath(Request["ViewConfig"].ToString());

        // Checked after ViewConfig, so a preview layout wins when both parameters are sent.
        if (Request["PreviewViewConfig"] != null)
            pagePath = Server.MapPath(Request["PreviewViewConfig"].ToString());

        portletName = Request["PortletName"].ToString();

        portletInstance = Request["Instance"].ToString();

        // start gathering conmfig information
        portletDoc = new XmlDocument();
        portletDoc.Load(configPath);

        pageDoc = new XmlDocument();
        pageDoc.Load(pagePath);

        controlURL = "";

        controlURL = Request["path"].ToString();


        //1 click on portlet specific dependency
        pagePortletNode = pageDoc.DocumentElement.SelectSingleNode("//Portlet[@Name=" + SiteUserHelper.XPathLiteral(portletName) + " and @Instance=" + SiteUserHelper.XPathLiteral(portletInstance) + "]");

        //2 click on portlet default dependency. 2.1) click on node from portlet List; 2.2) click on node from ShareList 
        if (pagePortletNode == null)
        {
            //2.1) click on node from List
            selectedPortletNode = portletDoc.DocumentElement.SelectSingleNode("//Portlet[@Name=" + SiteUserHelper.XPathLiteral(portletName) + "]");
            // No page-specific entry exists, so the site-wide definition is used and the save will
            // go to the site file.
            portletFrom = "site";

            //2.2) click on node from ShareList
            if (selectedPortletNode == null)
            {

                // The site list has no entry of that name. PortletList's ShareListLink attribute
                // may point to a shared list file; an empty value ends the search with no node
                // selected.
                XmlNode portletList= portletDoc.DocumentElement.SelectSingleNode("//PortletList");
                String sharedListLink=portletList.Attributes["ShareListLink"].Value;
                if (sharedListLink != "")
                {
                    // Clears the document before loading the shared list into the same object.
                    // configPath is replaced, so a later save writes to the shared file.
                    portletDoc.RemoveAll();
                    configPath = Server.MapPath(sharedListLink);
                    portletDoc.Load(configPath);
                    selectedPortletNode = portletDoc.DocumentElement.SelectSingleNode("//Portlet[@Name=" + SiteUserHelper.XPathLiteral(portletName) + "]");
                    // A portlet missing from the shared list too ends the response here, before
                    // the table is built.
                    if (selectedPortletNode == null)
                        Response.End();
                }
            }
        }
        else
        {
            selectedPortletNode = pagePortletNode;
            portletFrom = "page";
        }

        PortalPanel.WebPage = this.Page;
        // The table is rebuilt on every request, postbacks included. Dynamically created input
        // controls must exist again for SaveButton_Click to read their posted values.
        BindControlProperty(PropertyTable);


    }

    /// <summary>
    /// Finds the child Dependency whose Name is controlURL and Type is Attribute, and lets
    /// PortalPanel fill container from it. The node may be null when nothing was saved yet.
    /// </summary>
    void BindControlProperty(Table container)
    {
        if (controlURL != "")
        {
            XmlNode dependancyPropertyNode = selectedPortletNode.SelectSingleNode("Dependency[@Name='" + controlURL + "' and @Type='Attribute']");
            PortalPanel.renderControlProperty(controlURL, dependancyPropertyNode,container);
        }
    }

    void BindControlEvent(Table container)
    {
        if (controlURL != "")
        {
            XmlNode dependancyEventNode = selectedPortletNode.SelectSingleNode("Dependency[@Name='" + controlURL +"' and @Type='Event']");
            PortalPanel.renderControlEvent(controlURL, dependancyEventNode,container);
        }
    }
    protected void SaveButton_Click(object sender, EventArgs e)
    {

        string showScript = "";

        try
        {
            XmlNode portletNode = selectedPortletNode;

            //create dependency node
            XmlNode node = portletNode.SelectSingleNode("Dependency[@Name='" + controlURL + "' and @Type='Attribute']");

            //portlet attribute save
            if (node == null)
            {
                // create dependancy node
                node = portletNode.OwnerDocument.CreateNode(System.Xml.XmlNodeType.Element, "Dependency", "");
                // A new Dependency gets Name = controlURL and Type = Attribute, so the lookup in
                // BindControlProperty finds it on the next load.
                portletNode.AppendChild(node);

                XmlAttribute xa = node.OwnerDocument.CreateAttribute("Name");
                xa.Value = controlURL;
                node.Attributes.Append(xa);
                xa = node.OwnerDocument.CreateAttribute("Type");
                xa.Value = "Attribute";
                node.Attributes.Append(xa);
            }

            //dynamic generate control / save based on changed items
            for (int i = 1; i < PropertyTable.Rows.Count; i++)
            {
                // Rows start at index 1, so row 0 is never read. Cell 0 of each row holds a Label
                // whose text is the attribute name; cell 2 holds the input control.
                string label = "";
                string value = "";
                label = ((Label)PropertyTable.Rows[i].Cells[0].Controls[0]).Text;
                String controlType = PropertyTable.Rows[i].Cells[2].Controls[0].GetType().Name;
                // Chooses by the control's runtime type name: a TextBox gives trimmed text and a
                // DropDownList its SelectedValue. Any other type is still cast to TextBox, which
                // throws and lands in the outer catch.
                switch (controlType.ToLower())
                {
                    case "textbox":
                        value = ((TextBox)PropertyTable.Rows[i].Cells[2].Controls[0]).Text.Trim();
                        break;
                    case "dropdownlist":
                        value = ((DropDownList)PropertyTable.Rows[i].Cells[2].Controls[0]).SelectedValue;
                        break;

                    default:
                        value = ((TextBox)PropertyTable.Rows[i].Cells[2].Controls[0]).Text.Trim();
                        break;
                }
  
                // An existing attribute is overwritten even with an empty value. A missing one is
                // added only for non-blank input, so clearing a never-set field adds nothing.
                if (node.Attributes[label] != null)
                {
                    node.Attributes[label].Value = value;
                }
                else
                {
                    if (value.Trim() != "")
                    {
                        #region add new attribute to node
                        // Only on this path is "(*)" stripped: a row labelled "Title(*)" with
                        // value "x" adds Title="x". The existence check above used the unstripped
                        // label. A failure here skips just that one attribute.
                        try
                        {
                            //if attribute name contains (*), it will cause error
                            label = label.Replace("(*)", "");
                            XmlAttribute newAtt = node.OwnerDocument.CreateAttribute(label);
                            newAtt.Value = value;
                            node.Attributes.Append(newAtt);
                        }
                        catch (Exception ex) { }
                        #endregion
                    }

                }
            }

            // Called after the loop so the Status change sits in the same document and is written
            // by the save below.
            PageHelper.CreateAttribute(portletNode.OwnerDocument, portletNode, "Status", "Edited");

            //4 Based on the attribution, save to target location     
            if (portletFrom == "site")
            {
                portletDoc.Save(configPath);
            }
            else
            {
                //input the updated portlet to the pageDoc
                pageDoc.Save(pagePath);
            }
            SaveResult.Text = "user control property are saved !";
            // The startup script calls the client-side closeEditor when the page reloads, and is
            // registered only on success.
            showScript = "closeEditor('');";

            this.Page.ClientScript.RegisterStartupScript(this.GetType(), "myclose", showScript, true);
        }
        catch (Exception exp)
        {
            // On failure the message replaces the result text and no close script is registered,
            // so the editor stays open.
            SaveResult.Text = exp.Message;
        }
    }
}
