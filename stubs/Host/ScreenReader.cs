// Stand-in for what the phone's screen shows: reads the shown page's visual tree (as the Android renderer
// would draw it) into lines of text, one per element a user could read or touch; it also realizes the
// rows of lists from their item templates, as the renderer's adapters do.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Host
{
    /// <summary>One element on the screen. Elements inside list rows and plain containers are not printed.</summary>
    public sealed class Node
    {
        public Element Element { get; internal set; }
        /// <summary>label, entry, editor, search, button, imagebutton, switch, checkbox, radio, picker, date, time,
        /// busy, image, list (one per row), swipe, toolbar, tab, menu; "view" for unprinted containers.</summary>
        public string Kind { get; internal set; }
        /// <summary>The x:Name (StyleId), if any.</summary>
        public string Name { get; internal set; }
        /// <summary>Placeholder (entries), title (pickers) or list name shown in brackets.</summary>
        public string Label { get; internal set; }
        public string Text { get; internal set; }
        public bool Printed { get; internal set; }
        /// <summary>For rows and what is inside them: the list and the row's index and item.</summary>
        public Element List { get; internal set; }
        public int Row { get; internal set; } = -1;
        public object Item { get; internal set; }
        public (int Group, int Index) Place { get; internal set; }

        public override string ToString()
        {
            string label = Label ?? Name;
            return "[" + Kind + (string.IsNullOrEmpty(label) ? "" : " " + label) + "]" + (string.IsNullOrEmpty(Text) ? "" : " " + Text);
        }
    }

    sealed class ScreenReader
    {
        static readonly MethodInfo NameOfMethod = typeof(NameScope).GetMethod("NameOf", BindingFlags.NonPublic | BindingFlags.Instance);
        Dictionary<Element, Dictionary<object, Element>> rows = new Dictionary<Element, Dictionary<object, Element>>();
        Dictionary<Element, Dictionary<object, Element>> rowsSeen;

        /// <summary>Reads the page (and the open flyout of a Shell) into nodes, in layout order.</summary>
        public List<Node> Read(Page page, Page root)
        {
            rowsSeen = new Dictionary<Element, Dictionary<object, Element>>();
            var nodes = new List<Node>();
            if (page != null)
            {
                foreach (var item in page.ToolbarItems)
                    nodes.Add(new Node { Element = item, Kind = "toolbar", Text = item.Text, Printed = true });
                if (root is Shell tabs) AddTabs(tabs, nodes);
                Walk(page, nodes, true, null, null);
            }
            if (root is Shell shell && shell.FlyoutIsPresented)
            {
                var controller = (IShellController)shell;
                nodes.Add(new Node { Kind = "flyout", Text = "--- flyout ---", Printed = true });
                Walk(controller.FlyoutHeader, nodes, true, null, null);
                foreach (var element in controller.GenerateFlyoutGrouping().SelectMany(g => g))
                    nodes.Add(new Node { Element = element, Kind = "menu", Text = TitleOf(element), Printed = true });
                Walk(controller.FlyoutFooter, nodes, true, null, null);
                nodes.Add(new Node { Kind = "flyout", Text = "--- end of flyout ---", Printed = true });
            }
            foreach (var stale in rows.Where(r => !rowsSeen.ContainsKey(r.Key)).ToList())
                Forget(stale.Key, stale.Value.Values);
            rows = rowsSeen;
            return nodes;
        }

        public static string TitleOf(Element e) => (e as BaseShellItem)?.Title ?? (e as MenuItem)?.Text ?? e?.ToString();

        static void AddTabs(Shell shell, List<Node> nodes)
        {
            var sections = shell.CurrentItem?.Items.Where(s => s.IsVisible).ToList();
            if (sections != null && sections.Count > 1)
                foreach (var s in sections)
                    nodes.Add(new Node { Element = s, Kind = "tab", Text = s.Title + (s == shell.CurrentItem.CurrentItem ? " *" : ""), Name = s.Title, Printed = true });
            var contents = shell.CurrentItem?.CurrentItem?.Items.Where(c => c.IsVisible).ToList();
            if (contents != null && contents.Count > 1)
                foreach (var c in contents)
                    nodes.Add(new Node { Element = c, Kind = "tab", Text = c.Title + (c == shell.CurrentItem.CurrentItem.CurrentItem ? " *" : ""), Name = c.Title, Printed = true });
        }

        /// <summary>Reads one element and what it contains.</summary>
        public void Walk(Element e, List<Node> nodes, bool printed, string hint, Node row)
        {
            if (e == null || (e is VisualElement ve && !ve.IsVisible)) return;
            string name = NameOf(e);
            void Add(string kind, string label, string text) => nodes.Add(new Node
            {
                Element = e, Kind = kind, Name = name, Label = label, Text = text, Printed = printed,
                List = row?.List, Row = row?.Row ?? -1, Item = row?.Item, Place = row?.Place ?? default
            });
            switch (e)
            {
                case Label l: Add("label", null, LabelText(l)); return;
                case Entry en: Add("entry", Blank(en.Placeholder) ?? hint ?? name, en.IsPassword ? new string('*', (en.Text ?? "").Length) : en.Text); return;
                case Editor ed: Add("editor", Blank(ed.Placeholder) ?? hint ?? name, ed.Text); return;
                case SearchBar sb: Add("search", Blank(sb.Placeholder) ?? name, sb.Text); return;
                case Button b: Add("button", string.IsNullOrEmpty(b.Text) && name == null ? CommandName(b) : null, b.Text); return;
                case ImageButton ib: Add("imagebutton", name ?? SourceName(ib.Source), null); return;
                case Switch sw: Add("switch", name, OnOff(sw.IsToggled)); return;
                case CheckBox cb: Add("checkbox", name, OnOff(cb.IsChecked)); return;
                case RadioButton rb: Add("radio", name, rb.ContentAsString() + " " + OnOff(rb.IsChecked)); return;
                case Picker p: Add("picker", Blank(p.Title) ?? name, p.SelectedIndex >= 0 && p.SelectedIndex < p.Items.Count ? p.Items[p.SelectedIndex] : ""); return;
                case DatePicker dp: Add("date", name, dp.Date.ToString(string.IsNullOrEmpty(dp.Format) ? "d" : dp.Format)); return;
                case TimePicker tp: Add("time", name, tp.Time.ToString(@"hh\:mm")); return;
                case ActivityIndicator ai: if (ai.IsRunning) Add("busy", name, "..."); return;
                case Image img:
                    Add(Taps(img).Any() ? "image" : "view", name ?? SourceName(img.Source), null);
                    nodes[nodes.Count - 1].Printed &= Taps(img).Any();
                    return;
                case ItemsView iv: Rows(iv, iv.ItemsSource, (iv as GroupableItemsView)?.IsGrouped == true, nodes, printed, name); return;
                case ListView lv: Rows(lv, lv.ItemsSource, lv.IsGroupingEnabled, nodes, printed, name); return;
                case ViewCell vc: Walk(vc.View, nodes, printed, hint, row); return;
                case TextCell tc: Add("label", null, tc.Text); if (!string.IsNullOrEmpty(tc.Detail)) Add("label", null, tc.Detail); return;
                case SwitchCell sc: Add("switch", sc.Text, OnOff(sc.On)); return;
                case EntryCell ec: Add("entry", Blank(ec.Label) ?? ec.Placeholder, ec.Text); return;
                case SwipeView sv:
                    Walk(sv.Content, nodes, printed, hint, row);
                    Add("swipe", name, string.Join(", ", SwipeItems(sv).Select(SwipeText)));
                    return;
            }
            Add("view", PlaceholderOf(e), null);
            nodes[nodes.Count - 1].Printed = false;
            string inner = PlaceholderOf(e) ?? hint;
            var children = e is Page page && !(e is ContentPage) ? Enumerable.Empty<Element>() : ((IElementController)e).LogicalChildren;
            foreach (var child in children.ToList())
                Walk(child, nodes, printed, inner, row);
        }

        void Rows(Element list, IEnumerable source, bool grouped, List<Node> nodes, bool printed, string name)
        {
            var items = new List<(object Item, int Group, int Index)>();
            int g = 0;
            foreach (var x in source ?? new object[0])
            {
                if (grouped && x is IEnumerable group && !(x is string))
                {
                    int i = 0;
                    foreach (var y in group) items.Add((y, g, i++));
                }
                else items.Add((x, 0, items.Count));
                g++;
            }
            if (items.Count == 0)
                nodes.Add(new Node { Element = list, Kind = "list", Label = name, Text = "(empty)", Printed = printed, List = list });
            for (int r = 0; r < items.Count; r++)
            {
                var view = RowView(list, items[r].Item);
                var row = new Node { Element = view, Kind = "list", Label = name, Printed = printed, List = list, Row = r, Item = items[r].Item, Place = (items[r].Group, items[r].Index) };
                nodes.Add(row);
                var inside = new List<Node>();
                Walk(view, inside, false, null, row);
                row.Text = r + ": " + string.Join(" | ", inside.Where(n => n.Kind != "view" && !string.IsNullOrEmpty(n.Text)).Select(n => n.Kind == "swipe" ? "swipe: " + n.Text : n.Text));
                nodes.AddRange(inside);
            }
        }

        /// <summary>The row's view made from the item template (kept while the item stays in the list).</summary>
        Element RowView(Element list, object item)
        {
            if (!rowsSeen.TryGetValue(list, out var seen)) rowsSeen[list] = seen = new Dictionary<object, Element>();
            if (item != null && seen.TryGetValue(item, out var known)) return known;
            if (item != null && rows.TryGetValue(list, out var old) && old.TryGetValue(item, out known)) { old.Remove(item); return seen[item] = known; }
            var template = (list as ItemsView)?.ItemTemplate ?? (list as ListView)?.ItemTemplate;
            if (template is DataTemplateSelector selector) template = selector.SelectTemplate(item, list);
            Element view = template?.CreateContent() as Element;
            if (view == null) view = list is ListView ? (Element)new TextCell { Text = item?.ToString() } : new Label { Text = item?.ToString() };
            view.BindingContext = item;
            if (list is ItemsView itemsView) itemsView.AddLogicalChild(view);
            else view.Parent = list;
            if (item != null) seen[item] = view;
            return view;
        }

        static void Forget(Element list, IEnumerable<Element> views)
        {
            foreach (var view in views)
                if (list is ItemsView itemsView) itemsView.RemoveLogicalChild(view);
                else view.Parent = null;
        }

        public static IEnumerable<TapGestureRecognizer> Taps(Element e) =>
            (e as View)?.GestureRecognizers.OfType<TapGestureRecognizer>() ?? Enumerable.Empty<TapGestureRecognizer>();

        public static IEnumerable<object> SwipeItems(SwipeView sv) =>
            new[] { sv.LeftItems, sv.RightItems, sv.TopItems, sv.BottomItems }.Where(s => s != null).SelectMany(s => s.Cast<object>())
                .Where(i => (i as SwipeItem)?.IsVisible ?? (i as VisualElement)?.IsVisible ?? true);

        public static string SwipeText(object item) => (item as MenuItem)?.Text ?? NameOf(item as Element) ?? item.GetType().Name;

        public static string NameOf(Element e)
        {
            if (e == null) return null;
            if (!string.IsNullOrEmpty(e.StyleId)) return e.StyleId;
            for (Element scope = e; scope != null; scope = scope.Parent)
                if (NameScope.GetNameScope(scope) is NameScope ns && NameOfMethod?.Invoke(ns, new object[] { e }) is string name)
                    return name;
            return null;
        }

        /// <summary>The PlaceholderText (or Placeholder) of a custom control that wraps an entry.</summary>
        public static string PlaceholderOf(Element e)
        {
            if (e is Entry || e is Editor || e is SearchBar) return null;
            var property = e.GetType().GetProperty("PlaceholderText") ?? e.GetType().GetProperty("Placeholder");
            return property?.PropertyType == typeof(string) ? Blank(property.GetValue(e) as string) : null;
        }

        /// <summary>An icon-only button goes by its command's name on the page's model (MeniuCommand, BackCommand).</summary>
        static string CommandName(Button b) =>
            b.Command == null || b.BindingContext == null ? null : b.BindingContext.GetType().GetProperties()
                .Where(p => typeof(System.Windows.Input.ICommand).IsAssignableFrom(p.PropertyType) && p.GetIndexParameters().Length == 0)
                .FirstOrDefault(p => ReferenceEquals(p.GetValue(b.BindingContext), b.Command))?.Name;

        static string LabelText(Label l) =>
            l.FormattedText != null ? string.Concat(l.FormattedText.Spans.Select(s => s.Text)) : l.Text;

        static string SourceName(ImageSource source) =>
            (source as FileImageSource)?.File ?? (source as UriImageSource)?.Uri?.ToString() ?? (source == null ? null : "image");

        static string OnOff(bool on) => on ? "on" : "off";
        static string Blank(string s) => string.IsNullOrEmpty(s) ? null : s;
    }
}
