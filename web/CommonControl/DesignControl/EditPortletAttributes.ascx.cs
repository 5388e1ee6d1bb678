/*
 * Edits the attributes of one portlet entry held in XML configuration files: a site-level list
 * (portletDoc) and a page-level file (pageDoc). Page_Load maps the query-string paths and loads
 * both documents on every request. It then calls GetSelectedNode, which picks the node to edit and
 * records in portletFrom which document owns it, and RenderAttribute, which has PortalPanel build
 * the editing table in container. On save, SavePortletAttribute reads each table row back into
 * attributes of that node, using SaveToFile and CheckUpload for content kept as files and
 * RecordFileChange to log changed files. It then writes back the owning document. Because the
 * documents are reloaded on each request, edits that are not saved are dropped when the request
 * ends.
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
using System.IO;

using PelsaTia;
using PelsaTia.CommonHelper;

/// <summary>
/// Every request runs Page_Load before the button and list events, so the click handlers always
/// work on a freshly loaded node and a freshly built property table.
/// </summary>
public class Design_EditPortletAttributes : System.Web.UI.UserControl
{
    protected ImageButton SaveButton;
    protected Button RemoveButton;
    protected Button CLoseButton;
    protected DropDownList PortletTypeList;
    protected DropDownList CategoryList;
    protected Table container;
    protected Label saveResult;
    protected CheckBox UpdateCheckBox;
    protected PelsaTia.PortalPanel PortalPanel;

    /// <summary>
    /// Site-level document holding the PortletList, its Category elements, the Portlet entries and
    /// the Page elements whose Status is tracked.
    /// </summary>
    private XmlDocument portletDoc;
    /// <summary>
    /// Page-level document holding the portlets placed on one page, each identified by Name and
    /// Instance.
    /// </summary>
    private XmlDocument pageDoc;
    private XmlAttributeCollection xa;
    /// <summary>
    /// Node being edited. It comes from pageDoc, portletDoc or a shared list; for "_new" it is a
    /// detached element that is only attached when saved.
    /// </summary>
    private XmlNode selectedPortletNode;
    /// <summary>
    /// Non-null only when the portlet was found in the page file. SavePortletAttribute uses this to
    /// decide whether an existing site portlet may be moved between categories.
    /// </summary>
    private XmlNode pagePortletNode;

    /// <summary>
    /// Physical path of the site list. GetSelectedNode may repoint it at the shared list, and every
    /// later save of portletDoc then writes to that file.
    /// </summary>
    private string configPath = "";
    private string pagePath = "";
    private string portletName = "";
    private string portletInstance = "";
    private bool saveToFile = false;
    /// <summary>
    /// A postback whose saveResult text equals this value is treated as following a successful
    /// save. On success, SavePortletAttribute copies whatever text this field holds into
    /// saveResult.
    /// </summary>
    private string okMsg = "Property have been saved !";
    /// <summary>
    /// Either "site" or "page". It decides whether SaveToFile and SavePortletAttribute write
    /// portletDoc to configPath or pageDoc to pagePath.
    /// </summary>
    private string portletFrom = "";
    /// <summary>
    /// Sent to the opening window as true or false by CLoseButton_Click, so the opener knows
    /// whether its portlet panel needs refreshing.
    /// </summary>
    private bool updatePortletPanel = false;
    private int selectIndex = 0;
    /// <summary>
    /// Folder segment that GetContentDirectory swaps for a folder chosen by file type, such as
    /// "/Images/" or "/Documents/".
    /// </summary>
    private string defaultLocation = "/Common/";
    private string mvcControllerLocation = "/Controllers/";
    private string mvcViewLocation = PelsaTia.SyririoGlobal.sitesTopURL;
    private string mvcCommonName = "";
    /// <summary>
    /// Passed as the default file name for MVC views. While it is empty, SaveToFile names the file
    /// from the node's ActionName or Instance attribute.
    /// </summary>
    private string mvcActionName = "";
    private string siteName = "";
    private string pageName = "";
    /// <summary>
    /// Name of the row currently being saved. RecordFileChange uses it as the key of the ToPublish
    /// entry, so it must be set before SaveToFile or CheckUpload runs for that row.
    /// </summary>
    private string propertyName="";
    /// <summary>
    /// Set by SaveToFile from the row named "savetofile": true when content goes to a file, false
    /// when it is kept inline in the attribute.
    /// </summary>
    private bool saveContentToFile = true;

    protected void Page_Load(object sender, System.EventArgs e)
    {
        // The sites top URL is turned into an app-resolved URL before anything else uses it.
        mvcViewLocation = this.ResolveUrl(mvcViewLocation);
        // The preview keys are checked after the plain keys. When both SiteKey and PreviewSiteKey
        // are sent, the preview path wins; ViewConfig and PreviewViewConfig behave the same way.
        if (Request["SiteKey"] != null)
            configPath = SecurityHelper.MapPathInside(Request["SiteKey"].ToString(), SyririoGlobal.sitesTopURL);
        if (Request["PreviewSiteKey"] != null)
            configPath = SecurityHelper.MapPathInside(Request["PreviewSiteKey"].ToString(), SyririoGlobal.sitesTopURL);
        if (Request["ViewConfig"] != null)
            pagePath = SecurityHelper.MapPathInside(Request["ViewConfig"].ToString(), SyririoGlobal.sitesTopURL);
        if (Request["PreviewViewConfig"] != null)
            pagePath = SecurityHelper.MapPathInside(Request["PreviewViewConfig"].ToString(), SyririoGlobal.sitesTopURL);
        if (Request["Page"] != null)
            pageName = Request["Page"].ToString();
        if (Request["PortletName"] != null)
            portletName = Request["PortletName"].ToString();
        if (Request["Instance"] != null)
            portletInstance = Request["Instance"].ToString();
        // Example: Page "Home" gives "/Controllers/Home/".
        mvcControllerLocation = mvcControllerLocation + pageName + "/";
        
        if (Request["SiteName"] != null)
            siteName = Request["SiteName"].ToString();
        
        // PortalPanel receives both paths, the page and the user before GetSelectedNode and
        // RenderAttribute call into it.
        var userID = PelsaTia.CommonHelper.SiteUserHelper.GetUserID(Context);
        PortalPanel.SiteConfigurePath = configPath;
        PortalPanel.WebPage = this.Page;
        PortalPanel.UserID = userID;
        PortalPanel.PortletConfigurePath = pagePath;
        // An exception in loading or node lookup stops the remaining steps, and the page renders
        // without a property table.
        try {
            portletDoc = new XmlDocument();
            portletDoc.Load(configPath);
            pageDoc = new XmlDocument();
            pageDoc.Load(pagePath);

            // The type list is bound only on the first request. On postbacks its items come back
            // from view state, so GetSelectedNode can still match the portlet's Type against them.
            if (!IsPostBack) {
                BindPortletTypeList();
            }
            // Must run before RenderAttribute, which needs selectedPortletNode and the selected
            // category. It also runs before any click handler.
            GetSelectedNode();
            RenderAttribute();
        } catch (Exception) {
        }

    }

    /// <summary>
    /// Find the portlet node in page config file firstly , if not find , then get portlet from entire portlet config file
    /// </summary>
    private void GetSelectedNode()
    {
        // "_new" means a portlet is being created rather than an existing one edited.
        if (portletName != "_new") {
            // The page file is searched first by Name and Instance together. XPathLiteral turns
            // each value into an XPath string literal.
            pagePortletNode = pageDoc.DocumentElement.SelectSingleNode("//Portlet[@Name=" + SiteUserHelper.XPathLiteral(portletName) + " and @Instance=" + SiteUserHelper.XPathLiteral(portletInstance) + "]");
            if (pagePortletNode == null) {
                // Fallback to the site list, matched by Name only; the first matching Portlet in
                // document order is used.
                selectedPortletNode = portletDoc.DocumentElement.SelectSingleNode("//Portlet[@Name=" + SiteUserHelper.XPathLiteral(portletName) + "]");
                portletFrom = "site";

                // When the portlet is not in the site list either, a non-empty ShareListLink on
                // PortletList names a shared list. It is loaded into portletDoc and configPath is
                // repointed at it, so later saves go to the shared file. If the portlet is missing
                // there too, the response ends.
                if (selectedPortletNode == null) {
                    XmlNode root = portletDoc.DocumentElement.SelectSingleNode("//PortletList");
                    string shareSiteConfigPath = root.Attributes["ShareListLink"].Value;
                    if (shareSiteConfigPath != "") {
                        portletDoc.RemoveAll();
                        configPath = Server.MapPath(shareSiteConfigPath);
                        portletDoc.Load(configPath);
                        selectedPortletNode = portletDoc.DocumentElement.SelectSingleNode("//Portlet[@Name=" + SiteUserHelper.XPathLiteral(portletName) + "]");
                        if (selectedPortletNode == null)
                            Response.End();
                    }
                }
            } else {
                // Found on the page: the page copy is edited and later saved to pagePath.
                selectedPortletNode = pagePortletNode;
                portletFrom = "page";

                // With UpdateCheckBox checked, the save also copies attributes onto the same-named
                // site portlet. If the site list lacks it, the shared list is loaded now so the
                // lookup at save time can find it.
                if (UpdateCheckBox.Checked) {
                    XmlNode sitePortletNode = portletDoc.DocumentElement.SelectSingleNode("//Portlet[@Name=" + SiteUserHelper.XPathLiteral(portletName) + "]");
                    if(sitePortletNode==null){
                        XmlNode root = portletDoc.DocumentElement.SelectSingleNode("//PortletList");
                        string shareSiteConfigPath = root.Attributes["ShareListLink"].Value;
                        if (shareSiteConfigPath != "") {
                            portletDoc.RemoveAll();
                            configPath = Server.MapPath(shareSiteConfigPath);
                            portletDoc.Load(configPath);
                        }
                    }
                }
            }
            // Selects the list entry whose value equals the node's Type. The list is then disabled
            // so an existing portlet cannot change type.
            for (int i = 0; i < PortletTypeList.Items.Count; i++) {
                if (PortletTypeList.Items[i].Value == selectedPortletNode.Attributes["Type"].Value) {
                    PortletTypeList.SelectedIndex = i;
                    break;
                }
            }
            PortletTypeList.Enabled = false;
        } else {
            // For a new portlet, okMsg carried over from the previous postback shows the last save
            // succeeded, so closing the window tells the opener to refresh.
            if (saveResult.Text == okMsg)                
                updatePortletPanel = true;            
          
            // A shallow clone of the first Portlet gives an element with its attributes but no
            // children and no parent. Without one, a bare Portlet element with an empty Type is
            // built.
            XmlNode firstPortletNode = portletDoc.DocumentElement.SelectSingleNode("//Portlet");
            if (firstPortletNode != null)
                selectedPortletNode = firstPortletNode.CloneNode(false);
            else {
                selectedPortletNode = portletDoc.CreateNode(XmlNodeType.Element, "Portlet", "");
                XmlAttribute xa = portletDoc.CreateAttribute("Type");
                selectedPortletNode.Attributes.Append(xa);
            }
            // All copied attributes are removed and only Type is added back from the type list.
            // The new portlet therefore starts with a single attribute.
            string orgType = selectedPortletNode.Attributes["Type"].Value;
            selectedPortletNode.Attributes.RemoveAll();
            XmlAttribute newType = portletDoc.CreateAttribute("Type");
            newType.Value = PortletTypeList.SelectedValue;
            selectedPortletNode.Attributes.Append(newType);
           
            portletFrom = "site";

        }
        // With no node to edit, the close script is written and the request ends.
        if (selectedPortletNode == null) {
            CLoseButton_Click(null, null);
            Response.End();
        }
        // Categories are bound only on the first request; on postbacks the posted selection is
        // kept.
        if (!IsPostBack) {
            PortalPanel.BindPortletCategory(portletName, selectedPortletNode, CategoryList);
            
            // Existing portlets open on the "Content" category.
            if (portletName != "_new") {
                CategoryList.SelectedValue = "Content";
            }
            // Saving is hidden when no portlet name was given, or when the node refers to another
            // page through a non-empty ReferPage.
            if (portletName.Trim() == "" || (selectedPortletNode.Attributes["ReferPage"] != null && selectedPortletNode.Attributes["ReferPage"].Value != ""))
                SaveButton.Visible = false;
        }
     }

    /// <summary>
    /// Render all property content editing table according to pre-defined XML 
    /// </summary>
    private void RenderAttribute()
    {      
        // The table is rebuilt on every request, so the controls and their posted values exist for
        // SavePortletAttribute. Only the properties of the chosen category are shown.
        PortalPanel.renderAllPropertyTable(portletName, selectedPortletNode, container,CategoryList.SelectedValue);
    }

    /// <summary>
    /// Bind portlet type name including portlet in this system or other sites
    /// </summary>
    private void BindPortletTypeList()
    {
        // The app setting names an XML file. Each portletType element yields one item, with Name
        // as its text and TypeURL as its value.
        string TypeListURL = System.Configuration.ConfigurationManager.AppSettings["TypeListURL"];
        System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
        // If the file or an attribute is missing, the exception is caught and the list keeps
        // whatever items were added before the failure.
        try {
            xmlDoc.Load(Server.MapPath(TypeListURL));
            XmlNodeList typeList = xmlDoc.SelectNodes("//portletType");
            for (int i = 0; i < typeList.Count; i++) {
                ListItem li = new ListItem();
                li.Text = typeList[i].Attributes["Name"].Value;
                li.Value = typeList[i].Attributes["TypeURL"].Value;
                PortletTypeList.Items.Add(li);
            }
        } catch (Exception) {
        }
    }

    /// <summary>
    /// Save property update
    /// </summary>
    protected void SaveButton_Click(object sender, System.Web.UI.ImageClickEventArgs e)
    {
        // The message is cleared first because later steps append to it with +=.
        saveResult.Text = "";
        SavePortletAttribute();
        // The table is rebuilt from the updated node, so a property saved to a file now shows its
        // stored URL instead of the typed text.
        container.Controls.Clear();
        RenderAttribute();
    }

    /// <summary>
    ///  Save all portlet attributes
    /// </summary>
    private void SavePortletAttribute()
    {
        // Cleared by validation or file errors, which stops the documents from being written. The
        // in-memory node may already hold the new values, but these are lost because the documents
        // are reloaded on the next request.
        bool save = true;
        try {
            XmlNode portletNode = selectedPortletNode;
            // Each row carries the property name and a CssClass of "mustfield" on Cells[0]. The
            // editing control is the first control of Cells[2], and its runtime type name picks
            // the case below.
            for (int i = 0; i < container.Rows.Count; i++) {    
                string value = "";
                string name = "";
                string emptyError = "";
                
                name = container.Rows[i].Cells[0].Attributes["PropertyName"];
                propertyName = name;
                emptyError = container.Rows[i].Cells[0].CssClass;
                string controlType= container.Rows[i].Cells[2].Controls[0].GetType().Name;
                // An exception for one row goes into saveResult. The row still writes whatever
                // value held when the exception occurred, often an empty string.
                try {
                    switch (controlType.ToLower()) {
                        case "textbox":
                            value = ((TextBox)container.Rows[i].Cells[2].Controls[0]).Text.Trim();

                            string textAction = "";
                            string fileType = "";
                            string saveKey = "";
                            if (((TextBox)container.Rows[i].Cells[2].Controls[0]).Attributes["TextAction"] != null)
                                textAction = ((TextBox)container.Rows[i].Cells[2].Controls[0]).Attributes["TextAction"].ToString();
                            if (((TextBox)container.Rows[i].Cells[2].Controls[0]).Attributes["FileType"] != null)
                                fileType = ((TextBox)container.Rows[i].Cells[2].Controls[0]).Attributes["FileType"].ToString();
                            if (((TextBox)container.Rows[i].Cells[2].Controls[0]).Attributes["PropertyName"] != null)
                                saveKey = ((TextBox)container.Rows[i].Cells[2].Controls[0]).Attributes["PropertyName"].ToString();
                            // On true, SaveToFile has already set the attribute to the file URL,
                            // so continue skips the write below that would replace it with the raw
                            // text. On false, the text itself is stored in the attribute.
                            // SaveToFile may have swapped that text for the contents of a
                            // previously saved file.
                            if (textAction == "saveText") {
                                string baseLocationURL = "";
                                if (SaveToFile(ref value, portletNode, saveKey, fileType, ref baseLocationURL, ""))
                                    continue;
                            } else if (textAction == "saveMVCController") {
                                // The area is generated first. The file is then named after
                                // ControllerName, and the folder of the saved file is compiled
                                // into "<siteName>Site_Controllers.dll".
                                PelsaTia.CommonHelper.AssemblyHelper.GenerateMVCArea(Context,siteName);
                                string baseLocationURL = "";
                                string controllerName = "";
                                if (portletNode.Attributes["ControllerName"] != null)
                                    controllerName = portletNode.Attributes["ControllerName"].Value;
                                if (SaveToFile(ref value, portletNode, saveKey, fileType, ref baseLocationURL, controllerName)) {
                                    // Keeps the folder part of the stored URL, e.g.
                                    // "~/s/Controllers/Home.cs" becomes "~/s/Controllers/".
                                    string cs_url = portletNode.Attributes[saveKey].Value;
                                    cs_url = cs_url.Substring(0, cs_url.LastIndexOf("/") + 1);
                                    string assemblyName = siteName + "Site_Controllers.dll";
                                    saveResult.Text = PelsaTia.CommonHelper.AssemblyHelper.GenerateBinAssembly(Context, cs_url, null, assemblyName);
                                    continue;
                                } else if (saveResult.Text != "") save = false;
                            } else if (textAction == "saveMVCModel") {
                                string baseLocationURL = "";
                                string controllerName = "";
                                string modelName = "";
                                if (portletNode.Attributes["ControllerName"] != null)
                                    controllerName = portletNode.Attributes["ControllerName"].Value;
                                // Example: ControllerName "Home" gives a model file named
                                // "HomeModel".
                                modelName = controllerName + "Model";
                                string cs_url = Request["PreviewSiteKey"].ToString();
                                // Requires PreviewSiteKey. Example: "/s/site.xml" gives
                                // "/s/Models/", which GetContentDirectory leaves unchanged because
                                // it has no "/Common/".
                                baseLocationURL = cs_url.Substring(0, cs_url.LastIndexOf("/")) + "/Models/";

                                if (SaveToFile(ref value, portletNode, saveKey, fileType, ref baseLocationURL, modelName)) {
                                    cs_url = portletNode.Attributes[saveKey].Value;
                                    cs_url = cs_url.Substring(0, cs_url.LastIndexOf("/") + 1);
                                    string assemblyName = siteName + "Site_Model.dll";
                                    saveResult.Text = PelsaTia.CommonHelper.AssemblyHelper.GenerateBinAssembly(Context, cs_url, null, assemblyName);
                                    continue;
                                } else if (saveResult.Text != "") save = false;
                            } else if (textAction == "saveMVCView") {
                                string baseLocationURL = "";
                                string controllerName = "";
                                if (portletNode.Attributes["ControllerName"] != null)
                                    controllerName = portletNode.Attributes["ControllerName"].Value;

                                string cs_url = Request["PreviewSiteKey"].ToString();
                                // Example: PreviewSiteKey "/s/site.xml" with controller "Home"
                                // gives "/s/Views/Home/".
                                mvcViewLocation = cs_url.Substring(0, cs_url.LastIndexOf("/")) + "/Views/" + controllerName + "/";
                                if (SaveToFile(ref value, portletNode, saveKey, fileType, ref mvcViewLocation, mvcActionName))
                                    continue;
                            } else if (textAction == "saveDataURL") {
                                // The text box value is ignored and replaced by a built URL.
                                // Example: site "A", page "P", Name "N", Instance "1" gives
                                // "/A/P/N/1?Mode=data&Max=true". A non-empty Alias "al" gives
                                // "/A/P/al?Mode=data&Max=true". DataType "json" then appends
                                // "&format=json".
                                string dataURL = "/" + siteName + "/" + pageName + "/" + portletNode.Attributes["Name"].Value + "/" + portletNode.Attributes["Instance"].Value + "?Mode=data&Max=true";
                                if (portletNode.Attributes["Alias"] != null && portletNode.Attributes["Alias"].Value != "")
                                    dataURL = "/" + siteName + "/" + pageName + "/" + portletNode.Attributes["Alias"].Value + "?Mode=data&Max=true";
                                if (portletNode.Attributes["DataType"] != null && portletNode.Attributes["DataType"].Value != "") {
                                    dataURL = dataURL + "&format=" + portletNode.Attributes["DataType"].Value;
                                }
                                value = dataURL;
                            }
                            // A text box that records the URL of a file saved earlier deletes that
                            // file when its value has been cleared.
                            if (((TextBox)container.Rows[i].Cells[2].Controls[0]).Attributes["saveFileURL"] != null) {
                                string savedFileURL = ((TextBox)container.Rows[i].Cells[2].Controls[0]).Attributes["saveFileURL"].ToString();
                                if (value.Trim() == "") {
                                    System.IO.File.Delete(Server.MapPath(savedFileURL));
                                }
                            }
                            break;
                        case "dropdownlist":
                            value = ((DropDownList)container.Rows[i].Cells[2].Controls[0]).SelectedValue;
                            break;
                        case "fileupload":
                            value = CheckUpload(((FileUpload)container.Rows[i].Cells[2].Controls[0]));
                            break;
                        // No value is read for this control, so an existing attribute of that name
                        // is set to an empty string below.
                        case "fckeditor":
                            break;
                        // Any other control is treated as a TextBox. A different type throws
                        // InvalidCastException, which the catch above reports.
                        default:
                            value = ((TextBox)container.Rows[i].Cells[2].Controls[0]).Text.Trim();
                            break;
                    }
                } catch (Exception ex) {
                    this.saveResult.Text = ex.Message;
                }
                // Required fields are enforced only when an Instance was passed in the request.
                if (portletInstance!=""&&emptyError.ToLower() == "mustfield" && value.Trim() == "") {
                    saveResult.Text += "Please input value for " + name + "<br>";
                    save = false;
                }
                // An existing attribute is always overwritten, even with an empty value. A missing
                // one is created only for a non-empty value.
                if (portletNode.Attributes[propertyName] != null) {
                    portletNode.Attributes[propertyName].Value = value;
                } else {
                    if (value.Trim() != "") {
                        XmlAttribute xa = portletNode.OwnerDocument.CreateAttribute(propertyName);
                        xa.Value = value;
                        portletNode.Attributes.Append(xa);
                    }
                }
            }
            // New portlets need a Name unique in portletDoc, a Title and a Category. Each message
            // replaces the previous one, so only the last failed check is shown. A missing Name or
            // Category returns at once.
            if (portletName == "_new") {
                if (portletNode.Attributes["Name"] == null || portletNode.Attributes["Name"].Value.Trim() == "") {
                    saveResult.Text = "Error:Please input portlet unique name ! ";
                    return;
                } else if (portletDoc.DocumentElement.SelectSingleNode("//Portlet[@Name=" + SiteUserHelper.XPathLiteral(portletNode.Attributes["Name"].Value) + "]") != null) {
                    saveResult.Text = "Error:Please define unique name ! ";
                    save = false;
                }
                if (portletNode.Attributes["Title"] == null || portletNode.Attributes["Title"].Value.Trim() == "") {
                    saveResult.Text = "Error:Please input portlet title ! ";
                    save = false;
                }
                // New portlets always get AllowDelete set to "false".
                if (portletNode.Attributes["AllowDelete"] == null) {
                    XmlAttribute xa = portletNode.OwnerDocument.CreateAttribute("AllowDelete");
                    xa.Value = "false";
                    portletNode.Attributes.Append(xa);
                } else {
                    portletNode.Attributes["AllowDelete"].Value = "false";
                }
                // The category is matched case-insensitively. Appending the node attaches it to
                // portletDoc for the first time.
                if (portletNode.Attributes["Category"] != null && portletNode.Attributes["Category"].Value != "") {
                    
                        XmlNode oldNode=null;
                        XmlNodeList categoryList= portletDoc.DocumentElement.SelectNodes("//PortletList/Category");
                        for (int i = 0; i < categoryList.Count; i++)
                        {
                            if (categoryList[i].Attributes["Name"].Value.ToLower() == portletNode.Attributes["Category"].Value.ToLower())
                            {
                                oldNode = categoryList[i];
                                break;
                            }
                        }
                        if (oldNode != null) oldNode.AppendChild(portletNode);
                        else
                        {
                            // An unknown category gets a new element cloned without children from
                            // the first Category, then renamed. This requires at least one
                            // Category element to exist.
                            XmlNode firstCategoryNode = portletDoc.DocumentElement.SelectSingleNode("//PortletList/Category");
                            XmlNode newCategoryNode = firstCategoryNode.CloneNode(false);
                            newCategoryNode.Attributes["Name"].Value = portletNode.Attributes["Category"].Value;
                            newCategoryNode.AppendChild(portletNode);
                            portletDoc.DocumentElement.SelectSingleNode("//PortletList").AppendChild(newCategoryNode);
                        }
                   
                    updatePortletPanel = true;
                } else {
                    saveResult.Text = "Error:Please define category " ;
                    return;
                }
                if (portletNode.Attributes["CreateDate"] == null) {
                    XmlAttribute xa = portletNode.OwnerDocument.CreateAttribute("CreateDate");
                    xa.Value = System.DateTime.Now.ToString("yyyy/MM/dd hh:mm:ss");
                    portletNode.Attributes.Append(xa);
                } else {
                    portletNode.Attributes["CreateDate"].Value = System.DateTime.Now.ToString("yyyy/MM/dd hh:mm:ss");
                }

            } else {
                // A site portlet with a Category is moved under that category; AppendChild on a
                // node already in the document moves it. The XPath match is case-sensitive, and a
                // node already in that category is moved to its end.
                if (pagePortletNode == null && portletNode.Attributes["Category"] != null && portletNode.Attributes["Category"].Value != "") {
                    XmlNode oldNode = portletDoc.DocumentElement.SelectSingleNode("//PortletList/Category[@Name=" + SiteUserHelper.XPathLiteral(portletNode.Attributes["Category"].Value) + "]");
                    if (oldNode != null && portletNode.Attributes["Category"].Value == oldNode.Attributes["Name"].Value)
                    {
                        oldNode.AppendChild(portletNode);
                    }
                    else
                    {
                        XmlNode portletListNode = portletDoc.DocumentElement.SelectSingleNode("//PortletList");
                        XmlNode newCategoryNode = portletListNode.SelectSingleNode("Category").CloneNode(false);
                        newCategoryNode.Attributes["Name"].Value = portletNode.Attributes["Category"].Value;
                        newCategoryNode.AppendChild(portletNode);
                        portletListNode.AppendChild(newCategoryNode);
                    }
                }
                if (portletNode.Attributes["UpdateDate"] == null) {
                    XmlAttribute xa = portletNode.OwnerDocument.CreateAttribute("UpdateDate");
                    xa.Value = System.DateTime.Now.ToString("yyyy/MM/dd hh:mm:ss");
                    portletNode.Attributes.Append(xa);
                } else {
                    portletNode.Attributes["UpdateDate"].Value = System.DateTime.Now.ToString("yyyy/MM/dd hh:mm:ss");
                }
                updatePortletPanel = true;
            }
            // Nothing is written when validation failed. SaveToFile may already have saved the
            // owning document for file-backed rows.
            if (!save)
                return;
            // The current icon is kept in BKIconURL before the pencil icon marks the portlet as
            // edited.
            string OldIconURL = portletNode.Attributes["IconURL"] != null ? portletNode.Attributes["IconURL"].Value : "";
            if (portletFrom == "site") {
                PageHelper.CreateAttribute(portletDoc, portletNode, "BKIconURL", OldIconURL);
                PageHelper.CreateAttribute(portletDoc, portletNode, "Status", "Edited");
                PageHelper.CreateAttribute(portletDoc, portletNode, "IconURL", "~/Images/Pencil.png");

                if (Request["PortletFrom"] != null) {
                    // Read after the site branch is chosen, so it does not change which file this
                    // save writes.
                    portletFrom = Request["PortletFrom"].ToString();
                }
                portletDoc.Save(configPath);
            } else {
                PageHelper.CreateAttribute(pageDoc, portletNode, "BKIconURL", OldIconURL);
                PageHelper.CreateAttribute(pageDoc, portletNode, "Status", "Edited");
                PageHelper.CreateAttribute(pageDoc, portletNode, "IconURL", "~/Images/Pencil.png");

                pageDoc.Save(pagePath);

                // Needs the Page query value. The matching Page element in the site list is marked
                // "Edited", and its Status is created if missing.
                XmlNode editXmlNode = portletDoc.SelectSingleNode("//Page[@Name=" + SiteUserHelper.XPathLiteral(Request["Page"].ToString()) + "]");
                if(editXmlNode!=null && editXmlNode.Attributes["Status"]!=null){
                    editXmlNode.Attributes["Status"].Value = "Edited";
                }else if (editXmlNode != null && editXmlNode.Attributes["Status"] == null)
                {
                    XmlAttribute xa = portletDoc.CreateAttribute("Status");
                    xa.Value = "Edited";
                    editXmlNode.Attributes.Append(xa);
                }
                portletDoc.Save(configPath);

                if (UpdateCheckBox.Checked) {
                    // Every attribute of the page node, including Instance, Status and IconURL, is
                    // copied onto the first same-named site portlet, adding any it lacks. If
                    // neither the site list nor the shared list has it, the null node raises an
                    // exception that the outer catch reports.
                    XmlNode updateNode = portletDoc.DocumentElement.SelectSingleNode("//Portlet[@Name=" + SiteUserHelper.XPathLiteral(portletName) + "]");
                    for (int i = 0; i < portletNode.Attributes.Count; i++) {
                        if (updateNode.Attributes[portletNode.Attributes[i].Name] != null)
                            updateNode.Attributes[portletNode.Attributes[i].Name].Value = portletNode.Attributes[i].Value;
                        else {
                            XmlAttribute xa = portletDoc.CreateAttribute(portletNode.Attributes[i].Name);
                            xa.Value = portletNode.Attributes[i].Value;
                            updateNode.Attributes.Append(xa);
                        }

                    }
                    portletDoc.Save(configPath);
                }

            }

            saveResult.Text = okMsg;

            // A newly created portlet reloads the parent window so it appears there.
            if (portletName == "_new") {
                string script = "window.parent.location=window.parent.location.href;";
                Page.ClientScript.RegisterStartupScript(this.GetType(), "myupdate", script, true);
            }
        } catch (Exception ex) {
            // The message includes configPath, which shows which list file was involved.
            saveResult.Text = "Error:" + ex.Message + "<br>" + configPath;
        }

    }

    /// <summary>
    /// Save updated content to file
    /// </summary>
    private bool SaveToFile(ref string content, XmlNode portletNode, string propertyName, string fileType ,ref string baseLocationURL,string defaultFileName)
    {
        // Returns true when the content was written to a file, or cleared, and the owning document
        // saved. Returns false when the caller should keep the text inline or a message was set.
        // Content may come back replaced by a file's text, and baseLocationURL by the written
        // physical path.
        try {
            Random random = new Random();
            string locationToSave = "";
            string baseFileName = "";
            string saveLocationURL = "";
            string savedFileName = "";

            string siteConfigPath = Request["PreviewSiteKey"].ToString();

            string fileAttributeName = "FileBlockURL";
            //folder location in this application
            if (baseLocationURL.Trim() == "") {
                // Example: PreviewSiteKey "/s/a/site.xml" with no base gives "/s/a/Common/".
                saveLocationURL = siteConfigPath.Substring(0, siteConfigPath.LastIndexOf("/")) + defaultLocation;
                locationToSave = siteConfigPath.Substring(0, siteConfigPath.LastIndexOf("/")) + "/ "; // extra space is for test whether it is empty folder
            } else {
                saveLocationURL = baseLocationURL;
                locationToSave = siteConfigPath.Substring(0, siteConfigPath.LastIndexOf("/")) + baseLocationURL;
            }
            //physical folder pathin file system
            if (saveLocationURL.Substring(0, 1) == "/")
                saveLocationURL = "~" + saveLocationURL;
            // Name priority: the ActionName attribute, then "<page>_<property>_<Instance>", used
            // only when no default name was passed; then the default name; otherwise
            // "Common_<property>_<random number>". Example: page "Home", property "Body", Instance
            // "2" gives "Home_Body_2".
            if (defaultFileName == "" && selectedPortletNode.Attributes["ActionName"] != null && selectedPortletNode.Attributes["ActionName"].Value != "") {
                baseFileName = selectedPortletNode.Attributes["ActionName"].Value;
            } else if (defaultFileName == "" && selectedPortletNode.Attributes["Instance"] != null && selectedPortletNode.Attributes["Instance"].Value != "") {
                baseFileName = pageName+"_"+propertyName+"_"+selectedPortletNode.Attributes["Instance"].Value;
            } else if (defaultFileName.Trim() != "") {
                baseFileName = defaultFileName;
            } else {
                locationToSave = siteConfigPath.Substring(0, siteConfigPath.LastIndexOf("/")) + defaultLocation;
                baseFileName = "Common_" + propertyName + "_"+random.Next();
            }

            string rowPropertyName = "";
            string saveContentToFileValue = "";

            // Only the row named "savetofile", compared case-insensitively, decides. Without it,
            // savedFileName stays empty and the method fails with the empty-filename message.
            for (int n = 0; n < container.Rows.Count; n++) {
                rowPropertyName = container.Rows[n].Cells[0].Attributes["PropertyName"];
                if (rowPropertyName.ToLower() == "savetofile") {
                    saveContentToFileValue = ((DropDownList)container.Rows[n].Cells[2].Controls[0]).SelectedValue;
                    if (saveContentToFileValue == "true") {
                        saveContentToFile = true;
                        // Content that is already a URL is not renamed. Otherwise a plain fileType
                        // "html" gives "Home_Body_2.html". "=Attr" takes the extension, dot
                        // included, from the node's Attr attribute. A fileType containing a dot is
                        // appended as given.
                        if (!content.StartsWith("http") && !content.StartsWith("/") && !content.StartsWith("~/")) {
                            if (!fileType.Contains(".") && !fileType.StartsWith("=")) {
                                savedFileName = baseFileName + "." + fileType;
                            } else if (!fileType.Contains(".") && fileType.StartsWith("=")) {
                                string refFileType = fileType.Substring(1);
                                if (selectedPortletNode.Attributes[refFileType] != null && selectedPortletNode.Attributes[refFileType].Value != "") {
                                    fileType = selectedPortletNode.Attributes[refFileType].Value;
                                    savedFileName = baseFileName + fileType;
                                } else {
                                    saveResult.Text += "Please select value for " + refFileType + "<br>";
                                    return false;
                                }
                            } else if (fileType.Contains(".")) {
                                savedFileName = baseFileName + fileType;
                            }
                            break;
                        } else {
                            // Content that is already a URL keeps its last path segment as the
                            // file name, e.g. "~/s/Common/x.js" gives "x.js", and the row scan
                            // continues.
                            savedFileName = content.Substring(content.LastIndexOf("/") + 1);
                        }
                    }else {
                        saveContentToFile = false;
                        try{
                        // With saving to file switched off, content naming a stored PortletConfig
                        // file is read back into content and the file is deleted. Returning false
                        // makes the caller store the text inline.
                        if (content.Contains("PortletConfig")) {
                            string contentFilePath = SecurityHelper.MapPathInside(content, siteConfigPath.Substring(0, siteConfigPath.LastIndexOf("/") + 1));
                            if (System.IO.File.Exists(contentFilePath))
                            {
                                content = System.IO.File.ReadAllText(contentFilePath);
                            }
                            System.IO.File.Delete(contentFilePath);
                        }
                        }catch(Exception ex){
                        }
                        return false;
                    }
                }

            }

            if (savedFileName.Trim() == "") {
                saveResult.Text += "filename can not be empty<br>";
                return false;
            }

            // Example: "~/s/a/Common/" with "Home_Body_2.html" gives
            // "~/s/a/Documents/Home_Body_2.html".
            saveLocationURL = GetContentDirectory(saveLocationURL, savedFileName) + savedFileName;
            string saveToPath = Server.MapPath(saveLocationURL);

            bool propertyFileExists = false;
            // If the property already points at an existing file, that file becomes the target
            // path.
            if (selectedPortletNode.Attributes[propertyName] != null
                && (selectedPortletNode.Attributes[propertyName].Value.Trim() != "")) {
                try {
                    string fullURL = selectedPortletNode.Attributes[propertyName].Value;
                    if (System.IO.File.Exists(Server.MapPath(fullURL))) {
                        saveToPath = Server.MapPath(fullURL);
                        propertyFileExists = true;
                    }
                } catch (Exception ex) {
                }
            }

            //save content to local file and set content=offset; in xml file
            if (content.Trim() != "") {

                // Writing happens only when the property has no existing file, the content is not
                // an http link and does not end with the base name. In any other case false makes
                // the caller store the content as given.
                if (!propertyFileExists && !content.StartsWith("http") && !content.EndsWith(baseFileName)) {

                    // FileMode.Create replaces any existing file at the path.
                    System.IO.FileStream fs = new System.IO.FileStream(saveToPath, System.IO.FileMode.Create);
                    System.IO.StreamWriter writer = new System.IO.StreamWriter(fs);
                    writer.Write(content);
                    writer.Close();
                    fs.Close();
                    // The attribute receives the app-relative URL rather than the content.
                    // FileTimeStamp records the write, and RecordFileChange logs the URL for
                    // publishing.
                    if (portletNode.Attributes[propertyName] != null) {
                        portletNode.Attributes[propertyName].Value = saveLocationURL;
                    } else {
                        XmlAttribute xa = portletNode.OwnerDocument.CreateAttribute(propertyName);
                        xa.Value = saveLocationURL;
                        portletNode.Attributes.Append(xa);
                    }

                    fileAttributeName = "FileTimeStamp";
                    if (portletNode.Attributes[fileAttributeName] != null) {
                        portletNode.Attributes[fileAttributeName].Value = System.DateTime.Now.ToShortDateString() + " " + System.DateTime.Now.ToShortTimeString();
                    } else {
                        XmlAttribute xa = portletNode.OwnerDocument.CreateAttribute(fileAttributeName);
                        xa.Value = System.DateTime.Now.ToShortDateString() + " " + System.DateTime.Now.ToShortTimeString();
                        portletNode.Attributes.Append(xa);
                    }
                    baseLocationURL = saveToPath;
                    RecordFileChange(saveLocationURL);
                } else {
                    return false;
                }
            } else {
                //remove saved file

                if (System.IO.File.Exists(saveToPath))
                    System.IO.File.Delete(saveToPath);

                // With empty content, the target file is deleted and the property and FileBlockURL
                // attributes are blanked, not removed.
                if (portletNode.Attributes[propertyName] != null) {
                    portletNode.Attributes[propertyName].Value = "";
                }
                if (portletNode.Attributes[fileAttributeName] != null) {
                    portletNode.Attributes[fileAttributeName].Value = "";
                }
            }

            // The owning document is saved right away, before SavePortletAttribute finishes
            // validation, so a file URL can persist even when the rest of the save is refused.
            if (portletFrom == "site") {
                portletDoc.Save(configPath);
            } else {
                pageDoc.Save(pagePath);
            }
        } catch (Exception ex) {
            // Any failure ends as false with a "file error:" message, which the controller and
            // model branches turn into a refused save.
            saveResult.Text = "file error:" + ex.Message;
            return false;
        }
        return true;
    }

    /// <summary>
    /// Upload file to current web-site application's unit folder and return the file's relative location
    /// </summary>
    private string CheckUpload(FileUpload uploadedFile)
    {
        // Stores an uploaded file in a type folder derived from the site's "/Common/" folder. It
        // returns the app-relative URL, or an empty string when nothing was stored.
        string fileLocation = "";
        string siteConfigPath = Request["PreviewSiteKey"].ToString();

        int RawFile = uploadedFile.PostedFile.ContentLength;
        // Some browsers send the full client path, so only the part after the last backslash is
        // kept, e.g. "C:\a\b.png" becomes "b.png".
        string fileName = uploadedFile.PostedFile.FileName; //return full path from client
        string contentType = uploadedFile.PostedFile.ContentType;
        string saveLocation = configPath.Substring(0, configPath.LastIndexOf(System.IO.Path.DirectorySeparatorChar));

        string SaveToURL = siteConfigPath.Substring(0, siteConfigPath.LastIndexOf("/")) + defaultLocation;
        string uploadDirPath = "";
        string uploadDirURL = "";

        try {
            fileName = fileName.Substring(fileName.LastIndexOf("\\") + 1);
            //check uploaded file type
            bool typeAllowed = false;
            // ExtType is a "|"-separated list of suffixes, e.g. ".jpg|.png", matched
            // case-insensitively against the end of the name. Empty entries never match.
            if (uploadedFile.Attributes["ExtType"] != "") {
                string[] fileType = uploadedFile.Attributes["ExtType"].Split(new char[] { '|' });
                for (int i = 0; i < fileType.Length; i++) {
                    string type = fileType[i];
                    if (fileName.ToLower().EndsWith(type.ToLower()) && type.Trim() != "") {
                        typeAllowed = true;
                        uploadDirURL = GetContentDirectory(SaveToURL, fileName);
                        uploadDirPath = Server.MapPath(uploadDirURL);
                        if (uploadDirPath == "") return fileLocation;
                        break;
                    }
                }
            } else {
                // Without an ExtType restriction, any file type is accepted.
                typeAllowed = true;
                uploadDirURL = GetContentDirectory(SaveToURL, fileName);
                uploadDirPath = Server.MapPath(uploadDirURL);
            }

            // A rejected type puts its message in okMsg, which SavePortletAttribute later shows
            // when the save otherwise succeeds. The empty return clears an existing attribute.
            if (uploadedFile.FileName != null && uploadedFile.FileName != "" && !typeAllowed) {
                okMsg = "Error:file type are not supported for this attribute!";
                return fileLocation;
            }
            // No file chosen returns an empty string, so an existing attribute for the row is
            // cleared by the caller.
            if (uploadedFile.FileName == null || uploadedFile.FileName == "")
                return fileLocation;
            uploadedFile.SaveAs(uploadDirPath + fileName);
            fileLocation = uploadDirURL + fileName;

        } catch (Exception ex) {
            saveResult.Text = "Error:" + ex.Message;
        }
        // Reached after a stored upload, or after a caught exception, in which case an empty URL
        // is recorded.
        RecordFileChange(fileLocation);
        return fileLocation;
    }

    /// <summary>
    /// Record change when user update, add, delete a media file including images,files and javascript
    /// </summary>
    private void RecordFileChange(string URLValue)
    {
        // Logs a changed file on the site list's Page element for the current page. Nothing
        // happens when that Page element is missing.
        try {
            XmlNode pageNode = portletDoc.SelectSingleNode("//Page[@Name=" + SiteUserHelper.XPathLiteral(pageName) + "]");
            if (null == pageNode) return;

            // An existing Status becomes "Edited", while a missing one is created as "Drafted".
            if (pageNode.Attributes["Status"] != null) {
                pageNode.Attributes["Status"].Value = "Edited";
            } else {
                XmlAttribute xa = portletDoc.CreateAttribute("Status");
                xa.Value = "Drafted";
                pageNode.Attributes.Append(xa);
            }

            // There is one ToPublish entry per property name. A repeated change to the same
            // property updates its URL and UpdateDate instead of adding a second entry.
            XmlNode toPublishNode = pageNode.SelectSingleNode("ToPublish[@Name='" + propertyName + "']");
            if (null == toPublishNode) {
                toPublishNode = portletDoc.CreateNode(XmlNodeType.Element, "ToPublish", "");
                pageNode.AppendChild(toPublishNode);
            }

            if (toPublishNode.Attributes["Name"] == null) {
                XmlAttribute Name = portletDoc.CreateAttribute("Name");
                Name.Value = propertyName;
                toPublishNode.Attributes.Append(Name);
            } else
                toPublishNode.Attributes["Name"].Value = propertyName;

            if (toPublishNode.Attributes["URL"] == null) {
                XmlAttribute urlAttribute = portletDoc.CreateAttribute("URL");
                urlAttribute.Value = URLValue;
                toPublishNode.Attributes.Append(urlAttribute);
            } else {
                toPublishNode.Attributes["URL"].Value = URLValue;
            }
            if (toPublishNode.Attributes["UpdateDate"] == null) {
                XmlAttribute UpdateDate = portletDoc.CreateAttribute("UpdateDate");
                UpdateDate.Value = System.DateTime.Now.ToString("yyyy/MM/dd hh:mm:ss");
                toPublishNode.Attributes.Append(UpdateDate);
            } else {
                toPublishNode.Attributes["UpdateDate"].Value = System.DateTime.Now.ToString("yyyy/MM/dd hh:mm:ss");
            }
            // The site list is saved right away, independently of the save in
            // SavePortletAttribute.
            portletDoc.Save(configPath);

        } catch (Exception ex) {
        }

    }
    /// <summary>
    /// window.returnValue hands the refresh flag to the script that opened this window as a dialog,
    /// then the window closes itself.
    /// </summary>
    protected void CLoseButton_Click(object sender, System.EventArgs e)
    {
        string script = "";
        string isUpdate = "false";
        if (updatePortletPanel)
            isUpdate = "true";
        script = "<script language='javascript'>window.returnValue=" + isUpdate + ";window.close();</script> ";
        Response.Write(script);
    }
    protected void RemoveButton_Click(object sender, System.EventArgs e)
    {
        try {
            // Removal matches Name only, not Instance, and takes the first match. The site list is
            // tried first, then the page file. The page file is saved even when nothing was found
            // there.
            XmlNode portletNode = portletDoc.DocumentElement.SelectSingleNode("//Portlet[@Name=" + SiteUserHelper.XPathLiteral(portletName) + "]");
            if (portletNode != null) {
                portletNode.ParentNode.RemoveChild(portletNode);
                portletDoc.Save(configPath);
            } else {
                portletNode = pageDoc.DocumentElement.SelectSingleNode("//Portlet[@Name=" + SiteUserHelper.XPathLiteral(portletName) + "]");
                if (portletNode != null) {
                    portletNode.ParentNode.RemoveChild(portletNode);
                }
                pageDoc.Save(pagePath);
            }
            saveResult.Text = "Portlet has been removed ";
            string script = "<script language='javascript'>window.close();</script> ";
            Response.Write(script);
        } catch (Exception ex) {
            saveResult.Text = "Error:" + ex.Message;
        }

    }
    /// <summary>
    /// The table for the new selection is built in Page_Load, which reads the posted values; this
    /// handler only clears the old message.
    /// </summary>
    protected void PortletTypeList_SelectedIndexChanged(object sender, System.EventArgs e)
    {
        saveResult.Text = "";
    }
    protected void CategoryList_SelectedIndexChanged(object sender, System.EventArgs e)
    {
        saveResult.Text = "";
    }

    /// <summary>
    /// Returns the folder URL for a file by replacing "/Common/" according to the extension after
    /// the last dot; a name without a dot is compared as a whole. "a.png" turns "~/s/Common/" into
    /// "~/s/Images/" because the image test comes first. A URL without "/Common/" comes back
    /// unchanged, and an unknown extension keeps the default URL.
    /// </summary>
    private string GetContentDirectory(string defaultURL, string fileName)
    {
        string folderLocationURL = "";
        string fileSuffix = fileName.Substring(fileName.LastIndexOf(".") + 1);
        if (fileSuffix.ToLower() == "jpg"
            || fileSuffix.ToLower() == "gif"
            || fileSuffix.ToLower() == "bmp"
            || fileSuffix.ToLower() == "png"
            || fileSuffix.ToLower() == "jpeg"
            ) {
            folderLocationURL = defaultURL.Replace("/Common/", "/Images/");

        } else if (fileSuffix.ToLower() == "pdf"
            || fileSuffix.ToLower() == "doc"
            || fileSuffix.ToLower() == "xls"
            || fileSuffix.ToLower() == "ppt"
            || fileSuffix.ToLower() == "png"
            || fileSuffix.ToLower() == "flv"
            || fileSuffix.ToLower() == "txt"
            || fileSuffix.ToLower() == "xml"
            || fileSuffix.ToLower() == "xsl"
            || fileSuffix.ToLower() == "html"
            || fileSuffix.ToLower() == "htm"
            ) {
            folderLocationURL = defaultURL.Replace("/Common/", "/Documents/");
        } else if (fileSuffix.ToLower() == "js") {
            folderLocationURL = defaultURL.Replace("/Common/", "/Javascript/");
        } else if (fileSuffix.ToLower() == "css") {
            folderLocationURL = defaultURL.Replace("/Common/", "/Style/");
        } else if (fileSuffix.ToLower() == "php" || fileSuffix.ToLower() == "asp") {
            folderLocationURL = defaultURL.Replace("/Common/", "/ServerScript/");
        } else if (fileSuffix.ToLower() == "ascx") {
            folderLocationURL = defaultURL.Replace("/Common/", "/UserControl/");
        } else if (fileSuffix.ToLower() == "cs") {
            folderLocationURL = defaultURL.Replace("/Common/", "/Controllers/");
        } else if (fileSuffix.ToLower() == "cshtml" || fileSuffix.ToLower() == "aspx") {
            folderLocationURL = defaultURL.Replace("/Common/", "/Views/");
        } else {
            folderLocationURL = defaultURL;
        }
        string folderPath = Server.MapPath(folderLocationURL);

        // A missing folder is created. If creation fails, the error goes to saveResult, but the
        // URL is still returned.
        if (!System.IO.Directory.Exists(folderPath)) {
            try {
                System.IO.Directory.CreateDirectory(folderPath);
            } catch (Exception ex) {
                this.saveResult.Text = "Error:" + ex.Message + "<br>" + configPath;
                folderPath = "";
            }
        }
        return folderLocationURL;
    }
}
