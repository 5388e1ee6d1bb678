/*
 * Abstract user-control base for portlets. It keeps every display and window setting as a string
 * field behind a public property, plus protected helpers that read, fetch and trim content.
 * PortletEditable marks give each property a category ("Appearance" or "AppManage") and an
 * editable flag. Flags are stored as text such as "true"/"false" or "no", not as booleans. The
 * file, web and tag helpers catch failures and return message text in place of content. Concrete
 * subclasses must implement RenderControl.
 */
using System;
using System.Linq;
using System.Text;
using System.Web.UI;
using System.IO;
using System.Net;
using System.Configuration;

namespace PelsaTia
{
    public abstract class PortletControl : UserControl
    {
        protected string contentForeColor = "#000000";
        protected string titleForeColor = "#404040";
        /// <summary>
        /// background has no initializer, so Background returns null until it is set; the other
        /// settings start as empty or default text.
        /// </summary>
        protected string background;
        protected string width = "100%";
        protected string height = "100%";
        protected string top = "0";
        protected string left = "0";
        protected string name = "";
        protected string instance = "";
        protected string siteKey = "";
        protected string description = "";
        protected string type = "";
        protected string title = "";
        protected string visible = "true";
        protected string borderStyle = "";
        protected string verAlign = "";
        protected string horAlign = "";
        protected string designMode="";
        protected string allowFrame = "";
        protected string allowFilter = "";
        protected string allowMin = "";
        protected string allowMax = "";
        protected string allowMove = "";
        protected string allowTitle = "";
        protected string allowIcon = "";
        protected string allowScroll = "";
        protected string allowResize = "";
        /// <summary>
        /// allowCache and allowInstance start as "no" while the other Allow flags start empty.
        /// AllowInstance's dropdown offers "true|false", so stored values may use either spelling.
        /// </summary>
        protected string allowCache = "no";
        protected string allowInstance = "no";
        protected string minWin = "";
        protected string timer = "";
        protected string version = "1.0";
        protected string allowEdit = "1.0";

        protected string author = "";
        protected string updateDate = "";

        protected string category="";
        /// <summary>
        /// A relative path, resolved by the browser against the page's own URL.
        /// </summary>
        protected string iconURL = "../Images/Icon/portlet.gif";

        /// <summary>
        /// Name and Instance are marked not editable ("false"), while the other marked properties
        /// are editable.
        /// </summary>
        [PortletEditable("Appearance", "false")]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        [PortletEditable("Appearance", "false")]
        public string Instance
        {
            get { return instance; }
            set { instance = value; }
        }
        [PortletEditable("Appearance", "true")]
        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        [PortletEditable("Appearance", "true")]
        public string Category
        {
            get { return category; }
            set { category = value; }
        }

        /// <summary>
        /// SiteKey, Type, MinWin, Timer and PortletDesignMode carry no PortletEditable mark.
        /// </summary>
        public string SiteKey
        {
            get { return siteKey; }
            set { siteKey = value; }
        }
        public string Type
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
            }
        }
        [PortletEditable("Appearance", "true")]
        public string Display
        {
            get
            {
                return visible;
            }
            set
            {
                visible = value;
            }
        }
        [PortletEditable("Appearance", "true")]
        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                title = value;
            }
        }
        #region Portlet Layout UI
        /// <summary>
        /// Width and height default to "100%", Top and Left to "0"; as plain strings they carry
        /// whatever units the caller writes.
        /// </summary>
        [PortletEditable("Appearance", "true")]
        public string DefaultWidth
        {
            get { return width; }
            set { width = value; }
        }

        [PortletEditable("Appearance", "true")]
        public string DefaultHeight
        {
            get { return height; }
            set { height = value; }
        }
        [PortletEditable("Appearance", "true")]
        public string Top
        {
            get { return top; }
            set { top = value; }
        }
        [PortletEditable("Appearance", "true")]
        public string Left
        {
            get { return left; }
            set { left = value; }
        }

        [PortletEditable("Appearance", "true")]
        public string BorderType
        {
            get { return borderStyle; }
            set { borderStyle = value; }
        }

        [PortletEditable("Appearance", "true")]
        public string Background
        {
            get { return background; }
            set { background = value; }
        }
        [PortletEditable("Appearance", "true")]
        public string TitleForeColor
        {
            get { return titleForeColor; }
            set { titleForeColor = value; }
        }
        [PortletEditable("Appearance", "true")]
        public string ContentForeColor
        {
            get { return contentForeColor; }
            set { contentForeColor = value; }
        }
        [PortletEditable("Appearance", "true")]
        public string HorizonAlign
        {
            get { return horAlign; }
            set { horAlign = value; }
        }
        [PortletEditable("Appearance", "true")]
        public string VerticalAlign {

            get { return verAlign; }
            set { verAlign = value; }
        }
