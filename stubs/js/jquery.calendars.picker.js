/* Stand-in for Keith Wood's jQuery Calendars picker (jquery.calendars.picker.js), which no package
 * registry serves. host/frontend.sh copies it to
 * ~/TypeLibrary/JSLibrary/JQuery/Plugin/calendars/jquery.calendars.picker.js.
 * It offers what DateSelect.aspx uses, on an inline <div>: $(div).calendarsPicker() draws a date field
 * (the browser's own <input type="date">); .calendarsPicker('option', {dateFormat: 'yyyy/mm/dd'});
 * .calendarsPicker('setDate', text); .calendarsPicker('getDate') returns [] or [date] where
 * date.formatDate(format) writes it with yyyy, yy, mm, m, dd and d. */
(function ($) {
    function pad(n) { return (n < 10 ? '0' : '') + n; }

    function CDate(y, m, d) {
        this.formatDate = function (format) {
            return String(format || 'mm/dd/yyyy').replace(/yyyy|yy|mm|m|dd|d/g, function (t) {
                switch (t) {
                    case 'yyyy': return String(y);
                    case 'yy': return pad(y % 100);
                    case 'mm': return pad(m);
                    case 'm': return String(m);
                    case 'dd': return pad(d);
                    default: return String(d);
                }
            });
        };
    }

    // Accepts yyyy/mm/dd, yyyy-mm-dd and anything Date can read (for example 12/31/2024).
    function parse(text) {
        var s = $.trim(String(text || ''));
        var m = /^(\d{4})[\/\-.](\d{1,2})[\/\-.](\d{1,2})/.exec(s);
        if (m) return new CDate(+m[1], +m[2], +m[3]);
        var t = s ? new Date(s) : null;
        return t && !isNaN(t.getTime()) ? new CDate(t.getFullYear(), t.getMonth() + 1, t.getDate()) : null;
    }

    $.fn.calendarsPicker = function (command, value) {
        if (command === 'getDate') {
            var d = parse(this.first().find('input.calendars-input').val());
            return d ? [d] : [];
        }
        return this.each(function () {
            var box = $(this), input = box.find('input.calendars-input');
            if (!input.length) {
                input = $('<input type="date" class="calendars-input" />').appendTo(box.addClass('calendars calendars-inline'));
                box.data('calendarsOptions', { dateFormat: 'mm/dd/yyyy' });
            }
            if (command === 'option' && value && typeof value === 'object') {
                $.extend(box.data('calendarsOptions'), value);
            } else if (command === 'setDate') {
                var d = parse(value);
                input.val(d ? d.formatDate('yyyy-mm-dd') : '');
            }
        });
    };
})(jQuery);
