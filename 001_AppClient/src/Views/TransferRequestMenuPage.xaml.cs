/*
 * Shows a popup of choices for one transfer item. Reject, accept and ignore each raise
 * OnTransferAct with the matching OpenTransferAct value as an int and the item's sessionid, then
 * close the popup. Close only dismisses it and raises nothing.
 */
using System;

using AppClient.Code;
using AppClient.Code.Models;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppClient.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TransferRequestMenuPage: Rg.Plugins.Popup.Pages.PopupPage
	{
        /// <summary>
        /// With no subscriber, a choice is dropped but the popup still closes.
        /// </summary>
        public event OnTransferActHandler OnTransferAct;
		TransferItem transferItem = null;

		public TransferRequestMenuPage(TransferItem ti)
		{
			InitializeComponent();
			transferItem = ti;
		}

		/// <summary>
		/// transferItem.sessionid is read only when a handler is attached.
		/// </summary>
		void OnReject(object sender, EventArgs e)
		{
            if (OnTransferAct != null)
                OnTransferAct((int)OpenTransferAct.Reject, transferItem.sessionid);
            // The pop is not awaited, so the handler has already run when the pop starts.
            this.Navigation.PopPopupAsync();
        }

		void OnAccept(object sender, EventArgs e)
		{
            if (OnTransferAct != null)
                OnTransferAct((int)OpenTransferAct.Accept, transferItem.sessionid);
            this.Navigation.PopPopupAsync();
        }

		void OnIgnore(object sender, EventArgs e)
		{
            if (OnTransferAct != null)
                OnTransferAct((int)OpenTransferAct.Ignore, transferItem.sessionid);
            this.Navigation.PopPopupAsync();
        }

		/// <summary>
		/// Unlike the three choice handlers, this awaits the pop.
		/// </summary>
		async void OnClose(object sender, EventArgs e)
		{
			await this.Navigation.PopPopupAsync();
        }
	}
}
