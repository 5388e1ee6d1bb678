/*
 * Base page for property editors that ends the response in PreInit unless the request has a
 * Referer whose host equals the requested host.
 */
using System;
using System.Web.UI;

namespace PelsaTia
{
    public class PropertyEditorPage:Page
    {
        public PropertyEditorPage()
        { 

        }
        protected override void OnPreInit(EventArgs e)
        {
            base.OnPreInit(e);
            if (Request.UrlReferrer == null)
            {
                Response.End();
            }
            else
            {
               if (Request.UrlReferrer.Host != Request.Url.Host)
                {
                     Response.End(); 
               }              
            }

        }
    }
}
