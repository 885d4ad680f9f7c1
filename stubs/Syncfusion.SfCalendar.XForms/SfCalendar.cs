// Stand-in for Syncfusion.SfCalendar.XForms (not served here; the real control is paid). The
// calendar really holds its dates: a selection outside MinDate..MaxDate (by day) is refused, and
// a new selection runs SelectionChangedCommand with the date. There is no drawn month grid:
// ScreenLines() gives FormsHost "calendar <name>: <Month yyyy>, selected <yyyy-MM-dd|none>" and
// the selectable days, and a day typed as yyyy-MM-dd (Text, FormsHost's "type") is selected as a
// tap on it would be. HeaderView is shown as the calendar's content. Unlicensed (see
// Syncfusion.Licensing): the first control put on a page prints the trial notice.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Input;
using Syncfusion.Licensing;
using Xamarin.Forms;

namespace Syncfusion.SfCalendar.XForms
{
    public class SfCalendar : ContentView
    {
        public static readonly BindableProperty SelectedDateProperty = BindableProperty.Create(
            nameof(SelectedDate), typeof(DateTime?), typeof(SfCalendar), null, BindingMode.TwoWay,
            coerceValue: (b, v) => ((SfCalendar)b).InRange((DateTime?)v) ? v : ((SfCalendar)b).SelectedDate,
            propertyChanged: (b, o, n) => ((SfCalendar)b).OnSelectionChanged((DateTime?)n));

        public static readonly BindableProperty MinDateProperty =
            BindableProperty.Create(nameof(MinDate), typeof(DateTime), typeof(SfCalendar), DateTime.MinValue);

        public static readonly BindableProperty MaxDateProperty =
            BindableProperty.Create(nameof(MaxDate), typeof(DateTime), typeof(SfCalendar), DateTime.MaxValue);

        public static readonly BindableProperty MonthViewSettingsProperty =
            BindableProperty.Create(nameof(MonthViewSettings), typeof(MonthViewSettings), typeof(SfCalendar), null);

        public static readonly BindableProperty SelectionChangedCommandProperty =
            BindableProperty.Create(nameof(SelectionChangedCommand), typeof(ICommand), typeof(SfCalendar), null);

        public DateTime? SelectedDate
        {
            get { return (DateTime?)GetValue(SelectedDateProperty); }
            set { SetValue(SelectedDateProperty, value); }
        }

        public DateTime MinDate
        {
            get { return (DateTime)GetValue(MinDateProperty); }
            set { SetValue(MinDateProperty, value); }
        }

        public DateTime MaxDate
        {
            get { return (DateTime)GetValue(MaxDateProperty); }
            set { SetValue(MaxDateProperty, value); }
        }

        public MonthViewSettings MonthViewSettings
        {
            get { return (MonthViewSettings)GetValue(MonthViewSettingsProperty); }
            set { SetValue(MonthViewSettingsProperty, value); }
        }

        public ICommand SelectionChangedCommand
        {
            get { return (ICommand)GetValue(SelectionChangedCommandProperty); }
            set { SetValue(SelectionChangedCommandProperty, value); }
        }

        /// <summary>The text screen's tap on a day: "yyyy-MM-dd" selects it (within MinDate..MaxDate).</summary>
        public string Text
        {
            get { return SelectedDate.HasValue ? Day(SelectedDate.Value) : ""; }
            set
            {
                if (DateTime.TryParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var day))
                    SelectedDate = day;
            }
        }

        public int NumberOfWeeksInView { get; set; } = 6;

        public int FirstDayofWeek { get; set; }

        public View HeaderView
        {
            get { return Content; }
            set { Content = value; }
        }

        public IEnumerable<string> ScreenLines()
        {
            var selected = SelectedDate.HasValue && SelectedDate.Value != default(DateTime) ? SelectedDate : null;
            var month = (selected ?? DateTime.Now).ToString("MMMM yyyy", CultureInfo.InvariantCulture);
            var name = string.IsNullOrEmpty(StyleId) ? "-" : StyleId;
            yield return "calendar " + name + ": " + month + ", selected " + (selected.HasValue ? Day(selected.Value) : "none");
            if (MinDate != DateTime.MinValue || MaxDate != DateTime.MaxValue)
                yield return "  days " + (MinDate == DateTime.MinValue ? "…" : Day(MinDate)) + ".." + (MaxDate == DateTime.MaxValue ? "…" : Day(MaxDate));
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            if (Parent != null)
                SyncfusionLicenseProvider.ShowTrialNotice();
        }

        bool InRange(DateTime? date)
        {
            return !date.HasValue || date.Value.Date >= MinDate.Date && date.Value.Date <= MaxDate.Date;
        }

        void OnSelectionChanged(DateTime? date)
        {
            var command = SelectionChangedCommand;
            if (date.HasValue && command != null && command.CanExecute(date.Value))
                command.Execute(date.Value);
        }

        static string Day(DateTime date)
        {
            return date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }
    }

    // How the month grid would be coloured; kept, not drawn.
    public class MonthViewSettings
    {
        public Color CurrentMonthBackgroundColor { get; set; }
        public Color CurrentMonthTextColor { get; set; }
        public double DayFontSize { get; set; }
        public double DayHeaderFontSize { get; set; }
        public Color BorderColor { get; set; }
        public Color TodayBorderColor { get; set; }
        public Color TodaySelectionBackgroundColor { get; set; }
        public Color DateSelectionColor { get; set; }
        public Color SelectedDayTextColor { get; set; }
        public Color DisabledTextColor { get; set; }
    }
}