#endregion
        #region window UI Property

        /// <summary>
        /// The dropdown setting "true|false" lists the only two texts offered, separated by a pipe.
        /// </summary>
        [PortletEditable("Appearance", "true")]
        [PortletControlType("dropdownlist", "true|false")]
        public string AllowMin
        {
            get { return allowMin; }
            set { allowMin = value; }
        }
        [PortletEditable("Appearance", "true")]
        [PortletControlType("dropdownlist", "true|false")]
        public string AllowMax
        {
            get { return allowMax; }
            set { allowMax = value; }
        }
        [PortletEditable("Appearance", "true")]
        [PortletControlType("dropdownlist", "true|false")]
        public string AllowMove
        {
            get { return allowMove; }
            set { allowMove = value; }
        }
        [PortletEditable("Appearance", "true")]
        [PortletControlType("dropdownlist", "true|false")]
        public string AllowTitle
        {
            get { return allowTitle; }
            set { allowTitle = value; }
        }
        [PortletEditable("Appearance", "true")]
        [PortletControlType("dropdownlist", "true|false")]
        public string AllowFrame
        {
            get { return allowFrame; }
            set { allowFrame = value; }
        }
        [PortletEditable("Appearance", "true")]
        [PortletControlType("dropdownlist", "true|false")]
        public string AllowFilter
        {
            get { return allowFilter; }
            set { allowFilter = value; }
        }
        [PortletEditable("Appearance", "true")]
        [PortletControlType("dropdownlist", "true|false")]
        public string AllowIcon
        {
            get { return allowIcon; }
            set { allowIcon = value; }
        }
        [PortletEditable("Appearance", "true")]
        [PortletControlType("dropdownlist", "true|false")]
        public string AllowResize
        {
            get { return allowResize; }
            set { allowResize = value; }
        }
        [PortletEditable("Appearance", "true")]
        [PortletControlType("dropdownlist", "true|false")]
        public string AllowScroll
        {
            get { return allowScroll; }
            set { allowScroll = value; }
        }

        [PortletEditable("Appearance", "true")]
        [PortletControlType("dropdownlist", "true|false")]
        public string AllowInstance
        {
            get { return allowInstance; }
            set { allowInstance = value; }
        }
        public string MinWin
        {
            get { return minWin; }
            set { minWin = value; }
        }
        public string Timer
        {
            get { return timer; }
            set { timer = value; }
        }

        #endregion

        [PortletEditable("AppManage", "true")]
        public string Version
        {
            get { return version; }
            set { version = value; }
        }

        [PortletEditable("AppManage", "true")]
        public string AllowEidt
        {
            get { return allowEdit; }
            set { allowEdit = value; }
        }
        
        public string PortletDesignMode
        {
            get { return designMode; }
            set { designMode = value; }
        }

        [PortletEditable("Appearance", "true")]
        public string IconURL {
            get { return iconURL; }
            set { iconURL = value; }
        }

        /// <summary>
        /// Every concrete portlet must supply its own rendering here.
        /// </summary>
        public abstract void RenderControl();

        /// <summary>
        /// Maps filePath onto the application with Server.MapPath and returns the whole file as
        /// text. On any failure, such as a missing file, it returns "Content isn't available due to
        /// : &lt;br&gt;" plus the exception message instead of throwing.
        /// </summary>
        protected string getFileStream(string filePath){
            string fileText = "";
            try
            {
                StreamReader myStream = new StreamReader(Server.MapPath(filePath));
                fileText = myStream.ReadToEnd();
                myStream.Close();
            }
            catch (Exception ex) {
                fileText = "Content isn't available due to : <br>" + ex.Message;
            }
            return fileText;

        }

        /// <summary>
        /// Downloads remoteURL through the proxy named by the ProxyAddress app setting and returns
        /// the response body as a string.
        /// </summary>
        protected string GetInternetFile(string remoteURL) {
            string newHTML="";
            StringBuilder newHTMLTemp = new StringBuilder(10000000);
            string ProxyAddress = ConfigurationManager.AppSettings["ProxyAddress"];

            WebProxy proxy = new WebProxy(ProxyAddress);
            // This Uri is built outside the try, so a malformed remoteURL throws
            // UriFormatException to the caller instead of returning an error string.
            Uri outURI = new Uri(remoteURL);

            char[] reads = new char[1024];

            try
            {
                HttpWebRequest myReq =
                     (HttpWebRequest)HttpWebRequest.Create(outURI);
                myReq.Proxy = proxy;
                myReq.ContentType = "html/text";

                // KeepAlive false asks the server to close the connection after this response.
                myReq.KeepAlive = false;
                // The timeout is in milliseconds: 600000 allows ten minutes.
                myReq.Timeout = 600000;
                // GetResponse throws WebException for error statuses such as 404. Those land in
                // the catch and come back as "error : " plus the message.
                HttpWebResponse result = (HttpWebResponse)myReq.GetResponse();
                if (result != null)
                {
                    Stream recStream = result.GetResponseStream();
                    StreamReader readerStream = new StreamReader(recStream);
                    newHTML = readerStream.ReadToEnd();
                }
            }
            catch (Exception ex) {
                newHTML = "error : "+ex.Message;
            }
            
            return newHTML;
        }

        /// <summary>
        /// Trims a full HTML page down to its body content. It drops everything up to and including
        /// the first "&lt;body ...&gt;" tag, then the first "&lt;form ...&gt;" tag. It then removes
        /// closing form, body and html tags wherever they occur. Example: "&lt;html&gt;&lt;body
        /// id=b&gt;&lt;form&gt;Hi&lt;/form&gt;&lt;/body&gt;&lt;/html&gt;" becomes "Hi". Matching is
        /// case-sensitive, so "&lt;BODY&gt;" is left alone.
        /// </summary>
        protected string FilterHTMLString(string source)
        {
            if (source.IndexOf("<body") != -1)
            {
                source = source.Substring(source.IndexOf("<body"));
                // Cutting after the first ">" past "<body" also drops the tag's attributes.
                source = source.Substring(source.IndexOf(">") + 1);
            }
            if (source.IndexOf("<form") != -1)
            {
                source = source.Substring(source.IndexOf("<form"));
                source = source.Substring(source.IndexOf(">") + 1);
            }
            source = source.Replace("</form>", "");
            source = source.Replace("</body>", "");
            source = source.Replace("</html>","");
            return source;
        }

        /// <summary>
        /// Keeps the inline HTML of gadget XML: the text after the opening &lt;Content
        /// type="html-inline" ...&gt; tag, minus CDATA markers and closing Content and Module tags.
        /// That opening tag must be present; otherwise IndexOf gives -1 and Substring throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        protected string FilterGadgetXML(string source){
            source = source.Substring(source.IndexOf("<Content type=\"html-inline\""));
            source = source.Substring(source.IndexOf(">") + 1);
            source = source.Replace("<![CDATA[", "");
            source = source.Replace("</Content>","");
            source = source.Replace("]]>", "");
            source = source.Replace("</Module>", "");
            return source;
        }

        /// <summary>
        /// tagList is a pipe-separated list of "open,close" tag-name pairs. For each pair in turn,
        /// the code copies the first span from "&lt;open" through "&lt;/close&gt;". The search then
        /// continues only in the text after that close tag, so pairs must appear in source order.
        /// The copied spans are joined.
        /// </summary>
        protected string FilterByTag(string source, string tagList)
        {
            StringBuilder dest = new StringBuilder();
            string sourcecpy = source;
            string rest = "";
            try
            {
                string[] tagPairs = tagList.Split('|');
                string[] tagNames;
                for (int j = 0; j < tagPairs.Length; j++)
                {
                    string tagPair = tagPairs[j];
                    tagNames = tagPair.Split(',');

                    sourcecpy = sourcecpy.Substring(sourcecpy.IndexOf("<" + tagNames[0]));
                    // rest begins after the close tag's ">", where the next pair's search starts.
                    rest = sourcecpy.Substring(sourcecpy.IndexOf("</" + tagNames[1]));
                    rest = rest.Substring(rest.IndexOf(">") + 1);
                    // "</" + name + ">" is the name's length plus 3 characters, so this cut keeps
                    // the closing tag. Example: source "a<b>x</b>c", tagList "b,b". The index is
                    // 4, plus 3, plus 1 gives 8, keeping "<b>x</b>" with rest "c".
                    sourcecpy = sourcecpy.Substring(0, sourcecpy.IndexOf("</" + tagNames[1] + ">") + 3 + tagNames[1].Length); ;
                    dest.Append(sourcecpy);
                    sourcecpy = rest;
                }
            }
            catch (Exception ex)
            {
                // A tag that is not found makes IndexOf return -1 and Substring throw. The
                // exception message is returned instead, and pairs already matched are dropped.
                return ex.Message;
            }
            return dest.ToString();
        }

        /// <summary>
        /// Escapes the five XML special characters. The ampersand goes first so the entities made
        /// by later steps are not escaped again: "a&lt;b" becomes "a&amp;lt;b", whereas escaping
        /// &amp; afterwards would give "a&amp;amp;lt;b". The IndexOf checks only skip Replace calls
        /// that would change nothing.
        /// </summary>
        protected string replaceCharInXml(string xmlStr)
        {
            if(xmlStr.IndexOf("&")!=-1)xmlStr = xmlStr.Replace("&", "&amp;");
            if(xmlStr.IndexOf("<")!=-1)xmlStr = xmlStr.Replace("<", "&lt;");
            if(xmlStr.IndexOf(">")!=-1)xmlStr = xmlStr.Replace(">", "&gt;");
            if(xmlStr.IndexOf("'")!=-1)xmlStr = xmlStr.Replace("'", "&apos;");
            if(xmlStr.IndexOf("\"")!=-1)xmlStr = xmlStr.Replace("\"", "&quot;");
            return xmlStr;
        }
    }
}
