/*
 * Sets up the MVC application once at start-up: it registers the site areas, appends Razor and Web
 * Forms view engines that look for views under each site's folder, registers all areas, and copies
 * two app settings into application state.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.Mvc;
using AlviLor.MVC.ViewEngine;

namespace PelsaTia
{
    public class Global : HttpApplication
    {
        protected void Application_Start(object sender, EventArgs e)
        {
            SyririoGlobal.RegisterSiteListArea(HttpContext.Current);

            string sites = SyririoGlobal.sitesTopURL + "{2}/Views/";
            // Add appends, so any engines already in ViewEngines.Engines are searched before these
            // two.
            ViewEngines.Engines.Add(new SyririoAreasRazorViewEngine(
                new[] { sites + "{1}/{0}.cshtml", sites + "Shared/{0}.cshtml" }, null,
                new[] { sites + "{1}/{0}.cshtml", sites + "Shared/{0}.cshtml" }));
            ViewEngines.Engines.Add(new SyririoAreasViewEngine(
                new[] { sites + "{1}/{0}.aspx", sites + "{1}/{0}.ascx", sites + "Shared/{0}.aspx" }, null,
                new[] { sites + "{1}/{0}.master", sites + "Shared/{0}.master" }));
            // The site areas that AssemblyHelper compiles into bin (SiteAreaRegistration.csource).
            AreaRegistration.RegisterAllAreas();

            // A key missing from appSettings stores null here.
            Application["SourceName"] = ConfigurationManager.AppSettings["SourceName"];
            Application["AlviLor_Edition"] = ConfigurationManager.AppSettings["AlviLor_Edition"];
        }
    }
}
