/*
 * Lets an admin add, edit or mark as deleted the layout templates that a site's XML file stores as
 * LayoutTemplate elements. Page_Load finds the site XML from the PreviewSiteKey or SiteKey request
 * value, derives the site folder, the LayoutTemplate folder and a return URL, and on first load
 * BindForm fills the form from the template named by LayoutName. The create button dispatches on
 * the action request value. Add clones the first LayoutTemplate element and copies its .ascx file
 * into a new folder; edit rewrites the title and description; delete marks the element and removes
 * its control file. Each action reloads the XML, writes a Status attribute, saves the file and
 * shows a link back to the page being customized.
 */
using System;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Xml;
using System.IO; 

using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.Caching;


using PelsaTia;
using PelsaTia.CommonHelper;

public class CommonControl_NavigationControl_LayoutWizardControl : System.Web.UI.UserControl
{
    protected System.Web.UI.WebControls.TextBox LayoutName;
    protected System.Web.UI.WebControls.TextBox LayoutTitle;
    protected System.Web.UI.WebControls.TextBox URL;
    protected System.Web.UI.WebControls.FileUpload LayoutIcon;
    protected System.Web.UI.WebControls.TextBox Description;
    protected System.Web.UI.WebControls.Button CreateButton;
    protected System.Web.UI.WebControls.HyperLink NewSiteLink;
    protected System.Web.UI.WebControls.Label ErrorMsg;

    protected string siteURL = "";
    protected string uPageKey = "";
    protected string pageTitle = "";
    protected string pageDescription = "";

    public string uPageName = "";
    public string redirectURL = "";
    public string uSiteKey = "";

    

    /// <summary>
    /// Default layout folder built from the global sites root; Page_Load replaces it with the
    /// current site's LayoutTemplate folder before any button handler runs, because field
    /// initializers run before Page_Load.
    /// </summary>
    public string themeTopURL=  SyririoGlobal.sitesTopURL + "Default_Preview/LayoutTemplate/";

    protected void Page_Load(object sender, System.EventArgs e)
    {
        // Turns off server output caching and marks the response as already expired, so the form
        // always reflects the XML file as it is now.
        Response.Cache.SetNoServerCaching();
        Response.Expires = -1;

        // PreviewSiteKey wins over SiteKey; if neither is given, uSiteKey stays empty.
        if (Request["PreviewSiteKey"] != null && Request["PreviewSiteKey"].ToString()!="")
        {
            uSiteKey=Request["PreviewsiteKey"].ToString(); 
        }
        else if (Request["SiteKey"] != null && Request["SiteKey"].ToString() != "")
        {
            uSiteKey=Request["siteKey"].ToString(); 
        }
        SecurityHelper.MapPathInside(uSiteKey, SyririoGlobal.sitesTopURL); // the site key stays inside the sites folder

        // Keeps everything up to and including the last slash, e.g. "~/sites/demo/site.xml" gives
        // "~/sites/demo/" and the layout folder "~/sites/demo/LayoutTemplate/"; with no slash,
        // LastIndexOf returns -1 and the result is empty.
        siteURL=uSiteKey.Substring(0,uSiteKey.LastIndexOf("/")+1);
        themeTopURL = siteURL + "LayoutTemplate/";

        //page jus load first 
        uPageName=Request["Page"].ToString(); 

        if (Request["SiteURL"] != null)
        {
            // Base return URL; the action handlers later cut it at its last '?' and append their
            // own query.
            redirectURL=Request["SiteURL"].ToString()+ "?Target=&Page="+uPageName; 

        }
        // Binds only on the first request, so a postback does not overwrite what the user typed
        // into the boxes.
        if (!IsPostBack)
        {
            BindForm();
        }

    }

    /// <summary>
    /// With no LayoutName in the request, the form stays blank for a new template. Otherwise the
    /// boxes are filled from the first LayoutTemplate anywhere in the document with that Name. Name
    /// and URL are disabled because edit and delete find the element again by the name in the box.
    /// </summary>
    private void BindForm()
    {
        XmlDocument siteDoc = new XmlDocument();
        siteDoc.Load(Server.MapPath(uSiteKey));

        string layoutName="";
        if (Request["LayoutName"] != null)
            layoutName=Request["LayoutName"].ToString() ;
        else
            return; 

        XmlNode LayoutNode = siteDoc.DocumentElement.SelectSingleNode("//LayoutTemplate[@Name=" + SiteUserHelper.XPathLiteral(layoutName) + "]");

        if (LayoutNode != null)
        {
            // The element must carry Description, Title, Name and URL attributes; if one is
            // missing the indexer returns null and reading Value throws.
            Description.Text= LayoutNode.Attributes["Description"].Value;
            LayoutTitle.Text = LayoutNode.Attributes["Title"].Value;
            LayoutName.Text=LayoutNode.Attributes["Name"].Value;
            LayoutName.Enabled = false;

            URL.Text=LayoutNode.Attributes["URL"].Value;
            URL.Enabled = false;

        }

       
      

    }

