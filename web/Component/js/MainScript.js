/* MainScript.js: the portal's shared client functions, called from the HTML that the server writes.
 * Dialogs (openDialogue, openFrameDialogue, openModalDialogue) and the editor (openEditor, saveEditor,
 * closeEditor) are boxes with an iframe in the top portal window; the editor's iframe is the page's
 * Editorframe, so the editor pages find their source field through getIFrameDocument() or
 * window.parent. Also: portlet window buttons, the property pane, the admin panel's design mode and
 * tabs, the tree context-menu commands, the file/page pickers and the compile check of EditTextFile.
 * It needs no other script when it loads (EditorPage.cs puts it before jQuery) and may load twice. */

var PortalAppRoot = (function () {
    var script = document.currentScript;
    var src = script ? script.src : '';
    var i = src.search(/Component\/js\/MainScript\.js/i);
    return i >= 0 ? src.substring(0, i).replace(/^[a-z]+:\/\/[^\/]+/i, '') : '/';
})();

/* "~/x" is the application's x; the result is absolute, read against this document. */
function portalUrl(url) {
    url = String(url || '');
    if (url === '') return '';
    if (url.charAt(0) === '~') url = PortalAppRoot + url.replace(/^~\/?/, '');
    try { return new URL(url, document.baseURI).href; } catch (e) { return url; }
}

/* The top-most window of this origin that has this script: it shows the dialogs. */
function portalHost() {
    var w = window;
    try {
        while (w.parent !== w && typeof w.parent.openFrameDialogue === 'function') w = w.parent;
    } catch (e) { }
    return w;
}

/* The query value of name in this page's address. */
function portalQuery(name, search) {
    var m = new RegExp('[?&]' + name + '=([^&#]*)', 'i').exec(search === undefined ? window.location.search : search);
    return m ? decodeURIComponent(m[1].replace(/\+/g, ' ')) : '';
}

/* ---------- dialogs ---------- */

var portalDialogZ = 10000;

function portalSize(value, fallback) {
    value = String(value === undefined || value === null ? '' : value).replace(/^\s+|\s+$/g, '');
    if (value === '') return fallback;
    return /^\d+$/.test(value) ? value + 'px' : value;
}

/* Builds (or, given box, shows again) a dialog box around an iframe in this window's document. */
function portalDialog(title, url, width, height, modal, frame) {
    var d = document, box = frame && frame.portalDialogBox;
    if (!box) {
        box = d.createElement('div');
        box.className = 'PortalDialog';
        box.style.cssText = 'position:fixed;left:50%;top:50%;transform:translate(-50%,-50%);display:flex;' +
            'flex-direction:column;background:#fff;border:1px solid #336699;box-shadow:0 4px 16px rgba(0,0,0,.35);';
        var bar = d.createElement('div');
        bar.className = 'PortalDialogTitle';
        bar.style.cssText = 'flex:none;padding:3px 6px;background:#336699;color:#fff;font:bold 9pt Arial,sans-serif;cursor:default;';
        var close = d.createElement('a');
        close.href = 'javascript:void(0);';
        close.title = 'Close';
        close.innerHTML = '&times;';
        close.style.cssText = 'float:right;color:#fff;text-decoration:none;font-size:12pt;line-height:10pt;';
        close.onclick = function () { portalCloseDialog(box); return false; };
        var text = d.createElement('span');
        bar.appendChild(close);
        bar.appendChild(text);
        box.appendChild(bar);
        box.portalKeep = !!frame;   // a page's own frame (Editorframe, PropertyContainer) is hidden, not removed
        frame = frame || d.createElement('iframe');
        frame.setAttribute('frameborder', '0');
        box.appendChild(frame);
        box.portalFrame = frame;
        box.portalTitle = text;
        frame.portalDialogBox = box;
        d.body.appendChild(box);
    }
    frame = box.portalFrame;
    frame.style.cssText = 'flex:auto;width:100%;height:100%;border:0;display:block;';
    box.portalTitle.textContent = title || '';
    box.style.width = portalSize(width, '80%');
    box.style.height = portalSize(height, '80%');
    box.style.zIndex = ++portalDialogZ;
    if (modal && !box.portalOverlay) {
        var overlay = d.createElement('div');
        overlay.className = 'PortalDialogOverlay';
        overlay.style.cssText = 'position:fixed;left:0;top:0;right:0;bottom:0;background:rgba(0,0,0,.3);';
        d.body.insertBefore(overlay, box);
        box.portalOverlay = overlay;
    }
    if (box.portalOverlay) {
        box.portalOverlay.style.zIndex = box.style.zIndex - 1;
        box.portalOverlay.style.display = 'block';
    }
    if (url) frame.src = url;
    box.style.display = 'flex';
    return box;
}

