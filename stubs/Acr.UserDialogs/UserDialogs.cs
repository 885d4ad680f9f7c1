// Stands in for Acr.UserDialogs: alerts, confirms and action sheets go through
// Application.Current.MainPage's DisplayAlert/DisplayActionSheet (which FormsHost shows and answers);
// toasts and the loading indicator are printed through FormsHost's printing seam ("~~ ..."): an
// indicator prints "~~ loading <title>" when shown and "~~ loading end <title>" when that shown one
// is hidden.
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Acr.UserDialogs
{
    public class ConfirmConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; } = "Ok";
        public string CancelText { get; set; } = "Cancel";
    }

    public interface IProgressDialog
    {
        void Show();
        void Hide();
    }

    public class UserDialogs
    {
        public static UserDialogs Instance { get; } = new UserDialogs();

        static Page Page => Application.Current.MainPage;

        internal static void Print(string line) =>
            MessagingCenter.Send<object, string>(new object(), "FormsHost.Print", line);

        public Task AlertAsync(string message, string title = null, string okText = "Ok")
            => Page.DisplayAlert(title, message, okText);

        public Task<bool> ConfirmAsync(ConfirmConfig config)
            => Page.DisplayAlert(config.Title, config.Message, config.OkText, config.CancelText);

        public Task<string> ActionSheetAsync(string title, string cancel, string destructive, System.Threading.CancellationToken? cancelToken = null, params string[] buttons)
            => Page.DisplayActionSheet(title, cancel, destructive, buttons);

        public void Toast(string message, TimeSpan? dismissTimer = null) => Print("~~ toast " + message);

        public IProgressDialog Loading(string title = null) => new Progress(title);

        sealed class Progress : IProgressDialog
        {
            readonly string _title;
            bool _shown;
            public Progress(string title) { _title = title; }
            public void Show() { _shown = true; Print("~~ loading " + _title); }
            public void Hide() { if (_shown) Print("~~ loading end " + _title); _shown = false; }
        }
    }
}
