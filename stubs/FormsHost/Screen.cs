// Stands in for the phone's screen: draws what the running Xamarin.Forms app shows as lines of text
// (format in DESIGN.md "FormsHost"), and finds the elements the verbs act on.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FormsHost
{
    public sealed partial class Host
    {
        /// <summary>The page under the popups: the top modal page, else MainPage.</summary>
        Page TopPage()
        {
            var main = App.MainPage;
            var modals = main?.Navigation.ModalStack;
            return modals != null && modals.Count > 0 ? modals[modals.Count - 1] : main;
        }

        /// <summary>The pages shown, outer first (navigation, flyout and tab pages with what they show).</summary>
        static void Chain(Page page, List<Page> into)
        {
            if (page == null) return;
            into.Add(page);
            switch (page)
            {
                case NavigationPage nav: Chain(nav.CurrentPage, into); break;
                case FlyoutPage fly: Chain(fly.Flyout, into); Chain(fly.Detail, into); break;
                case TabbedPage tabs: Chain(tabs.CurrentPage, into); break;
                case CarouselPage car: Chain(car.CurrentPage, into); break;
            }
        }

        /// <summary>Screen text without the printed (~~) lines.</summary>
        string Body()
        {
            var lines = new List<string>();
            Draw(TopPage(), "page", lines);
            foreach (var popup in PopupNavigation.Instance.PopupStack) Draw(popup, "popup", lines);
            lock (_dialogs) lines.AddRange(_dialogs.Select(d => d.Line));
            return string.Join("\n", lines);
        }

        void Draw(Page page, string kind, List<string> lines)
        {
            if (page == null) return;
            page.IsPlatformEnabled = true;
            if (page is NavigationPage nav) { Draw(nav.CurrentPage, kind, lines); return; }
            lines.Add($"== {kind} {page.GetType().FullName} \"{page.Title}\"");
            foreach (var item in page.ToolbarItems) lines.Add($"toolbar {Name(item)}: {item.Text}");
            Seam(page, lines);
            switch (page)
            {
                // Only one of the two is drawn, whereas on a phone an open flyout slides over the
                // detail, which stays partly visible behind it.
                case FlyoutPage fly: Draw(fly.IsPresented ? fly.Flyout : fly.Detail, "page", lines); break;
                case TabbedPage tabs: DrawTabs(tabs.Children, tabs.CurrentPage, lines); break;
                case CarouselPage car: DrawTabs(car.Children, car.CurrentPage, lines); break;
                case ContentPage content: DrawView(content.Content, lines); break;
            }
        }

        void DrawTabs(IEnumerable<Page> children, Page current, List<string> lines)
        {
            foreach (var child in children) lines.Add($"tab {child.Title}" + (child == current ? " *" : ""));
            Draw(current, "page", lines);
        }

        void DrawView(Element e, List<string> lines)
        {
            if (e == null) return;
            if (e is VisualElement ve) { ve.IsPlatformEnabled = true; if (!ve.IsVisible) return; }
            string name = Name(e);
            string off = e is VisualElement v && !v.IsEnabled ? " (disabled)" : "";
            switch (e)
            {
                case Label label:
                    if (HasTap(label)) lines.Add($"tap {name}: {Text(label)}");
                    else if (Text(label).Length > 0) lines.Add($"label: {Text(label)}");
                    foreach (var span in TapSpans(label)) lines.Add($"tap -: {Flat(span.Text)}");
                    break;
                case Button button: lines.Add($"button {name}: {ButtonText(button)}{off}"); break;
                case ImageButton ib: lines.Add($"button {name}: {Source(ib.Source)}{off}"); break;
                case InputView input when input is Entry || input is Editor || input is SearchBar:
                    lines.Add($"entry {name}: \"{Flat(input.Text)}\" ({input.Placeholder}){off}"); break;
                case Switch sw: lines.Add($"switch {name}: {(sw.IsToggled ? "on" : "off")}{off}"); break;
                case Picker picker:
                    lines.Add($"picker {name}: {(picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "")} [{string.Join("|", picker.Items)}]{off}");
                    break;
                case ListView list:
                    if (list.Header is View header) DrawView(header, lines);
                    DrawList(list, name, lines);
                    if (list.Footer is View footer) DrawView(footer, lines);
                    break;
                case TableView table:
                    foreach (var section in table.Root)
                    {
                        if (!string.IsNullOrEmpty(section.Title)) lines.Add($"label: {section.Title}");
                        foreach (var cell in section) DrawCell(cell, lines);
                    }
                    break;
                default:
                    if (HasTap(e)) lines.Add($"tap {name}: {Describe(e)}");
                    break;
            }
            Seam(e, lines);
            if (!(e is ListView || e is TableView || e is Label))
                foreach (var child in Children(e)) DrawView(child, lines);
        }

        void DrawCell(Cell cell, List<string> lines)
        {
            switch (cell)
            {
                case SwitchCell sc: lines.Add($"label: {Flat(sc.Text)}"); lines.Add($"switch {Name(sc)}: {(sc.On ? "on" : "off")}"); break;
                case TextCell tc: lines.Add($"label: {RowText(tc)}"); break;
                case ViewCell vc: DrawView(vc.View, lines); break;
            }
        }

        void DrawList(ListView list, string name, List<string> lines)
        {
            // Every row is printed however many there are, whereas a phone's ListView shows only
            // the rows that fit on screen and brings the others in as it scrolls.
            var rows = Rows(list);
            lines.Add($"list {name}: {rows.Count(r => r.Index >= 0)} rows");
            foreach (var r in rows)
            {
                lines.Add(r.Index < 0 ? $"  -- {RowText(r.Cell)}" : $"  [{r.Index}] {RowText(r.Cell)}");
                if (r.Index >= 0) lines.AddRange(RowTaps(r.Cell).Select(t => "    " + t));
            }
        }

        /// <summary>A row's buttons and image-only taps (its labels' texts are already on the row's line).</summary>
        static IEnumerable<string> RowTaps(Cell cell) => !(cell is ViewCell vc) ? Enumerable.Empty<string>()
            : Descendants(vc.View).Where(d => d is Button || d is ImageButton || (HasTap(d) && !Descendants(d).OfType<Label>().Any()))
                .Select(d => d switch
                {
                    Button b => $"button {Name(b)}: {ButtonText(b)}",
                    ImageButton ib => $"button {Name(ib)}: {Source(ib.Source)}",
                    _ => $"tap {Name(d)}: {Describe(d)}",
                });

        /// <summary>What a button shows: its text, else its image's file.</summary>
        static string ButtonText(Button b) => string.IsNullOrEmpty(b.Text) ? Source(b.ImageSource) : Flat(b.Text);

        /// <summary>A list's cells in order: group headers (Index -1) and rows numbered across groups.</summary>
        static List<(int Index, int Group, int InGroup, Cell Cell)> Rows(ListView list)
        {
            var result = new List<(int, int, int, Cell)>();
            var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            int n = 0;
            if (!list.IsGroupingEnabled)
                for (int i = 0; i < items.Count; i++) result.Add((n++, 0, i, items[i]));
            else
                for (int g = 0; g < items.Count; g++)
                {
                    var group = items.GetGroup(g);
                    if (group.HeaderContent != null) result.Add((-1, g, -1, group.HeaderContent));
                    for (int i = 0; i < group.Count; i++) result.Add((n++, g, i, group[i]));
                }
            foreach (var row in result)
                if (row.Item4 is ViewCell vc && vc.View != null) Enable(vc.View);
            return result;
        }

        static void Enable(Element e)
        {
            if (e is VisualElement ve) ve.IsPlatformEnabled = true;
            foreach (var child in Children(e)) Enable(child);
        }

        static string RowText(Cell cell) => cell switch
        {
            SwitchCell sc => Join(new[] { sc.Text, sc.On ? "on" : "off" }),
            TextCell tc => Join(new[] { tc.Text, tc.Detail }),
            EntryCell ec => Join(new[] { ec.Label, ec.Text }),
            ViewCell vc => Join(Descendants(vc.View).OfType<Label>().Select(Text)),
            _ => "",
        };

        static string Join(IEnumerable<string> texts) => string.Join(" | ", texts.Where(t => !string.IsNullOrEmpty(t)));

        /// <summary>What a tappable image or layout shows: its labels' texts, else its image.</summary>
        static string Describe(Element e)
        {
            if (e is Image image) return Source(image.Source);
            var all = Descendants(e).ToList();
            var text = Join(all.OfType<Label>().Select(Text));
            if (text.Length > 0) return text;
            var first = all.OfType<Image>().FirstOrDefault();
            return first != null ? Source(first.Source) : "";
        }

        /// <summary>Visible descendants, in tree order (the element itself first).</summary>
        static IEnumerable<Element> Descendants(Element e)
        {
            if (e == null || (e is VisualElement ve && !ve.IsVisible)) yield break;
            yield return e;
            foreach (var child in Children(e))
                foreach (var d in Descendants(child)) yield return d;
        }

        static IEnumerable<Element> Children(Element e) =>
            e is ListView || e is TableView ? Enumerable.Empty<Element>() : ((IElementController)e).LogicalChildren.ToList();

        static void Seam(Element e, List<string> lines)
        {
            var method = e.GetType().GetMethod("ScreenLines", BindingFlags.Public | BindingFlags.Instance, System.Type.EmptyTypes);
            if (method != null && method.Invoke(e, null) is IEnumerable<string> extra) lines.AddRange(extra);
        }

        static bool HasTap(Element e) => e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

        static IEnumerable<Span> TapSpans(Label label) =>
            label.FormattedText?.Spans.Where(s => s.GestureRecognizers.OfType<TapGestureRecognizer>().Any()) ?? Enumerable.Empty<Span>();

        static string Name(Element e) => string.IsNullOrEmpty(e.StyleId) ? "-" : e.StyleId;

        static string Text(Label label) =>
            Flat(label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text);

        static string Flat(string text) => (text ?? "").Replace("\r\n", " ").Replace('\n', ' ');

        static string Source(ImageSource source) => source switch
        {
            FileImageSource f => f.File,
            UriImageSource u => u.Uri?.ToString(),
            null => "",
            _ => source.GetType().Name,
        };

        // ---- finding what a verb acts on: the top popup if any, else the page ----

        /// <summary>Everything the user can reach now, in screen order.</summary>
        List<Element> Reachable()
        {
            var all = new List<Element>();
            var popup = PopupNavigation.Instance.PopupStack.LastOrDefault();
            Collect(popup ?? TopPage(), all);
            return all;
        }

        void Collect(Page page, List<Element> into)
        {
            if (page == null) return;
            if (page is NavigationPage nav) { Collect(nav.CurrentPage, into); return; }
            into.Add(page);
            into.AddRange(page.ToolbarItems);
            switch (page)
            {
                case FlyoutPage fly: Collect(fly.IsPresented ? fly.Flyout : fly.Detail, into); break;
                case TabbedPage tabs: into.AddRange(tabs.Children); Collect(tabs.CurrentPage, into); break;
                case CarouselPage car: into.AddRange(car.Children); Collect(car.CurrentPage, into); break;
                case ContentPage content: CollectView(content.Content, into); break;
            }
        }

        static void CollectView(Element e, List<Element> into)
        {
            foreach (var d in Descendants(e))
            {
                into.Add(d);
                if (d is Label label) into.AddRange(TapSpans(label));
                if (d is ListView list)
                {
                    if (list.Header is View header) CollectView(header, into);
                    foreach (var row in Rows(list)) { into.Add(row.Cell); if (row.Cell is ViewCell vc) CollectView(vc.View, into); }
                    if (list.Footer is View footer) CollectView(footer, into);
                }
                if (d is TableView table)
                    foreach (var cell in table.Root.SelectMany(s => s)) { into.Add(cell); if (cell is ViewCell vc) CollectView(vc.View, into); }
            }
        }

        /// <summary>The first reachable element named so (x:Name), else the first whose text is so.</summary>
        T Find<T>(string nameOrText, Func<T, string> text = null) where T : class
        {
            var all = Reachable().OfType<T>().ToList();
            return all.FirstOrDefault(e => (e as Element)?.StyleId == nameOrText)
                ?? (text == null ? null : all.FirstOrDefault(e => text(e) == nameOrText))
                ?? throw new InvalidOperationException($"no {typeof(T).Name.ToLowerInvariant()} '{nameOrText}' on the screen");
        }

        static string TextOf(Element e) => e switch
        {
            Label l => Text(l),
            Button b => string.IsNullOrEmpty(b.Text) ? Source(b.ImageSource) : b.Text,
            ImageButton ib => Source(ib.Source),
            MenuItem m => m.Text,
            Page p => p.Title,
            Span s => s.Text,
            TextCell tc => tc.Text,
            SwitchCell sc => sc.Text,
            Image i => Source(i.Source),
            InputView iv => iv.Placeholder,
            _ => null,
        };

        /// <summary>The Text a user types into: an Entry's, Editor's, SearchBar's, or another view's (not a label's
        /// or button's) public settable string Text, e.g. a combo box stand-in's.</summary>
        static PropertyInfo TypedText(Element e) =>
            e is View && !(e is Label || e is Button)
                ? e.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .FirstOrDefault(p => p.Name == "Text" && p.PropertyType == typeof(string) && p.SetMethod?.IsPublic == true)
                : null;

        /// <summary>What a typeable view shows while empty: its placeholder, else a Placeholder or Watermark property.</summary>
        static string Hint(Element e) => e is InputView iv ? iv.Placeholder
            : (e.GetType().GetProperty("Placeholder") ?? e.GetType().GetProperty("Watermark"))?.GetValue(e) as string;

        /// <summary>The view to type into: named so, else showing that placeholder, else "-n", the n-th one printed
        /// with name "-" ("-" alone is "-1"; views inside list rows are not printed, so not counted).</summary>
        View Typeable(string nameOrHint)
        {
            var all = Reachable().OfType<View>().Where(v => TypedText(v) != null).ToList();
            var unnamed = all.Where(v => string.IsNullOrEmpty(v.StyleId) && !InRow(v)).ToList();
            int n = nameOrHint == "-" ? 1 : nameOrHint.StartsWith("-") && int.TryParse(nameOrHint.Substring(1), out var k) ? k : 0;
            return all.FirstOrDefault(v => v.StyleId == nameOrHint) ?? all.FirstOrDefault(v => Hint(v) == nameOrHint)
                ?? (n >= 1 && n <= unnamed.Count ? unnamed[n - 1] : null)
                ?? throw new InvalidOperationException($"nothing to type into named or showing '{nameOrHint}'");
        }

        static bool InRow(Element e)
        {
            for (; e != null; e = e.Parent) if (e is Cell c && c.Parent is ListView) return true;
            return false;
        }
    }
}
