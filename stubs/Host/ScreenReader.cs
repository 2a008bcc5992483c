// Stand-in for what the phone's screen shows: reads the shown page's visual tree (as the Android renderer
// would draw it) into lines of text, one per element a user could read or touch; it also realizes the
// rows of lists from their item templates, as the renderer's adapters do.
using System;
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
        /// <summary>label, entry, search, button, switch, checkbox, radio, picker, date, busy, image, list (one per
        /// row), swipe, menu; "view" for unprinted containers.</summary>
        public string Kind { get; internal set; }
        /// <summary>The x:Name (StyleId), if any.</summary>
        public string Name { get; internal set; }
        /// <summary>Placeholder (entries), title (pickers), the label on the row (switches, check boxes, dates) or list
        /// name shown in brackets.</summary>
        public string Label { get; internal set; }
        public string Text { get; internal set; }
        public bool Printed { get; internal set; }
        /// <summary>For rows and what is inside them: the list and the row's index and item.</summary>
        public Element List { get; internal set; }
        public int Row { get; internal set; } = -1;
        public object Item { get; internal set; }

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

        /// <summary>Reads the page (and the open flyout of a Shell, unless the page or the Shell disables it) into nodes, in layout order.</summary>
        public List<Node> Read(Page page, Page root)
        {
            rowsSeen = new Dictionary<Element, Dictionary<object, Element>>();
            var nodes = new List<Node>();
            Walk(page, nodes, true, null, null);
            if (root is Shell shell && shell.FlyoutIsPresented && !FlyoutDisabled(shell, page))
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

        public static string TitleOf(Element e) => (e as BaseShellItem)?.Title ?? e?.ToString();

        /// <summary>True when the shown page or the Shell sets Shell.FlyoutBehavior="Disabled": the phone offers no flyout.</summary>
        public static bool FlyoutDisabled(Shell shell, Page page) =>
            shell.FlyoutBehavior == FlyoutBehavior.Disabled || (page != null && Shell.GetFlyoutBehavior(page) == FlyoutBehavior.Disabled);

        /// <summary>Reads one element and what it contains.</summary>
        public void Walk(Element e, List<Node> nodes, bool printed, string hint, Node row)
        {
            if (e == null || (e is VisualElement ve && !ve.IsVisible)) return;
            string name = NameOf(e);
            void Add(string kind, string label, string text) => nodes.Add(new Node
            {
                Element = e, Kind = kind, Name = name, Label = label, Text = text, Printed = printed,
                List = row?.List, Row = row?.Row ?? -1, Item = row?.Item
            });
            switch (e)
            {
                case Label l: Add("label", null, l.Text); return;
                case Entry en: Add("entry", Blank(en.Placeholder) ?? hint ?? name, en.IsPassword ? new string('*', (en.Text ?? "").Length) : en.Text); return;
                case SearchBar sb: Add("search", Blank(sb.Placeholder) ?? name, sb.Text); return;
                case Button b: Add("button", string.IsNullOrEmpty(b.Text) && name == null ? CommandName(b) : null, b.Text); return;
                case Switch sw: Add("switch", name ?? RowLabel(sw), OnOff(sw.IsToggled)); return;
                case CheckBox cb: Add("checkbox", name ?? RowLabel(cb), OnOff(cb.IsChecked)); return;
                case RadioButton rb: Add("radio", name, rb.ContentAsString() + " " + OnOff(rb.IsChecked)); return;
                case Picker p: Add("picker", Blank(p.Title) ?? name, p.SelectedIndex >= 0 && p.SelectedIndex < p.Items.Count ? p.Items[p.SelectedIndex] : ""); return;
                case DatePicker dp: Add("date", name ?? RowLabel(dp), dp.Date.ToString(string.IsNullOrEmpty(dp.Format) ? "d" : dp.Format)); return;
                case ActivityIndicator ai: if (ai.IsRunning) Add("busy", name, "..."); return;
                case Image img:
                    Add(Taps(img).Any() ? "image" : "view", name ?? SourceName(img.Source), null);
                    nodes[nodes.Count - 1].Printed &= Taps(img).Any();
                    return;
                case ItemsView iv: Rows(iv, nodes, printed, name); return;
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

        void Rows(ItemsView list, List<Node> nodes, bool printed, string name)
        {
            var items = (list.ItemsSource ?? new object[0]).Cast<object>().ToList();
            if (items.Count == 0)
                nodes.Add(new Node { Element = list, Kind = "list", Label = name, Text = "(empty)", Printed = printed, List = list });
            for (int r = 0; r < items.Count; r++)
            {
                var view = RowView(list, items[r]);
                var row = new Node { Element = view, Kind = "list", Label = name, Printed = printed, List = list, Row = r, Item = items[r] };
                nodes.Add(row);
                var inside = new List<Node>();
                Walk(view, inside, false, null, row);
                row.Text = r + ": " + string.Join(" | ", inside.Where(n => n.Kind != "view" && !string.IsNullOrEmpty(n.Text)).Select(n => n.Kind == "swipe" ? "swipe: " + n.Text : n.Text));
                nodes.AddRange(inside);
            }
        }

        /// <summary>The row's view made from the item template (kept while the item stays in the list).</summary>
        Element RowView(ItemsView list, object item)
        {
            if (!rowsSeen.TryGetValue(list, out var seen)) rowsSeen[list] = seen = new Dictionary<object, Element>();
            if (item != null && seen.TryGetValue(item, out var known)) return known;
            if (item != null && rows.TryGetValue(list, out var old) && old.TryGetValue(item, out known)) { old.Remove(item); return seen[item] = known; }
            var template = list.ItemTemplate;
            if (template is DataTemplateSelector selector) template = selector.SelectTemplate(item, list);
            Element view = template?.CreateContent() as Element ?? new Label { Text = item?.ToString() };
            view.BindingContext = item;
            list.AddLogicalChild(view);
            if (item != null) seen[item] = view;
            return view;
        }

        static void Forget(Element list, IEnumerable<Element> views)
        {
            foreach (var view in views)
                ((ItemsView)list).RemoveLogicalChild(view);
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

        /// <summary>The text of the label next to a switch, check box or date on its row (the same Grid row, or a
        /// horizontal StackLayout): the label before it when the row starts with a label, else the label after it.</summary>
        static string RowLabel(View v)
        {
            var row = (v.Parent as Layout<View>)?.Children.Where(c => c.IsVisible && (!(v.Parent is Grid) || Grid.GetRow(c) == Grid.GetRow(v)))
                .OrderBy(Grid.GetColumn).Where(c => c is Label || c.GetType() == v.GetType()).ToList();
            if (row == null) return null;
            int i = row.IndexOf(v);
            var label = row[0] is Label ? row.Take(i).LastOrDefault() : row.Skip(i + 1).FirstOrDefault();
            return Blank((label as Label)?.Text);
        }

        static string SourceName(ImageSource source) =>
            (source as FileImageSource)?.File ?? (source == null ? null : "image");

        static string OnOff(bool on) => on ? "on" : "off";
        static string Blank(string s) => string.IsNullOrEmpty(s) ? null : s;
    }
}
