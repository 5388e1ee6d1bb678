/* Stand-in for Flexigrid (flexigrid.js), the jQuery table-grid plug-in that no package registry
 * serves. host/frontend.sh copies it to ~/TypeLibrary/JSLibrary/JQuery/Plugin/flexigrid/flexigrid.js.
 * It offers what PortalPanel's property tables use: $(table).flexigrid({height, width, sortorder, ...})
 * puts the table in a scrolling box of that height, with the grid's class names (flexigrid, bDiv,
 * erow on every other row) for the style sheet. Sorting, paging and remote data are not offered. */
(function ($) {
    $.fn.flexigrid = function (options) {
        var p = $.extend({ height: 200, width: 'auto' }, options);
        return this.each(function () {
            var table = $(this);
            if (table.data('flexigrid')) return;
            table.data('flexigrid', true);
            var grid = $('<div class="flexigrid"></div>');
            var body = $('<div class="bDiv"></div>');
            if (p.height !== 'auto') body.css('height', isNaN(p.height) ? p.height : Math.max(60, p.height) + 'px');
            if (p.width !== 'auto') grid.css('width', isNaN(p.width) ? p.width : p.width + 'px');
            table.before(grid);
            grid.append(body);
            body.append(table);
            table.find('tr').each(function (i) {
                if (i % 2 === 1) $(this).addClass('erow');
            });
        });
    };
})(jQuery);
