/*
 * Runs the sign-in screen. The constructor wires the button and shows the app version, and
 * OnAppearing refills the fields from Config and picks a status. The click handler validates the
 * inputs, then does all network work on a background task. That task first asks the DS server for
 * host names and builds WebURL and ServerURL from them. It then sends the credentials to the login
 * endpoint and copies the reply's Data fields and lists into Config and OperatorCacheManager.
 * Every UI change from the task goes through Device.BeginInvokeOnMainThread; on success MainPage
 * replaces this page, otherwise a toast shows the matching tip.
 */
using AppClient.Code;
using AppClient.Code.Common;
using AppClient.Code.Models;
using static AppClient.Code.PlatformInfoService;
using AppClient.Pages;
using AppClient.Res;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        /// <summary>
        /// 上次状态：1=在线
        /// </summary>
        int Status
        {
            // Sent as the "status" parameter of the login request and copied to Config.LoginStatus
            // on success; OnAppearing loads it from Config.LoginStatus and falls back to online
            // when that is 0.
            get;set;
        }

        public LoginPage()
        {
            InitializeComponent();
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
            btnLogin.Clicked += BtnLogin_Clicked;
            labVersion.Text = PlatformInfo.GetAppVersion();
        }

        /// <summary>
        /// Shows or hides the wait panel with the given text and disables all four inputs while it
        /// is shown, so a second click cannot start another login until a failure path hides the
        /// panel again.
        /// </summary>
        void SetWaitVisible(bool isvisible,string txt= "正在登录，请稍等...")
        {
            slWait.IsVisible = isvisible;
            labWait.Text = txt;
            AccountID.IsEnabled = OperatorName.IsEnabled =  Password.IsEnabled = btnLogin.IsEnabled =! isvisible;
        }

        void BtnLogin_Clicked(object sender, EventArgs e)
        {
            // The password is captured here for the background task, which may replace it with its
            // encrypted form when it differs from Config.ClientPWD.
            string pass = Password.Text;
            // AccountID and OperatorName are written to Config before validation, so a rejected
            // attempt still changes them; an account id of 0 counts as missing.
            Config.AccountID = CheckData.Check_Long(AccountID.Text);
            Config.OperatorName = OperatorName.Text;
            // Checks run in field order and stop at the first empty one, moving focus to it
            // without any message.
            if (Config.AccountID == 0)
            {
                AccountID.Focus();
                return;
            }
            if (string.IsNullOrEmpty(Config.OperatorName))
            {
                OperatorName.Focus();
                return;
            }
            if (string.IsNullOrEmpty(pass))
            {
                Password.Focus();
                return;
            }
            SetWaitVisible(true, "正在登录，请稍等...");
            // Everything below runs off the UI thread. An exception not caught inside reaches the
            // outer catch, which logs it and hides the wait panel but shows no toast.
            Task.Run(() => {
                try
                {
                    //判断本次密码和上次密码是否相同
                    if (string.Compare(Config.ClientPWD, pass) != 0)
                    {
                        //不相同表示有修改过,需要加密
                        pass = Encryption.Encrypt32Bit(pass);
                    }

                    // At this point pass is either the value saved in Config.ClientPWD, which
                    // OnAppearing put in the box and is sent as is, or newly typed text passed
                    // through Encryption.Encrypt32Bit; error collects the tip for a failed login.
                    ErrorCodeItem error = new ErrorCodeItem();
                    DSItem dsModel = null;
                    string ret = string.Empty;
                    JObject obj = null;
                    string url = string.Empty;
                    //1、访问DS，获取WebURL,ServerURL
                    url = Res.Editon.DSServer + "API/Client/ds.ashx?username=" + System.Web.HttpUtility.UrlEncode(Config.OperatorName) + "&clientid=" + System.Web.HttpUtility.UrlEncode(Config.ClientID) + "&accountid=" + Config.AccountID + "&_t=" + DateTime.Now.Ticks;
                    // The _t tick count makes each URL distinct. An empty reply or the literal
                    // "connect err" is treated as a network failure.
                    ret = RequestCommon.HttpGetData(url, "gethost", null);
                    if (string.IsNullOrEmpty(ret) || string.Compare("connect err", ret) == 0)
                    {
                        Device.BeginInvokeOnMainThread(()=> {
                            error.code = ret;
                            error.tip = Login.String1; //网络链接错误
                            SetWaitVisible(false, "正在登录，请稍等...");
                            DependencyService.Get<IToast>().ShortAlert(error.tip);
                        });
                        return;
                    }
                    // A reply that is not a JSON object, or whose IsError is true, is logged and
                    // reported as a service error, ending the attempt before any login request.
                    obj = Newtonsoft.Json.JsonConvert.DeserializeObject(ret) as JObject;
                    if (obj == null || CheckData.Check_Bool(obj["IsError"]))
                    {
                        LogHelper.Log("LoginPage-HostLogin:ret=" + ret);
                        Device.BeginInvokeOnMainThread(()=> {
                            error.code = ret;
                            error.tip = Login.String4; // 服务错误
                            SetWaitVisible(false, "正在登录，请稍等...");
                            DependencyService.Get<IToast>().ShortAlert(error.tip);
                        });
                        return;
                    }
                    dsModel = new DSItem();
                    dsModel.accountid = CheckData.Check_Int(obj["Data"]["accountid"]);
                    dsModel.host = CheckData.Check_String(obj["Data"]["host"]);
                    dsModel.clienthost = CheckData.Check_String(obj["Data"]["clienthost"]);
                    dsModel.updateurl = CheckData.Check_String(obj["Data"]["updateurl"]);
                    Config.WebURL = "https://" + dsModel.host + "/";
                    Config.ServerURL = "https://" + (string.IsNullOrEmpty(dsModel.clienthost) ? dsModel.host : dsModel.clienthost) + "/";

                    //2、开始登录
                    url = Config.ServerURL + "API/Client/login.ashx?act=login&accountid=" + Config.AccountID;
                    Dictionary<string, string> dic = new Dictionary<string, string>();
                    dic.Add("username", Config.OperatorName);
                    dic.Add("password", pass);
                    dic.Add("mac", Config.ClientID);
                    dic.Add("clientid", Config.ClientID);
                    // The push token is sent only when ReceivePush is 1; otherwise the field is
                    // empty.
                    dic.Add("devicetoken", Config.ReceivePush == 1 ? Config.DeviceToken : "");
                    dic.Add("version", PlatformInfo.GetAppVersion());
                    // Platform code: 1 for Android, 2 for iOS, 0 for any other runtime platform.
                    int device = 0;
                    if (Device.RuntimePlatform == "Android") device = 1;
                    else if (Device.RuntimePlatform == "iOS") device = 2;
                    dic.Add("device", device.ToString());
                    dic.Add("status", Status.ToString());
                    dic.Add("zip", "1");
                    ret = RequestCommon.HttpGet(url, dic, "");
                    //判断是否登录成功
                    bool success = false;
                    // Unlike the DS step, failures here only set error.tip; the toast comes from
                    // the single main-thread block after this branch.
                    if (string.IsNullOrEmpty(ret) || string.Compare("connect err", ret) == 0)
                    {
                        error.tip = Login.String1; //网络链接错误
                    }
                    else
                    {
                        // The request asked for zip=1, so the reply goes through
                        // GZipUtil.DecompressString before parsing; a result that is not a JSON
                        // object gives String2.
                        obj = Newtonsoft.Json.JsonConvert.DeserializeObject(GZipUtil.DecompressString(ret)) as JObject;
                        if (obj == null)
                        {
                            error.tip = Login.String2;
                        }
                        else
                        {
                            string tip = string.Empty;
                            if (CheckData.Check_Bool(obj["IsError"]))
                            {
                                // Known Msg values map to specific tips, and any other text falls
                                // to String9; the raw message is kept in error.code and logged.
                                string msg = obj["Msg"].ToString();
                                error.code = msg;
                                if (string.Compare(msg, "param error") == 0 || string.Compare(msg, "clientid error") == 0)
                                {
                                    tip = Login.String3;// 非法的访问
                                }
                                else if (string.Compare(msg, "accountid error") == 0)
                                {
                                    tip = Login.String4; // 服务错误
                                }
                                else if (string.Compare(msg, "expired error") == 0)
                                {
                                    tip = Login.String5; // 已过期
                                }
                                else if (string.Compare(msg, "username error") == 0)
                                {
                                    tip = Login.String6; // 用户名错误
                                }
                                else if (string.Compare(msg, "password error") == 0)
                                {
                                    tip = Login.String7; // 密码错误
                                }
                                else if (string.Compare(msg, "temp password error") == 0)
                                {
                                    tip = Login.String11; // 临时密码已过期
                                }
                                else if (string.Compare(msg, "update db error") == 0 || string.Compare(msg, "update cache error") == 0)
                                {
                                    tip = Login.String8; // 更新本地缓存错误
                                }
                                else if (string.Compare(msg, "login location error") == 0)
                                {
                                    tip = Login.String10; // 登录地域限制错误
                                }
                                else if (string.Compare(msg, "maxonlines error") == 0)
                                {
                                    tip = Login.String13; // 超过最大在线数
                                }
                                else
                                {
                                    tip = Login.String9; // 未知错误
                                }
                                error.tip = tip;
                                LogHelper.Log("frmLogin-Login:msg=" + msg);
                            }
                            else
                            {
                                //登录成功
                                //1、保存操作员列表,操作员组列表,角色列表
                                List<DummyOperatorItem> operatorlist = Newtonsoft.Json.JsonConvert.DeserializeObject<List<DummyOperatorItem>>(obj["Data"]["operators"].ToString());
                                // The three lists go into OperatorCacheManager first, because the
                                // role and avatar lookups below read them back from that cache.
                                OperatorCacheManager.AddListToCache(operatorlist);
                                List<OperatorGroupItem> operatorgrouplist = Newtonsoft.Json.JsonConvert.DeserializeObject<List<OperatorGroupItem>>(obj["Data"]["groups"].ToString());
                                OperatorCacheManager.AddListToCache(operatorgrouplist);
                                List<RoleItem> rolelist = Newtonsoft.Json.JsonConvert.DeserializeObject<List<RoleItem>>(obj["Data"]["roles"].ToString());
                                OperatorCacheManager.AddListToCache(rolelist);
                                //获取DS的数据
                                Config.UpdateURL = dsModel.updateurl;

                                //获取基础数据
                                Config.OperatorID = CheckData.Check_Long(obj["Data"]["operatorid"]);
                                Config.GroupID = CheckData.Check_Long(obj["Data"]["groupid"]);
                                Config.RoleID = CheckData.Check_Long(obj["Data"]["roleid"]);
                                RoleItem role = OperatorCacheManager.GetCacheModel<RoleItem>(Config.RoleID);
                                // A role id missing from the cache gives permission 0 and the name
                                // "未知角色".
                                Config.Permission = role != null ? role.permission : 0;
                                Config.OperatorRole = role != null ? role.rolename : "未知角色";
                                Config.SID = CheckData.Check_Long(obj["Data"]["sid"]);
                                Config.HistoryPWD = CheckData.Check_String(obj["Data"]["hpwd"]);
                                Config.ClientPWD = CheckData.Check_String(obj["Data"]["clientpwd"]);
                                Config.AccountPermission = CheckData.Check_Long(obj["Data"]["accountpermission"]);
                                Config.LoginTicks = CheckData.Check_Long(obj["Data"]["loginticks"]);
                                Config.Avatar = OperatorCacheManager.GetCacheModel<DummyOperatorItem>(Config.OperatorID).avatar;
                                Config.LoginStatus = Status;
                                Config.CustomerVisibleFields = CheckData.Check_String(obj["Data"]["customervisiblefields"]);
                                Config.CustomerFieldsName = CheckData.Check_String(obj["Data"]["customerfieldsname"]);
                                Config.RobotID = CheckData.Check_String(obj["Data"]["robotid"]);
                                Config.RobotName = CheckData.Check_String(obj["Data"]["robotname"]);
                                Config.RobotSignature = CheckData.Check_String(obj["Data"]["robotsignature"]);
                                Config.RobotAvatar = CheckData.Check_String(obj["Data"]["robotavatar"]);
                                Config.MPHost = CheckData.Check_String(obj["Data"]["mphost"]);
                                Config.WeChatHost = CheckData.Check_String(obj["Data"]["wechathost"]);
                                // MiYunBind is true only when the reply holds exactly 1.
                                Config.MiYunBind = CheckData.Check_Int(obj["Data"]["miyunbind"]) == 1;
                                Config.RunState = 1;
                                // success is set before the server cache loads, so an exception in
                                // LoadServerCache is only logged and the login still counts as
                                // successful.
                                success = true;
                                try
                                {
                                    // Only the wait text changes while LoadServerCache runs on
                                    // this background thread; the inputs stay disabled.
                                    Device.BeginInvokeOnMainThread(()=> {
                                        SetWaitVisible(true, "正在加载数据，请稍等...");
                                    });
                                    //加载服务器缓存数据
                                    SynchData.Instance.LoadServerCache();
                                }
                                catch (Exception ex)
                                {
                                    LogHelper.Log("LoginPage-BtnLogin_Clicked:" + ex.ToString());
                                }
                            }
                        }
                    }
                    Device.BeginInvokeOnMainThread(()=> {
                        if (success)
                        {
                            // MainPage goes in beneath this page and this page is popped, so
                            // MainPage becomes current and LoginPage leaves the stack;
                            // AppGlobal.Start runs without awaiting the pop.
                            Navigation.InsertPageBefore(new MainPage(), this);
                            Navigation.PopAsync();
                            //执行开始操作
                            AppGlobal.Start();
                        }
                        else
                        {
                            // Failure path for both the network and server errors of the login
                            // step: the panel is hidden, the inputs are re-enabled and the tip is
                            // shown.
                            SetWaitVisible(false, "正在登录，请稍等...");
                            DependencyService.Get<IToast>().ShortAlert(error.tip);
                        }
                    });
                }
                catch (Exception ex)
                {
                    LogHelper.Log("LoginPage-BtnLogin_Clicked:" + ex.ToString());
                    Device.BeginInvokeOnMainThread(()=> {
                        SetWaitVisible(false, "正在登录，请稍等...");
                    });
                }
            });
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                // KeyboardFlags.None turns off capitalization, spellcheck and suggestions for the
                // operator name.
                OperatorName.Keyboard = Keyboard.Create(KeyboardFlags.None);
                // An account id of 0 is shown as an empty box, which the click handler then treats
                // as missing.
                AccountID.Text = Config.AccountID == 0 ? "" : Config.AccountID.ToString();
                OperatorName.Text = Config.OperatorName;
                // The saved ClientPWD fills the box, so submitting it unchanged skips the
                // encryption step in the login task.
                Password.Text = Config.ClientPWD;
                Status = Config.LoginStatus;
                // 0 means no earlier status was saved, so the online status is used by default.
                if (Status == 0) Status = (int)EnumOperatorStatus.online; //默认为在线
            }
            catch (Exception ex)
            {
                LogHelper.Log("LoginPage-OnAppearing:" + ex.ToString());
            }
        }
    }
}
