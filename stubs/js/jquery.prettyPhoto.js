/* Stand-in for prettyPhoto (jquery.prettyPhoto.js), the jQuery lightbox plug-in that no package
 * registry serves. host/frontend.sh copies it to
 * ~/TypeLibrary/JSLibrary/JQuery/plugin/prettyPhoto/js/jquery.prettyPhoto.js (EditorPage.cs names a
 * lower-case "plugin" folder). No page script calls it yet; it offers the plug-in's entry points:
 * $(links).prettyPhoto() shows a link's target (an image, or any page in a frame) in an overlay on
 * click, and $.prettyPhoto.open(url, title) / $.prettyPhoto.close() do so directly. */
(function ($) {
    var overlay = null;

    function close() {
        if (overlay) { overlay.remove(); overlay = null; }
    }

    function open(url, title) {
        close();
        var image = /\.(gif|png|jpe?g|bmp|svg|webp)(\?|$)/i.test(url);
        overlay = $('<div class="pp_overlay"></div>').css({
            position: 'fixed', left: 0, top: 0, right: 0, bottom: 0, zIndex: 20000,
            background: 'rgba(0,0,0,0.6)', textAlign: 'center'
        });
        var box = $('<div class="pp_content"></div>').css({
            display: 'inline-block', marginTop: '5%', background: '#fff', padding: '8px', maxWidth: '90%'
        }).appendTo(overlay);
        if (image) $('<img alt="" />').attr('src', url).css({ maxWidth: '100%', maxHeight: '75vh' }).appendTo(box);
        else $('<iframe frameborder="0"></iframe>').attr('src', url).css({ width: '80vw', height: '75vh' }).appendTo(box);
        $('<div class="pp_description"></div>').text(title || '').appendTo(box);
        overlay.on('click', function (e) { if (e.target === overlay[0]) close(); });
        overlay.appendTo(document.body);
    }

    $.prettyPhoto = { open: open, close: close };

    $.fn.prettyPhoto = function () {
        return this.on('click', function (e) {
            e.preventDefault();
            open($(this).attr('href'), $(this).attr('title'));
        });
    };
})(jQuery);
