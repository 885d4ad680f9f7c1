/*
 * Backs the menu pane: the constructor binds a new view model and selects its first menu item.
 * While the page is visible, it listens for edit-dialog messages and refreshes the operator name
 * from Config. Tapping the login state offers four statuses in an action sheet. The chosen status
 * is sent to the server on a worker thread, and the view model changes only after the server
 * confirms it.
 */
using AppClient.Code;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppClient.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPageMaster : ContentPage
    {
        /// <summary>
        /// Public handle to MenuItemsListView, assigned in the constructor after
        /// InitializeComponent has created the XAML elements.
        /// </summary>
        public ListView ListView;
        private ViewModels.MainPageMasterViewModel ViewModel = null;

        public MainPageMaster()
        {
            InitializeComponent();
            ViewModel = new ViewModels.MainPageMasterViewModel();
            this.BindingContext = ViewModel;
            ListView = MenuItemsListView;
            // Requires MenuItems to hold at least one entry, otherwise indexing throws during
            // construction.
            ListView.SelectedItem = ViewModel.MenuItems[0];
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Subscribed only while the page is shown; OnDisappearing must unsubscribe with the
            // same sender type, argument type and message key, or the handler stays registered.
            MessagingCenter.Subscribe<Views.Personal.EditDialog, Tuple<int, object>>(this, Consts.Message_Personal_Update, (_sender, _arg) => MsgCallBack(_sender, _arg));
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Unsubscribe<Views.Personal.EditDialog, Tuple<int, object>>(this, Consts.Message_Personal_Update);
        }

        private void MsgCallBack(Views.Personal.EditDialog sender, Tuple<int, object> data)
        {
            // Only code 0 is acted on, and the name is re-read from Config rather than taken from
            // the tuple's object.
            if (data.Item1 == 0)
            {
                ViewModel.OperatorName = Config.OperatorName;
            }
        }

        private async void LoginState_Tapped(object sender, EventArgs e)
        {
            string action = await DisplayActionSheet("在线状态", "取消", null, "在线", "忙碌", "离开", "隐身");
            EnumOperatorStatus status = EnumOperatorStatus.online;
            // Cancel returns early; any label not matched below keeps the default online status.
            if (string.Compare(action, "取消") == 0) return;
            if (string.Compare(action, "在线") == 0)
            {
                status = EnumOperatorStatus.online;
            }
            else if (string.Compare(action, "忙碌") == 0)
            {
                status = EnumOperatorStatus.busy;
            }
            else if (string.Compare(action, "离开") == 0)
            {
                status = EnumOperatorStatus.leave;
            }
            else if (string.Compare(action, "隐身") == 0)
            {
                status = EnumOperatorStatus.hide;
            }
            // ChangeState yields the status number on success or -1 on any failure, in which case
            // a toast is shown and the view model is left as it was.
            int ret = await ChangeState(status);
            if (ret == -1)
            {
                DependencyService.Get<IToast>().ShortAlert(Res.Main.String59);
                return;
            }
            ViewModel.ChangeState(ret);
        }

        private async Task<int> ChangeState(EnumOperatorStatus status)
        {
            // The blocking HTTP call runs on a thread-pool thread so the awaiting UI handler is
            // not held up.
            return await Task.Run(() =>
            {
                Dictionary<string, string> pr = new Dictionary<string, string>();
                pr.Add("status", ((int)status).ToString());

                // DateTime.Now.Ticks makes each request URL distinct.
                string url = Config.ServerURL + "API/Client/login.ashx?accountid=" + Config.AccountID + "&_t=" + DateTime.Now.Ticks;

                string res = RequestCommon.HttpGetData(url, "changestatus", pr);
                bool success = false;
                // A response equal to "connect err" is treated as failure without parsing.
                if (string.Compare("connect err", res) != 0)
                {
                    JObject jo = null;
                    // Text that is not valid JSON or not a JSON object leaves jo null, which is
                    // handled as an error and logged.
                    try { jo = JsonConvert.DeserializeObject(res) as JObject; } catch (JsonException) { }
                    if (jo == null || Code.Common.CheckData.Check_Bool(jo["IsError"]))
                    {
                        Code.Common.LogHelper.Log("frmMain-ChangeStatus:Msg=" + Code.Common.CheckData.Check_String(jo?["Msg"]));
                    }
                    else
                    {
                        // The global login status is written only after the server reports no
                        // error.
                        Config.LoginStatus = (int)status;
                        success = true;
                    }
                }

                if (success)
                {
                    return (int)status;
                }

                return -1;

            });

        }
    }
}
