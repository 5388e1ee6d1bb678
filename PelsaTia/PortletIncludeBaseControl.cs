/*
 * Base web control for portlets that emit a script or style include, holding the string switches
 * that derived controls read while rendering. During child-control creation it prepares a per-site
 * temporary folder when content is not saved to a file. On disposal it deletes the file at
 * scriptFileBlockLocation under the same condition, unless allowFrame is "true". Every switch is a
 * string compared with exact text such as "true", so any other text falls to the other branch.
 * Derived controls call base.CreateChildControls first, so the folder and the rewritten
 * tempSaveLocation exist before their own rendering runs.
 */
using System.Security.Permissions;
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.IO;


namespace PelsaTia
{   
    [DefaultProperty("Text")]
    [ToolboxData("<{0}:PortletPortletIncludeControl runat=server></{0}:PortletIncludeControl>")]
    [DefaultEvent("Submit")]
    [AspNetHostingPermission(SecurityAction.InheritanceDemand, Level = AspNetHostingPermissionLevel.Minimal),
    AspNetHostingPermission(SecurityAction.Demand, Level = AspNetHostingPermissionLevel.Minimal)]
    public class PortletIncludeBaseControl : PortletWebControl    
    {
        #region property
        /// <summary>
        /// Site-relative path of the generated include file, mapped and deleted in Dispose; any
        /// exception raised there is swallowed.
        /// </summary>
        protected string scriptFileBlockLocation = "";        
        /// <summary>
        /// Starts as a relative folder; RenderPortletControl replaces it with the site-relative
        /// folder once that folder is mapped and exists.
        /// </summary>
        protected string tempSaveLocation = "/Temp/";
        /// <summary>
        /// Defaults to "true", which skips both the temp-folder setup and the file deletion; any
        /// other value enables both.
        /// </summary>
        protected string saveToFile = "true";
        protected string fileBlockURL = "";        
        private string scriptTimeStamp = "";
        protected string allowScriptHeader = "";
        protected string allowCompress = "";
        protected string allowScriptCache = "";
        [PortletControlType("dropdownlist", "true|false")]
        [PortletEditable("Content", "true")]
        [PropertyDescription("save property as include file ")]
        public virtual string SaveToFile
        {
            get { return saveToFile; }
            set { saveToFile = value; }
        }
        [PropertyDescription("automatic generated file url")]
        public virtual string FileBlockURL
        {
            get { return fileBlockURL; }
            set { fileBlockURL = value; }
        }
        [PropertyDescription("automatic generated file datetime")]
        [PortletEditable("Content", "false")]
        public string FileTimeStamp
        {
            get { return scriptTimeStamp; }
            set { scriptTimeStamp = value; }
        }
        [PropertyDescription("generate script declare header")]
        [PortletEditable("Content", "true")]
        [PortletControlType("dropdownlist", "true|false")]
        public string GenerateHeader
        {
            get { return allowScriptHeader; }
            set { allowScriptHeader = value; }
        }
        [PortletControlType("dropdownlist", "true|false")]
        [PortletEditable("Basic", "true")]
        public override string Display
        {
            // The getter reports "false" whatever was assigned, while the setter stores the value
            // in the inherited visible field.
            get { return "false"; }
            set { visible = value; }
        }
       #endregion
        #region control mehtod
        
        [PortletControlType("dropdownlist", "true|false")]
        [PropertyDescription("")]
        [PortletEditable("Content", "true")]
        public virtual string ScriptCompress
        {
            get { return allowCompress; }
            set { allowCompress = value; }
        }
        [PortletEditable("Content", "true")]
        [PropertyDescription("")]
        [PortletControlType("dropdownlist", "true|false")]
        public virtual string ScriptCache
        {
            get { return allowScriptCache; }
            set { allowScriptCache = value; }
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
        public override void Dispose()
        {
            base.Dispose();
            #region clean witched file
            try
            {
                // Both conditions must hold: content not saved to a file and not framed.
                // Exceptions such as a missing HTTP context or a locked file are ignored, so this
                // cleanup never throws out of Dispose.
                if (saveToFile != "true" && allowFrame !="true")
                {
                    #region destroy created js script include file
                    string physicPath = Context.Server.MapPath ( scriptFileBlockLocation);
                    if (File.Exists(physicPath))
                    {                        
                            File.Delete(physicPath);                        
                    }
                    #endregion
                }
            }
            catch (Exception e)
            {
            }

            #endregion
        }
        #endregion
        private void RenderPortletControl()
        {
            // set temp file path for save script file            
            if (designMode != "true")
            {
                // set temp file
                if (saveToFile != "true")
                {
                    // A missing SiteRootURL becomes empty; LastIndexOf then returns -1, Substring
                    // throws, the catch ignores it, and tempSaveLocation keeps its relative value.
                    string siteRoot = Context.Request["SiteRootURL"] ?? "";
                    string tempPath = "";
                    string tempFolder="";
                    try
                    {
                        // Drops the trailing slash before the relative folder is appended, e.g.
                        // "/Sites/A/" becomes "/Sites/A", then "/Sites/A/Temp/".
                        siteRoot = siteRoot.Substring(0, siteRoot.LastIndexOf("/"));                        
                        tempFolder = siteRoot + tempSaveLocation;
                        // The folder is mapped through MapPathInside with the sites top URL as its
                        // second argument, and the directory is created on first use.
                        tempPath = PelsaTia.CommonHelper.SecurityHelper.MapPathInside(siteRoot+ tempSaveLocation, SyririoGlobal.sitesTopURL);
                        if (!Directory.Exists(tempPath))
                        {
                            Directory.CreateDirectory(tempPath);
                        }
                        // Only reached when mapping and directory creation succeeded; otherwise
                        // the field keeps the relative value.
                        tempSaveLocation = tempFolder;
                    }
                    catch (Exception e)
                    { }
                }              
            }
        }
        
    }
}
