// Stands in for Plugin.CurrentActivity's CrossCurrentActivity. There is no Android activity here:
// the application context is the running program, named by its entry assembly.
using System;
using System.Reflection;

namespace Plugin.CurrentActivity
{
    public static class CrossCurrentActivity
    {
        public static CurrentActivity Current { get; } = new CurrentActivity();
    }

    public class CurrentActivity
    {
        public object AppContext => Assembly.GetEntryAssembly()?.GetName().Name ?? AppDomain.CurrentDomain.FriendlyName;
    }
}
