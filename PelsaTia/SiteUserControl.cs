/*
 * Represents a site user as a portlet whose login, password, mail, role and active and valid flags
 * are properties tagged PortletEditable("Content", "true"). Login is virtual and all backing
 * fields except mail are protected, so derived controls can read them or override Login.
 * Child-control creation runs the base setup and then an empty RenderPortletControl, so this class
 * adds no markup of its own, and Render defers to the base.
 */
using System.Web;
using System.Web.UI;
using System.ComponentModel;
using System.Web.UI.WebControls;
using System.Drawing.Design;
using System.Web.UI.WebControls.WebParts;
using PelsaTia.CommonHelper;

namespace PelsaTia
{
    /// <summary>
    /// The hosting permission attributes demand at least Minimal ASP.NET hosting trust from callers
    /// and from any class that inherits this one.
    /// </summary>
    [DefaultProperty("Text")]
    [ToolboxData("<{0}:PortletPortletIncludeControl runat=server></{0}:PortletIncludeControl>")]
    [DefaultEvent("Submit")]
    [AspNetHostingPermission(System.Security.Permissions.SecurityAction.Demand, Level = AspNetHostingPermissionLevel.Minimal)]
    [AspNetHostingPermission(System.Security.Permissions.SecurityAction.InheritanceDemand, Level = AspNetHostingPermissionLevel.Minimal)]

    public class SiteUserControl : PortletWebControl
    {   //login name
        //-----    Editable portlet properites   ------
        protected string login = "";
        protected string password = "";
        /// <summary>
        /// Private, unlike the other backing fields, so subclasses reach it only through Mail.
        /// </summary>
        private string mail = "";
        protected string role = "";
        //the check value for active control
        protected string active;
        /// <summary>
        /// active and valid start null, while the text fields start empty.
        /// </summary>
        protected string valid;

        [PropertyDescription("user login name"),
         PortletEditable("Content", "true"),
         PortletControlType("multitext", "1")]
         
        public virtual string Login
        {
            get
            {
                return login;
            }
            set
            {
                login = value;
            }
        }
        

        [PortletControlType("multitext", "1"),
        PortletEditable("Content", "true"),
        PropertyDescription("login password")]
        public string Password
        {
          get
          {
            return password;
          }
          set
          {
            password = value;
          }
        }

        [PortletEditable("Content", "true"),
        PortletControlType("multitext", "1"),
        PropertyDescription("user mail address")]
        public string Mail
        {
          get
          {
            return mail;
          }
          set
          {
            mail = value;
          }
        }

        [PortletEditable("Content", "true"),
        PortletControlType("multitext", "1"),
        PropertyDescription("user role")]
        public string Role
        {
            get
            {
                return role;
            }
            set
            {
                role = value;
            }
        }

        /// <summary>
        /// Holds the text "true" or "false" picked from the dropdown; nothing here parses it.
        /// </summary>
        [PortletEditable("Content", "true"),
   PortletControlType("dropdownlist", "true|false"),
        PropertyDescription("user role")]
        public string Active
        {
            get
            {
                return active;
            }
            set
            {
                active = value;
            }
        } //true |false

        /// <summary>
        /// Same dropdown choice as Active, stored as text in valid.
        /// </summary>
        [PortletControlType("dropdownlist", "true|false")]
        [PropertyDescription("login valid flag")]
        [PortletEditable("Content", "true")]
        public string Valid
        {
            get { return valid; }
            set { valid = value; }
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            // RenderPortletControl has no body, so this step adds nothing after the base setup.
            RenderPortletControl();
        }
        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);
        }
        void RenderPortletControl()
        {
        }
    }
}
