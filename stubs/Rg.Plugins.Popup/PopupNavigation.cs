// Stands in for Rg.Plugins.Popup's PopupNavigation service and INavigation extensions:
// popups really go on a stack (FormsHost draws it over the page, top last).
// Pushing sends the popup Appearing, popping sends it Disappearing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Events;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    public class PopupNavigation
    {
        public static PopupNavigation Instance { get; } = new PopupNavigation();

        readonly List<PopupPage> _stack = new List<PopupPage>();

        public IReadOnlyList<PopupPage> PopupStack { get { lock (_stack) return _stack.ToList(); } }

        /// <summary>Raised after a popup is on the stack / off the stack.</summary>
        public event EventHandler<PopupNavigationEventArgs> Pushed, Popped;

        public Task PushAsync(PopupPage page, bool animate = true) => OnMain(() =>
        {
            lock (_stack) _stack.Add(page);
            page.Parent = Application.Current;
            Pushed?.Invoke(this, new PopupNavigationEventArgs(page, animate));
            page.SendAppearing();
        });

        public Task PopAsync(bool animate = true) => OnMain(() =>
        {
            PopupPage top;
            lock (_stack) top = _stack.LastOrDefault();
            if (top == null) throw new InvalidOperationException("No page in the popup stack.");
            Remove(top, animate);
        });

        public Task PopAllAsync(bool animate = true) => OnMain(() =>
        {
            foreach (var page in PopupStack.Reverse()) Remove(page, animate);
        });

        public Task RemovePageAsync(PopupPage page, bool animate = true) => OnMain(() => Remove(page, animate));

        void Remove(PopupPage page, bool animate)
        {
            lock (_stack) if (!_stack.Remove(page)) return;
            page.SendDisappearing();
            page.Parent = null;
            Popped?.Invoke(this, new PopupNavigationEventArgs(page, animate));
        }

        // Off the UI thread (no SynchronizationContext) the work goes to the main thread, as the platform's would.
        static Task OnMain(Action work)
        {
            if (SynchronizationContext.Current != null)
            {
                try { work(); return Task.CompletedTask; }
                catch (Exception e) { return Task.FromException(e); }
            }
            var done = new TaskCompletionSource<bool>();
            Device.BeginInvokeOnMainThread(() =>
            {
                try { work(); done.SetResult(true); } catch (Exception e) { done.SetException(e); }
            });
            return done.Task;
        }
    }
}

namespace Rg.Plugins.Popup.Events
{
    // Stands in for Rg.Plugins.Popup's navigation event arguments (PopupNavigation.Pushed/Popped).
    public class PopupNavigationEventArgs : EventArgs
    {
        public PopupNavigationEventArgs(PopupPage page, bool isAnimated) { Page = page; IsAnimated = isAnimated; }
        public PopupPage Page { get; }
        public bool IsAnimated { get; }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    using Rg.Plugins.Popup.Services;

    // Stands in for Rg.Plugins.Popup's INavigation extensions: they go to PopupNavigation.Instance.
    public static class NavigationExtension
    {
        public static Task PushPopupAsync(this INavigation navigation, PopupPage page, bool animate = true)
            => PopupNavigation.Instance.PushAsync(page, animate);

        public static Task PopPopupAsync(this INavigation navigation, bool animate = true)
            => PopupNavigation.Instance.PopAsync(animate);

        public static Task PopAllPopupAsync(this INavigation navigation, bool animate = true)
            => PopupNavigation.Instance.PopAllAsync(animate);
    }
}