    protected void CreateButton_Click(object sender, System.EventArgs e)
    {
        // The operation comes from the query string (addpage, editpage or deletepage), not from
        // the button; any other value falls through the switch and nothing happens.
        ProcessAction(Request["action"].ToString());

    }

    private void ProcessAction(string action)
    {
        switch (action)
        {
            case "addpage":
                AddNewTemlate();
                break;
            case "editpage":
                EditTemplate();
                break;
            case "deletepage":
                DeleteTemplate();
                break;

        }
    }

    /// <summary>
    /// Finds the template by the trimmed name box, overwrites Description and Title with trimmed
    /// input, sets Status to Edited and saves; if no element matches, nothing is saved and no
    /// message is shown.
    /// </summary>
    private void EditTemplate()
    {
        XmlDocument xmlDoc = new XmlDocument();
        xmlDoc.Load(Server.MapPath(uSiteKey));

        XmlNode layoutNode=xmlDoc.DocumentElement.SelectSingleNode("//LayoutTemplate[@Name=" + SiteUserHelper.XPathLiteral(LayoutName.Text.Trim()) + "]"); if (layoutNode!= null)
        {
            layoutNode.Attributes["Description"].Value = Description.Text.Trim();
            layoutNode.Attributes["Title"].Value = LayoutTitle.Text.Trim();

            // Status may be absent, so it is appended when missing and overwritten otherwise; add
            // and delete use the same pattern.
            if (layoutNode.Attributes["Status"] != null)
            {
                layoutNode.Attributes["Status"].Value = "Edited";
            }
            else
            {
                XmlAttribute uStatus = xmlDoc.CreateAttribute("Status");
                uStatus.Value = "Edited";
                layoutNode.Attributes.Append(uStatus);
               
            }

            xmlDoc.Save(Server.MapPath(uSiteKey));

            // E.g. "site.aspx?Target=&Page=home" becomes
            // "site.aspx?Page=home&action=customize&TabSelect=1"; if redirectURL has no '?',
            // because SiteURL was not sent, Substring gets -1 and throws.
            string redirctPageURL=redirectURL.Substring(0,redirectURL.LastIndexOf("?")) + "?Page=" + uPageName + "&action=customize&TabSelect=1"; 

            // The URL is HTML-encoded before it goes into the href attribute of the message.
            ErrorMsg.Text = "Layout template is updated  ! Please click <a href='" + HttpUtility.HtmlEncode(redirctPageURL) + "' target='_top' > here to visit </a>";




        }


        
    }

    /// <summary>
    /// Soft delete: the element stays in the XML with Status="Deleted" and only the control file on
    /// disk is removed.
    /// </summary>
    private void DeleteTemplate()
    {
        XmlDocument xmlDoc = new XmlDocument();
        xmlDoc.Load(Server.MapPath(uSiteKey));

        XmlNode layoutNode=xmlDoc.DocumentElement.SelectSingleNode("//LayoutTemplate[@Name=" + SiteUserHelper.XPathLiteral(LayoutName.Text.Trim()) + "]"); if (layoutNode!= null)
        {
           

            if (layoutNode.Attributes["Status"] != null)
            {
                layoutNode.Attributes["Status"].Value = "Deleted";
            }
            else
            {
                XmlAttribute uStatus = xmlDoc.CreateAttribute("Status");
                uStatus.Value = "Deleted";
                layoutNode.Attributes.Append(uStatus);
               
            }

            // The XML is saved before the control file is deleted, so if File.Delete throws, the
            // element is already marked Deleted.
            xmlDoc.Save(Server.MapPath(uSiteKey));
            //delete the control file 
            File.Delete(Server.MapPath(layoutNode.Attributes["URL"].Value));


            string redirctPageURL=redirectURL.Substring(0,redirectURL.LastIndexOf("?")) + "?Page=" + uPageName + "&action=customize&TabSelect=1"; 

            ErrorMsg.Text = "Layout template is deleted  ! Please click <a href='" + HttpUtility.HtmlEncode(redirctPageURL) + "' target='_top' > here to visit </a>";




        }


        
    }

