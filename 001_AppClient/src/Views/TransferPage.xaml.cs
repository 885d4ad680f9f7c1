/*
 * Shows a list of operators that the current chat session can be handed to, and sends the transfer
 * request. The constructor stores the session, creates the view model and wires up the list-tap
 * and search-text events. OnAppearing and each search edit call LoadItems with a filter string and
 * the session's current operator id. The transfer button closes the page first, then posts the
 * request on a background thread and returns to the main thread only to show a toast if the
 * request failed.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AppClient.Code;
using AppClient.Code.Common;
using AppClient.Code.Models;
using AppClient.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TransferPage : ContentPage
    {

        /// <summary>
        /// Yields null when BindingContext is not a TransferViewModel, which OnAppearing checks
        /// before loading.
        /// </summary>
        TransferViewModel ViewModel => BindingContext as TransferViewModel;

        DummyOperatorItem selectedItem = null;

        /// <summary>
        /// Supplies the session id sent with a transfer and the operator id passed to every list
        /// load.
        /// </summary>
        DummySessionItem Session = null;


        public TransferPage(DummySessionItem session)
        {
            InitializeComponent();

            Session = session;

            BindingContext = new TransferViewModel();

            operatorList.ItemTapped += OperatorList_ItemTapped;

            searchBar.TextChanged += SearchBar_TextChanged;

        }


        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {

                string txt = searchBar.Text.Trim();

                // Reloads the list on each text change using the trimmed text; any exception,
                // including one from an empty search bar, is logged rather than thrown.
                ViewModel.LoadItems(txt, Session.currentoperatorid);

            }
            catch (Exception ex)
            {
                LogHelper.Log("TransferPage-SearchBar_TextChanged:" + ex.ToString());
            }
        }


        private void Transfer(object sender, EventArgs args)
        {
            try
            {

                Button button = (Button)sender;

                // The target operator id comes from the button's CommandParameter, so each row's
                // button carries its own operator.
                long targetoperatorid = CheckData.Check_Long(button.CommandParameter.ToString());

                // The page is gone before the request finishes, so failure can only be reported by
                // a toast.
                Navigation.PopAsync();

                Task.Run(() => {

                    try
                    {


                        Dictionary<string, string> parameters = new Dictionary<string, string>();
                        parameters.Add("sessionid", Session.sessionid.ToString());
                        parameters.Add("targetoperatorid", targetoperatorid.ToString());

                        parameters.Add("remark", string.Empty);

                    // Appending the current ticks as _t changes the URL on every call.
                    string geturl = Config.ServerURL + "API/Client/oaction.ashx?accountid=" + Config.AccountID + "&_t=" + DateTime.Now.Ticks;

                        string txtResult = RequestCommon.HttpGetData(geturl, "transferchat", parameters);

                        bool success = false;

                        JObject jo = null;


                        string msg = string.Empty;

                        // success stays false when the helper returns "connect err", when the
                        // reply is not a JSON object, or when IsError is true.
                        if (string.Compare("connect err", txtResult) != 0)
                        {
                            jo = JsonConvert.DeserializeObject(txtResult) as JObject;
                            if (jo != null && !CheckData.Check_Bool(jo["IsError"]))
                            {
                                success = true;
                            }               
                        }

                        // The toast must run on the UI thread; a successful transfer shows
                        // nothing.
                        Device.BeginInvokeOnMainThread(() => {

                            if (!success)
                            {
                                DependencyService.Get<IToast>().ShortAlert(Res.Main.String59);
                            }

                        });

                    }
                    catch (Exception ex)
                    {
                        LogHelper.Log("TransferPage-Transfer:" + ex.ToString());
                    }

                });

            }
            catch (Exception ex)
            {
                LogHelper.Log("TransferPage-Transfer:" + ex.ToString());
            }
        }


        private void OperatorList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {

                ListView lv = sender as ListView;

                if (lv.SelectedItem == null)
                    return;

                // A tap on an item that is not a DummyOperatorItem leaves selectedItem null.
                selectedItem = lv.SelectedItem as DummyOperatorItem;
                if (selectedItem == null)
                    return;

            }
            catch (Exception ex)
            {
                LogHelper.Log("TransferPage-OperatorList_ItemTapped:" + ex.ToString());
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (ViewModel == null)
                return;

            // Skips reloading while the view model reports it is busy.
            if (ViewModel.IsBusy)
                return;

            // An empty filter loads the list unfiltered.
            ViewModel.LoadItems("", Session.currentoperatorid);

        }

    }

}
