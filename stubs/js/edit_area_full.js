/* Stand-in for EditArea (edit_area_full.js), the textarea code editor that no package registry
 * serves. host/frontend.sh copies it to ~/TypeLibrary/Editor/EditArea/edit_area_full.js.
 * It offers what SourceCodeEditor.aspx and EditTextFile.aspx use: editAreaLoader.init({id, syntax,
 * font_size, allow_resize, word_wrap, ...}) and getValue(id). The textarea itself
 * stays the editor (so its value is what the form posts): monospaced, with the Tab key inserting a
 * tab, and the syntax name shown above it. */
(function () {
    var settings = {};

    function setup(id) {
        var area = document.getElementById(id);
        var s = settings[id];
        if (!area || !s || area.getAttribute('data-editarea')) return;
        area.setAttribute('data-editarea', '1');
        area.style.fontFamily = 'Consolas, "Courier New", monospace';
        area.style.fontSize = (parseInt(s.font_size, 10) || 10) + 'pt';
        area.style.whiteSpace = s.word_wrap ? 'pre-wrap' : 'pre';
        area.style.overflow = 'auto';
        area.style.resize = s.allow_resize === 'no' ? 'none' : (s.allow_resize || 'both');
        area.style.width = area.style.width || '98%';
        area.spellcheck = false;
        var label = document.createElement('div');
        label.className = 'EditAreaSyntax';
        label.style.font = '8pt Arial, sans-serif';
        label.style.color = '#666';
        label.appendChild(document.createTextNode('Syntax: ' + (s.syntax || 'Basic')));
        area.parentNode.insertBefore(label, area);
        area.addEventListener('keydown', function (e) {
            if (e.keyCode !== 9 || e.shiftKey || e.ctrlKey || e.altKey) return;
            e.preventDefault();
            var start = area.selectionStart, end = area.selectionEnd;
            area.value = area.value.substring(0, start) + '\t' + area.value.substring(end);
            area.selectionStart = area.selectionEnd = start + 1;
        });
    }

    window.editAreaLoader = {
        init: function (options) {
            if (!options || !options.id) return;
            settings[options.id] = options;
            if (document.getElementById(options.id)) setup(options.id);
            else document.addEventListener('DOMContentLoaded', function () { setup(options.id); });
        },
        getValue: function (id) {
            var area = document.getElementById(id);
            return area ? area.value : '';
        }
    };
})();
