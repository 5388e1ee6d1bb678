/*
 * Renders a site's page menu from Page elements in its XML file, with a second row of links to the
 * current page's child pages. Nothing happens at Load. At PreRender the control applies MenuAlign,
 * collects the Preview, EditAdmin, action and EditMode request values into adminParm, then calls
 * BindXmlData. BindXmlData loads the file named by SiteKey and adds to MenuContainer an li with a
 * link for each visible, non-template Page directly under a PageList, marking the one whose Name
 * equals the Page request value. The children of that page become links inside a span in
 * subMenuContainer, which is hidden afterwards when AllowSecondLevel is "false".
 */
using System;
using System.Data;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Xml;

using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.Caching;

using PelsaTia;

public class Navigation_MenuNavigation : System.Web.UI.UserControl
{
	private string _tabIndex="0";
	private DataSet panelDS;
	private string siteConfigPath;
    private string pageName;
	public System.Web.UI.WebControls.Label SelectPanel;
    private HtmlGenericControl subMenu;
    /// <summary>
    /// Admin query flags, each starting with '&amp;'; they are filled in PreRender before
    /// BindXmlData, so the top-level links carry them.
    /// </summary>
    private string adminParm="";

    protected HtmlGenericControl MenuContainer;
    protected Panel subMenuContainer;

    String menuAlign="";
    String allowSecondLevel="";
    /// <summary>
    /// Of the listed values, only center and right add a style; left or any other value keeps the
    /// default alignment.
    /// </summary>
    [PortletControlType("dropdownlist","left|center|right")]
    [PortletEditable("Display behavior", "true")]
    public string MenuAlign
    {
        get { return menuAlign; }
        set { menuAlign = value;}
    }

    /// <summary>
    /// Only "false", in any letter case, hides the child-page row; the empty default keeps it
    /// shown.
    /// </summary>
    [PortletControlType("dropdownlist","true|false")]
    [PortletEditable("Display behavior", "true")]
    public string AllowSecondLevel
    {
        get { return allowSecondLevel; }
        set { allowSecondLevel = value;}
    }


    protected void Page_Load(object sender, System.EventArgs e)
    {

    }



