using System.Diagnostics;
using AppClient.Code;
using Xunit;
namespace AppClient001.Tests
{
    [Collection("AppState")]
    public class DebugTmp
    {
        [Fact]
        public void Dbg()
        {
            using var f = new AppFixture();
            f.LogIn();
            var sw = Stopwatch.StartNew();
            string log = "";
            log += " syncing=" + AppFixture.Syncing + " init=" + Config.InitSuccess;
            AppGlobal.Stop();
            log += " afterstop syncing=" + AppFixture.Syncing;
            var h = typeof(SynchData).GetField("httpHelper", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(SynchData.Instance) as AppClient.Code.Common.HttpHelper;
            log += " helper=" + (h != null) + " req=" + (h?.WebRequest != null);
            h?.WebRequest?.Abort();
            bool ok = f.Host.WaitFor(_ => !AppFixture.Syncing, 10);
            log += " waited=" + ok + " " + sw.ElapsedMilliseconds;
            Assert.Fail(log + "\n" + string.Join("\n", f.Host.Printed));
        }
    }
}
