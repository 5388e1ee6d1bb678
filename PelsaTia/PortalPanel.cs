/*
 * Turns XML portal configuration into live ASP.NET portlet controls and writes edits back to those
 * files. A page layout file, whose path is kept in ViewState under "portletConfigurePath", lists
 * Portlet elements inside LayoutGroup and DefaultLayoutList elements. A site portlet list, loaded
 * lazily by SetPortletCinfiguration, plus an optional shared list named by its ShareListLink
 * attribute, supply the catalog. The render methods instantiate each Portlet, copy its attributes
 * into same-named string properties by reflection, then override flags according to windowstate,
 * EffectFrom/EffectTo and AccessRole. The save methods rebuild or patch these files, and the
 * property-grid methods build editing tables from attributes on portlet properties.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Reflection;
using System.Collections;
using System.Drawing;
using PelsaTia.CommonHelper;
using Image = System.Web.UI.WebControls.Image;

namespace PelsaTia
{
   /// <summary>
   /// Designer metadata: Text is the default property in the property grid, and ToolboxData is the
   /// markup template used when the control is dropped from the toolbox, with {0} replaced by the
   /// registered tag prefix.
   /// </summary>
   [
       DefaultProperty("Text"),
ToolboxData("<{0}:PortalPanel runat=server></{0}:PortalPanel>")
   ]
    public class PortalPanel: WebControl
    {
       protected Table PortletLayout;
       protected Table TaskBar;
       protected Panel AllPortLetPanel;
       protected Panel ControlPanel;
       protected LinkButton CustomButton;
       protected LinkButton CancelButton2;
       protected LinkButton ResetButton;
       public LinkButton customLink;
       public LinkButton saveLink;
       public LinkButton resetLink;
       public LinkButton cancelLink;
       /// <summary>
       /// Copied into each rendered portlet's UserID property, and passed to
       /// SiteUserHelper.GetSiteUserNode to find a per-user editor override when the property grid
       /// is built.
       /// </summary>
       protected string userID = "";
       /// <summary>
       /// Compared with the Name of the Allow children of any portlet that has a non-empty
       /// AccessRole attribute. The value "admin", in any letter case, passes every such check.
       /// </summary>
       protected string userRole = "";
       /// <summary>
       /// Mode string that drives the per-portlet overrides. An exact "" is the live view, where
       /// portlets outside their EffectFrom/EffectTo window are hidden. "min" and "layout" are
       /// design views, and "max" and "clone" are handled only by RenderPortlettoXML. Apart from
       /// the "" tests, all comparisons are done in lower case.
       /// </summary>
       protected string windowstate = "";
       protected string portletConfigurePath = "";
       protected string portletSiteKey = "";
       protected string defaultLayoutPath;

       /// <summary>
       /// Fixed size given to every portlet in the "min" and "clone" views: a narrow column width,
       /// and a 1px height that the portlet window is left to grow from.
       /// </summary>
       private string portletDesignWidth = "185px";
       private string portletDesignHeight = "1px";
       /// <summary>
       /// When this is "solid" in any letter case, the render paths force a solid content border, a
       /// visible title and a frame on every portlet, whatever its own attributes say.
       /// </summary>
       private string portletDesignBorder = "";
       /// <summary>
       /// Cached copy of the site configuration. An empty InnerXml serves as the "not loaded yet"
       /// flag, so SetPortletCinfiguration reads the file at most once per instance unless the load
       /// fails.
       /// </summary>
       private XmlDocument portletAllConfiguration = new XmlDocument();
       private XmlDocument templateDoc = new XmlDocument();
       /// <summary>
       /// Path of the site portlet list file. It stays "" until SetPortletCinfiguration resolves
       /// it, and the catalog, save, remove and render-fallback methods read that file from here.
       /// </summary>
       private string sitePortletListURL = "";
       private string portletPage = ""; //User page request the portlet manager
       /// <summary>
       /// Site configuration file path. SetPortletCinfiguration first copies it into
       /// sitePortletListURL, and SavePortletLayout reopens it to mark the edited page.
       /// </summary>
       private string siteConfigPath = "";
       
       [
Bindable(true),
Category("Appearance"),
DefaultValue("")
]
public string Text {
	get {

           return text;
	}
	set {
           text = value;
	}
}

  private String text;
  protected string userSelectedPortletList;
     /// <summary>
     /// Caret-terminated list of the portlet names already placed on the page, for example
     /// "News^Weather^". Both RenderPortlet overloads append to it, and RenderAllPortletList reads
     /// it to leave placed portlets out of the catalog.
     /// </summary>
     public string UserSelectedPortletList
     {
         get
         {
           // The getter returns "" when nothing is stored. The RenderPortlet overloads, however,
           // read ViewState directly and call ToString on it, so the host must assign this
           // property, even to "", before rendering.
           if (this.ViewState["UserSelectedPortletList"] != null)
               return this.ViewState["UserSelectedPortletList"].ToString();
           else
               return "";
         }

         set{
             this.ViewState["UserSelectedPortletList"] = value;
         }
     }
     
     /// <summary>
     /// Page used for LoadControl and Server.MapPath. WebPage sets it, and most render and bind
     /// methods overwrite it with the Page of the container they receive. LoadSharedPortletList,
     /// RemovePortletFromConfiguration and renderControlEvent rely on a value left here by an
     /// earlier call.
     /// </summary>
     private Page page;
     public Page WebPage {
         set {
             this.page = value;
         }
     }    
    
     public string UserID {
         get
         {
             return this.userID;
         }
         set
         {
             this.userID = value;
         }
     }    
    
     public string UserRole {
         get {
             return this.userRole;
         }

         set
         {
             this.userRole = value;
         }
     }

     /// <summary>
     /// Stored in ViewState so the path survives postbacks. Every loader and saver reads
     /// ViewState["portletConfigurePath"] directly, so the value set here is the only source for
     /// the page file.
     /// </summary>
     public string PortletConfigurePath
     {
         get {
             if (this.ViewState["portletConfigurePath"] != null)
                return this.ViewState["portletConfigurePath"].ToString();
             else
                return "";
         }

         set
         {
             this.ViewState["portletConfigurePath"] = value;
         }
     }   
    
     /// <summary>
     /// Site configuration path. SetPortletCinfiguration falls back to the mapped PreviewSiteKey
     /// request value only when this is "".
     /// </summary>
     public string SiteConfigurePath
     {
         get
         {
             return this.siteConfigPath;
         }

         set
         {
             this.siteConfigPath = value;
         }         
     }                         


     /// <summary>
     /// Sets the mode read by every render path. Typical values are "", "min", "layout", "max" and
     /// "clone", and everything except "" is compared case-insensitively.
     /// </summary>
     public string WindowsState
     {
         get {
             return this.windowstate;             
         }

         set
         {
             this.windowstate = value;
         }
     }

     /*Save the request page name*/
     public string PortletPage {
         get {
             return this.portletPage;             
         }

         set
         {
             portletPage = value;             
         }
     }       

     /// <summary>
     /// Width written into portlets in the "min" and "clone" views, and into layout-view portlets
     /// whose Display attribute is "false".
     /// </summary>
     public string PortletDesignWidth
     {
         get {
             return this.portletDesignWidth;                 
         }

         set
         {
             this.portletDesignWidth = value;             
         }
     }
     
     /// <summary>
     /// Height written into portlets in the "min" and "clone" views, where it replaces any Height
     /// attribute copied from the XML.
     /// </summary>
     public string PortletDesignHeight
     {
         get {
             return this.portletDesignHeight;                 
         }

         set
         {
             this.portletDesignHeight = value;             
         }
     }     

     /// <summary>
     /// Only the value "solid", compared in lower case, has an effect. It triggers the border,
     /// title and frame override at the end of each portlet render.
     /// </summary>
     public string PortletDesignBorder
     {
         get {
             return this.portletDesignBorder;
         }

         set
         {
             this.portletDesignBorder = value;
         }
     }
     
     /// <summary>
     /// Loads the site configuration once into portletAllConfiguration and records its path in
     /// sitePortletListURL. The path is siteConfigPath, or the mapped PreviewSiteKey request value
     /// when siteConfigPath is "". Because the whole body is skipped once the document holds XML,
     /// later calls leave sitePortletListURL as it is.
     /// </summary>
     private void SetPortletCinfiguration()
     {
         if (this.portletAllConfiguration.InnerXml == "")
         {
             /*Load Site configuration*/
             try
             {
                 this.sitePortletListURL = this.siteConfigPath;
                 // The fallback applies only when no site path was set and the request carries a
                 // non-empty PreviewSiteKey, which is mapped from a virtual path to a physical
                 // one.
                 if (sitePortletListURL == "" && this.Page.Request["PreviewSiteKey"]!=null && this.Page.Request["PreviewSiteKey"].ToString()!="")
                 {
                     sitePortletListURL = this.Page.Server.MapPath(this.Page.Request["PreviewSiteKey"].ToString());
                 }
                 // Load throws when the path is empty or the file is missing or malformed. The
                 // catch below keeps the document empty, so the next call tries again.
                 this.portletAllConfiguration.Load(this.sitePortletListURL);
             }
             catch (Exception exp)
             {
                 // The exception text is stored in a local and dropped, so callers learn of a
                 // failure only through an empty portletAllConfiguration or a later failure on
                 // sitePortletListURL.
                 string returnMessage = exp.Message;
             }
         }
     }

 /*
      * Render selected portlet from XML configuration to 
      * target control container -only support with
      * control layout inside the table.
      */
     public int RenderPortletList(Control layout,int tableIndex)
     {
         // Renders every portlet of one default layout into a single control and returns how many
         // Portlet nodes matched. It returns 0 when the page file path is unset, the file does not
         // exist, or the file fails to load.
         int returnSelectedPortletCount = 0;
         /* load XML file to reder the portlet manager*/
         XmlDocument doc = new XmlDocument();
         
             try
             {
                 // File.Exists is checked first, so a missing page file returns 0 quietly instead
                 // of going to the catch.
                 if (this.ViewState["portletConfigurePath"] != null && System.IO.File.Exists(this.ViewState["portletConfigurePath"].ToString()))
                     doc.Load(this.ViewState["portletConfigurePath"].ToString());
                 else
                     return returnSelectedPortletCount;
                     
                 // Loads the site configuration as well. Any failure inside it is swallowed there,
                 // so rendering from the page file goes on regardless.
                 SetPortletCinfiguration();

             }
             catch (Exception exp)
             {
                 string returnMessage = exp.Message;
                 return returnSelectedPortletCount;
             }

         /* process entire list selected portlet from specific layout*/
         XmlNodeList listNodes =  doc.DocumentElement.SelectNodes("//DefaultLayoutList[@Index='" + tableIndex + "']/LayoutGroup/Portlet");
         int selectedPortletCount = 0; //use to identity the portlet in the layout group
         // When nothing matches, the loop body never runs: layout keeps its current visibility and
         // 0 is returned.
         for (int i = 0; i < listNodes.Count; i++)
         {
             try
             {
                 
                 if (listNodes == null || listNodes.Count == 0)
                 {
                     if (this.windowstate.ToLower() == "layout")
                     {
                         layout.Visible = true;
                     }
                     else if (this.windowstate.ToLower() != "min")
                     {
                         layout.Visible = false;
                     }
                 }
                 else
                 {
                     // Each matched portlet makes the target visible and is rendered straight into
                     // it. A failure on one portlet is caught per iteration, so the rest still
                     // render.
                     selectedPortletCount = selectedPortletCount + 1;
                     layout.Visible = true;
                     this.RenderPortlet(listNodes[i], i, layout);
                     // After any successful iteration the result is the total number of matches.
                     // With three Portlet nodes the method returns 3, even if one of them failed
                     // to load.
                     returnSelectedPortletCount = listNodes.Count;                    
                 }
             }
             catch (Exception exp)
             {
                 string returnMessage = exp.Message;
             }
         }
         
         return returnSelectedPortletCount;
     }
     
     /// <summary>
     /// Builds one portlet control from its XML node and adds it to layout, in a fixed order. First
     /// the name is recorded and the control is created. Then XML attributes are copied in, date
     /// rules applied, context properties set, and view-specific flags applied. The role lock-down
     /// and the border override come last. Later steps overwrite earlier ones, and any uncaught
     /// exception drops the portlet without adding it.
     /// </summary>
     private void RenderPortlet(XmlNode node, int cellIndex, Control layout)
     {
         try
         {
            // Takes the Page from the target so LoadControl and the request lookups below work
            // even when WebPage was never set.
            this.page = layout.Page;
            XmlNode currentNode = node;
            XmlAttributeCollection controlAttributes = currentNode.Attributes;
            // Appends "Name^", so "" becomes "News^" and then "News^Weather^". A null ViewState
            // entry throws here, and the outer catch then drops this portlet.
            this.ViewState["UserSelectedPortletList"] = this.ViewState["UserSelectedPortletList"].ToString() + controlAttributes.GetNamedItem("Name").Value + "^";
            
            Control ctrl = null;
            // A Type ending in ".ascx" is loaded as a user control by virtual path. Any other
            // value is resolved with Type.GetType, so it needs a name that Type.GetType can find,
            // normally an assembly-qualified one.
            if (controlAttributes.GetNamedItem("Type").Value.EndsWith(".ascx"))
            {
                ctrl = this.page.LoadControl(controlAttributes.GetNamedItem("Type").Value);
            }
            else
            {
                ctrl = page.LoadControl(Type.GetType(controlAttributes.GetNamedItem("Type").Value),null);
            }
             
            // No control, nothing to add: the portlet is skipped without touching the layout.
            if (ctrl == null)
                return;

            
            Type ctrlType = ctrl.GetType();
            //extract defined properties from configuration file
            for (int i = 0; i < controlAttributes.Count; i++)
             {
                 try
                 {
                     ctrlType.GetProperty(controlAttributes[i].Name, typeof(string)).SetValue(ctrl, controlAttributes[i].Value, null);
                 }
                 catch (Exception exp)
                 {
                     string returnMessage = exp.Message;
                 }
             }

            //Judge whether portlet still ative or not
            DateTime now = DateTime.Now;
            DateTime effectFrom;
            DateTime effectTo;
            // Exact empty string means the live view. Here a portlet outside its date window is
            // hidden by setting Display to "false", and no message is shown.
            if (this.windowstate == "")
            {
                try
                {
                    // Blank or missing dates impose no limit. DateTime.Parse follows the current
                    // culture, and a parse failure skips the rest of this date block through the
                    // catch. For example, EffectFrom set to tomorrow gives Compare(now, from) < 0,
                    // so the portlet is hidden.
                    if (controlAttributes.GetNamedItem("EffectFrom") != null && controlAttributes.GetNamedItem("EffectFrom").Value.Trim() != "")
                    {
                        effectFrom = DateTime.Parse(controlAttributes.GetNamedItem("EffectFrom").Value);
                        if (DateTime.Compare(now, effectFrom) < 0)
                        {
                            ctrlType.GetProperty("Display").SetValue(ctrl, "false", null);
                            
                        }
                    }

                    if (controlAttributes.GetNamedItem("EffectTo") != null && controlAttributes.GetNamedItem("EffectTo").Value.Trim() != "")
                    {
                        effectTo = DateTime.Parse(controlAttributes.GetNamedItem("EffectTo").Value);
                        // A positive Compare means now is later than EffectTo, so the content has
                        // expired and is hidden as well.
                        if (DateTime.Compare(now, effectTo) > 0)
                        {
                            ctrlType.GetProperty("Display").SetValue(ctrl, "false", null);
                        }
                    }
                }
                catch (Exception exp)
                {
                    string re = exp.Message;
                }
            }
            else
             {
                 // In every design mode the portlet stays visible and explains its state in the
                 // title and description, so an editor can still find and fix its dates.
                 try
                 {                                         
                     if (controlAttributes.GetNamedItem("EffectFrom") != null && controlAttributes.GetNamedItem("EffectFrom").Value.Trim() != "")
                     {
                         effectFrom =DateTime.Parse(controlAttributes.GetNamedItem("EffectFrom").Value);
                         if (DateTime.Compare(now, effectFrom) < 0)
                         {
                             ctrlType.GetProperty("Title").SetValue(ctrl, "content not active !", null);
                             // Reads the Title attribute; when it is missing, the exception is
                             // caught and the rest of this date block is skipped.
                             ctrlType.GetProperty("Description").SetValue(ctrl, controlAttributes.GetNamedItem("Title").Value+ " is not in active date yet !Please check EffectFrom date property", null);
                             
                         }
                     }

                    if (controlAttributes.GetNamedItem("EffectTo") != null && controlAttributes.GetNamedItem("EffectTo").Value.Trim() != "")
                     {
                         effectTo = DateTime.Parse(controlAttributes.GetNamedItem("EffectTo").Value);
                         if (DateTime.Compare(now, effectTo) > 0)
                         {
                             ctrlType.GetProperty("Title").SetValue(ctrl, "Content expired !", null);
                             ctrlType.GetProperty("Description").SetValue(ctrl,  controlAttributes.GetNamedItem("Title").Value + " is expired !Please check EffectTo date property", null);
                             // An expired portlet also gets a grey title bar and cannot be moved.
                             // Later view-specific steps may set AllowMove again.
                             ctrlType.GetProperty("TitleBackColor").SetValue(ctrl, "#999999", null);
                             ctrlType.GetProperty("AllowMove").SetValue(ctrl, "false", null);
                         }
                     }
                 }
                 catch (Exception exp)
                 {
                     string re = exp.Message;
                 }
             }

            /*pass tenant sit configuration path, page key and page's location path into the portlet*/ 
            try
            {
               
                // Passes the site, page and user context into the portlet. All of these calls
                // share one try, so the first missing property or absent request value stops the
                // remaining ones. For example, a request without "page" leaves SiteName, SiteURL
                // and the rest unset.
                ctrlType.GetProperty("Name").SetValue(ctrl, controlAttributes.GetNamedItem("Name").Value, null);
                // SiteKey is passed as it is and may be null, while the other request values are
                // converted with ToString and so must be present.
                ctrlType.GetProperty("SiteKey").SetValue(ctrl, Context.Request["SiteKey"], null);
                ctrlType.GetProperty("PageKey").SetValue(ctrl, page.Request["page"].ToString(), null);//this is necessary to identity the where page loaded the portlet manager
                ctrlType.GetProperty("ContainerPage").SetValue(ctrl, this.page, null);
                ctrlType.GetProperty("SiteName").SetValue(ctrl, page.Request["SiteName"].ToString(),null);
                ctrlType.GetProperty("SiteURL").SetValue(ctrl, page.Request["SiteURL"].ToString(),null);
                // Passes the page file path, so the portlet can locate and edit its own
                // configuration node.
                ctrlType.GetProperty("PageConfigPath").SetValue(ctrl, this.ViewState["portletConfigurePath"], null);
                
                ctrlType.GetProperty("WindowState").SetValue(ctrl, this.windowstate,null);
                ctrlType.GetProperty("HostedFrom").SetValue(ctrl, "page",null);
                ctrlType.GetProperty("AllowDelete").SetValue(ctrl, "true",null);
                ctrlType.GetProperty("UserID").SetValue(ctrl, this.userID, null);
            }
            catch (Exception exp)
            {
                string returnMessage = exp.Message;
            }

            /*only Portletmanager can pass the webstate into the ctrol*/
            ctrlType.GetProperty("WindowState").SetValue(ctrl, this.windowstate, null);
            // "min" is the design palette. It sets a fixed design size, enables move/max/min,
            // forces Display on and sets PortletDesignMode, so date-hidden or hidden portlets
            // remain editable. An empty Title is replaced by the portlet Name, which keeps the
            // window header readable.
            if (this.windowstate.ToLower() == "min")
            {		
                ctrlType.GetProperty("Display").SetValue(ctrl,"true", null);
				if(controlAttributes.GetNamedItem("Title").Value.Trim()=="")
				{
					ctrlType.GetProperty("Title").SetValue(ctrl, controlAttributes.GetNamedItem("Name").Value.Trim(), null);
				}
                ctrlType.GetProperty("Height", typeof(string)).SetValue(ctrl, this.portletDesignHeight, null);
                ctrlType.GetProperty("Width", typeof(string)).SetValue(ctrl, this.portletDesignWidth, null); 
                ctrlType.GetProperty("AllowMove").SetValue(ctrl, "true",null);
                ctrlType.GetProperty("AllowMax").SetValue(ctrl, "true",null);
                ctrlType.GetProperty("AllowMin").SetValue(ctrl, "true",null);
                ctrlType.GetProperty("Display").SetValue(ctrl, "true",null);
                ctrlType.GetProperty("PortletDesignMode").SetValue(ctrl, "true",null);
                
                // Any non-empty AllowRawOutput attribute, whatever its value, is turned off in the
                // design view.
                if (controlAttributes.GetNamedItem("AllowRawOutput") != null && controlAttributes.GetNamedItem("AllowRawOutput").Value != "")
                {
                    ctrlType.GetProperty("AllowRawOutput").SetValue(ctrl, "false",null);
                }
                
                // The help button is offered only when the portlet has help content, inline HTML
                // or a URL.
                if ((controlAttributes.GetNamedItem("HelpHTML") != null && controlAttributes.GetNamedItem("HelpHTML").Value!="") ||
                        (controlAttributes.GetNamedItem("HelpURL") != null && controlAttributes.GetNamedItem("HelpURL").Value != ""))
                {
                    ctrlType.GetProperty("AllowHelp").SetValue(ctrl, "true", null);
                }
                    ctrlType.GetProperty("AllowResize").SetValue(ctrl, "false",null);
                    
                    // ReferPage is stamped onto portlets by UpdatePageFromTemplate. Such portlets
                    // come from a template page, so they are greyed and cannot be deleted or moved
                    // here.
                    if (controlAttributes.GetNamedItem("ReferPage") != null && controlAttributes.GetNamedItem("ReferPage").Value != "")
                    {
                        ctrlType.GetProperty("TitleBackColor").SetValue(ctrl, "#999999", null);
                        ctrlType.GetProperty("AllowDelete").SetValue(ctrl, "false", null);
                        ctrlType.GetProperty("AllowMove").SetValue(ctrl, "false", null);
                    }
                

            }
            else if (this.windowstate.ToLower() == "layout")
             {

                 // "layout" shows each portlet with title and move handle and switches
                 // PortletDesignMode off. These calls need Height and Width attributes on the
                 // node: evaluating the checks below on a missing one throws, and the outer catch
                 // drops the portlet.
                 ctrlType.GetProperty("AllowRawOutput").SetValue(ctrl, "false",null);
                 ctrlType.GetProperty("AllowTitle").SetValue(ctrl, "true", null);                 
                 ctrlType.GetProperty("AllowMove").SetValue(ctrl, "true", null);
                 ctrlType.GetProperty("Display").SetValue(ctrl, "true",null);
                 ctrlType.GetProperty("PortletDesignMode").SetValue(ctrl, "false",null);
                 if (controlAttributes.GetNamedItem("Height").Value.Trim() == "" || controlAttributes.GetNamedItem("Height").Value == "0")
                 {
                 }

                 if (controlAttributes.GetNamedItem("Width").Value.Trim() == "" || controlAttributes.GetNamedItem("Width").Value == "0")
                 {
                 }
                 // A portlet hidden through Display="false" collapses to zero height at the design
                 // width without a border, so it keeps its place in the column and can still be
                 // picked up.
                 if (controlAttributes.GetNamedItem("Display") != null && controlAttributes.GetNamedItem("Display").Value.ToLower() == "false")
                 {
                     ctrlType.GetProperty("Height", typeof(String)).SetValue(ctrl, "0", null);
                     ctrlType.GetProperty("Width", typeof(String)).SetValue(ctrl,this.portletDesignWidth , null);
                     ctrlType.GetProperty("ContentBorderType").SetValue(ctrl, "none", null);
                 }
                 
                 ctrlType.GetProperty("AllowResize").SetValue(ctrl, "true", null);
                 
                 // Template-derived portlets stay locked in the layout view too, even though
                 // AllowResize was just turned on.
                 if (controlAttributes.GetNamedItem("ReferPage") != null && controlAttributes.GetNamedItem("ReferPage").Value != "")
                 {
                     ctrlType.GetProperty("TitleBackColor").SetValue(ctrl, "#999999", null);
                     ctrlType.GetProperty("AllowDelete").SetValue(ctrl, "false", null);
                     ctrlType.GetProperty("AllowMove").SetValue(ctrl, "false", null);
                 }

                 // A borderless portlet is given a solid border in the layout view so its bounds
                 // are visible while it is arranged.
                 if (controlAttributes.GetNamedItem("ContentBorderType") != null && controlAttributes.GetNamedItem("ContentBorderType").Value == "none")
                 {
                     ctrlType.GetProperty("ContentBorderType").SetValue(ctrl, "solid", null);
                 }
                 
             }
            
            // check role is displayed in the page
            if (controlAttributes.GetNamedItem("AccessRole") != null && controlAttributes.GetNamedItem("AccessRole").Value.Trim() != "") //check dispaly role
            {
                // XPathLiteral quotes the role for use in XPath. Only the presence of AccessRole
                // is tested, not its value: the portlet must list the current role as an Allow
                // child, otherwise it is greyed, locked and hidden.
                XmlNode roleNode = currentNode.SelectSingleNode("Allow[@Name=" + SiteUserHelper.XPathLiteral(this.userRole) + "]");
                // The "admin" role, in any letter case, bypasses the Allow list entirely.
                if (roleNode == null && this.userRole.ToLower() != "admin")
                {
                    ctrlType.GetProperty("TitleBackColor").SetValue(ctrl, "#999999", null);
                    ctrlType.GetProperty("AllowDelete").SetValue(ctrl, "false", null);
                    ctrlType.GetProperty("AllowMove").SetValue(ctrl, "false", null);
                    ctrlType.GetProperty("AllowResize").SetValue(ctrl, "false", null);
                    ctrlType.GetProperty("AllowMax").SetValue(ctrl, "false", null);
                    ctrlType.GetProperty("AllowEdit").SetValue(ctrl, "false", null);
                    ctrlType.GetProperty("Display").SetValue(ctrl, "false", null);
                }
            
            }
            // Runs after the role step, so a solid border and frame are applied even to a portlet
            // the role check has just hidden.
            if (this.portletDesignBorder.ToLower() == "solid") {
              
                ctrlType.GetProperty("ContentBorderType").SetValue(ctrl, "solid", null);
                ctrlType.GetProperty("AllowTitle").SetValue(ctrl, "true", null);
                ctrlType.GetProperty("AllowFrame").SetValue(ctrl, "true", null);
                // A blank Title falls back to Name so the forced title bar is not empty. A missing
                // Title attribute throws, and the outer catch drops the portlet.
                if (controlAttributes.GetNamedItem("Title").Value == "") ctrlType.GetProperty("Title").SetValue(ctrl, controlAttributes.GetNamedItem("Name").Value, null);                
                
            }


            // The control joins the tree only after all properties are set, so its own lifecycle
            // sees the final values.
            layout.Controls.Add(ctrl);                           

         }
         catch (Exception exp)
         {
             // Any failure above drops this portlet quietly; the caller's loop continues with the
             // next one.
             string returnMessage = exp.Message;
         }
     }
     
     /*Layout with render with table layout*/
     public int RenderPortletList(Table layout, int tableIndex)
     {
         // Renders one default layout into a table: cell i of the first row receives the portlets
         // of the i-th LayoutGroup. The return value is the portlet count of the last non-empty
         // group handled, not a total. For example, groups holding 2, 0 and 3 portlets return 3.
         int returnSelectedPortletCount = 0;        
         /* load XML file to reder the portlet manager*/
         XmlDocument doc = new XmlDocument();
         
             try
             {
                 // Returns 0 without rendering when the path is unset or the file is missing. Load
                 // errors also return 0 through the catch.
                 if (this.ViewState["portletConfigurePath"] != null && System.IO.File.Exists(this.ViewState["portletConfigurePath"].ToString()))
                     doc.Load(this.ViewState["portletConfigurePath"].ToString());
                 else
                     return returnSelectedPortletCount;

                 SetPortletCinfiguration();
             }
             catch (Exception exp)
             {
                 string returnMessage = exp.Message;
                 return returnSelectedPortletCount;
             }

         /* process entire list selected portlet from specific layout*/
         XmlNodeList layoutGroup =  doc.DocumentElement.SelectNodes("//DefaultLayoutList[@Index='" + tableIndex + "']/LayoutGroup");
         XmlNodeList listNodes;
         
         int selectedPortletCount = 0; //use to identity the portlet in the layout group
         // Read outside any try, so a table without rows throws to the caller. When there are more
         // cells than groups, layoutGroup[i] is null for the extra cells, and the per-cell catch
         // leaves them untouched.
         int cellCount = layout.Rows[0].Cells.Count ;

         for (int i = 0; i < cellCount; i++)
         {
             try
             {
                 listNodes = layoutGroup[i].SelectNodes("./Portlet");

                 // An empty group behaves differently by mode. In "layout" the cell stays visible
                 // as a drop target, in "min" it is left as it is, and in any other mode it is
                 // hidden and given zero width.
                 if (listNodes == null ||listNodes.Count == 0)
                 {                     
                     if (this.windowstate.ToLower() == "layout")
                     {
                         layout.Rows[0].Cells[i].Visible = true;
                     }
                     else if (this.windowstate.ToLower() != "min")
                     {
                         layout.Rows[0].Cells[i].Visible = false;
                         // Zero width lets the remaining columns take up the space of the empty
                         // one.
                         layout.Rows[0].Cells[i].Width = new Unit("0");
                     }
                 }
                 else
                 {
                     selectedPortletCount = selectedPortletCount + 1;
                     layout.Rows[0].Cells[i].Visible = true; 
                     // Passes the whole node list and the cell index, so the overload below adds
                     // every portlet of this group into the matching cell.
                     RenderPortlet(listNodes, i, layout);
                     returnSelectedPortletCount = listNodes.Count;                    
                 }
             }
             catch (Exception exp)
             {
                 string returnMessage = exp.Message;
             }
         }
         
         return returnSelectedPortletCount;
     }


     /// <summary>
     /// Table version of RenderPortlet. It applies the same pipeline to every node of a group and
     /// adds each control to Rows[0].Cells[cellIndex]. A single try wraps the whole loop, so an
     /// uncaught failure on one portlet also stops the portlets after it in that group.
     /// </summary>
     private void RenderPortlet(XmlNodeList nodelist, int cellIndex,Table targetTable)
     {
         try
         {
             // Takes the Page from the table, as the single-node overload does, for LoadControl
             // and the request lookups.
             this.page = targetTable.Page;
             for (int i = 0; i < nodelist.Count; i++)
             {
                 XmlNode currentNode = nodelist[i];
                 XmlAttributeCollection controlAttributes = currentNode.Attributes;
                 // The same "Name^" bookkeeping as the single-node overload. A null ViewState
                 // entry throws here and ends the whole group through the outer catch.
                 this.ViewState["UserSelectedPortletList"] = this.ViewState["UserSelectedPortletList"].ToString() + controlAttributes.GetNamedItem("Name").Value + "^";
                 
                 Control ctrl = null;
                 // A virtual path ending in ".ascx" is loaded as a user control, and anything else
                 // is resolved as a type name.
                 if (controlAttributes.GetNamedItem("Type").Value.EndsWith(".ascx"))
                 {
                     ctrl = this.page.LoadControl(controlAttributes.GetNamedItem("Type").Value);
                 }
                 else
                 {
                     ctrl = this.page.LoadControl(Type.GetType(controlAttributes.GetNamedItem("Type").Value),null);
                 }
                 
                 // An unloadable entry is skipped with continue, so the other portlets of the
                 // group still render.
                 if (ctrl == null)
                     continue;

                 Type ctrlType = ctrl.GetType();
                 //extract defined properties from configuration file
                 for (int j = 0; j < controlAttributes.Count; j++)
                 {
                     try
                     {
                         ctrlType.GetProperty(controlAttributes[j].Name, typeof(string)).SetValue(ctrl, controlAttributes[j].Value, null);
                     }
                     catch (Exception exp)
                     {
                         string returnMessage = exp.Message;
                     }
                 }

                 DateTime now = DateTime.Now;
                 DateTime effectFrom;
                 DateTime effectTo;

                 // Live view: portlets outside their EffectFrom/EffectTo window are hidden.
                 if (this.windowstate == "")
                 {
                     try
                     {
                         // Parse errors or a missing attribute end this date block through its
                         // catch, while the portlet itself still renders.
                         if (controlAttributes.GetNamedItem("EffectFrom") != null && controlAttributes.GetNamedItem("EffectFrom").Value.Trim() != "")
                         {
                             effectFrom = DateTime.Parse(controlAttributes.GetNamedItem("EffectFrom").Value);
                             if (DateTime.Compare(now, effectFrom) < 0)
                             {
                                 ctrlType.GetProperty("Display").SetValue(ctrl, "false", null);
                             }
                         }

                         if (controlAttributes.GetNamedItem("EffectTo") != null && controlAttributes.GetNamedItem("EffectTo").Value.Trim() != "")
                         {
                             effectTo = DateTime.Parse(controlAttributes.GetNamedItem("EffectTo").Value);
                             if (DateTime.Compare(now, effectTo) > 0)
                             {
                                 ctrlType.GetProperty("Display").SetValue(ctrl, "false", null);
                             }
                         }
                     }
                     catch (Exception exp)
                     {
                         string re = exp.Message;
                     }
                 }
                 else
                 {
                     // In design views, inactive or expired portlets stay visible with an
                     // explanatory title and description instead.
                     try
                     {
                         if (controlAttributes.GetNamedItem("EffectFrom") != null && controlAttributes.GetNamedItem("EffectFrom").Value.Trim() != "")
                         {
                             effectFrom = DateTime.Parse(controlAttributes.GetNamedItem("EffectFrom").Value);
                             if (DateTime.Compare(now, effectFrom) < 0)
                             {
                                 ctrlType.GetProperty("Title").SetValue(ctrl, "content not active !", null);
                                 ctrlType.GetProperty("Description").SetValue(ctrl, controlAttributes.GetNamedItem("Title").Value + " is not in active date yet !Please check EffectFrom date property", null);
                                 
                             }
                         }

                         if (controlAttributes.GetNamedItem("EffectTo") != null && controlAttributes.GetNamedItem("EffectTo").Value.Trim() != "")
                         {
                             effectTo = DateTime.Parse(controlAttributes.GetNamedItem("EffectTo").Value);
                             if (DateTime.Compare(now, effectTo) > 0)
                             {
                                 ctrlType.GetProperty("Title").SetValue(ctrl, "Content expired !", null);
                                 // This needs the Title attribute; without it the exception is
                                 // caught and the grey, locked styling below is skipped.
                                 ctrlType.GetProperty("Description").SetValue(ctrl, controlAttributes.GetNamedItem("Title").Value + " is expired !Please check EffectTo date property", null);
                                 ctrlType.GetProperty("TitleBackColor").SetValue(ctrl, "#999999", null);
                                 ctrlType.GetProperty("AllowMove").SetValue(ctrl, "false", null);
                             }


                         }

                     }
                     catch (Exception exp)
                     {
                         string re = exp.Message;
                     }
                 }

                 /*pass tenant sit configuration path, page key and page's location path into the portlet*/
                 try
                 {
                     // Context properties, as in the single-node overload. The first failure in
                     // this try skips the rest of them.
                     ctrlType.GetProperty("Name").SetValue(ctrl, controlAttributes.GetNamedItem("Name").Value, null); 
                     ctrlType.GetProperty("SiteKey").SetValue(ctrl, Context.Request["SiteKey"], null);
                     ctrlType.GetProperty("PageKey").SetValue(ctrl, page.Request["page"].ToString(), null);//this is necessary to identity the where page loaded the portlet manager
                     ctrlType.GetProperty("ContainerPage").SetValue(ctrl, this.page, null);
                     ctrlType.GetProperty("SiteName").SetValue(ctrl, page.Request["SiteName"].ToString(), null);
                     ctrlType.GetProperty("SiteURL").SetValue(ctrl, page.Request["SiteURL"].ToString(), null);
                     ctrlType.GetProperty("PageConfigPath").SetValue(ctrl, this.ViewState["portletConfigurePath"], null);
                     
                     ctrlType.GetProperty("WindowState").SetValue(ctrl, this.windowstate,null);
                     ctrlType.GetProperty("HostedFrom").SetValue(ctrl, "page",null);
                     ctrlType.GetProperty("AllowDelete").SetValue(ctrl, "true",null);
                     ctrlType.GetProperty("UserID").SetValue(ctrl, this.userID, null);
                 }
                 catch (Exception exp)
                 {
                     string returnMessage = exp.Message;
                 }

                 /*only Portletmanager can pass the webstate into the ctrol*/
                 ctrlType.GetProperty("WindowState").SetValue(ctrl, this.windowstate, null);
                 // Design palette settings for "min", matching the single-node overload.
                 if (this.windowstate.ToLower() == "min")
                 {
                     ctrlType.GetProperty("Display").SetValue(ctrl, "true", null);
                     if (controlAttributes.GetNamedItem("Title").Value.Trim() == "")
                     {
                         ctrlType.GetProperty("Title").SetValue(ctrl, controlAttributes.GetNamedItem("Name").Value.Trim(), null);
                     }

                     ctrlType.GetProperty("Height", typeof(string)).SetValue(ctrl, this.portletDesignHeight, null);
                     ctrlType.GetProperty("Width", typeof(string)).SetValue(ctrl, this.portletDesignWidth, null);
                     ctrlType.GetProperty("AllowMove").SetValue(ctrl, "true", null);
                     ctrlType.GetProperty("AllowMax").SetValue(ctrl, "true", null);
                     ctrlType.GetProperty("AllowMin").SetValue(ctrl, "true", null);
                     ctrlType.GetProperty("Display").SetValue(ctrl, "true", null);
                     ctrlType.GetProperty("PortletDesignMode").SetValue(ctrl, "true",null);
                     // Any non-empty AllowRawOutput attribute is switched off in the design
                     // palette.
                     if (controlAttributes.GetNamedItem("AllowRawOutput") != null && controlAttributes.GetNamedItem("AllowRawOutput").Value != "")
                     {
                         ctrlType.GetProperty("AllowRawOutput").SetValue(ctrl, "false", null);
                     }

                     if ((controlAttributes.GetNamedItem("HelpHTML") != null && controlAttributes.GetNamedItem("HelpHTML").Value != "") ||
                        (controlAttributes.GetNamedItem("HelpURL") != null && controlAttributes.GetNamedItem("HelpURL").Value != ""))
                     {
                         ctrlType.GetProperty("AllowHelp").SetValue(ctrl, "true", null);
                     }
                     ctrlType.GetProperty("AllowResize").SetValue(ctrl, "false", null);

                     // Portlets inherited from a template page stay greyed and cannot be deleted
                     // or moved.
                     if (controlAttributes.GetNamedItem("ReferPage") != null && controlAttributes.GetNamedItem("ReferPage").Value != "")
                     {
                         ctrlType.GetProperty("TitleBackColor").SetValue(ctrl, "#999999", null);
                         ctrlType.GetProperty("AllowDelete").SetValue(ctrl, "false", null);
                         ctrlType.GetProperty("AllowMove").SetValue(ctrl, "false", null);
                     }
                 }
                 else if (this.windowstate.ToLower() == "layout")
                 {

                     // Layout view. It again needs the Height and Width attributes, whose absence
                     // throws to the outer catch and stops this cell.
                     ctrlType.GetProperty("AllowRawOutput").SetValue(ctrl, "false", null);
                     ctrlType.GetProperty("AllowTitle").SetValue(ctrl, "true", null);
                     ctrlType.GetProperty("AllowMove").SetValue(ctrl, "true", null);
                     ctrlType.GetProperty("Display").SetValue(ctrl, "true", null);
                     ctrlType.GetProperty("PortletDesignMode").SetValue(ctrl, "false",null);
                     if (controlAttributes.GetNamedItem("Height").Value.Trim() == "" || controlAttributes.GetNamedItem("Height").Value == "0")
                     {
                     }

                     if (controlAttributes.GetNamedItem("Width").Value.Trim() == "" || controlAttributes.GetNamedItem("Width").Value == "0")
                     {
                     }
                     // Hidden portlets collapse to zero height at the design width without a
                     // border, so they can still be arranged.
                     if (controlAttributes.GetNamedItem("Display") != null && controlAttributes.GetNamedItem("Display").Value.ToLower() == "false")
                     {
                         ctrlType.GetProperty("Height", typeof(String)).SetValue(ctrl, "0", null);
                         ctrlType.GetProperty("Width", typeof(String)).SetValue(ctrl,this.portletDesignWidth , null);
                         ctrlType.GetProperty("ContentBorderType").SetValue(ctrl, "none", null);

                     }

                     ctrlType.GetProperty("AllowResize").SetValue(ctrl, "true",null);

                     if (controlAttributes.GetNamedItem("ReferPage") != null && controlAttributes.GetNamedItem("ReferPage").Value != "")
                     {
                         ctrlType.GetProperty("TitleBackColor").SetValue(ctrl, "#999999", null);
                         ctrlType.GetProperty("AllowDelete").SetValue(ctrl, "false", null);
                         ctrlType.GetProperty("AllowMove").SetValue(ctrl, "false", null);
                     }

                    
                     // Borderless portlets get a solid border so they can be seen while the layout
                     // is edited.
                     if (controlAttributes.GetNamedItem("ContentBorderType") != null && controlAttributes.GetNamedItem("ContentBorderType").Value == "none")
                     {
                         ctrlType.GetProperty("ContentBorderType").SetValue(ctrl, "solid", null);
                     }

                 }

                 /*Begin buiness protection: for protal suject*/
                 // see check role is displayed in the page
                 if (controlAttributes.GetNamedItem("AccessRole") != null && controlAttributes.GetNamedItem("AccessRole").Value.Trim() != "") //check dispaly role
                 {
                     // The Allow child must name the current role, unless the role is "admin".
                     // Otherwise every editing affordance is removed and the portlet is hidden.
                     XmlNode roleNode = nodelist[i].SelectSingleNode("Allow[@Name=" + SiteUserHelper.XPathLiteral(this.userRole) + "]");
                     if (roleNode == null && this.userRole.ToLower() != "admin")
                     {
                         ctrlType.GetProperty("TitleBackColor").SetValue(ctrl, "#999999", null);
                         ctrlType.GetProperty("AllowDelete").SetValue(ctrl, "false", null);
                         ctrlType.GetProperty("AllowMove").SetValue(ctrl, "false", null);
                         ctrlType.GetProperty("AllowResize").SetValue(ctrl, "false", null);
                         ctrlType.GetProperty("AllowMax").SetValue(ctrl, "false", null);
                         ctrlType.GetProperty("AllowEdit").SetValue(ctrl, "false", null); 
                         ctrlType.GetProperty("Display").SetValue(ctrl, "false", null);
                     }

                 }

                 // Global border override, applied after the role step, the same as in the
                 // single-node overload.
                 if (this.portletDesignBorder.ToLower() == "solid")
                 {

                     ctrlType.GetProperty("ContentBorderType").SetValue(ctrl, "solid", null);
                     ctrlType.GetProperty("AllowTitle").SetValue(ctrl, "true", null);
                     ctrlType.GetProperty("AllowFrame").SetValue(ctrl, "true", null);
                     if (controlAttributes.GetNamedItem("Title").Value == "") ctrlType.GetProperty("Title").SetValue(ctrl, controlAttributes.GetNamedItem("Name").Value, null);

                 }
                 /*Load and add control into container defines */

                 targetTable.Rows[0].Cells[cellIndex].Controls.Add(ctrl);


             }
         }
         catch (Exception exp)
         {
             // Stops the remaining portlets of this group only; RenderPortletList goes on to the
             // next cell.
             string returnMessage = exp.Message;
         }
     }

     //Render portlet list
     public void RenderAllPortletList(WebControl container, string keyword)
     {
         // Builds the "add portlet" catalog inside container. It merges the site list with the
         // shared list, groups entries by Category into a clickable head DIV and a body DIV, skips
         // portlets already placed, applies the keyword filter, and instantiates each remaining
         // portlet as a preview. Errors appear as "ERROR:" labels instead of exceptions.
         string portletShareListURL = "";
         
         this.page = container.Page;
         // Clearing first lets the method be called again, for example with a new keyword, without
         // stacking catalogs.
         container.Controls.Clear();

         /*Step 1. combine user&site&share portletlist*/
         XmlDocument portletsDoc = new XmlDocument();

         try
         {

             /*Load Site configuration*/
             SetPortletCinfiguration();

             // Reads the list into a fresh document rather than using portletAllConfiguration, so
             // merging the shared entries below leaves the cached configuration untouched. An
             // unresolved path throws to the outer catch and shows an error label.
             portletsDoc.Load(this.sitePortletListURL);             

             XmlNode rootNode = portletsDoc.DocumentElement.SelectSingleNode("//PortletList");
             // The PortletList element must carry ShareListLink, possibly empty; a missing
             // attribute throws to the outer catch.
             portletShareListURL = rootNode.Attributes["ShareListLink"].Value;
             XmlDocument shareProtletDoc = new XmlDocument();
             if (portletShareListURL.Trim() != "")
             {
                 // The link is a virtual path mapped with Server.MapPath.
                 shareProtletDoc.Load(this.page.Server.MapPath(portletShareListURL));
                 XmlNodeList shareDocNodeList = shareProtletDoc.DocumentElement.SelectSingleNode("//PortletList").ChildNodes;
                 for (int i = 0; i < shareDocNodeList.Count; i++)
                 {
                     // Each shared child is deep-imported and inserted before the current first
                     // child, so the shared entries come first and in reverse order. For example,
                     // shared A, B, C followed by site S gives C, B, A, S.
                     XmlNode importedNode = portletsDoc.ImportNode(shareDocNodeList[i], true);
                     if (rootNode.FirstChild != null)
                         rootNode.InsertBefore(importedNode, rootNode.FirstChild);
                     else
                         rootNode.AppendChild(importedNode);
                 }
             }

             /*Step 2 go through all categories listedin these file */
             XmlNodeList categoryNodes = rootNode.SelectNodes("//Category");
             for (int categoryIndex = 0; categoryIndex < categoryNodes.Count; categoryIndex++)
             {
               try
               {
                 // A Category must have a Name attribute. Blank names are skipped; a missing one
                 // throws, and that category's catch shows an error label.
                 if (categoryNodes[categoryIndex].Attributes["Name"].Value.Trim() == "")
                     continue;

                 XmlNodeList portletsWithinCategory = null;
                 portletsWithinCategory = categoryNodes[categoryIndex].SelectNodes("./Portlet");
                 HtmlGenericControl categoryRender = new HtmlGenericControl("DIV");
                 HtmlGenericControl categoryHead = new HtmlGenericControl("DIV");
                 // Categories without Portlet children produce no head and no body.
                 if (portletsWithinCategory.Count != 0)
                 {
                     /* hlight selected category*/
                     if (categoryIndex == 0)
                         categoryHead.Attributes["Class"] = "xpanelSelected";
                     else
                         categoryHead.Attributes["Class"]="xpanel";

                     /* combind all portlet in the 2 configurations into container*/
                     categoryHead.InnerText = categoryNodes[categoryIndex].Attributes["Name"].Value;
                     container.Controls.Add(categoryHead);

                     // A fresh body DIV replaces the one created above, which is never added to
                     // the container.
                     categoryRender = new HtmlGenericControl("DIV");

 
                    // Only the first category in document order starts expanded. While a keyword
                    // is entered, every category starts expanded so all hits can be seen.
                    if ((categoryIndex != 0) && keyword.Trim() == "")
                        categoryRender.Style.Add("display","none");
                    // The body is added before its ClientID is read, so the generated ID reflects
                    // its place inside the container.
                    container.Controls.Add(categoryRender);                    
                    categoryHead.Attributes["ListContentID"]=categoryRender.ClientID;
                    // The head reuses the body's client ID as its own ID and in ListContentID,
                    // which ties the two DIVs together for the expandCollapseList script.
                    categoryHead.ID = categoryRender.ClientID; 
                   
                    // Clicking the head calls the page script expandCollapseList with the body's
                    // client ID and the trimmed keyword.
                    categoryHead.Attributes.Add("OnClick","expandCollapseList('" + categoryRender.ClientID + "','"+keyword.Trim()+"')");
                    categoryHead.Attributes["Search"] = keyword.Trim();                                                         
                 }
                 else
                 {
                     continue; //skip the cate group don't contain any ppotlet
                 }


                 // Counts the portlets that pass the "already placed" test, including any later
                 // removed by the keyword filter.
                 int portletCount = 0;

                 /* Traverse all available portlet in the configuration*/
                 for (int i = 0; i < portletsWithinCategory.Count; i++)
                 {
                     //ignore portlet selected by user or the single model*/
                     if (this.ViewState["UserSelectedPortletList"].ToString().IndexOf(portletsWithinCategory[i].Attributes["Name"].Value) != -1 && !(portletsWithinCategory[i].Attributes["AllowInstance"] != null && portletsWithinCategory[i].Attributes["AllowInstance"].Value.ToLower() != "single"))
                            continue;
                     
                     portletCount++; //for layout managerment

                     XmlAttributeCollection portletAttributes = portletsWithinCategory[i].Attributes;
                      //jodge the key wordd
                     if (keyword != "" && !(portletAttributes.GetNamedItem("Name").Value.ToLower().Contains(keyword.ToLower()) || portletAttributes.GetNamedItem("Title").Value.ToLower().Contains(keyword.ToLower())))
                     {
                            continue;
                     }
                    
                     Control portletCtrl =null;
                         // The same loader rule as the page renderers: ".ascx" paths are loaded as
                         // user controls, anything else as a type name.
                         if (portletAttributes.GetNamedItem("Type").Value.EndsWith(".ascx"))
                             portletCtrl = this.page.LoadControl(portletAttributes.GetNamedItem("Type").Value);
                         else
                             portletCtrl = this.page.LoadControl(Type.GetType(portletAttributes.GetNamedItem("Type").Value),null);
                        // Unloadable catalog entries are left out without an error.
                        if (portletCtrl == null)
                            continue;

                        Type portletCtrlType = portletCtrl.GetType();
                        //assigned attribute setting into corresponding control*/
                        for (int j = 0; j < portletAttributes.Count; j++)
                        {
                           
                            try
                            {
                                 // Copies each attribute to a same-named string property and
                                 // ignores the attributes that have no match.
                                 portletCtrlType.GetProperty(portletAttributes[j].Name, typeof(string)).SetValue(portletCtrl, portletAttributes[j].Value, null);
                            }
                            catch (Exception exp)
                            {
                                string returnMessage = exp.Message;
                            }
                        }

                        try
                        {
                            // Catalog previews start at height "1" and are marked HostedFrom
                            // "site", which tells them apart from portlets already placed on the
                            // page ("page").
                            portletCtrlType.GetProperty("Name").SetValue(portletCtrl, portletAttributes.GetNamedItem("Name").Value, null);
                            
                            portletCtrlType.GetProperty("Height", typeof(string)).SetValue(portletCtrl, "1", null);
                            portletCtrlType.GetProperty("SiteKey").SetValue(portletCtrl, Context.Request["SiteKey"], null);
                            portletCtrlType.GetProperty("PageKey").SetValue(portletCtrl, this.page.Request["Page"].ToString(), null);//this is necessary to identity the where page loaded the portlet manager
                            portletCtrlType.GetProperty("SiteName").SetValue(portletCtrl, this.page.Request["SiteName"].ToString(), null);
                            portletCtrlType.GetProperty("SiteURL").SetValue(portletCtrl, this.page.Request["SiteURL"].ToString(), null);
                            portletCtrlType.GetProperty("PageConfigPath").SetValue(portletCtrl, this.ViewState["portletConfigurePath"], null);
                            portletCtrlType.GetProperty("HostedFrom").SetValue(portletCtrl, "site",null);
                            portletCtrlType.GetProperty("UserID").SetValue(portletCtrl, this.userID, null);
                            portletCtrlType.GetProperty("WindowState").SetValue(portletCtrl, this.windowstate, null);
                        }
                        catch (Exception exp)
                        {
                            string returnMessage = exp.Message;
                        }

                        // In the design palette the preview gets the fixed design size and full
                        // window controls. An AllowInstance of exactly "none" blocks dragging it
                        // onto the page.
                        if (this.windowstate.ToLower() == "min")
                        {
                                if (portletAttributes.GetNamedItem("Title").Value.Trim() == "")
                                {
                                    portletCtrlType.GetProperty("Title").SetValue(portletCtrl, portletAttributes.GetNamedItem("Name").Value.Trim(), null);
                                }

                                portletCtrlType.GetProperty("Height", typeof(string)).SetValue(portletCtrl, this.portletDesignHeight, null);
                                portletCtrlType.GetProperty("Width", typeof(string)).SetValue(portletCtrl, this.portletDesignWidth, null);
                                portletCtrlType.GetProperty("AllowMove").SetValue(portletCtrl, "true", null);
                                portletCtrlType.GetProperty("AllowMax").SetValue(portletCtrl, "true", null);
                                portletCtrlType.GetProperty("AllowMin").SetValue(portletCtrl, "true", null);
                                portletCtrlType.GetProperty("Display").SetValue(portletCtrl, "true", null);
                                portletCtrlType.GetProperty("PortletDesignMode").SetValue(portletCtrl, "true", null);
                                
                                if (portletAttributes.GetNamedItem("AllowInstance") != null && portletAttributes.GetNamedItem("AllowInstance").Value.Trim() == "none")
                                {
                                    portletCtrlType.GetProperty("AllowMove").SetValue(portletCtrl, "false", null);
                                }
                        
                        }

                        /****If found the defined role,  to disable the way for changing propertyies*/
                        if (portletAttributes.GetNamedItem("AccessRole") != null && portletAttributes.GetNamedItem("AccessRole").Value.Trim() != "")
                        {
                            // The role lock-down runs before the date rules here, the reverse of
                            // the page renderers, and it also writes a "No permision to access"
                            // description.
                            XmlNode roleNode = portletsWithinCategory[i].SelectSingleNode("Allow[@Name=" + SiteUserHelper.XPathLiteral(this.userRole) + "]");
                            if (roleNode == null && this.userRole.ToLower() != "admin")
                            {
                                portletCtrlType.GetProperty("TitleBackColor").SetValue(portletCtrl, "#999999", null);
                                portletCtrlType.GetProperty("AllowDelete").SetValue(portletCtrl, "false", null);
                                portletCtrlType.GetProperty("AllowMove").SetValue(portletCtrl, "false", null);
                                portletCtrlType.GetProperty("AllowResize").SetValue(portletCtrl, "false", null);
                                portletCtrlType.GetProperty("AllowMax").SetValue(portletCtrl, "false", null);
                                portletCtrlType.GetProperty("AllowEdit").SetValue(portletCtrl, "false", null);
                                portletCtrlType.GetProperty("Display").SetValue(portletCtrl, "false", null);
                                portletCtrlType.GetProperty("Description").SetValue(portletCtrl, "No permision to access", null);

                            }

                        }

                        //Judge whether portlet still ative or not
                        DateTime now = DateTime.Now;
                        DateTime effectFrom;
                        DateTime effectTo;
                        // Date handling as on the page: hidden in the live view, labelled as
                        // inactive or expired in design views.
                        if (this.windowstate == "")
                        {
                            try
                            {
                                if (portletAttributes.GetNamedItem("EffectFrom") != null && portletAttributes.GetNamedItem("EffectFrom").Value.Trim() != "")
                                {
                                    effectFrom = DateTime.Parse(portletAttributes.GetNamedItem("EffectFrom").Value);
                                    if (DateTime.Compare(now, effectFrom) < 0)
                                    {
                                        portletCtrlType.GetProperty("Display").SetValue(portletCtrl, "false", null);
                                    }
                                }

                                if (portletAttributes.GetNamedItem("EffectTo") != null && portletAttributes.GetNamedItem("EffectTo").Value.Trim() != "")
                                {
                                    effectTo = DateTime.Parse(portletAttributes.GetNamedItem("EffectTo").Value);
                                    if (DateTime.Compare(now, effectTo) > 0)
                                    {
                                        portletCtrlType.GetProperty("Display").SetValue(portletCtrl, "false", null);
                                    }
                                }
                            }
                            catch (Exception exp)
                            {
                                string re = exp.Message;
                            }
                        }
                        else
                        {
                            try
                            {
                                if (portletAttributes.GetNamedItem("EffectFrom") != null && portletAttributes.GetNamedItem("EffectFrom").Value.Trim() != "")
                                {
                                    effectFrom = DateTime.Parse(portletAttributes.GetNamedItem("EffectFrom").Value);
                                    if (DateTime.Compare(now, effectFrom) < 0)
                                    {
                                        portletCtrlType.GetProperty("Title").SetValue(portletCtrl, "content not active !", null);
                                        portletCtrlType.GetProperty("Description").SetValue(portletCtrl, portletAttributes.GetNamedItem("Title").Value + " is not in active date yet !Please check EffectFrom date property", null);

                                    }
                                }

                                if (portletAttributes.GetNamedItem("EffectTo") != null && portletAttributes.GetNamedItem("EffectTo").Value.Trim() != "")
                                {
                                    effectTo = DateTime.Parse(portletAttributes.GetNamedItem("EffectTo").Value);
                                    if (DateTime.Compare(now, effectTo) > 0)
                                    {
                                        portletCtrlType.GetProperty("Title").SetValue(portletCtrl, "Content expired !", null);
                                        portletCtrlType.GetProperty("Description").SetValue(portletCtrl, portletAttributes.GetNamedItem("Title").Value + " is expired !Please check EffectTo date property", null);
                                        portletCtrlType.GetProperty("TitleBackColor").SetValue(portletCtrl, "#999999", null);
                                        portletCtrlType.GetProperty("AllowMove").SetValue(portletCtrl, "false", null);
                                    }


                                }

                            }
                            catch (Exception exp)
                            {
                                string re = exp.Message;
                            }

                        }
                        
                        /*loaded portlet control into cotainer*/
                        if (categoryRender!=null)
                        {
                            // categoryRender always refers to the body DIV created for this
                            // category, so every surviving preview lands under its own head.
                            categoryRender.Controls.Add(portletCtrl);                             
                        }

                 }//Traverse portlets within category

                 categoryHead.InnerText = categoryNodes[categoryIndex].Attributes["Name"].Value;
               }
               catch (Exception exp)
               {
                   // A failing category shows its error after whatever it had already added, and
                   // the loop moves on to the next category.
                   Label errorLable = new Label();
                   errorLable.Text = "ERROR:" + exp.Message;
                   container.Controls.Add(errorLable);
               }

             }//Traverse all category

         }//Trying...render avaiable 
         catch (Exception exp)
         {
             // A failure before the category loop, such as a bad list path or a missing
             // PortletList, leaves only this error label in the cleared container.
             Label errorLable = new Label();
             errorLable.Text = "ERROR:" + exp.Message;
             container.Controls.Add(errorLable);            
         }
     }     

        
     
      /* Save the portlet configuration for current user*/
     public void SaveButton_Click(Table PortletLayout,string OrderList)
     {
         
         /*Step1: find out the Portlet listed in this tenant and copy this portlet node to the user selected portlet configuration*/         
         /*load user portlet configuration*/
         XmlDocument userPortletLayoutDoc = new XmlDocument();
         // Rebuilds the page file from a client order string. Groups are separated by '^' and
         // portlet names within a group by '~', so "A~B^C" becomes two LayoutGroups, [A, B] and
         // [C]. Each name is copied from the list file named in PortletManager/@PortletList, and
         // the result is written as a single DefaultLayoutList.
         try
         {
             userPortletLayoutDoc.Load(this.ViewState["portletConfigurePath"].ToString());
             
         }
         catch (Exception exp)
         {
             // A missing or malformed page file ends the method quietly, and nothing is saved.
             return;
         }
         
         // The page file's PortletManager must carry PortletList, which names the list file
         // relative to the page file's folder.
         string privatePortletListURL = userPortletLayoutDoc.DocumentElement.SelectSingleNode("//PortletManager").Attributes["PortletList"].Value;
         // The folder is cut at the last backslash, so the stored path must contain one; with
         // none, Substring(0, -1) throws to the caller. For example, C:\site\home.xml plus
         // list.xml gives C:\site\list.xml.
         int indexdir = this.ViewState["portletConfigurePath"].ToString().LastIndexOf("\\");
         string portletPath = this.ViewState["portletConfigurePath"].ToString().Substring(0,indexdir)+"\\"+ privatePortletListURL;
         // The same document now holds the list file, so the lookups below search the list file
         // and not the page layout.
         userPortletLayoutDoc.Load(portletPath);
         
         // tenant portlet can b added to user
         XmlNode tenatPortletListRoot = userPortletLayoutDoc.DocumentElement.SelectSingleNode("//PortletList");
         string tenantPortletList = tenatPortletListRoot.OuterXml;

         // create entire portlets from seleted portlets
         string strSelectedPortletConfiguration = "";
         string strSelectedPortletLayoutSetting = "";
     
         
         string[] layoutGroups = OrderList.Split('^');
         for (int i = 0; i < layoutGroups.Length; i++)//cell count
         {
             string tagPortlets = layoutGroups[i];
             string[] arrPortlets = tagPortlets.Split('~');
             for (int j = 0; j < arrPortlets.Length; j++)
             {
                 string strPortlet = arrPortlets[j];
                 // XPathLiteral quotes the name, so names containing quotes still form a valid
                 // query.
                 XmlNode targetPortlet = userPortletLayoutDoc.DocumentElement.SelectSingleNode("//PortletList/Portlet[@Name=" + SiteUserHelper.XPathLiteral(strPortlet) + "]");  
                 if (targetPortlet != null)
                 {
                     // A name that is not found adds nothing, but its group is still written,
                     // possibly as an empty LayoutGroup, which keeps group positions aligned with
                     // table cells.
                     strSelectedPortletConfiguration = strSelectedPortletConfiguration + targetPortlet.OuterXml + "\n";
                 }
             }//portlet
             strSelectedPortletLayoutSetting =strSelectedPortletLayoutSetting + "<LayoutGroup>" + strSelectedPortletConfiguration + "</LayoutGroup>\n";
             strSelectedPortletConfiguration = "";
         }//layoutGroup

         //Save newly built portlet configuration changes into user-profile
         strSelectedPortletLayoutSetting = "<?xml version=\"1.0\" encoding=\"utf-8\" ?><PortletManager PortletList='" + privatePortletListURL + "'><DefaultLayoutList>"+ strSelectedPortletLayoutSetting + "</DefaultLayoutList></PortletManager>";
         XmlDocument entirePageTarget = new XmlDocument();
         // Parsing happens before the old file is deleted, so a string that fails to parse throws
         // to the caller and leaves the existing page file in place.
         entirePageTarget.LoadXml(strSelectedPortletLayoutSetting); 

         //save file dirtly and close the stream      
         if(System.IO.File.Exists(this.ViewState["portletConfigurePath"].ToString())) System.IO.File.Delete(this.ViewState["portletConfigurePath"].ToString());
         entirePageTarget.Save(this.ViewState["portletConfigurePath"].ToString());
     }


       /*Save the portlet configuration for current user*/

     public void SaveButton_Click(Table layout)
     {
         
         /*Step1: find out the Portlet listed in this tenant and copy this portlet node to the user selected portlet configuration*/
         
         /*load user portlet configuration*/
         XmlDocument UserPortletLayoutDoc = new XmlDocument();         
         // Loads the page file without a try, so a missing or malformed file throws to the caller.
         UserPortletLayoutDoc.Load(this.ViewState["portletConfigurePath"].ToString());
         XmlNodeList layoutGroup = UserPortletLayoutDoc.DocumentElement.SelectNodes("//DefaultLayoutList/LayoutGroup");
         XmlNode privatePortletListRoot = UserPortletLayoutDoc.DocumentElement.SelectSingleNode("//PortletList");
         XmlNodeList xmlColumns;
         string privatePortletList = privatePortletListRoot.OuterXml;
         

         // create entire portlets from seleted portlets
         string strSelectedPortletConfiguration = "";
         string strSelectedPortletLayoutSetting = "";
         // Visits one fewer than the number of cells in the first row, pairing cell i with the
         // i-th LayoutGroup. A missing group throws inside the try, and that cell is skipped.
         int cellCount = layout.Rows[0].Cells.Count - 1;
         string portletName = "";

         for (int i = 0; i < cellCount; i++)//cell count
         {
             try
             {
                 xmlColumns = layoutGroup[i].SelectNodes("./Portlet");
                 
                 /*Step 1.1 find out these portlet in user's portlet coufiguration file first*/
                 XmlNode userSelectedPortletNode = UserPortletLayoutDoc.DocumentElement.SelectSingleNode("//PortletList/Portlet[@Name=" + SiteUserHelper.XPathLiteral(portletName) + "]");
                 
                 if(userSelectedPortletNode !=null) //judge protlet in user's layout
                 {
                     strSelectedPortletConfiguration = strSelectedPortletConfiguration + userSelectedPortletNode.OuterXml + "\n";
                 }
                 strSelectedPortletLayoutSetting = strSelectedPortletLayoutSetting + "<LayoutGroup>" + strSelectedPortletConfiguration + "</LayoutGroup>\n";
                 strSelectedPortletConfiguration = "";

             }
             catch (Exception)
             {
             }

         }

         //Save newly built portlet configuration changes into user-profile
         strSelectedPortletLayoutSetting = "<?xml version=\"1.0\" encoding=\"utf-8\" ?><PortletManager>" + privatePortletList + "<DefaultLayoutList>" + strSelectedPortletLayoutSetting + "</DefaultLayoutList></PortletManager>";
         XmlDocument entirePageTarget = new XmlDocument();
         // The assembled markup is parsed into a new document, and a parse failure throws to the
         // caller.
         entirePageTarget.LoadXml(strSelectedPortletLayoutSetting);         
     }


     /*Save the tenant portlet list*/

     public void SavePortletLayout(string orderList)
     {        
       
         // Rebuilds the page file from the layout designer's order string. Columns are separated
         // by '|' and written as "index:groups", groups by '^', portlets by '~', and each portlet
         // as "Name#Instance". For example, "0:News#3~Weather#^Links#1|1:Poll#" gives layout 0
         // with groups [News 3, Weather new] and [Links 1], and layout 1 with [Poll].
         XmlDocument doc = new XmlDocument();
         XmlDocument userSelectedPortletDoc = new XmlDocument();
         string userLayoutPortletConfigurePath = this.ViewState["portletConfigurePath"].ToString();
         try
         {
             // The current page file supplies both the customised portlet nodes and the
             // PortletList attribute for the output root.
             userSelectedPortletDoc.Load(userLayoutPortletConfigurePath);

             // Load user portlet configuration path
             string userSelectPortletListURL = userSelectedPortletDoc.DocumentElement.SelectSingleNode("//PortletManager").Attributes["PortletList"].Value;
             // The site list, with the shared list merged in, supplies nodes for portlets dragged
             // in from the catalog. LoadSharedPortletList uses the page field, so a render or
             // WebPage call must have set it first, otherwise the outer catch ends the save.
             SetPortletCinfiguration();
             doc.Load(this.sitePortletListURL);
             this.LoadSharedPortletList(doc);
             XmlNode siteTenantPortletList = doc.DocumentElement.SelectSingleNode("//PortletList");
             string siteTotalPortletList = siteTenantPortletList.OuterXml;

             // create entire portlets from seleted portlets
             string selectedPortletConfigurationInner = "";
             string selectedPortletConfigurationOuter = "";
             string selectedPortletLayoutSetting = "";

             /*declare a table to moniter instance id*/
             Hashtable uniqueNameTable = new Hashtable();

             string[] arrLayoutGroup = orderList.Split('|');
             for (int i = 0; i < arrLayoutGroup.Length; i++)
             {

                 // Every column entry needs ':'; without it arrColumnInfo[1] throws, and the outer
                 // catch abandons the whole save.
                 string[] arrColumnInfo = arrLayoutGroup[i].Split(':');
                 string columnIndex = arrColumnInfo[0];
                 string tagPortlets = arrColumnInfo[1];
                 string[] arrPortlets = tagPortlets.Split('^');
                 for (int j = 0; j < arrPortlets.Length; j++)
                 {
                     string[] arrPortletName = arrPortlets[j].Split('~');
                     for (int k = 0; k < arrPortletName.Length; k++)//siblings
                     {
                         string targetPortletName = "";
                         string targetPortletInstance = "";
                         XmlAttribute tempAttrib=null;
                         try
                         {
                             // An entry without '#', including the empty string that Split yields
                             // for "", fails on index 1. The name is then replaced by a new GUID
                             // that matches no portlet, so that entry is dropped.
                             targetPortletName = arrPortletName[k].Split('#')[0];
                             targetPortletInstance = arrPortletName[k].Split('#')[1];

                         }
                         catch (Exception exp)
                         {
                             targetPortletName = System.Guid.NewGuid().ToString();
                             targetPortletInstance = "";
                         }  
                         
                         /*recorde instance ID*/
                         if (!uniqueNameTable.Contains(targetPortletName))
                         {
                             // Instance numbering. An explicit instance is stored as it is. An
                             // empty one gets 0 the first time a name is seen, and one more each
                             // time after. For example, "Weather#" twice gives Instance 0 and then
                             // 1. Incrementing after a stored non-numeric instance makes int.Parse
                             // throw and abandons the save.
                             if (targetPortletInstance != "")
                                 uniqueNameTable.Add(targetPortletName, targetPortletInstance);
                             else
                                 uniqueNameTable.Add(targetPortletName, 0);
                         }
                         else
                         {
                             if (targetPortletInstance != "")
                                 uniqueNameTable[targetPortletName] = targetPortletInstance;
                             else
                                 uniqueNameTable[targetPortletName] = (int.Parse(uniqueNameTable[targetPortletName].ToString()) + 1);
                         }
                         /*Step 1.1  From user selected portlets list */
                         XmlNode targetPortlet = userSelectedPortletDoc.DocumentElement.SelectSingleNode("//Portlet[@Name=" + SiteUserHelper.XPathLiteral(targetPortletName) + " and @Instance=" + SiteUserHelper.XPathLiteral(targetPortletInstance) + "]");
                         if (targetPortlet != null) //user selected portlets
                         {
                             tempAttrib = userSelectedPortletDoc.CreateAttribute("Instance");                 //intance of selected portlet  
                         }
                         else   // 1.2 tenant avaiable portlets
                         {
                             // The "//" query searches the whole merged site document by name
                             // only.
                             targetPortlet = siteTenantPortletList.SelectSingleNode("//Portlet[@Name=" + SiteUserHelper.XPathLiteral(targetPortletName) + "]");
                             if (targetPortlet != null)
                             {
                                 tempAttrib = siteTenantPortletList.OwnerDocument.CreateAttribute("Instance"); 
                             }
                         }

                         if(targetPortlet!=null && uniqueNameTable.Contains(targetPortletName))
                         {
                             // Append on an attribute collection replaces any existing attribute
                             // with the same name, so the stored Instance is written into the
                             // source node before its clone is serialised.
                             tempAttrib.Value = uniqueNameTable[targetPortletName].ToString();
                             targetPortlet.Attributes.Append(tempAttrib);                         
                             selectedPortletConfigurationInner = selectedPortletConfigurationInner + targetPortlet.CloneNode(true).OuterXml + "\n";
                         }
                     }//portlet

                     // Every group emits a LayoutGroup, even an empty one, which keeps group
                     // positions aligned with the table cells used by RenderPortletList.
                     selectedPortletConfigurationOuter = selectedPortletConfigurationOuter + "<LayoutGroup>" + selectedPortletConfigurationInner + "</LayoutGroup>\n";
                     selectedPortletConfigurationInner = "";
                 }//layoutGroup

                 /*build out container for each default layout*/
                 if (selectedPortletConfigurationOuter.Trim() != "")
                 {
                     // Each column becomes a DefaultLayoutList whose Index is the number before
                     // ':', which RenderPortletList later selects with @Index.
                     selectedPortletLayoutSetting = selectedPortletLayoutSetting +
                                                 "<DefaultLayoutList Index='" + columnIndex + "'>" + selectedPortletConfigurationOuter + "</DefaultLayoutList>";
                 }
                 selectedPortletConfigurationOuter = "";
             }//Default column

             //Save newly built portlet configuration changes into user-profile
             selectedPortletLayoutSetting = "<?xml version=\"1.0\" encoding=\"utf-8\" ?><PortletManager PortletList='" + userSelectPortletListURL + "'>" + selectedPortletLayoutSetting + "</PortletManager>";
             userSelectedPortletDoc.RemoveAll();
             // Parsing happens before the old file is deleted, so markup that fails to parse goes
             // to the outer catch and keeps the previous layout on disk.
             userSelectedPortletDoc.LoadXml(selectedPortletLayoutSetting);         
             if(System.IO.File.Exists(this.ViewState["portletConfigurePath"].ToString())) System.IO.File.Delete(this.ViewState["portletConfigurePath"].ToString());
             userSelectedPortletDoc.Save(this.ViewState["portletConfigurePath"].ToString());

             /*mark the page as edited in the site configuration*/
             try
             {
                 // Reuses doc for the site configuration and finds the Page whose View equals the
                 // page file's name. For example, C:\site\home.xml gives View "home.xml".
                 doc.Load(this.siteConfigPath);
                 string pageView = userLayoutPortletConfigurePath.Substring(userLayoutPortletConfigurePath.LastIndexOf(System.IO.Path.DirectorySeparatorChar) + 1);
                 XmlNode pageNode = doc.SelectSingleNode("//Page[@View=" + SiteUserHelper.XPathLiteral(pageView) + "]");
                 // Sets Status to "Edited", adding the attribute when the page has none. A page
                 // that is not found is left alone.
                 if (pageNode != null && pageNode.Attributes["Status"] != null)
                 {
                     pageNode.Attributes["Status"].Value = "Edited";
                 }
                 else if (pageNode != null && pageNode.Attributes["Status"] == null)
                 {
                     XmlAttribute statusAttrib = doc.CreateAttribute("Status");
                     statusAttrib.Value = "Edited";
                     pageNode.Attributes.Append(statusAttrib);
                 }
                 doc.Save(this.siteConfigPath);
             }
             catch (Exception exp)
             {
                 // A failure while marking the page does not undo the layout that has already been
                 // saved.
                 string returnMessage = exp.Message;
             }
         }catch(Exception exp)
         {
           // Any failure before the save returns quietly and leaves the previous page file
           // unchanged.
           return;
         }
     }

     //Load share list
     public void LoadSharedPortletList(XmlDocument portletDoc)
     {
         // Merges the shared list's PortletList children into portletDoc, each inserted at the
         // front as in RenderAllPortletList, so the shared entries end up first and in reverse
         // order. PortletList must carry ShareListLink, and the page field must be set for
         // MapPath.
         XmlNode rootNode = portletDoc.DocumentElement.SelectSingleNode("//PortletList");
         string portletShareListURL = rootNode.Attributes["ShareListLink"].Value;
         XmlDocument shareProtletDoc = new XmlDocument();
         if (portletShareListURL != null && portletShareListURL.Trim() != "")
         {
             shareProtletDoc.Load(this.page.Server.MapPath(portletShareListURL));
             XmlNodeList shareDocNodeList = shareProtletDoc.DocumentElement.SelectSingleNode("//PortletList").ChildNodes;
             for (int i = 0; i < shareDocNodeList.Count; i++)
             {
                 XmlNode importedNode = portletDoc.ImportNode(shareDocNodeList[i], true);
                 if (rootNode.FirstChild != null)
                     rootNode.InsertBefore(importedNode, rootNode.FirstChild);
                 else
                     rootNode.AppendChild(importedNode);
             }
         }
     }

     
     protected override void OnInit(EventArgs e)
     {
         base.OnInit(e);
     }    

     
