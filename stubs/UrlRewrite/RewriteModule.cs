// Stand-in for the IIS URL Rewrite module, which Mono's hosts do not have. It reads the
// <system.webServer><rewrite><rules> of ~/web.config and applies them at BeginRequest with
// RewritePath, so Request.RawUrl stays the visitor's URL. Supported: <match url> (case ignored),
// <conditions> whose input holds {R:n}, {REQUEST_FILENAME}, {QUERY_STRING} or a server variable,
// with matchType IsFile/IsDirectory or a pattern, each with negate, and <action type="Rewrite" url>
// with {R:n} back-references (the query string is appended) or <action type="None">.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;

namespace IIS.UrlRewrite
{
    public class RewriteModule : IHttpModule
    {
        // A change of web.config restarts the application, so the rules are read once per start.
        private static List<XmlElement> rules;

        public void Init(HttpApplication application)
        {
            application.BeginRequest += OnBeginRequest;
        }

        public void Dispose()
        {
        }

        private static List<XmlElement> GetRules(HttpContext context)
        {
            if (rules == null)
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(context.Server.MapPath("~/web.config"));
                List<XmlElement> list = new List<XmlElement>();
                foreach (XmlElement rule in doc.SelectNodes("/configuration/system.webServer/rewrite/rules/rule"))
                    list.Add(rule);
                rules = list;
            }
            return rules;
        }

        private void OnBeginRequest(object sender, EventArgs e)
        {
            HttpContext context = ((HttpApplication)sender).Context;
            foreach (XmlElement rule in GetRules(context))
            {
                XmlElement match = (XmlElement)rule.SelectSingleNode("match");
                Match m = Regex.Match(context.Request.Path, match.GetAttribute("url"), RegexOptions.IgnoreCase);
                if (!m.Success || !ConditionsHold(context, rule, m))
                    continue;

                XmlElement action = (XmlElement)rule.SelectSingleNode("action");
                if (action.GetAttribute("type") == "Rewrite")
                {
                    string target = Expand(context, action.GetAttribute("url"), m);
                    string query = context.Request.Url.Query.TrimStart('?');
                    if (query != "")
                        target += (target.IndexOf('?') >= 0 ? "&" : "?") + query;
                    int q = target.IndexOf('?');
                    context.RewritePath(q < 0 ? target : target.Substring(0, q), "", q < 0 ? "" : target.Substring(q + 1));
                }
                return; // every rule of web.config has stopProcessing="true"
            }
        }

        private static bool ConditionsHold(HttpContext context, XmlElement rule, Match match)
        {
            foreach (XmlElement condition in rule.SelectNodes("conditions/add"))
            {
                string input = Expand(context, condition.GetAttribute("input"), match);
                string type = condition.GetAttribute("matchType");
                bool holds = type == "IsDirectory" ? Directory.Exists(input) : type == "IsFile" ? File.Exists(input)
                    : Regex.IsMatch(input, condition.GetAttribute("pattern"), RegexOptions.IgnoreCase);
                if (holds == (condition.GetAttribute("negate") == "true"))
                    return false;
            }
            return true;
        }

        // {R:n} is a group of the match, {REQUEST_FILENAME} the requested file, {QUERY_STRING}
        // the query and any other {NAME} the server variable of that name.
        private static string Expand(HttpContext context, string text, Match match)
        {
            return Regex.Replace(text, @"\{([^}]+)\}", v =>
                v.Groups[1].Value.StartsWith("R:") ? match.Groups[int.Parse(v.Groups[1].Value.Substring(2))].Value
                : v.Groups[1].Value == "REQUEST_FILENAME" ? context.Request.PhysicalPath
                : v.Groups[1].Value == "QUERY_STRING" ? context.Request.Url.Query.TrimStart('?')
                : context.Request.ServerVariables[v.Groups[1].Value]);
        }
    }
}
