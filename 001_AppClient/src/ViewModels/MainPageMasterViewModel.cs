/*
 * Supplies MainPageMaster with its six-entry menu and the operator header. The constructor fills
 * MenuItems in the order shown, using each item's index as its Id. It then copies the operator's
 * name, role and avatar from Config and maps the stored login status to an icon and a label. Every
 * property setter goes through Set, which raises PropertyChanged with the caller's property name.
 * As a result, the header refreshes when ChangeState or any setter is called later.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using AppClient.Code;
using AppClient.Pages;
using AppClient.Views;

namespace AppClient.ViewModels
{
    /// <summary>
    /// MainPageMaster's view model: the menu of the main page and
    /// the operator's header (avatar, role, name and online state, from Config).
    /// </summary>
    public class MainPageMasterViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// These are the backing fields of the five notifying string properties below; they are
        /// written only through Set.
        /// </summary>
        string operatorName, operatorRole, operatorAvatar, stateIcon, operatorState;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>One line a page, in menu order; the first opens with the main page.</summary>
        public ObservableCollection<MainPageMenuItem> MenuItems { get; } = new ObservableCollection<MainPageMenuItem>();

        public MainPageMasterViewModel()
        {
            Add("访客", "visitor.png", typeof(VisitorsPage));
            Add("对话", "chat.png", typeof(ChatsPage));
            Add("转接请求", "transfer.png", typeof(TransferRequestPage));
            Add("个人信息", "personal.png", typeof(PersonalPage));
            Add("消息提醒", "remind.png", typeof(RemindPage));
            Add("帮助", "help.png", typeof(HelpPage));
            OperatorName = Config.OperatorName;
            OperatorRole = Config.OperatorRole;
            // An empty Config.Avatar falls back to the bundled staff.png. Otherwise the file name
            // is appended to AvatarURL as it stands.
            OperatorAvatar = string.IsNullOrEmpty(Config.Avatar) ? "staff.png" : Config.AvatarURL + Config.Avatar;
            ChangeState(Config.LoginStatus);
        }

        void Add(string title, string icon, Type page)
        {
            // The Id is the count before adding, so the ids run from 0 to 5 in menu order.
            MenuItems.Add(new MainPageMenuItem { Id = MenuItems.Count, Title = title, Icon = icon, TargetType = page });
        }

        public string OperatorName { get => operatorName; set => Set(ref operatorName, value); }
        public string OperatorRole { get => operatorRole; set => Set(ref operatorRole, value); }
        public string OperatorAvatar { get => operatorAvatar; set => Set(ref operatorAvatar, value); }
        public string StateIcon { get => stateIcon; set => Set(ref stateIcon, value); }
        public string OperatorState { get => operatorState; set => Set(ref operatorState, value); }

        /// <summary>Shows an EnumOperatorStatus value (0, none stored yet, is online, as at login).</summary>
        public void ChangeState(int status)
        {
            // A nonzero value is cast without a check. A number with no named member gives an icon
            // named by the number, such as 7.png, and the label 在线.
            EnumOperatorStatus s = status == 0 ? EnumOperatorStatus.online : (EnumOperatorStatus)status;
            // The icon file is the enum member's name plus .png, e.g. busy.png for
            // EnumOperatorStatus.busy.
            StateIcon = s + ".png";
            OperatorState = s == EnumOperatorStatus.busy ? "忙碌" : s == EnumOperatorStatus.leave ? "离开" : s == EnumOperatorStatus.hide ? "隐身" : "在线";
        }

        void Set(ref string field, string value, [CallerMemberName] string name = null)
        {
            // There is no equality check, so assigning the same value still raises
            // PropertyChanged.
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
