/*
 * Shows a folder tree under a root URL as a file browser, and lets the user upload files into the
 * selected place or delete the selected file. On the first request, Page_Load maps the root URL to
 * disk and has BindFolderList walk it recursively into tree nodes whose values are site URLs. The
 * upload and delete handlers read the selected node's URL and map it back to a disk path. Each
 * handler checks that path against the same root with IsInsideFileRoot before touching the file
 * system. Files under a path containing "_Preview" are also copied to, or removed from, the same
 * path without that marker.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Geekees.Common.Controls;
using System.Web.UI.WebControls;
using System.IO;
using System.Xml.XPath;
using System.Web.Profile;

public partial class CommonControl_DesignControl_SiteFileBrowser : System.Web.UI.UserControl
{
    /// <summary>
    /// Filled from the SiteKey query value on the first request.
    /// </summary>
    protected string siteURL = "";
    protected string height="";
    protected string width="";
    protected string siteRootURL = "";
    protected string previewSiteRootURL = "";
    protected XmlNode resultNode = null;
    /// <summary>
    /// App-relative root of the browsed tree, set through the SiteRootURL property. The disk root
    /// in Page_Load and the bounds check in IsInsideFileRoot both come from it, so the host must
    /// set it before Page_Load and the click handlers run.
    /// </summary>
    private string fileRootURL = "";
    private string fileRootPath = "";
    private string siteName = "";
    private string previewSiteName = "";
    /// <summary>
    /// Node URL to show as selected. It is compared exactly, case included, with each node's URL.
    /// </summary>
    private string selectedURL = "";
    /// <summary>
    /// Lowercase extension with its leading dot, for example ".pdf". When non-empty, nodes with any
    /// other extension are greyed and made unselectable.
    /// </summary>
    private string fileFilter = "";
    protected string view = "";

    /// <summary>
    /// Last node built by BindFolderList; Page_Load resets it at the start of every request.
    /// </summary>
    private ASTreeViewLinkNode treeNode = new ASTreeViewLinkNode("", "");

    #region properties

    /// <summary>
    /// Reads and writes fileRootURL, the tree's root. The separate siteRootURL field is filled from
    /// the query string instead.
    /// </summary>
    public string SiteRootURL
    {
        get
        {
            return this.fileRootURL;
        }
        set
        {
            this.fileRootURL = value;
        }
    }

    public string SelectedURL
    {
        get
        {
            return this.selectedURL;
        }
        set
        {
            this.selectedURL = value;
        }
    }

    public string FileFilter
    {
        get { return this.fileFilter; }
        set { this.fileFilter = value; }
    }

    #endregion

    protected void Page_Load(object sender, EventArgs e)
    {
        this.treeNode = new ASTreeViewLinkNode("", "");

        // Builds the tree only on the first request. The postback handlers work on whatever nodes
        // the tree control holds at that point.
        if (!IsPostBack)
        {
            // A missing SiteKey or SiteRootURL writes a message and ends the response, so nothing
            // below runs.
            if (Request["SiteKey"] != null && Request["SiteKey"].ToString() != null)
            {
                siteURL = Request["SiteKey"];
            }
            else
            {
                Response.Write("There is no such portal site !");
                Response.End();
            }

            if (Request["SiteRootURL"] != null && Request["SiteRootURL"].ToString() != null)
            {
                siteRootURL = Request["SiteRootURL"];
            }
            else
            {
                Response.Write("There is no site root retrieved !");
                Response.End();
            }

            // Maps the app-relative root, for example "~/Sites/Portal/Files", to its physical
            // folder.
            fileRootPath = Server.MapPath(this.ResolveUrl(fileRootURL));

            try
            {
                //top folder
                ASTreeViewLinkNode topFolderNode = new ASTreeViewLinkNode("Top folder", "Top folder");
                topFolderNode.NavigateUrl = "javascript:void(0);";
                topFolderNode.NodeIcon = "~/Images/Server.gif";

                DirectoryInfo rootFolder = new DirectoryInfo(fileRootPath);
                // The node returned for the root directory, labelled with that directory's own
                // name, becomes the single top entry under the view's root node.
                treeNode = BindFolderList(rootFolder, topFolderNode, fileRootURL);
                SiteFileView.RootNode.AppendChild(treeNode);

                string deleteCMD = "";
                string editCMD = "";

                // The client script receives the context menu's client ID so it can find the menu.
                // Node edits call PageEditCommand with the edited element.
                deleteCMD = "return PageDeleteCommand('" + SiteFileView.ContextMenuClientID + "');";
                editCMD = "return PageEditCommand(elem);";

                SiteFileView.ContextMenu.MenuItems.Add(new ASContextMenuItem("New foler", deleteCMD, "text"));
                SiteFileView.OnNodeEditedScript = editCMD;

            }
            catch (Exception ex)
            {
            }
        }
    }

    /// <summary>
    /// Builds one node for a file or directory and, for a directory, recurses into each child, so
    /// the whole subtree is built in one call. A node's value and tooltip are its site URL: the
    /// parent's URL plus "/" and the entry name, for example "~/Files" + "/img" + "/logo.png".
    /// </summary>
    private ASTreeViewLinkNode BindFolderList(FileSystemInfo currentFolder, ASTreeViewLinkNode parentNode, string currentFolderURL)
    {

        ASTreeViewLinkNode tn = new ASTreeViewLinkNode(currentFolder.Name, "");
        tn.NavigateUrl = "javascript:void(0);";
        tn.NodeValue = currentFolderURL;
        tn.Tooltip = currentFolderURL;

        // An exact match with SelectedURL marks the node and writes its URL into the hidden field,
        // so the client starts with the current choice.
        if (currentFolderURL == selectedURL)
        {
            tn.Selected = true;
            currentFileSelectValue.Value = currentFolderURL;
        }

        string clickEvent = "saveFileBrowser();";

        // Extension includes the dot and is lowercased, so with the filter ".jpg" a file named
        // "A.JPG" stays selectable. Directories usually have an empty extension, so they are
        // greyed as well while a filter is set. Only unfiltered trees get the double-click handler
        // that calls saveFileBrowser().
        if (fileFilter != "")
        {
            if (fileFilter != currentFolder.Extension.ToLower())
            {
                tn.EnableSelection = false;
                string fontColor = "color:#999999;";
                tn.AdditionalAttributes.Add(new KeyValuePair<string, string>("style", fontColor));
            }
        }
        else
        {
            tn.AdditionalAttributes.Add(new KeyValuePair<string, string>("ondblclick", clickEvent));
        }
        
        // Directories are detected by attribute, not by name, so a folder named "v1.2" is still
        // recursed into.
        if ((currentFolder.Attributes & FileAttributes.Directory) == FileAttributes.Directory)
        {
            tn.NodeIcon = "~/Images/Folder.png";

            DirectoryInfo parentFolder = new DirectoryInfo(currentFolder.FullName);
            // Files and subfolders come back together, and each becomes a child node in the order
            // the file system returns them.
            FileSystemInfo[] childFolderInfo = parentFolder.GetFileSystemInfos();

            for (int i = 0; i < childFolderInfo.Length; i++)
            {
                FileSystemInfo subFolder = childFolderInfo[i];

                // Skips any entry whose name contains ".config" anywhere, for example "web.config"
                // or "app.config.bak", so it never appears in the tree.
                if (subFolder.Name.Contains(".config"))
                {
                    continue;
                }

                ASTreeViewLinkNode subnode = BindFolderList(subFolder, tn, currentFolderURL + "/" + subFolder.Name);
                fileRootURL = fileRootURL + "/" + subFolder.Name;
                tn.AppendChild(subnode);
            }
        }
        else if (currentFolder.Extension.ToLower() == ".xls")
        {
            tn.NodeIcon = "~/Images/excel.bmp";
        }
        else if (currentFolder.Extension.ToLower() == ".doc")
        {
            tn.NodeIcon = "~/Images/word.bmp";
        }
        else if (currentFolder.Extension.ToLower() == ".html")
        {
            tn.NodeIcon = "~/Images/html.bmp";
            tn.NavigateUrl = currentFolderURL;
            tn.Target = "previewFrame";
        }
        else if (currentFolder.Extension.ToLower() == ".htm")
        {
            tn.NodeIcon = "~/Images/html.bmp";
            tn.NavigateUrl = currentFolderURL;
            tn.Target = "previewFrame";
        }
        else if (currentFolder.Extension.ToLower() == ".pdf")
        {
            tn.NodeIcon = "~/Images/iconPDF.bmp";
            tn.NavigateUrl = currentFolderURL;
            tn.Target = "previewFrame";
        }
        else if (currentFolder.Extension.ToLower() == ".ppt")
        {
            tn.NodeIcon = "~/Images/powerpoint.bmp";
        }
        else if (currentFolder.Extension.ToLower() == ".gif")
        {
            tn.NodeIcon = "~/Images/insertimage.gif";
            tn.AdditionalAttributes.Add(new KeyValuePair<string, string>("ref", "prettyPhoto"));
            tn.NavigateUrl = currentFolderURL;
            tn.Target = "previewFrame";
        }
        else if (currentFolder.Extension.ToLower() == ".png")
        {
            tn.NodeIcon = "~/Images/insertimage.gif";
            tn.AdditionalAttributes.Add(new KeyValuePair<string, string>("ref", "prettyPhoto"));
            tn.NavigateUrl = currentFolderURL;
            tn.Target = "previewFrame";
        }
        else if (currentFolder.Extension.ToLower() == ".jpg")
        {
            tn.NodeIcon = "~/Images/insertimage.gif";
            tn.AdditionalAttributes.Add(new KeyValuePair<string, string>("ref", "prettyPhoto"));
            tn.NavigateUrl = currentFolderURL;
            tn.Target = "previewFrame";
        }
        else if (currentFolder.Extension.ToLower() == ".bmp")
        {
            tn.NodeIcon = "~/Images/insertimage.gif";
            tn.AdditionalAttributes.Add(new KeyValuePair<string, string>("ref", "prettyPhoto"));
            tn.NavigateUrl = currentFolderURL;
            tn.Target = "previewFrame";
        }
        else if (currentFolder.Extension.ToLower() == ".flv")
        {
            tn.NodeIcon = "~/Images/Image.png";
            tn.AdditionalAttributes.Add(new KeyValuePair<string, string>("ref", "prettyPhoto"));
            tn.NavigateUrl = currentFolderURL;
            tn.Target = "previewFrame";
        }
        else if (currentFolder.Extension.ToLower() == ".js")
        {
            tn.NodeIcon = "~/Images/edit.gif";
        }
        else if (currentFolder.Extension.ToLower() == ".css")
        {
            tn.NodeIcon = "~/Images/insertimage.gif";
        }
        else if (currentFolder.Extension.ToLower() == ".asp")
        {
            tn.NodeIcon = "~/Images/Script.png";
        }
        else if (currentFolder.Extension.ToLower() == ".aspx")
        {
            tn.NodeIcon = "~/Images/Script.png";
        }
        else if (currentFolder.Extension.ToLower() == ".php")
        {
            tn.NodeIcon = "~/Images/Script.png";
        }
        else if (currentFolder.Extension.ToLower() == ".ascx")
        {
            tn.NodeIcon = "~/Images/Script.png";
        }
        else if (currentFolder.Extension.ToLower() == ".xml")
        {
            tn.NodeIcon = "~/Images/xml.bmp";
            tn.NavigateUrl = currentFolderURL;
            tn.Target = "previewFrame";
        }
        else if (currentFolder.Extension.ToLower() == ".xsl")
        {
            tn.NodeIcon = "~/Images/xml.bmp";
        }
        else if (currentFolder.Extension.ToLower() == ".cs")
        {
            tn.NodeIcon = "~/Images/csharp.gif";
        }
        else
        {
            tn.NodeIcon = "~/Images/document.gif";
        }

        return tn;
    }

    /// <summary>
    /// Uploads the posted file into the place of the currently selected tree node.
    /// </summary>
    protected void uploadFile_Click(object sender, EventArgs e)
    {
        CheckUpload(fileUploader);
    }

    /// <summary>
    /// Saves the posted file next to or inside the selected node and adds a node for it to the
    /// tree. Returns null when nothing is selected or the target lies outside the root. Otherwise
    /// it returns the target URL, whether or not the file was saved.
    /// </summary>
    private string CheckUpload(FileUpload uploadedFile)
    {
        string currentFolderURL = "";
        string targetFolderURL = "";
        string physicalPath = "";

        int fileSize = uploadedFile.PostedFile.ContentLength;
        string fileName = uploadedFile.PostedFile.FileName;
        string fileType = uploadedFile.PostedFile.ContentType;
 
        // Browsers may send a full client path. Keeping only the part after the last backslash or
        // slash turns "C:\docs\a.pdf" into "a.pdf", so the name cannot carry folder segments.
        if( fileName.Contains( "\\" ) )
        {
            fileName = fileName.Substring( fileName.LastIndexOf( "\\" ) + 1 );
        }

        if( fileName.Contains( "/" ) )
        {
            fileName = fileName.Substring( fileName.LastIndexOf( "/" ) + 1 );
        }

        if (SiteFileView.GetSelectedNode() != null)
            currentFolderURL = SiteFileView.GetSelectedNode().NodeValue;
        else
            return null;

        bool isFolderSelect = false;
        
        // A node URL containing a dot is treated as a file, and the upload goes beside it:
        // "~/Files/img/logo.png" gives the folder "~/Files/img/" and the target
        // "~/Files/img/a.pdf". Otherwise the node is a folder and the file goes inside it.
        // isFolderSelect later decides whether the new node is appended to the selected node or to
        // its parent.
        if (currentFolderURL.Contains("."))
        {
            targetFolderURL = currentFolderURL.Substring(0, currentFolderURL.LastIndexOf("/")) + "/";
            currentFolderURL = targetFolderURL + fileName;
            isFolderSelect = false;
        }
        else
        {
            targetFolderURL = currentFolderURL;
            currentFolderURL = targetFolderURL + "/" + fileName; 
            isFolderSelect = true;
        }

        physicalPath = Server.MapPath(currentFolderURL);

        // Stops before any write if the mapped path leaves the browsed root.
        if (!IsInsideFileRoot(physicalPath))
            return null;

        try
        {
            fileName = fileName.Substring(fileName.LastIndexOf("\\") + 1);

            bool allowUpload = true;
            string blackList = "asp|aspx|ashx|asmx|config|php|perl|jsp";

            // Attributes returns null for a missing key, and null differs from "", so the
            // blacklist check runs unless ExtType is explicitly set to an empty string.
            if ((uploadedFile.Attributes)["ExtType"] != "")
            {
                string[] blockedExtensions = blackList.Split('|');

                for (int i = 0; i < blockedExtensions.Length; i++)
                {
                    string extension = blockedExtensions[i];

                    // Matches on the suffix of the lowercased name, with no dot in the entries. So
                    // "Page.ASPX" ends in "aspx" and is refused, and a name such as "grasp" ends
                    // in "asp" and is refused too.
                    if (fileName.ToLower().EndsWith(extension.ToLower()) && extension.Trim() != "")
                    {
                        allowUpload = false;
                        break;
                    }
                }
            }
            else
                allowUpload = true;

            if (allowUpload)
            {
               // Overwrites any existing file at that path.
               uploadedFile.SaveAs(physicalPath);

               treeNode = new ASTreeViewLinkNode("", "");

               // Builds a single node for the new file, using the same icon and link rules as the
               // rest of the tree.
               System.IO.FileSystemInfo file = new System.IO.FileInfo(Server.MapPath(currentFolderURL));
               treeNode = BindFolderList(file, null, currentFolderURL);

               if(isFolderSelect)
                  SiteFileView.GetSelectedNode().AppendChild(treeNode);
               else
                  SiteFileView.GetSelectedNode().ParentNode.AppendChild(treeNode);

               // For a path inside a "_Preview" folder, a copy is written to the same path without
               // that marker, for example "...\Portal_Preview\a.pdf" to "...\Portal\a.pdf",
               // overwriting any existing file. A path without the marker is unchanged by Replace,
               // so no copy is made.
               string designFilePath = physicalPath.Replace( "_Preview", "" );
               if (designFilePath != physicalPath)
                  System.IO.File.Copy(physicalPath, designFilePath, true);

               return currentFolderURL;
            }
        }
        catch (Exception ex)
        { 
        }

        return currentFolderURL;
    }

    /// <summary>
    /// GetFullPath collapses ".." segments, and the trailing separator keeps a sibling such as
    /// "C:\site\files2" from matching the root "C:\site\files". With that root,
    /// "C:\site\files\..\web.config" normalizes to "C:\site\web.config" and fails the check. The
    /// comparison ignores case, as Windows paths do.
    /// </summary>
    private bool IsInsideFileRoot(string physicalPath)
    {
        string rootPath = Path.GetFullPath(Server.MapPath(this.ResolveUrl(fileRootURL)));
        rootPath = rootPath.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        string fullPath = Path.GetFullPath(physicalPath);
        return fullPath.StartsWith(rootPath, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Deletes only files: the selected node's URL must contain a dot, map inside the root and
    /// exist on disk. The node is removed from the tree only after the file delete succeeds.
    /// </summary>
    protected void deleteFile_Click(object sender, EventArgs e)
    {
        string currentFolderURL = "";
        string physicalPath = "";

        ASTreeViewNode node = SiteFileView.GetSelectedNode();

        if (node != null)
        {
            currentFolderURL = SiteFileView.GetSelectedNode().NodeValue;

            if (currentFolderURL.Contains("."))
            {
                physicalPath = Server.MapPath(currentFolderURL);
                if (IsInsideFileRoot(physicalPath) && System.IO.File.Exists(physicalPath))
                {
                    try
                    {
                        System.IO.File.Delete(physicalPath);
                        node.ParentNode.Remove(node);

                        //check for is preview site and delete the related main site file
                        string designFilePath = physicalPath.Replace("_Preview", "");

                        // Without "_Preview" in the path, the counterpart is the file just
                        // deleted, so Exists is false and nothing more is removed.
                        if (System.IO.File.Exists(designFilePath))
                        {
                            System.IO.File.Delete(designFilePath);
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
        }
    }
}
