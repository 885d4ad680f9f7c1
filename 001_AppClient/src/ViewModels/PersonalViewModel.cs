using AppClient.Code;
using AppClient.Code.Models;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace AppClient.ViewModels
{
    /// <summary>
    /// PersonalPage's view model: the operator's avatar and login
    /// name from Config, the nickname and signature from the operator cache.
    /// </summary>
    public class PersonalViewModel : INotifyPropertyChanged
    {
        string avatar, operatorName, friendlyName, signature;

        public event PropertyChangedEventHandler PropertyChanged;

        public PersonalViewModel()
        {
            OperatorName = Config.OperatorName;
            DummyOperatorItem me = OperatorCacheManager.GetCacheModel<DummyOperatorItem>(Config.OperatorID);
            FriendlyName = me?.friendlyname;
            Signature = me?.signature;
            UpdateAvatar();
        }

        public string Avatar { get => avatar; set => Set(ref avatar, value); }
        public string OperatorName { get => operatorName; set => Set(ref operatorName, value); }
        public string FriendlyName { get => friendlyName; set => Set(ref friendlyName, value); }
        public string Signature { get => signature; set => Set(ref signature, value); }

        /// <summary>Shows Config.Avatar (a file under AvatarURL), or the bundled staff.png when none is set.</summary>
        public void UpdateAvatar()
        {
            Avatar = string.IsNullOrEmpty(Config.Avatar) ? "staff.png" : Config.AvatarURL + Config.Avatar;
        }

        void Set(ref string field, string value, [CallerMemberName] string name = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
