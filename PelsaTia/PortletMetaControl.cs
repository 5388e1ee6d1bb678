/*
 * Portlet that, outside design mode, adds a title element and meta tags to the page head from its
 * editable properties. CreateChildControls runs the base first and then RenderPortletControl,
 * which appends one head control for each non-blank property. The order is title, Generator,
 * keywords, Description, googlebot, robots. Display always reports "false", while any value
 * assigned to it is stored in the base's visible field.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.Design;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Security.Permissions;

namespace PelsaTia
{
    /// <summary>
    /// Under code access security, callers and derived classes must hold at least Minimal ASP.NET
    /// hosting permission.
    /// </summary>
    [AspNetHostingPermission(SecurityAction.Demand, Level = AspNetHostingPermissionLevel.Minimal), AspNetHostingPermission(SecurityAction.InheritanceDemand, Level = AspNetHostingPermissionLevel.Minimal), DefaultProperty("Text"), ToolboxData("<{0}:PortletMetaControl runat=server></{0}:PortletMetaControl>")]
    [DefaultEvent("Submit")]
    public class PortletMetaControl : PortletWebControl
    {
        #region Control Members

        /// <summary>
        /// All fields start as empty strings, so an unset property adds no head element.
        /// Whitespace-only values are skipped too, because each is trimmed before the check.
        /// </summary>
        private string metaTitle = "";
        private string metaKeyword = "";
        private string clientMetaDesc = "";
        private string googlebot = "";
        private string metaGenerator = "";
        private string metaRobots = "";
        private string tagKeyword = "";

        [PortletEditable("Content", "true"),  PortletControlType("multitext", "1"), PropertyDescription("Title to display on browser title bar")]
        public string PageTitle
        {
            get
            {
                return metaTitle;
            }
            set
            {
                metaTitle = value;
            }
        }

        /// <summary>
        /// The text is written unchanged as the keywords content, so the commas stay exactly as
        /// entered.
        /// </summary>
        [PortletEditable("Content", "true"), PortletControlType("multitext", "1"), PropertyDescription("META Keywords that is seperated by comma eg portal,engineering")]
        public string MetaKeyword
        {
            get
            {
                return metaKeyword;
            }
            set
            {
                metaKeyword = value;
            }
        }

        [PortletEditable("Content", "true"), PortletControlType("multitext", "1"),  PropertyDescription("META Description")]
        public string MetaDescription
        {
            get
            {
                return clientMetaDesc;
            }
            set
            {
                clientMetaDesc = value;
            }
        }

        [PortletEditable("Content", "true"), PortletControlType("multitext", "1"), PropertyDescription("META google tag")]
        public string MetaGoogleBot
        {
            get
            {
                return googlebot;
            }
            set
            {
                googlebot = value;
            }
        }

        [PortletEditable("Content", "true"), PortletControlType("multitext", "1"),  PropertyDescription("META Generator")]
        public string MetaGenerator
        {
            get
            {
                return metaGenerator;
            }
            set
            {
                metaGenerator = value;
            }
        }

        /// <summary>
        /// Offers the four index/follow combinations; the chosen text is written unchanged as the
        /// robots content.
        /// </summary>
        [PortletEditable("Content", "true"), PortletControlType("dropdownlist", "index,follow|index,nofollow|noindex,follow|noindex,nofollow"), PropertyDescription("META Robots")]
        public string MetaRobots
        {
            get
            {
                return metaRobots;
            }
            set
            {
                metaRobots = value;
            }
        }

        /// <summary>
        /// The getter ignores what was set and always returns "false". The setter writes the base
        /// field visible rather than a field of this class.
        /// </summary>
        [PortletEditable("Basic", "true"), PortletControlType("dropdownlist", "true|false")]
        public override string Display
        {
            get
            {
                return "false";
            }
            set
            {
                visible = value;
            }
        }

        [PortletEditable("Content", "true"), PortletControlType("multitext", "1"), PropertyDescription("Tag keyword list seperated by comma")]
        public string TagCloud
        {
            get
            {
                return tagKeyword;
            }
            set
            {
                tagKeyword = value;
            }
        }
        #endregion
        protected HtmlGenericControl PortLetContentContainer;

        protected HtmlGenericControl ContentIFrame;

        /// <summary>
        /// The override method that will call when the CreateChildControls() method is called
        /// this method calls RenderPortletControl to render the Portlet control at runntime
        /// </summary>
        protected override void CreateChildControls()
        {
            // RenderPortletControl changes only Page.Header, not this control's own children.
            base.CreateChildControls();
            RenderPortletControl();
        }
        /// <summary>
        /// The override method that will call when the Render() method is called
        /// </summary>
        /// <param name="writer"></param>
        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);           
        }
        #region "Portlet Control methods"

        /// <summary>
        /// The main method to add the title and meta tags to the page header
        /// </summary>
        private void RenderPortletControl()
        {
            // A server-side head is required, because Page.Header is used without a null check.
            // Each new control is appended after whatever the head already contains.
            if (designMode != "true")
            {
                if (metaTitle.Trim() != "")
                {
                    // The element is created with the tag name "Title" and filled through
                    // InnerText, so the value is HTML-encoded when rendered.
                    HtmlGenericControl theTitle = new HtmlGenericControl("Title");
                    theTitle.InnerText = metaTitle;
                    this.Page.Header.Controls.Add(theTitle);
                }

                if (metaGenerator.Trim() != "")
                {
                    HtmlMeta generator = new HtmlMeta();
                    generator.Name = "Generator";
                    generator.Content = metaGenerator;
                    this.Page.Header.Controls.Add(generator);
                }

                if (metaKeyword.Trim() != "")
                {
                    // Example: a MetaKeyword value of portal,engineering renders as a meta element
                    // with name="keywords" and content="portal,engineering".
                    HtmlMeta keyword = new HtmlMeta();
                    keyword.Name = "keywords";
                    keyword.Content = metaKeyword;
                    this.Page.Header.Controls.Add(keyword);
                }

                if (clientMetaDesc.Trim() != "")
                {
                    // The name is written with a capital D, exactly as given here.
                    HtmlMeta metaDesc = new HtmlMeta();
                    metaDesc.Name = "Description";
                    metaDesc.Content = clientMetaDesc;
                    this.Page.Header.Controls.Add(metaDesc);
                }

                if (googlebot.Trim() != "")
                {
                    // Emitted under the name googlebot, with the property value as its content.
                    HtmlMeta googleBot = new HtmlMeta();
                    googleBot.Name = "googlebot";
                    googleBot.Content = googlebot;
                    this.Page.Header.Controls.Add(googleBot);
                }

                if (metaRobots.Trim() != "")
                {
                    HtmlMeta robot = new HtmlMeta();
                    robot.Name = "robots";
                    robot.Content = metaRobots;
                    this.Page.Header.Controls.Add(robot);
                }
            }     
        }
        #endregion
    }
}
