// Stand-in for the Geekees ASTreeView control (Geekees.Common.Controls), written for this project
// because no package registry serves the original. It offers only what the project's callers use.
// The tree renders as nested <ul>/<li> with links, icons and checkboxes. It is kept in control state,
// so it survives postback. The client posts its changes back: checkboxes as ordinary inputs, and
// selection, renames and drag/drop/delete moves in one hidden field named after the control's UniqueID.
// LoadPostData applies them to RootNode before the page's click handlers run.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Geekees.Common.Controls
{
    public enum ASTreeViewCheckboxState { Unchecked = 0, Checked = 1, HalfChecked = 2 }

    [Serializable]
    public class ASTreeViewNode
    {
        private readonly List<ASTreeViewNode> childNodes = new List<ASTreeViewNode>();
        private readonly List<KeyValuePair<string, string>> additionalAttributes = new List<KeyValuePair<string, string>>();

        public ASTreeViewNode(string text, string value)
        {
            NodeText = text;
            NodeValue = value;
            EnableCheckbox = EnableDragDrop = EnableSelection = EnableDeleteContextMenu = EnableChildren = true;
        }

        public string NodeText { get; set; }
        public string NodeValue { get; set; }
        public string NodeIcon { get; set; }
        public string Tooltip { get; set; }
        public bool Selected { get; set; }
        public bool EnableCheckbox { get; set; }
        public bool EnableDragDrop { get; set; }
        public bool EnableSelection { get; set; }
        public bool EnableDeleteContextMenu { get; set; }
        public bool EnableChildren { get; set; }
        public ASTreeViewCheckboxState CheckedState { get; set; }
        public ASTreeViewNode ParentNode { get; internal set; }
        public List<ASTreeViewNode> ChildNodes { get { return childNodes; } }
        public List<KeyValuePair<string, string>> AdditionalAttributes { get { return additionalAttributes; } }

        public ASTreeViewNode AppendChild(ASTreeViewNode node)
        {
            if (node == null) return null;
            if (node.ParentNode != null) node.ParentNode.Remove(node);
            node.ParentNode = this;
            childNodes.Add(node);
            return node;
        }

        public ASTreeViewNode Remove(ASTreeViewNode node)
        {
            if (node != null && childNodes.Remove(node)) node.ParentNode = null;
            return node;
        }
    }

    [Serializable]
    public class ASTreeViewLinkNode : ASTreeViewNode
    {
        public ASTreeViewLinkNode(string text, string value) : base(text, value) { }
        public string NavigateUrl { get; set; }
        public string Target { get; set; }
    }

    [Serializable]
    public class ASContextMenuItem
    {
        public ASContextMenuItem() { }
        public ASContextMenuItem(string text, string onClickScript, string commandName)
        {
            Text = text; OnClickScript = onClickScript; CommandName = commandName;
        }
        public string Text { get; set; }
        public string OnClickScript { get; set; }
        public string CommandName { get; set; }
    }

    [Serializable]
    public class ASContextMenu
    {
        private readonly List<ASContextMenuItem> menuItems = new List<ASContextMenuItem>();
        public List<ASContextMenuItem> MenuItems { get { return menuItems; } }
    }

    public class ASTreeView : WebControl, IPostBackDataHandler
    {
        public delegate void ASTreeNodeHandlerDelegate(ASTreeViewNode node);

        private ASTreeViewNode rootNode = NewRoot();
        private ASContextMenu contextMenu = new ASContextMenu();

        public ASTreeView() : base(HtmlTextWriterTag.Div)
        {
            EnableDragDrop = true;
            EnableDeleteContextMenu = true;
        }

        public ASTreeViewNode RootNode { get { return rootNode; } }
        public ASContextMenu ContextMenu { get { return contextMenu; } }
        public string ContextMenuClientID { get { return ClientID + "_menu"; } }
        /// <summary>Client script run after an inline rename, with <c>elem</c> (the node's &lt;li&gt;) in scope;
        /// returning false undoes the rename. Double-click renaming is on only while this is set.</summary>
        public string OnNodeEditedScript { get; set; }
        public bool EnableCheckbox { get; set; }
        public bool EnableDragDrop { get; set; }
        public bool EnableDeleteContextMenu { get; set; }

        private static ASTreeViewNode NewRoot() { return new ASTreeViewNode("Root", "Root"); }

        public void TraverseTreeNode(ASTreeViewNode start, ASTreeNodeHandlerDelegate handler)
        {
            if (start == null || handler == null) return;
            handler(start);
            foreach (ASTreeViewNode child in new List<ASTreeViewNode>(start.ChildNodes))
                TraverseTreeNode(child, handler);
        }

        public ASTreeViewNode GetSelectedNode()
        {
            ASTreeViewNode found = null;
            TraverseTreeNode(rootNode, delegate(ASTreeViewNode n) { if (found == null && n != rootNode && n.Selected) found = n; });
            return found;
        }

        // Pre-order list, root first: a node's index is its id on the client.
        private List<ASTreeViewNode> Flatten()
        {
            List<ASTreeViewNode> list = new List<ASTreeViewNode>();
            TraverseTreeNode(rootNode, delegate(ASTreeViewNode n) { list.Add(n); });
            return list;
        }

        // ---- state kept across postbacks (control state, so EnableViewState=false cannot lose it) ----

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            if (Page != null) Page.RegisterRequiresControlState(this);
        }

        protected override object SaveControlState()
        {
            List<string> menu = new List<string>();
            foreach (ASContextMenuItem i in contextMenu.MenuItems)
            { menu.Add(i.Text); menu.Add(i.OnClickScript); menu.Add(i.CommandName); }
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms, Encoding.UTF8);
            WriteNode(w, rootNode);
            w.Flush();
            return new object[] { base.SaveControlState(), Convert.ToBase64String(ms.ToArray()), menu.ToArray(),
                OnNodeEditedScript, EnableCheckbox, EnableDragDrop, EnableDeleteContextMenu };
        }

        protected override void LoadControlState(object savedState)
        {
            object[] s = savedState as object[];
            if (s == null || s.Length < 7) { base.LoadControlState(savedState); return; }
            base.LoadControlState(s[0]);
            BinaryReader r = new BinaryReader(new MemoryStream(Convert.FromBase64String((string)s[1])), Encoding.UTF8);
            rootNode = ReadNode(r);
            contextMenu = new ASContextMenu();
            string[] menu = (string[])s[2];
            for (int i = 0; i + 2 < menu.Length; i += 3)
                contextMenu.MenuItems.Add(new ASContextMenuItem(menu[i], menu[i + 1], menu[i + 2]));
            OnNodeEditedScript = (string)s[3];
            EnableCheckbox = (bool)s[4];
            EnableDragDrop = (bool)s[5];
            EnableDeleteContextMenu = (bool)s[6];
        }

        private static void WriteString(BinaryWriter w, string s) { w.Write(s != null); if (s != null) w.Write(s); }
        private static string ReadString(BinaryReader r) { return r.ReadBoolean() ? r.ReadString() : null; }

        private static void WriteNode(BinaryWriter w, ASTreeViewNode n)
        {
            ASTreeViewLinkNode link = n as ASTreeViewLinkNode;
            w.Write(link != null);
            WriteString(w, n.NodeText); WriteString(w, n.NodeValue); WriteString(w, n.NodeIcon); WriteString(w, n.Tooltip);
            if (link != null) { WriteString(w, link.NavigateUrl); WriteString(w, link.Target); }
            w.Write((int)n.CheckedState);
            w.Write((n.Selected ? 1 : 0) | (n.EnableCheckbox ? 2 : 0) | (n.EnableDragDrop ? 4 : 0)
                | (n.EnableSelection ? 8 : 0) | (n.EnableDeleteContextMenu ? 16 : 0) | (n.EnableChildren ? 32 : 0));
            w.Write(n.AdditionalAttributes.Count);
            foreach (KeyValuePair<string, string> kv in n.AdditionalAttributes) { WriteString(w, kv.Key); WriteString(w, kv.Value); }
            w.Write(n.ChildNodes.Count);
            foreach (ASTreeViewNode c in n.ChildNodes) WriteNode(w, c);
        }

        private static ASTreeViewNode ReadNode(BinaryReader r)
        {
            bool isLink = r.ReadBoolean();
            string text = ReadString(r), value = ReadString(r);
            ASTreeViewNode n = isLink ? new ASTreeViewLinkNode(text, value) : new ASTreeViewNode(text, value);
            n.NodeIcon = ReadString(r); n.Tooltip = ReadString(r);
            if (isLink) { ((ASTreeViewLinkNode)n).NavigateUrl = ReadString(r); ((ASTreeViewLinkNode)n).Target = ReadString(r); }
            n.CheckedState = (ASTreeViewCheckboxState)r.ReadInt32();
            int f = r.ReadInt32();
            n.Selected = (f & 1) != 0; n.EnableCheckbox = (f & 2) != 0; n.EnableDragDrop = (f & 4) != 0;
            n.EnableSelection = (f & 8) != 0; n.EnableDeleteContextMenu = (f & 16) != 0; n.EnableChildren = (f & 32) != 0;
            for (int i = r.ReadInt32(); i > 0; i--)
                n.AdditionalAttributes.Add(new KeyValuePair<string, string>(ReadString(r), ReadString(r)));
            for (int i = r.ReadInt32(); i > 0; i--) n.AppendChild(ReadNode(r));
            return n;
        }

        // ---- postback: "s=<selected id>&t=<id>:<uri-encoded text>,...&n=<id>.<parent id>,..." ----

        bool IPostBackDataHandler.LoadPostData(string postDataKey, NameValueCollection post)
        {
            string state = post[UniqueID];
            if (state == null) return false;   // the tree was not in the posted form
            List<ASTreeViewNode> nodes = Flatten();

            if (EnableCheckbox)
            {
                HashSet<string> chk = new HashSet<string>(post.GetValues(UniqueID + "$chk") ?? new string[0]);
                for (int i = 1; i < nodes.Count; i++)
                    if (nodes[i].EnableCheckbox)
                        nodes[i].CheckedState = chk.Contains(i.ToString()) ? ASTreeViewCheckboxState.Checked : ASTreeViewCheckboxState.Unchecked;
            }

            foreach (string part in state.Split('&'))
            {
                int eq = part.IndexOf('=');
                if (eq < 0) continue;
                string key = part.Substring(0, eq), val = part.Substring(eq + 1);
                if (key == "s")
                {
                    int id = ParseId(val, nodes.Count);
                    foreach (ASTreeViewNode n in nodes) n.Selected = false;
                    if (id > 0 && nodes[id].EnableSelection) nodes[id].Selected = true;
                }
                else if (key == "t")
                {
                    foreach (string item in val.Split(','))
                    {
                        int colon = item.IndexOf(':');
                        int id = colon > 0 ? ParseId(item.Substring(0, colon), nodes.Count) : -1;
                        if (id > 0) nodes[id].NodeText = Uri.UnescapeDataString(item.Substring(colon + 1));
                    }
                }
            }
            foreach (string part in state.Split('&'))
                if (part.StartsWith("n=")) ApplyStructure(nodes, part.Substring(2));
            return false;
        }

        void IPostBackDataHandler.RaisePostDataChangedEvent() { }

        private static int ParseId(string s, int count)
        {
            int id;
            return int.TryParse(s, out id) && id >= 0 && id < count ? id : -1;
        }

        // Entries come in document (pre-)order, so a parent always precedes its children. The whole
        // change is refused if it moves or deletes a node that does not allow it.
        private void ApplyStructure(List<ASTreeViewNode> nodes, string spec)
        {
            int count = nodes.Count;
            int[] oldParent = new int[count], newParent = new int[count];
            Dictionary<ASTreeViewNode, int> index = new Dictionary<ASTreeViewNode, int>();
            for (int i = 0; i < count; i++) { index[nodes[i]] = i; newParent[i] = -1; }
            for (int i = 1; i < count; i++) oldParent[i] = index[nodes[i].ParentNode];
            newParent[0] = 0;
            List<int> order = new List<int>();
            if (spec.Length > 0)
                foreach (string item in spec.Split(','))
                {
                    string[] p = item.Split('.');
                    if (p.Length != 2) return;
                    int id = ParseId(p[0], count), pid = ParseId(p[1], count);
                    if (id < 1 || pid < 0 || newParent[id] != -1 || newParent[pid] == -1) return;
                    if (pid != oldParent[id] && (!EnableDragDrop || !nodes[id].EnableDragDrop || pid == 0 || oldParent[id] == 0 || !nodes[pid].EnableChildren)) return;
                    newParent[id] = pid;
                    order.Add(id);
                }
            for (int i = 1; i < count; i++)
                if (newParent[i] == -1 && newParent[oldParent[i]] != -1 &&
                    (!EnableDeleteContextMenu || !nodes[i].EnableDeleteContextMenu || oldParent[i] == 0)) return;

            foreach (ASTreeViewNode n in nodes) { n.ChildNodes.Clear(); n.ParentNode = null; }
            foreach (int id in order) nodes[newParent[id]].AppendChild(nodes[id]);
        }

        // ---- rendering ----

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (Page == null) return;
            Page.ClientScript.RegisterClientScriptBlock(typeof(ASTreeView), "ASTreeStandIn", LibraryScript, true);
            Page.ClientScript.RegisterStartupScript(typeof(ASTreeView), ClientID, "ASTreeStandIn.init('" + ClientID + "');", true);
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            base.AddAttributesToRender(writer);
            writer.AddAttribute("data-astree", "1");
            writer.AddAttribute("data-dd", EnableDragDrop ? "1" : "0");
            if (!string.IsNullOrEmpty(OnNodeEditedScript)) writer.AddAttribute("data-edit", OnNodeEditedScript, true);
        }

        protected override void RenderContents(HtmlTextWriter w)
        {
            int counter = 0;
            w.Write("<ul>");
            foreach (ASTreeViewNode child in rootNode.ChildNodes) RenderNode(w, child, ref counter);
            w.Write("</ul>");
            w.Write("<input type=\"hidden\" autocomplete=\"off\" value=\"\"");
            w.WriteAttribute("name", UniqueID);
            w.WriteAttribute("id", ClientID + "_state");
            w.Write(" />");

            w.Write("<div class=\"ast-menu\" style=\"display:none\"");
            w.WriteAttribute("id", ContextMenuClientID);
            w.Write(">");
            foreach (ASContextMenuItem item in contextMenu.MenuItems)
            {
                w.Write("<div class=\"ast-menu-item\"");
                if (!string.IsNullOrEmpty(item.OnClickScript)) w.WriteAttribute("onclick", item.OnClickScript, true);
                if (!string.IsNullOrEmpty(item.CommandName)) w.WriteAttribute("data-command", item.CommandName, true);
                w.Write(">" + HttpUtility.HtmlEncode(item.Text) + "</div>");
            }
            if (EnableDeleteContextMenu) w.Write("<div class=\"ast-menu-item ast-menu-delete\">Delete</div>");
            w.Write("</div>");
        }

        private string Resolve(string url)
        {
            return url != null && url.StartsWith("~") ? ResolveUrl(url) : url;
        }

        private void RenderNode(HtmlTextWriter w, ASTreeViewNode n, ref int counter)
        {
            int id = ++counter;
            bool topLevel = n.ParentNode == rootNode;
            w.Write("<li");
            w.WriteAttribute("data-id", id.ToString());
            w.WriteAttribute("data-value", n.NodeValue ?? "", true);
            if (n.EnableSelection) w.Write(" data-sel=\"1\"");
            if (EnableDragDrop && n.EnableDragDrop && !topLevel) w.Write(" data-drag=\"1\"");
            if (n.EnableChildren) w.Write(" data-kids=\"1\"");
            if (EnableDeleteContextMenu && n.EnableDeleteContextMenu && !topLevel) w.Write(" data-del=\"1\"");
            w.Write("><span class=\"ast-toggle\">" + (n.ChildNodes.Count > 0 ? "&#8722;" : "") + "</span>");
            if (EnableCheckbox && n.EnableCheckbox)
            {
                w.Write("<input type=\"checkbox\"");
                w.WriteAttribute("name", UniqueID + "$chk");
                w.WriteAttribute("value", id.ToString());
                if (n.CheckedState == ASTreeViewCheckboxState.Checked) w.Write(" checked=\"checked\"");
                w.Write(" />");
            }
            if (!string.IsNullOrEmpty(n.NodeIcon))
            {
                w.Write("<img class=\"ast-icon\" alt=\"\"");
                w.WriteAttribute("src", Resolve(n.NodeIcon), true);
                w.Write(" />");
            }
            ASTreeViewLinkNode link = n as ASTreeViewLinkNode;
            w.Write("<a class=\"ast-node" + (n.Selected ? " ast-selected" : "") + "\"");
            w.WriteAttribute("href", link != null && !string.IsNullOrEmpty(link.NavigateUrl) ? Resolve(link.NavigateUrl) : "javascript:void(0);", true);
            if (link != null && !string.IsNullOrEmpty(link.Target)) w.WriteAttribute("target", link.Target, true);
            if (!string.IsNullOrEmpty(n.Tooltip)) w.WriteAttribute("title", n.Tooltip, true);
            if (EnableDragDrop && n.EnableDragDrop && !topLevel) w.Write(" draggable=\"true\"");
            foreach (KeyValuePair<string, string> kv in n.AdditionalAttributes)
                if (!string.IsNullOrEmpty(kv.Key)) w.WriteAttribute(kv.Key, kv.Value ?? "", true);
            w.Write(">" + HttpUtility.HtmlEncode(n.NodeText ?? "") + "</a>");
            if (n.ChildNodes.Count > 0)
            {
                w.Write("<ul>");
                foreach (ASTreeViewNode c in n.ChildNodes) RenderNode(w, c, ref counter);
                w.Write("</ul>");
            }
            w.Write("</li>");
        }

        private const string LibraryScript = @"