/* Hides a box around a page's own frame (Editorframe stays for the next openEditor); removes any other. */
function portalCloseDialog(box) {
    if (!box) return;
    if (box.portalOverlay) box.portalOverlay.style.display = 'none';
    if (box.portalKeep) {
        box.style.display = 'none';
    } else if (box.parentNode) {
        if (box.portalOverlay && box.portalOverlay.parentNode) box.portalOverlay.parentNode.removeChild(box.portalOverlay);
        box.parentNode.removeChild(box);
    }
}

/* openFrameDialogue(title, url, width, height): a dialog showing url; width/height as '75%', '380' or ''. */
function openFrameDialogue(title, url, width, height) {
    url = portalUrl(url);
    var host = portalHost();
    if (host !== window) return host.openFrameDialogue(title, url, width, height);
    portalDialog(title, url, width, height, false);
    return false;
}

/* openDialogue(title, url): a dialog of the default size. */
function openDialogue(title, url) {
    return openFrameDialogue(title, url, '', '');
}

/* openModalDialogue(title, url, width, height): a dialog over a shade that blocks the page. */
function openModalDialogue(title, url, width, height) {
    url = portalUrl(url);
    var host = portalHost();
    if (host !== window) return host.openModalDialogue(title, url, width, height);
    portalDialog(title, url, width, height, true);
    return false;
}

/* The server still writes window.showModalDialog (a portlet's icon view); browsers dropped it. */
if (typeof window.showModalDialog !== 'function') {
    window.showModalDialog = function (url, args, features) {
        var w = /dialogWidth\s*[:=]\s*(\d+)/i.exec(features || ''), h = /dialogHeight\s*[:=]\s*(\d+)/i.exec(features || '');
        openModalDialogue('', url, w ? w[1] : '', h ? h[1] : '');
    };
}

/* ---------- the editor ---------- */

/* openEditor(url, title): shows url in the Editorframe, in a box over the page. An empty url shows the
 * frame as it is (a link with target="Editorframe" loads it). Returns false, so "return openEditor(...)"
 * keeps a link from following its href. */
function openEditor(url, title) {
    url = portalUrl(url);
    var host = portalHost();
    if (host !== window) return host.openEditor(url, title);
    var frame = document.getElementById('Editorframe');
    if (!frame) {
        frame = document.createElement('iframe');
        frame.id = frame.name = 'Editorframe';
    }
    if (!frame.portalDialogBox && window.MutationObserver) {
        // Some editor pages close themselves by hiding Editorframe (DatePicker, RoleSelectEditor).
        new MutationObserver(function () {
            if (frame.style.display === 'none' && frame.portalDialogBox) portalCloseDialog(frame.portalDialogBox);
        }).observe(frame, { attributes: true, attributeFilter: ['style'] });
    }
    portalDialog(title || 'Editor', url, '85%', '85%', false, frame);
    return false;
}

/* closeEditor(url): closes the dialog this page is shown in (else the editor); a non-empty url then
 * loads the portal page. */
function closeEditor(url) {
    var host = portalHost();
    if (host !== window) {
        var w = window;
        while (w.parent !== host) w = w.parent;
        return host.portalCloseFrame(w.frameElement, portalUrl(url));
    }
    return portalCloseFrame(null, portalUrl(url));
}

function portalCloseFrame(frame, url) {
    var box = frame && frame.portalDialogBox;
    if (!box) {
        var editor = document.getElementById('Editorframe');
        box = editor && editor.portalDialogBox;
    }
    portalCloseDialog(box);
    if (url) window.location.href = url;
    return false;
}

/* saveEditor(value): the editor pages' OK. Saves value through the page's PostProtletProperty
 * (EditorPage.cs's POST to PortletPropertyService.aspx) when it has one, then closes the editor once
 * the POST has gone. */
function saveEditor(value) {
    var $ = window.jQuery;
    if (typeof window.PostProtletProperty === 'function') {
        try { window.PostProtletProperty(value); } catch (e) { }
    }
    if ($ && $.active > 0) {
        var done = false;
        var finish = function () { if (!done) { done = true; closeEditor(''); } };
        $(document).one('ajaxStop', finish);
        setTimeout(finish, 10000);
    } else {
        closeEditor('');
    }
    return false;
}

