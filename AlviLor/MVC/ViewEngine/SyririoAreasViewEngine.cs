/*
 * Builds a WebForm view engine whose area view, partial-view and master search paths are supplied
 * by the caller and copied into arrays when it is constructed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;

namespace AlviLor.MVC.ViewEngine
{
    public class SyririoAreasViewEngine : WebFormViewEngine
    {
        public SyririoAreasViewEngine(IEnumerable<string> areaViewLocationFormats, IEnumerable<string> areaPartialViewLocationFormats, IEnumerable<string> areaMasterLocationFormats)
        {
            AreaViewLocationFormats = areaViewLocationFormats.ToArray();
            // A null partial list falls back to the view formats.
            AreaPartialViewLocationFormats = (areaPartialViewLocationFormats ?? areaViewLocationFormats).ToArray();
            AreaMasterLocationFormats = areaMasterLocationFormats.ToArray();
        }
    }
}
