using System;
using System.Configuration;
using System.Linq;
using System.Web;

using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.IO;
using System.Web.Profile;
using PelsaTia;
using PelsaTia.CommonHelper;

public class Component_WebFileManager : PropertyEditorPage
{
    protected System.Web.UI.HtmlControls.HtmlForm codeform;
    private static readonly object configLock = new object();

    protected void Page_Load(object sender, EventArgs e)
    {
        if (!Page.IsPostBack)
        {
            if (Request["SiteName"] == null)
            {
                return;
            }
            string entry_RootURLKey = ConfigurationManager.AppSettings["EntryRootURL"].ToString();
            string sitesroot_URLKey = ConfigurationManager.AppSettings["SitesRootURL"].ToString();
            string configPath = entry_RootURLKey + "/SharedLibrary/eXtplorer/config/conf.php";
            string file_configPath = Server.MapPath(configPath);
            string siteRoot_URL = Request["SiteRootURL"].ToString();
            string siteRoot_Path = Server.MapPath(siteRoot_URL);
            if (!IsInsideFolder(siteRoot_Path, Server.MapPath(sitesroot_URLKey)))
            {
                return;
            }
            if (!Directory.Exists(siteRoot_Path))
            {
                Directory.CreateDirectory(siteRoot_Path);
            }
            string currentPagePath = Server.MapPath(configPath);
            lock (configLock)
            {
                FileStream oStreamRead = new FileStream(file_configPath, FileMode.Open);
                string strReplacedReadString = "";
                using (StreamReader oCSSFileRead = new StreamReader(oStreamRead))
                {
                    while (oCSSFileRead.Peek() >= 0)
                    {
                        string strtemp = oCSSFileRead.ReadLine();
                        if (strtemp.Contains("home_dir"))
                        {
                            string new_dir = "$GLOBALS[\"home_dir\"]='" + siteRoot_Path.Replace("\\", "\\\\").Replace("'", "\\'") + "'";
                            strtemp = new_dir;
                        }
                        strReplacedReadString = strReplacedReadString + strtemp + "\r\n";
                    }
                }
                oStreamRead.Close();
                oStreamRead = new FileStream(file_configPath, FileMode.Truncate);
                using (StreamWriter ww = new StreamWriter(oStreamRead))
                {
                    ww.Write(strReplacedReadString);

                    ww.Close();

                    oStreamRead.Close();

                }
            }

        }
    }

    private static bool IsInsideFolder(string path, string baseFolder)
    {
        string fullBase = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        string fullPath = Path.GetFullPath(path);
        return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
    }

    protected DefaultProfile Profile
    {
        get
        {
            return (DefaultProfile)this.Context.Profile;
        }
    }

    protected PelsaTia.Global ApplicationInstance
    {
        get
        {
            return (PelsaTia.Global)this.Context.ApplicationInstance;
        }
    }
}