    /// <summary>
    /// Requires a non-empty name and title, then works inside a try so any I/O or XML error becomes
    /// the message text.
    /// </summary>
    private void AddNewTemlate()
    {
        if (LayoutName.Text.Trim() == "")
        {
            ErrorMsg.Text = "Layout name is required !";
        }
        else if (LayoutTitle.Text.Trim() == "")
        {
            ErrorMsg.Text = "Layout title is required !";
        }
        else
        {

            XmlDocument xmlDoc = new XmlDocument();
            try
            {

                xmlDoc.Load(Server.MapPath(uSiteKey));

               // The first LayoutTemplate in the document is the source for the new one: its
               // attributes give the new element its shape, and its URL names the .ascx file to
               // copy. With no LayoutTemplate at all, nothing is added and no message is set.
               XmlNode themeNode=xmlDoc.DocumentElement.SelectSingleNode("//LayoutTemplate");

               // Duplicate names are rejected before anything touches the disk.
               if (xmlDoc.DocumentElement.SelectSingleNode("//LayoutTemplate[@Name=" + SiteUserHelper.XPathLiteral(LayoutName.Text.Trim()) + "]") != null)
               {
                   ErrorMsg.Text = "Layout name already exists !";
               }
               else if (themeNode != null)
               {
                   // Clone is a deep copy still owned by xmlDoc, so after editing it can be
                   // appended to the same document.
                   XmlNode layoutNode = themeNode.Clone();

                   layoutNode.Attributes["Name"].Value = LayoutName.Text.Trim();

                   layoutNode.Attributes["Title"].Value = LayoutTitle.Text.Trim();
                   layoutNode.Attributes["Description"].Value = Description.Text.Trim();


                   string layoutURL = ""; 

                    // E.g. name "Wide" with themeTopURL "~/sites/demo/LayoutTemplate/" gives the
                    // folder "~/sites/demo/LayoutTemplate/Wide/" and the control file
                    // "~/sites/demo/LayoutTemplate/Wide/Wide.ascx".
                    string layoutDirURL=themeTopURL+ LayoutName.Text.Trim() + "/" ;
                    // The folder built from user input is passed to MapPathInside with themeTopURL
                    // as the bound, and its returned physical path is used for the directory check
                    // and creation.
                    string layoutDirPath=SecurityHelper.MapPathInside(layoutDirURL, themeTopURL);
                    if (!Directory.Exists(layoutDirPath))
                    {
                        Directory.CreateDirectory(layoutDirPath);
                    }

                    layoutURL = layoutDirURL + LayoutName.Text.Trim() + ".ascx";

                   

                    layoutNode.Attributes["URL"].Value = layoutURL; 

                    XmlAttribute uStatus;
                    
                    // The clone copies Status from the source element when it has one; either way
                    // the new element ends up with Status="Added".
                    if (layoutNode.Attributes["Status"] != null)
                    {
                        layoutNode.Attributes["Status"].Value = "Added";
                    }
                    else
                    {
                        uStatus = xmlDoc.CreateAttribute("Status");
                        uStatus.Value = "Added";
                        layoutNode.Attributes.Append(uStatus);
                    }


                    //insert into theme list
                    themeNode.ParentNode.AppendChild(layoutNode);


                    // Physical target of the copy, resolved the same way as the folder above.
                    string targetPath = SecurityHelper.MapPathInside(layoutURL, themeTopURL);


                    // The copy runs before the save, so if it fails (e.g. File.Copy throws because
                    // the target file already exists), the appended element is never written to
                    // the XML file.
                    File.Copy(Server.MapPath(themeNode.Attributes["URL"].Value), targetPath);
                    xmlDoc.Save(Server.MapPath(uSiteKey));

                    // Sends the user to the page in preview, customize mode, where the new layout
                    // can be chosen.
                    string redirctPageURL=redirectURL.Substring(0,redirectURL.LastIndexOf("?")) + "?Page=" + uPageName + "&Preview=true&EditAdmin=true&EditMode=customize&action=customize";  

                    ErrorMsg.Text = "New Layout is created ! Please click <a href='" + HttpUtility.HtmlEncode(redirctPageURL) + "' target='_top' > here to visit </a>";

               }



            }
            catch (Exception ex)
            {
                // Any exception is reported through its message in the label instead of
                // propagating to the page.
                ErrorMsg.Text = ex.Message;
            }

        }

    }
   
}
