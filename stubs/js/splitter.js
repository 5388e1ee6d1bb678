/* Stand-in for the $.fn.splitter entry point of Dave Methvin's jQuery Splitter (splitter.js), which no
 * package registry serves. host/frontend.sh appends it to the npm package jquery.splitter (whose entry
 * point is $.fn.split) and writes both to ~/TypeLibrary/JSLibrary/JQuery/Plugin/splitter/splitter.js.
 * $(el).splitter({type: 'h'|'v', sizeTop, sizeLeft, minTop, minLeft}) splits el's two children with a
 * movable bar: 'h' puts them one above the other, 'v' side by side. It also links the package's
 * jquery.splitter.css from the same folder. */
(function ($) {
    if (!$ || !$.fn.split) return;
    var script = document.currentScript;
    if (script && script.src) {
        var href = script.src.replace(/[^\/]*$/, 'jquery.splitter.css');
        if (!$('link[href="' + href + '"]').length) $('<link rel="stylesheet" type="text/css" />').attr('href', href).appendTo('head');
    }
    $.fn.splitter = function (options) {
        var o = options || {};
        var vertical = String(o.type || 'v').charAt(0).toLowerCase() === 'v';
        var size = vertical ? o.sizeLeft : o.sizeTop;
        return this.each(function () {
            var el = $(this);
            if (el.children().not('script,style,link').length < 2) return;
            if (el.height() < 50) el.height(o.height || 500);
            el.split({
                orientation: vertical ? 'vertical' : 'horizontal',
                limit: (vertical ? o.minLeft : o.minTop) || 30,
                position: typeof size === 'number' ? size : '50%'
            });
        });
    };
})(window.jQuery);
