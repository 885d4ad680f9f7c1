// Stands in for Rg.Plugins.Popup's animations: MoveAnimation only holds what the XAML sets
// (there is no screen to slide on; pushes and pops take effect at once).
using Rg.Plugins.Popup.Enums;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Animations
{
    public interface IPopupAnimation { }

    public class MoveAnimation : IPopupAnimation
    {
        public MoveAnimationOptions PositionIn { get; set; }
        public MoveAnimationOptions PositionOut { get; set; }
        public uint DurationIn { get; set; }
        public uint DurationOut { get; set; }
        public Easing EasingIn { get; set; }
        public Easing EasingOut { get; set; }
        public bool HasBackgroundAnimation { get; set; }
    }
}

namespace Rg.Plugins.Popup.Enums
{
    // Stands in for Rg.Plugins.Popup's MoveAnimationOptions: the side a popup slides from.
    public enum MoveAnimationOptions { Center, Left, Right, Top, Bottom }
}
