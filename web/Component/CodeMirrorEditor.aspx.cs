/*
 * Serves a CodeMirror editor for one of two things: a property value held in another page's
 * element or, when a path is given, a file on the server. Page_Load copies query values into
 * fields and hidden inputs and picks the CodeMirror mode script from CodeType. It then registers
 * startup scripts that bind sourceObj and targetObj and define saveCodeEditor and
 * PostProtletProperty. In file mode, the file text is loaded into the code textarea on the first
 * request, and saveCodeEditor clicks SaveButton. The resulting postback runs SaveFile and then
 * RecordFileChange, which marks the matching layout and page nodes in the preview site XML as
 * changed.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.IO;
using PelsaTia;
using System.Xml;
using System.Web.Services;


	public partial class Component_CodeMirrorEditor : PelsaTia.PropertyEditorPage ,  System.Web.SessionState.IRequiresSessionState
	{
		/// <summary>
		/// Taken from the path query value. On the first request Page_Load replaces it with its
		/// resolved URL. On postbacks it keeps the raw query value, which SaveFile and
		/// RecordFileChange then use.
		/// </summary>
		private string requestFilePath = "";
		/// <summary>
		/// Set from requestFilePath with every '.' replaced by '_Preview.'. For example,
		/// ~/Layout/Main.ascx becomes ~/Layout/Main_Preview.ascx, and a path with several dots gets
		/// the suffix before each of them.
		/// </summary>
		private string previewFileURL = "";
		/// <summary>
		/// Address the InlineFrame is sent to after a file save. It is set only for layout .ascx
		/// files and for .asp, .htm, .html and .xml files.
		/// </summary>
		private string redirectURL = "";
		private string previewURL="";	
		/// <summary>
		/// Virtual path of the preview site XML that RecordFileChange loads and saves, taken from
		/// PreviewSiteKey.
		/// </summary>
		private string previewSiteURL="";	
		private string prodSiteURL="";
		private string siteName="";
		/// <summary>
		/// Name RecordFileChange uses to find the Page node.
		/// </summary>
		private string pageName="";
		private string previewSiteName="";
		private string selectedPageList="";
		private string filename="";
		private string propertyName="";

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
	

		

		protected void Page_Load(object sender, EventArgs e)
		{
			string idValue="";




			if (Request["Page"]!=null)
				{
					this.pageName = Request["Page"].ToString();
					this.page_name.Value = this.pageName;
				}				
			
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
					// SiteName=Main gives previewSiteName Main_Preview.
					this.previewSiteName = siteName + "_Preview";
				}	
			
			if (Request["path"]!=null)
				{
					this.requestFilePath = Request["path"].ToString();
					this.previewFileURL = this.requestFilePath.Replace(".","_Preview.");
				}	

				
			if (Request["Property"]!=null)
				{
					this.propertyName = Request["Property"].ToString();
					this.property_name.Value = this.propertyName;
				}	
			
			if (Request["ID"]!=null)
				{
					idValue = Request["ID"].ToString();
				}	

				
			string codetype = "";
			// An empty CodeType is treated the same as a missing one.
			if (Request["CodeType"]!=null && Request["CodeType"].ToString()!="")
				{
					codetype = Request["CodeType"].ToString(); 
				}
			// The JavaScript mode is the default and stays for a missing or unrecognised CodeType.
			// Matching goes through ToLower, so CSS and css both pick css.js. html and htm share
			// htmlmixed; xml, xsl and xslt share the xml mode.
			string scriptmode = "../TypeLibrary/Editor/CodeMirror/mode/javascript/javascript.js";
			if (codetype != "")
				{
					switch (codetype.ToLower())
						{ 
							case "js": 
								scriptmode = "../TypeLibrary/Editor/CodeMirror/mode/javascript/javascript.js";
								break;
							case "css": 
								scriptmode = "../TypeLibrary/Editor/CodeMirror/mode/css/css.js";
								break;								
							case "sql": 
								scriptmode = "../TypeLibrary/Editor/CodeMirror/mode/plsql/plsql.js";
								break;								
							case "html": 
								scriptmode = "../TypeLibrary/Editor/CodeMirror/mode/htmlmixed/htmlmixed.js";
								break;								
							case "htm": 
								scriptmode = "../TypeLibrary/Editor/CodeMirror/mode/htmlmixed/htmlmixed.js";
								break;	
							case "xml": 
								scriptmode = "../TypeLibrary/Editor/CodeMirror/mode/xml/xml.js";
								break;								
							case "xsl": 
								scriptmode = "../TypeLibrary/Editor/CodeMirror/mode/xml/xml.js";
								break;							
							case "xslt": 
								scriptmode = "../TypeLibrary/Editor/CodeMirror/mode/xml/xml.js";
								break;	
							case "php": 
								scriptmode = "../TypeLibrary/Editor/CodeMirror/mode/php/php.js";
								break;																
							default: 
								break;
						}
				}				
				
			//' Get the URl of the service..
			string strTargetAppPath = "~/Component/PortletPropertyService.aspx";
			strTargetAppPath = this.ResolveUrl(strTargetAppPath);
			// Endpoint that the file-mode callbacks below post the editor text to.
			string strFileServicePath = this.ResolveUrl("~/Component/EditTextFile.aspx");

			


			string callbackScript ="";
			// The default callback posts the property to PortletPropertyService when all five
			// values exist. The two file branches below replace it.
			if (Request["PreviewViewConfig"]!=null && Request["Page"]!=null && Request["PortletName"]!=null && Request["Instance"]!=null  && Request["Property"] !=null)
				{
					callbackScript = "function PostProtletProperty(retValue) { $.post('"+ strTargetAppPath +"', { PreviewViewConfig: '" + HttpUtility.JavaScriptStringEncode(Request["PreviewViewConfig"].ToString()) +  "', Page:'" + HttpUtility.JavaScriptStringEncode(Request["Page"].ToString())+  "', pName:'" +  HttpUtility.JavaScriptStringEncode(Request["PortletName"].ToString()) +  "', pInstance:'" + HttpUtility.JavaScriptStringEncode(Request["Instance"].ToString()) + "', PropertyName:'"  + HttpUtility.JavaScriptStringEncode(Request["Property"].ToString()) + "', PropertyValue: retValue },  function (data, textStatus) { }, 'xml');}";
				}
				
			// Layout template branch, checked against the path before it is resolved, with
			// case-sensitive tests. The callback posts the editor text with RemoteSave 'FileEdit'.
			// It then points InlineFrame at the referrer's address before its '?', adding
			// action=selectLayout, the preview file as PreviewPageTemplateURL, and
			// EditAdmin=false.
			if ((requestFilePath.IndexOf("LayoutTemplate")!=(0-1)) && (requestFilePath.EndsWith(".ascx")==true))
				{
					string referrerUrl = "";
					referrerUrl = Request.UrlReferrer.AbsoluteUri;
					
					this.redirectURL = referrerUrl.Substring(0,referrerUrl.IndexOf("?")) + "?action=selectLayout&PreviewPageTemplateURL=" + previewFileURL + "&EditAdmin=false";
					
					callbackScript = "function PostProtletProperty(retValue) {$.post('" + strFileServicePath + "', { path: '" + HttpUtility.JavaScriptStringEncode(requestFilePath) +  "', RemoteSave:'FileEdit', FileValue: retValue },  function (data, textStatus) { }, 'json');" +
												"try {document.getElementById('InlineFrame').src='" + HttpUtility.JavaScriptStringEncode(redirectURL) + "';} catch(e){}}";
				}
			else if ((requestFilePath.EndsWith(".asp")==true) || (requestFilePath.EndsWith(".htm")==true) || (requestFilePath.EndsWith(".html")==true) || (requestFilePath.EndsWith(".xml")==true))
				{
					// For page and XML files, the frame reloads the file itself after the post,
					// and the reply's result field is shown in window.status.
					this.redirectURL = this.ResolveUrl(requestFilePath);
					callbackScript = "function PostProtletProperty(retValue) {$.post('" + strFileServicePath + "', { path: '" + HttpUtility.JavaScriptStringEncode(requestFilePath) +  "', RemoteSave:'FileEdit', FileValue: retValue },  function (data, textStatus) {window.status=data.result; }, 'json');" +
												"try {document.getElementById('InlineFrame').src='" + HttpUtility.JavaScriptStringEncode(redirectURL) + "';} catch(e){}};";
				}				


		
			string strTargetInitJScript = "";
			string strTargetCloseJScript = "";
				
			
			strTargetInitJScript = "var sourceObj;var targetObj;";
			if (Request["EditMode"]==null)
				{
			
					strTargetInitJScript = strTargetInitJScript + "sourceObj=getIFrameDocument('PropertyContainer').getElementById('" + HttpUtility.JavaScriptStringEncode(idValue) + "');";
				}
			else
				{
					strTargetInitJScript = strTargetInitJScript + "sourceObj=window.parent.document.getElementById('" + HttpUtility.JavaScriptStringEncode(idValue) + "');";
				}
				
			// The editor's textarea here is code.
			strTargetInitJScript = strTargetInitJScript + "targetObj=window.document.getElementById('code');";
			
						

						// File mode takes priority over EditMode. When a path is given, the source
						// element is never copied into the editor, and saveCodeEditor only clicks
						// SaveButton, so saving goes through the server postback.
						if (requestFilePath.Trim() != "")
						{
							if (!IsPostBack)
							{
								// The file is read only on the first request, so on a postback the
								// text typed into code is not replaced by the file. A missing file
								// leaves code as it is. fileURL receives the resolved path.
								requestFilePath = this.ResolveUrl (requestFilePath);
								if ((File.Exists(Server.MapPath(requestFilePath))))
									{
										code.Value = File.ReadAllText(Server.MapPath(requestFilePath));
									}
								fileURL.Value = this.requestFilePath;
							}
							strTargetCloseJScript ="function saveCodeEditor() {document.getElementById('SaveButton').click();}";
						}
					else if (Request["EditMode"]==null)
						{
							strTargetInitJScript = strTargetInitJScript + "targetObj.value=sourceObj.value;";
							// Without a path, the editor writes back to the source element as
							// value or innerHTML, depending on EditMode, and passes the same text
							// to saveEditor.
							strTargetCloseJScript ="function saveCodeEditor() {sourceObj.value = editor.getValue();saveEditor(editor.getValue());}";
						}
					else 
						{
							strTargetInitJScript = strTargetInitJScript + "targetObj.value=sourceObj.innerHTML;";
							strTargetCloseJScript ="function saveCodeEditor() {sourceObj.innerHTML =  editor.getValue();saveEditor(editor.getValue());}";
						}

					 // These scripts are registered on every request, postbacks included.
					 this.ClientScript.RegisterStartupScript(this.GetType(), "myopen", strTargetInitJScript, true);	
					 this.ClientScript.RegisterStartupScript(this.GetType(), "myclose", strTargetCloseJScript, true);	
					 this.ClientScript.RegisterStartupScript(this.GetType(), "myAjax", callbackScript, true);	
					// Adds the chosen mode file to the page as a script include under the key
					// scriptmode.
					this.Page.ClientScript.RegisterClientScriptInclude("scriptmode", scriptmode);

		}//Page Load

		private void LoadFile()
		{
			if (requestFilePath.Trim() != "")
				{
					if ((File.Exists(Server.MapPath(requestFilePath))))
						{
						}			
				}				
		}

		/// <summary>
		/// Writes the code textarea over the file only if the file already exists; a missing file
		/// is not created. Any write error is discarded, so SaveEditContent still goes on to
		/// RecordFileChange.
		/// </summary>
		private void SaveFile()
		{
			if (requestFilePath.Trim() != "")
				{
					try
						{
							if ((File.Exists(Server.MapPath(requestFilePath))))
								{
									File.WriteAllText(Server.MapPath(requestFilePath), code.Value);
								}
						}				
					catch(Exception)
						{
							
						}
				}				
		}	
		
		/// <summary>
		/// FileMode.Create makes or truncates the preview copy at previewFileURL. The finally block
		/// flushes and closes the writer, which also closes the stream. Errors from opening the
		/// stream occur outside the try and reach the caller.
		/// </summary>
		private void SavePreviewFile(string fileValue)
		{
			if (requestFilePath.Trim() != "")
				{
					FileStream  fs = new FileStream(Server.MapPath(previewFileURL), FileMode.Create);
					StreamWriter w = new StreamWriter(fs);
					try
						{
							w.Write(fileValue);
						}				
					catch(Exception)
						{
							
						}			
				finally
					{
						w.Flush();
						w.Close();
					}					
					
				}				
		}

		/// <summary>
		/// Reached when saveCodeEditor clicks SaveButton in file mode.
		/// </summary>
		protected void SaveButton_Click(object sender, EventArgs e)
		{
		   SaveEditContent();
		}
		
		  [WebMethod]
		  public static string CompileSourCode()
		  {
				string retValue = "";

		       return retValue;
		  }
		  
		  
		/// <summary>
		/// The file is saved first, and only then is its change recorded in the preview
		/// configuration.
		/// </summary>
		public void SaveEditContent()
		{
			 this.SaveFile();
			 this.RecordFileChange();	//更新html 節點.
		}
		
		/// <summary>
		/// Loads the preview site XML and marks two nodes: the LayoutTemplate whose URL is '~'
		/// followed by the path, and the Page whose Name is pageName. Under each, it keeps one
		/// ToPublish child per Name, creating it if missing and setting Name, URL and UpdateDate,
		/// so repeated saves update the entry instead of adding another. Save sits inside the try,
		/// so any error, including a missing preview file, drops all changes.
		/// </summary>
		private void RecordFileChange()
		{
			string propName ="";
			XmlDocument buffDoc = new XmlDocument();
			try 
				{
					buffDoc.Load(Server.MapPath(this.previewSiteURL));
					// The path is inlined between single quotes. A path of /Layout/A.ascx matches
					// URL="~/Layout/A.ascx".
					XmlNode targetLayoutNode = buffDoc.SelectSingleNode("//LayoutTemplate[@URL='~" + this.requestFilePath + "']");
					if (targetLayoutNode!=null)
						{
							// An existing Status becomes Edited; a node without one gets Status
							// Drafted.
							if (targetLayoutNode.Attributes["Status"]!=null)
								{
									targetLayoutNode.Attributes["Status"].Value ="Edited";
									
								}
							else
								{
									XmlAttribute buffstatus = buffDoc.CreateAttribute("Status");
									buffstatus.Value = "Drafted";
									targetLayoutNode.Attributes.Append(buffstatus);
								}
								
							// Finds or creates the ToPublish child, then updates or appends each
							// of its attributes.
							XmlNode  toPublishLayoutNode =  targetLayoutNode.SelectSingleNode("ToPublish[@Name='" + propName + "']");
							
							if (toPublishLayoutNode==null)
								{
									toPublishLayoutNode = buffDoc.CreateNode(XmlNodeType.Element, "ToPublish", "");
									targetLayoutNode.AppendChild(toPublishLayoutNode);								
								}
								
								
							if (toPublishLayoutNode.Attributes["Name"]==null)
								{
									XmlAttribute nameAttr = buffDoc.CreateAttribute("Name");	
									nameAttr.Value = propName;
									toPublishLayoutNode.Attributes.Append(nameAttr);
								}
							else
								{
									toPublishLayoutNode.Attributes["Name"].Value = propName;
								}
								
								
							if (toPublishLayoutNode.Attributes["URL"]==null)
								{
									XmlAttribute urlAttr = buffDoc.CreateAttribute("URL");	
									urlAttr.Value = this.requestFilePath;
									toPublishLayoutNode.Attributes.Append(urlAttr);
								}
							else
								{
									toPublishLayoutNode.Attributes["URL"].Value = this.requestFilePath;
								}								
								
							if (toPublishLayoutNode.Attributes["UpdateDate"]==null)
								{
									XmlAttribute updateDateAttr = buffDoc.CreateAttribute("UpdateDate");	
									updateDateAttr.Value = System.DateTime.Now.ToString("yyyy/MM/dd hh:mm:ss");  
									toPublishLayoutNode.Attributes.Append(updateDateAttr);
								}
							else
								{
									toPublishLayoutNode.Attributes["UpdateDate"].Value = System.DateTime.Now.ToString("yyyy/MM/dd hh:mm:ss");
								}		
						}
						
						
					//handdle the whole page edit function.
					XmlNode targetPageNode = buffDoc.SelectSingleNode("//Page[@Name=" + PelsaTia.CommonHelper.SiteUserHelper.XPathLiteral(this.pageName) + "]");
					
					
					
					if (targetPageNode!=null)
						{
							if (targetPageNode.Attributes["Status"]!=null)
								{
									targetPageNode.Attributes["Status"].Value ="Edited";
									
								}
							else
								{
									XmlAttribute buffstatus = buffDoc.CreateAttribute("Status");
									buffstatus.Value = "Drafted";
									targetPageNode.Attributes.Append(buffstatus);
								}
					

					if (Request["Property"]!=null)
						{
							// The page's ToPublish entry is keyed by the Property query value, or
							// by empty text when it is absent.
							propName = Request["Property"].ToString();
						}
			
					XmlNode   toPublishNode =  targetPageNode.SelectSingleNode("ToPublish[@Name='" + propName + "']");
			
			
					if (toPublishNode==null)
						{
							toPublishNode = buffDoc.CreateNode(XmlNodeType.Element, "ToPublish", "");
							targetPageNode.AppendChild(toPublishNode);							
						}
						
					if (toPublishNode.Attributes["Name"]==null)
						{
							XmlAttribute nameAttr = buffDoc.CreateAttribute("Name");	
							nameAttr.Value = propName;
							toPublishNode.Attributes.Append(nameAttr);
						}
					else
						{
							toPublishNode.Attributes["Name"].Value = propName;
						}
								
								
					if (toPublishNode.Attributes["URL"]==null)
						{
							XmlAttribute urlAttr = buffDoc.CreateAttribute("URL");	
							urlAttr.Value = this.requestFilePath;
							toPublishNode.Attributes.Append(urlAttr);
						}
					else
						{
							toPublishNode.Attributes["URL"].Value = this.requestFilePath;
						}
						

					if (toPublishNode.Attributes["UpdateDate"]==null)
						{
							XmlAttribute updateDateAttr = buffDoc.CreateAttribute("UpdateDate");	
							updateDateAttr.Value = System.DateTime.Now.ToString("yyyy/MM/dd hh:mm:ss");  
							toPublishNode.Attributes.Append(updateDateAttr);
						}
					else
						{
							toPublishNode.Attributes["UpdateDate"].Value = System.DateTime.Now.ToString("yyyy/MM/dd hh:mm:ss");
						}			
				

						
					}//end of record page.
					// The document is saved even when neither node is found, in which case it is
					// written back unchanged.
					buffDoc.Save(Server.MapPath(this.previewSiteURL));
			} //try
				catch(Exception)
					{
						
					}										

		}
		
		/// <summary>
		/// Response.End ends the response without rendering the page.
		/// </summary>
		protected void CloseButton_Click(object sender, EventArgs e)
		{
			Response.End();

		}		
	}
