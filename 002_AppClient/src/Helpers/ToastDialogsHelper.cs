/*
 * Wraps Acr.UserDialogs calls for alerts, confirmations, toasts, action sheets and a loading
 * indicator, all with fixed Spanish labels. The action sheet methods return the chosen label text,
 * so callers must compare against these same strings.
 */
using Acr.UserDialogs;
using System;
using System.Threading.Tasks;

namespace AppClient.Helpers
{
    public static class ToastDialogsHelper
    {
        public static void ShowDialog(string title, string description)
        {
            // AlertAsync is not awaited, so this returns before the user dismisses the alert.
            UserDialogs.Instance.AlertAsync(description, title, "Ok");
        }

        public static async Task<bool> ShowConfirmDialog(string title, string message)
        {
            var result = await UserDialogs.Instance.ConfirmAsync(new ConfirmConfig
            {
                Message = message,
                Title = title,
                CancelText = "Cancelar",
                OkText = "Ok"
            });

            // True when the user pressed "Ok", false for "Cancelar".
            return result;
        }

        public static void ShowToast(string description)
        {
            UserDialogs.Instance.Toast(description, TimeSpan.FromMilliseconds(6000));
        }

        public static async Task<string> ShowPrioritySelector()
        {
            var low = "Baja";
            var medium = "Media";
            var high = "Alta";

            // Options are listed from highest to lowest priority.
            string[] strs = new string[] { high, medium, low };
            var result = await UserDialogs.Instance.ActionSheetAsync("Prioridad", "Cancelar", null, null, strs);
            return result;
        }

        /// <summary>
        /// Created on the first show and then reused.
        /// </summary>
        static IProgressDialog loading;

        /// <summary>
        /// Pass true to show the "Cargando" indicator and false to hide it; both act on the one
        /// indicator kept here.
        /// </summary>
        public static void Loading(bool show)
        {
            // Reusing the cached dialog means repeated shows and hides toggle a single indicator,
            // while a hide before any show does nothing.
            if (show)
            {
                (loading = loading ?? UserDialogs.Instance.Loading("Cargando")).Show();
            }
            else
            {
                loading?.Hide();
            }
        }

        public static async Task<string> ShowGalleryOrQualify()
        {
            var viewPhotos = "Ver fotos";
            var rateWasher = "Calificar lavador";

            string[] strs = new string[] { viewPhotos, rateWasher };
            var result = await UserDialogs.Instance.ActionSheetAsync("Opciones", "Cancelar", null, null, strs);
            return result;
        }
    }
}
