/*
 * Renders one configurable portal widget as a div. It holds a title bar, an optional icon view, a
 * content area, a resize handle and a hidden name holder. Settings are kept as plain strings and
 * exposed through properties whose attributes describe how an editor groups and edits them.
 * CreateChildControls builds the child controls and then calls RenderPortletControl, which turns
 * the settings into CSS, visibility and client-side script calls, so every property must be set
 * before the children are built. Render then writes the markup directly, or, for anonymous normal
 * views, serves or writes a cached HTML copy under a per-page cache folder. Protected helpers read
 * a local file, fetch a remote URL or strip gadget XML, for subclasses that fill the content area.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.SqlClient;
using System.IO;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Data.Odbc;
using ICSharpCode.SharpZipLib.Zip;
using System.Runtime.CompilerServices;
using System.Net;
using System.Text;
using System.Threading;
using System.ComponentModel;
using System.Reflection;
using System.Web.Routing;
using System.Web.Caching;
using System.Net.Security;
using PelsaTia.CommonHelper;
using ICSharpCode.SharpZipLib.GZip;
namespace PelsaTia
{
    /// <summary>
    /// Base widget control. The outer tag is a div, and the content panel is left empty here for
    /// derived controls to fill. Flags are compared as text such as "true" or "false" rather than
    /// parsed as booleans, so an unexpected value usually falls through to the default branch of
    /// each check.
    /// </summary>
    public class PortletWebControl : CompositeControl
    {
        /// <summary>
        /// CSS background value for the content panel. When BackImage is also set, it becomes the
        /// colour part of a combined background.
        /// </summary>
        protected string background = "";
        protected string contentForeColor = "#000000";
        protected string titleForeColor = "#404040";
        protected string iconHeight = "";
        protected string iconWidth = "";
        /// <summary>
        /// Icon view size, written unchanged into the outer div's width and height styles when
        /// AllowIcon is "true".
        /// </summary>
        protected string iconPanelHeight = "80";
        protected string iconPanelWidth = "80";
        protected string width = "";
        protected string height = "";
        /// <summary>
        /// Position offsets default to "0", so top and left styles are always emitted unless they
        /// are set to an empty string.
        /// </summary>
        protected string top = "0";
        protected string left = "0";
        protected string name = "";
        protected string instance = "";
        protected string siteKey = "";
        protected string description = "";
        protected string type = "";
        protected string title = "";
        protected string visible = "";
        protected string contentBorderStyle = "";
        protected string verAlign = "";
        protected string horAlign = "";
        protected string designMode = "";
        /// <summary>
        /// Behaviour flags default to "false". Most are compared case-insensitively in
        /// RenderPortletControl.
        /// </summary>
        protected string allowFrame = "false";
        protected string allowMin = "false";
        protected string allowMax = "false";
        protected string allowMove = "false";
        protected string allowTitle = "false";
        protected string allowIcon = "false";
        /// <summary>
        /// Left empty so that, by default, neither overflow value is applied to the content panel.
        /// </summary>
        protected string allowScroll = "";
        protected string allowResize = "false";
        /// <summary>
        /// Passed to the client drag and clone scripts. The editor offers none, single or multi.
        /// </summary>
        protected string allowInstance = "multi";
        protected string timer = "";
        protected string version = "";
        protected string allowEdit = "";
        protected string author = "";
        protected string updateDate = "";
        protected string pageKey = "";
        protected string portletName = "";
        protected string portletInstance = "";
        protected string category = "";
        /// <summary>
        /// Used both for the small title bar icon and for the large image in icon view. An empty
        /// value hides the title bar icon.
        /// </summary>
        protected string iconURL = "~/Images/Icon/portlet_small.gif";
        protected string allowIconDesc = "true";
        protected string alias = "";
        protected string pageConfigPath = "";
        private string titleLink = "";
        private string titleLinkWindow = "";
        protected string contentLinkWindow = "";
        private string titleCss = "";
        private string titleHeight = "";
        private string titleFoneSize = "";
        private string titleFontBold = "";
        private string titleBackground = "";
        private string titleBackImg = "";
        private string titleType = "";
        private string titleborderWidth = "";
        private string titleborderColor = "";
        private string contentBorderWidth = "";
        private string contentBorderColor = "";
        private string backImage = "";
        private string contentCss = "";
        private string contentFoneSize = "";
        private string allowhelp = "false";
        protected string allowDelete = "true";
        protected string accessRole = "";
        protected string contact = "";
        protected string updateFrom = "";
        /// <summary>
        /// Relative folder that Render appends to the site root URL, followed by the page key, to
        /// hold cached HTML files.
        /// </summary>
        protected string cacheLocation = "PageCache/PortletCache/";
        /// <summary>
        /// Passed to CacheHelper.GetFileCache as text, which decides whether an existing cache file
        /// is used.
        /// </summary>
        protected string cacheTime = "30";
        /// <summary>
        /// "memory" or "file" selects a cached path in Render. Any other non-empty value makes
        /// Render write a new cache file. Empty disables caching entirely.
        /// </summary>
        protected string allowCache = "";
        protected string cachedContent = "";
        protected string helpHTML = "";
        protected string helpURL = "";
        protected string helpImage = "";
        protected string createDate = "";
        private string effectiveFrom = "";
        private string effectiveTo = "";
        /// <summary>
        /// Only the exact text "false" switches the control to a static client ID taken from the
        /// title.
        /// </summary>
        private string allowAutoID = "";
        private string maxNewWindow = "";
        /// <summary>
        /// The UserPageURL setter restores this default whenever it is given a blank value.
        /// </summary>
        protected string userPageUrl = "~/ControlContainer.aspx";
        protected string defaultCssUrl = "~/App_Themes/PortalStyle.css";
        protected string defaultTempLocation = "~/PortletConfig/Temp/";
        /// <summary>
        /// Encoding name given to Encoding.GetEncoding when GetInternetFile reads a response. Empty
        /// uses the StreamReader default.
        /// </summary>
        protected string contentEncoding = "";
        private string errMsg = "";
        private string allowRawOutput = "";
        /// <summary>
        /// Custom class and style text from the CssName and CssStyle properties.
        /// RenderPortletControl applies both after all computed styles.
        /// </summary>
        protected string runTimeClass = "";
        protected string runTimeStyle = "";
        /// <summary>
        /// "" is the normal view. RenderPortletControl also checks for "max" and "layout", and any
        /// non-empty value disables caching in Render.
        /// </summary>
        protected string windowState = "";
        protected string referPage = "";
        /// <summary>
        /// Passed through to the client drag, clone and remove scripts.
        /// </summary>
        protected string hostedFrom = "";
        /// <summary>
        /// A non-empty user ID makes Render skip every cache branch and render live.
        /// </summary>
        protected string userID = "";

        /// <summary>
        /// Child controls. They stay null until CreateChildControls runs, so they must not be
        /// touched before then.
        /// </summary>
        protected Panel IconPanel; 
        protected Panel ContentPanel;         
        protected Table TitlePanel;
        protected Table ResizeControl;
        protected Image MinImg, MaxImg, EditImg,PropertyImg;
        protected Image IconImage,HelpImg;//IconPanel and TitlePanel component
        protected Image PortletIconImg;

        protected Menu PortletMenu;
        private HtmlGenericControl contextMenuControl;

        protected HtmlGenericControl PortLetNameControl;
        protected HtmlGenericControl IconDescription;

        protected string tagKey;
        private ITemplate containerTemplate;
        /// <summary>
        /// Page whose Server.MapPath is used by getFileStream. It must be assigned before that
        /// helper is called.
        /// </summary>
        protected Page containerPage;
        protected string siteName;
        protected string siteURL;

         /// <summary>
         /// Template is persisted as inner markup and hidden from the property browser.
         /// </summary>
         [PersistenceMode(PersistenceMode.InnerProperty)]
        [Browsable(false)]
        public virtual ITemplate ItemTemplate
        {
            get {return containerTemplate; }
            set {containerTemplate = value; }
        }

        public Page ContainerPage
        {
            get { return containerPage; }
            set { containerPage = value; }
        }
        /// <summary>
        /// The outer element is a div, so the styles and attributes that RenderPortletControl puts
        /// on this control land on that div.
        /// </summary>
        protected override HtmlTextWriterTag TagKey
         {
            get
             {
                  return HtmlTextWriterTag.Div;
             }
         }
      
        /// <summary>
        /// Name and Instance together identify the widget. Both are used in the cache file name, in
        /// the client script arguments and in the hidden "name#instance" holder.
        /// </summary>
        [PortletEditable("Basic", "false")]
        public string Name
         {
            set { name = value; }
            get { return name; }
         }

         [PortletEditable("Basic","false")]
         public string Instance
         {
             set { instance = value; }
             get { return instance; }
         }

         [PropertyDescription("component unique identifier")]
         [PortletEditable("Content", "true")]
         public string Alias
         {
             set { alias = value; }
             get { return alias; }
         }

         [PortletControlType("dropdownlist", "none|single|multi")]
         [PortletEditable("Display behavior", "true")]
         [PropertyDescription("Instance behavior")]
         public string AllowInstance
         {
             set { allowInstance = value; }
             get { return allowInstance; }
         }

         [PortletEditable("Basic", "true")]
         [PropertyDescription("Display category")]
        public string Category
         {
            set { category = value; }
            get { return category; }
         }

         public string SiteKey
         {
             set { siteKey = value; }
             get { return siteKey; }
         }

         public string SiteName
         {
             set { siteName = value; }
             get { return siteName; }
         }

         public string SiteURL
         {
             set { siteURL = value; }
             get { return siteURL; }
         }

         public string PageKey
         {
             set { pageKey = value; }
             get { return pageKey; }
         }

         public string PageConfigPath
         {
             set { pageConfigPath = value; }
             get { return pageConfigPath; }
         }

         [PortletEditable("Basic", "false")]
        public string Type
         {
            set { type = value; }
            get { return type; }
         }

        /// <summary>
        /// "false" stops the control from rendering at all, and "hide" renders it with
        /// display:none. Neither applies in design mode or when WindowState is "max".
        /// </summary>
        [PortletEditable("Basic","true")]
        [PortletControlType("dropdownlist", "true|false|hide")]
        public virtual string Display
        {
            set {visible = value; }
            get { return visible; }
        }

         /// <summary>
         /// Inserted as it stands into the title cell HTML and into script call strings. It also
         /// becomes the element ID when AutoID is "false".
         /// </summary>
         [PortletEditable("Basic","true")]
         [PortletValueRequired("true")]
         public string Title
         {
             get { return title; }
             set { title = value; }
         }

         [PortletEditable("Basic", "true")]
         public string TitleLink
         {
             set { titleLink = value; }
             get { return titleLink; }
         }

         /// <summary>
         /// Used as the anchor target unless it is "Editorframe" or "Dialogue", which open the link
         /// through the client functions openEditor or openDialogue.
         /// </summary>
         [PortletEditable("Basic", "true")]
         [PortletControlType("dropdownlist", "_new|_self|Editorframe")]
         public string TitleLinkWindow
         {
             set { titleLinkWindow = value; }
             get { return titleLinkWindow; }
         }

         [PortletEditable("Display basic", "true")]
         [PortletControlType("dropdownlist", "_new|_self|parent")]
         public string ContentLinkWindow
         {
             set { contentLinkWindow = value; }
             get { return contentLinkWindow; }
         }

         /// <summary>
         /// Copied unchanged into the outer div's width style, so it should carry its own CSS unit.
         /// </summary>
         [PortletEditable("Basic","true")]
         [DefaultValue("")]
         [System.ComponentModel.Bindable(false)]
         [Localizable(true)]
         public virtual string Width
          {
            get { return width; }  
            set { width = value ; }
          }

         /// <summary>
         /// Applied to both the outer div and the content panel, so the content area gets the same
         /// height as the whole widget.
         /// </summary>
         [PortletEditable("Basic", "true")]
        [DefaultValue("")]
        [System.ComponentModel.Bindable(false)]
        [Localizable(true)]
        public virtual string Height 
         {
            get
            {
                return height; 
            }  
            set { height = value ;}
         }

        [PortletEditable("Basic","true")]
        public string Top
         {
            set{top=value;} 
            get {return top; }
         }

        [PortletEditable("Basic","true")]
        public string Left
         {
            set {left=value; }
            get {return left; }
         }

         [PortletEditable("Display basic", "true")]
        [PropertyDescription("Title block class name")]
        public string TitleCss
         {
            set{titleCss=value;}
            get {return titleCss; }
        }

         /// <summary>
         /// A value without "px" gets it appended during rendering; for example "24" becomes
         /// "24px".
         /// </summary>
         [PortletEditable("Display basic", "true")]
        public string TitleHeight
         {
            set{titleHeight=value;}
            get {return titleHeight; }
         }

         [PortletEditable("Display basic", "true")]
        [PropertyDescription("Title font size")]
        public string TitleFontSize
         {
            set{titleFoneSize=value;}
            get {return titleFoneSize; }
         }

         [PortletEditable("Display basic", "true")]
        [PortletControlType("dropdownlist", "bold|bolder|lighter|normal")]
        [PropertyDescription("Title font bold")]
        public string TitleFontBold
         {
            set{titleFontBold=value;}
            get {return titleFontBold; }
         }

         /// <summary>
         /// Converted with Color.FromName and applied as the title background colour. When set, it
         /// takes precedence over TitleBackImgURL and TitleType.
         /// </summary>
         [PortletEditable("Display basic", "true")]
        [PortletControlType("colorpicker", "")]
        public string TitleBackColor
         {
            set { titleBackground = value; }
            get { return titleBackground; }
        }

         [PortletEditable("Display basic", "true")]
        [PortletControlType("imagelist", "")]
        [PropertyDescription("Title background image URL")]
        public string TitleBackImgURL
         {
            set{titleBackImg=value;}
            get {return titleBackImg; }
         }

         /// <summary>
         /// Picks a built-in title background image only when neither TitleBackColor nor
         /// TitleBackImgURL is set. Unrecognized names leave the background unchanged.
         /// </summary>
         [PortletEditable("Display basic", "true")]
        [PortletControlType("dropdownlist", "standard blue|light blue|reverse blue|half_blue|standard gray|dark gray|light gray")]
        [PropertyDescription("Title bar style")]
        public string TitleType
         {
            set{titleType=value;}
            get {return titleType; }
         }

         /// <summary>
         /// Combined with TitleBorderColor as "width solid color"; for example "2px" and "#ccc"
         /// give "2px solid #ccc". With no width but a colour, a 1px border is used.
         /// </summary>
         [PortletEditable("Display basic", "true")]
        [PropertyDescription("Title border style")]
        public string TitleBorderWidth
         {
            set{titleborderWidth=value;}
            get {return titleborderWidth; }
         }

         [PortletEditable("Display basic", "true")]
        [PortletControlType("colorpicker", "")]
        [PropertyDescription("Title border color")]
        public string TitleBorderColor
         {
            set{titleborderColor=value;}
            get {return titleborderColor; }
         }

        [PortletEditable("Display basic", "true")]
        [PropertyDescription("Content border width")]
        public string ContentBorderWidth
        {
            set { contentBorderWidth = value; }
            get { return contentBorderWidth; }
        }

         [PortletEditable("Display basic", "true")]
        [PortletControlType("colorpicker", "")]
        [PropertyDescription("Content border color")]
        public string ContentBorderColor
        {
            set { contentBorderColor = value; }
            get { return contentBorderColor; }
        }

        /// <summary>
        /// Mapped case-insensitively to a CSS class on the content panel. A blank value maps to
        /// PortletSolidBorder, and any unlisted value keeps the previously assigned class.
        /// </summary>
        [PortletEditable("Display basic", "true")]
        [PortletControlType("dropdownlist", "solid|none|shadow|shine|dotted|inset|outset")]
        public string ContentBorderType
        {
            set { contentBorderStyle = value; }
            get { return contentBorderStyle; }
        }		 
        
        [PortletEditable("Display basic","true")]
        [PortletControlType("colorpicker","")]
        public string Background
         {
            set {background=value; }
            get{ return background; }
         }

         [PortletEditable("Display basic", "true")]
        [PortletControlType("imagelist", "")]
        [PropertyDescription("content background image URL")]
        public string BackImage
         {
            set {backImage=value;}
            get {return backImage;}
         }

         [PortletEditable("Display basic", "true")]
        [PortletControlType("colorpicker", "")]
        public string TitleForeColor
        {
            set { titleForeColor = value; }
            get { return titleForeColor; }
        }

         /// <summary>
         /// Assigned to the content panel before the ContentBorderType mapping runs. The mapped
         /// border class replaces it whenever the border type is blank or one of the listed values.
         /// </summary>
         [PortletEditable("Display basic", "true")]
        [PropertyDescription("Content block class name")]
        public string ContentCss
        {
            set { contentCss = value; }
            get { return contentCss; }
        }

         [PortletEditable("Display basic", "true")]
        [PropertyDescription("Content font size")]
        public string ContentFontSize
        {
            set { contentFoneSize = value; }
            get { return contentFoneSize; }
        }
 
        [PortletEditable("Display basic","true")]
        [PortletControlType("colorpicker","")]
        public string ContentForeColor
        {
            set { contentForeColor = value; }
            get { return contentForeColor; }
        }

         [PortletEditable("Display basic", "true")]
        [PortletControlType("dropdownlist", "left|center|right")]
        public string HorizonAlign
         {
            set{horAlign=value;} 
            get {return horAlign; }
         }
 
         [PortletEditable("Display basic", "true")]
        [PortletControlType("dropdownlist", "top|middle|bottom")]
        public string VerAlign
        {
            set { verAlign = value; }
            get { return verAlign; }
        }

         /// <summary>
         /// Any value other than "true" (ignoring case) hides the minimize button. AllowMax works
         /// the same way for the maximize button.
         /// </summary>
         [PortletEditable("Display behavior", "true")]
        [PortletControlType("dropdownlist", "true|false")]
        public string AllowMin
         {
            set{allowMin=value;}
            get{return allowMin;}
         }
 
         [PortletEditable("Display behavior", "true")]
        [PortletControlType("dropdownlist", "true|false")]
        public string AllowMax
         {
            set{allowMax=value;}
            get{return allowMax;}
         }

         [PortletEditable("Display behavior", "true")]
        [PortletControlType("dropdownlist", "true|false")]
        public string AllowMove
         {
            set{ allowMove=value;}
            get{return allowMove; }
         }

         /// <summary>
         /// Only "false" (ignoring case) hides the title bar, so an empty value shows it.
         /// </summary>
         [PortletEditable("Display behavior", "true")]
        [PortletControlType("dropdownlist", "true|false")]
        public string AllowTitle
         {
            set{allowTitle=value;}
            get{return allowTitle;}
         }
 
         [PortletEditable("Display behavior", "true")]
        [PortletControlType("dropdownlist", "true|false")]
        public string AllowFrame
        {
            set { allowFrame = value; }
            get { return allowFrame; }
        }

         /// <summary>
         /// When "true", the widget is shown as an icon with a caption instead of a title bar and
         /// content, unless design mode or layout state takes priority.
         /// </summary>
         [PortletEditable("Display behavior", "true")]
        [PortletControlType("dropdownlist", "true|false")]
        public string AllowIcon
         {
            set{allowIcon=value;}
            get{return allowIcon;}
         }

         [PortletEditable("Display behavior", "true")]
        [PortletControlType("dropdownlist", "true|false")]
        public string AllowResize
         {
            set{allowResize=value;}
            get{return allowResize;}
         }

         [PortletEditable("Display behavior", "true")]
        [PortletControlType("dropdownlist", "true|false")]
        public string AllowScroll
         {
            set{allowScroll=value;}
            get{return allowScroll;}
         }

         /// <summary>
         /// "false" or "no" (ignoring case) hides the help button. Any other value keeps it.
         /// </summary>
         [PortletEditable("Display behavior", "true")]
        [PortletControlType("dropdownlist", "true|false")]
        public string AllowHelp
         {
            set { allowhelp = value; }
            get { return allowhelp; }
         }

         /// <summary>
         /// Anything but "false" keeps the remove button clickable in design mode and layout state.
         /// </summary>
         [PortletEditable("Display behavior", "true")]
        [PortletControlType("dropdownlist", "true|false")]
        public string AllowDelete
         {
            set{allowDelete=value;}
            get{return allowDelete;}
       }

       public string Timer
       {
           set{timer=value;}
           get {return timer; }
       }

        [PortletEditable("Security","true")]
        [PortletControlType("selectrole","multiple")]
        [PropertyDescription("select role that can access this portlet")]
        public string AccessRole
        {
            set { accessRole = value; }
            get { return accessRole; }
        }
       
       [PortletEditable("Publish","true")]
       public string Version
        {
           set{version=value;}
           get{return version;}
        }
 
       [PortletEditable("Publish", "true")]
       public string Author
        {
           set{author=value;}
           get{return author;}
        }

       [PortletEditable("Publish", "true")]
       [PropertyDescription("author contact mail address")]
       public string Contact
        {
           set{contact=value;}
           get{return contact;}
        }

       [PortletEditable("Publish", "true")]
       [PropertyDescription("update website url")]
       public string UpdateFrom
        {
           set{updateFrom=value;}
           get{return updateFrom;}
        }

       /// <summary>
       /// Only "false" (ignoring case) hides the property button with display:none. Any other
       /// value, including empty, wires it to DisplayPortletProperty.
       /// </summary>
       [PortletControlType("dropdownlist", "true|false")]
       public string AllowEdit
        {
           set{allowEdit=value;}
           get{return allowEdit;}
        }

       [PropertyDescription("default cache location")]
       public string CacheLocation
        {
           set{cacheLocation=value;}
           get{return cacheLocation;}
        }

       [PortletEditable("Security", "true")]
       [PropertyDescription("default cache duration in minutes")]
       public string CacheTime
        {
           set{cacheTime=value;}
           get{return cacheTime;}
        }

        /// <summary>
        /// "memory" keeps the cached HTML in the ASP.NET cache with a file dependency. "file"
        /// re-reads the cache file on every request. See Render for the full order of checks.
        /// </summary>
        [PortletEditable("Display behavior", "true")]
       [PortletControlType("dropdownlist", "file|memory")]
       public string AllowCache
        {
           set{allowCache=value;}
           get{return allowCache;}        
        }

       public string CachedContent
        {
            set { cachedContent = value; }
            get { return cachedContent; }
        }
        
       [PortletEditable("Publish","true")]
       [PortletControlType("multitext","1")]
       public string Description
        {
           set{description=value;}
           get {return description; }
        }

       [PortletEditable("Publish", "true")]
       [PortletControlType("htmleditor", "1")]
       public string HelpHTML
        {
           set{helpHTML=value;}
           get {return helpHTML; }
        }

       [PortletEditable("Publish", "true")]
       [PortletControlType("filelink", "html|htm|doc|pdf|xls|gif|jpg|vsd|png|ppt")]
       public string HelpURL
        {
           set{helpURL=value;}
           get {return helpURL; }
        }

       [PortletEditable("Publish", "true")]
       [PropertyDescription("widget image,48px height 48px width")]
       [PortletControlType("filelink","gif|jpg|png|bmp")]
       public string HelpImage
        {
           set{helpImage=value;}
           get {return helpImage; }
        }

       [PortletEditable("Publish", "false")]
       [PropertyDescription("format : yyyy/mm/dd hh:mm:ss")]
       public string CreateDate
        {
           set{createDate=value;}
           get {return createDate; }
        }

       [PortletEditable("Publish","false")]
       [PropertyDescription("format : yyyy/mm/dd hh:mm:ss")]
       public string UpdateDate
        {
           set{updateDate=value;}
           get {return updateDate; }
        }
  
       [PortletEditable("Security", "true")]
       [PortletControlType("datepicker","1")]
       [PropertyDescription("Content effective from date")]
       public string EffectFrom
       {
           set {effectiveFrom = value; }
           get {return effectiveFrom;}
       }

       [PortletEditable("Security", "true")]
       [PortletControlType("datepicker","1")]
       [PropertyDescription("Effective to date")]
       public string EffectTo
       {
           set {effectiveTo = value; }
           get { return effectiveTo; }
       }

       /// <summary>
       /// When "true", RenderPortletControl shows only the title bar, with the remove and property
       /// buttons, and hides the content panel.
       /// </summary>
       public string PortletDesignMode
       {
           set {designMode=value; }
           get { return designMode ;  }
       }
       
       [PortletEditable("Basic", "true")]
       [PortletControlType("imagelist", "")]
       public string IconURL
       {
           set { iconURL = value; }
           get { return iconURL; }
       }

       [PortletEditable("Basic", "true")]
       public string IconHeight
       {
           set { iconHeight = value; }
           get { return iconHeight; }
       }

       [PortletEditable("Basic", "true")]
       public string IconWidth
       {
           set { iconWidth = value; }
           get { return iconWidth; }
       }

       [PortletEditable("Display behavior", "true")]
       [PortletControlType("dropdownlist", "true|false")]
       public string AllowIconDescription
       {
           set { allowIconDesc = value; }
           get { return allowIconDesc; }
       }

       /// <summary>
       /// Only the exact text "false" applies static ID mode, and only in the normal view (no
       /// design mode, empty WindowState).
       /// </summary>
       [PortletEditable("Basic", "true")]
       [PortletControlType("dropdownlist", "true|false")]
       [PropertyDescription("Static ID in client browser using portlet title")]
       public string AutoID
       {
           set { allowAutoID = value; }
           get { return allowAutoID; }
       }

       /// <summary>
       /// "true" makes the maximize button open a new browser window instead of a dialog. Design
       /// mode ignores this setting.
       /// </summary>
       [PortletEditable("Display behavior", "true")]
       [PortletControlType("dropdownlist", "true|false")]
       public string MaxInNewWindow
       {
           set { maxNewWindow = value; }
           get { return maxNewWindow; }
       }

       /// <summary>
       /// A blank value resets the URL to the default container page. Because the setter calls Trim
       /// on the value, assigning null throws.
       /// </summary>
       public string UserPageURL
       {
           set
           {
               userPageUrl = value;
               if (userPageUrl.Trim() == "") userPageUrl = "~/ControlContainer.aspx";
           }
           get { return userPageUrl; }
       }

       public string DefaultCssUrl
       {
           set { defaultCssUrl = value; }
           get { return defaultCssUrl; }
       }

       [PortletControlType("filemanager", "")]
       [PropertyDescription("Default template location")]
       public string DefaultTempLocation
       {
           set { defaultTempLocation = value; }
           get { return defaultTempLocation; }
       }

       /// <summary>
       /// Encoding name used when decoding remote content. An unknown name makes GetEncoding throw
       /// inside GetInternetFile, which then returns its error XML.
       /// </summary>
       [PortletEditable("Content", "true")]
       [PortletControlType("dropdownlist", "SHift_JIS|EUC-JP|UTF-8|GBK|iso-8859-1")]
       public string ContentEncode
       {
           set { contentEncoding = value; }
           get { return contentEncoding; }
       }

       public string ErrorMessgae
       {
           set { errMsg = value; }
           get { return errMsg; }
       }

       public virtual string AllowRawOutput
       {
           set { allowRawOutput = value; }
           get { return allowRawOutput; }
       }

       /// <summary>
       /// Replaces the whole class attribute of the outer div during rendering.
       /// </summary>
       [PortletEditable("Display basic", "true")]
       [PropertyDescription("Class name")]
       public string CssName
       {
           set
           {
               runTimeClass = value;
           }
           get
           {
               return runTimeClass;
           }
       }
       
       /// <summary>
       /// Raw CSS text appended after all the computed inline styles, so its declarations come last
       /// in the style attribute.
       /// </summary>
       [PortletEditable("Display basic","true")]
       [PortletControlType("multitext","1")]
       [EditContentType("css")]
       [PropertyDescription("Css style description")]
       public string CssStyle
       {
           set
           {
               runTimeStyle = value;
           }
           get
           {
               return runTimeStyle;
           }
       }

       public string WindowState
       {
           set
           {
               windowState = value;
           }
           get
           {
               return windowState;
           }
       }

       [PortletEditable("Content", "false")]
       public string ReferPage
       {
           set
           {
               referPage = value;
           }
           get
           {
               return referPage;
           }
       }

       public string HostedFrom
       {
           set
           {
               hostedFrom = value;
           }
           get
           {
               return hostedFrom;
           }
       }

       public string UserID
       {
           set
           {
               userID = value;
           }
           get
           {
               return userID;
           }
       }

       /// <summary>
       /// Returns an empty string here. Derived controls can override it to supply their own data.
       /// </summary>
       public virtual string GetServiceData()
       {
           return "";
       }

       /// <summary>
       /// Reads a whole file given as an application-relative path, mapped through containerPage.
       /// Any failure, including a missing file or an unset containerPage, is returned as the text
       /// "Content isn't available due to : &lt;br&gt;" plus the exception message instead of being
       /// thrown.
       /// </summary>
       protected string getFileStream(string filePath)
       {
           string rValue = "";
           try
           {
               System.IO.StreamReader sr = new System.IO.StreamReader(containerPage.Server.MapPath(filePath));
               rValue = sr.ReadToEnd();

               sr.Close();
           }
           catch (Exception ex)
           {
               rValue = "Content isn't available due to : <br>" + ex.Message;
           }
           return rValue;
       }

        /// <summary>
        /// Downloads a URL as text. It goes through the configured ProxyAddress app setting if
        /// there is one, uses the default network credentials, and decodes with ContentEncode when
        /// that is set. Errors raised while sending or reading are returned as an error XML
        /// fragment. The Uri is built before the try block, so a malformed URL throws to the
        /// caller.
        /// </summary>
        protected string GetInternetFile(string remoteURL)
        {
            string fileContent = "";
            System.Text.StringBuilder sb = new System.Text.StringBuilder(10000000);

            string proxyAddress = System.Configuration.ConfigurationManager.AppSettings["ProxyAddress"] ?? "";
            System.Net.WebProxy myProxy = null;
            // An empty or missing ProxyAddress app setting leaves myProxy null, and the request
            // then goes direct.
            if (proxyAddress.Trim() != "") myProxy = new System.Net.WebProxy(proxyAddress);

            // A root-relative path is made absolute against the current request's scheme, host and
            // port, with the port always written out explicitly. The proxy is then turned off,
            // since the target is this same server.
            if (remoteURL.StartsWith("/"))
            {
                remoteURL = this.Context.Request.Url.Scheme + "://" + this.Context.Request.Url.Host + ":" + this.Context.Request.Url.Port + remoteURL;
                proxyAddress = "";
            }
            Uri site = new Uri(remoteURL);
            char[] buffer = new char[4096];

            try
            {

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(site);
                if (proxyAddress.Trim() != "")
                {
                    // Credentials go on the proxy when one is used. Otherwise they go on the
                    // request itself.
                    request.Proxy = myProxy;
                    request.Proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                }
                else
                {
                    request.Credentials = CredentialCache.DefaultNetworkCredentials;
                }
                // Ten minutes: 10 * 60 * 1000 = 600000 milliseconds.
                request.Timeout = 10 * 60 * 1000;
                request.AllowAutoRedirect = true;
                request.CookieContainer = new CookieContainer();

                request.AuthenticationLevel = System.Net.Security.AuthenticationLevel.MutualAuthRequested;
                // Credentials are set on the request in both branches, since this line runs after
                // the proxy choice.
                request.Credentials = CredentialCache.DefaultNetworkCredentials;

                // A non-success HTTP status makes GetResponse throw a WebException, which ends up
                // in the catch block below as error XML.
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();

                if (response != null)
                {
                    System.IO.Stream resStream = response.GetResponseStream();
                    System.IO.StreamReader reader = null;

                    if (this.contentEncoding.Trim() != "")
                        reader = new System.IO.StreamReader(resStream, System.Text.Encoding.GetEncoding(this.contentEncoding));
                    else
                        reader = new System.IO.StreamReader(resStream);

                    fileContent = reader.ReadToEnd();
                    response.Close();
                }

            }
            catch (Exception e)
            {
                // The message is wrapped in an error/message element pair, so callers get a string
                // back rather than an exception.
                fileContent = "<error><message>" + e.Message + "</message></error>";
            }

            return fileContent;
        }

        public override void RenderControl(HtmlTextWriter writer)
        {
            base.RenderControl(writer);
        }

        /// <summary>
        /// Pulls the inline HTML out of gadget module XML. For example, a Module element holding a
        /// Content element of type html-inline with CDATA "&lt;b&gt;Hi&lt;/b&gt;" gives
        /// "&lt;b&gt;Hi&lt;/b&gt;". If the html-inline Content tag is missing, IndexOf returns -1
        /// and Substring throws. The replacements remove every occurrence, including any inside the
        /// content itself.
        /// </summary>
        protected string FilterGadgetXML(string source)
        {
            source = source.Substring(source.IndexOf("<Content type=\"html-inline\""));
            // Drops everything up to and including the end of the Content start tag.
            source = source.Substring(source.IndexOf(">") + 1);
            source = source.Replace("<![CDATA[", "");
            source = source.Replace("</Content>", "");
            source = source.Replace("]]>", "");
            source = source.Replace("</Module>", "");

            return source;
        }

        /// <summary>
        /// Rebuilds the children and renders them straight to the given writer. Because
        /// CreateChildControls clears Controls first, repeated calls do not duplicate children.
        /// </summary>
        internal void GetHTMLData(HtmlTextWriter writer)
        {
             CreateChildControls();
             RenderControl(writer);
        }
        /// <summary>
        /// Builds the widget tree in render order: title bar, icon panel, content panel, resize
        /// handle and hidden name holder. It then calls RenderPortletControl, which needs every
        /// child field assigned and attached.
        /// </summary>
        protected override void CreateChildControls()
        {
            // Clearing first keeps a second build from stacking another copy of every child.
            this.Controls.Clear();

            ContentPanel = new Panel();
            ContentPanel.ID = "ContentPanel";
            // Default class for the outer div. A non-empty CssName replaces the class attribute
            // later in RenderPortletControl.
            this.CssClass = "PortletSolidBorder";
            
            IconPanel = new Panel();
            IconPanel.ID = "IconPanel";
            
            MinImg = new Image();
            MinImg.ID="MinImg";
            MinImg.CssClass = "MinWindow";
            MinImg.ImageAlign = ImageAlign.AbsMiddle;
            MinImg.ImageUrl = "~/Images/min.gif";

            MaxImg = new Image();
            MaxImg.ID="MaxImg";
            MaxImg.CssClass="MaxWindow";
            MaxImg.ToolTip = "Max view";
            MaxImg.ImageAlign = ImageAlign.AbsMiddle;
            MaxImg.ImageUrl = "~/Images/full.gif";
            
            IconImage = new Image();
            IconImage.ID="IconImage";
            IconImage.Style.Add("align", "absmiddle");
            IconImage.BorderWidth = new Unit(0);
            // Unit parses the text, so "32" becomes 32 pixels. Text that is not a valid unit
            // throws here.
            if (this.iconWidth.Trim() != "") IconImage.Width = new Unit(this.iconWidth);
            if (this.IconHeight.Trim() != "") IconImage.Height = new Unit(this.iconHeight);
          
            EditImg = new Image();
            EditImg.ID="EditImg";
            EditImg.CssClass = "EditWindow";
            EditImg.Style.Add("cursor", "pointer");
            EditImg.ImageAlign = ImageAlign.AbsMiddle;
            EditImg.Width = new Unit("12"); ;
            EditImg.Height = new Unit("12");
            EditImg.ToolTip = "Remove widget";
            EditImg.ImageUrl = "~/Images/delete.gif";
            
            HelpImg = new Image();
            HelpImg.ID="HelpImg";
            HelpImg.CssClass="HelpWindow";
            HelpImg.ImageAlign = ImageAlign.AbsMiddle;
            HelpImg.ImageUrl = "~/Images/help.gif";

            PropertyImg = new Image();
            PropertyImg.ID = "PropertyImg";
            PropertyImg.Width = new Unit("12");
            PropertyImg.Height = new Unit("12");
            PropertyImg.Style.Add("cursor","pointer");
            PropertyImg.ToolTip = "Edit Property";
            PropertyImg.ImageAlign = ImageAlign.AbsMiddle;
            PropertyImg.ImageUrl = "~/Images/dc.gif";
            // Hidden until design mode or layout state turns it on in RenderPortletControl.
            PropertyImg.Visible = false;

            PortletIconImg = new Image();
            PortletIconImg.ID = "PortletImg";
            PortletIconImg.Width = new Unit("15");
            PortletIconImg.Height = new Unit("15");
            PortletIconImg.BorderWidth = new Unit("0");
            PortletIconImg.ImageAlign = ImageAlign.AbsMiddle;
            PortletIconImg.ImageUrl = "~/Images/popup.gif";

            PortletIconImg.CssClass = "PortletContextMenu";

            // Context menu container starts hidden. Its ClientID is passed to popContextMenu from
            // the title bar icon, and moving the mouse out hides it again.
            contextMenuControl = new HtmlGenericControl();
            contextMenuControl.InnerHtml = "";
            contextMenuControl.Style.Add("display", "none");

            // A single-cell table serving as the resize handle. RenderPortletControl hides it
            // unless AllowResize is "true".
            ResizeControl = new Table();
            ResizeControl.CssClass = "ResizePortlet";
            ResizeControl.CellSpacing = 0;
            ResizeControl.CellSpacing = 0;
            TableRow resizeRow = new TableRow();
            TableCell resizeCell = new TableCell();
            resizeRow.Cells.Add(resizeCell);
            ResizeControl.Rows.Add(resizeRow);

            // Hidden element that, outside the normal view, carries "name#instance" for client
            // script to read. In the normal view it is not rendered at all.
            PortLetNameControl = new HtmlGenericControl();
            PortLetNameControl.ID = "PortLetNameControl"; 
            PortLetNameControl.Attributes.Add("name", "PortletName");
            PortLetNameControl.Style.Add("display", "none"); 

            IconDescription = new HtmlGenericControl();
            IconDescription.ID = "IconDescription";

            // Line break that places the icon caption below the icon image.
            HtmlGenericControl seperator = new HtmlGenericControl();
            seperator.InnerHtml = "<br>";

            IconPanel.Controls.Add(IconImage);
            IconPanel.Controls.Add(seperator);
            IconPanel.Controls.Add(IconDescription);
            IconPanel.CssClass = "IconPanelStlye";
            IconPanel.Wrap = true;
            IconPanel.Visible = false;

            // One title row of seven 13-unit cells: 0 icon, 1 title text and drag handle, 2
            // minimize, 3 help, 4 maximize, 5 property, 6 remove link. RenderPortletControl
            // addresses these cells by index, so the order must stay the same.
            TitlePanel = new Table();
            TitlePanel.ID = "TitlePanel";
            TitlePanel.CssClass = "PortletTitleStyle";
            TitlePanel.CellPadding = 0;
            TitlePanel.CellSpacing = 0;
            TableRow tr = new TableRow();
            TitlePanel.Rows.Add(tr);
            for (int i = 0; i < 7; i++){
                TableCell td = new TableCell();
                td.Width = new Unit("13");
                td.VerticalAlign = VerticalAlign.Middle;
                tr.Cells.Add(td);
            }
            TitlePanel.Rows[0].Cells[0].Controls.Add(PortletIconImg);
            // An empty Unit leaves the title cell without a width, so it takes the space the
            // fixed-width button cells leave over.
            TitlePanel.Rows[0].Cells[1].Width = new Unit("");
            TitlePanel.Rows[0].Cells[1].Style.Add("cursor", "move");

            TitlePanel.Rows[0].Cells[2].Controls.Add(MinImg);
            TitlePanel.Rows[0].Cells[3].Controls.Add(HelpImg);
            TitlePanel.Rows[0].Cells[4].Controls.Add(MaxImg);
            TitlePanel.Rows[0].Cells[5].Controls.Add(PropertyImg);
            // The remove image is wrapped in a no-op anchor, so its click handler runs without
            // navigating away.
            HtmlGenericControl removeLink = new HtmlGenericControl("a");
            removeLink.Attributes.Add("href", "javascript:void(0);");
            removeLink.Attributes.Add("class", "LinkImageButton"); 
            removeLink.Controls.Add(EditImg);
            TitlePanel.Rows[0].Cells[6].Controls.Add(removeLink);
            EditImg.Visible = false;

            // Adding order is render order. The children must also be in the tree before
            // RenderPortletControl reads their ClientIDs.
            this.Controls.Add(TitlePanel);
            this.Controls.Add(IconPanel);
            this.Controls.Add(ContentPanel);

            this.Controls.Add(ResizeControl);
            this.Controls.Add(PortLetNameControl);
          
            RenderPortletControl();
        }

        /// <summary>
        /// EnsureChildControls builds the children only if they have not been created yet, so this
        /// does not force a rebuild.
        /// </summary>
        protected override void RecreateChildControls()
        {
            EnsureChildControls();
        }

        /// <summary>
        /// Chooses between cached and live output. Caching applies only when UserID and WindowState
        /// are both empty and AllowCache is set. The cache file path is the site root URL plus
        /// CacheLocation plus PageKey, then name+instance+"_CachedContent.html"; for example, name
        /// "Weather" and instance "1" give "Weather1_CachedContent.html" in the page's folder.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            string cacheName = name + instance + "_CachedContent";
            string cacheFileName = name + instance + "_CachedContent.html";
            string htmlContent = "";

            string siteRootURL = "";
            // The site root comes from the request parameter if present, otherwise from
            // Context.Items. If neither is set it stays empty, and the cache folder URL starts at
            // CacheLocation alone.
            if (Context.Request["SiteRootUrl"] != null) siteRootURL = Context.Request["SiteRootUrl"].ToString();
            else if (Context.Items["SiteRootUrl"] != null) siteRootURL = Context.Items["SiteRootUrl"].ToString();

            string cacheFolderURL = siteRootURL + this.cacheLocation + pageKey + "/";
            string cacheFolderPath = SecurityHelper.MapPathInside(cacheFolderURL, SyririoGlobal.sitesTopURL); 

            string cacheFileURL = cacheFolderURL + cacheFileName;
            string cacheFilePath = cacheFolderPath + cacheFileName; 

            // Memory mode: when GetFileCache returns true, the file text is loaded into the
            // ASP.NET cache, keyed by its physical path. The file dependency removes that entry
            // whenever the file changes, so the next request reloads it.
            if (this.userID == "" && this.windowState == "" && this.allowCache == "memory" && CacheHelper.GetFileCache(cacheFilePath, this.cacheTime))
            {
                if (Context.Cache[cacheFilePath] == null)
                {
                    htmlContent = System.IO.File.ReadAllText(cacheFilePath);
                    CacheDependency fileDependency = new CacheDependency(cacheFilePath);
                     
                    Context.Cache.Insert(cacheFilePath, htmlContent, fileDependency);
                }
                writer.Write(Context.Cache[cacheFilePath].ToString());
            }
            else if (this.userID == "" && this.windowState == "" && this.allowCache == "file" && CacheHelper.GetFileCache(cacheFilePath, this.cacheTime))
            {
                writer.Write(System.IO.File.ReadAllText(cacheFilePath));
            }
            else if (this.userID == "" && this.windowState == "" && allowCache.Trim() != "" && windowState.ToLower() != "max" && !CacheHelper.GetFileCache(cacheFilePath, this.cacheTime))
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                System.IO.StringWriter sw = new System.IO.StringWriter(sb);
                System.Web.UI.HtmlTextWriter htw = new HtmlTextWriter(sw);

                // The container class is added to the in-memory writer before base.Render, so the
                // cached HTML carries the same outer class as live output.
                htw.AddAttribute(HtmlTextWriterAttribute.Class, "PortLetContainer", false);   
                base.Render(htw); 
                htmlContent = sb.ToString();    

                if (!System.IO.Directory.Exists(cacheFolderPath))
                {
                    System.IO.Directory.CreateDirectory(cacheFolderPath);
                }

                CacheHelper.GeneratePageCache(cacheFilePath, htmlContent, true, "");

                writer.Write(htmlContent);
            }
            else
            {   
                // Live rendering path, used for signed-in users, non-normal window states,
                // disabled caching, and memory or file mode when GetFileCache returns false.
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "PortLetContainer",false);
                base.Render(writer); 
            }
        }

        /// <summary>
        /// Applies every setting to the built children in a fixed order. Later blocks override
        /// earlier ones: the border type mapping replaces ContentCss, CssStyle and CssName come
        /// after the computed styles, and the design, layout and icon blocks change visibility
        /// last.
        /// </summary>
        private void RenderPortletControl()
        {
            // Hiding is skipped in design mode and in the maximized view, so a hidden widget can
            // still be edited and maximized.
            if (this.visible == "false" && designMode != "true" && windowState != "max")
            {
                this.Visible = false;
            }
            else if (this.visible == "hide" && designMode != "true" && windowState != "max")
            {
                this.Style.Add("display", "none");
            }

           if (this.width != "")
           {
               this.Style.Add("width", width);
           }
           if (this.height != "")
           {
               // The content panel gets the same height so its overflow rule has a bounded area to
               // work within.
               this.Style.Add("height", height);
               ContentPanel.Style.Add("height", height);
           }
           if (this.top != "")
           {
               this.Style.Add("top", top);     
           }
           if (this.left != "")
           {
               this.Style.Add("left", left) ;
           }
           if (this.allowTitle.ToLower() == "false")
           {
               TitlePanel.Visible = false;
           }
           else
           {
               TitlePanel.Visible = true;
           }
           if (this.horAlign != "")
           {
               ContentPanel.Style.Add("text-align", horAlign);
           }
           if (this.verAlign != "")
           {
               ContentPanel.Style.Add("vertical-align", "middle");
           }

           if (this.background != "")
               ContentPanel.Style.Add("background", background);
           
           // Sets the background again as the colour followed by the resolved image URL; for
           // example, "#fff" and "~/a.png" give "#fff url(<resolved>/a.png) repeat".
           if (this.backImage != "")
               ContentPanel.Style.Add("background",background+" url(" + this.ResolveUrl(backImage) + ") repeat");
           
           if (titleCss!="")
               TitlePanel.CssClass = titleCss;

           if (titleFoneSize != "")
               TitlePanel.Style.Add("font-size", titleFoneSize);

           if (titleFontBold != "")
               TitlePanel.Style.Add("font-weight", titleFontBold);

           if (titleForeColor != "")
               TitlePanel.Style.Add("color", titleForeColor);

           // An explicit width wins. A colour alone gives a 1px solid border in that colour.
           if (titleborderWidth != "")
           {
               TitlePanel.Style.Add("border", titleborderWidth + " solid " + titleborderColor);
           }
           else if (titleborderColor != "")
           {
               TitlePanel.Style.Add("border", "1px solid " + titleborderColor); 
           }

           if (contentForeColor != "")
               ContentPanel.Style.Add("color", contentForeColor);

           // The description becomes the outer div's tooltip.
           this.Attributes.Add("title",this.description);

           if (titleHeight.Trim() != "")
           {
               if (titleHeight.IndexOf("px") == -1) titleHeight = titleHeight + "px";
               TitlePanel.Style.Add("height", titleHeight);
               
           }

           // Precedence order: an explicit colour, then an explicit image, then the built-in image
           // for TitleType.
           if (titleBackground.Trim() != "")
           {
               TitlePanel.BackColor = System.Drawing.Color.FromName(titleBackground);
           }

           else if (titleBackImg.Trim() != "")
           {
               TitlePanel.BackImageUrl = titleBackImg;
           }
           else switch (titleType)
               {
                   case "standard blue":    TitlePanel.BackImageUrl = "~/Images/title_bg2.png";      break;
                   case "light blue" :  TitlePanel.BackImageUrl = "~/Images/title_bg1.png";  break;
                   case "reverse blue": TitlePanel.BackImageUrl = "~/Images/title_bg3.png";   break;
                   case "half_blue": TitlePanel.BackImageUrl = "~/Images/half_blue.png";   break;
                   case "dark gray": TitlePanel.BackImageUrl = "~/Images/title_bg4.png";  break;
                   case "standard gray": TitlePanel.BackImageUrl = "~/Images/title_bg5.jpg";  break;
                   case "light gray":  TitlePanel.BackImageUrl = "~/Images/Ligh_gray.jpg";  break;
                   default: break;
               }
           if (contentCss != "")
               ContentPanel.CssClass = contentCss;
           if (contentFoneSize != "")
               ContentPanel.Style.Add("font-size", contentFoneSize);

            // Comparisons ignore case. An unlisted non-empty value leaves whatever class
            // ContentCss assigned.
            if (this.contentBorderStyle.ToLower()=="dotted")
            {
                ContentPanel.CssClass = "PortletDottedBorder";
            }
            else if (this.contentBorderStyle.ToLower()=="solid")
            {
                ContentPanel.CssClass = "PortletSolidBorder";
            }
            else if (this.contentBorderStyle.ToLower()=="shadow")
            {
                ContentPanel.CssClass = "PortletShadowBorder";
            }
            else if (this.contentBorderStyle.ToLower()=="shine")
            {
                ContentPanel.CssClass = "PortletShineBorder";
            }
            else if (this.contentBorderStyle.ToLower()=="none")
            {
                ContentPanel.CssClass = "PortletNoneBorder";
            }
            else if (this.contentBorderStyle.ToLower()=="inset")
            {
                ContentPanel.CssClass = "PortletInsetBorder";
            }
            else if (this.contentBorderStyle.ToLower()=="outset")
            {
                ContentPanel.CssClass = "PortletOutsetBorder";
            }
            else if (this.contentBorderStyle.ToLower().Trim() == "")
            {
                ContentPanel.CssClass = "PortletSolidBorder";
            }

            // An inline border overrides the border from the class. The width plus colour, or a
            // colour alone, form the border shorthand in the same way as the title border.
            if(this.contentBorderWidth.Trim()!="")
            {
                ContentPanel.Style.Add("border",contentBorderWidth+" solid "+this.contentBorderColor);
            }
            else if(this.contentBorderColor.Trim()!="")
            {
                ContentPanel.Style.Add("border","1px solid "+this.contentBorderColor);
            }
            
            if (this.runTimeStyle.Trim() != "")
            {
                // Prefixes a semicolon and appends the custom text after the serialized styles;
                // for example "width:300px;" and "color:red" give ";width:300px;color:red".
                this.Style.Value =";" +this.Style.Value + this.runTimeStyle.Trim();
            }

            if (this.runTimeClass.Trim() != "")
            {
                // Replaces the class attribute outright, so no default class remains alongside it.
                this.Attributes["class"] = this.runTimeClass.Trim();
            }

            string titleOnClick;
            // The title cell gets a link when TitleLink is set. Editorframe and Dialogue go
            // through client functions, and anything else becomes a plain anchor with
            // TitleLinkWindow as its target. Title and link text are placed into the markup as
            // they are.
            if (this.titleLink.Trim() != "")
            {
                if (titleLinkWindow == "Editorframe")
                {
                    titleOnClick = "openEditor('" + titleLink + "','" + title + "');";
                    TitlePanel.Rows[0].Cells[1].Text = "&nbsp;<a href='javascript:void(0);' onclick=\"" + titleOnClick + "\">" + title + "</a>";
                }
                else if (titleLinkWindow == "Dialogue")
                {
                    titleOnClick = "openDialogue('" + title + "','" + titleLink + "');";
                    TitlePanel.Rows[0].Cells[1].Text = "&nbsp;<a href='javascript:void(0);' onclick=\"" + titleOnClick + "\">" + title + "</a>";
                }
                else
                {
                    TitlePanel.Rows[0].Cells[1].Text = "&nbsp;<a href='" + titleLink + "' target='" + titleLinkWindow + "'>" + title + "</a>";
                }
            }
            else
            {
                TitlePanel.Rows[0].Cells[1].Text = "&nbsp;" + title;
            }
            // Passes the client IDs of the outer div, content panel, title bar and maximize
            // button, so the client function can collapse the content and update the maximize
            // button.
            string minCMD = "minPortlet('" + this.ClientID + "','" + ContentPanel.ClientID + "','" + TitlePanel.ClientID + "','" + this.MaxImg.ClientID + "')";
            MinImg.Attributes.Add("OnClick", minCMD);
            string maxCMD;
            string maxPage;
            // Design mode opens a preview in a modal dialog. It reads SiteName from the request
            // and calls ToString on it, so that parameter must be present.
            if (this.designMode == "true")
            {
                maxPage = "~/" + this.Page.Request["SiteName"].ToString() + "/" + pageKey + "?Page=" + pageKey + "&Target=~/Component/PortletServiceProcess.aspx&Mode=htm&SiteKey=" + siteKey + "&PortletName=" + name + "&Max=true&Instance=" + instance + "&Preview=true";
                maxPage = ResolveUrl(maxPage); 
                // Only the URL is JavaScript-encoded. The title goes into the single-quoted
                // argument unchanged.
                maxCMD = "openModalDialogue('" + title + "','" + HttpUtility.JavaScriptStringEncode(maxPage) + "','','')";
                MaxImg.Attributes.Add("OnClick", maxCMD); 
            }
            else if (this.MaxInNewWindow == "true")
            { 
                // Opens the maximized view through the PortletServiceProcess target in a window
                // named "_new".
                maxPage = this.siteURL + "?Page=" + pageKey + "&Target=~/Component/PortletServiceProcess.aspx&Mode=html&SiteKey=" + siteKey + "&PortletName=" + name + "&Max=true&Instance=" + instance ; 
                MaxImg.Attributes.Add("OnClick", "window.open('" + HttpUtility.JavaScriptStringEncode(maxPage) + "','_new')");
            }
            else
            { 
                maxPage = this.siteURL + "?Page=" + pageKey + "&Target=~/Component/PortletServiceProcess.aspx&Mode=html&SiteKey=" + siteKey + "&PortletName=" + name + "&Max=true&Instance=" + instance;
                maxCMD = "openDialogue('" + title + "','" + HttpUtility.JavaScriptStringEncode(maxPage) + "')";   
                MaxImg.Attributes.Add("OnClick", maxCMD);
            }
           
            HelpImg.Attributes.Add("SiteName", this.siteName);


            // The help dialog loads PortletAbout.aspx for this portlet name and instance.
            string helpPage = this.siteURL + "?Page=" + pageKey + "&Target=~/Component/PortletAbout.aspx&Mode=html&SiteKey=" + siteKey + "&PortletName=" + name + "&instance=" + instance;
            string helpCMD = "openDialogue('" + title + "','" + HttpUtility.JavaScriptStringEncode(helpPage) + "')"; 
            HelpImg.Attributes.Add("Onclick", helpCMD);

            // Clicking the title bar icon shows the hidden context menu by its client ID, and
            // moving the mouse out of the menu hides it again.
            string popCMD = "popContextMenu('" + contextMenuControl.ClientID + "')";
            contextMenuControl.Attributes.Add("onmouseout", "this.style.display='none';");         
            PortletIconImg.Attributes.Add("Onclick", popCMD);

            if (this.iconURL.Trim() != "")
                PortletIconImg.ImageUrl = this.iconURL;
            else
                PortletIconImg.Visible = false;

            if(this.allowMin.ToLower()!="true")
            {
                MinImg.Visible=false;
            }
            if(this.allowMax.ToLower()!="true")
            {
                MaxImg.Visible=false; 
            }
            // Only "false" or "true" set overflow to hidden or auto. Any other value leaves
            // overflow to the stylesheet.
            if(this.allowScroll.ToLower()=="false")
            {
                ContentPanel.Style.Add("overflow","hidden");
            }
            else if(allowScroll.ToLower()=="true")
            {
                ContentPanel.Style.Add("overflow", "auto");
            }
             if(allowhelp.ToLower()=="false" || allowhelp.ToLower()=="no")
            {
                HelpImg.Visible = false; 
            }

            // The resize handle passes the outer, content and title IDs plus name and instance to
            // resizeDrags. When resizing is not "true", the handle is not rendered at all.
            if (allowResize.ToLower() == "true")
            {
                string resizeDown = "resizeDrags(event,'" + this.ClientID + "','" + ContentPanel.ClientID + "','" + this.TitlePanel.ClientID + "','" + this.name + "','" + this.instance + "')";
                ResizeControl.Attributes.Add("onmousedown", resizeDown);
            }
            else
            {
                ResizeControl.Visible = false; 
            }

            // With moving off, the title cell loses its class, shows a pointer cursor and gets no
            // drag handlers. Otherwise the attributes below feed the client drag code: mousedown
            // drags the widget and double-click clones it.
            if (allowMove.ToLower() == "false")
            {
                TitlePanel.Rows[0].Cells[1].CssClass = "";
                TitlePanel.Rows[0].Cells[1].Style.Add("cursor", "pointer");
                TitlePanel.Rows[0].Cells[1].Style.Add("behavior","url()");
            }
            else
            {
                TitlePanel.Rows[0].Cells[1].Attributes.Add("PortletID", this.ClientID);
                TitlePanel.Rows[0].Cells[1].Attributes.Add("PortletName",name);
                TitlePanel.Rows[0].Cells[1].Attributes.Add("Instance", instance);
                TitlePanel.Rows[0].Cells[1].Attributes.Add("ContentBlockID", ContentPanel.ClientID);
                TitlePanel.Rows[0].Cells[1].Attributes.Add("TitleBlockID",TitlePanel.ClientID);
                TitlePanel.Attributes.Add("AllowInstance",allowInstance);
  
                string moveDown="dragObject(event,'" + this.ClientID + "','" + this.allowInstance + "','" + name + "','" + instance + "','"+hostedFrom+"')";
                TitlePanel.Rows[0].Cells[1].Attributes.Add("onmousedown",moveDown);
                moveDown = "cloneObject(event,'" + this.ClientID + "','" + this.allowInstance + "','" + name + "','" + instance + "','" + hostedFrom + "')";
                TitlePanel.Rows[0].Cells[1].Attributes.Add("ondblclick",moveDown);
            }

            if (allowEdit.ToLower() == "" || allowEdit.ToLower() != "false")
            {
                PropertyImg.Attributes.Add("onclick", "DisplayPortletProperty('" + name + "','" + instance + "')");
            }
            else
            {
                PropertyImg.Style.Add("display", "none"); 
            }
            // Mode override, checked in order: design mode shows only the title bar, with the
            // remove and property buttons; layout state adds those buttons while keeping the
            // content visible; icon mode replaces the title and content with the icon panel.
            if (designMode.ToLower() == "true")
            {
                TitlePanel.Visible = true;
                ContentPanel.Visible = false;
                MinImg.Visible = false;
                EditImg.Visible = true;
                PropertyImg.Visible = true;
                if (this.allowDelete.ToLower() != "false")
                {
                    // In design mode the handler returns the script's result, so that result can
                    // control the click. The layout branch calls the same function without return.
                    EditImg.Attributes.Add("OnClick", "return RemovePortletFromSite('" + this.ClientID + "','" + name + "','" + hostedFrom + "')");
                }
                else
                    EditImg.Visible = false;
            }
            else if (this.windowState == "layout")
            {
                EditImg.Visible = true;
                PropertyImg.Visible = true;
                if (this.allowDelete.ToLower() != "false")
                {
                    EditImg.Attributes.Add("OnClick", "RemovePortletFromSite('" + this.ClientID + "','" + name + "','" + hostedFrom + "')");
                }
                else
                    EditImg.Visible = false;
            }
            else if (allowIcon.ToLower() == "true")
            {
                // Icon view: the outer div is sized to the icon panel defaults of 80 by 80. The
                // caption is the title, or the name when the title is empty, and only when
                // AllowIconDescription is "true".
                TitlePanel.Visible = false;
                ContentPanel.Visible = false;

                IconImage.ImageUrl = iconURL;
                IconPanel.Visible = true;
                this.Style.Add("width", this.iconPanelWidth);
                this.Style.Add("height", this.iconPanelHeight);

                this.IconPanel.Attributes["title"] = this.description;
                if (allowIconDesc.ToLower()=="true")
                {
                    if (this.title != "") IconDescription.InnerText = this.title;
                    else IconDescription.InnerText = name;
                }

                // These attributes identify the widget to client drag code that starts from the
                // icon rather than from the title bar.
                IconImage.Attributes.Add("SiteKey", siteKey);
                IconImage.Attributes.Add("PortletName", name);
                IconImage.Attributes.Add("PortletID", this.ClientID);
                IconImage.Attributes.Add("Pagekey", pageKey);
                IconImage.Attributes.Add("SiteName", siteName);
                IconImage.Attributes.Add("Instance", instance);

                string moveDown = "dragObject(event,'" + this.ClientID + "','" + this.allowInstance + "','" + name + "','" + instance + "','"+hostedFrom+"')";
                IconImage.Attributes.Add("onmousedown",moveDown);
                // The whole argument list for showModalDialog is built as one string: the URL in
                // quotes, an empty argument and the dialog feature string, with the URL based on
                // SiteName.
                maxPage = "'" + this.siteName + "?Target=~/Component/PortletServiceProcess.aspx&Mode=html&SiteKey=" + siteKey + "&PortletName=" + name + "&Max=true&Page=" + pageKey + "&Instance=" + instance + "','','center=yes;dialogWidth=1050px;dialogHeight=800px;resizable=yes;help=no;status=no;modal=yes'";
                IconImage.Attributes.Add("ondblclick", "window.showModalDialog(" + maxPage + ")");
            }

            // In the normal view with AutoID "false", the client ID becomes the title text; for
            // example, title "News" renders id "News", and the name attribute is set to the same
            // text.
            if (designMode == "" && windowState == "" && allowAutoID=="false")
            {
                this.ClientIDMode = ClientIDMode.Static;
                this.ID = this.title;
                this.Attributes["name"] = this.title; 
            }

            // In the normal view the name holder is dropped. Otherwise it carries name and
            // instance joined by "#"; for example, "Weather" and "1" give "Weather#1".
            if (designMode == "" && windowState == "")
            {
                PortLetNameControl.Visible = false;
                if (allowAutoID == "false")
                {
                    this.ClientIDMode = ClientIDMode.Static;
                    this.ID = this.title;
                    this.Attributes["name"] = this.title; 
                }
            }
            else
            {
                PortLetNameControl.Attributes.Add("PortletName",name+"#"+instance); 
            }
        }

        /// <summary>
        /// Returns through the ref parameters the URL and physical path of "name_instance_tmp.html"
        /// in the site's Temp folder. It creates the folder if needed and deletes any existing
        /// file, so the caller always starts from an empty slot. SiteName must be present in the
        /// request, since ToString is called on it.
        /// </summary>
        protected void CreateTmpFile(ref string tmpURL, ref string tmpPath)
        {
            string tmpDir = SyririoGlobal.sitesTopURL + this.Context.Request["SiteName"].ToString() + "/Temp/";
            // Resolving the URL first gives MapPath an application-rooted path to map to the
            // physical folder.
            tmpDir = ResolveUrl(tmpDir);
            string tmpDirPath = this.Context.Server.MapPath(tmpDir);

            if (!System.IO.Directory.Exists(tmpDirPath))
            {
                System.IO.Directory.CreateDirectory(tmpDirPath);
            }

            tmpURL = tmpDir + this.name + "_" + this.instance + "_tmp.html";
            tmpPath = this.Context.Server.MapPath(tmpURL);
            if (System.IO.File.Exists(tmpPath))
            {
                System.IO.File.Delete(tmpPath);
            }
        }
    }
}
