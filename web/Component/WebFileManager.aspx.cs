/*
 * Points a PHP file manager's config at one site's folder. On the first request carrying SiteName,
 * the SiteRootURL parameter is mapped to a path and accepted only when IsInsideFolder places it
 * under the configured sites root. That folder is created if missing, and its path is written into
 * every config line that mentions home_dir. A static lock serializes the read-and-rewrite of the
 * shared config file across concurrent requests in the application.
 */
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
            string entryRootUrl = ConfigurationManager.AppSettings["EntryRootURL"].ToString();
            string sitesRootUrl = ConfigurationManager.AppSettings["SitesRootURL"].ToString();
            string configPath = entryRootUrl + "/SharedLibrary/eXtplorer/config/conf.php";
            string file_configPath = Server.MapPath(configPath);
            string siteRoot_URL = Request["SiteRootURL"].ToString();
            string siteRoot_Path = Server.MapPath(siteRoot_URL);
            if (!IsInsideFolder(siteRoot_Path, Server.MapPath(sitesRootUrl)))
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
                FileStream configStream = new FileStream(file_configPath, FileMode.Open);
                string strReplacedReadString = "";
                using (StreamReader configReader = new StreamReader(configStream))
                {
                    while (configReader.Peek() >= 0)
                    {
                        string line = configReader.ReadLine();
                        if (line.Contains("home_dir"))
                        {
                            // Backslashes are doubled before quotes are escaped, so the backslash
                            // added for a quote is not doubled again: C:\Sites\a'b becomes
                            // C:\\Sites\\a\'b for a single-quoted PHP string. The whole line is
                            // replaced.
                            line = "$GLOBALS[\"home_dir\"]='" + siteRoot_Path.Replace("\\", "\\\\").Replace("'", "\\'") + "'";
                        }
                        // Lines are rejoined with CRLF, so every line in the rewritten file,
                        // including the last, ends with CRLF.
                        strReplacedReadString = strReplacedReadString + line + "\r\n";
                    }
                }
                configStream.Close();
                // The file was read fully into memory first; Truncate empties it so shorter new
                // content leaves no old bytes behind.
                configStream = new FileStream(file_configPath, FileMode.Truncate);
                using (StreamWriter configWriter = new StreamWriter(configStream))
                {
                    configWriter.Write(strReplacedReadString);

                    configWriter.Close();

                    configStream.Close();

                }
            }

        }
    }

    /// <summary>
    /// Both paths are normalized, and the base gets exactly one trailing separator. For base
    /// C:\Sites, the path C:\SitesOther\x is rejected and C:\Sites\a is accepted, while C:\Sites
    /// itself fails because it lacks the separator. The comparison ignores case.
    /// </summary>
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
