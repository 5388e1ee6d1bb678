/*
 * Site-list actions chosen by ActionMode, all working on the XML site list named by the
 * SitesListURL app setting. "copy" remembers a site name, "delete" marks a site as deleted, and
 * "paste" clones the remembered site. Copy stores the name in Session["CurrentSelectedSite"],
 * which paste reads, so a copy must come before a paste in the same session. Delete and paste
 * reply with an application-relative edit URL wrapped in CDATA. That reply is written only when
 * Mode is xml; otherwise the page renders normally and PageResult is discarded.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Xml;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using PelsaTia.CommonHelper;


public partial class Component_SiteListService : System.Web.UI.Page
{
    private String result = "";
    private String view = "";
    private String site = "";
    private String action = "";
    private String page = "";
    private String siteRootPath = "";
    /// <summary>
    /// The XML fragment for the current action; it stays empty for an unknown or missing
    /// ActionMode.
    /// </summary>
    private String PageResult = "";
    /// <summary>
    /// Shared by DeleteSelectedSite and PasteSelectedSite; Render creates it before either is
    /// called.
    /// </summary>
    private XmlDocument portletDoc;
    private String siteListURL = "";
    /// <summary>
    /// Stays empty when SitesListURL is not configured, so the Load calls in both helpers throw and
    /// their catch blocks take over.
    /// </summary>
    private String siteListPath = "";
    protected void Page_Load(object sender, EventArgs e)
    {
       
    }
    protected override void Render(System.Web.UI.HtmlTextWriter writer)
    {
        ///////////////////////////////////////////////////////////////////
        /// Get Request from Client
        ///////////////////////////////////////////////////////////////////
        if (Request["PreviewSiteKey"] != null && Request["PreviewSiteKey"].ToString() != "")
        {
            site = Request["PreviewSiteKey"].ToString();
            view = Server.MapPath(Request["PreviewViewConfig"].ToString());
            siteRootPath = Server.MapPath(Request["PreviewSiteRootURL"].ToString());
        }
        else if (Request["SiteKey"] != null && Request["SiteKey"].ToString() != "")
        {
            site = Request["SiteKey"].ToString();
            view = Server.MapPath(Request["ViewConfig"].ToString());
            siteRootPath = Server.MapPath(Request["SiteRootURL"].ToString());
        }
        if (Request["ActionMode"] != null)
        {
            action = Request["ActionMode"].ToString();
        }
        if (Request["PageName"] != null)
        {
            page = Request["PageName"].ToString();
        }
        if (ConfigurationManager.AppSettings["SitesListURL"] != null)
        {
            siteListURL = ConfigurationManager.AppSettings["SitesListURL"].ToString();
            siteListPath = Server.MapPath(siteListURL);
        }
        portletDoc = new System.Xml.XmlDocument();
        if (action == "copy")
        {
            // Copy only records the name. No file or list entry is touched until a later paste.
            Session["CurrentSelectedSite"] = page;
            // The name comes from the request, so it is HTML-encoded before being echoed.
            PageResult = "<div>" + HttpUtility.HtmlEncode(page) + "</div>";
        
        }
        else if (action == "delete")
        {
            // DeleteSelectedSite hands back the given name unless the site forbids deletion. The
            // URL is therefore built even when the site was not found or the save failed.
            page = DeleteSelectedSite( page);
            String destURL = "";
            if (page != "")
            {
                if (Request["EditMode"] != null)
                {
                    // Example: SiteName=Main, page=Shop and EditMode=2 give
                    // "~/Main/Shop?Preview=true&TabSelect=3&EditAdmin=true&EditMode=2&action=2"
                    // before ResolveUrl. Without EditMode, the request's action parameter fills
                    // both slots.
                    destURL = "~/" + Request["SiteName"].ToString() + "/" + page + "?Preview=true&TabSelect=3&EditAdmin=true&EditMode=" + Request["EditMode"].ToString() + "&action=" + Request["EditMode"].ToString();
                }
                else
                {
                    destURL = "~/" + Request["SiteName"].ToString() + "/" + page + "?Preview=true&TabSelect=3&EditAdmin=true&EditMode=" + Request["action"].ToString() + "&action=" + Request["action"].ToString();
                }
                destURL = ResolveUrl(destURL);
            }
            else
            {
                destURL = "";
            }
            // Any "]]>" in the URL is split across two CDATA sections so the section cannot close
            // early, e.g. "a]]>b" becomes "a]]]]><![CDATA[>b".
            PageResult = "<div><![CDATA[" + destURL.Replace("]]>", "]]]]><![CDATA[>") + "]]></div>";
        }
        else if (action == "paste")
        {

            // Paste returns the clone's name, or "" when nothing was copied or any step failed. An
            // empty name yields an empty CDATA section.
            page = PasteSelectedSite(page);
            String destURL = "";
            if (page != "")
            {
                if (Request["EditMode"] != null)
                {
                    destURL = "~/" + Request["SiteName"].ToString() + "/" + page + "?Preview=true&TabSelect=3&EditAdmin=true&EditMode=" + Request["EditMode"].ToString() + "&action=" + Request["EditMode"].ToString();
                }
                else
                {
                    destURL = "~/" + Request["SiteName"].ToString() + "/" + page + "?Preview=true&TabSelect=3&EditAdmin=true&EditMode=" + Request["action"].ToString() + "&action=" + Request["action"].ToString();
                }
                destURL = ResolveUrl(destURL);
            }
            else
            {
                destURL = "";
            }
            PageResult = "<div><![CDATA[" + destURL.Replace("]]>", "]]]]><![CDATA[>") + "]]></div>";
        }

        // Mode is compared case-insensitively, so "XML" also selects the XML reply.
        if (Request["Mode"] != null && Request["Mode"].ToString().ToLower() == "xml")
        {
            
            result = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>";
            result = result + PageResult;
            Response.ContentType = "text/xml";
            writer.Write(result);

        }
        else
        {
            base.Render(writer);
        }

        

    }
    /// <summary>
    /// A soft delete: the Site element stays in the list and gets Status="Deleted". A site whose
    /// AllowDelete is "false" in any letter case returns "" and the file is not saved. A missing
    /// site, or an exception while loading or saving, still returns the given name.
    /// </summary>
    private String DeleteSelectedSite(String targetSiteName)
    {
       
        try
        {
             portletDoc.Load(siteListPath);
             // The name goes through SiteUserHelper.XPathLiteral instead of being pasted between
             // quotes in the XPath.
             XmlNode selectSite = portletDoc.SelectSingleNode("//Site[@Name=" + SiteUserHelper.XPathLiteral(targetSiteName) + "]");
             if (selectSite != null)
             {
                 if (selectSite.Attributes["AllowDelete"] != null && selectSite.Attributes["AllowDelete"].Value.ToLower() == "false")
                 {
                     return "";
                 }
                 if (selectSite.Attributes["Status"] != null)
                 {
                     selectSite.Attributes["Status"].Value = "Deleted";
                 }
                 else
                 {
                     XmlAttribute statusAtt = portletDoc.CreateAttribute("Status");
                     statusAtt.Value = "Deleted";
                     selectSite.Attributes.Append(statusAtt);
                 }

                 portletDoc.Save(siteListPath);
             }
        }
        catch (Exception ex)
        {
          

        }

        
        return targetSiteName;
    }
    /// <summary>
    /// Clones the remembered source site's element and inserts it right after the target site. It
    /// then copies the site's files and saves the list only after that copy returns. It returns the
    /// clone's name, or "" when the session holds no source, either site is missing, or any step
    /// throws. When a step throws, the list file is not saved.
    /// </summary>
    private String PasteSelectedSite(String targetSiteName)
    {
     
        String cloneSiteName = "";
        String sourceSiteName = "";
        try
        {
            if (Session["CurrentSelectedSite"] != null)
            {
                sourceSiteName = Session["CurrentSelectedSite"].ToString();
                portletDoc.Load(siteListPath);
                XmlNode selectSite = portletDoc.SelectSingleNode("//Site[@Name=" + SiteUserHelper.XPathLiteral(sourceSiteName) + "]");
                XmlNode TargetSelectSite = portletDoc.SelectSingleNode("//Site[@Name=" + SiteUserHelper.XPathLiteral(targetSiteName) + "]");
                if (selectSite != null && TargetSelectSite != null)
                {
                    // clone a new site element
                    XmlNode targetSite = selectSite.CloneNode(false);
                    // Example: source "Shop" gives "ShopClone". Pasting it again produces the same
                    // name, which is why an existing clone is looked up below. The Name, Key and
                    // Configuration attributes must exist, or the resulting exception makes the
                    // method return "".
                    cloneSiteName = selectSite.Attributes["Name"].Value + "Clone";
                    targetSite.Attributes["Name"].Value = cloneSiteName;
                    targetSite.Attributes["Key"].Value = System.Guid.NewGuid().ToString();
                    // Only the site name wrapped in slashes is rewritten, e.g.
                    // "~/S/Shop/site.config" becomes "~/S/ShopClone/site.config".
                    targetSite.Attributes["Configuration"].Value = selectSite.Attributes["Configuration"].Value.Replace("/" + sourceSiteName + "/", "/" + cloneSiteName + "/");
                    if (targetSite.Attributes["Status"] != null)
                    {
                        targetSite.Attributes["Status"].Value = "Added";
                    }
                    else
                    {
                        XmlAttribute statusAtt = portletDoc.CreateAttribute("Status");
                        statusAtt.Value = "Added";
                        targetSite.Attributes.Append(statusAtt);
                    }
                    
                    // If the new site element exist, then to remove it
                    XmlNode existSite = portletDoc.SelectSingleNode("//Site[@Name=" + SiteUserHelper.XPathLiteral(cloneSiteName) + "]");
                    if (existSite != null)
                    {
                        TargetSelectSite.ParentNode.InsertAfter(targetSite, TargetSelectSite);
                        existSite.ParentNode.RemoveChild(existSite);
                    }
                    else
                    {
                        TargetSelectSite.ParentNode.InsertAfter(targetSite, TargetSelectSite);
                    }

                    
                    //Copy all related page files
                    String siteRootURL= ConfigurationManager.AppSettings["SitesRootURL"].ToString();
                    // The target root is SitesRootURL plus the clone name. The source root is the
                    // Configuration path cut at its last "/", i.e. the configuration file's
                    // folder.
                    String targetSiteRootPath = Server.MapPath(siteRootURL+cloneSiteName);
                    String sourceSiteConfig=selectSite.Attributes["Configuration"].Value;
                    String sourceSiteRootPath = Server.MapPath(sourceSiteConfig.Substring(0,sourceSiteConfig.LastIndexOf("/")));
                    SitePublishHelper.CopyPortletSite(sourceSiteRootPath, targetSiteRootPath, sourceSiteName, cloneSiteName, true, false);

                    portletDoc.Save(siteListPath);
                }
            }

        }
        catch (Exception ex)
        {
            cloneSiteName = "";
           
        }

       
        return cloneSiteName;
    }
}
