// Stand-in for the Android phone running the app: its MainActivity (starts Forms and the app), the Forms
// renderer's part (shows Application.MainPage, Shell content, its navigation stack and modal pages, sends Appearing
// and Disappearing, shows alerts and the list of a focused picker) and a user's fingers (tap, type, pick, choose,
// toggle, swipe, scroll, menu, back, answer).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Host
{
    /// <summary>A question the app asked with DisplayAlert or DisplayActionSheet.</summary>
    public sealed class Dialog
    {
        internal Action<string> Resolve;
        /// <summary>ALERT or ACTIONSHEET.</summary>
        public string Kind { get; internal set; }
        public string Title { get; internal set; }
        public string Message { get; internal set; }
        public string Accept { get; internal set; }
        public string Cancel { get; internal set; }
        public string Destruction { get; internal set; }
        public IReadOnlyList<string> Buttons { get; internal set; } = new string[0];

        public override string ToString()
        {
            if (Kind == "ACTIONSHEET")
                return $"ACTIONSHEET {Title}: " + string.Join(" | ", Buttons.Select((b, i) => $"[{i}] {b}"))
                    + (Cancel != null ? $" | cancel: {Cancel}" : "") + (Destruction != null ? $" | destruction: {Destruction}" : "");
            return $"{Kind} {Title}: {Message} [" + (Accept != null ? Accept + "/" : "") + Cancel + "]";
        }
    }

    public sealed class Phone : IDisposable
    {
        static Phone current;
        readonly MainLoop loop = new MainLoop();
        readonly ScreenReader reader = new ScreenReader();
        readonly List<Dialog> dialogs = new List<Dialog>();
        readonly List<Exception> errors = new List<Exception>();
        static readonly BindablePropertyKey FocusedKey =
            typeof(VisualElement).GetField("IsFocusedPropertyKey", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static)?.GetValue(null) as BindablePropertyKey;
        Page shownRoot, shownPage;
        VisualElement focused;
        bool stillBusy, disposed;

        /// <summary>Where the app keeps its files: .NET's ApplicationData folder ($XDG_CONFIG_HOME or ~/.config).</summary>
        public static string AppDataFolder => Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify);

        public Application App { get; private set; }
        public bool Tablet { get; }
        /// <summary>True once the app quit, or the user pressed back on its first page (Android closes the activity).</summary>
        public bool Closed { get; private set; }
        /// <summary>How long the loop must have nothing to do to count as idle.</summary>
        public TimeSpan Quiet { get; set; } = TimeSpan.FromMilliseconds(200);
        /// <summary>The longest a command waits for the app to become idle.</summary>
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(30);

        /// <summary>Turns the phone on: starts Forms' platform on a new main loop, creates the app there, starts it and waits until idle.</summary>
        public Phone(Func<Application> create, bool tablet = false)
        {
            current?.Dispose();
            current = this;
            Tablet = tablet;
            MainLoop.WidenPool();
            loop.OnError = e => { lock (errors) errors.Add(e); };
            loop.OnIdle = Render;
            loop.Invoke(() =>
            {
                foreach (var name in new[] { "zalteno", "zalteno.Droid" })
                    try { Assembly.Load(name); } catch (Exception) { }
                ResetForms();
                Device.PlatformServices = new PhonePlatform(loop, () => Closed = true);
                Device.Info = new PhoneInfo(tablet);
                Device.SetIdiom(tablet ? TargetIdiom.Tablet : TargetIdiom.Phone);
                Ticker.SetDefault(null);
                DependencyService.Register<ISystemResourcesProvider, SystemResources>();
                DependencyService.Register<IDeserializer, PropertiesFile>();
                MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, a) => Ask(new Dialog
                {
                    Kind = "ALERT", Title = a.Title, Message = a.Message, Accept = a.Accept, Cancel = a.Cancel,
                    Resolve = answer => a.SetResult(answer != null && answer == a.Accept)
                }));
                MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, a) => Ask(new Dialog
                {
                    Kind = "ACTIONSHEET", Title = a.Title, Cancel = a.Cancel, Destruction = a.Destruction,
                    Buttons = (a.Buttons ?? new string[0]).ToList(), Resolve = a.SetResult
                }));
                App = create();
                Application.Current = App;
                // The renderer's part for a picker the app focuses (Picker.Focus()): its list shows until chosen or dismissed.
                App.DescendantAdded += (s, a) =>
                {
                    if (a.Element is Picker p) { p.FocusChangeRequested -= PickerFocus; p.FocusChangeRequested += PickerFocus; }
                };
                App.SendStart();
            });
            RunUntilIdle();
        }

        public static Phone Start(Func<Application> create, bool tablet = false) => new Phone(create, tablet);

        /// <summary>Clears what Forms keeps in statics from an app that ran before in this process.</summary>
        static void ResetForms()
        {
            const BindingFlags Static = BindingFlags.NonPublic | BindingFlags.Static;
            typeof(MessagingCenter).GetMethod("ClearSubscribers", Static)?.Invoke(null, null);
            typeof(Routing).GetMethod("Clear", Static)?.Invoke(null, null);
            (typeof(DependencyService).GetField("DependencyImplementations", Static)?.GetValue(null) as System.Collections.IDictionary)?.Clear();
        }

        void Ask(Dialog dialog) { lock (dialogs) dialogs.Add(dialog); }

        void PickerFocus(object sender, VisualElement.FocusRequestArgs a)
        {
            Focus(a.Focus ? (VisualElement)sender : focused == sender ? null : focused);
            a.Result = true;
        }

        // ---- the renderer's part ----

        /// <summary>Runs on the loop whenever it empties: shows the page the app wants shown, as a renderer would.</summary>
        void Render()
        {
            var root = App?.MainPage;
            if (root != shownRoot)
            {
                if (shownRoot != null) ((IPageController)shownRoot).SendDisappearing();
                shownRoot = root;
                if (root != null) { root.IsPlatformEnabled = true; ((IPageController)root).SendAppearing(); }
            }
            var page = Shown(root);
            for (Element e = page; e != null; e = e.Parent)
                if (e is VisualElement ve) ve.IsPlatformEnabled = true;
            if (page != shownPage)
            {
                Focus(null);
                if (shownPage != null) ((IPageController)shownPage).SendDisappearing();
                shownPage = page;
                if (page != null) ((IPageController)page).SendAppearing();
            }
        }

        /// <summary>The page on screen: the top modal page, else the top of the Shell's navigation stack, else its content page.</summary>
        static Page Shown(Page root)
        {
            if (root == null) return null;
            var modals = root.Navigation.ModalStack;
            Page page = modals.Count > 0 ? modals[modals.Count - 1] : root;
            if (!(page is Shell shell)) return page;
            var section = shell.CurrentItem?.CurrentItem;
            var content = section?.CurrentItem;
            Page inner = content == null ? null : ((IShellContentController)content).GetOrCreateContent();
            if (section != null && section.Stack.Count > 1) inner = section.Stack[section.Stack.Count - 1];
            return inner ?? page;
        }

        // ---- what tests and the console use ----

        /// <summary>The page on screen now.</summary>
        public Page CurrentPage => loop.Invoke(() => Shown(App?.MainPage));
        /// <summary>The questions on screen, oldest first.</summary>
        public IReadOnlyList<Dialog> Dialogs { get { lock (dialogs) return dialogs.ToList(); } }
        /// <summary>What the app threw on the main loop (on a phone, each would have crashed the app).</summary>
        public IReadOnlyList<Exception> Errors { get { lock (errors) return errors.ToList(); } }

        /// <summary>Waits until the app has nothing left to do (see MainLoop.RunUntilIdle). False on timeout.</summary>
        public bool RunUntilIdle() => !(stillBusy = !loop.RunUntilIdle(Quiet, Timeout));

        /// <summary>Runs code on the main loop (for tests that look at or change app state), then waits until idle.</summary>
        public T OnLoop<T>(Func<T> func) { try { return loop.Invoke(func); } finally { RunUntilIdle(); } }
        public void OnLoop(Action action) => OnLoop<object>(() => { action(); return null; });

        /// <summary>The elements on screen, in layout order (including the rows' insides and the open flyout).</summary>
        public IReadOnlyList<Node> Nodes() => loop.Invoke(() => reader.Read(Shown(App?.MainPage), App?.MainPage));

        /// <summary>The screen as text: the page title, one line per element, then the open questions.</summary>
        public string Screen() => loop.Invoke(() =>
        {
            var page = Shown(App?.MainPage);
            var text = new StringBuilder();
            text.AppendLine("== " + (string.IsNullOrEmpty(page?.Title) ? page?.GetType().Name ?? "(no page)" : page.Title) + " ==");
            foreach (var node in reader.Read(page, App?.MainPage).Where(n => n.Printed))
                text.AppendLine(node.Kind == "flyout" ? node.Text : node.ToString());
            if (focused is Picker open)
                text.AppendLine($"PICKER {Blank(open.Title) ?? ScreenReader.NameOf(open)}: " + string.Join(" | ", open.Items.Select((item, i) => $"[{i}] {item}")));
            foreach (var dialog in Dialogs) text.AppendLine(dialog.ToString());
            if (Closed) text.AppendLine("(the app is closed)");
            if (stillBusy) text.AppendLine($"(the app was still busy after {Timeout.TotalSeconds:0} s)");
            return text.ToString().TrimEnd();
        });

        /// <summary>Taps a button, flyout item, switch or check box (also by the label on its row), image or anything with a
        /// TapGestureRecognizer (found by x:Name, text or placeholder, see Find); tapping inside a list row with no gesture
        /// picks that row.</summary>
        public void Tap(string x) => Do(() =>
        {
            // A button wins over a label with the same text (a keypad's display shows its digits).
            Node node;
            try { node = Find(x, n => n.Element is Button); }
            catch (PhoneException) { node = Find(x, n => true); }
            var e = node.Element;
            if (node.Kind == "menu") { MenuElement(e); return; }
            switch (e)
            {
                case Button b: Enabled(b); ((IButtonController)b).SendClicked(); return;
                case Switch _: case CheckBox _: ToggleElement(e); return;
                case RadioButton rb: rb.IsChecked = true; return;
                case InputView _: case Picker _: case DatePicker _: Focus((VisualElement)e); return;
            }
            for (Element up = e; up != null && !(up is Page) && up != node.List; up = up.Parent)
            {
                var tap = ScreenReader.Taps(up).FirstOrDefault();
                if (tap != null) { tap.SendTapped((View)up); return; }
            }
            if (node.List != null && node.Row >= 0) { PickRow(node); return; }
            throw new PhoneException($"nothing happens when tapping '{x}'");
        });

        /// <summary>Types into an entry or search bar (or the entry inside a custom control), then sends Completed;
        /// or sets a DatePicker's date, typed dd/MM/yyyy.</summary>
        public void Type(string x, string text) => Do(() =>
        {
            var node = Find(x, n => n.Kind == "entry" || n.Kind == "search" || n.Kind == "view" || n.Kind == "date");
            var e = node.Element;
            if (!(e is InputView || e is DatePicker))
            {
                var inside = new List<Node>();
                reader.Walk(e, inside, false, null, null);
                e = inside.Select(n => n.Element).FirstOrDefault(i => i is InputView) ?? throw new PhoneException($"'{x}' has no entry to type into");
            }
            Focus(e as VisualElement);
            switch (e)
            {
                case Entry en: en.Text = text; ((IEntryController)en).SendCompleted(); break;
                case SearchBar sb: sb.Text = text; ((ISearchBarController)sb).OnSearchButtonPressed(); break;
                case DatePicker dp:
                    dp.Date = DateTime.TryParseExact(text.Trim(), "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date)
                        ? date : throw new PhoneException($"'{text}' is not a date dd/MM/yyyy");
                    break;
            }
        });

        /// <summary>Picks row n of a CollectionView (by x:Name; "list" means the first list on screen).</summary>
        public void Pick(string list, int n) => Do(() => PickRow(FindRow(list, n)));

        void PickRow(Node row)
        {
            var rowNode = reader.Read(Shown(App?.MainPage), App?.MainPage).First(r => r.Kind == "list" && r.List == row.List && r.Row == row.Row);
            if (row.List is SelectableItemsView cv && cv.SelectionMode == SelectionMode.Single) cv.SelectedItem = row.Item;
            var inside = new List<Node>();
            reader.Walk(rowNode.Element, inside, false, null, null);
            var tapped = inside.Select(i => i.Element).FirstOrDefault(i => ScreenReader.Taps(i).Any());
            if (tapped != null) ScreenReader.Taps(tapped).First().SendTapped((View)tapped);
        }

        /// <summary>Selects item n of a Picker (found by x:Name or title), or of the picker whose list is open (the app
        /// focused it, visible or not); the list closes.</summary>
        public void Choose(string picker, int n) => Do(() =>
        {
            bool Is(string s) => string.Equals(s?.Trim(), picker.Trim(), StringComparison.OrdinalIgnoreCase);
            var p = focused is Picker open && (Is(open.Title) || Is(ScreenReader.NameOf(open))) ? open : (Picker)Find(picker, i => i.Kind == "picker").Element;
            if (n < -1 || n >= p.Items.Count) throw new PhoneException($"picker '{picker}' has {p.Items.Count} items");
            p.SelectedIndex = n;
            if (focused == p) Focus(null);
        });

        /// <summary>Flips a Switch or CheckBox (found by x:Name, the label on its row, or its on/off text).</summary>
        public void Toggle(string x) => Do(() => ToggleElement(Find(x, n => n.Kind == "switch" || n.Kind == "checkbox").Element));

        static void ToggleElement(Element e)
        {
            if (e is Switch s) s.IsToggled = !s.IsToggled;
            else if (e is CheckBox c) c.IsChecked = !c.IsChecked;
        }

        /// <summary>Scrolls a list (by x:Name; "list" means the first list on screen) to its end: as the renderer does, a
        /// CollectionView with a RemainingItemsThreshold then asks for more rows.</summary>
        public void Scroll(string list) => Do(() =>
        {
            var rows = FindList(list);
            if (rows[0].List is ItemsView iv && iv.RemainingItemsThreshold >= 0 && rows.Any(r => r.Row >= 0)) iv.SendRemainingItemsThresholdReached();
        });

        /// <summary>Swipes row n of a list and invokes its swipe item with the given text.</summary>
        public void Swipe(string list, int n, string item) => Do(() =>
        {
            var row = FindRow(list, n);
            var inside = new List<Node>();
            reader.Walk(row.Element, inside, false, null, null);
            var items = inside.Select(i => i.Element).OfType<SwipeView>().SelectMany(ScreenReader.SwipeItems).ToList();
            var found = items.FirstOrDefault(i => ScreenReader.SwipeText(i) == item)
                ?? items.FirstOrDefault(i => string.Equals(ScreenReader.SwipeText(i)?.Trim(), item.Trim(), StringComparison.OrdinalIgnoreCase))
                ?? throw new PhoneException($"row {n} of '{list}' has no swipe item '{item}' (has: {string.Join(", ", items.Select(ScreenReader.SwipeText))})");
            found.GetType().GetMethod("OnInvoked", System.Type.EmptyTypes)?.Invoke(found, null);
        });

        /// <summary>Chooses the Shell flyout item with this title, and closes the flyout; refused where the shown page or
        /// the Shell disables the flyout.</summary>
        public void Menu(string title) => Do(() =>
        {
            var shell = App.MainPage as Shell ?? throw new PhoneException("the app has no Shell flyout");
            if (ScreenReader.FlyoutDisabled(shell, Shown(shell))) throw new PhoneException("the flyout is disabled on this page");
            var candidates = ((IShellController)shell).GenerateFlyoutGrouping().SelectMany(g => g).ToList();
            var found = candidates.FirstOrDefault(e => ScreenReader.TitleOf(e) == title)
                ?? candidates.FirstOrDefault(e => string.Equals(ScreenReader.TitleOf(e)?.Trim(), title.Trim(), StringComparison.OrdinalIgnoreCase))
                ?? throw new PhoneException($"no flyout item '{title}' (has: {string.Join(", ", candidates.Select(ScreenReader.TitleOf))})");
            MenuElement(found);
        });

        void MenuElement(Element e)
        {
            var shell = (Shell)App.MainPage;
            ((IShellController)shell).OnFlyoutItemSelected(e);
            shell.FlyoutIsPresented = false;
        }

        /// <summary>The Android back button: it dismisses an open picker list, else the top modal page, else the open
        /// flyout, else the main page handles it.</summary>
        public void Back() => Do(() =>
        {
            var root = App.MainPage;
            if (root == null) return;
            var modals = root.Navigation.ModalStack;
            if (focused is Picker) Focus(null);
            else if (modals.Count > 0)
            {
                if (!modals[modals.Count - 1].SendBackButtonPressed()) Observe(root.Navigation.PopModalAsync());
            }
            else if (root is Shell shell && shell.FlyoutIsPresented) shell.FlyoutIsPresented = false;
            else if (!root.SendBackButtonPressed()) { Closed = true; App.SendSleep(); }
        });

        /// <summary>Answers the oldest question: yes (accept), no (cancel), a button's text, or an action sheet button's index.</summary>
        public void Answer(string text) => Do(() =>
        {
            Dialog d;
            lock (dialogs) d = dialogs.FirstOrDefault() ?? throw new PhoneException("no question is on screen");
            bool Is(string s) => s != null && string.Equals(s.Trim(), text.Trim(), StringComparison.OrdinalIgnoreCase);
            bool no = Is("no") || Is(d.Cancel), yes = Is("yes") || Is(d.Accept);
            string result;
            if (d.Kind == "ALERT")
                result = no ? d.Cancel : yes ? d.Accept ?? d.Cancel : throw new PhoneException($"the alert has no button '{text}'");
            else
                result = no ? d.Cancel : Is(d.Destruction) ? d.Destruction : d.Buttons.FirstOrDefault(Is)
                    ?? (int.TryParse(text.Trim(), out int i) && i >= 0 && i < d.Buttons.Count ? d.Buttons[i]
                    : throw new PhoneException($"the action sheet has no button '{text}'"));
            lock (dialogs) dialogs.Remove(d);
            d.Resolve(result);
        });

        // ---- helpers ----

        /// <summary>Runs a user's action on the main loop, then waits until the app is idle.</summary>
        void Do(Action action)
        {
            try { loop.Invoke(action); }
            finally { RunUntilIdle(); }
        }

        /// <summary>Moves the keyboard focus as the platform does: Unfocused on the old input, Focused on the new.</summary>
        void Focus(VisualElement e)
        {
            if (focused == e || FocusedKey == null) return;
            if (focused != null) ((IVisualElementController)focused).SetValueFromRenderer(FocusedKey, false);
            focused = e;
            if (e != null) ((IVisualElementController)e).SetValueFromRenderer(FocusedKey, true);
        }

        void Observe(Task task) => task.ContinueWith(t => { lock (errors) errors.Add(t.Exception.GetBaseException()); }, TaskContinuationOptions.OnlyOnFaulted);

        static void Enabled(VisualElement e) { if (!e.IsEnabled) throw new PhoneException("it is disabled"); }

        static string Blank(string s) => string.IsNullOrEmpty(s) ? null : s;

        /// <summary>Finds an element on screen by x:Name, then by its placeholder/title/row label, then by its text; exact
        /// first, then ignoring case. X ending in #N takes the Nth such element (1-based), e.g. EXECUTA#2.</summary>
        Node Find(string x, Func<Node, bool> fits)
        {
            var nodes = reader.Read(Shown(App?.MainPage), App?.MainPage).Where(n => n.Element != null && fits(n)).ToList();
            string key = x.Trim();
            int hash = key.LastIndexOf('#'), nth = 1;
            if (hash > 0 && int.TryParse(key.Substring(hash + 1), out nth) && nth > 0) key = key.Substring(0, hash).Trim();
            else nth = 1;
            foreach (var comparison in new[] { StringComparison.Ordinal, StringComparison.OrdinalIgnoreCase })
                foreach (var field in new Func<Node, string>[] { n => n.Name, n => n.Label, n => n.Kind == "entry" || n.Kind == "list" ? null : n.Text })
                {
                    var found = nodes.Where(n => string.Equals(field(n)?.Trim(), key, comparison)).ToList();
                    if (found.Count > 0)
                        return found.Count >= nth ? found[nth - 1] : throw new PhoneException($"only {found.Count} element(s) '{key}' on screen");
                }
            throw new PhoneException($"no element '{x}' on screen");
        }

        /// <summary>The rows of a list on screen (one "(empty)" node for an empty list).</summary>
        List<Node> FindList(string list)
        {
            var lists = reader.Read(Shown(App?.MainPage), App?.MainPage).Where(r => r.Kind == "list" && r.Printed).ToList();
            var named = lists.Where(r => string.Equals(r.Label, list, StringComparison.OrdinalIgnoreCase)).ToList();
            if (named.Count == 0 && list == "list") named = lists.Where(r => r.List == lists.FirstOrDefault()?.List).ToList();
            return named.Count > 0 ? named : throw new PhoneException($"no list '{list}' on screen");
        }

        Node FindRow(string list, int n)
        {
            var named = FindList(list);
            return named.FirstOrDefault(r => r.Row == n) ?? throw new PhoneException($"list '{list}' has no row {n} ({named.Count(r => r.Row >= 0)} rows)");
        }

        /// <summary>Turns the phone off: the app goes to sleep, the loop stops.</summary>
        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            if (current == this) current = null;
            try
            {
                loop.Invoke(() =>
                {
                    if (!Closed) App?.SendSleep();
                    MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
                    MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
                });
                RunUntilIdle();
            }
            catch (Exception e) { lock (errors) errors.Add(e); }
            loop.Dispose();
            if (Application.Current == App) Application.ClearCurrent();
        }
    }

    /// <summary>A user's action that cannot be done on the current screen.</summary>
    public sealed class PhoneException : InvalidOperationException
    {
        public PhoneException(string message) : base(message) { }
    }
}
