/*
 * Prepares a CKEditor page for editing one property value that lives in an element of another
 * page. Page_Load reads the element ID and the portlet identifiers from the query string and fills
 * the requestURL hidden field. On the first request only, it registers three startup scripts.
 * myopen finds the source element and copies its content into the textarea ckeditorarea. myclose
 * defines closeCKEditor, which writes the edited HTML back and passes it to saveEditor. myAjax
 * defines PostProtletProperty, which posts a value to PortletPropertyService.aspx with jQuery.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using PelsaTia;
using PelsaTia.Container;
using System.Runtime.Remoting;




	public partial class Component_CKEditor : PelsaTia.PropertyEditorPage ,  System.Web.SessionState.IRequiresSessionState
	{
		
		
		/// <summary>
		/// Casts the request's profile to DefaultProfile; a profile of another type makes the cast
		/// throw.
		/// </summary>
		protected System.Web. Profile. DefaultProfile Profile {
			get {
				return ( System.Web. Profile. DefaultProfile) this. Context. Profile;
			}
		}
	

		/// <summary>
		/// The running HttpApplication must be PelsaTia.Global, or the cast throws.
		/// </summary>
		protected  PelsaTia.Global ApplicationInstance {
			get {
				return ( PelsaTia.Global) this. Context. ApplicationInstance;
			}
		}
	

		

		protected void Page_Load(object sender, EventArgs e)
		{
			//受影響的 ID 需要傳入進來.
			string idValue="";
			if (Request["ID"]!=null)
				{
					idValue = Request["ID"].ToString();
				}
			else
				{
					// Response.End stops the page here, so no editor script is sent when ID is
					// absent.
					Response.End();
				}
			//PortletPropertyService.aspx
				
			string  strTargetAppPath = "~/Component/PortletPropertyService.aspx";
			
			strTargetAppPath = this. ResolveUrl(strTargetAppPath);

			
			string callbackScript ="";
			if (Request["PreviewViewConfig"]!=null && Request["Page"]!=null && Request["PortletName"]!=null && Request["Instance"]!=null  && Request["Property"] !=null)
				{
					// Built only when all five portlet values are present. Each value goes through
					// JavaScriptStringEncode so that quotes in it cannot close the single-quoted
					// literals. Otherwise an empty script is registered under myAjax.
					callbackScript = "function PostProtletProperty(retValue) { $.post('"+ strTargetAppPath +"', { PreviewViewConfig: '" + HttpUtility.JavaScriptStringEncode(Request["PreviewViewConfig"].ToString()) +  "', Page:'" + HttpUtility.JavaScriptStringEncode(Request["Page"].ToString())+  "', pName:'" +  HttpUtility.JavaScriptStringEncode(Request["PortletName"].ToString()) +  "', pInstance:'" + HttpUtility.JavaScriptStringEncode(Request["Instance"].ToString()) + "', PropertyName:'"  + HttpUtility.JavaScriptStringEncode(Request["Property"].ToString()) + "', PropertyValue: retValue },  function (data, textStatus) { }, 'xml');}";
				}

			
			string requestUrlValue = "";
			// Missing values join as empty text. With SiteName=Main, Page=Home.aspx,
			// PortletName=News, Instance=1 and Property=Title, the result is
			// ~/Main/Home.aspx?Target=/Component/PortletPropertyService.aspx&pName=News&pInstance=1&PropertyName=Title.
			requestUrlValue = "~/" + Request["SiteName"] +  "/" + Request["Page"] + "?Target=/Component/PortletPropertyService.aspx";
			
			requestUrlValue = requestUrlValue  + "&pName=" + Request["PortletName"];
			requestUrlValue = requestUrlValue  + "&pInstance=" + Request["Instance"];
			requestUrlValue = requestUrlValue  + "&PropertyName=" + Request["Property"];
			requestURL.Value = requestUrlValue;
				
			string strTargetInitJScript = "";
			string strTargetCloseJScript = "";
			
			
			strTargetInitJScript = "var sourceObj;var targetObj;";
			// Without EditMode, the source is a form field inside the PropertyContainer iframe and
			// is read through value. With EditMode, it is an element of the parent window and is
			// read through innerHTML.
			if (Request["EditMode"]==null)
				{
			
					strTargetInitJScript = strTargetInitJScript + "sourceObj=getIFrameDocument('PropertyContainer').getElementById('" + HttpUtility.JavaScriptStringEncode(idValue) + "');";
				}
			else
				{
					strTargetInitJScript = strTargetInitJScript + "sourceObj=window.parent.document.getElementById('" + HttpUtility.JavaScriptStringEncode(idValue) + "');";
				}
				
			strTargetInitJScript = strTargetInitJScript + "targetObj=window.document.getElementById('ckeditorarea');";
			
			// Postbacks register none of the three scripts.
			if (!IsPostBack )
				{
					if (Request["EditMode"]==null)
						{
							strTargetInitJScript = strTargetInitJScript + "targetObj.value=sourceObj.value;";
							strTargetCloseJScript ="function closeCKEditor() { sourceObj.value = CKEDITOR.instances.ckeditorarea.getData();saveEditor(CKEDITOR.instances.ckeditorarea.getData());}";
						}
					else 
						{
							strTargetInitJScript = strTargetInitJScript + "targetObj.value=sourceObj.innerHTML;";
							strTargetCloseJScript ="function closeCKEditor() { sourceObj.innerHTML = CKEDITOR.instances.ckeditorarea.getData();saveEditor(CKEDITOR.instances.ckeditorarea.getData());}";
						}

					 // closeCKEditor uses the global sourceObj that the myopen script sets. The
					 // type-and-key pairs keep each script to one copy per page.
					 this.ClientScript.RegisterStartupScript(this.GetType(), "myopen", strTargetInitJScript, true);	
					 this.ClientScript.RegisterStartupScript(this.GetType(), "myclose", strTargetCloseJScript, true);	
					 this.ClientScript.RegisterStartupScript(this.GetType(), "myAjax", callbackScript, true);	
				}


		}
	}
