/*
 * Turns a DataSet from GetDataFromDB into XML or JSON text for a portlet. The text is either
 * embedded in a "data" element inside ContentPanel or written to a temporary file that an iframe
 * loads. CreateChildControls builds the iframe (hidden by default) and then calls
 * RenderPortletControl. Outside design mode, and when SaveToFile is not "true",
 * RenderPortletControl resolves a temporary folder under the site URL passed in the SiteRootURL
 * request value and creates it. GetServiceData is the string entry point: it applies a referrer
 * check unless DataCrossDomain is "true", then serialises according to DataType. The Generate*
 * methods add child controls and touch ContentIFrame, so CreateChildControls must run before them;
 * the Get* methods only build strings.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Data;
using System.IO;
using System.Xml.Xsl;
using System.Text;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using PelsaTia.CommonHelper;

namespace PelsaTia
{
	/// <summary>
	/// Summary description for PortletDataBaseControl.
	/// </summary>
	[DefaultProperty("Text"),
		ToolboxData("<{0}:PortletPortletIncludeControl runat=server></{0}:PortletIncludeControl>"),
		DefaultEvent("Submit"),
		AspNetHostingPermission(System.Security.Permissions.SecurityAction.Demand,
		Level=AspNetHostingPermissionLevel.Minimal),
		AspNetHostingPermission(System.Security.Permissions.SecurityAction.InheritanceDemand,
		Level=AspNetHostingPermissionLevel.Minimal)]	
	public class PortletDataBaseControl:PortletWebControl
	{
		# region "Attributes & properties"

		/// <summary>
		/// Built in CreateChildControls and hidden there; only the frame-mode branches of the
		/// Generate* methods make it visible and point its src at a temporary file.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlGenericControl ContentIFrame;

        /// <summary>
        /// String flag compared with "true" and "false" in GetServiceData; only the exact value
        /// "true" skips the referrer check.
        /// </summary>
        [PortletEditable("Content", "true"), PortletControlType("dropdownlist", "true|false"), PropertyDescription("allow cross domain data access")]
        public virtual string DataCrossDomain
        {
            get { return acrossDomainAccess; }
            set { acrossDomainAccess = value; }
        }

        /// <summary>
        /// Virtual path that Dispose maps with Server.MapPath and deletes, when neither SaveToFile
        /// nor allowFrame is "true".
        /// </summary>
        protected string scriptFileBlockLocation = "";
		protected string tempSaveLocation="/Temp/";
        protected string acrossDomainAccess = "false";
        protected string saveToFile = "false";
        private string scriptTimeStamp="";

        /// <summary>
        /// Save as external script file or save in iframe mode
        /// </summary>
        [PortletEditable("Content", "true"), PortletControlType("dropdownlist", "true|false"), 
        PropertyDescription("save property as include file ")]
		public virtual string SaveToFile
		{
			get{return saveToFile;}
			set{saveToFile=value;}
		}

		[PropertyDescription("automatic generated file datetime")]
		public string FileTimeStamp
		{
			get{return scriptTimeStamp;}
			set{scriptTimeStamp=value;}
		}

        /// <summary>
        /// GetServiceData compares this with "json" and "xml"; empty or any other value falls back
        /// to XML output.
        /// </summary>
        protected string resultDataType = "";
        /// <summary>
        /// Data type returned from web service
        /// </summary>
        [PortletEditable("Content", "true"), PortletControlType("dropdownlist", "xml|json")]
        public virtual string DataType
        {
            get { return resultDataType; }
            set { resultDataType = value; }
        }
		#endregion

		#region "Life cycle event handlers"

		protected override void CreateChildControls()
		{
			base.CreateChildControls();

            // The iframe must exist before RenderPortletControl and before any Generate* call,
            // because those read and change its Visible and src.
            ContentIFrame = new HtmlGenericControl("iframe");
            // Static ID mode makes the rendered id equal the ID set below, so the name attribute
            // and client script can use the same value.
            ContentIFrame.ClientIDMode = System.Web.UI.ClientIDMode.Static;
			// Spaces in the title become underscores, e.g. a title of Sales Report gives the id
			// Sales_Report_IFrame.
			ContentIFrame.ID=title.Replace(" ","_") + "_IFrame";
			ContentIFrame.Attributes.Add("name",ContentIFrame.ID);
			ContentIFrame.Attributes.Add("frameborder","0");
			ContentIFrame.Attributes.Add("width",width);
			ContentIFrame.Attributes.Add("height",height);
			ContentIFrame.Attributes.Add("frameborder","0");
            ContentPanel.Controls.Add(ContentIFrame);
			ContentIFrame.Visible=false;

			RenderPortletControl();
		}

		protected override void Render(HtmlTextWriter writer)
		{
			base.Render(writer);
		}

		public override void  Dispose()
		{
			// Base disposal runs first. Errors from mapping or deleting the file are caught and
			// ignored, so they do not surface from Dispose.
			base.Dispose();
			try
			{
				// A file is removed only when the content was neither kept as an include file nor
				// shown through a frame.
				if(saveToFile!="true"&&allowFrame!="true")
				{
					string path=this.Context.Server.MapPath(scriptFileBlockLocation);
					if(File.Exists(path))
					{
						File.Delete(path);
					}
				}

		
			}
			catch(Exception ex)
			{

			}			
		}
		# endregion

		# region "Render method"

		private void RenderPortletControl()
		{

			//The URL leads to a tmp file to hold returned XML string
			if(designMode!="true")
			{
				if(saveToFile!="true")	//save as iframe mode
				{
					// A missing SiteRootURL becomes an empty string. LastIndexOf then returns -1
					// and Substring throws, so the catch leaves tempSaveLocation and the folder
					// untouched; a value with no slash takes the same path.
					string siteServerURLWithFileName=this.Context.Request["SiteRootURL"] ?? "";
					string tempFolderPath="";
					string tempFolderURL=""; 
					try
					{
						// Drops the page name by keeping everything before the last slash.
						siteServerURLWithFileName=siteServerURLWithFileName.Substring(0,siteServerURLWithFileName.LastIndexOf("/"));
						tempFolderURL=siteServerURLWithFileName+ tempSaveLocation;
						// SecurityHelper.MapPathInside turns the folder URL, together with
						// SyririoGlobal.sitesTopURL, into the physical folder. If it throws, the
						// catch skips both folder creation and the URL update below.
						tempFolderPath=SecurityHelper.MapPathInside(siteServerURLWithFileName + tempSaveLocation, SyririoGlobal.sitesTopURL);
						if(!Directory.Exists(tempFolderPath))
						{
							Directory.CreateDirectory(tempFolderPath);
						}			
						// Reached only once the physical folder exists, so tempSaveLocation
						// switches to the full URL only when the folder is in place.
						tempSaveLocation=tempFolderURL;
					}
					catch(Exception ex)
					{
						
					}
				}
			}
		}
		# endregion
		
		protected virtual DataSet GetDataFromDB()
		{
			// With this base version GetServiceData returns an empty string. A derived control
			// supplies the DataSet by overriding this method.
			return null;
		}

		/// <summary>
		/// Get json or xml string of the data for output
		/// </summary>
		/// <returns></returns>
		public override string GetServiceData()
		{
			string serviceData = "";
            // 判断是否跨域数据  Referrer
            if (acrossDomainAccess != "true")
            {
                // A request without a Referer header gets an empty string unless the flag is
                // "true".
                if (this.Context.Request.UrlReferrer == null)
                {
                    return serviceData;
                }
                // A referrer from another host is refused only when the flag is exactly "false".
                // Any value other than "true" or "false" still needs a Referer header but lets
                // other hosts through.
                if (this.Context.Request.UrlReferrer.Host != this.Context.Request.Url.Host && acrossDomainAccess == "false")
                {
                    return serviceData;
                }
            }
			
			DataSet ds = GetDataFromDB();
            // A null DataSet gives an empty string before any serialisation runs.
            if (ds == null) return "";
            // Only "json" selects JSON; "xml", empty and any other value produce XML with a
            // declaration.
            if (this.resultDataType == "json")
            {
                serviceData = GetJsonData(ds);
            }
            else if (this.resultDataType == "xml")
            {
                serviceData = GetXMLData(ds);
            }
            else
                serviceData = GetXMLData(ds);

            return serviceData;
		}

        protected string GenerateJsonData(DataTable dt)
        {
            // Always adds a data element to ContentPanel, then fills it inline or leaves it empty
            // and sends the JSON to the iframe through a temporary file. The JSON string is
            // returned in both modes.
            string jsonStr = "";

            HtmlGenericControl dataElement = new HtmlGenericControl("data");
            this.ContentPanel.Controls.Add(dataElement);

            jsonStr = JsonHelper.CreateJsonParameters(dt);

            if (allowFrame != "true")
            {
                dataElement.InnerHtml = jsonStr;
                ContentIFrame.Visible = false;
            }
            else
            {
                string tempLocation = "";
                string path = "";
                // CreateTmpFile fills both ref values. tempLocation becomes the iframe URL and
                // path is the file written next, so both must refer to the same file.
                CreateTmpFile(ref tempLocation, ref path);

                // File.CreateText creates or overwrites the file at path and writes UTF-8 text.
                StreamWriter sw = File.CreateText(path);
                sw.Write(jsonStr);
                sw.Close();

                ContentIFrame.Visible = true;
                ContentIFrame.Attributes.Add("src", tempLocation);
            }

            return jsonStr;
        }

        protected string GenerateJsonData(DataSet ds)
        {
            // Same flow as the DataTable overload, but JsonHelper serialises the whole DataSet.
            string jsonStr = "";

            HtmlGenericControl dataElement = new HtmlGenericControl("data");
            this.ContentPanel.Controls.Add(dataElement);
            
            jsonStr = JsonHelper.CreateJsonParameters(ds);

            if (allowFrame != "true")
            {
                dataElement.InnerHtml = jsonStr;
                ContentIFrame.Visible = false;
            }
            else
            {
                string tempLocation = "";
                string path = "";
                CreateTmpFile(ref tempLocation, ref path);

                StreamWriter sw = File.CreateText(path);
                sw.Write(jsonStr);
                sw.Close();

                ContentIFrame.Visible = true;
                ContentIFrame.Attributes.Add("src", tempLocation);
            }

            return jsonStr;
        }

        protected string GenerateXMLData(string xmlStr)
        {
            // Takes ready-made XML text. Only the inline branch prepends a declaration; the frame
            // file and the return value keep the text exactly as passed.
            HtmlGenericControl dataElement = new HtmlGenericControl("data");
            this.ContentPanel.Controls.Add(dataElement);

            if (allowFrame != "true")
            {
                string encodingName = contentEncoding;
                // An empty contentEncoding falls back to utf-8. The name only goes into the
                // declaration text and does not change how anything is encoded.
                if (encodingName == "") encodingName = "utf-8";
                string xmlDeclaration = "<?xml version=\"1.0\" encoding=\"" + encodingName + "\"?>";
                dataElement.InnerHtml = xmlDeclaration+"\r\n"+xmlStr;
                ContentIFrame.Visible = false;
            }
            else
            {
                string tempURL = "";
                string path = "";
                CreateTmpFile(ref tempURL, ref path);

                StreamWriter sw = File.CreateText(path);
                sw.Write(xmlStr);
                sw.Close();

                ContentIFrame.Visible = true;
                ContentIFrame.Attributes.Add("src", tempURL);
            }

            return xmlStr;
        }

		protected string GenerateXMLData(DataTable dt)
		{
			// Serialises the table with DataTable.WriteXml into a StringBuilder, then publishes it
			// inline with a declaration or through the iframe without one.
			string returnedXMLStr = "";

			HtmlGenericControl dataElement = new HtmlGenericControl("data");
			this.ContentPanel.Controls.Add(dataElement);

			StringBuilder sb = new System.Text.StringBuilder();
			System.IO.StringWriter sw = new System.IO.StringWriter(sb);
			dt.WriteXml(sw);
			returnedXMLStr=sb.ToString();

			if (allowFrame != "true")
			{
				string encodingName = contentEncoding;
				if (encodingName == "") encodingName = "utf-8";
				string xmlDeclaration = "<?xml version=\"1.0\" encoding=\"" + encodingName + "\"?>";
				dataElement.InnerHtml = xmlDeclaration+"\r\n"+returnedXMLStr;
				ContentIFrame.Visible = false;
			}
			else
			{
				string tempURL = "";
				string path = "";
				CreateTmpFile(ref tempURL, ref path);

				StreamWriter streamWriter = File.CreateText(path);
				streamWriter.Write(returnedXMLStr);
				streamWriter.Close();

				ContentIFrame.Visible = true;
				ContentIFrame.Attributes.Add("src", tempURL);
			}

			return returnedXMLStr;
		}


        protected string GenerateXMLData(DataSet ds)
        {
            string returnedXMLStr = "";

			// Same as the DataTable overload, but ds.WriteXml writes every table of the set into
			// one document.
			HtmlGenericControl dataElement = new HtmlGenericControl("data");
			this.ContentPanel.Controls.Add(dataElement);

			StringBuilder sb = new System.Text.StringBuilder();
			System.IO.StringWriter sw = new System.IO.StringWriter(sb);
			ds.WriteXml(sw);
			returnedXMLStr=sb.ToString();

            if (allowFrame != "true")
            {
                string encodingName = contentEncoding;
                if (encodingName == "") encodingName = "utf-8";
                string xmlDeclaration = "<?xml version=\"1.0\" encoding=\"" + encodingName + "\"?>";
                dataElement.InnerHtml = xmlDeclaration+"\r\n" + returnedXMLStr;
                ContentIFrame.Visible = false;
            }
            else
            {
                string tempURL = "";
                string path = "";
                CreateTmpFile(ref tempURL, ref path);

                StreamWriter streamWriter = File.CreateText(path);
                streamWriter.Write(returnedXMLStr);
                streamWriter.Close();

                ContentIFrame.Visible = true;
                ContentIFrame.Attributes.Add("src", tempURL);
            }

            return returnedXMLStr;
        }


        protected string GetXMLData(DataTable dt)
        {
            // Builds the same declaration-plus-XML text as the inline branch of GenerateXMLData
            // but changes no controls, which is why GetServiceData uses it.
            string returnedXMLStr = "";

            StringBuilder sb = new System.Text.StringBuilder();
            System.IO.StringWriter sw = new System.IO.StringWriter(sb);
            dt.WriteXml(sw);
            returnedXMLStr = sb.ToString();

            string encodingName = contentEncoding;
            if (encodingName == "") encodingName = "utf-8";
            string xmlDeclaration = "<?xml version=\"1.0\" encoding=\"" + encodingName + "\"?>";
            // With an empty contentEncoding, the result starts with a version 1.0, utf-8
            // declaration, then CRLF, then the table XML.
            returnedXMLStr = xmlDeclaration + "\r\n" + returnedXMLStr;

            return returnedXMLStr;
        }
        
        protected string GetXMLData(DataSet ds)
        {
            string returnedXMLStr = "";

            StringBuilder sb = new System.Text.StringBuilder();
            System.IO.StringWriter sw = new System.IO.StringWriter(sb);
            ds.WriteXml(sw);
            returnedXMLStr = sb.ToString();

            string encodingName = contentEncoding;
            if (encodingName == "") encodingName = "utf-8";
            string xmlDeclaration = "<?xml version=\"1.0\" encoding=\"" + encodingName + "\"?>";
            returnedXMLStr = xmlDeclaration + "\r\n" + returnedXMLStr;


            return returnedXMLStr;
        }

        protected string GetJsonData(DataTable dt)
        {
            // JSON shaping is left entirely to JsonHelper.CreateJsonParameters; no wrapper or
            // header is added.
            return JsonHelper.CreateJsonParameters(dt);
        }

        protected string GetJsonData(DataSet ds)
        {
            return JsonHelper.CreateJsonParameters(ds);
        }
        
    }
}
