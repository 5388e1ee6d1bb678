/*
 * Lets an editor publish or revert selected preview pages and layouts. Page_Load reads site keys
 * and names from the query string and, outside client callbacks, sets up SitePageBrowser1 on the
 * preview configuration. The button handlers read the selections from both browsers and pass them,
 * with these values, to SitePublishHelper. They then send the top window back to the referring
 * page. OnLoadComplete disables both buttons when nothing is selected or changed.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using PelsaTia.CommonHelper;
using PelsaTia.Container;


	public partial class Component_SitePublishControl : PelsaTia.Container.EditorPage  ,  System.Web.SessionState.IRequiresSessionState
	{
		private string previewURL="";	
		private string previewSiteURL="";	
		private string prodSiteURL="";
		private string siteName="";
		private string previewSiteName="";
		private string selectedPageList="";
		private string selectedLayoutList="";	

		protected void Page_Load(object sender, EventArgs e)
		{


			if (Request["PreviewViewConfig"]!=null)
				{
					this.previewURL = Request["PreviewViewConfig"].ToString();
				}			
			
			if (Request["PreviewSiteKey"]!=null && Request["PreviewSiteKey"].ToString()!=null)
				{
					this.previewSiteURL = Request["PreviewSiteKey"].ToString();
				}			

			if (Request["SiteKey"]!=null && Request["SiteKey"].ToString()!=null)
				{
					this.prodSiteURL = Request["SiteKey"].ToString();
				}	
				
			if (Request["SiteName"]!=null && Request["SiteName"].ToString()!=null)
				{
					this.siteName = Request["SiteName"].ToString();
					// SiteName=Main gives previewSiteName Main_Preview, which is passed to both
					// helper calls.
					this.previewSiteName = siteName + "_Preview";
				}	
			
			this.InitJavascript();
			
			// Browser setup is skipped during client callbacks but still runs on postbacks.
			if (!IsCallback)
				{
					if (Request["SelectedPropertyValue"]!=null)
						{
							this.SitePageBrowser1.SelectedURL = Request["SelectedPropertyValue"].ToString();
						}
					
					// With a preview key, the browser reads the preview configuration, matches the
					// selection by the lowercase name key, and shows templates and checkboxes.
					if (Request["PreviewSiteKey"]!=null)
						{ 
							this.SitePageBrowser1.SelectedKey = "name";
							this.SitePageBrowser1.PreviwConfig = Request["PreviewSiteKey"].ToString();
							this.SitePageBrowser1.AllowTemplate= "true";
							this.SitePageBrowser1.AllowCheckbox = "true";
						}
				}
		}

        /// <summary>
        /// Runs after Load and after postback handlers such as PublishSite_Click, so the button
        /// state reflects the selections at the end of the request. Disabling requires both lists
        /// to be exactly "" (a null list does not count) and no changed nodes.
        /// </summary>
        protected override void OnLoadComplete(EventArgs e)
        {
            base.OnLoadComplete(e);

            this.selectedPageList =  this.SitePageBrowser1.SelectNodeList;
            this.selectedLayoutList =  this.SiteLayoutBrowser1.SelectNodeList;
						
			if ((this.selectedPageList=="") && (this.selectedLayoutList=="") && (this.SitePageBrowser1.SiteNodeChangedList==null || this.SitePageBrowser1.SiteNodeChangedList.Count==0))
					{
						this.PublishButton.Enabled = false;
						this.RevertButton.Enabled = false;
						this.PublishButton.CssClass =  "AdminDisbledButton";
						this.RevertButton.CssClass =  "AdminDisbledButton";
					}
		}
		
		protected void PublishSite_Click(object sender, EventArgs e)
		{
			
			this.selectedPageList =  this.SitePageBrowser1.SelectNodeList;
			this.selectedLayoutList =  this.SiteLayoutBrowser1.SelectNodeList;
			// copyRelatedPage.Checked is passed through as the last argument.
			PelsaTia.CommonHelper.SitePublishHelper.PublishSiteConfig(this.Page, this.prodSiteURL,this.previewSiteURL,this.siteName,this.previewSiteName,this.selectedPageList, this.selectedLayoutList , copyRelatedPage.Checked);
			
			// AbsolutePath drops the referrer's query string. The script sets window.top.location,
			// so the whole window navigates, not only this frame.
			string strRedirectUrl = Request.UrlReferrer.AbsolutePath;
			String retScript;
			retScript = "window.top.location='" + strRedirectUrl + "'";
			this.ClientScript.RegisterStartupScript(this.GetType(), "myredirect", retScript,true);
		}
		
		protected void PublishRevert_Click(object sender, EventArgs e)
		{
			this.selectedPageList =  this.SitePageBrowser1.SelectNodeList;
			this.selectedLayoutList =  this.SiteLayoutBrowser1.SelectNodeList;			
			// Revert sends the user back in customize mode by appending these query values to the
			// referrer's path.
			string strRedirectUrl = Request.UrlReferrer.AbsolutePath +  "?EditAdmin=true&Preview=false&EditMode=customize&action=customize";
			PelsaTia.CommonHelper.SitePublishHelper.RevertSiteConfig(this.Page, this.prodSiteURL,this.previewSiteURL,this.siteName,this.previewSiteName,this.selectedPageList, this.selectedLayoutList);
			String retScript;
			retScript = "window.top.location='" + strRedirectUrl + "'";
			this.ClientScript.RegisterStartupScript(this.GetType(), "myredirect", retScript,true);
		}
		
		

		protected System.Web. Profile. DefaultProfile Profile {
			get {
				return ( System.Web. Profile. DefaultProfile) this. Context. Profile;
			}
		}
	

		protected  PelsaTia.Global ApplicationInstance {
			get {
				return ( PelsaTia.Global) this. Context. ApplicationInstance;
			}
		}
	}
