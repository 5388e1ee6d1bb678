/*
 * Lets a portlet carry client-side script for click, focus, blur, mouse-over and mouse-out, each
 * stored as a string property tagged PortletEditable("Event", "true"). After the base control
 * creates its children, RenderPortletControl copies each non-blank script onto ContentPanel as the
 * matching on* HTML attribute, unless designMode is "true". Rendering and disposal are left to the
 * base class.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Drawing.Design;
using System.Web.UI.WebControls.WebParts;
using PelsaTia.CommonHelper;

namespace PelsaTia
{
    public class PortletEventBaseControlcs : PortletWebControl
    {
        /// <summary>
        /// Each handler starts empty, so an unset property adds no attribute; setting one to null
        /// makes its Trim check throw.
        /// </summary>
        private string clientClickEvent = "";
       private string clientFocusEvent = "";
       private string clientBlurEvent = "";
       private string clientMouseOverEvent = "";
       private string clientMouseOutEvent = "";


        [PortletControlType("multitext", "1"),
       PortletEditable("Event", "true")
       ]
        public string OnClick
        {
            get { return clientClickEvent; }
            set { clientClickEvent = value; }
        }

        [PortletControlType("multitext", "1"),
      PortletEditable("Event", "true")
      ]
        public string OnFocus
        {
            get { return clientFocusEvent; }
            set { clientFocusEvent = value; }
        }

        [PortletEditable("Event", "true"),
     PortletControlType("multitext", "1")
     ]
        public string OnBlur
        {
            get { return clientBlurEvent; }
            set { clientBlurEvent = value; }
        }

        [PortletControlType("multitext", "1"),
     PortletEditable("Event", "true")
     ]
        public string OnMouseOver
        {
            get { return clientMouseOverEvent; }
            set { clientMouseOverEvent = value; }
        }

        [PortletControlType("multitext", "1"),
     PortletEditable("Event", "true")
    ]
        public string OnMouseOut
        {
            get { return clientMouseOutEvent; }
            set { clientMouseOutEvent = value; }
        }
      
        protected override void CreateChildControls()
        {
            base.CreateChildControls();
           

            RenderPortletControl();
        }
        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);
        }

        #region IDisposable implementation
        /// <summary>
        /// Public Dispose method for clean up resource usage
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }
        #endregion

      
        void RenderPortletControl()
        {
            // designMode is compared as text, so only the exact value "true" suppresses the
            // handlers.
            if (designMode != "true")
            {
                // Whitespace-only scripts count as blank; other values are written unmodified,
                // without trimming.
                if (clientClickEvent.Trim() != "")
                {
                    ContentPanel.Attributes.Add("onclick", clientClickEvent);
                }
                if (clientFocusEvent.Trim() != "")
                {
                    ContentPanel.Attributes.Add("onfocus", clientFocusEvent);
                }
                if (clientBlurEvent.Trim() != "")
                {
                    ContentPanel.Attributes.Add("onblur", clientBlurEvent);
                }
                if (clientMouseOverEvent.Trim() != "")
                {
                    ContentPanel.Attributes.Add("onmouseover", clientMouseOverEvent);
                }
                if (clientMouseOutEvent.Trim() != "")
                {
                    ContentPanel.Attributes.Add("onmouseout", clientMouseOutEvent);
                }
            }
        }

    }
}
