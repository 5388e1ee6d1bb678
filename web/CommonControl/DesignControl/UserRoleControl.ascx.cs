/*
 * Shows every Role defined in the current site's config as a checkbox and pre-checks the roles
 * named by Allow children of a node supplied by the host page. Page_Load resolves the config path
 * from the PreviewSiteKey or SiteKey request value. On first load only, it fills the list and then
 * applies selectedNode, so SelectedRoleList must be set before Page_Load runs.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Xml;
using PelsaTia;
using PelsaTia.CommonHelper;

public partial class CommonControl_DesignControl_UserRoleControl: System.Web.UI.UserControl
{
    private string uSiteKey="";
    private string siteURL = "";
    private XmlNode selectedNode;
    protected System.Web.Profile.DefaultProfile Profile
    {
        get { return (System.Web.Profile.DefaultProfile)Context.Profile; }
    }
    protected System.Web.HttpApplication ApplicationInstance
    {
        get { return Context.ApplicationInstance; }
    }
    
    public CheckBoxList RoleSelectList
    {
        get { return UserRoleList; }
        
    }
    public XmlNode SelectedRoleList
    {
        set { selectedNode = value; }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        if (Request["PreviewSiteKey"] != null && Request["PreviewSiteKey"].ToString() != "")
        {
            // Request lookups ignore key case, so this spelling reads the same value the check
            // above tested.
            uSiteKey = Request["PreviewsiteKey"].ToString();
        }
        else if (Request["SiteKey"] != null && Request["SiteKey"].ToString() != "")
        {
            uSiteKey = Request["siteKey"].ToString();
        }

        // Keeps the folder part up to and including the last slash, e.g. "~/Sites/A/Site.config"
        // gives "~/Sites/A/". With no slash, LastIndexOf is -1 and the result is empty.
        siteURL = uSiteKey.Substring(0, uSiteKey.LastIndexOf("/") + 1);
        if (!IsPostBack)
        {
            BindRoleList();
            if(selectedNode!=null)
                BindSelectedRole(selectedNode);
        }
    }
    public void BindSelectedRole(XmlNode selectNode)
    {


        // Matching roles are only ever set to selected and no box is cleared, so earlier
        // selections stay. XPathLiteral quotes the role value for the Name test.
        for (int i = 0; i < UserRoleList.Items.Count; i++)
        {
            XmlNode allowNode = selectNode.SelectSingleNode("Allow[@Name=" + SiteUserHelper.XPathLiteral(UserRoleList.Items[i].Value) + "]");
            if (allowNode != null)
            {
                UserRoleList.Items[i].Selected = true;
            }
        }
    }
    private void BindRoleList()
    {
        XmlDocument siteDoc = new XmlDocument();
        siteDoc.Load(Server.MapPath(uSiteKey));
        XmlNodeList roleList = siteDoc.DocumentElement.SelectNodes("//Role");
        for (int i = 0; i < roleList.Count; i++)
        {
            ListItem li = new ListItem();
            // A Role element without a Name attribute throws a NullReferenceException here.
            li.Value = roleList[i].Attributes["Name"].Value;
            li.Text = "&nbsp;&nbsp;" +roleList[i].Attributes["Name"].Value;
            UserRoleList.Items.Add(li);
        }
    }
   
}