/* getIFrameDocument(name): the document of the iframe with that id or name, looked for in this
 * window and then in each window above it. */
function getIFrameDocument(name) {
    var w = window;
    for (;;) {
        try {
            var f = w.document.getElementById(name) || w.document.getElementsByName(name)[0];
            if (f && f.tagName === 'IFRAME') return f.contentDocument || f.contentWindow.document;
        } catch (e) { }
        if (w.parent === w) break;
        w = w.parent;
    }
    return null;
}

/* ---------- portlet windows ---------- */

/* minPortlet(portletId, contentId, titleId, maxImgId): folds the portlet to its title bar and back. */
function minPortlet(portletId, contentId, titleId, maxImgId) {
    var content = document.getElementById(contentId);
    if (!content) return false;
    var folded = content.style.display !== 'none';
    content.style.display = folded ? 'none' : '';
    var portlet = document.getElementById(portletId);
    if (portlet) {
        if (folded) { portlet.portalHeight = portlet.style.height; portlet.style.height = 'auto'; }
        else if (portlet.portalHeight !== undefined) portlet.style.height = portlet.portalHeight;
    }
    return false;
}

/* popContextMenu(menuId): shows or hides the portlet's menu (the server may give no id: then nothing). */
function popContextMenu(menuId) {
    var menu = menuId ? document.getElementById(menuId) : null;
    if (menu) menu.style.display = menu.style.display === 'none' ? 'block' : 'none';
    return false;
}

/* RemoveControlValue(controlId): empties a property field (the file/page pickers' remove button). */
function RemoveControlValue(controlId) {
    var field = document.getElementById(controlId);
    if (field) field.value = '';
    return false;
}

/* The design functions live in DragPortlet.js and ResizePortlet.js, loaded only for the admin; the
 * public page keeps the same title-bar attributes, so these do nothing there. */
if (typeof window.dragObject !== 'function') window.dragObject = function () { return true; };
if (typeof window.cloneObject !== 'function') window.cloneObject = function () { return true; };
if (typeof window.resizeDrags !== 'function') window.resizeDrags = function () { return true; };

/* DisplayPortletProperty(name, instance): loads the portlet's property editor (EditPortlet.aspx) into
 * the admin panel's PropertyContainer; name '_new' makes a new portlet. Where the panel is hidden (the
 * free-layout mode) that frame is shown in a box; without it the editor opens in the Editorframe. */
function DisplayPortletProperty(name, instance) {
    var frame = null, w = window;
    for (;;) {
        try { frame = w.document.getElementById('PropertyContainer'); } catch (e) { frame = null; }
        if (frame) break;
        if (w.parent === w) break;
        w = w.parent;
    }
    var base = frame ? frame.getAttribute('src') || '' : '';
    if (!base) {
        base = window.location.pathname + '?Page=' + encodeURIComponent(portalDesign.page || portalQuery('Page')) +
            '&EditAdmin=true&Target=~/Component/EditPortlet.aspx&Preview=true';
    }
    base = base.replace(/&(PortletName|Instance)=[^&]*/gi, '');
    var url = base + '&PortletName=' + encodeURIComponent(name) + '&Instance=' + encodeURIComponent(instance || '');
    if (frame && (frame.offsetWidth < 50 || frame.offsetHeight < 50) && typeof w.portalDialog === 'function') {
        w.portalDialog('Portlet properties', portalUrl(url), '40%', '85%', false, frame);
    } else if (frame) {
        frame.setAttribute('src', url);
    } else {
        openEditor(url, 'Portlet properties');
    }
    return false;
}

/* ---------- admin panel ---------- */

var portalDesign = portalDesign || { page: '', mode: '' };

function portalJQueryUiCss() {
    var href = PortalAppRoot + 'TypeLibrary/JSLibrary/JQuery/css/base/jquery-ui.min.css';
    var links = document.getElementsByTagName('link');
    for (var i = 0; i < links.length; i++) if (links[i].getAttribute('href') === href) return;
    var link = document.createElement('link');
    link.rel = 'stylesheet';
    link.type = 'text/css';
    link.href = href;
    (document.head || document.documentElement).appendChild(link);
}

/* Turns each .tabs-container (a list of links to the panels that follow it) into tabs, once. */
function portalTabs() {
    var $ = window.jQuery;
    if (!$ || !$.fn.tabs) return;
    portalJQueryUiCss();
    $('.tabs-container').each(function () {
        if (!$(this).data('ui-tabs')) $(this).tabs();
    });
}

