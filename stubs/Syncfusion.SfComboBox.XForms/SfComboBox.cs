// Stand-in for Syncfusion.SfComboBox.XForms (not served here; the real control is paid). The box
// really holds its items and choice: Text that names an item of DataSource (by DisplayMemberPath,
// ignoring case) selects that item, and a selected item shows its name as Text. There is no drawn
// drop-down: ScreenLines() gives FormsHost `combo <name>: "<text>" [<item>|<item>…]`, the items
// filtered by the typed text when AllowFiltering is on. Unlicensed (see Syncfusion.Licensing):
// the first control put on a page prints the trial notice.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Syncfusion.Licensing;
using Xamarin.Forms;

namespace Syncfusion.XForms.ComboBox
{
    public enum MultiSelectMode { None, Delimiter }

    public enum ComboBoxMode { Suggest, SuggestAppend }

    public enum SuggestionBoxPlacement { Bottom, Top }

    public class SfComboBox : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(
            nameof(Text), typeof(string), typeof(SfComboBox), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SfComboBox)b).SelectByText((string)n));

        public static readonly BindableProperty DataSourceProperty =
            BindableProperty.Create(nameof(DataSource), typeof(IEnumerable), typeof(SfComboBox), null);

        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(
            nameof(SelectedItem), typeof(object), typeof(SfComboBox), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SfComboBox)b).ShowSelected(n));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public IEnumerable DataSource
        {
            get { return (IEnumerable)GetValue(DataSourceProperty); }
            set { SetValue(DataSourceProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public string DisplayMemberPath { get; set; }
        public bool ShowBorder { get; set; } = true;
        public Color BorderColor { get; set; }
        public double MaximumDropDownHeight { get; set; }
        public MultiSelectMode MultiSelectMode { get; set; }
        public bool IsEditableMode { get; set; }
        public bool AllowFiltering { get; set; }
        public ComboBoxMode ComboBoxMode { get; set; }
        public SuggestionBoxPlacement SuggestionBoxPlacement { get; set; }

        public IEnumerable<string> ScreenLines()
        {
            var text = Text ?? "";
            var names = Items().Select(NameOf);
            if (AllowFiltering && text != "")
                names = names.Where(n => n.ToLowerInvariant().Contains(text.ToLowerInvariant()));
            var name = string.IsNullOrEmpty(StyleId) ? "-" : StyleId;
            yield return "combo " + name + ": \"" + text + "\" [" + string.Join("|", names) + "]";
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            if (Parent != null)
                SyncfusionLicenseProvider.ShowTrialNotice();
        }

        IEnumerable<object> Items()
        {
            return DataSource == null ? Enumerable.Empty<object>() : DataSource.Cast<object>().ToList();
        }

        string NameOf(object item)
        {
            if (item == null)
                return "";
            var property = string.IsNullOrEmpty(DisplayMemberPath) ? null : item.GetType().GetProperty(DisplayMemberPath);
            var value = property != null ? property.GetValue(item) : item;
            return value?.ToString() ?? "";
        }

        void SelectByText(string text)
        {
            if (string.IsNullOrEmpty(text))
                return;
            var match = Items().FirstOrDefault(i => string.Equals(NameOf(i), text, System.StringComparison.OrdinalIgnoreCase));
            if (match != null && !Equals(match, SelectedItem))
                SelectedItem = match;
        }

        void ShowSelected(object item)
        {
            if (item != null && NameOf(item) != "" && NameOf(item) != Text)
                Text = NameOf(item);
        }
    }
}
