/* PortletList.js: the page designer's lists of portlets. Saves the page's portlet order to
 * ~/Component/PortletListService.aspx as OrderList, in PortalPanel.SavePortletLayout's format
 * "zone:Name#Inst~Name#Inst|zone:..." (zones are the layout's drop zones in page order, one layout
 * group each), removes portlets from the page or from the site's portlet list (RemoveList, "|" between
 * names, also kept in the admin menu's hidden RemoveList for the Preview button), and opens and
 * closes the palette's categories. Uses portalDesign and portalQuery from MainScript.js. */

/* A Component page's address through this portal page, which adds PreviewViewConfig, PreviewSiteKey
 * and the other keys of the site and page. */
function portalServiceUrl(component) {
    return window.location.pathname + '?Page=' + encodeURIComponent(portalDesign.page || portalQuery('Page')) +
        '&Target=~/Component/' + component + '&EditAdmin=true&Preview=true';
}

function portalPost(url, body, done) {
    var xhr = new XMLHttpRequest();
    xhr.open('POST', url, true);
    xhr.setRequestHeader('Content-Type', 'application/x-www-form-urlencoded');
    xhr.onload = function () { if (done) done(xhr.status === 200, xhr.responseText); };
    xhr.onerror = function () { if (done) done(false, ''); };
    xhr.send(body);
}

/* The layout's drop zones, in page order: their index is the DefaultLayoutList Index. */
function portalZones() {
    var layout = document.getElementById('LayoutDIV');
    return layout ? layout.querySelectorAll('.DropTD, .DisableTD') : [];
}

/* "Name#Inst" of a portlet window, from its hidden PortLetNameControl. */
function portalPortletKey(portlet) {
    for (var c = portlet.lastElementChild; c; c = c.previousElementSibling) {
        if (c.tagName === 'SPAN' && c.hasAttribute('portletname')) return c.getAttribute('portletname');
    }
    return '';
}

/* The portlet windows placed directly in a zone. */
function portalZonePortlets(zone) {
    var list = [];
    for (var c = zone.firstElementChild; c; c = c.nextElementSibling) {
        if (/(^|\s)PortLetContainer(\s|$)/.test(c.className) && portalPortletKey(c)) list.push(c);
    }
    return list;
}

function portalOrderList() {
    var zones = portalZones(), parts = [];
    for (var i = 0; i < zones.length; i++) {
        var names = [], portlets = portalZonePortlets(zones[i]);
        for (var j = 0; j < portlets.length; j++) names.push(portalPortletKey(portlets[j]));
        parts.push(i + ':' + names.join('~'));
    }
    return parts.join('|');
}

/* Saves the page's portlet order; reload shows the page again (needed after adding a portlet, whose
 * instance number the server gives). */
function savePortletOrder(reload) {
    var order = portalOrderList();
    if (!order) return;
    portalPost(portalServiceUrl('PortletListService.aspx'), 'OrderList=' + encodeURIComponent(order), function (ok) {
        if (!ok) alert('The page layout could not be saved.');
        else if (reload) window.location.reload();
    });
}

/* RemovePortletFromSite(portletId, name, hostedFrom): the window's delete button. A portlet of the page
 * (hostedFrom "page") leaves the page; one of the palette ("site") leaves the site's portlet list. */
function RemovePortletFromSite(portletId, name, hostedFrom) {
    var portlet = document.getElementById(portletId);
    if (hostedFrom === 'site') {
        if (!confirm('Delete the portlet "' + name + '" from the site\'s portlet list?')) return false;
        if (portlet) portlet.parentNode.removeChild(portlet);
        var field = document.getElementById('RemoveList');
        if (field && ('|' + field.value + '|').indexOf('|' + name + '|') === -1) field.value += (field.value ? '|' : '') + name;
        portalPost(portalServiceUrl('PortletListService.aspx'), 'RemoveList=' + encodeURIComponent(name), function (ok) {
            if (!ok) alert('The portlet could not be deleted.');
        });
    } else {
        if (!confirm('Remove "' + name + '" from this page?')) return false;
        if (portlet) {
            portlet.parentNode.removeChild(portlet);
            if (typeof portalForgetPosition === 'function') portalForgetPosition(portalPortletKey(portlet));
        }
        savePortletOrder(false);
    }
    return false;
}

/* expandCollapseList(contentId, keyword): a palette category's heading. Opens its list and closes the
 * others; after a search (keyword) every list stays open and the heading only folds its own. */
function expandCollapseList(contentId, keyword) {
    var content = document.getElementById(contentId);
    if (!content) return false;
    var open = content.style.display === 'none';
    var heads = document.querySelectorAll('[listcontentid]');
    for (var i = 0; i < heads.length; i++) {
        var id = heads[i].getAttribute('listcontentid');
        if (id === contentId) {
            heads[i].className = open ? 'xpanelSelected' : 'xpanel';
        } else if (!keyword) {
            var other = document.getElementById(id);
            if (other) other.style.display = 'none';
            heads[i].className = 'xpanel';
        }
    }
    content.style.display = open ? '' : 'none';
    return false;
}
