// Stand-in for the IIS URL Rewrite module, which Mono's hosts do not have. It reads the
// <system.webServer><rewrite><rules> of ~/web.config and applies them at BeginRequest with
// RewritePath, so Request.RawUrl stays the visitor's URL. Supported: <match url ignoreCase>,
// <conditions> whose input holds {R:n}, {REQUEST_FILENAME}, {QUERY_STRING} or a server variable,
// with matchType IsFile/IsDirectory or a pattern, each with negate, and
// <action type="Rewrite|Redirect|None" url appendQueryString> with {R:n} back-references.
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
            string path = context.Request.Path;
            foreach (XmlElement rule in GetRules(context))
            {
                XmlElement match = (XmlElement)rule.SelectSingleNode("match");
                RegexOptions options = match.GetAttribute("ignoreCase") == "false" ? RegexOptions.None : RegexOptions.IgnoreCase;
                Match m = Regex.Match(path, match.GetAttribute("url"), options);
                if (!m.Success || !ConditionsHold(context, rule, m))
                    continue;

                XmlElement action = (XmlElement)rule.SelectSingleNode("action");
                string target = Regex.Replace(action.GetAttribute("url"), @"\{R:(\d+)\}", r => m.Groups[int.Parse(r.Groups[1].Value)].Value);
                string query = context.Request.Url.Query.TrimStart('?');
                if (action.GetAttribute("appendQueryString") != "false" && query != "")
                    target += (target.IndexOf('?') >= 0 ? "&" : "?") + query;

                if (action.GetAttribute("type") == "Redirect")
                {
                    context.Response.Redirect(target, false);
                    context.ApplicationInstance.CompleteRequest();
                }
                else if (action.GetAttribute("type") == "Rewrite")
                {
                    int q = target.IndexOf('?');
                    context.RewritePath(q < 0 ? target : target.Substring(0, q), "", q < 0 ? "" : target.Substring(q + 1));
                }
                if (rule.GetAttribute("stopProcessing") == "true")
                    return;
                path = context.Request.Path;
            }
        }

        private static bool ConditionsHold(HttpContext context, XmlElement rule, Match match)
        {
            foreach (XmlElement condition in rule.SelectNodes("conditions/add"))
            {
                // {R:n} is a group of the match, {REQUEST_FILENAME} the requested file, {QUERY_STRING}
                // the query and any other {NAME} the server variable of that name.
                string input = Regex.Replace(condition.GetAttribute("input"), @"\{([^}]+)\}", v =>
                    v.Groups[1].Value.StartsWith("R:") ? match.Groups[int.Parse(v.Groups[1].Value.Substring(2))].Value
                    : v.Groups[1].Value == "REQUEST_FILENAME" ? context.Request.PhysicalPath
                    : v.Groups[1].Value == "QUERY_STRING" ? context.Request.Url.Query.TrimStart('?')
                    : context.Request.ServerVariables[v.Groups[1].Value]);
                string type = condition.GetAttribute("matchType");
                bool holds = type == "IsDirectory" ? Directory.Exists(input) : type == "IsFile" ? File.Exists(input)
                    : Regex.IsMatch(input, condition.GetAttribute("pattern"), RegexOptions.IgnoreCase);
                if (holds == (condition.GetAttribute("negate") == "true"))
                    return false;
            }
            return true;
        }
    }
}
