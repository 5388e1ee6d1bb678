/*
 * Fills the layout slots on its parent panel with portlets. RenderPortletLayout configures a
 * PortalPanel from the request's site key and this control's settings, then sets the parent's
 * background image. It then walks the parent's control tree with RenderPortletControl, which loads
 * portlets into each nested portlet-layout control it finds, numbered in discovery order, and
 * styles the enclosing table cell. All settings must be assigned before RenderPortletLayout runs,
 * and the parent must be a Panel.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.Profile;

using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

using PelsaTia;

public partial class CommonControl_DesignControl_PortletLayoutMaster : System.Web.UI.UserControl
{
    protected DefaultProfile Profile
    {
        get { return (DefaultProfile)Context.Profile; }
    }

    protected HttpApplication ApplicationInstance
    {
        get { return Context.ApplicationInstance; }
    }

    public string LayoutBack
    {
        get  { return layoutBK; }
        set { layoutBK = value; }
    }

    public string DefaultHeight
    {
        get { return defaultHeight; }
        set { defaultHeight = value; }
    }

    public string DefaultWidth
    {
        get { return defaultWidth; }
        set { defaultWidth = value; }
    }
    
    public string ViewName
    {
        get { return view; }
        set { view = value; }
    }

    public int CellPadding
    {
        get { return paddingWidth; }
        set { paddingWidth = value; }
    }
    
    public string BorderWidth
    {
        get { return borderWidth; }
        set { borderWidth = value; }
    }

    public string EditMode
    {
        get { return designMode; }
        set { designMode = value; }
    }

    public string DisableAutoDrop
    {
        get { return disableAutoDrop; }
        set { disableAutoDrop = value; }
    }

    public string UserSelectedPortletList
    {
        get { return selectedPortletList; }
        set { selectedPortletList = value; }
    }

    public string UserID
    {
        get { return userID; }
        set { userID = value; }
    }

    public string UserRole
    {
        get { return userRole; }
        set { userRole = value; }
    }

    protected void Page_Load(object sender, EventArgs e)
    {

    }

    private PortalPanel control;

    private string layoutBK = "~/Images/bk-layout.gif";

    /// <summary>
    /// Slot number passed to RenderPortletList. It is never reset, so a second RenderPortletLayout
    /// call on the same instance continues from where the first stopped.
    /// </summary>
    private int layoutIndex = 0;

    private string defaultHeight = "";

    private string defaultWidth = "";

    private int paddingWidth = 5;

    private string view = "";

    private string borderWidth = "1";

    private string designMode = "1";

    private string disableAutoDrop = "";

    private string selectedPortletList = "";

    private string userID = "";

    private string userRole = "";




    public void RenderPortletLayout()
    {
        control = new PortalPanel();

        // PreviewSiteKey wins over SiteKey. If both are absent or empty, SiteConfigurePath is left
        // unset.
        if (Page.Request["PreviewSiteKey"] != null && Page.Request["PreviewSiteKey"].ToString() != "")
           control.SiteConfigurePath = Page.Server.MapPath(Page.Request["PreviewSiteKey"].ToString());
        else if (Page.Request["SiteKey"] != null && Page.Request["SiteKey"].ToString() != "")
           control.SiteConfigurePath = Page.Server.MapPath(Page.Request["SiteKey"].ToString());

        control.PortletConfigurePath = view;

        control.UserID = userID;
        control.UserRole = userRole;
        // Starts empty. The value the PortalPanel fills in during rendering is read back once the
        // tree walk finishes.
        control.UserSelectedPortletList = "";

        control.WindowsState = designMode;
        control.PortletPage = "";

        ((Panel)this.Parent).BackImageUrl = layoutBK;
 
        RenderPortletControl(this.Parent, control); 

        selectedPortletList = control.UserSelectedPortletList;
    }

    public void RenderPortletControl(Control currentControl, PortalPanel container )
    {
        Control ctrl = null;

        ControlCollection ctrlControls = currentControl.Controls;
        for( int i =0; i < ctrlControls.Count; i++ )
        {
          Control childControl = ctrlControls[i];
          // Children are searched before the child itself is checked, so inner layouts are
          // numbered first. For a layout A that contains a layout B, B gets index 0 and A gets 1.
          if (childControl.Controls.Count != 0)
             RenderPortletControl(childControl, container);
        
          // Layout controls are recognised by the runtime type name of the compiled user control.
          if (childControl.GetType().Name == "commoncontrol_designcontrol_portletlayout_ascx")
          {
           
             // A non-empty designMode puts portlets in the PortletLayout element and can mark it
             // DisableTD. An empty one puts them in ControlContainer and hides PortletLayout.
             if (designMode != "" )
             {
               ctrl = ctrlControls[i].FindControl("PortletLayout");

               if (disableAutoDrop == "true")
               {
                 ((WebControl)ctrl).CssClass = "DisableTD";
               }
             }
             else
             {
               ctrl = ctrlControls[i].FindControl("ControlContainer");
               ctrlControls[i].FindControl("PortletLayout").Visible = false;
             }



             if (ctrl != null)
             {
                int loadPortletCount = 0;
                // Any exception from RenderPortletList is swallowed. The count then stays 0 and
                // layoutIndex does not advance.
                try
                {
                    // While a page template is being previewed, nothing is loaded and the slot
                    // index is not consumed.
                    if (Request["PreviewPageTemplateURL"] == null || Request["PreviewPageTemplateURL"].ToString() == "")
                    {
                        loadPortletCount = container.RenderPortletList(ctrl, layoutIndex);

                        layoutIndex++;
                    }
                }
                catch (Exception)
                {

                }

                // Border, size and padding are applied only when the grandparent is a TableCell.
                // That cell's parent is then cast to TableRow.
                if (ctrl.Parent.Parent.GetType().Name == "TableCell")
                {
                    TableCell ctrlTableCell = (TableCell)ctrl.Parent.Parent;

                    ctrlTableCell.BorderWidth = new Unit(borderWidth);
                    ctrlTableCell.BorderColor = Color.FromName("#336699");

                    ctrlTableCell.Height = new Unit(defaultHeight);
                    ctrlTableCell.Width = new Unit(defaultWidth);

                    // The padding is written as a bare number, for example 5 becomes "5", with no
                    // unit.
                    ctrlTableCell.Style.Add("padding", paddingWidth.ToString());

                    TableRow ctrlTableRow = (TableRow)ctrlTableCell.Parent;
                    ctrlTableRow.BorderWidth = new Unit(borderWidth);
                    ctrlTableRow.BorderColor = Color.FromName("#336699");
                }  

                // In view mode, a slot that loaded no portlets is hidden. In edit mode, empty
                // slots stay visible.
                if (designMode == "" && loadPortletCount == 0)
                {
                    ctrl.Visible = false;
                }

             }

          }
        }
    }
}