/* SetDesignMode(page, mode): called on each admin page; mode is the edit mode (customize, layouttable,
 * layoutrandom, normal or ''). Sets up the tabs and the side panels' folding bars. */
function SetDesignMode(page, mode) {
    portalDesign.page = page || '';
    portalDesign.mode = mode || '';
    document.documentElement.className += ' PortalDesign-' + (mode || 'none');
    portalTabs();
    portalFoldBar('ToggelLefPane', 'portletlistManager_Panel');
    portalFoldBar('hideRightPanel', 'RightZone');
    return false;
}

function portalFoldBar(barId, panelId) {
    var bar = document.getElementById(barId), panel = document.getElementById(panelId);
    if (!bar || !panel || bar.portalFold) return;
    bar.portalFold = true;
    bar.className += ' FoldBar';
    bar.title = 'Show or hide the panel';
    bar.onclick = function () { panel.style.display = panel.style.display === 'none' ? '' : 'none'; };
}

/* ChooseTab(index): opens the admin panel's tab with that index (0 pages, 1 layouts, 2 users, 3 sites). */
function ChooseTab(index) {
    var $ = window.jQuery;
    portalTabs();
    if ($ && $.fn.tabs) $('#AdminTabs').tabs('option', 'active', parseInt(index, 10) || 0);
    return false;
}

/* ---------- tree context-menu commands ---------- */

/* The value of the tree node that the context menu menuId was opened on. */
function portalMenuNode(menuId) {
    var menu = document.getElementById(menuId);
    return menu ? menu.getAttribute('data-node-value') || '' : '';
}

/* Calls a tree service (PageTreeService, TemplateTreeService, SiteListService) through this portal
 * page, which adds the site's keys, and goes to the address it answers (or reloads). */
function portalTreeService(service, action, name, question) {
    if (!name) { alert('Right-click an item first.'); return false; }
    if (question && !confirm(question)) return false;
    var mode = portalDesign.mode || portalQuery('EditMode') || portalQuery('action');
    var url = window.location.pathname + '?Page=' + encodeURIComponent(portalDesign.page || portalQuery('Page')) +
        '&Target=~/Component/' + service + '&Mode=xml&EditAdmin=true&Preview=true' +
        '&EditMode=' + encodeURIComponent(mode) + '&action=' + encodeURIComponent(mode) +
        '&ActionMode=' + action + '&PageName=' + encodeURIComponent(name);
    var xhr = new XMLHttpRequest();
    xhr.open('GET', url, true);
    xhr.onload = function () {
        var m = /<div>(?:<!\[CDATA\[)?([\s\S]*?)(?:\]\]>)?<\/div>/.exec(xhr.responseText || '');
        var answer = m ? m[1] : '';
        if (xhr.status !== 200) alert('The server could not ' + action + ' "' + name + '" (' + xhr.status + ').');
        else if (action === 'copy') window.status = 'Copied: ' + answer;
        else if (answer) window.top.location.href = answer;
        else alert('The server could not ' + action + ' "' + name + '".');
    };
    xhr.send();
    return false;
}

/* Page names are plain names; SiteFileBrowser wires the page commands to file paths, which no page has. */
function portalPageName(menuId) {
    var name = portalMenuNode(menuId);
    return name.indexOf('/') === -1 ? name : '';
}

function PageCopyCommand(menuId) { return portalTreeService('PageTreeService.aspx', 'copy', portalPageName(menuId)); }
function PagePasteCommand(menuId) { return portalTreeService('PageTreeService.aspx', 'paste', portalPageName(menuId)); }
function PageDeleteCommand(menuId) {
    var name = portalPageName(menuId);
    return portalTreeService('PageTreeService.aspx', 'delete', name, 'Mark page "' + name + '" as deleted?');
}
function PageRevertCommand(menuId) {
    var name = portalPageName(menuId);
    return portalTreeService('PageTreeService.aspx', 'revert', name, 'Put back the published version of page "' + name + '"?');
}

function TemplateCopyCommand(menuId) { return portalTreeService('TemplateTreeService.aspx', 'copy', portalMenuNode(menuId)); }
function TemplatePasteCommand(menuId) { return portalTreeService('TemplateTreeService.aspx', 'paste', portalMenuNode(menuId)); }
function TemplateDeleteCommand(menuId) {
    var name = portalMenuNode(menuId);
    return portalTreeService('TemplateTreeService.aspx', 'delete', name, 'Mark layout "' + name + '" as deleted?');
}

