/* DragPortlet.js: moving portlet windows by their title bar in the page designer.
 * In the customize and layout-table modes a portlet goes from zone to zone (or from the palette into a
 * zone) and the new order is saved at once (savePortletOrder in PortletList.js). In the free-layout
 * mode (layoutrandom) it moves by an offset from its place, kept as Left/Top in the admin menu's
 * PortletPositionList for the Preview button (portalRecordPosition in ResizePortlet.js). */

var portalDragState = null;

function portalZoneMode() {
    return portalDesign.mode === 'customize' || portalDesign.mode === 'layouttable';
}

/* dragObject(event, portletId, allowInstance, name, instance, hostedFrom): mousedown on a title bar. */
function dragObject(e, portletId, allowInstance, name, instance, hostedFrom) {
    e = e || window.event;
    var portlet = document.getElementById(portletId);
    var free = portalDesign.mode === 'layoutrandom' && hostedFrom === 'page';
    if (!portlet || e.button !== 0 || !(free || portalZoneMode())) return true;
    if (e.target && e.target.tagName === 'A') return true;   // a title link keeps its click
    e.preventDefault();
    portalDragState = {
        portlet: portlet, free: free, fromSite: hostedFrom === 'site', started: false,
        x: e.clientX, y: e.clientY,
        left: parseInt(portlet.style.left, 10) || 0, top: parseInt(portlet.style.top, 10) || 0
    };
    document.addEventListener('mousemove', portalDragMove);
    document.addEventListener('mouseup', portalDragEnd);
    return false;
}

function portalDragStart(s) {
    var p = s.portlet, r = p.getBoundingClientRect();
    s.started = true;
    if (s.free) { p.className += ' PortletMoving'; return; }
    s.style = p.getAttribute('style') || '';
    s.order = portalOrderList();
    s.home = p.parentNode;
    s.next = p.nextSibling;
    s.dx = s.x - r.left;
    s.dy = s.y - r.top;
    s.holder = document.createElement('div');
    s.holder.className = 'PortletPlaceholder';
    s.holder.style.height = Math.max(r.height, 20) + 'px';
    s.holder.style.width = r.width + 'px';
    p.parentNode.insertBefore(s.holder, p);
    p.style.width = r.width + 'px';
    p.style.position = 'fixed';
    p.style.zIndex = 9000;
    p.style.pointerEvents = 'none';
    p.style.opacity = '0.75';
    document.body.appendChild(p);
}

function portalDragMove(e) {
    var s = portalDragState;
    if (!s) return;
    var dx = e.clientX - s.x, dy = e.clientY - s.y;
    if (!s.started) {
        if (Math.abs(dx) + Math.abs(dy) < 5) return;
        portalDragStart(s);
    }
    var p = s.portlet;
    if (s.free) {
        p.style.left = (s.left + dx) + 'px';
        p.style.top = (s.top + dy) + 'px';
        return;
    }
    p.style.left = (e.clientX - s.dx) + 'px';
    p.style.top = (e.clientY - s.dy) + 'px';
    var target = document.elementFromPoint(e.clientX, e.clientY);
    var zone = target && target.closest ? target.closest('#LayoutDIV .DropTD') : null;
    if (!zone && target && target.closest) {
        // below a zone but in its layout cell
        var cell = target.closest('#LayoutDIV td');
        zone = cell ? cell.querySelector('.DropTD') : null;
    }
    if (!zone) return;
    var portlets = portalZonePortlets(zone), before = null;
    for (var i = 0; i < portlets.length; i++) {
        var r = portlets[i].getBoundingClientRect();
        if (e.clientY < r.top + r.height / 2) { before = portlets[i]; break; }
    }
    if (before) zone.insertBefore(s.holder, before);
    else zone.appendChild(s.holder);
}

function portalDragEnd() {
    var s = portalDragState;
    portalDragState = null;
    document.removeEventListener('mousemove', portalDragMove);
    document.removeEventListener('mouseup', portalDragEnd);
    if (!s || !s.started) return;
    var p = s.portlet;
    if (s.free) {
        p.className = p.className.replace(/\s*PortletMoving/g, '');
        portalRecordPosition(p);
        return;
    }
    var intoZone = s.holder.parentNode && /(^|\s)DropTD(\s|$)/.test(s.holder.parentNode.className);
    if (intoZone) s.holder.parentNode.insertBefore(p, s.holder);
    else s.home.insertBefore(p, s.next);
    s.holder.parentNode.removeChild(s.holder);
    p.setAttribute('style', s.style);
    if (portalOrderList() !== s.order) savePortletOrder(s.fromSite);
}

/* cloneObject(event, portletId, allowInstance, name, instance, hostedFrom): double-click on a title bar
 * in the customize or layout-table mode adds another instance of the portlet after it; the server
 * gives it a new instance number from the site's definition of the portlet. */
function cloneObject(e, portletId, allowInstance, name, instance, hostedFrom) {
    var portlet = document.getElementById(portletId);
    if (!portlet || hostedFrom !== 'page' || !portalZoneMode()) return true;
    if (allowInstance === 'single' || allowInstance === 'none') {
        alert('"' + name + '" can be on the page only once.');
        return false;
    }
    if (!confirm('Add another "' + name + '" after this one?')) return false;
    var copy = portlet.cloneNode(true);
    copy.removeAttribute('id');
    for (var c = copy.lastElementChild; c; c = c.previousElementSibling) {
        if (c.tagName === 'SPAN' && c.hasAttribute('portletname')) c.setAttribute('portletname', name + '#');
    }
    portlet.parentNode.insertBefore(copy, portlet.nextSibling);
    savePortletOrder(true);
    return false;
}
