// Stand-in for Microsoft.Ajax.Utilities.Minifier (AjaxMin), which no package registry serves here.
// It hands the work on to NUglify, AjaxMin's successor.
using NUglify;

namespace Microsoft.Ajax.Utilities
{
    public class Minifier
    {
        public string MinifyJavaScript(string source)
        {
            UglifyResult result = Uglify.Js(source);
            return result.HasErrors ? source : result.Code;
        }

        public string MinifyStyleSheet(string source)
        {
            UglifyResult result = Uglify.Css(source);
            return result.HasErrors ? source : result.Code;
        }
    }
}
