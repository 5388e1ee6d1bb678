/*
 * Serves as a base user control for portlet layouts. It keeps layout settings such as the
 * background image, default size, cell padding, border width, view name and edit mode in protected
 * fields, each exposed through a public property. Its two virtual render hooks have empty bodies,
 * so a layout renders nothing until a derived class overrides them.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace PelsaTia
{
    public class LayoutUserControl : System.Web.UI.UserControl
    {
        #region property settings
        protected string defaultHeight = "";
        protected string layoutBK = "~/Images/bk-layout.gif";
        protected string defaultWidth = "";
        protected int paddingWidth = 5;
        protected string view = "";
        protected string borderWidth = "1";
        protected string designMode = "1"; //0 editpage;1 design
        protected string disableAutoDrop = "";
        protected string selectedPortletList = "";

        public string LayoutBack { get { return layoutBK; } set { layoutBK = value; } }
        public string DefaultHeight { get { return defaultHeight; } set { defaultHeight = value; } }
        public string DefaultWidth { get { return defaultWidth; } set { defaultWidth = value; } }
        public string ViewName { get { return view; } set { view = value; } }
        public int CellPadding { get { return paddingWidth; } set { paddingWidth = value; } }
        public string BorderWidth { get { return borderWidth; } set { borderWidth = value; } }
        public string EditMode { get { return designMode; } set { designMode = value; } }  //0 editpage;1 design
        public string DisableAutoDrop { get { return disableAutoDrop; } set { disableAutoDrop = value; } }
        /// <summary>
        /// Has no setter, so the list can be filled only through the protected field, for example
        /// by a derived layout.
        /// </summary>
        public string UserSelectedPortletList { get { return selectedPortletList; } }

        #endregion
       
        public virtual void RenderPortletLayout()
        { 
        
        }

        /// <summary>
        /// Receives one control and the PortalPanel that is to hold it; the base version does
        /// nothing.
        /// </summary>
        public virtual void RenderPortletControl(Control currentControl, PortalPanel container)
        {
        }
    }
}