/*misc Render routine*/

     /* Render portlet into byte.*/
     public string RenderPortlettoXML(WebControl container, string portletAlias, string renderType)
     {
         // Renders one placed portlet by its Alias in the page file, with HostedFrom "page". There
         // is no try here: an unknown alias, or a node without Name or Instance, throws to the
         // caller.
         string output ="";
         string portletName = "";
         string portletInstance = "";
         string hostFrom = "page"; //Portlet Window host at inside the page
        
             /*Step 1. Load Setting Doc*/
             XmlDocument userPortletLayoutDoc = new XmlDocument();
             userPortletLayoutDoc.Load(this.ViewState["portletConfigurePath"].ToString());
             XmlNode portletNode = userPortletLayoutDoc.DocumentElement.SelectSingleNode("//Portlet[@Alias=" + SiteUserHelper.XPathLiteral(portletAlias) + "]");
             portletName = portletNode.Attributes["Name"].Value;
             portletInstance = portletNode.Attributes["Instance"].Value;
             output = RenderPortlettoXML(userPortletLayoutDoc,portletNode, container, portletName, portletInstance, renderType, hostFrom);     

        
         return output;
     }

     /// <summary>
     /// Looks up the portlet by name and instance in the page file. When none matches, the private
     /// overload searches the site list and then the shared list.
     /// </summary>
     public string RenderPortlettoXML(WebControl container, string portletName, string portletInstance, string renderType)
     {
         string hostFrom = "page"; //Portlet Window host at inside the page
         
         XmlDocument userPortletLayoutDoc = new XmlDocument();

         /*Step 1. Load Setting Doc*/         
         userPortletLayoutDoc.Load(this.ViewState["portletConfigurePath"].ToString());     
         XmlNode portletNode = userPortletLayoutDoc.DocumentElement.SelectSingleNode("//Portlet[@Name=" + SiteUserHelper.XPathLiteral(portletName) + " and @Instance=" + SiteUserHelper.XPathLiteral(portletInstance) + "]");
         /*Step 2. render peremtient portlet*/
         return RenderPortlettoXML(userPortletLayoutDoc, portletNode, container, portletName, portletInstance, renderType, hostFrom);           

     }

     
     //Index - portlet index within column
     private string RenderPortlettoXML(XmlDocument portletDoc, XmlNode selectedPortletNode, WebControl container,String portletName,string instance,string renderType, string hostFrom)
     {
         
         // Shared rendering core. It resolves the node, using the page node when given, otherwise
         // the site list, then the shared list, and sets hostFrom to match. It then instantiates
         // the control, applies the view-specific overrides, checks the role, and returns HTML or
         // service data. Failures come back as plain strings, the exception text or fixed
         // messages, in place of markup.
         string output="";
         String sharedXML = "";
         try
         {
             if (selectedPortletNode == null)
             {
                 /*Load Site configuration*/
                 this.SetPortletCinfiguration();
                 // portletDoc is reloaded with the site list, so from here on it is the file that
                 // hostFrom points to, which the clone branch saves back.
                 portletDoc.Load(this.sitePortletListURL);
                 selectedPortletNode = portletDoc.DocumentElement.SelectSingleNode("//Portlet[@Name=" + SiteUserHelper.XPathLiteral(portletName) + "]");
                 if (selectedPortletNode == null)
                 {
                     // Falls back to the shared list named by ShareListLink. hostFrom becomes
                     // "shared" even when that search also fails, and the next check then returns
                     // the not-found message.
                     sharedXML = portletDoc.DocumentElement.SelectSingleNode("//PortletList").Attributes["ShareListLink"].Value;
                     if (sharedXML.Trim() != "")
                     {
                         portletDoc.Load(this.Context.Server.MapPath(sharedXML));
                         selectedPortletNode = portletDoc.DocumentElement.SelectSingleNode("//Portlet[@Name=" + SiteUserHelper.XPathLiteral(portletName) + "]");
                     }
                     hostFrom = "shared";
                
                 }
                 else
                 {
                     hostFrom = "site";
                 }

                 if (selectedPortletNode == null)
                     return "canot find defined portlet ";
             }

             XmlAttributeCollection portletAttributes = selectedPortletNode.Attributes;
             Control portletCtrl = null;
             // Instantiation tries the container's page, then this control's Page, then the page
             // field, and finally Activator outside any page. Unlike the other render paths, the
             // Type attribute always goes through Type.GetType here, with no .ascx branch.
             if (container != null )
             {
                 portletCtrl = container.Page.LoadControl(Type.GetType(portletAttributes.GetNamedItem("Type").Value),null);
             }
             else if (this.Page != null)
             {
                 portletCtrl = this.Page.LoadControl(Type.GetType(portletAttributes.GetNamedItem("Type").Value), null);
             }
             else if (this.page != null)
             {
                 portletCtrl = this.page.LoadControl(Type.GetType(portletAttributes.GetNamedItem("Type").Value), null);
             }
             else
             {
                 portletCtrl = (Control)Activator.CreateInstance(Type.GetType(portletAttributes.GetNamedItem("Type").Value));
             }

             // No control means a message string is returned, with no exception.
             if (portletCtrl == null)
                 return "no control loaded";

             Type portletCtrlType = portletCtrl.GetType();

             for (int i = 0; i < portletAttributes.Count; i++)
             {
                 try
                 {
                     portletCtrlType.GetProperty(portletAttributes[i].Name, typeof(string)).SetValue(portletCtrl, portletAttributes[i].Value, null);
                 }
                 catch (Exception exp)
                 {
                     string returnMessage = exp.Message;
                 }
             }

             // These calls are outside any inner try. A portlet type without one of these
             // properties throws to the outer catch, and its message becomes the output.
             portletCtrlType.GetProperty("Name").SetValue(portletCtrl, portletAttributes.GetNamedItem("Name").Value, null);
             portletCtrlType.GetProperty("AllowIcon").SetValue(portletCtrl, "false", null);
             portletCtrlType.GetProperty("WindowState").SetValue(portletCtrl, this.windowstate, null);
             // Rendered portlets are always marked AllowInstance "none".
             portletCtrlType.GetProperty("AllowInstance").SetValue(portletCtrl, "none", null);
             portletCtrlType.GetProperty("AllowDelete").SetValue(portletCtrl, "true", null);
             portletCtrlType.GetProperty("HostedFrom").SetValue(portletCtrl, hostFrom, null);
             try
             {
                 portletCtrlType.GetProperty("SiteKey").SetValue(portletCtrl, Context.Request["SiteKey"], null);
                 portletCtrlType.GetProperty("ContainerPage").SetValue(portletCtrl, this.page, null);
                 portletCtrlType.GetProperty("PageConfigPath").SetValue(portletCtrl, this.ViewState["portletConfigurePath"], null);
                 portletCtrlType.GetProperty("PageKey").SetValue(portletCtrl, this.Context.Request["Page"].ToString(), null);//this is necessary to identity the where page loaded the portlet manager
                 portletCtrlType.GetProperty("UserID").SetValue(portletCtrl, this.userID, null);
             }
             catch (Exception exp)
             {
                 string returnMessage = exp.Message;
             }

                     
             /*PortletWindows can suit for two HTML structure formate which is basically--table for design and div for apreview*/
                                     /*Layout*/
             if (this.windowstate.ToLower() == "layout")
             {
                 // Layout view. Left and Top are cleared so the window flows in its column. A
                 // blank Height or Width falls back to 160 or 200, and both attributes must exist.
                 portletCtrlType.GetProperty("AllowRawOutput").SetValue(portletCtrl, "false", null); //as these value in webconfig already, hide for avoid any conflcit
                 portletCtrlType.GetProperty("AllowTitle").SetValue(portletCtrl, "true", null);
                 portletCtrlType.GetProperty("AllowMove").SetValue(portletCtrl, "true", null);
                 portletCtrlType.GetProperty("AllowMin").SetValue(portletCtrl, "false", null);
                 portletCtrlType.GetProperty("AllowResize").SetValue(portletCtrl, "true", null);
                 portletCtrlType.GetProperty("ContentBorderType").SetValue(portletCtrl, "solid", null);
                 portletCtrlType.GetProperty("WindowState").SetValue(portletCtrl, this.windowstate, null);
                 
                
                 if (portletAttributes.GetNamedItem("Height").Value =="")
                     portletCtrlType.GetProperty("Height", typeof(string)).SetValue(portletCtrl, "160", null);
                 if (portletAttributes.GetNamedItem("Width").Value =="")
                     portletCtrlType.GetProperty("Width", typeof(string)).SetValue(portletCtrl, "200", null);

                 portletCtrlType.GetProperty("Left").SetValue(portletCtrl, "", null);
                 portletCtrlType.GetProperty("Top").SetValue(portletCtrl, "", null);
                 
                 if (portletAttributes.GetNamedItem("ReferPage") != null && portletAttributes.GetNamedItem("ReferPage").Value != "")
                 {
                     portletCtrlType.GetProperty("TitleBackColor").SetValue(portletCtrl, "#999999", null);
                     portletCtrlType.GetProperty("AllowDelete").SetValue(portletCtrl, "false", null);
                     portletCtrlType.GetProperty("AllowMove").SetValue(portletCtrl, "false", null);
                 }
             
                 // A portlet arriving without an instance, for example dragged from the catalog,
                 // receives a random Instance and is marked as hosted by the page.
                 if (instance == null || instance.Trim() == "")
                 {
                     Random random = new Random();
                     int iRandomNumber = random.Next();
                     portletCtrlType.GetProperty("Instance").SetValue(portletCtrl, iRandomNumber.ToString(), null); //add instance inforamtion
                     portletCtrlType.GetProperty("HostedFrom").SetValue(portletCtrl, "page", null);  

                 }
             
             }
             else if (this.windowstate.ToLower() == "min")
             {

                 // Design palette, "min": fixed design size, all window controls enabled and raw
                 // output off. A blank Title falls back to Name.
                 portletCtrlType.GetProperty("Display").SetValue(portletCtrl, "true", null);
                 if (portletAttributes.GetNamedItem("Title").Value.Trim()=="")
                 {
                     portletCtrlType.GetProperty("Title").SetValue(portletCtrl, portletAttributes.GetNamedItem("Name").Value.Trim(), null);
                 }
                 portletCtrlType.GetProperty("Height", typeof(string)).SetValue(portletCtrl, this.portletDesignHeight, null);
                 portletCtrlType.GetProperty("Width", typeof(string)).SetValue(portletCtrl, this.portletDesignWidth, null);
                 portletCtrlType.GetProperty("AllowMove").SetValue(portletCtrl, "true", null);
                 portletCtrlType.GetProperty("AllowMax").SetValue(portletCtrl, "true", null);
                 portletCtrlType.GetProperty("AllowMin").SetValue(portletCtrl, "true", null);
                 portletCtrlType.GetProperty("AllowRawOutput").SetValue(portletCtrl, "false", null);
                 
                 portletCtrlType.GetProperty("PortletDesignMode").SetValue(portletCtrl, "true", null);
                 portletCtrlType.GetProperty("AllowResize").SetValue(portletCtrl, "true", null);
                 
                 if (portletAttributes.GetNamedItem("ReferPage") != null && portletAttributes.GetNamedItem("ReferPage").Value != "")
                 {
                     portletCtrlType.GetProperty("TitleBackColor").SetValue(portletCtrl, "#999999", null);
                     portletCtrlType.GetProperty("AllowDelete").SetValue(portletCtrl, "false", null);
                     portletCtrlType.GetProperty("AllowMove").SetValue(portletCtrl, "false", null);
                 }


                 /*add this due to from design site view, there should be none instance*/
                 /*If this portlet have't instance, that means portlet is picked up from --addportlet*/
                 if (instance == null || instance.Trim() == "")
                 {
                     Random random = new Random();
                     int randomNumber = random.Next();
                     String strDate = DateTime.Now.ToString("yyyymmddhhmmss");
                     
                     /*set instance*/
                     portletCtrlType.GetProperty("Instance").SetValue(portletCtrl, randomNumber.ToString()+strDate, null); //add instance inforamtion
                     portletCtrlType.GetProperty("HostedFrom").SetValue(portletCtrl, "page", null);  

                 }
             }
             else if (this.windowstate.ToLower() == "max")//-reset some property for rendering selected entire portleton screen
             {
                 // "max" renders a single portlet full width, without move, min or max buttons,
                 // and with a blank Title replaced by Name.
                 if (portletAttributes.GetNamedItem("Title").Value.Trim() == "")
                 {
                     portletCtrlType.GetProperty("Title").SetValue(portletCtrl, portletAttributes.GetNamedItem("Name").Value.Trim(), null);
                 }
                
                 portletCtrlType.GetProperty("Top").SetValue(portletCtrl, "", null);
                 portletCtrlType.GetProperty("Left").SetValue(portletCtrl, "", null);
                 portletCtrlType.GetProperty("AllowMove").SetValue(portletCtrl, "false", null);
                 portletCtrlType.GetProperty("AllowMin").SetValue(portletCtrl, "false", null);
                 portletCtrlType.GetProperty("AllowMax").SetValue(portletCtrl, "false", null);
                 
                 // A portlet whose ContentURL attribute exists but is blank gets no frame.
                 if (portletAttributes.GetNamedItem("ContentURL") != null && portletAttributes.GetNamedItem("ContentURL").Value.Trim() == "")
                 {
                     portletCtrlType.GetProperty("AllowFrame").SetValue(portletCtrl, "false", null);
                 }
                 portletCtrlType.GetProperty("Width", typeof(string)).SetValue(portletCtrl, "100%", null);
                 // Frame-hosted portlets get a fixed 740px height. The test reads the XML
                 // attribute, not the property set just above.
                 if (portletAttributes.GetNamedItem("AllowFrame") != null && portletAttributes.GetNamedItem("AllowFrame").Value.Trim() == "true") //If portlet is add in for frame page
                 {
                    portletCtrlType.GetProperty("Height", typeof(string)).SetValue(portletCtrl, "740px", null);
                 }
                
                

             }
             else if (this.windowstate.ToLower() == "clone")
             {
                 // "clone" duplicates a portlet. The rendered control gets Title plus "Clone" and
                 // a fresh instance name, and a copy of the XML node is saved next to the
                 // original. For example, Title "News" becomes "NewsClone".
                 portletCtrlType.GetProperty("Display").SetValue(portletCtrl,"true", null);    
                 portletCtrlType.GetProperty("Title").SetValue(portletCtrl,portletAttributes.GetNamedItem("Title").Value.Trim()+"Clone", null);                 
                 portletCtrlType.GetProperty("Height", typeof(string)).SetValue(portletCtrl, this.portletDesignHeight, null);
                 portletCtrlType.GetProperty("Width", typeof(string)).SetValue(portletCtrl, this.portletDesignWidth, null); 
                 portletCtrlType.GetProperty("AllowMove").SetValue(portletCtrl, "true",null);
                 portletCtrlType.GetProperty("AllowMax").SetValue(portletCtrl, "true",null);
                 portletCtrlType.GetProperty("AllowMin").SetValue(portletCtrl, "true",null);
                 portletCtrlType.GetProperty("AllowRawOutput").SetValue(portletCtrl, "false",null);                 
                 portletCtrlType.GetProperty("PortletDesignMode").SetValue(portletCtrl, "true",null);                 
                 portletCtrlType.GetProperty("AllowResize").SetValue(portletCtrl, "true",null);
                 

                 if (portletAttributes.GetNamedItem("ReferPage") != null && portletAttributes.GetNamedItem("ReferPage").Value != "")
                 {
                     portletCtrlType.GetProperty("TitleBackColor").SetValue(portletCtrl, "#999999", null);
                     portletCtrlType.GetProperty("AllowDelete").SetValue(portletCtrl, "false", null);
                     portletCtrlType.GetProperty("AllowMove").SetValue(portletCtrl, "false", null);
                 }
             
                 Random random = new Random();
                 int randomNumber = random.Next();
                 String strDate = DateTime.Now.ToString("yyyymmddhhmmss");
                 String instanceName = randomNumber.ToString() + strDate;

                 /*set instance*/
                 portletCtrlType.GetProperty("Instance").SetValue(portletCtrl, instanceName, null); //add instance inforamtion
                 portletCtrlType.GetProperty("HostedFrom").SetValue(portletCtrl, hostFrom, null);
                 
                 
                 // The copy keeps every attribute. It takes the new instance name, or a new GUID
                 // as Name when it has no Instance attribute, and it is appended as the last child
                 // of the original's parent.
                 XmlNode clonedNode = selectedPortletNode.CloneNode(true);
                 if (clonedNode.Attributes["Instance"] != null)
                 {
                    clonedNode.Attributes["Instance"].Value = instanceName;
                 }
                 else
                 {
                     clonedNode.Attributes["Name"].Value = Guid.NewGuid().ToString();
                 }
                 // Both the original and the copy need a Title attribute; without it the method
                 // returns the exception text.
                 clonedNode.Attributes["Title"].Value = selectedPortletNode.Attributes["Title"].Value+"Clone";
                 selectedPortletNode.ParentNode.AppendChild(clonedNode);

                 // Writes back to whichever file the node came from: the page file, the site list,
                 // or the shared list mapped from its virtual path.
                 if (hostFrom == "page")
                 {
                     portletDoc.Save(this.ViewState["portletConfigurePath"].ToString());
                 }
                 else if (hostFrom == "site")
                 {
                     portletDoc.Save(this.sitePortletListURL);
                 }
                 else if (hostFrom == "shared")
                 {
                     portletDoc.Save(this.page.Server.MapPath(sharedXML));
                 }

             }


             // Unlike the other render paths, the role check runs only when userRole is non-empty.
             // A denied role returns the text "permission to access" and renders nothing.
             if ((this.userRole != "") && (portletAttributes.GetNamedItem("AccessRole") != null && portletAttributes.GetNamedItem("AccessRole").Value.Trim() != "")) //check dispaly role
             {
                XmlNode roleNode = selectedPortletNode.SelectSingleNode("Allow[@Name=" + SiteUserHelper.XPathLiteral(this.userRole) + "]");
                if (roleNode == null && this.userRole.ToLower() != "admin")
                    return "permission to access";
             }

             /*If its a single type portlet and it has not been instanced, create instance name for it.*/
             if (instance == null || instance.Trim() == "" || this.windowstate.ToLower() =="clone")
             {
                 // New and cloned portlets get a control ID of the form Name_random, for example
                 // "News_12345", so several instances on one page get distinct IDs.
                 Random random = new Random();
                 int iRandomNumber = random.Next();
                 portletCtrl.ID = portletName+"_"+iRandomNumber;
             }
          
             
             
             // Output choice. With a container and renderType "" or "html", the control is added
             // and rendered to markup. Without a container but with a page,
             // PortletWebControl.GetHTMLData writes the markup. With "data", GetServiceData is
             // returned. Any other combination returns "". The casts need the control to derive
             // from PortletWebControl.
             StringBuilder sb = new StringBuilder();
             StringWriter sw = new StringWriter(sb);
             HtmlTextWriter hw = new HtmlTextWriter(sw);
             
             /*Judge return type, if container is deat than return data as container string*/
             if (container != null && (renderType == "" || renderType == "html"))
             {
                 // The control is added to the container before rendering so it renders inside the
                 // container's naming context.
                 container.Controls.Add(portletCtrl);
                 portletCtrl.RenderControl(hw);
                 output = sb.ToString();
             }
             else if(this.page !=null && (renderType == "" || renderType == "html"))
             {
                  ((PortletWebControl)portletCtrl).GetHTMLData(hw);
                  output = sb.ToString();
             }
             else if(renderType=="data")//return data instead of text
             {
                 output = ((PortletWebControl)portletCtrl).GetServiceData();
             }

         

         }
         catch (Exception exp)
         {
             // The exception text becomes the result, so callers cannot tell failure from markup
             // by type alone.
             output = exp.Message;
         }

         return output;
     }


     /*this function belongings categoryXML -for each user, xml deal with portlet categories maintaining*/
     public void RemovePortletFromConfiguration(string removeList)
     {
         // Deletes portlets from the site list or, when a name is not there, from the shared list.
         // removeList is '|'-separated; for example, "News|Poll|" handles News and Poll and skips
         // the trailing empty entry. Each file is saved only if something was removed from it.
         string portletShareListURL = "";

         // Called outside the try; its own failures are swallowed inside it.
         SetPortletCinfiguration();
         try
         {
             Boolean tenantIsChanged = false;
             Boolean sharedIsChanged = false;

             XmlDocument tenantPortletConfiguration = new XmlDocument();
             XmlDocument sharedPortletConfiguration = new XmlDocument();
             
             tenantPortletConfiguration.Load(this.sitePortletListURL);
             // The site list's PortletList must carry ShareListLink; a missing attribute goes to
             // the catch, and nothing is removed.
             portletShareListURL = tenantPortletConfiguration.DocumentElement.SelectSingleNode("//PortletList").Attributes["ShareListLink"].Value;
             if (portletShareListURL.Trim() != "")
             {
                 // When the link is blank, the shared document stays empty.
                 sharedPortletConfiguration.Load(this.page.Server.MapPath(portletShareListURL));
             }

             /*remove designated portlet*/
             if (removeList.Trim() != "")
             {

                 string[] portletsToBeDeleted = removeList.Split('|');
                 for (int i = 0; i < portletsToBeDeleted.Length; i++)
                 {
                     String portletName = portletsToBeDeleted[i];
                     if (portletName.Trim() != "")
                     {
                         /*Remove this portlet in the orignal portlet configuration file */
                         XmlNode tenantPortletToBeDeleted = tenantPortletConfiguration.DocumentElement.SelectSingleNode("//Portlet[@Name=" + SiteUserHelper.XPathLiteral(portletName) + "]");

                         if (tenantPortletToBeDeleted != null)
                         {
                             // A portlet is removed unless it carries AllowDelete with exactly the
                             // value "false".
                             if (tenantPortletToBeDeleted.Attributes["AllowDelete"] == null || (tenantPortletToBeDeleted.Attributes["AllowDelete"] != null && tenantPortletToBeDeleted.Attributes["AllowDelete"].Value != "false"))
                             {
                                 tenantPortletToBeDeleted.ParentNode.RemoveChild(tenantPortletToBeDeleted);
                                 tenantIsChanged = true;
                             }
                         }
                         else
                         {
                             // A name found in neither list, or any name not in the site list
                             // while the shared document is empty, throws here. The catch then
                             // returns before either save, so the removals already made in memory
                             // are lost too.
                             XmlNode sharedPortletToBeDeleted = sharedPortletConfiguration.DocumentElement.SelectSingleNode("//Portlet[@Name=" + SiteUserHelper.XPathLiteral(portletName) + "]");
                             if (sharedPortletToBeDeleted.Attributes["AllowDelete"] == null || (sharedPortletToBeDeleted.Attributes["AllowDelete"] != null && sharedPortletToBeDeleted.Attributes["AllowDelete"].Value != "false"))
                             {
                                 sharedPortletToBeDeleted.ParentNode.RemoveChild(sharedPortletToBeDeleted);
                                 sharedIsChanged = true;
                             }
                         }
  
                     }
                 }
                 
                 /*Save the updated tenant portlet configuration*/
                 if (tenantIsChanged)
                 {
                     // The saves come after the whole loop, so the files are written only when
                     // every name was handled without an exception.
                     tenantPortletConfiguration.Save(this.sitePortletListURL);

                 }
                 if (sharedIsChanged)
                 {
                     sharedPortletConfiguration.Save(this.page.Server.MapPath(portletShareListURL));
                 }
             }


         }
         catch (Exception exp)
         {
             return;
         }
     }

     

    

     /// <summary>
     /// Builds the property-editing grid for one portlet. Each row shows a public property that
     /// carries PortletEditableAttribute and matches portletCategory. The value comes from the
     /// node's attribute, or else from a fresh instance's default. The input control depends on
     /// PortletControlType, and an icon cell holds launchers for editors and browsers. Missing
     /// request values throw to the caller, because most of this method has no try.
     /// </summary>
     public void renderAllPropertyTable(string portletName, XmlNode selectedPortletNode, Table container, string portletCategory)
     {
         SetPortletCinfiguration();
         // The Site element supplies the default ScriptEditor, HTMLEditor, ColorEditor and
         // DatePickerEditor paths, so it must exist whenever a row needs one of those launchers.
         XmlNode siteXmlNode =  this.portletAllConfiguration.SelectSingleNode("//Site");
         this.page = container.Page;

         // Without a node there is nothing to describe, and the grid stays empty.
         if (selectedPortletNode == null)
             return;

         XmlAttributeCollection portletAttributes = selectedPortletNode.Attributes;
         Control portletCtrl = null;        
             
         // A Type attribute is required; an empty or missing one leaves the grid empty.
         if (portletAttributes.GetNamedItem("Type")!=null && portletAttributes.GetNamedItem("Type").Value!="")
         {
             if (portletAttributes.GetNamedItem("Type").Value.EndsWith(".ascx"))
                 portletCtrl = this.page.LoadControl(portletAttributes.GetNamedItem("Type").Value);
             else
                 portletCtrl = this.page.LoadControl(Type.GetType(portletAttributes.GetNamedItem("Type").Value),null);
         }
         else
                 return;

         if (portletCtrl == null)
             return;

         // Every launcher URL points back to the current page, "~/{SiteName}/{Page}", with a
         // Target query. For example, SiteName "demo" and Page "home.aspx" give
         // "~/demo/home.aspx", resolved against the application root.
         string currentPath = "~/"+this.Page.Request["SiteName"].ToString()+"/" + this.Page.Request["Page"].ToString();
         currentPath = this.ResolveUrl(currentPath);

         bool isreferPage = false;
         // A portlet inherited from a template page gets its launcher cells hidden, so only the
         // plain inputs can be seen.
         if (portletAttributes.GetNamedItem("ReferPage") != null && portletAttributes.GetNamedItem("ReferPage").Value.Trim() != "")
         {
             isreferPage = true;
         }

         /*System type, properties...etc*/
         Type portletCtrlType = null;
         PropertyInfo[] properties;

         string portletTypeName = portletAttributes.GetNamedItem("Type").Value;
         portletCtrlType = portletCtrl.GetType();

         // The sorted PropertyInfo array is cached under the Type string with a file dependency on
         // /Bin/<assembly>.dll, taken from the second comma-separated part of the type name.
         // Replacing that DLL evicts the entry. Names without a comma, such as .ascx paths, throw
         // inside the try and are simply not cached.
         if (page.Cache[portletTypeName] == null)
         {
             properties = portletCtrlType.GetProperties();

             // Sorting by lower-cased name lists the rows alphabetically regardless of case, and
             // cached arrays keep that order.
             Array.Sort(properties, delegate(PropertyInfo propertyInfo1, PropertyInfo propertyInfo2) { return propertyInfo1.Name.ToLower().CompareTo(propertyInfo2.Name.ToLower()); });
             try
             {
                 /*acquisition url of assencny id path*/
                 String assemblyName = portletTypeName.Split(',')[1];
                 String path = "/Bin/" + assemblyName + ".dll";
                 string fullPath = page.Server.MapPath(path);
                 System.Web.Caching.CacheDependency cacheDependencies = new System.Web.Caching.CacheDependency(fullPath);
                 page.Cache.Insert(portletTypeName, properties, cacheDependencies);
             }
             catch (Exception exp)
             {
             }
         }
         else
         {
             properties = (PropertyInfo[])page.Cache[portletTypeName];

         }
          
         foreach (PropertyInfo property in properties)
         {
             /*Find user defined properity*/

             string tempProperityValue = "";
             bool isAssigned = false;
             // Attribute names must match property names exactly, including case.
             for (int i = 0; i < portletAttributes.Count; i++)
             {
                 if (property.Name == portletAttributes[i].Name)
                 {
                     tempProperityValue = portletAttributes[i].Value;
                     isAssigned = true;
                     break;
                 }

             }
             
             /*If not found in the PortletManager, Get from portlet*/
             if (isAssigned == false)
             {
                 // A fresh instance supplies the default value. A constructor failure or a null
                 // default leaves the value as "".
                 try
                 {
                     object tempInstance = Activator.CreateInstance(portletCtrlType, null);              
                     tempProperityValue = property.GetValue(tempInstance, null).ToString();
                 }
                 catch (Exception exp)
                 { }
             }
             /*Get custom attribute from property of portlet*/

             
             string tempCategory = "";
             string tempEditable = "";
             string tempDescription = "";
             string tempControlType = "";
             string tempControlValue = "";
             string tempControlFrom = "";
             string tempEditType = "";
             string tempBasicEvent = "";
             string tempAllowMultiDependency = "";
             string tempDependency = "";
             // Query suffix appended to most launcher URLs so the editor knows which portlet,
             // instance, property, site and page it is editing. It is built outside any try, so a
             // request without Instance, SiteName or Page throws out of the method.
             string urlCommand = "&PortletName=" + portletName + "&Instance=" + page.Request["Instance"].ToString() + "&Property=" + property.Name + "&SiteName=" + page.Request["SiteName"].ToString() + "&Page=" + page.Request["Page"].ToString();
             
             
             /*Add description inforamtion*/
             try
             {
                 // Properties without PortletEditableAttribute are not shown at all.
                 object[] editableAttributes = property.GetCustomAttributes(typeof(PortletEditableAttribute), true);
                 if (editableAttributes != null && editableAttributes.Length > 0)
                 {
                     tempCategory = ((PortletEditableAttribute)editableAttributes[0]).Category;
                     tempEditable = ((PortletEditableAttribute)editableAttributes[0]).Editable;
                 }
                 else
                 {
                    continue;
                 }

                 // An empty portletCategory shows every category; otherwise only the matching
                 // category is listed.
                 if (portletCategory != "" && tempCategory != portletCategory) //display different group
                 {
                     continue;
                 }
                 // Only a PropertyDescription declared on the property itself, not an inherited
                 // one, becomes the row tooltip.
                 object[] descriptionAttributes = property.GetCustomAttributes(typeof(PropertyDescription), false);
                 if (descriptionAttributes != null && descriptionAttributes.Length > 0)
                 {
                     tempDescription = ((PropertyDescription)descriptionAttributes[0]).Description;
                 }
                                 
                 object[] inheritedDescriptionAttributes = property.GetCustomAttributes(typeof(PropertyDescription), true);
                 if (inheritedDescriptionAttributes != null && inheritedDescriptionAttributes.Length > 0)
                 {
                     tempBasicEvent = ((PropertyDescription)inheritedDescriptionAttributes[0]).Description;
                 }

                 
                 /*Get portlet's setting*/
                 object[] controlTypeAttributes = property.GetCustomAttributes(typeof(PortletControlType), true);
                 // The control kind and its value list come from PortletControlType. For a placed
                 // portlet, that is one with a non-empty Instance, whose value is blank,
                 // ControlFrom names where to fetch the value: first a request parameter, then a
                 // node attribute. A node without an Instance attribute throws here, and the catch
                 // skips reading the remaining attributes for this property.
                 if (controlTypeAttributes != null && controlTypeAttributes.Length > 0)
                 {
                     tempControlType = ((PortletControlType)controlTypeAttributes[0]).ControlType;
                     tempControlValue = ((PortletControlType)controlTypeAttributes[0]).ControlValue;
                     tempControlFrom = ((PortletControlType)controlTypeAttributes[0]).ControlFrom;
                     if(portletAttributes.GetNamedItem("Instance").Value!="" && tempProperityValue.Trim()=="" && tempControlFrom!=null && tempControlFrom!="" && this.Page.Request[tempControlFrom] !=null)
                     {
                         tempProperityValue = this.Page.Request[tempControlFrom].ToString();
                     }
                     else if ( portletAttributes.GetNamedItem("Instance").Value != "" && tempProperityValue.Trim() == "" && tempControlFrom != null && tempControlFrom != "" && portletAttributes[tempControlFrom] !=null)
                     {
                         tempProperityValue = portletAttributes[tempControlFrom].Value;
                     }
                     else if ( portletAttributes.GetNamedItem("Instance").Value != "" && tempControlFrom!=null && tempControlFrom.Contains("web.config|connectionStrings"))
                     {
                         string connStrings = "";
                         foreach (System.Configuration.ConnectionStringSettings connsetting in System.Configuration.ConfigurationManager.ConnectionStrings) 
                         {    
                             connStrings =connStrings + connsetting.Name +"|"; 
                         }
                         // Drops the trailing separator, so connection strings A and B give "A|B".
                         if (connStrings != "")
                             connStrings = connStrings.Substring(0, connStrings.Length - 1);

                         tempControlValue = connStrings;
                     }
                 }
                 else
                 {
                     tempControlType = "";
                 }


                 object[] multiDependencyAttributes = property.GetCustomAttributes(typeof(AllowMultiDependencyAttribute), true);
                 if (multiDependencyAttributes != null && multiDependencyAttributes.Length > 0)
                 {
                     tempAllowMultiDependency = ((AllowMultiDependencyAttribute)multiDependencyAttributes[0]).AllowMultiDependency.ToLower();
                 }

                 object[] editTypeAttributes = property.GetCustomAttributes(typeof(EditContentType), true);
                 if (editTypeAttributes != null && editTypeAttributes.Length > 0)
                 {
                     tempEditType = ((EditContentType)editTypeAttributes[0]).EditType;
                 }

                 object[] valueRequiredAttributes = property.GetCustomAttributes(typeof(PortletValueRequired), true);
                 if (valueRequiredAttributes != null && valueRequiredAttributes.Length > 0)
                 {
                     tempDependency = ((PortletValueRequired)valueRequiredAttributes[0]).Dependency;
                 }
             }
             catch (Exception exp)
             {
             }
             

             TableRow tempRow = new TableRow();

             /*Declare row width to enable wrap function*/
             tempRow.Width =new Unit("100%");

             // The row is added before its cells are filled, and a row is still built when reading
             // the attributes failed, in which case it falls back to a plain textbox.
             container.Rows.Add(tempRow);

             TableCell tempCell = new TableCell();
             tempCell.Wrap = true;
             tempRow.Cells.Add(tempCell);

             string propertyName = property.Name;
             // Labels are cut to 12 characters to keep the column narrow. For example,
             // "ContentBorderType" shows as "ContentBorde", while the full name is kept in the
             // PropertyName attribute and the tooltip.
             if (propertyName.Length > 12)
                 propertyName = propertyName.Substring(0, 12);

             tempCell.Text = propertyName;
             propertyName = property.Name;
             tempCell.Attributes.Add("PropertyName", property.Name);

             if (tempDescription != "")
                 tempCell.ToolTip = tempDescription;
             else
                 tempCell.ToolTip = property.Name;

             // Required properties are marked through the MustField CSS class.
             if (tempDependency.ToLower() == "true")
             {
                 tempCell.CssClass = "MustField";
             }
             
             TableCell tempCell2 = new TableCell();
             tempRow.Cells.Add(tempCell2);
             // A zero-width spacer cell between the label and the input.
             tempCell2.Width = new Unit("0px");

             TableCell tempCell3 = new TableCell();
             tempCell3.CssClass = "PropertyClass";
             tempRow.Cells.Add(tempCell3);

             Control tempControl = null;           
            
             /*richTextBox control will cause memroy lack quiually, to open a iframe instead*/
             switch (tempControlType.ToLower())
             {
                 /*Either single text or word multitext be composed with textbox*/
                 case "singletext":           
                     // Single-line text input for a simple value.
                     tempControl = new TextBox();                     
                     ((TextBox)tempControl).Text = tempProperityValue;
                     ((TextBox)tempControl).Width = new Unit("100");     
                     break;

                 // The row count comes from ControlValue, default 5. A non-numeric value makes
                 // Int32.Parse throw out of the method and stops the grid.
                 case "multitext":                     
                     tempControl = new TextBox();
                     ((TextBox)tempControl).TextMode = TextBoxMode.MultiLine;
                     if (tempControlValue == "")
                         ((TextBox)tempControl).Rows = 5;
                     else
                         ((TextBox)tempControl).Rows = Int32.Parse(tempControlValue);

                     ((TextBox)tempControl).Text = tempProperityValue;
                     ((TextBox)tempControl).Width = new Unit("93");
                     ((TextBox)tempControl).Height = new Unit("15");
                     break;

                 case "multitextfixed":
                     tempControl = new TextBox();
                     ((TextBox)tempControl).TextMode = TextBoxMode.MultiLine;
                     if (tempControlValue == "")
                         ((TextBox)tempControl).Rows = 5;
                     else
                         ((TextBox)tempControl).Rows = Int32.Parse(tempControlValue);

                     ((TextBox)tempControl).Text = tempProperityValue;
                     ((TextBox)tempControl).Width = new Unit("95");
                     break;

                 // The rich-text kinds here and below get a one-row textbox; the full editor opens
                 // in a popup from the icon cell.
                 case "fckeditor":
                     tempControl = new TextBox();
                     ((TextBox)tempControl).TextMode = TextBoxMode.MultiLine;
                     ((TextBox)tempControl).Rows = 1;
                     ((TextBox)tempControl).Text = tempProperityValue;
                     ((TextBox)tempControl).Width = new Unit("93");
                     break;

                 case "tinymceeditor":
                     tempControl = new TextBox();
                     ((TextBox)tempControl).TextMode = TextBoxMode.MultiLine;
                     ((TextBox)tempControl).Rows = 1;
                     ((TextBox)tempControl).Text = tempProperityValue;
                     ((TextBox)tempControl).Width = new Unit("93");
                     break;

                 case "htmleditor":
                     tempControl = new TextBox();
                     ((TextBox)tempControl).TextMode = TextBoxMode.MultiLine;
                     ((TextBox)tempControl).Rows = 1;
                     ((TextBox)tempControl).Text = tempProperityValue;
                     ((TextBox)tempControl).Width = new Unit("93");
                     break;

                 // The options come from the '|'-separated ControlValue, after an empty first
                 // choice, and the current value is preselected when non-empty.
                 case "dropdownlist":
                     tempControl = new DropDownList();
                     ((DropDownList)tempControl).Items.Add("");
                     String[] arrSource = tempControlValue.Split('|');
                     for (int i = 0; i < arrSource.Length; i++)
                     {
                         String strInner = arrSource[i];
                         ((DropDownList)tempControl).Items.Add(strInner);
                     }
                     if (tempProperityValue != "")
                         ((DropDownList)tempControl).SelectedValue = tempProperityValue;
                     ((DropDownList)tempControl).Width = new Unit("97");
                     break;
                     
                 // Options are "Text=Value" pairs, for example "Red=#f00|Blue=#00f". An entry
                 // without '=' throws out of the method.
                 case "dropdownlonglist":
                     tempControl = new DropDownList();
                     ((DropDownList)tempControl).Items.Add("");
                     String[] arrSource2 = tempControlValue.Split('|');
                     for (int i = 0; i < arrSource2.Length; i++)
                     {
                         String strInner = arrSource2[i];
                         String[] strCombin = strInner.Split('=');
                         ListItem listItem = new ListItem();
                         listItem.Text = strCombin[0];
                         listItem.Value = strCombin[1];
                         ((DropDownList)tempControl).Items.Add(listItem);
                     }
                     if (tempProperityValue != "")
                         ((DropDownList)tempControl).SelectedValue = tempProperityValue;
                     ((DropDownList)tempControl).Width = new Unit("97");
                     break;
                     

                 case "hyperlink":
                     tempControl = new TextBox();
                     ((TextBox)tempControl).Text = tempProperityValue;
                     ((TextBox)tempControl).Width = new Unit("95");                   
                     break;
                 
                 /*save can be loaded HTML or text file*/
                 case "saveblock":
                     // The save* kinds are one-row textboxes tagged with TextAction, PropertyName
                     // and FileType attributes, which client script reads to save the content as a
                     // file. Only the TextAction value differs between them.
                     tempControl = new TextBox();
                     ((TextBox)tempControl).TextMode = TextBoxMode.MultiLine;
                     ((TextBox)tempControl).Rows =1;
                     ((TextBox)tempControl).Text = tempProperityValue;
                     ((TextBox)tempControl).Width = new Unit("95");                   
                     ((TextBox)tempControl).Attributes.Add("TextAction", "saveText");
                     ((TextBox)tempControl).Attributes.Add("PropertyName", property.Name);//for saving file
                     ((TextBox)tempControl).Attributes.Add("FileType", tempControlValue);//for saving file
                     break;
                 
                 case "savecontroller":
                     tempControl = new TextBox();
                     ((TextBox)tempControl).TextMode = TextBoxMode.MultiLine;
                     ((TextBox)tempControl).Rows = 1;
                     ((TextBox)tempControl).Text = tempProperityValue;
                     ((TextBox)tempControl).Width = new Unit("95");
                     ((TextBox)tempControl).Attributes.Add("TextAction", "saveMVCController");
                     ((TextBox)tempControl).Attributes.Add("PropertyName", property.Name);//for saving file
                     ((TextBox)tempControl).Attributes.Add("FileType", tempControlValue);//for saving file
                     break;

                 case "savemodel":
                     tempControl = new TextBox();
                     ((TextBox)tempControl).TextMode = TextBoxMode.MultiLine;
                     ((TextBox)tempControl).Rows = 1;
                     ((TextBox)tempControl).Text = tempProperityValue;
                     ((TextBox)tempControl).Width = new Unit("95");
                     ((TextBox)tempControl).Attributes.Add("TextAction", "saveMVCModel");
                     ((TextBox)tempControl).Attributes.Add("PropertyName", property.Name);//for saving file
                     ((TextBox)tempControl).Attributes.Add("FileType", tempControlValue);//for saving file
                     break;
                 
                 case "saveview":
                     tempControl = new TextBox();
                     ((TextBox)tempControl).TextMode = TextBoxMode.MultiLine;
                     ((TextBox)tempControl).Rows = 1;
                     ((TextBox)tempControl).Text = tempProperityValue;
                     ((TextBox)tempControl).Width = new Unit("95");
                     ((TextBox)tempControl).Attributes.Add("TextAction", "saveMVCView");
                     ((TextBox)tempControl).Attributes.Add("PropertyName", property.Name);//for saving file
                     ((TextBox)tempControl).Attributes.Add("FileType", tempControlValue);//for saving file
                     break;

                 case "savedataurl":
                     tempControl = new TextBox();
                     ((TextBox)tempControl).TextMode = TextBoxMode.MultiLine;
                     ((TextBox)tempControl).Rows = 1;
                     ((TextBox)tempControl).Text = tempProperityValue;
                     ((TextBox)tempControl).Width = new Unit("95");
                     ((TextBox)tempControl).Attributes.Add("TextAction", "saveDataURL");
                     ((TextBox)tempControl).Attributes.Add("PropertyName", property.Name);//for saving file
                     ((TextBox)tempControl).Attributes.Add("FileType", tempControlValue);//for saving file
                     break;
                 // An empty file link shows an upload box restricted by ExtType. A set link shows
                 // its URL in a textbox tagged with saveFileURL.
                 case "filelink":   
                     if (tempProperityValue.Trim() == "")
                     {
                         tempControl = new FileUpload();
                         ((FileUpload)tempControl).Attributes.Add("ExtType", tempControlValue);
                         ((FileUpload)tempControl).Attributes.Add("Size", "3");
                         ((FileUpload)tempControl).Width = new Unit("96");                         
                     }
                     else
                     {
                         tempControl = new TextBox();
                         ((TextBox)tempControl).Text = tempProperityValue;
                         ((TextBox)tempControl).Width = new Unit("96");
                         ((TextBox)tempControl).Attributes.Add("saveFileURL", tempProperityValue);
                     }
                     break;
                 // Unknown or missing control kinds fall back to a plain textbox.
                 default:
                     tempControl = new TextBox();
                     ((TextBox)tempControl).Text = tempProperityValue;
                     ((TextBox)tempControl).Width = new Unit("95");
                     break;

             }

             /*Judge control is catogory or strucute*/
             tempControl.ID = property.Name;

             // If adding the input fails, a textbox showing the error takes its place, so the row
             // still renders.
             try
             {
                 tempCell3.Controls.Add(tempControl);
             }
             catch (Exception exp)
             {
                 TextBox erroMSG = new TextBox();
                 erroMSG.Text = exp.Message;
                 tempCell3.Controls.Add(erroMSG);
             }

             /*Button Image-edit*/
             if (portletName == "_new" && property.Name == "Name") //ensure create new page has a unquee name
             {
                 ((TextBox)tempControl).Text=Guid.NewGuid().ToString();
             }
             // Read-only properties are shown disabled; every control created above is a
             // WebControl, so the cast holds.
             if (tempEditable == "false")
             {
                 ((WebControl)tempControl).Enabled = false;

             }
             ((WebControl)tempControl).CssClass = "PropertyClass";

             // The fourth cell holds the launcher icons, centred and aligned to the top.
             TableCell tempCell4 = new TableCell();
             tempCell4.VerticalAlign = VerticalAlign.Top;
             tempCell4.HorizontalAlign = HorizontalAlign.Center;                       
             

             /*Add color picker after property cell*/
             Image editorImage = null;     
             
             // An editable single-line value ending in .cs or .vb that is not an http URL gets a
             // code-editor launcher. The editor path comes from the user's ScriptEditor when set,
             // otherwise from the Site element.
             if (tempEditable == "true" && tempControlType.ToLower() != "dropdownlonglist" && (tempProperityValue.EndsWith(".cs") || tempProperityValue.EndsWith(".vb")) && !tempProperityValue.StartsWith("http://") && tempProperityValue.Split('\r').Length == 1)
             {
                 editorImage = new Image();
                 editorImage.ImageUrl = "~/Images/preview.bmp";
                 editorImage.Width = new Unit("13");
                 editorImage.Height = new Unit("13");
                 editorImage.Style.Add("cursor", "pointer;padding-left:3px;");
                 editorImage.ToolTip = "Edit";
                 String path = "";
                 // The site-user node is looked up by user ID, client address and browser name; a
                 // null result falls back to the site defaults.
                 XmlNode siteUserNode = CommonHelper.SiteUserHelper.GetSiteUserNode(portletAllConfiguration, this.userID, this.Page.Request.UserHostAddress, this.Page.Request.Browser.Browser);
                 if (siteUserNode != null && siteUserNode.Attributes["ScriptEditor"] != null && siteUserNode.Attributes["ScriptEditor"].Value != "")
                 {
                     path = siteUserNode.Attributes["ScriptEditor"].Value;
                 }                 
                 else
                 {     
                     path = siteXmlNode.Attributes["ScriptEditor"].Value;
                 }
                 path = currentPath + "?Target=" + path + "&path=" + tempProperityValue + "&browse=false" + urlCommand + "&ID=" + tempControl.ClientID + "&codeType=" + tempEditType;
                 path = this.ResolveUrl(path);
                 // JavaScriptStringEncode makes the URL safe inside the quoted openEditor argument
                 // of the onclick handler.
                 editorImage.Attributes.Add("onclick", "openEditor('" + System.Web.HttpUtility.JavaScriptStringEncode(path) + "','Edit')");

                 tempCell4.Controls.Add(editorImage);
             }//editorImage
             else if (tempEditable == "true" && tempControlType.ToLower() != "dropdownlonglist" && (tempProperityValue.EndsWith(".txt") || tempProperityValue.EndsWith(".xml") || tempProperityValue.EndsWith(".txt") ||
                     tempProperityValue.EndsWith(".xsl") || tempProperityValue.EndsWith(".csv") || tempProperityValue.EndsWith(".htm") || tempProperityValue.EndsWith(".html") ||
                     tempProperityValue.EndsWith(".css") || tempProperityValue.EndsWith(".config") || tempProperityValue.EndsWith(".php") || tempProperityValue.EndsWith(".asp") || tempProperityValue.EndsWith(".aspx")
                     || tempProperityValue.EndsWith(".inc") || tempProperityValue.EndsWith(".js") || tempProperityValue.EndsWith(".cshtml")) && !tempProperityValue.StartsWith("http://") && tempProperityValue.Split('\r').Length == 1)
             {
                     // The edit type is the file extension, for example "styles/site.css" gives
                     // "css", which the editor receives as codeType.
                     tempEditType = tempProperityValue.Substring(tempProperityValue.LastIndexOf(".")+1);                     

                     /*Image : Preview*/
                     editorImage = new Image();
                     editorImage.ImageUrl = "~/Images/preview.bmp";
                     editorImage.Width = new Unit("13");
                     editorImage.Height = new Unit("13");
                     editorImage.Style.Add("cursor", "pointer;padding-left:3px;");
                     editorImage.ToolTip = "Edit";

                     /*user's custom editor*/
                     XmlNode siteUserNode = CommonHelper.SiteUserHelper.GetSiteUserNode(portletAllConfiguration, this.userID, this.Page.Request.UserHostAddress, this.Page.Request.Browser.Browser);
                     string path = "";
                     if (siteUserNode != null && siteUserNode.Attributes["ScriptEditor"] != null && siteUserNode.Attributes["ScriptEditor"].Value != "")
                     {
                         path = siteUserNode.Attributes["ScriptEditor"].Value;
                     }
                     else
                     {
                         path = siteXmlNode.Attributes["ScriptEditor"].Value;
                     }
                     /*Site's system editor as default web application editor*/
                     path = currentPath + "?Target=" + path + "&path=" + tempProperityValue + "&browse=false" + urlCommand + "&ID=" + tempControl.ClientID + "&codeType=" + tempEditType;
                     path = this.ResolveUrl(path);
                     editorImage.Attributes.Add("onclick", "openEditor('" + System.Web.HttpUtility.JavaScriptStringEncode(path) + "','Edit')");

                     tempCell4.Controls.Add(editorImage);

             }//editor image
             else if (tempProperityValue.EndsWith(".flv") || tempProperityValue.EndsWith(".jpg") || tempProperityValue.EndsWith(".gif") || tempProperityValue.EndsWith(".png") || tempProperityValue.EndsWith(".bmp") || tempProperityValue.EndsWith(".pdf"))
             {
                 // Media and PDF values get a preview link that opens the file in the frame named
                 // "Editorframe".
                 Image PreImage = new Image();
                 PreImage.ImageUrl = "~/Images/iconHTML.bmp";
                 PreImage.Width = new Unit("13");
                 PreImage.Height = new Unit("13");
                 PreImage.ToolTip = "Preview";
                 PreImage.Style.Add("cursor", "pointer");
                 HyperLink hyperLink = new HyperLink();
                 hyperLink.Target = "Editorframe";
                 hyperLink.NavigateUrl = tempProperityValue;
                 hyperLink.Controls.Add(PreImage);
                 PreImage.Attributes.Add("onclick", "openEditor('','HTML Edit')");
                 tempCell4.Controls.Add(hyperLink);
             }


             /*Image : Preview*/
             if (tempEditable == "true" && (property.Name == "UserControlURL" || property.Name=="ObjectTypeName"))
             {
                 editorImage = new Image();
                 editorImage.ImageUrl = "~/Images/dc.gif";
                 editorImage.Width = new Unit("12");
                 editorImage.Height = new Unit("12");
                 editorImage.Style.Add("cursor", "pointer");
                 
                 // UserControlURL and ObjectTypeName open EditControlProperty.aspx. This needs the
                 // request values PreviewViewConfig, PortletName, Instance, PreviewSiteKey and
                 // Page.
                 String path = "~/Component/EditControlProperty.aspx?path=" + this.Page.Server.UrlEncode(tempProperityValue) + "&ViewConfig=" + page.Server.UrlEncode(page.Request["PreviewViewConfig"].ToString()) + "&PortletName=" + page.Request["PortletName"].ToString() + "&Instance=" + page.Request["Instance"].ToString() + "&SiteKey=" + page.Request["PreviewSiteKey"].ToString() + "&Page=" + page.Request["Page"].ToString();
                 path = this.ResolveUrl(path);
                 editorImage.Attributes.Add("onclick", "openEditor('" + System.Web.HttpUtility.JavaScriptStringEncode(path) + "','Object view')");

                 tempCell4.Controls.Add(editorImage);

             }//open control property
             else if (tempEditable == "true" && (tempControlType.ToLower() == "multitext" ||  tempControlType.ToLower() == "singletext" || tempControlType.ToLower() == "saveblock" || tempControlType.ToLower() == "saveview" || tempControlType.ToLower() == "savecontroller" || tempControlType.ToLower() == "savemodel"))
             {

                 
                 // Text and save* kinds get a plain text editor launcher, using the user's
                 // ScriptEditor or else the site's.
                 XmlNode siteUserNode = CommonHelper.SiteUserHelper.GetSiteUserNode(portletAllConfiguration, this.userID, this.Page.Request.UserHostAddress, this.Page.Request.Browser.Browser);
                 String path = "";
                 if (siteUserNode != null && siteUserNode.Attributes["ScriptEditor"] != null && siteUserNode.Attributes["ScriptEditor"].Value != "")
                 {
                     path = siteUserNode.Attributes["ScriptEditor"].Value;
                 }
                 else
                 {
                     path = siteXmlNode.Attributes["ScriptEditor"].Value;
                 }
                 path = currentPath + "?Target=" + path;
              
                 editorImage = new Image();
                 editorImage.ImageUrl = "~/Images/Edit.gif";
                 editorImage.Style.Add("cursor", "pointer");

                 String sourceCode = path + "&ID=" + tempControl.ClientID + "&codeType=" + tempEditType + urlCommand;
                 editorImage.Attributes.Add("onclick", "openEditor('" + System.Web.HttpUtility.JavaScriptStringEncode(sourceCode) + "','Text Edit')");
                 tempCell4.Controls.Add(editorImage);
             }
             else if (tempControlType.ToLower() == "savedataurl")//open up new windows
             {   
                 // savedataurl rows get two icons: a preview that opens the value with
                 // "&Preview=true" in a modal dialog, and an editor using the site ScriptEditor
                 // only.
                 String refreshPath = tempProperityValue+"&Preview=true";
                 editorImage = new Image();
                 editorImage.ImageUrl = "~/Images/preview.gif";
                 editorImage.Style.Add("cursor", "pointer");
                 String refreshSourceCode = "openModalDialogue('','" + refreshPath + "','','')";
                 editorImage.Attributes.Add("onclick", refreshSourceCode);
                 tempCell4.Controls.Add(editorImage);             

                 String path = siteXmlNode.Attributes["ScriptEditor"].Value;
                 path = currentPath + "?Target=" + path;
              
                 editorImage = new Image();
                 editorImage.ImageUrl = "~/Images/Edit.gif";
                 editorImage.Style.Add("cursor", "pointer");

                 String sourceCode = path + "&ID=" + tempControl.ClientID + "&codeType=" + tempEditType + urlCommand;
                 editorImage.Attributes.Add("onclick", "openEditor('" + System.Web.HttpUtility.JavaScriptStringEncode(sourceCode) + "','Text Edit')");
                 tempCell4.Controls.Add(editorImage);
             }
             else if (tempEditable == "true" && (tempControlType.ToLower() == "tinymceeditor"))
             {
                 // TinyMCE rows always open the fixed TinyMCEEditor page.
                 editorImage = new Image();
                 editorImage.ImageUrl = "~/Images/Edit.gif";
                 editorImage.Style.Add("cursor", "pointer");              
                 String sourceCode = currentPath + "?Target=/Component/TinyMCEEditor.aspx&ID=" + tempControl.ClientID;
                 editorImage.Attributes.Add("onclick", "openEditor('" + System.Web.HttpUtility.JavaScriptStringEncode(sourceCode) + "','HTML Editor')");
                 tempCell4.Controls.Add(editorImage);
             }
             else if (tempEditable == "true" && tempControlType.ToLower() == "htmleditor")
             {
                 // HTML rows use the user's HTMLEditor, or else the site's.
                 XmlNode siteUserNode = CommonHelper.SiteUserHelper.GetSiteUserNode(portletAllConfiguration, this.userID, this.Page.Request.UserHostAddress, this.Page.Request.Browser.Browser);
                 String path = "";
                 if (siteUserNode != null && siteUserNode.Attributes["HTMLEditor"] != null && siteUserNode.Attributes["HTMLEditor"].Value != "")
                 {
                     path = siteUserNode.Attributes["HTMLEditor"].Value;
                 }
                 else
                 {
                     path = siteXmlNode.Attributes["HTMLEditor"].Value;
                 }
                 path = currentPath + "?Target=" + path;
              
                 editorImage = new Image();
                 editorImage.ImageUrl = "~/Images/Fck.png";
                 editorImage.ToolTip = "HTML editor";
                 editorImage.Style.Add("cursor", "pointer");

                 String sourceCode = path + "&ID=" + tempControl.ClientID + "&CodeType=html" + urlCommand;
                 editorImage.Attributes.Add("onclick", "openEditor('" + System.Web.HttpUtility.JavaScriptStringEncode(sourceCode) + "','HTML Editor')");

                 tempCell4.Controls.Add(editorImage);
             }//Colorpicker
             else if (tempControlType.ToLower() == "colorpicker")
             {
                 // The colour picker gets the current value without its leading '#'. For example,
                 // "#FF0000" gives "FF0000", and a value without '#' is sent whole because IndexOf
                 // returns -1.
                 String path = siteXmlNode.Attributes["ColorEditor"].Value;
              
                 path = currentPath + "?Target=" + path;
               
                 editorImage = new Image();
                 editorImage.ImageUrl = "~/Images/colorpicker.gif";
                 editorImage.Width = new Unit("14");
                 editorImage.Height = new Unit("14");
                 editorImage.Style.Add("cursor", "pointer");

                 String sourceValue = ((TextBox)tempControl).Text;
                 String sourceCode = path + "&ID=" + tempControl.ClientID + "&Selected_Color=" + sourceValue.Substring(sourceValue.IndexOf("#") + 1) + urlCommand;
                 editorImage.Attributes.Add("onclick", "openEditor('" + System.Web.HttpUtility.JavaScriptStringEncode(sourceCode) + "','Color Picker')");
                 tempCell4.Controls.Add(editorImage);
             }//DatePicker
             else if (tempControlType.ToLower() == "datepicker")
             {
                 // The date picker opens on the current value and uses the site's DatePickerEditor
                 // path.
                 String path = siteXmlNode.Attributes["DatePickerEditor"].Value;
              
                 path = currentPath + "?Target=" + path;
               
                 editorImage = new Image();
                 String tooltip = "Select date";
                 editorImage.ImageUrl = "~/Images/calendar.png";
                 editorImage.ToolTip = tooltip;
                 editorImage.Style.Add("cursor", "pointer");

                 String sourceValue = ((TextBox)tempControl).Text;
                 String sourceCode = path + "&ID=" + tempControl.ClientID + "&pickdate=" + sourceValue + urlCommand;
                 editorImage.Attributes.Add("onclick", "openEditor('" + System.Web.HttpUtility.JavaScriptStringEncode(sourceCode) + "','" + tooltip + "')");
                 tempCell4.Controls.Add(editorImage);
             }//FileBrowser
             else if (tempControlType.ToLower() == "imagelist")
             {

                 String path = "";
                 // Image lists open the web file browser rooted at PreviewSiteRootURL and filtered
                 // by ControlValue.
                 path = currentPath + "?Target=~/Component/WebFileBrowser.aspx&SiteTopURL=" + this.Page.Request["PreviewSiteRootURL"].ToString() + "&SelectedPropertyValue=" + this.Page.Server.UrlPathEncode(tempProperityValue) + "&Browser=&FileType=" + tempControlValue;

                 editorImage = new Image();
                 editorImage.ImageUrl = "~/Images/insertimage.gif";
                 editorImage.Width = new Unit("16");
                 editorImage.Height = new Unit("16");
               
                 editorImage.BorderWidth = new Unit("0");
                 editorImage.ToolTip = "File browser";
                 editorImage.Style.Add("cursor", "pointer");

                 String sourceCode = path + "&ID=" + tempControl.ClientID + urlCommand;
                 editorImage.Attributes.Add("onclick", "openEditor('" + System.Web.HttpUtility.JavaScriptStringEncode(sourceCode) + "','File Broswe')");
                 tempCell4.Controls.Add(editorImage);
             }//roleSelect
             else if ( tempControlType.ToLower() == "selectrole")
             {
                String path = "";
                // The role selector clears the icon cell first, so only its lock icon is shown for
                // this row.
                path = currentPath + "?Target=~/Component/RoleSelectEditor.aspx" + urlCommand;
                editorImage = new Image();
                editorImage.ImageUrl = "~/Images/Lock.png";
                editorImage.Style.Add("cursor", "pointer");
                String sourceCode = path + "&RoleControlID=" + tempControl.ClientID + "&selectRoleList=" + tempProperityValue;
                editorImage.Attributes.Add("onclick", "openEditor('" + System.Web.HttpUtility.JavaScriptStringEncode(sourceCode) + "','Select Accessible Role ')");
                tempCell4.Controls.Clear();
                tempCell4.Controls.Add(editorImage);
            }

             // A third independent chain: file-like kinds also get a document icon that opens the
             // file browser.
             if (tempEditable == "true" && (tempControlType.ToLower() == "filebrowser" || tempControlType.ToLower() == "filelink" || tempControlType.ToLower()=="saveblock" || tempControlType.ToLower() == "saveview" || tempControlType.ToLower() == "savecontroller" || tempControlType.ToLower() == "savemodel"))
             {
                 String path = "";
                 path = currentPath + "?Target=~/Component/WebFileBrowser.aspx&SiteTopURL=" + this.Page.Request["PreviewSiteRootURL"].ToString() + "&SelectedPropertyValue=" + this.Page.Server.UrlPathEncode(tempProperityValue) + "&Browser=&FileType=" + tempControlValue;

                 editorImage = new Image();
                 editorImage.ImageUrl = "~/Images/document.gif";             
                 editorImage.BorderWidth = new Unit("0");
                 editorImage.ToolTip = "File browser";
                 editorImage.Style.Add("cursor", "pointer");

                 String sourceCode = path + "&ID=" + tempControl.ClientID + urlCommand;
                 editorImage.Attributes.Add("onclick", "openEditor('" + System.Web.HttpUtility.JavaScriptStringEncode(sourceCode) + "','File Broswe')");
                 tempCell4.Controls.Add(editorImage);
             }//PageBrowser
             else if (tempEditable == "true" && (tempControlType.ToLower() == "pagelink" || tempControlType.ToLower()=="hyperlink"))
             {
                 
                String path ="";
                String temppath ="~/Component/WebPageBrowser.aspx";
                temppath =  this.ResolveUrl(temppath);
                // Page and hyperlink kinds browse pages from SiteRootURL rather than
                // PreviewSiteRootURL.
                path = currentPath + "?Target=" + temppath + "&SiteTopURL=" + this.Page.Request["SiteRootURL"].ToString() + "&SelectedPropertyValue=" + this.Page.Server.UrlPathEncode(tempProperityValue) + "&Browser=";                
                 editorImage = new Image();
                 editorImage.ImageUrl = "~/Images/document.gif";             
                 editorImage.BorderWidth = new Unit("0");
                 editorImage.ToolTip = "Page browser";
                 editorImage.Style.Add("cursor", "pointer");

                 String sourceCode = path + "&ID=" + tempControl.ClientID + urlCommand;
                 editorImage.Attributes.Add("onclick", "openEditor('" + System.Web.HttpUtility.JavaScriptStringEncode(sourceCode) + "','File Broswe')");
                 tempCell4.Controls.Add(editorImage);
             }

             /*Delete file button change url setting back */
             if ((tempControlType.ToLower()== "filelink" ||tempControlType.ToLower()=="filebrowser" || tempControlType.ToLower()=="pagelink" || tempControlType.ToLower()=="imagelist") && tempProperityValue!="")
             {
                 // A non-empty file, page or image value gets a delete icon that calls
                 // RemoveControlValue with the input's client ID.
                 String urlDeleteFile ="";
                 editorImage = new Image();
                 editorImage.ImageUrl = "~/Images/Delete.gif";
                 editorImage.Width = new Unit("13");
                 editorImage.Height = new Unit("13");
                 editorImage.ToolTip = "Remove file selection";
                 editorImage.Style.Add("cursor", "pointer");
                 urlDeleteFile ="RemoveControlValue('"+tempControl.ClientID+"');";
                 editorImage.Attributes.Add("onclick", urlDeleteFile );
                 tempCell4.Controls.Add(editorImage);
             }
             tempRow.Cells.Add(tempCell4);
             
             
             /*Filter out non must have attribute if budget summary configuration is selected, maybe duplicated with header*/
             if (isreferPage)
             {
                 // Only the launcher cell is hidden for template-derived portlets; the input
                 // itself stays editable.
                 tempCell4.Visible = false;
             }
             
         }//Traverse datatable

         /*Must be position at bottom*/
         String scriptUpdate = "var pHeight = screen.height/3-15;" +
                  "$('#" + container.ClientID + "').flexigrid({ sortorder: 'asc', height: pHeight });";

         // Registered once per page under the key "datagrid". A grid set up by
         // renderControlProperty on the same page uses that key too, so only the first
         // registration runs.
         container.Page.ClientScript.RegisterStartupScript(this.GetType(), "datagrid", scriptUpdate, true);
     }
     
    
     /*Page 9 parts binding functionalities*/

       public void BindPortletCategory(string portletName, XmlNode selectedPortletNode, DropDownList CategoryList)
       {
           // Fills CategoryList with the distinct Category values of the portlet's editable
           // properties, sorted. The node comes from the page file by name, or else the one passed
           // in. Items are appended, not replaced, so the caller must clear the list before
           // calling again.
           this.page = CategoryList.Page;

           XmlDocument doc = new XmlDocument();
           doc.Load(this.ViewState["portletConfigurePath"].ToString());
           XmlNode entirePortletConfiguration = doc.DocumentElement.SelectSingleNode("//Portlet[@Name=" + SiteUserHelper.XPathLiteral(portletName) + "]");
           if (entirePortletConfiguration == null)
           {
               entirePortletConfiguration = selectedPortletNode;
           }

           XmlAttributeCollection portletAttributes = entirePortletConfiguration.Attributes;
           Control portletCtrl = null;

           if (portletAttributes.GetNamedItem("Type") != null && portletAttributes.GetNamedItem("Type").Value != "")
           {
               if (portletAttributes.GetNamedItem("Type").Value.EndsWith(".ascx"))
                   portletCtrl = this.page.LoadControl(portletAttributes.GetNamedItem("Type").Value);
               else
                   portletCtrl = this.page.LoadControl(Type.GetType(portletAttributes.GetNamedItem("Type").Value), null);
           }
           else
               return;

           if (portletCtrl == null)
               return;
           /*System type, properties...etc*/
           Type portletCtrlType = portletCtrl.GetType();
           PropertyInfo[] properties = portletCtrlType.GetProperties();
           
           // The Hashtable works as a set, so each category appears once; empty categories are
           // ignored.
           Hashtable distList = new Hashtable();
           foreach (PropertyInfo property in properties)
           {
               /*Get custom attribute from property of portlet*/
               string tempCategory = "";
               string tempEditable = "";
               /*Add description inforamtion*/
               object[] editableAttributes = property.GetCustomAttributes(typeof(PortletEditableAttribute), true);
               if (editableAttributes != null && editableAttributes.Length > 0)
               {
                   tempCategory = ((PortletEditableAttribute)editableAttributes[0]).Category;
                   tempEditable = ((PortletEditableAttribute)editableAttributes[0]).Editable;
               }

               if (tempCategory != "")
               {
                   if (!distList.ContainsKey(tempCategory))
                   {
                       distList.Add(tempCategory, tempCategory);
                   }
               }
           }//current category

           ArrayList list = new ArrayList();
           list.AddRange(distList.Keys);
           list.Sort();
           for (int i = 0; i < list.Count; i++)
           {
               ListItem item = new ListItem();
               item.Text = list[i].ToString();
               item.Value = list[i].ToString();
               CategoryList.Items.Add(item);
           }
       }
       
       public void renderControlProperty(string controlType, XmlNode selectedPortletNode, Table container)
       {
           // Builds a generic property grid for any control type, independent of portlet metadata.
           // Each row holds the name, the type name and an editor. Only simple property types are
           // listed, and a red label or "(*)" flags properties that have a control type or are
           // required.
           this.page = container.Page;

           XmlAttributeCollection portletAttributes =null;
           String tempCategory = "";
           String tempEditable = "";
           if(selectedPortletNode!=null)
                portletAttributes = selectedPortletNode.Attributes;

           Type portletCtrlType = null;
           // An .ascx path is loaded once just to obtain its compiled type; any other value is
           // resolved with Type.GetType.
           if (controlType.EndsWith(".ascx"))
           {
               portletCtrlType = this.page.LoadControl(controlType).GetType();
           }
           else
           {
               portletCtrlType = Type.GetType(controlType);
           }

           if (portletCtrlType==null)
               return;

           PropertyInfo[] properties = portletCtrlType.GetProperties();
           Array.Sort(properties, delegate(PropertyInfo propertyInfo1, PropertyInfo propertyInfo2) { return propertyInfo1.Name.ToLower().CompareTo(propertyInfo2.Name.ToLower()); });

           foreach (PropertyInfo property in properties)
           {
               tempCategory = "";
               tempEditable = "";
               
               // Properties are filtered by type name, keeping only types with a simple textual
               // form that a textbox or dropdown can edit.
               if ((property.PropertyType.Name != "String") && (property.PropertyType.Name != "Unit") && (property.PropertyType.Name != "Color") && (property.PropertyType.Name != "DateTime") && (property.PropertyType.Name != "Boolean") && (property.PropertyType.Name != "Int32") && (property.PropertyType.Name != "ListItemCollection") && (property.PropertyType.Name != "Int16") && (property.PropertyType.Name != "Object"))
               {
                   continue;
               }

               // Read-only Boolean properties are hidden.
               if (!property.CanWrite && property.PropertyType.Name == "Boolean")
                   continue;

               /*Find user defined properity*/               
               string tempProperityValue = "";
               bool isAssigned = false;
               if (portletAttributes != null)
               {
                   for (int i = 0; i < portletAttributes.Count; i++)
                   {
                       if (property.Name == portletAttributes[i].Name)
                       {
                           tempProperityValue = portletAttributes[i].Value;
                           isAssigned = true;
                           break;
                       }
                   }
               }

               if (isAssigned == false)
               {
                   try
                   {
                       
                       // The default value comes from a fresh instance; constructor failures or
                       // null defaults give "".
                       object tempInstance = Activator.CreateInstance(portletCtrlType);
                       tempProperityValue = property.GetValue(tempInstance, null).ToString();
                   }
                   catch (Exception exp)
                   {
                       tempProperityValue = "";
                   }
               }
               
               /*Get custom attribute from property of portlet*/
               string tempDependency = "";
               string tempControlType = "";
               string tempControlValue = "";
               try
               {
                   object[] valueRequiredAttributes = property.GetCustomAttributes(typeof(PortletValueRequired), true);
                   if (valueRequiredAttributes != null && valueRequiredAttributes.Length > 0)
                   {
                       tempDependency = ((PortletValueRequired)valueRequiredAttributes[0]).Dependency;
                   }
               }
               catch (Exception exp)
               {
               }

               try
               {
                   /*Get portlet's setting*/
                   object[] controlTypeAttributes = property.GetCustomAttributes(typeof(PortletControlType), true);
                   if (controlTypeAttributes != null && controlTypeAttributes.Length > 0)
                   {
                       tempControlType = ((PortletControlType)controlTypeAttributes[0]).ControlType;
                       tempControlValue = ((PortletControlType)controlTypeAttributes[0]).ControlValue;

                   }
                   else
                   {
                       tempControlType = "";
                   }

               }
               catch (Exception exp)
               {
               }

               TableRow tempRow = new TableRow();
               container.Rows.Add(tempRow);

               TableCell tempCell = new TableCell();
               tempRow.Cells.Add(tempCell);
               tempCell.Wrap = true;
               tempCell.Width = new Unit("30%");

               Label tempLabel = new Label();
               tempLabel.Text = property.Name;               
               
               /*Identify imposition property*/
               if (tempDependency.ToLower() == "true")
               {
                   tempLabel.Text = tempLabel.Text + "(*)";
                   tempLabel.ForeColor = Color.FromName("red");
               }
               if (tempControlType.Trim() != "")
               {
                   tempLabel.ForeColor = Color.FromName("red");
               }

               tempCell.Controls.Add(tempLabel);

               TableCell tempCell2 = new TableCell();
               tempRow.Cells.Add(tempCell2);
               Label tempLabel2 = new Label();
               tempLabel2.Text = property.PropertyType.Name;

               tempCell2.Controls.Add(tempLabel2);

               Control tempControl = null;

               // Booleans get a dropdown with an empty choice plus "true" and "false"; a
               // dropdownlist control type lists its '|'-separated values.
               if (property.PropertyType.Name == "Boolean")
               {
                   tempControl = new DropDownList();
                   ((DropDownList)tempControl).Items.Add("");
                   ((DropDownList)tempControl).Items.Add("true");
                   ((DropDownList)tempControl).Items.Add("false");
                   ((DropDownList)tempControl).Width = new Unit("98%");
                   if (tempProperityValue != "")
                       ((DropDownList)tempControl).SelectedValue = tempProperityValue;

               }
               else if (tempControlType.ToLower() == "dropdownlist")
               {
                   tempControl = new DropDownList();
                   ((DropDownList)tempControl).Items.Add("");
                   String[] arrSource = tempControlValue.Split('|');
                   for (int i = 0; i < arrSource.Length; i++)
                   {
                       String strInner = arrSource[i];
                       ((DropDownList)tempControl).Items.Add(strInner);
                   }
                   if (tempProperityValue != "")
                       ((DropDownList)tempControl).SelectedValue = tempProperityValue;
                   ((DropDownList)tempControl).Width = new Unit("98%");
               }
               else
               {
                   tempControl = new TextBox();
                   ((TextBox)tempControl).Text = tempProperityValue;
                   ((TextBox)tempControl).Width = new Unit("98%");
               }
                  
               TableCell tempCell3 = new TableCell();
               tempControl.ID = property.Name;
               tempRow.Cells.Add(tempCell3);             
               tempCell3.Controls.Add(tempControl);
               tempCell3.Wrap = false;
           }
           
           /*Must be position at bottom*/
           String scriptUpdate = "var pHeight = screen.height/3;" +
                                "$('#" + container.ClientID + "').flexigrid({ sortorder: 'asc', height: 550 });";

           // Uses the same "datagrid" key as the other grid, with a fixed height of 550.
           container.Page.ClientScript.RegisterStartupScript(this.GetType(), "datagrid", scriptUpdate, true);
       }



       public void renderControlEvent(string controlType, XmlNode selectedPortletNode, Table container)
       {

           // Builds one row per public event of the control type, with a three-row textbox holding
           // the handler value stored under the event's name. .ascx types are loaded through the
           // page field, so it must have been set by an earlier call.
           XmlAttributeCollection portletAttributes = null;
           if (selectedPortletNode != null)
               portletAttributes = selectedPortletNode.Attributes;

           Type portletCtrlType = null;
           if (controlType.EndsWith(".ascx"))
           {
               portletCtrlType = this.page.LoadControl(controlType).GetType();
           }
           else
           {
               portletCtrlType = Type.GetType(controlType);
           }

           if (portletCtrlType == null)
               return;

           EventInfo[] events= portletCtrlType.GetEvents();
           foreach(EventInfo evt in events)
           {
               string propertyValue = "";
               string tempDependency = "";

               if (portletAttributes != null)
               {
                   for (int i = 0; i < portletAttributes.Count; i++)
                   {
                       if (evt.Name == portletAttributes[i].Name)
                       {
                           propertyValue = portletAttributes[i].Value;
                           break;
                       }
                   }
               }

               /*Get custom attribute from property of portlet*/
               try
               {
                   // Events flagged by PortletValueRequired are marked red with "(*)".
                   object[] valueRequiredAttributes = evt.GetCustomAttributes(typeof(PortletValueRequired), true);
                   if (valueRequiredAttributes != null && valueRequiredAttributes.Length > 0)
                   {
                       tempDependency = ((PortletValueRequired)valueRequiredAttributes[0]).Dependency;
                   }
               }catch(Exception exp)
               {}

               TableRow tempRow = new TableRow();
               tempRow.Width = new Unit("100%");
               container.Rows.Add(tempRow);

               TableCell tempLabelCell = new TableCell();
               tempRow.Cells.Add(tempLabelCell);

               /*Event name*/
               Label tempLabel = new Label();
               tempLabel.Text = evt.Name;
               
               /*Identify imposition property*/
               if (tempDependency.ToLower() == "true")
               {
                   tempLabel.Text = tempLabel.Text + "(*)";
                   tempLabel.ForeColor = Color.FromName("red");
               }

               tempLabelCell.Controls.Add(tempLabel);
               tempLabelCell.Width = new Unit("20%");

               TableCell tempTypeCell = new TableCell();
               tempRow.Cells.Add(tempTypeCell);

               Label labelType = new Label();
               labelType.Text = "Event";
               tempTypeCell.Controls.Add(labelType);
               tempTypeCell.Width = new Unit("10%");

               // The textbox grows to 30 rows on focus and shrinks back to 3 on blur, so long
               // handler code is readable only while being edited.
               Control tempControl =new TextBox();
               ((TextBox)tempControl).TextMode = TextBoxMode.MultiLine;
               ((TextBox)tempControl).Rows = 3;
               ((TextBox)tempControl).Text = propertyValue;
               ((TextBox)tempControl).Width = new Unit("98%");
               ((TextBox)tempControl).Attributes.Add("onfocus","event.srcElement.rows=30;");
               ((TextBox)tempControl).Attributes.Add("onblur", "event.srcElement.rows=3;");
               
               TableCell tempCell = new TableCell();
               tempControl.ID = evt.Name;
               tempRow.Cells.Add(tempCell);
               tempCell.Controls.Add(tempControl);
               tempCell.Width = new Unit("70%");
              
           }
       }

        /*This function delete the 'HTML design' portlet in TOP html page, when user slept page desingn - create page from template routine(2011/3 add*/
       public void UpdatePageFromTemplate(string siteURL,string pageName, string templatePage)
       {
           /*Load Site setting*/
           String targetSiteURL = this.Page.Server.MapPath(siteURL);
           XmlDocument siteDoc = new XmlDocument();
           // siteURL is a virtual path to the site configuration, mapped to disk for loading and
           // saving.
           siteDoc.Load(targetSiteURL);

           /*Apply to all look & feel from template page*/
           if (templatePage!="")
           {
               XmlNode templateNode = siteDoc.SelectSingleNode("//Page[@Name=" + SiteUserHelper.XPathLiteral(templatePage) + "]");
               // Nothing happens unless the named page exists and carries Template="true".
               if (templateNode != null && templateNode.Attributes["Template"]!=null)
               {
                   /*Load all look & feel style from designed page*/
                   if (templateNode.Attributes["Template"].Value.ToLower() == "true")
                   {
                       /*Update all associated page*/
                       XmlNodeList associatePageNodes = null;
                       // An empty pageName updates every page that refers to the template;
                       // otherwise only that one page.
                       if (pageName == "")
                           associatePageNodes = siteDoc.SelectNodes("//Page[@ReferPage=" + SiteUserHelper.XPathLiteral(templatePage) + "]");
                       else
                           associatePageNodes = siteDoc.SelectNodes("//Page[@Name=" + SiteUserHelper.XPathLiteral(pageName) + " and @ReferPage=" + SiteUserHelper.XPathLiteral(templatePage) + "]");
                       
                       /*Update Layout*/
                       if(templateNode.Attributes["LayoutTemplateURL"] !=null)
                       {
                           for (int associatePageIndex = 0; associatePageIndex < associatePageNodes.Count; associatePageIndex++)                           
                           {
                               // Every associated page must already have a LayoutTemplateURL
                               // attribute; a missing one throws to the caller before any layout
                               // file is rewritten.
                               associatePageNodes[associatePageIndex].Attributes["LayoutTemplateURL"].Value=templateNode.Attributes["LayoutTemplateURL"].Value;
                           }
                           siteDoc.Save(targetSiteURL);
                       }

                       XmlDocument designPageDoc = new XmlDocument();
                       XmlDocument templatePageDoc = new XmlDocument();

                       /*Remove the 'htmldesign' remaining tag for top page to facilitate client-side personalized queried*/
                       XmlDocument associatePageXmlDoc = new XmlDocument();            
                       // The template's layout file sits in the same folder as the site file. For
                       // example, "~/demo/site.xml" with View "home.xml" gives "~/demo/home.xml".
                       string styleTemplatePageName = siteURL.Substring(0, siteURL.LastIndexOf("/") + 1) + templateNode.Attributes["View"].Value;
                       templatePageDoc.Load(this.Page.Server.MapPath(styleTemplatePageName));
                       Random random = new Random();
                       // The XPath selects portlets with a non-empty Name. Each is stamped with
                       // ReferPage and a new Instance once, before the page loop, so every
                       // associated page receives the same instance values. Each portlet needs an
                       // Instance attribute, or this throws to the caller.
                       XmlNodeList templatePortlets = templatePageDoc.SelectNodes("//Portlet[@Name!='']");
                       for (int index = 0; index < templatePortlets.Count; index++)
                       {
                           XmlAttribute tempAttrib = templatePageDoc.CreateAttribute("ReferPage");
                           tempAttrib.Value = templatePage;
                           templatePortlets[index].Attributes.Append(tempAttrib);
                           String strDate = DateTime.Now.ToString("yyyymmddhhmmss");
                           templatePortlets[index].Attributes["Instance"].Value = random.Next().ToString() + strDate;
                       }
                       
                       for (int associatePageIndex = 0; associatePageIndex < associatePageNodes.Count; associatePageIndex++)
                       {
                           try
                           {
                               /*Load the designed page*/
                               designPageDoc.LoadXml(templatePageDoc.InnerXml);
                               
                               // designPageDoc was just refreshed from the stamped template, so
                               // merges for one page never leak into the next.
                               String associatePageView = associatePageNodes[associatePageIndex].Attributes["View"].Value;
                               string associatePageFullPath = "";
                               int indexDir = styleTemplatePageName.LastIndexOf("/");
                               if (indexDir != -1)
                               {
                                   associatePageFullPath = styleTemplatePageName.Substring(0, indexDir + 1) + associatePageView;
                                   associatePageXmlDoc.Load(this.Page.Server.MapPath(associatePageFullPath));
                                   XmlNodeList associatePageLayoutList = associatePageXmlDoc.SelectNodes("//DefaultLayoutList");
                                   XmlNodeList designPageLayoutList = designPageDoc.SelectNodes("//DefaultLayoutList");

                                   /*Remove Placement Portlet*/
                                   if (associatePageXmlDoc.SelectNodes("//Portlet").Count != 0 &&  associatePageLayoutList.Count ==designPageLayoutList.Count)
                                   {                              
                                       // Merging happens only when the page has portlets and the
                                       // same number of DefaultLayoutList elements as the
                                       // template. Otherwise the page file is overwritten with the
                                       // plain template layout below.
                                       for (int designIndex = 0; designIndex < designPageLayoutList.Count; designIndex++)
                                       {

                                           XmlNodeList designPageLayoutGroup = designPageLayoutList[designIndex].SelectNodes("./LayoutGroup");
                                           XmlNodeList associatePageLayoutGroup = associatePageLayoutList[designIndex].SelectNodes("./LayoutGroup");

                                           for (int layoutGroupIndex = 0; layoutGroupIndex < designPageLayoutGroup.Count; layoutGroupIndex++)
                                           {
                                               // A page with fewer groups than the template throws
                                               // here, and the catch skips saving that page.
                                               XmlNodeList associatedPortets = associatePageLayoutGroup[layoutGroupIndex].SelectNodes("./Portlet[@Name!='']");
                                               string associatedPageInner = "";
                                               for (int associateInnerIndex = 0; associateInnerIndex < associatedPortets.Count; associateInnerIndex++)
                                               {
                                                       // Only the page's own portlets, those without
                                                       // ReferPage, are kept; template-derived ones are
                                                       // replaced by the fresh template copies.
                                                       if (associatedPortets[associateInnerIndex].Attributes["ReferPage"] == null)
                                                           associatedPageInner = associatedPageInner + associatedPortets[associateInnerIndex].OuterXml;
                                           
                                               }
                                               // Within each group the page's own portlets go in
                                               // front of the template's portlets.
                                               designPageLayoutGroup[layoutGroupIndex].InnerXml = associatedPageInner + designPageLayoutGroup[layoutGroupIndex].InnerXml;
                                           }//each portlet group          
                                       }
                                   
                                   }//remove placement portlet
                                   associatePageXmlDoc.LoadXml(designPageDoc.InnerXml);
                                   // The merged document replaces the page's layout file.
                                   associatePageXmlDoc.Save(this.Page.Server.MapPath(associatePageFullPath));
                               }
                           }
                           catch (Exception exp)
                           {
                               /*do nothing*/
                           }
                       }//each associated page

                       for (int associatePageIndex = 0; associatePageIndex < associatePageNodes.Count; associatePageIndex++)
                       {
                           // Associated pages that are templates themselves are processed next.
                           // Each needs a Template attribute, and template chains must not loop
                           // back for this recursion to end.
                           if(associatePageNodes[associatePageIndex].Attributes["Template"].Value.ToLower() == "true")
                           {
                               UpdatePageFromTemplate(siteURL,"",associatePageNodes[associatePageIndex].Attributes["Name"].Value);
                           }
                       }
                   }
               }
           }
       }


      /* This routine saved the content of portlet into portlet configuration   -Site*/
       public string SavePortletProperty(string pageName, string portletName,string portletInstance,string propertyName,string propertyValue)
       {
           // Stores one property value as an attribute on the portlet with the given name and
           // instance in the page file, and marks the portlet and its page as edited. It always
           // returns "".
           string output ="";
           bool isChanged=false;

           /*Judge current portlet WS configuration file*/
           XmlDocument doc = new XmlDocument();
           string userLayoutPortletConfigurePath = this.ViewState["portletConfigurePath"].ToString();
           doc.Load(userLayoutPortletConfigurePath);
           // Name and instance are trimmed before the lookup; when no node matches, nothing
           // changes and nothing is saved.
           XmlNode updatedNode= doc.SelectSingleNode("//Portlet[@Name=" + SiteUserHelper.XPathLiteral(portletName.Trim()) + " and @Instance=" + SiteUserHelper.XPathLiteral(portletInstance.Trim()) + "]");
           /*update the attribute of portlet configuration file*/
           if (updatedNode != null)
           {
               if (updatedNode.Attributes[propertyName] != null)
               {
                   // Values are compared trimmed, so replacing " News " with "News" counts as no
                   // change. The stored value itself is not trimmed.
                   if (updatedNode.Attributes[propertyName].Value.Trim() != propertyValue.Trim())
                   {
                       updatedNode.Attributes[propertyName].Value = propertyValue;
                       isChanged = true;
                   }
               }
               else if(propertyValue.Trim() !="")
               {
                   // A new attribute is created only for a non-blank value, with both its name and
                   // its value trimmed.
                   XmlAttribute tempAttrib = doc.CreateAttribute(propertyName.Trim());                  
                   tempAttrib.Value = propertyValue.Trim();
                   updatedNode.Attributes.Append(tempAttrib);
                   isChanged = true;
               }
           }

           /*Save to the WS_Manager Configuration file*/        
           if (isChanged)
           {
               try
               {
                   // The node's Status and IconURL are passed to PageHelper.CreateAttribute
                   // together with the document before the file is saved.
                   PelsaTia.CommonHelper.PageHelper.CreateAttribute(doc, updatedNode, "Status", "Edited");
                   PelsaTia.CommonHelper.PageHelper.CreateAttribute(doc, updatedNode, "IconURL", "~/Images/Pencil.png");
                   doc.Save(this.ViewState["portletConfigurePath"].ToString());

                   /*load the scope configuration file*/
                   XmlDocument siteDoc = new XmlDocument();
                   // The scope file is the page file's folder plus the PortletManager's
                   // PortletList value.
                   string privatePortletListURL = doc.DocumentElement.SelectSingleNode("//PortletManager").Attributes["PortletList"].Value;
                   string scopeURL = userLayoutPortletConfigurePath.Substring(0, userLayoutPortletConfigurePath.LastIndexOf(System.IO.Path.DirectorySeparatorChar) + 1) + privatePortletListURL;
                   siteDoc.Load(scopeURL);
                   /*updated edited marked*/
                   XmlNode pageNode = siteDoc.SelectSingleNode("//Page[@Name=" + SiteUserHelper.XPathLiteral(pageName) + "]");
                   PelsaTia.CommonHelper.PageHelper.CreateAttribute(siteDoc, pageNode, "Status", "Edited");
                   /*To facilitate client-side personalized query, image or other studff should be registered at first*/
                   if((propertyValue.Contains("/Images/")|| propertyValue.Contains("/UserConrol/")) && propertyValue.Contains("."))
                   {
                       XmlNode pageToPublishNode = pageNode.SelectSingleNode("ToPublish[@Name=" + SiteUserHelper.XPathLiteral(propertyName) + "]");
                       if (null == pageToPublishNode)
                       {
                           // An existing ToPublish entry for the same property is reused, so the
                           // page keeps one entry per property, holding the latest URL.
                           pageToPublishNode = siteDoc.CreateNode(XmlNodeType.Element, "ToPublish", "");
                           pageNode.AppendChild(pageToPublishNode);
                       }

                       if (pageToPublishNode.Attributes["Name"] == null)
                       {
                           XmlAttribute tempAttrib = siteDoc.CreateAttribute("Name");
                           tempAttrib.Value = propertyName;
                           pageToPublishNode.Attributes.Append(tempAttrib);
                       }
                       else
                           pageToPublishNode.Attributes["Name"].Value = propertyName;

                       if (pageToPublishNode.Attributes["URL"] == null)
                       {
                           XmlAttribute tempAttrib = siteDoc.CreateAttribute("URL");
                           tempAttrib.Value = propertyValue;
                           pageToPublishNode.Attributes.Append(tempAttrib);
                       }
                       else
                       {
                           pageToPublishNode.Attributes["URL"].Value = propertyValue;
                       }
                   }
                   // The scope file is written only when every step above succeeded.
                   siteDoc.Save(scopeURL);                
               }
               catch (Exception exp)
               { }
           }


           // The result is always "", whether or not a change was saved.
           return output;          
       }
   
    }




}