function SiteCopyCommand(menuId) { return portalTreeService('SiteListService.aspx', 'copy', portalMenuNode(menuId)); }
function SitePasteCommand(menuId) { return portalTreeService('SiteListService.aspx', 'paste', portalMenuNode(menuId)); }
function SiteDeleteCommand(menuId) {
    var name = portalMenuNode(menuId);
    return portalTreeService('SiteListService.aspx', 'delete', name, 'Mark site "' + name + '" as deleted?');
}

/* The trees' rename check (elem is the renamed node's <li>): a name must not be empty. The tree's own
 * Save button sends the new names. */
function portalRenameCheck(elem) {
    var link = elem && elem.getElementsByTagName('a')[0];
    return !!(link && link.textContent.replace(/\s+/g, ''));
}
function PageEditCommand(elem) { return portalRenameCheck(elem); }
function TemplateEditCommand(elem) { return portalRenameCheck(elem); }
function SiteEditCommand(elem) { return portalRenameCheck(elem); }

/* ---------- pickers ---------- */

/* The value of the tree node double-clicked (else of the selected one), also kept in the hidden field. */
function portalPickedValue(fieldId) {
    var li = window.event && window.event.target;
    while (li && !(li.nodeType === 1 && li.tagName === 'LI' && li.hasAttribute('data-value'))) li = li.parentNode;
    if (!li) {
        var selected = document.querySelector('[data-astree] a.ast-selected');
        li = selected ? selected.parentNode : null;
    }
    var value = li && li.getAttribute('data-value');
    var field = document.getElementById(fieldId);
    if (value === null || value === undefined) return field ? field.value : '';
    if (field) field.value = value;
    return value;
}

/* Hands the picked value to the property field that opened the picker (sourceObj, set by
 * EditorPage.cs), saves it with PostProtletProperty when the page has it, and closes the picker. */
function portalPick(value) {
    var source = window.sourceObj;
    if (!source) return false;
    if ('value' in source) source.value = value;
    else source.innerHTML = value;
    try {
        var e = source.ownerDocument.createEvent('HTMLEvents');
        e.initEvent('change', true, false);
        source.dispatchEvent(e);
    } catch (x) { }
    return saveEditor(value);
}

/* saveFileBrowser(): a file or folder double-clicked in SiteFileBrowser. */
function saveFileBrowser() {
    return portalPick(portalPickedValue('currentFileSelectValue'));
}

/* savePageBrowser(): a page (or layout) double-clicked in SitePageBrowser or SiteLayoutBrowser. */
function savePageBrowser() {
    return portalPick(portalPickedValue('currentPageSelectValue'));
}

/* ---------- EditTextFile ---------- */

/* compileSourceCode(): the Save button of a .cs file. Compiles the text through the portal page's
 * Mode=compilecode first; lists the errors in CompileErrorList, or, when there are none, lets Save go on. */
function compileSourceCode() {
    if (compileSourceCode.passed) { compileSourceCode.passed = false; return true; }
    var button = window.event && window.event.target;
    var code = window.editAreaLoader ? editAreaLoader.getValue('richeditor') : document.getElementById('richeditor').value;
    var list = document.getElementById('CompileErrorList');
    var page = portalHost().location.pathname;
    if (/\.aspx$/i.test(page)) page = PortalAppRoot + (portalQuery('SiteName') || 'Default');
    if (list) list.innerHTML = 'Compiling...';
    var xhr = new XMLHttpRequest();
    xhr.open('POST', page + '?Mode=compilecode', true);
    xhr.setRequestHeader('Content-Type', 'application/x-www-form-urlencoded');
    xhr.onload = function () {
        var text = (xhr.responseText || '').replace(/^\s+|\s+$/g, '');
        if (xhr.status === 200 && text === '') {
            if (list) list.innerHTML = '';
            compileSourceCode.passed = true;
            if (button && button.click) button.click();
        } else if (list) {
            if (/^<tr/i.test(text)) list.innerHTML = '<table class="CompileErrors"><tr><th>File</th><th>Line</th><th>Error</th></tr>' + text + '</table>';
            else list.textContent = text || ('Compile request failed (' + xhr.status + ')');
        }
    };
    xhr.send('sourceCode=' + encodeURIComponent(code));
    return false;
}

/* Generic set-up, once: tabs (NuGetAdmin's and the admin panel's). */
if (!window.portalMainScriptReady) {
    window.portalMainScriptReady = true;
    document.addEventListener('DOMContentLoaded', function () { portalTabs(); });
}
