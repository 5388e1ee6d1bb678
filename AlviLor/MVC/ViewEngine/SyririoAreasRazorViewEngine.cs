/*
 * Sets up a Razor view engine whose constructor replaces the area view, partial view and master
 * layout search paths with the given format lists. When no partial formats are passed, the view
 * formats are used for partial views too.
 */
using System.Web.Mvc;
using System.Linq;
using System.Collections.Generic;
namespace AlviLor.MVC.ViewEngine
{
    public class SyririoAreasRazorViewEngine : RazorViewEngine
    {
        public SyririoAreasRazorViewEngine(IEnumerable<string> areaViewLocationFormats,IEnumerable<string> areaPartialViewLocationFormats,IEnumerable<string> areaMasterLocationFormats)
        {

            AreaViewLocationFormats = areaViewLocationFormats.ToArray();
            AreaPartialViewLocationFormats = (areaPartialViewLocationFormats ?? areaViewLocationFormats).ToArray();
            AreaMasterLocationFormats = areaMasterLocationFormats.ToArray();    

        }   
    }
}