window.ASTreeStandIn = window.ASTreeStandIn || (function () {
  var css = document.createElement('style');
  css.appendChild(document.createTextNode('[data-astree] ul{list-style:none;margin:0;padding-left:16px}[data-astree]>ul{padding-left:0}' +
    '[data-astree] .ast-toggle{display:inline-block;width:12px;cursor:pointer}[data-astree] .ast-icon{border:0;vertical-align:middle;margin-right:3px}' +
    '[data-astree] a.ast-selected{background:#cde3f7;font-weight:bold}.ast-menu{position:fixed;z-index:10000;background:#fff;border:1px solid #999;padding:2px 0}' +
    '.ast-menu-item{padding:3px 14px;cursor:pointer;white-space:nowrap}.ast-menu-item:hover{background:#def}'));
  (document.head || document.documentElement).appendChild(css);
  function up(el, stop, test) { while (el && el !== stop) { if (el.nodeType === 1 && test(el)) return el; el = el.parentNode; } return null; }
  function isLi(e) { return e.tagName === 'LI' && e.hasAttribute('data-id'); }
  function isA(e) { return e.tagName === 'A' && e.classList.contains('ast-node'); }
  function child(l, tag) { for (var c = l.firstChild; c; c = c.nextSibling) if (c.tagName === tag) return c; return null; }
  function init(id) {
    var t = document.getElementById(id), f = document.getElementById(id + '_state'), m = document.getElementById(id + '_menu');
    if (!t || t.astInit) return; t.astInit = true;
    var root = child(t, 'UL'), st = { s: null, n: false, t: {} }, drag = null, edit = t.getAttribute('data-edit');
    function li(el) { return up(el, t, isLi); }
    function parentLi(l) { return up(l.parentNode, t, isLi); }
    function save() {
      var p = [], r = [], k;
      if (st.s !== null) p.push('s=' + st.s);
      for (k in st.t) r.push(k + ':' + encodeURIComponent(st.t[k]));
      if (r.length) p.push('t=' + r.join(','));
      if (st.n) {
        var a = [], ls = root.getElementsByTagName('li');
        for (var i = 0; i < ls.length; i++) { var q = parentLi(ls[i]); a.push(ls[i].getAttribute('data-id') + '.' + (q ? q.getAttribute('data-id') : 0)); }
        p.push('n=' + a.join(','));
      }
      f.value = p.join('&');
    }
    function toggles() {
      var ls = root.getElementsByTagName('li');
      for (var i = 0; i < ls.length; i++) {
        var u = child(ls[i], 'UL'), s = child(ls[i], 'SPAN');
        if (u && !u.children.length) { ls[i].removeChild(u); u = null; }
        s.textContent = u ? (u.style.display === 'none' ? '+' : '\u2212') : '';
      }
    }
    function select(l) {
      var a = t.getElementsByTagName('a');
      for (var i = 0; i < a.length; i++) a[i].classList.remove('ast-selected');
      child(l, 'A').classList.add('ast-selected');
      st.s = l.getAttribute('data-id'); save();
    }
    t.addEventListener('click', function (e) {
      var s = up(e.target, t, function (x) { return x.classList.contains('ast-toggle'); });
      if (s) { var u = child(s.parentNode, 'UL'); if (u) { u.style.display = u.style.display === 'none' ? '' : 'none'; toggles(); } return; }
      var a = up(e.target, t, isA);
      if (a && li(a).getAttribute('data-sel') === '1') select(li(a));
    });
    document.addEventListener('click', function () { if (m) m.style.display = 'none'; });
    t.addEventListener('contextmenu', function (e) {
      var l = li(e.target); if (!l || !m) return;
      var items = m.children, shown = 0;
      for (var i = 0; i < items.length; i++) {
        var del = items[i].classList.contains('ast-menu-delete');
        items[i].style.display = !del || l.getAttribute('data-del') === '1' ? '' : 'none';
        if (items[i].style.display === '') shown++;
      }
      if (!shown) return;
      e.preventDefault();
      if (l.getAttribute('data-sel') === '1') select(l);
      m.targetNode = l;
      m.setAttribute('data-node-id', l.getAttribute('data-id'));
      m.setAttribute('data-node-value', l.getAttribute('data-value'));
      m.style.left = e.clientX + 'px'; m.style.top = e.clientY + 'px'; m.style.display = 'block';
    });
    if (m) m.addEventListener('click', function (e) {
      var l = m.targetNode;
      if (!l || !e.target.classList.contains('ast-menu-delete')) return;
      if (!confirm('Delete \u201c' + child(l, 'A').textContent + '\u201d?')) return;
      if (child(l, 'A').classList.contains('ast-selected')) st.s = '';
      l.parentNode.removeChild(l); m.targetNode = null; st.n = true; toggles(); save();
    });
    if (edit) t.addEventListener('dblclick', function (e) {
      var a = up(e.target, t, isA);
      if (!a || a.hasAttribute('ondblclick')) return;
      e.preventDefault();
      var l = li(a), old = a.textContent, inp = document.createElement('input'), done = false;
      inp.type = 'text'; inp.value = old; a.style.display = 'none';
      a.parentNode.insertBefore(inp, a); inp.focus(); inp.select();
      function finish(ok) {
        if (done) return; done = true;
        var v = inp.value; inp.parentNode.removeChild(inp); a.style.display = '';
        if (!ok || v === old || !v.replace(/\s+/g, '')) return;
        a.textContent = v;
        var r; try { r = (new Function('elem', edit)).call(l, l); } catch (x) { }
        if (r === false) { a.textContent = old; return; }
        st.t[l.getAttribute('data-id')] = v; save();
      }
      inp.addEventListener('keydown', function (k) {
        if (k.keyCode === 13) { k.preventDefault(); finish(true); } else if (k.keyCode === 27) finish(false);
      });
      inp.addEventListener('blur', function () { finish(true); });
    });
    if (t.getAttribute('data-dd') !== '1') return;
    function where(e) {
      var a = drag && up(e.target, t, isA); if (!a) return null;
      var l = li(a); if (up(l, t, function (x) { return x === drag; })) return null;
      var r = a.getBoundingClientRect(), before = e.clientY - r.top < r.height / 3 && parentLi(l);
      var p = before ? parentLi(l) : l;
      return p.getAttribute('data-kids') === '1' ? { l: l, before: !!before } : null;
    }
    t.addEventListener('dragstart', function (e) {
      if (!isA(e.target)) return;
      var l = li(e.target);
      if (l.getAttribute('data-drag') !== '1') { e.preventDefault(); return; }
      drag = l; e.dataTransfer.effectAllowed = 'move';
      try { e.dataTransfer.setData('text', l.getAttribute('data-id')); } catch (x) { }
    });
    t.addEventListener('dragover', function (e) { if (where(e)) { e.preventDefault(); e.dataTransfer.dropEffect = 'move'; } });
    t.addEventListener('drop', function (e) {
      var w = where(e); if (!w) return;
      e.preventDefault();
      if (w.before) w.l.parentNode.insertBefore(drag, w.l);
      else { var u = child(w.l, 'UL'); if (!u) { u = document.createElement('ul'); w.l.appendChild(u); } u.style.display = ''; u.appendChild(drag); }
      drag = null; st.n = true; toggles(); save();
    });
    t.addEventListener('dragend', function () { drag = null; });
  }
  return { init: init };
})();
";
    }
}