    private void BindXmlData()
    {

        string siteName="";

        XmlDocument siteDoc = new XmlDocument(); 

        // If SiteKey is absent, siteConfigPath stays null, Load throws, and the empty catch leaves
        // the menu with no items.
        if (this.Page.Request["SiteKey"] != null && this.Page.Request["SiteKey"].ToString()!="")
        {
            siteConfigPath = Server.MapPath(this.Page.Request["SiteKey"].ToString());
        }

        if (this.Page.Request["SiteName"] != null && this.Page.Request["SiteName"].ToString() != "")
        {
            siteName = Request["SiteName"].ToString();
        }


        string targetMenuList = ""; 
        int count=0; 

        try
        {


            siteDoc.Load(siteConfigPath); 

            XmlNodeList menuNodeList=siteDoc.SelectNodes("//PageList/Page");


                    string uUrl = this.Parent.Page.Request.RawUrl;
                    string ToPath="";
                    if (uUrl.IndexOf("?") == -1)  // is  query string is not there 
                    {
                        ToPath = this.Parent.Page.Request.RawUrl;
                    }
                    else
                    {
                        int initPos = uUrl.IndexOf("?");
                        ToPath = uUrl.Substring(0, initPos);
                    }


                    // If SiteURL is absent this call throws, and the catch below leaves the menu
                    // with no items.
                    ToPath= Request["SiteURL"].ToString();


            // A parameterless HtmlGenericControl renders as a span; it holds the child-page links
            // as raw HTML.
            subMenu =new HtmlGenericControl();
            subMenu.InnerHtml="";

            for (int i = 0; i < menuNodeList.Count; i++)
            {
                HtmlGenericControl menuItem= new HtmlGenericControl("li"); 

                HyperLink uTab=new HyperLink(); 

                menuItem.Attributes.Add("class", "menuItem"); 

                // Visible and Template must both exist on each Page; if one is missing, reading
                // Value throws, the catch ends the loop, and only the items added before that page
                // remain.
                if (menuNodeList[i].Attributes.GetNamedItem("Visible").Value.ToString().ToLower() != "false" && menuNodeList[i].Attributes.GetNamedItem("Template").Value.ToString().ToLower() != "true")
                {

                   uTab.Text=menuNodeList[i].Attributes.GetNamedItem("Title").Value.ToString();
                  
                   if (menuNodeList[i].Attributes.GetNamedItem("PageURL") == null
                        || menuNodeList[i].Attributes.GetNamedItem("PageURL").Value == "")
                   {
						// A non-empty PageURL replaces Name as the path part; e.g. SiteName "demo"
						// and Name "home" give "~/demo/home", resolved against the application
						// root.
						uTab.NavigateUrl = "~/" + siteName + "/" + menuNodeList[i].Attributes.GetNamedItem("Name").Value;

						uTab.NavigateUrl = ResolveUrl(uTab.NavigateUrl);


                    }
                    else
                    {
						uTab.NavigateUrl = "~/" + siteName + "/" + menuNodeList[i].Attributes.GetNamedItem("PageURL").Value;

						uTab.NavigateUrl = ResolveUrl(uTab.NavigateUrl);

                    }

                    // adminParm starts with '&', so "?Navigate=true" opens the query, e.g.
                    // "?Navigate=true&Preview=true&EditAdmin=true"; the child-page links do not
                    // get these flags.
                    if (adminParm != "")
                    {
                        uTab.NavigateUrl = uTab.NavigateUrl + "?Navigate=true" + adminParm; 
                    }


                    menuItem.Controls.Add(uTab);
                    MenuContainer.Controls.Add(menuItem);

                    // Setting class again replaces the "menuItem" value set above, so only the
                    // current page gets "selectedItem".
                    if (menuNodeList[i].Attributes.GetNamedItem("Name").Value == Request["Page"])
                    {                        
                        menuItem.Attributes.Add("class", "selectedItem"); 
                    }
                    else
                    {
                        menuItem.Attributes.Add("class", "menuItem"); 
                    }



                    // Child pages are listed only under the top-level page being viewed; if the
                    // current page is itself a child, no top-level Page matches and the row stays
                    // empty.
                    if (menuNodeList[i].Attributes.GetNamedItem("Name").Value.ToString() == Request["Page"])
                    {
                        //if this is the sub menu , need to populate it 
                        

                        XmlNodeList subNodeList = menuNodeList[i].SelectNodes("Page");

                        for (int j = 0; j < subNodeList.Count; j++)
                        {
                                                 
                            string inputFullPath=siteConfigPath;

                            string subMenuLink=""; 

                            if (subNodeList[j].Attributes.GetNamedItem("PageURL") == null
                                || subNodeList[j].Attributes.GetNamedItem("PageURL").Value == "")
                                subMenuLink = "<a href='" + HttpUtility.HtmlEncode(this.ResolveUrl("~/" + siteName + "/" + subNodeList[j].Attributes.GetNamedItem("Name").Value.ToString())) + "'";
                            else
                                subMenuLink = "<a href='" + HttpUtility.HtmlEncode(this.ResolveUrl("~/" + siteName + "/" + subNodeList[j].Attributes.GetNamedItem("PageURL").Value.ToString())) + "'";
                            
                            if (Request["Page"] != null)
                                pageName = Request["Page"].ToString();

                            if (pageName == subNodeList[j].Attributes.GetNamedItem("Name").Value.ToString())
                                subMenuLink = subMenuLink + " class='TabSelected'>" + subNodeList[j].Attributes.GetNamedItem("Title").Value.ToString() + "</a>";
                            else
                                subMenuLink = subMenuLink + " class='TabA'>" + subNodeList[j].Attributes.GetNamedItem("Title").Value.ToString() + "</a>"; 

                            targetMenuList=targetMenuList + subMenuLink ;
                            // A separator goes between links but not after the last, so three
                            // children render as "a | b | c".
                            if (j != (subNodeList.Count - 1))
                                targetMenuList = targetMenuList + " &nbsp;&nbsp;| &nbsp;&nbsp;";
                            
                        }
                        subMenu.InnerHtml =targetMenuList;
                    }

                    count++;
                }

            
            } //end for 


            // The span is added even when empty, so subMenuContainer always holds one child after
            // a successful bind.
            subMenu.Attributes.Add("class", "subTabMenu"); 
                   subMenuContainer.Controls.Add(subMenu);
            


        }
        catch (System.Exception e1)
        {
        }

        
    }

    private void TabDataList_ItemDataBound(object sender, System.Web.UI.WebControls.DataListItemEventArgs e)
    {
        if (e.Item.ItemType == ListItemType.Separator)
            return;
    }

    #region Web Form Designer generated code
    /// <summary>
    /// Wires the Load and PreRender handlers before the base OnInit runs.
    /// </summary>
    override protected void OnInit(EventArgs e)
    {
        //
        // CODEGEN: This call is required by the ASP.NET Web Form Designer.
        //
        InitializeComponent();
        base.OnInit(e);
    }
	
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        this.Load += new System.EventHandler(this.Page_Load);
        this.PreRender+=new EventHandler(frmTabMenu_PreRender);
    }
    #endregion

    /// <summary>
    /// Runs on every request; adminParm starts empty because a new control instance is created for
    /// each request.
    /// </summary>
    private void frmTabMenu_PreRender(object sender, EventArgs e)
    {
                  

            if(MenuAlign=="center")
                MenuContainer.Style.Add("text-align","center");
            if(MenuAlign=="right")
                MenuContainer.Style.Add("text-align","right");

                        
            if (Request["Preview"] != null && Request["Preview"].ToString()!="" )
                adminParm = adminParm  + "&Preview=" + Request["Preview"].ToString();
               if (Request["EditAdmin"] != null && Request["EditAdmin"].ToString()!="" )
                adminParm = adminParm  + "&EditAdmin=" + Request["EditAdmin"].ToString();
            if (Request["action"] != null && Request["action"].ToString().Trim() != "")
                adminParm = adminParm + "&action=" + Request["action"].ToString(); 

            if (Request["EditMode"] != null && Request["EditMode"].ToString() != "") 
                adminParm = adminParm  + "&EditMode=" + Request["EditMode"].ToString();


            BindXmlData();
            // Applied after binding, so the child-page links are built but not rendered.
            if (allowSecondLevel.ToLower() == "false")
            {
                subMenuContainer.Visible = false;

            }

            



    }
}
