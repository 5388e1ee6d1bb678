/* ResizePortlet.js: resizing portlet windows by their corner handle in the page designer's layout modes,
 * and the admin menu's hidden PortletPositionList that the Preview button posts. Its format is
 * SiteAdminMenu.SavePortletPosition's: "Name#Inst~left,top|width,height" with "^" between portlets
 * (numbers in px; an empty width or height is left as it is). Only portlets moved or resized here
 * are listed. */

var portalPositions = portalPositions || {};

/* resizeDrags(event, portletId, contentId, titleId, name, instance): mousedown on the resize handle. */
function resizeDrags(e, portletId, contentId, titleId, name, instance) {
    e = e || window.event;
    var portlet = document.getElementById(portletId), content = document.getElementById(contentId);
    if (!portlet || e.button !== 0) return true;
    if (portalDesign.mode !== 'layouttable' && portalDesign.mode !== 'layoutrandom') return true;
    e.preventDefault();
    var x = e.clientX, y = e.clientY;
    var width = portlet.offsetWidth, height = content ? content.offsetHeight : portlet.offsetHeight;
    function move(m) {
        portlet.style.width = Math.max(60, width + m.clientX - x) + 'px';
        var h = Math.max(20, height + m.clientY - y) + 'px';
        if (content) { content.style.height = h; portlet.style.height = 'auto'; }
        else portlet.style.height = h;
    }
    function up() {
        document.removeEventListener('mousemove', move);
        document.removeEventListener('mouseup', up);
        portalRecordPosition(portlet);
    }
    document.addEventListener('mousemove', move);
    document.addEventListener('mouseup', up);
    return false;
}

function portalPx(value) {
    return /^-?\d+(\.\d+)?px$/.test(value || '') ? String(Math.round(parseFloat(value))) : '';
}

/* Notes a moved or resized portlet and rewrites PortletPositionList. */
function portalRecordPosition(portlet) {
    var key = portalPortletKey(portlet);
    if (!key || key.charAt(key.length - 1) === '#') return;
    portalPositions[key] = portlet;
    portalWritePositions();
}

function portalForgetPosition(key) {
    delete portalPositions[key];
    portalWritePositions();
}

function portalWritePositions() {
    var field = document.getElementById('PortletPositionList');
    if (!field) return;
    var parts = [];
    for (var key in portalPositions) {
        var p = portalPositions[key];
        if (!p.parentNode) continue;
        var content = document.getElementById(p.id + '_ContentPanel');
        var height = portalPx(content && content.style.height) || portalPx(p.style.height);
        parts.push(key + '~' + (portalPx(p.style.left) || '0') + ',' + (portalPx(p.style.top) || '0') +
            '|' + portalPx(p.style.width) + ',' + height);
    }
    field.value = parts.join('^');
}
