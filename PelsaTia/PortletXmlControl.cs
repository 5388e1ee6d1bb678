/*
 * Shows XML content in a portlet: as XSL-transformed markup, as a plain HTML table of repeated
 * elements, or passed through as is. XML and XSL sources can each be inline text, a site file
 * ending in .xml or .xsl, or an address starting with "/" or "http". ParseXML, LoadXmlDocument and
 * GetInternetFile tell these cases apart by prefix and suffix. CreateChildControls builds a span
 * container and then calls RenderPortletControl. That method picks one branch depending on which
 * of XmlURL, XMLContent and XSLContent are set, and writes the result inline or into a temporary
 * file loaded by the iframe. GetServiceData returns the same inline-source content as a string
 * after a referrer host check.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Xml;
using System.IO;
using System.Xml.Xsl;
using System.Text;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace PelsaTia
{
	/// <summary>
	/// Summary description for PortletXmlControl.
	/// </summary>
	[DefaultProperty("Text"),
		ToolboxData("<{0}:PortletGeneralControl runat=server></{0}:PortletGeneralControl>"),
		DefaultEvent("Submit"),
		AspNetHostingPermission(System.Security.Permissions.SecurityAction.Demand,
		Level=AspNetHostingPermissionLevel.Minimal),
		AspNetHostingPermission(System.Security.Permissions.SecurityAction.InheritanceDemand,
		Level=AspNetHostingPermissionLevel.Minimal)]
    public class PortletXmlControl : PortletDataBaseControl
	{
        #region "Attributes & properties"


		/// <summary>
		/// Local place holder for content
		/// </summary>
		protected HtmlGenericControl PortLetContentContainer;
		
		# region "General"

		/// <summary>
		/// Source for the transform and auto-bind branches of RenderPortletControl; those branches
		/// run only when it is non-blank.
		/// </summary>
		protected string xmlURL = "";
		protected string xslURL = "";
		/// <summary>
		/// With "true", and outside design mode, CreateChildControls skips the base layout and adds
		/// the container and a bare iframe straight to this control.
		/// </summary>
		protected string allowRawOutput = "";
		private string innerXML = "";

        /// <summary>
        /// inner xml
        /// </summary>
        [PropertyDescription("inline xml block or xml url"), PortletControlType("saveblock", "xml"), PortletEditable("Content", "true"), EditContentType("xml")]
        public string XMLContent
        {
            get { return innerXML; }
            set { innerXML = value; }
        }
		private string innerXSL = "";

		
        /// <summary>
        /// inner xsl
        /// </summary>
        [PropertyDescription("inline xsl block or xsl url"), PortletControlType("saveblock", "xsl"), PortletEditable("Content", "true"), EditContentType("xsl")]
        public string XSLContent
        {
            get { return innerXSL; }
            set { innerXSL = value; }
        }

        /// <summary>
        /// xml data collection 
        /// </summary>
		[PortletControlType("multitext","1"),PropertyDescription("xml url internal or external ")]
		public string XmlURL
		{
			get{return xmlURL;}
			set{xmlURL=value;}
		}

        /// <summary>
        /// xsl url
        /// </summary>
		[PortletControlType("multitext","1"),PropertyDescription("internal xsl url")]
		public string XslURL
		{
			get{return xslURL;}
			set{xslURL=value;}
		}

        /// <summary>
        /// raw output
        /// </summary>
        [PortletEditable("Display behavior", "true"), PortletControlType("dropdownlist", "true|false")]
        public override string AllowRawOutput
        {
            get { return allowRawOutput; }
            set { allowRawOutput = value; }
        }
   
		/// <summary>
		/// When "true", RenderPortletControl draws a table from the elements named by autoBindKey
		/// instead of applying XSL.
		/// </summary>
		protected string allowAutoBind="";
		protected string autoBindKey="";
		private string dataServiceURL="";
		/// <summary>
		/// Removed as plain text from the loaded XML before auto-binding, so XPath names without a
		/// prefix match elements that were in this default namespace.
		/// </summary>
		protected string defaultNamespace="";

        /// <summary>
        /// allow bind the xml data in the 
        /// </summary>
        [PortletControlType("dropdownlist", "true|false")]
        public string AllowDataBind
        {
            get { return allowAutoBind; }
            set { allowAutoBind = value; }
        }

        /// <summary>
        /// indicate data key for binding
        /// </summary>
        public string AutoBindKey
        {
            get { return autoBindKey; }
            set { autoBindKey = value; }
        }

        /// <summary>
        /// xml data access url
        /// </summary>
		[PortletControlType("saveDataURL",""),PortletEditable("Content","false")]
		public string DataServiceURL
		{
			get{return  dataServiceURL;}
			set{dataServiceURL=value;}
		}

	    /// <summary>
	    /// xmlns="http://www.sitemaps.org/schemas/sitemap/0.9
	    /// </summary>
	    [PortletEditable("Content","true")]
		public string DefaultNameSpace
		{
			get{return defaultNamespace;}
			set{defaultNamespace=value;}
		}
#endregion

        /// <summary>
        /// return data type
        /// </summary>
        [PortletControlType("dropdownlist", "xml"), PortletEditable("Content", "true")]
        public override string DataType
        {
            get { return resultDataType; }
            set { resultDataType = value; }
        }
        #endregion

        #region "Life cycle event handlers"

		protected override void CreateChildControls()
		{
			if(allowRawOutput!="true"||designMode=="true")
			{
				// The base call also runs the base class's own temporary-folder setup, because its
				// RenderPortletControl is private and is not replaced by the one here.
				base.CreateChildControls();
				renderXmlContainer();
                ContentPanel.Controls.Add(this.PortLetContentContainer);
                ContentPanel.Controls.Add(this.ContentIFrame);
			}
			else
			{
				// Raw mode creates a new iframe without the base ID or attributes and puts it and
				// the container directly in this control's Controls.
				renderXmlContainer();
				this.Controls.Add(this.PortLetContentContainer);
                ContentIFrame = new HtmlGenericControl("iframe");
                this.Controls.Add(ContentIFrame);

			}
			// Runs in both modes after the container and iframe exist, because every branch below
			// writes to them.
			RenderPortletControl();
		}

		private void renderXmlContainer()
		{
			// Each call creates a new span with the fixed ID PortLetContentContainer, replacing
			// any earlier reference.
			PortLetContentContainer=new HtmlGenericControl("span");
			PortLetContentContainer.ID="PortLetContentContainer";
			PortLetContentContainer.Style.Add("Width", "100%");
		}

		protected override void Render(HtmlTextWriter writer)
		{
			base.Render(writer);

			if(horAlign!="")
			{
				PortLetContentContainer.Style.Add("align",horAlign);
			}
        }
		# endregion
		
		#region "Render method"

		private void RenderPortletControl()
		{
			if(designMode!="true")
			{
				// First branch: icon mode off, XmlURL set, and either inline XSL or XslURL set.
				if(allowIcon.ToLower()!="true"&&xmlURL.Trim()!=""&&(innerXSL.Trim()!=""||xslURL.Trim()!=""))
				{
					#region "Double click edition"
					// Editing hooks are added only when the window state is set but not max, and
					// no refer page is set.
					if(WindowState.ToLower()!="max" & WindowState!="" && xmlURL.Trim()!="")
					{
						if(referPage=="")
						{
							// The double-click script opens XslURL in the text file editor and
							// then shows this portlet's properties for name and instance.
							string action="openEditor('~/Component/EditTextFile.aspx?path=" + xslURL + "');";
							action="openEditor('~/Component/EditTextFile.aspx?path=" + xslURL + "');" +
								"DisplayPortletProperty('" + name + "','" +
								instance + "');";
                            ContentPanel.Attributes.Add("title", "Double click to edit content");
                            // Hovering shows a pointer and highlights the panel border; mouse out
                            // restores the plain border colour.
                            ContentPanel.Attributes.Add("onmouseover","document.getElementById('" + ContentPanel.ClientID + "').style.cursor='pointer';document.getElementById('" + ContentPanel.ClientID + "').style.border=\"1px solid #FF10CF\";");
                            ContentPanel.Attributes.Add("onmouseout","document.getElementById('" + ContentPanel.ClientID + "').style.border=\"1px solid #B5BEC6\";"); 
                            ContentPanel.Attributes.Add("ondblclick",action);
						}
					}
					#endregion

					if(allowAutoBind.ToLower()=="true")
					{
						// Auto-bind always renders inline, so the iframe is hidden even when
						// allowFrame is "true".
						ContentIFrame.Visible=false;
						if(autoBindKey!="")
						{
							try
							{
								XmlDocument doc=new XmlDocument();
								// With no resolver, external DTDs and entities are not fetched
								// while parsing.
								doc.XmlResolver=null;
								// LoadXmlDocument returns the document text. When DefaultNameSpace
								// is set, that text is deleted first, e.g. xmlns="urn:a" becomes
								// xmlns="", so the plain names in the XPath below match.
								doc.LoadXml(defaultNamespace!="" ? LoadXmlDocument(xmlURL).Replace(defaultNamespace,"") : LoadXmlDocument(xmlURL));
								XmlNodeList nodes;
								// The XPath // plus autoBindKey selects every element with that
								// name at any depth, e.g. the key item finds each item element in
								// document order.
								if(doc!=null)
									nodes=doc.DocumentElement.SelectNodes("//" + autoBindKey);
								else
									return;
								string renderStr="";
								// The table opens with an empty row whose single cell spans 20
								// columns.
								renderStr="<table border=1><tr><td colspan='20'>" + "</td></tr>";
								// Elements without child nodes are skipped. Headings come from the
								// first node's children and are written only when that first node
								// has children; other rows may have a different number of cells.
								for(int i=0;i<nodes.Count;i++)
								{
									if(nodes[i].HasChildNodes )
									{
										if(i==0)
										{
											renderStr+="<tr>";
											for(int j=0;j<nodes[0].ChildNodes.Count;j++)
											{
												renderStr=renderStr + "<td>" + nodes[0].ChildNodes[j].Name + "</td>";
											}
											renderStr+="</tr>";
										}
										renderStr+="<tr>";
										for(int j=0;j<nodes[i].ChildNodes.Count;j++)
										{
											// Cell text is HTML-encoded but heading names are not.
											// An element that holds only text has one child named
											// #text, which gives a single #text column.
											renderStr=renderStr + "<td wrap='wrap'>" + HttpUtility.HtmlEncode(nodes[i].ChildNodes[j].InnerText) + "</td>";
										}
										renderStr+="</tr>";
									}
								}
								renderStr+="</table>";
								PortLetContentContainer.InnerHtml=renderStr;
							}
							catch(Exception ex)
							{
								// Any load, XPath or table-building error replaces the container
								// content with the exception message as plain text.
								PortLetContentContainer.InnerText=ex.Message;
							}
						}
					}
					else
					{
						try
						{
							if(allowFrame != "true")
							{
								// Inline XSL takes precedence over XslURL when both are set.
								if(innerXSL!="")
									PortLetContentContainer.InnerHtml=ParseXML(xmlURL.Trim(),innerXSL.Trim());
								else
									PortLetContentContainer.InnerHtml=ParseXML(xmlURL.Trim(),xslURL.Trim());
								ContentIFrame.Visible=false;
							}
							else
							{
								ContentIFrame.Visible=true;
								PortLetContentContainer.Visible=false;
								
								if(height.Trim()!="")
								{
									ContentIFrame.Attributes.Add("Height",height);
								}

								string temURL="";
                                string path = "";
                                // CreateTmpFile fills temURL for the iframe src and path for the
                                // file written below.
                                CreateTmpFile(ref temURL, ref path);

								if(File.Exists(path))
								{
									File.Delete(path);
								}	
								StreamWriter sw=File.CreateText(path);
								
								// The frame document starts with a stylesheet link to
								// defaultCssUrl, so the transformed markup is styled inside the
								// iframe.
								sw.Write("<link rel=\"stylesheet\" type=\"text/css\" media=\"all\" href=\"" + defaultCssUrl + "\" />");
								if(innerXSL.Trim()=="")
									sw.Write(ParseXML(xmlURL.Trim(),xslURL.Trim()));
								else
									sw.Write(ParseXML(xmlURL.Trim(),innerXSL.Trim()));
								sw.Close();
								ContentIFrame.Attributes.Add("src",temURL);
							}
						}
						catch(Exception ex)
						{
							// A failure from the transform or from file writing is shown in the
							// container with a loading error prefix.
							PortLetContentContainer.InnerText="loading error:" + ex.Message;
						}

					}
				}			
				else if(designMode!="true"&&allowIcon.ToLower()!="true"&&innerXML.Trim()!=""&&innerXSL.Trim()!="")
				{
					#region "Double click edition"
					// Second branch: inline XML and inline XSL both set, and the first branch did
					// not apply.
					if(WindowState.ToLower()!="max" & WindowState!="" && xmlURL.Trim()!="")
					{
						if(referPage=="")
						{
							string action="openEditor('~/Component/EditTextFile.aspx?path=" + xslURL + "');";
							action="openEditor('~/Component/EditTextFile.aspx?path=" + xslURL + "');" +
								"DisplayPortletProperty('" + name + "','" +
								instance + "');";
                            ContentPanel.Attributes.Add("title", "Double click to edit content");
                            ContentPanel.Attributes.Add("onmouseover","document.getElementById('" + ContentPanel.ClientID + "').style.cursor='pointer';document.getElementById('" + ContentPanel.ClientID + "').style.border=\"1px solid #FF10CF\";");
                            ContentPanel.Attributes.Add("onmouseout","document.getElementById('" + ContentPanel.ClientID + "').style.border=\"1px solid #B5BEC6\";"); 
							ContentPanel.Attributes.Add("ondblclick",action);
						}
					}
					#endregion
				
					if(allowFrame != "true")
					{
						PortLetContentContainer.InnerHtml=ParseXML(innerXML,innerXSL);
						ContentIFrame.Visible=false;
					}
					else
					{
						ContentIFrame.Visible=true;
						PortLetContentContainer.Visible=false;
						
						// Here the height goes into the iframe style, while the first branch sets
						// it as an attribute.
						if(height!="")
							ContentIFrame.Style.Add("Height",height);

						string temURL="";
						string path="";
						CreateTmpFile(ref temURL, ref path);
						
						if(File.Exists(path))
						{
							File.Delete(path);
						}	
						StreamWriter sw=File.CreateText(path);
						sw.Write("<link rel=\"stylesheet\" type=\"text/css\" media=\"all\" href=\"" + defaultCssUrl + "\" />");
						sw.Write(ParseXML(innerXML,innerXSL));
						sw.Close();
						ContentIFrame.Attributes.Add("src",temURL);
					}
				}
				else if(designMode != "true" && innerXML.Trim() != "")
				{
					// Third branch, XML without XSL. A value starting with "/" or "http" is
					// fetched with GetInternetFile; other text not ending in .xml is shown as is;
					// a relative .xml path is read from disk. The result is placed as raw HTML.
					if(innerXML.StartsWith("/") || innerXML.StartsWith("http"))
					{
						PortLetContentContainer.InnerHtml=GetInternetFile(innerXML);
					}
					else if(!innerXML.StartsWith("http") && !innerXML.EndsWith(".xml"))
					{
						PortLetContentContainer.InnerHtml=innerXML;
					}
					else if(!innerXML.StartsWith("http") && innerXML.EndsWith(".xml"))
					{
						string path=this.Context.Server.MapPath(innerXML);
						PortLetContentContainer.InnerHtml=File.ReadAllText(path);
					}
					ContentIFrame.Visible=false;
				}
				else if(designMode != "true" && innerXSL.Trim() != "")
				{
					// Fourth branch, XSL alone. Inline text or a local .xsl file is shown, while
					// an http value matches neither test and leaves the container empty.
					if(!innerXSL.StartsWith("http") && !innerXSL.EndsWith(".xsl"))
					{
						PortLetContentContainer.InnerHtml=innerXSL;
					}
					else if(!innerXSL.StartsWith("http") && innerXSL.EndsWith(".xsl"))
					{
						string path=this.Context.Server.MapPath(innerXSL);
						PortLetContentContainer.InnerHtml=File.ReadAllText(path);
					}
					ContentIFrame.Visible=false;
				}

			}
		}
		
		/// <summary>
		/// Get xml or html string of the content for output
		/// </summary>
		/// <returns></returns>
		public override string GetServiceData()
		{
			string returnedStr = "";
            string encodingName = contentEncoding;
            if (encodingName == "") encodingName = "utf-8";
            string xmlDeclaration = "<?xml version=\"1.0\" encoding=\"" + encodingName + "\"?>";
			// 判断是否跨域数据  Referrer
            if (acrossDomainAccess != "true")
            {
                if (this.Context.Request.UrlReferrer == null)
                {
                    return returnedStr;
                }
                // Unlike the base version, a different referrer host is refused for every flag
                // value except "true".
                if (this.Context.Request.UrlReferrer.Host != this.Context.Request.Url.Host )
                {
                    return returnedStr;
                }
            }
		
			// Uses the same source rules as the inline branches of RenderPortletControl, but
			// XmlURL and XslURL play no part here. With both XML and XSL empty, the result is an
			// empty string.
			if(innerXML.Trim()!=""&&innerXSL.Trim()!="")
			{
				returnedStr=ParseXML(innerXML,innerXSL);

			}
			else if(innerXML.Trim()!="" && innerXSL.Trim()=="")
			{
				if(innerXML.StartsWith("/") || innerXML.StartsWith("http"))
				{
					returnedStr=this.GetInternetFile(innerXML);
				}
				else if(!innerXML.StartsWith("http") && !innerXML.EndsWith(".xml"))
				{
					returnedStr=innerXML;
				}
				else if(!innerXML.StartsWith("http") && innerXML.EndsWith(".xml"))
				{
					string path=this.Context.Server.MapPath(innerXML);
					returnedStr=File.ReadAllText(path);
				}
			}
			else if(innerXML.Trim()=="" &&  innerXSL.Trim()!="")
			{
				if(!innerXSL.StartsWith("http") && !innerXSL.EndsWith(".xsl"))
				{
					returnedStr=innerXSL;
				}
				else if(!innerXSL.StartsWith("http") && innerXSL.EndsWith(".xsl"))
				{
					string path=this.Context.Server.MapPath(innerXSL);
					returnedStr=File.ReadAllText(path);
				}
			}

			return returnedStr;
		}

		protected string ParseXML(string xmlSource,string xslSource)
		{
			// These flags record whether each source is markup text rather than a path or URL to
			// load.
			bool xmlAsContent=false;
			bool xslAsContent=false;

			StringBuilder sb=new StringBuilder();
			StringWriter sw=new StringWriter(sb);

			try
			{
                XmlDocument objXmlDoc = new XmlDocument();
                objXmlDoc.XmlResolver = null;
				string newXMLPath="";
                // Order matters: a non-http value ending in .xml is a site file mapped to disk,
                // even when it starts with "/". Another value starting with "/" or "http" is
                // fetched as text. Any other text is parsed as inline XML. For example,
                // /data/list.xml is read from disk and /svc/list is fetched.
                if (xmlSource.EndsWith(".xml") && !xmlSource.StartsWith("http"))
				{
					newXMLPath= this.Context.Server.MapPath(xmlSource);
				}
                else if (xmlSource.StartsWith("/") || xmlSource.StartsWith("http"))
				{
					xmlSource=GetInternetFile(xmlSource);
					xmlAsContent=true;
				}
                else if (!xmlSource.StartsWith("http") && !xmlSource.EndsWith(".xml"))
				{
					xmlAsContent=true;
				}
				else
				{
					newXMLPath=xmlSource;
				}

				try
				{
					if(xmlAsContent)
					{
						objXmlDoc.LoadXml(xmlSource);
					}
					else
					{
						objXmlDoc.Load(newXMLPath);
					}
				}
				catch(Exception ex)
				{
					sb.Append("XML\u3000Coetent isn't available due to : <p>" + ex.Message + "</p>");
				}
              
				XslCompiledTransform objXSLTran = new XslCompiledTransform();
				string newXSLPath="";
				// A non-http .xsl value is mapped to disk, other non-http text is compiled inline,
				// and an http value is passed to XslCompiledTransform.Load as a URL.
				if(xslSource.EndsWith(".xsl") && !xslSource.StartsWith("http")) 
					newXSLPath=this.Context.Server.MapPath(xslSource);
                else if (!xslSource.StartsWith("http") && !xslSource.EndsWith(".xsl"))
				{
					xslAsContent=true;
				}
				else 
				{
					newXSLPath=xslSource;
				}
				try
				{
					if(xslAsContent)
					{
						// The inline text reaches the compiler through an XmlTextReader whose
						// resolving is switched off.
						TextWriter objTw=new StringWriter();
						objTw.Write(xslSource );
						TextReader objtr=new StringReader(objTw.ToString());
						XmlTextReader objXmlReader=new XmlTextReader(objtr);
						objXmlReader.XmlResolver=null;
						// XsltSettings(false,false) disables the document() function and embedded
						// script. Passing no resolver leaves xsl:import and xsl:include
						// unresolved.
						XsltSettings objXsltSettings=new XsltSettings(false,false); 
						objXSLTran.Load(objXmlReader,objXsltSettings,null); 
					}
					else
					{
						objXSLTran.Load(newXSLPath);
					}
				}
				catch(Exception ex)
				{
					sb.Append("XSL\u3000Coetent isn't available due to : <p>" + ex.Message + "</p>");
					// The stylesheet is retried from the text GetInternetFile returns for
					// newXSLPath. If this retry throws, the outer catch appends a parse failure
					// message instead.
					objXSLTran.Load(XmlReader.Create(new StringReader(this.GetInternetFile(newXSLPath))));
				}
              
				XmlWriterSettings objWriterSetting=new XmlWriterSettings();
				// The declaration is omitted because the result is inserted into HTML or an iframe
				// file. Transform output lands in the same StringBuilder after any earlier error
				// messages.
				objWriterSetting.OmitXmlDeclaration=true;
				XmlWriter strWriter=XmlWriter.Create(sb,objWriterSetting);
				objXSLTran.Transform(objXmlDoc,null,strWriter);
			}
			catch(Exception ex)
			{
				sb.Append("XML Parse failed due to : <p>" + ex.Message + "</p>");
			}
			return sb.ToString();
		}

		protected string LoadXmlDocument(string xmlpath)
		{
			bool xmlAsContent = false;
			StringBuilder sb=new StringBuilder();
			StringWriter sw=new StringWriter(sb);

			string returnedStr="";

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
			string xmlFile="";
            // Non-http .xml or .xsl paths are mapped to disk, other non-http text is parsed as
            // inline XML, and http values are loaded by URL. The returned text is the parsed
            // document's InnerXml, so its formatting can differ from the source.
            if (!xmlpath.StartsWith("http") && (xmlpath.EndsWith(".xml") || xmlpath.EndsWith(".xsl")))
			{
				xmlFile= this.Context.Server.MapPath(xmlpath);
			}
            else if (!xmlpath.StartsWith("http") && !xmlpath.EndsWith(".xml") && !xmlpath.EndsWith(".xsl"))
            {
                xmlAsContent = true;
            }
			else
			{
				xmlFile=xmlpath;
			}

			try
			{
				if(!xmlAsContent)
					doc.Load(xmlFile);
				else
					doc.LoadXml(xmlpath);
				returnedStr=doc.InnerXml;
			}
			catch(Exception ex)
			{
				// If loading or parsing fails, the unparsed text from GetInternetFile(xmlFile) is
				// returned instead.
				returnedStr=GetInternetFile(xmlFile); 
			}
			return returnedStr;
		}
		
		protected string GetXmlFromLocalURL(string localURL)
		{
            // Reads localURL through an XmlTextReader with resolving off and returns OuterXml,
            // which includes any XML declaration of the document.
            StringBuilder txtXiu = new StringBuilder();
			XmlTextReader reader = null;
			reader=new XmlTextReader(localURL);
			reader.XmlResolver=null;
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
			doc.Load(reader);
			return doc.OuterXml;
		}
		
		protected string replaceCharInXml(string xmlStr)
		{
			// The ampersand must be escaped first; otherwise the entities added by the later steps
			// would be escaped again, e.g. a less-than sign would end as &amp;lt;.
			if(xmlStr.IndexOf("&")!=-1)
				xmlStr=xmlStr.Replace("&", "&amp;");
			if(xmlStr.IndexOf("<")!=-1)
				xmlStr=xmlStr.Replace("<", "&lt;");
			if(xmlStr.IndexOf(">")!=-1)
				xmlStr=xmlStr.Replace(">", "&gt;");
			if(xmlStr.IndexOf("'")!=-1)
				xmlStr=xmlStr.Replace("'", "&apos;");
			if(xmlStr.IndexOf("\"")!=-1)
				xmlStr=xmlStr.Replace("\"", "&quot;");
			return xmlStr;
		}

		protected string reverseCharInXml(string xmlStr)
		{
			// Decoding &amp; first means a sequence such as &amp;lt; comes back as a less-than
			// sign, not as the text &lt;.
			if(xmlStr.IndexOf("&amp;")!=-1)
				xmlStr=xmlStr.Replace("&amp;","&");
			if(xmlStr.IndexOf("&lt;")!=-1)
				xmlStr=xmlStr.Replace("&lt;","<");
			if(xmlStr.IndexOf("&gt;")!=-1)
				xmlStr=xmlStr.Replace("&gt;",">");
			if(xmlStr.IndexOf("&apos;")!=-1)
				xmlStr=xmlStr.Replace("&apos;","'");
			if(xmlStr.IndexOf("&quot;")!=-1)
				xmlStr=xmlStr.Replace("&quot;","\"");
			return xmlStr;
		}
		# endregion

    }
}
