/*
 * Manages NuGet packages for a site through two HTML tables, one for the gallery and one for
 * installed packages. Page_Load resolves the site key and loads that site's configuration. It then
 * maps the package list file and the package source file to physical paths. On the first request
 * it fills the source dropdown and then the gallery table. On every request it rebuilds the
 * installed table. Both tables are assembled as strings and written into container InnerHtml. The
 * search button rebuilds the gallery with the typed keyword and switches the tab view.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml;
using PelsaTia;
using PelsaTia.CommonHelper;
using NuGet;


public partial class DesignControl_NuGetAdmin : System.Web.UI.UserControl
{
    /// <summary>
    /// This is read when the control is constructed. If the SitesRootURL app setting is missing,
    /// ToString throws and the control cannot be created.
    /// </summary>
    private string portalRoot = ConfigurationManager.AppSettings["SitesRootURL"].ToString();
    private string defaultSiteConfig = "Site.config";
    private string templateSiteName = "Template";
    private string templateStieLocation = "";
    private string siteListURL = "";
    private string packageSourcePath = "";
    private string packageConfigFile = "";

    private string uSiteKey = "";
    private bool allowAdmin = false;

    private XmlDocument portletDoc;



    protected System.Web.Profile.DefaultProfile Profile
    {
        get
        {
            return (System.Web.Profile.DefaultProfile)Context.Profile;
        }
    }

    protected HttpApplication ApplicationInstance
    {
        get { return Context.ApplicationInstance; }
    }




    [PortletEditable("Display behavior", "true")]
    [PortletValueRequired("true")]
    public string TemplateSiteLURL
    {
        get { return templateStieLocation; }
        set { templateStieLocation = value; }
    }
    [PortletEditable("Display behavior", "true")]
    [PortletValueRequired("true")]
    public string PortalSiteRoot
    {
        get { return portalRoot; }
        set { portalRoot = value; }
    }
    [PortletEditable("Display behavior", "true")]
    [PortletValueRequired("true")]
    public string SiteConfigName
    {
        get { return defaultSiteConfig; }
        set { defaultSiteConfig = value; }
    }
    protected void Page_Load(object sender, EventArgs e)
    {

        // PreviewSiteKey is used only when it maps to an existing file. Otherwise SiteKey is used.
        // If neither applies, uSiteKey stays empty, and the configuration loaded below comes from
        // whatever that maps to.
        if (Request["PreviewSiteKey"] != null && Request["PreviewSiteKey"].ToString() != "" && File.Exists(Server.MapPath(Request["PreviewSiteKey"].ToString())))
        {
            uSiteKey = Request["PreviewsiteKey"].ToString();
        }
        else if (Request["SiteKey"] != null && Request["SiteKey"].ToString() != "")
        {
            uSiteKey = Request["siteKey"].ToString();
        }
        portletDoc = new System.Xml.XmlDocument();
        portletDoc.Load(Server.MapPath(uSiteKey));
        string userId = SiteUserHelper.GetUserID(Context);
        allowAdmin = SiteUserHelper.AllowSiteAdmin(portletDoc, uSiteKey, userId, Request.UserHostAddress);
        // Both paths come from shared global settings. The gallery and source methods below rely
        // on them being set before they run.
        packageConfigFile = Server.MapPath(SyririoGlobal.packageListURL);
        packageSourcePath = Server.MapPath(SyririoGlobal.packageSourceURL);
        if (!IsPostBack)
        {
            // Sources are bound first because the gallery query reads the dropdown's selected
            // value.
            BindSourceList();
            BindGalleryList();
        }
        // This runs on postbacks too, so the installed table always shows the current local state
        // after any button event.
        BindInstalledList();
    }

    private void BindGalleryList()
    {
        try
        {
            System.Xml.XmlDocument packageDoc = new System.Xml.XmlDocument();
            // If the package list file is missing, the document stays empty. Every lookup in it
            // then returns null, and no package counts as listed.
            if (File.Exists(packageConfigFile))
                packageDoc.Load(packageConfigFile);

            string source = "";
            // An empty selection passes an empty source string to the client.
            if (PackageList.SelectedValue != "")
                source = PackageList.SelectedValue;

            string keywords = keyword.Text;
            NuGetWebClient webClient = new NuGetWebClient(source);
            int count = 0;
            NuGetWebClient.View view = NuGetWebClient.View.NuGetOrgWithLocal;
            string tableString = "";
            tableString += "<table id='UpfradeTable' class='SiteWizard' cellspacing='1' cellpadding='3'>    \r\n" +
                    "                    <thead> \r\n" +
                    "                    <tr style='height:20px;font-weight:bold;'>\r\n" +
                    "                    <th width='150' valign='middle'>&nbsp;Name</th>\r\n" +
                    "                    <th width='400' valign='middle'>&nbsp;Description</th>\r\n" +
                    "                    <th width='100' valign='middle'>&nbsp;Action</th>\r\n" +
                    "                    <th width='100' valign='middle'>&nbsp;Status</th>\r\n" +
                    "                    <th width='100' valign='middle'>&nbsp;Version</th>\r\n" +
                    "                    </tr></thead><tbody>";
            string packageName = "";
            foreach (IPackage package in webClient.GetPackageList(view, keywords, out count, true))
            {
                try
                {
                    // Any package whose Id contains this text, in any letter case, is left out of
                    // the table.
                    if (package.Id.ToLower().Contains("alvilor"))
                    {
                        continue;
                    }
                    // This looks for a package list entry with the same id and the same version.
                    System.Xml.XmlNode packageConfigNode = packageDoc.SelectSingleNode("//package[@id='" + package.Id + "' and @version='" + package.Version.ToString() + "']");


                    tableString += "<tr style='border-bottom:1px solid #999999;'>";
                    // A blank or null Title falls back to the package Id.
                    if ((package.Title ?? "").Trim() != "")
                        packageName = package.Title;
                    else
                        packageName = package.Id.ToString();
                    // The name, the project URL and the description are HTML-encoded before they
                    // go into the markup.
                    tableString += "<td style='height:45px;'>" + System.Web.HttpUtility.HtmlEncode(packageName) + "<br><br><a href='" + System.Web.HttpUtility.HtmlEncode(package.ProjectUrl) + "' style='text-decoration:none;color:#4C1686;'target='_new'>" + System.Web.HttpUtility.HtmlEncode(package.ProjectUrl) + "</a><br><br></td>";
                    tableString += "<td>" + System.Web.HttpUtility.HtmlEncode(package.Description) + "</td>";
                    string packageStatus = "Installed";
                    string buttonClass = "Install";
                    string buttonValue = "Install";
                    #region check status
                    // A package is shown as installed if the client reports it installed or if the
                    // list holds this exact id and version. The button then offers Uninstall.
                    if (webClient.IsPackageInstalled(package) || packageConfigNode != null)
                    {
                        packageStatus = "Installed";
                        buttonClass = "RollbackEditor";
                        buttonValue = "Uninstall";
                    }
                    else
                    {
                        var local = webClient.GetInstalledPackage(package.Id);
                        packageConfigNode = packageDoc.SelectSingleNode("//package[@id='" + package.Id + "']");
                        // An update is offered when the local copy's version differs, or when the
                        // list holds the same id under another version. For example, list entry X
                        // 1.0 against gallery X 2.0 shows "New version".
                        if ((local != null && package.Version != local.Version) || (packageConfigNode != null && packageConfigNode.Attributes["version"].Value != package.Version.ToString()))
                        {
                            packageStatus = "New version";
                            buttonClass = "UpdateEditor";
                            buttonValue = "Update";
                        }
                        else
                        {
                            // Nothing matched, so the status cell stays empty and the button
                            // offers Install.
                            packageStatus = "";
                            buttonClass = "DownloadEditor";
                            buttonValue = "Install";
                        }
                    }
                    #endregion
                    // The button carries the source, the package id and the version as attributes.
                    // The "_control" and "_status" suffixes give each row's button and status cell
                    // ids derived from the package id.
                    tableString += "<td style='text-align:center;' ><input type='button' source='" + source + "' id='" + package.Id + "_control" + "' version='" + package.Version + "' class='" + buttonClass + "' title='' value= '" + buttonValue + "' Editor='" + package.Id + "'></td>";
                    tableString += "<td style='color:#299152' id='" + package.Id + "_status" + "'>" + packageStatus + "</td>";

                    tableString += "<td >" + package.Version + "</td>";
                    tableString += "</tr>";
                }
                catch (Exception ex)
                { }
            }
            tableString += "</tbody></table>";
            this.listContainer.InnerHtml = tableString + "<br><br>";
        }catch(Exception e){}
    }
    private void BindSourceList()
    {
        // Unlike the table builders, this method has no try/catch, so a missing or malformed
        // source file fails the page load.
        XmlDocument packageDoc = new System.Xml.XmlDocument();

        packageDoc.Load(packageSourcePath);
        XmlNodeList nodeList = packageDoc.SelectNodes("//source");
        for (int i = 0; i < nodeList.Count; i++)
        {
            string value = "";
            // A source without a displayname becomes an item whose text and value are both empty.
            if (nodeList[i].Attributes["displayname"] != null)
                value = nodeList[i].Attributes["displayname"].Value;

            ListItem listItem = new ListItem();
            listItem.Text = value;
            listItem.Value = value;
            PackageList.Items.Add(listItem);
        }
    }

    private void BindInstalledList()
    {
        string source = "";
        if (PackageList.SelectedValue != "")
            source = PackageList.SelectedValue;

        // This client is built without a source and queried in the Local view with no keywords, so
        // the table lists only what is present locally.
        NuGetWebClient webClient = new NuGetWebClient();
        int count = 0;
        NuGetWebClient.View view = NuGetWebClient.View.Local;
        string tableString = "<table id='UpfradeTable' class='SiteWizard' cellspacing='1' cellpadding='3'>    \r\n" +
                    "                    <thead> \r\n" +
                    "                    <tr style='height:20px;font-weight:bold;'>\r\n" +
                    "                    <th width='150' valign='middle'>&nbsp;Name</th>\r\n" +
                    "                    <th width='400' valign='middle'>&nbsp;Description</th>\r\n" +
                    "                    <th width='100' valign='middle'>&nbsp;Action</th>\r\n" +
                    "                    <th width='100' valign='middle'>&nbsp;Status</th>\r\n" +
                    "                    <th width='100' valign='middle'>&nbsp;Version</th>\r\n" +
                    "                    </tr></thead><tbody>";
        try
        {
            string packageName = "";
            foreach (IPackage package in webClient.GetPackageList(view, "", out count, true))
            {
                try
                {
                    if (package.Id.ToLower().Contains("alvilor"))
                    {
                        continue;
                    }
                    tableString += "<tr style='border-bottom:1px solid #999999;'>";
                    if ((package.Title ?? "").Trim() != "")
                        packageName = package.Title;
                    else
                        packageName = package.Id.ToString();
                    tableString += "<td style='height:45px;'>" + System.Web.HttpUtility.HtmlEncode(packageName) + "<br><br><a href='" + System.Web.HttpUtility.HtmlEncode(package.ProjectUrl) + "' style='text-decoration:none;color:#4C1686;'target='_new'>" + System.Web.HttpUtility.HtmlEncode(package.ProjectUrl) + "</a><br><br></td>";
                    tableString += "<td>" + System.Web.HttpUtility.HtmlEncode(package.Description) + "</td>";
                    string packageStatus = "Installed";
                    string buttonClass = "Install";
                    string buttonValue = "Install";
                    #region check status
                    // Unlike the gallery, this check ignores the package list file and uses only
                    // the client's installed and local-version answers.
                    if (webClient.IsPackageInstalled(package))
                    {
                        packageStatus = "Installed";
                        buttonClass = "RollbackEditor";
                        buttonValue = "Uninstall";
                    }
                    else
                    {
                        var local =webClient.GetInstalledPackage(package.Id);
                        if (local !=null  && package.Version !=local.Version )
                        {
                            packageStatus = "New version";
                            buttonClass = "UpdateEditor";
                            buttonValue = "Update";
                        }else
                        {
                            packageStatus = "";
                            buttonClass = "DownloadEditor";
                            buttonValue = "Install";
                        }
                    }
                    #endregion
                    tableString += "<td style='text-align:center;' ><input type='button' id='" + package.Id + "_control" + "' version='" + package.Version + "' class='" + buttonClass + "' title='' value= '" + buttonValue + "' Editor='" + package.Id + "'></td>";
                    tableString += "<td style='color:#299152' id='" + package.Id + "_status" + "'>" + packageStatus + "</td>";

                    tableString += "<td >" + package.Version + "</td>";
                    tableString += "</tr>";
                }
                catch (Exception ex)
                { }
            }
            tableString += "</tbody></table>";
            // The finished table replaces the installed container's contents.
            this.InstalledDiv.InnerHtml = tableString + "<br><br>";
        }catch(Exception e){}
    }


    protected void SearchPackage_Click(object sender, EventArgs e)
    {
        // A blank or whitespace-only keyword leaves the gallery as it was and registers no script.
        if (keyword.Text.Trim() == "") return;
        BindGalleryList();
        string scriptStr = "";
        // After the postback, the client-side tabs are switched to index 1, the second tab.
        scriptStr = "$(function () { $('.tabs-container').tabs('select',1);  });";
        this.Page.ClientScript.RegisterStartupScript(this.GetType(), "tab", scriptStr, true);
    }
}
