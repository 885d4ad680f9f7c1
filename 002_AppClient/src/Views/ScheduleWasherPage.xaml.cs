/*
 * Lets the user pick a wash date and block on a calendar, then continue. The constructor makes the
 * view model the binding context and styles its month view; GoToNext checks the view model's
 * IsDateComplete flag. It then either ends a reschedule through the Settings flags and opens
 * service review, or pushes the extra-services page.
 */
using AppClient.Helpers;
using AppClient.ViewModels;
using System;
using Syncfusion.SfCalendar.XForms;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace AppClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScheduleWasherPage : ContentPage
    {
        private ScheduleWashPageViewModel _viewModel;
        public ScheduleWasherPage()
        {
            InitializeComponent();
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
            
            // The same instance is kept in _viewModel so GoToNext reads the IsDateComplete value
            // that the bindings update.
            BindingContext =
                _viewModel = new ScheduleWashPageViewModel();

            _viewModel.monthViewSettings.CurrentMonthBackgroundColor = Color.Transparent;
            _viewModel.monthViewSettings.CurrentMonthTextColor = Color.Black;           
            _viewModel.monthViewSettings.DayFontSize = 20;
            _viewModel.monthViewSettings.DayHeaderFontSize = 18;
            _viewModel.monthViewSettings.BorderColor = Color.Transparent;
            _viewModel.monthViewSettings.TodayBorderColor = Color.FromHex("#95D600");
            _viewModel.monthViewSettings.TodaySelectionBackgroundColor = Color.FromHex("95D600");
            _viewModel.monthViewSettings.DateSelectionColor = Color.FromHex("95D600");
            _viewModel.monthViewSettings.SelectedDayTextColor = Color.White;
            _viewModel.monthViewSettings.DisabledTextColor = Color.FromHex("#D1D1D1");

            calendar.SelectedDate = DateTime.Now;
            // This caps selection at six days ahead; for example, if the page opens on a Monday,
            // the following Sunday is the last date that can be chosen.
            calendar.MaxDate = DateTime.Now.AddDays(6);
        }

        async void GoToNext(object sender, EventArgs e)
        {
            if(!_viewModel.IsDateComplete)
            {
                await DisplayAlert("Bloque no seleccionado","Debe Seleccionar un bloque para continuar", "Aceptar");
                return;
            }
            // IsReSchedule is cleared before navigating, so the next pass through this page takes
            // the extra-services path.
            if (Settings.IsReSchedule)
            {
                Settings.SendNow = false;
                Settings.IsReSchedule = false;
                NavigationHelper.GoToServiceReviewPage();
            }
            else
            {
                await NavigationHelper.PushPage(new ExtraServicePage());
            }
        }
    }
}
