// Stands in for the phone itself around a Xamarin.Forms app: runs it on one main thread, shows its
// screen as text, answers its alerts, and drives it with a user's verbs (tap, type, back…), as text
// commands (Run) or as C# calls for tests. See DESIGN.md "FormsHost".
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Rg.Plugins.Popup.Events;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FormsHost
{
    public sealed partial class Host
    {
        /// <summary>MessagingCenter message (sender object, argument the whole line "~~ …") that stand-ins print with.</summary>
        public const string PrintMessage = "FormsHost.Print";

        public static Host Current { get; private set; }
        public Application App { get; }
        public bool Quitting { get; internal set; }

        readonly List<string> _printed = new List<string>();
        readonly List<Dialog> _dialogs = new List<Dialog>();
        List<Page> _shown = new List<Page>();
        readonly HashSet<Page> _laidOut = new HashSet<Page>();
        int _mark, _shownUpTo;
        string _lastBody;

        public Host(Application app)
        {
            Platform.Setup();
            Current?.Detach();
            Current = this;
            Platform.Loop.Crashed = e => Print($"?? crash {e.GetType().Name}: {e.Message}");
            App = app;
            Application.Current = app;
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (p, a) => Open(new Dialog { Alert = a }));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (p, a) => Open(new Dialog { Sheet = a }));
            MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (p, a) => Open(new Dialog { Prompt = a }));
            MessagingCenter.Subscribe<object, string>(this, PrintMessage, (s, line) => Print(line));
            PopupNavigation.Instance.Pushed += OnPopupPushed;
            PopupNavigation.Instance.PopAllAsync(false);
            app.PropertyChanged += OnAppPropertyChanged;
            app.SendStart();
            Settle();
        }

        void Detach()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
            MessagingCenter.Unsubscribe<Page, PromptArguments>(this, Page.PromptSignalName);
            MessagingCenter.Unsubscribe<object, string>(this, PrintMessage);
            PopupNavigation.Instance.Pushed -= OnPopupPushed;
        }

        void OnPopupPushed(object sender, PopupNavigationEventArgs e) => e.Page.IsPlatformEnabled = true;

        // On the phone a new MainPage replaces the window's content, modals included; with no platform,
        // Forms keeps the modal stack on the Application, under the new page.
        void OnAppPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(Application.MainPage)) return;
            var modals = typeof(NavigationProxy).GetField("_modalStack", BindingFlags.Instance | BindingFlags.NonPublic);
            ((Lazy<List<Page>>)modals.GetValue(((Application)sender).NavigationProxy)).Value.Clear();
        }

        // ---- screen and printed lines ----

        /// <summary>The screen now: pages, popups, open dialogs, then the ~~ lines printed since the last verb.</summary>
        public string Screen()
        {
            Enter();
            Sync();
            lock (_printed) return string.Join("\n", new[] { Body() }.Concat(_printed.Skip(_mark)).Where(l => l.Length > 0));
        }

        /// <summary>The "show" verb: the screen now.</summary>
        public string Show() => Screen();

        /// <summary>The "quit" verb: Run stops.</summary>
        public void Quit() => Quitting = true;

        /// <summary>Every ~~ (and ?? crash) line printed since this host started.</summary>
        public IReadOnlyList<string> Printed { get { lock (_printed) return _printed.ToList(); } }

        void Print(string line) { lock (_printed) _printed.Add(line); Platform.Loop.Wake(); }

        /// <summary>Pumps the main thread until the screen satisfies <paramref name="predicate"/>, at most <paramref name="seconds"/>.</summary>
        public bool WaitFor(Func<string, bool> predicate, double seconds = 10)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (true)
            {
                if (predicate(Screen())) return true;
                if (DateTime.UtcNow >= end) return false;
                Pump(0.05);
            }
        }

        public bool WaitFor(string text, double seconds = 10) => WaitFor(s => s.Contains(text), seconds);

        // ---- the main thread ----

        void Enter() => Platform.Loop.BindToCurrentThread();

        /// <summary>Runs the main thread's queue, timers and animations for this long (real time).</summary>
        public void Pump(double seconds)
        {
            Enter();
            var end = DateTime.UtcNow.AddSeconds(seconds);
            do
            {
                if (Platform.Loop.RunOnce()) Sync();
                else Platform.Loop.Wait((int)Math.Clamp((end - DateTime.UtcNow).TotalMilliseconds, 0, 20));
            } while (DateTime.UtcNow < end);
        }

        /// <summary>Pumps until nothing has been due for a moment (at most 2 s).</summary>
        void Settle()
        {
            Enter();
            Sync();
            var end = DateTime.UtcNow.AddSeconds(2);
            var idleSince = DateTime.UtcNow;
            while (DateTime.UtcNow < end && DateTime.UtcNow - idleSince < TimeSpan.FromMilliseconds(80))
            {
                bool ran = Platform.Loop.RunOnce();
                if (ran) Sync(); else Platform.Loop.Wait(10);
                if (ran || Platform.Loop.Animating) idleSince = DateTime.UtcNow;
            }
        }

        /// <summary>What the platform does as pages come and go: enable them, lay them out, send Appearing/Disappearing.</summary>
        void Sync()
        {
            var shown = new List<Page>();
            Chain(TopPage(), shown);
            foreach (var page in shown.Concat(PopupNavigation.Instance.PopupStack))
            {
                page.IsPlatformEnabled = true;
                if (page.Width <= 0 && _laidOut.Add(page))
                    try { page.Layout(new Rectangle(0, 0, 360, 640)); } catch (Exception e) { Platform.Loop.Crashed(e); }
            }
            var gone = _shown.Where(p => !shown.Contains(p)).Reverse().ToList();
            var come = shown.Where(p => !_shown.Contains(p)).ToList();
            _shown = shown;
            foreach (var page in gone) page.SendDisappearing();
            foreach (var page in come) page.SendAppearing();
        }

        // ---- dialogs (DisplayAlert, DisplayActionSheet, DisplayPromptAsync) ----

        sealed class Dialog
        {
            public AlertArguments Alert;
            public ActionSheetArguments Sheet;
            public PromptArguments Prompt;

            public string Line =>
                Alert != null ? $"!! alert \"{Alert.Title}\" \"{Alert.Message}\" [{Buttons(Alert.Accept, Alert.Cancel)}]"
                : Sheet != null ? $"!! sheet \"{Sheet.Title}\" [{string.Join("|", Choices)}]"
                : $"!! prompt \"{Prompt.Title}\" \"{Prompt.Message}\" \"{Prompt.InitialValue}\" ({Prompt.Placeholder}) [{Buttons(Prompt.Accept, Prompt.Cancel)}]";

            IEnumerable<string> Choices => new[] { Sheet.Destruction }.Concat(Sheet.Buttons ?? new string[0]).Append(Sheet.Cancel).Where(b => b != null);

            static string Buttons(string accept, string cancel) => string.Join("/", new[] { accept, cancel }.Where(b => b != null));

            /// <summary>Closes the dialog with the button (or, for a prompt, the text) given; false if it is not one of its buttons.</summary>
            public bool Answer(string text)
            {
                if (Alert != null)
                {
                    if (text != Alert.Accept && text != Alert.Cancel && !(Alert.Accept == null && text == "")) return false;
                    Alert.SetResult(Alert.Accept != null && text == Alert.Accept);
                }
                else if (Sheet != null)
                {
                    if (!Choices.Contains(text)) return false;
                    Sheet.SetResult(text);
                }
                else Prompt.SetResult(text == Prompt.Cancel ? null : text);
                return true;
            }
        }

        void Open(Dialog dialog) { lock (_dialogs) _dialogs.Add(dialog); }

        // ---- verbs ----

        /// <summary>Button click, tap gesture, tab, toolbar or menu item, a row's text, a table cell; "background" taps outside the top popup.</summary>
        public void Tap(string nameOrText)
        {
            Begin();
            var popup = PopupNavigation.Instance.PopupStack.LastOrDefault();
            if (nameOrText == "background" && popup != null) popup.SendBackgroundClick();
            else
            {
                var all = Reachable();
                var target = all.Where(e => e.StyleId == nameOrText).Concat(all.Where(e => TextOf(e) == nameOrText))
                    .FirstOrDefault(CanTap) ?? throw new InvalidOperationException($"nothing to tap named or showing '{nameOrText}'");
                DoTap(target);
            }
            Settle();
        }

        static bool CanTap(Element e) => TapTarget(e) != null;

        // The element that takes a tap on e: itself if it reacts, else the nearest ancestor with a tap gesture or the list row.
        static Element TapTarget(Element e)
        {
            for (var x = e; x != null && !(x is Page); x = x.Parent)
            {
                if (x is Button || x is ImageButton || x is MenuItem || x is Cell) return x;
                if (x is Span s && s.GestureRecognizers.OfType<TapGestureRecognizer>().Any()) return x;
                if (HasTap(x)) return x;
            }
            return e is Page p && (p.Parent is TabbedPage || p.Parent is CarouselPage) ? p : null;
        }

        static void DoTap(Element e)
        {
            var target = TapTarget(e);
            switch (target)
            {
                case Button b: if (!b.IsEnabled) throw new InvalidOperationException($"button '{b.Text}' is disabled"); ((IButtonController)b).SendClicked(); break;
                case ImageButton ib: if (!ib.IsEnabled) throw new InvalidOperationException("button is disabled"); ib.SendClicked(); break;
                case MenuItem m: ((IMenuItemController)m).Activate(); break;
                case Span s: foreach (var g in s.GestureRecognizers.OfType<TapGestureRecognizer>().ToList()) g.SendTapped(s.Parent?.Parent as View); break;
                case View v: foreach (var g in v.GestureRecognizers.OfType<TapGestureRecognizer>().ToList()) g.SendTapped(v); break;
                case Cell c when c.Parent is ListView list:
                    var row = Rows(list).FirstOrDefault(r => r.Cell == c && r.Index >= 0);
                    if (row.Cell != null) TapRow(list, row);
                    break;
                case Cell c: typeof(Cell).GetMethod("OnTapped", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, null); break;
                case Page p when p.Parent is TabbedPage tabs: tabs.CurrentPage = p; break;
                case Page p when p.Parent is CarouselPage car: car.CurrentPage = (ContentPage)p; break;
            }
        }

        static void TapRow(ListView list, (int Index, int Group, int InGroup, Cell Cell) row)
        {
            if (list.IsGroupingEnabled) list.NotifyRowTapped(row.Group, row.InGroup, row.Cell);
            else list.NotifyRowTapped(row.InGroup, row.Cell);
        }

        /// <summary>Types into an Entry, Editor, SearchBar or other view with a settable Text (a combo box) found by
        /// name, placeholder (or watermark), or "-n", the n-th printed as "-" (focus, Text, unfocus).</summary>
        public void Type(string nameOrPlaceholder, string text)
        {
            Begin();
            var input = Typeable(nameOrPlaceholder);
            var focus = (BindablePropertyKey)typeof(VisualElement).GetField("IsFocusedPropertyKey", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(null);
            ((IElementController)input).SetValueFromRenderer(focus, true);
            TypedText(input).SetValue(input, text);
            ((IElementController)input).SetValueFromRenderer(focus, false);
            Settle();
        }

        /// <summary>The keyboard's done/search key (Completed, SearchButtonPressed).</summary>
        public void Enter(string nameOrPlaceholder)
        {
            Begin();
            switch (Typeable(nameOrPlaceholder))
            {
                case Entry entry: entry.SendCompleted(); break;
                case Editor editor: editor.SendCompleted(); break;
                case SearchBar bar: bar.OnSearchButtonPressed(); break;
            }
            Settle();
        }

        /// <summary>Taps row <paramref name="index"/> (numbered across groups) of a list ("-" or null: the first list): ItemTapped and ItemSelected;
        /// with <paramref name="nameOrText"/>, taps what is so named or shown in that row instead (a delete button's image, a radio's tap).</summary>
        public void Row(string listName, int index, string nameOrText = null)
        {
            Begin();
            var list = listName == null || listName == "-" ? Reachable().OfType<ListView>().FirstOrDefault() : Find<ListView>(listName);
            if (list == null) throw new InvalidOperationException("no list on the screen");
            var row = Rows(list).Where(r => r.Index == index).DefaultIfEmpty((-1, 0, 0, null)).First();
            if (row.Cell == null) throw new InvalidOperationException($"list '{listName}' has no row {index}");
            if (nameOrText == null) TapRow(list, row);
            else
            {
                var inRow = new List<Element>();
                if (row.Cell is ViewCell vc) CollectView(vc.View, inRow);
                DoTap(inRow.Where(e => e.StyleId == nameOrText).Concat(inRow.Where(e => TextOf(e) == nameOrText)).FirstOrDefault(CanTap)
                    ?? throw new InvalidOperationException($"row {index} of list '{listName}' has nothing to tap named or showing '{nameOrText}'"));
            }
            Settle();
        }

        /// <summary>A long press: the element's LongPressedHandler delegate if set, else its LongPressed event.</summary>
        public void Hold(string nameOrText)
        {
            Begin();
            var all = Reachable();
            var e = all.FirstOrDefault(x => x.StyleId == nameOrText) ?? all.FirstOrDefault(x => TextOf(x) == nameOrText)
                ?? throw new InvalidOperationException($"nothing named or showing '{nameOrText}'");
            for (; e != null; e = e.Parent)
            {
                var type = e.GetType();
                var handler = (type.GetField("LongPressedHandler")?.GetValue(e) ?? type.GetProperty("LongPressedHandler")?.GetValue(e)) as Delegate;
                if (handler == null && type.GetEvent("LongPressed") != null)
                    for (var t = type; t != null && handler == null; t = t.BaseType)
                        handler = t.GetField("LongPressed", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)?.GetValue(e) as Delegate;
                if (handler == null) continue;
                var count = handler.Method.GetParameters().Length;
                handler.DynamicInvoke(count == 0 ? new object[0] : count == 1 ? new object[] { e } : new object[] { e, EventArgs.Empty });
                Settle();
                return;
            }
            throw new InvalidOperationException($"'{nameOrText}' takes no long press");
        }

        /// <summary>The navigation bar's menu button: the shown flyout (master-detail) page opens.</summary>
        public void Menu()
        {
            Begin();
            var fly = _shown.OfType<FlyoutPage>().LastOrDefault() ?? throw new InvalidOperationException("no menu on this page");
            fly.IsPresented = true;
            Settle();
        }

        public void Toggle(string nameOrText)
        {
            Begin();
            var all = Reachable();
            var target = all.Where(e => e.StyleId == nameOrText).Concat(all.Where(e => e is SwitchCell sc && sc.Text == nameOrText))
                .FirstOrDefault(e => e is Switch || e is SwitchCell) ?? throw new InvalidOperationException($"no switch '{nameOrText}'");
            if (target is Switch sw) sw.IsToggled = !sw.IsToggled;
            else ((SwitchCell)target).On = !((SwitchCell)target).On;
            Settle();
        }

        public void Pick(string name, int index)
        {
            Begin();
            var picker = Find<Picker>(name);
            if (index < 0 || index >= picker.Items.Count) throw new InvalidOperationException($"picker '{name}' has no item {index}");
            picker.SelectedIndex = index;
            Settle();
        }

        /// <summary>Answers the open dialog shown last: an alert's or sheet's button text, or a prompt's text (its cancel text cancels).</summary>
        public void Answer(string text)
        {
            Begin();
            Dialog dialog;
            lock (_dialogs) dialog = _dialogs.LastOrDefault();
            if (dialog == null) throw new InvalidOperationException("no dialog is open");
            if (!dialog.Answer(text ?? "")) throw new InvalidOperationException($"the dialog has no button '{text}'");
            lock (_dialogs) _dialogs.Remove(dialog);
            Settle();
        }

        /// <summary>The back key: the top popup (unless it handles back itself), an open menu, then the page (modal, navigation).</summary>
        public void Back()
        {
            Begin();
            var popup = PopupNavigation.Instance.PopupStack.LastOrDefault();
            var fly = _shown.OfType<FlyoutPage>().FirstOrDefault(f => f.IsPresented);
            if (popup != null) { if (!popup.SendBackButtonPressed()) PopupNavigation.Instance.RemovePageAsync(popup); }
            else if (fly != null) fly.IsPresented = false;
            else TopPage()?.SendBackButtonPressed();
            Settle();
        }

        /// <summary>Lets timers, polling and background work run for this long.</summary>
        public void Wait(double seconds) { Begin(); Pump(seconds); Settle(); }

        /// <summary>The home key: the app goes to the background (OnSleep).</summary>
        public void Sleep() { Begin(); App.SendSleep(); Settle(); }

        /// <summary>Back to the app from the background (OnResume).</summary>
        public void Resume() { Begin(); App.SendResume(); Settle(); }

        void Begin()
        {
            Enter();
            Sync();
            lock (_printed) _mark = _printed.Count;
        }

        // ---- text commands ----

        /// <summary>Runs one text command (show, tap, type, enter, row, hold, menu, toggle, pick, answer, back, wait, sleep, resume, quit).</summary>
        public void Do(string command)
        {
            var line = command.Trim();
            int space = line.IndexOf(' ');
            string verb = space < 0 ? line : line.Substring(0, space), rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            switch (verb)
            {
                case "": case "show": Begin(); break;
                case "tap": Tap(rest); break;
                case "type":
                    var inputs = Reachable().Where(i => TypedText(i) != null).SelectMany(i => new[] { i.StyleId, Hint(i) }).Where(n => !string.IsNullOrEmpty(n));
                    var target = inputs.Where(n => rest == n || rest.StartsWith(n + " ")).OrderByDescending(n => n.Length).FirstOrDefault()
                        ?? (space < 0 ? rest : rest.Split(' ')[0]);
                    Type(target, rest.Length > target.Length ? rest.Substring(target.Length + 1) : ""); break;
                case "enter": Enter(rest); break;
                case "row":
                    var parts = rest.Split(' ', 3);
                    if (parts.Length == 3 && int.TryParse(parts[1], out var at)) Row(parts[0], at, parts[2]);
                    else Row(Head(rest), int.Parse(Last(rest)));
                    break;
                case "hold": Hold(rest); break;
                case "menu": Menu(); break;
                case "toggle": Toggle(rest); break;
                case "pick": Pick(Head(rest), int.Parse(Last(rest))); break;
                case "answer": Answer(rest); break;
                case "back": Back(); break;
                case "wait": Wait(double.Parse(rest, System.Globalization.CultureInfo.InvariantCulture)); break;
                case "sleep": Sleep(); break;
                case "resume": Resume(); break;
                case "quit": Quit(); break;
                default: throw new InvalidOperationException($"unknown command '{verb}'");
            }
        }

        static string Head(string text) => text.Contains(' ') ? text.Substring(0, text.LastIndexOf(' ')) : "-";
        static string Last(string text) => text.Substring(text.LastIndexOf(' ') + 1);

        /// <summary>The command loop: reads commands until end of input or quit, printing the screen whenever it changes.</summary>
        public void Run(TextReader input, TextWriter output)
        {
            var commands = new BlockingCollection<string>();
            var reader = new Thread(() =>
            {
                try { string l; while ((l = input.ReadLine()) != null) commands.Add(l); }
                finally { commands.CompleteAdding(); }
            }) { IsBackground = true };
            reader.Start();
            bool echo = input != Console.In || Console.IsInputRedirected;
            Settle();
            Show(output, true);
            while (!Quitting)
            {
                if (commands.TryTake(out var command, 30))
                {
                    if (echo) output.WriteLine("> " + command);
                    try { Do(command); }
                    catch (Exception e) when (e is InvalidOperationException || e is FormatException)
                    {
                        output.WriteLine("?? " + e.Message);
                    }
                    catch (Exception e) { output.WriteLine($"?? crash {e.GetType().Name}: {(e.InnerException ?? e).Message}"); }
                    Show(output, command.Trim() == "show" || command.Trim() == "");
                }
                else if (commands.IsCompleted) break;
                else { Pump(0.05); Show(output, false); }
                output.Flush();
            }
            output.Flush();
        }

        void Show(TextWriter output, bool always)
        {
            Sync();
            var body = Body();
            List<string> fresh;
            lock (_printed) { fresh = _printed.Skip(_shownUpTo).ToList(); _shownUpTo = _printed.Count; }
            if (always || body != _lastBody) output.WriteLine(body);
            _lastBody = body;
            foreach (var line in fresh) output.WriteLine(line);
        }
    }
}
