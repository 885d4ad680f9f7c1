/*
 * Holds the state for rating a washer after a service. The star value arrives as text through the
 * "StarRateConverter" message, the comment is bound through Commentary, and
 * SendQualificationCommand posts both for the stored order id. On success it hides the rating
 * form, resets the stored wash status to 0 and broadcasts "QualificationDone". Washer name and
 * photo are read from Settings on every get.
 */
using System;
using System.Windows.Input;
using AppClient.Helpers;
using AppClient.Models;
using AppClient.Services;
using AppClient.Views;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;

namespace AppClient.ViewModels
{
    public class QualificationPageViewModel : BaseViewModel
    {
        public string WasherName { get { return Settings.WasherFullName; } }
        public string WasherPhoto { get { return Settings.WasherUrlPicture; } }

        private string _commentary;
        public string Commentary
        {
            get { return _commentary; }
            set { _commentary = value; OnPropertyChanged("Commentary"); }
        }

        private bool _showCalification;
        public bool ShowCalification
        {
            get { return _showCalification; }
            // HasCalificationDone is derived as the inverse of this flag, so the setter has to
            // raise a change for both names or bindings to it would go stale.
            set { _showCalification = value; OnPropertyChanged("ShowCalification"); 
                OnPropertyChanged("HasCalificationDone");
            }
        }
        public bool HasCalificationDone { get { return !_showCalification; } }
        /// <summary>
        /// Zero means no star has been received yet; it is only set through the message handler,
        /// which parses the text.
        /// </summary>
        public int WasherQualification { get; set; }

        public ICommand SendQualificationCommand { get; set; }
        private WashServices _washService;

        public QualificationPageViewModel()
        {
            _washService = new WashServices();
            SendQualificationCommand = new Command(OnSendQualification);

            ShowCalification = true;

            MessagingCenter.Subscribe<string>(
                this, "StarRateConverter", (args) => {
                    SetWasherQualification(args);
                }
            );
        }

        private async void OnSendQualification(object obj)
        {
            try
            {
                // Sending is blocked until a star value arrives, so an unrated form never reaches
                // the service.
                if (WasherQualification == 0)
                {
                    ToastDialogsHelper.ShowDialog("Calificación", "Debes ingresar una calificación antes de enviar");
                    return;
                }
                
                // The loading indicator is hidden again both after the response and in the catch,
                // so a thrown request doesn't leave it on screen.
                ToastDialogsHelper.Loading(true);
                var response = await _washService.SendWasherQualification(Settings.OrderId, new WasherQualificationModel {
                    value = WasherQualification, commentary = Commentary
                });
                ToastDialogsHelper.Loading(false);

                // An unsuccessful response changes nothing, so the form stays visible and the user
                // can send again.
                if (response.success)
                {
                    ShowCalification = false;
                    // The status is reset before the message goes out, because the receiving view
                    // model reads Settings.CurrentWashStatus when it handles "QualificationDone".
                    Settings.CurrentWashStatus = 0;
                    MessagingCenter.Send<string>("QualificationDone", "QualificationDone");
                }

            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                ToastDialogsHelper.Loading(false);
            }
        }

        private void SetWasherQualification(string value)
        {
            // int.Parse throws FormatException for text that isn't an integer, and neither this
            // method nor its message handler catches it.
            WasherQualification = int.Parse(value);
        }
    }

}
