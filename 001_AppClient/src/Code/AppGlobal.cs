/*
 * Starts and stops the app's background data synchronization and a repeating timer that clears
 * timed-out sessions, and holds static fields for the currently selected conversation. Start
 * launches both syncs, then arms the timer and marks Config as running; Stop clears the flag,
 * stops both syncs, empties the operator and session caches and disposes the timer. Exceptions in
 * either method are logged, not rethrown.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using AppClient.Code.Common;

namespace AppClient.Code
{
    public class AppGlobal
    {
        /// <summary>
        /// Timer interval in milliseconds: 180000 ms is three minutes between session cleanups.
        /// </summary>
        private const int TIMER_PERIOD = 180000;

        /// <summary>
        /// 加载数据
        /// </summary>
        public static void Start()
        {
            try
            {
                SynchData.Instance.Start(true);
                SynchCommonData.StartSyn();
                TaskTimer = new Timer(TaskTimer_Tick);
                // A due time of 0 fires the first cleanup at once, then every TIMER_PERIOD.
                TaskTimer.Change(0, TIMER_PERIOD);
                // Reached only after both syncs and the timer have started; an earlier exception
                // leaves RunState and InitSuccess unchanged.
                Config.RunState = 1;
                Config.InitSuccess = true;
            }
            catch (Exception ex)
            {
                LogHelper.Log("AppGlobal-Start:" + ex.ToString());
            }
        }

        public static void Stop()
        {
            try
            {
                Config.InitSuccess = false;
                SynchData.Instance.Stop();
                SynchCommonData.StopSyn();
                OperatorCacheManager.Clear();
                SessionCacheManager.Clear();
                // Guards against Stop being called before Start created the timer.
                if (TaskTimer != null)
                {
                    TaskTimer.Dispose();
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("AppGlobal-Stop:" + ex.ToString());
            }
        }

        private static void TaskTimer_Tick(object state)
        {
            try
            {
                // The cleanup runs on a thread-pool task, so its exceptions are not caught by the
                // catch block below.
                Task.Run(() =>
                {
                    SynchData.Instance.DoClearTimeoutSession();
                });
            }
            catch (Exception ex)
            {
                LogHelper.Log("AppGlobal-TaskTimer_Tick:" + ex.ToString());
            }
        }

        #region 变量，当前选择会话，用来做状态保存，在Resume时发消息给后台

        public static string CurrentSelected = string.Empty;//选中的类型ID

        public static long CurrentSelectedMsgTicks = 0;//选中的会话中最新的消息Ticks
        public static long CurrentSelectedTrackTicks = 0;//选中的历史轨迹最新的消息Ticks

        public static EnumSelectedKind CurrentSelectedKind = EnumSelectedKind.visitor;//选中的类型

        /// <summary>
        /// 当前对话状态
        /// 0为说话中
        /// 1为正在输入
        /// 2为历史记录
        /// </summary>
        public static int IsInputState = 0;

        /// <summary>
        /// 是否获得焦点
        /// </summary>
        public static int IsFocus = 0;

        #endregion
		
		public static DateTime SyncHistoryMinTime=DateTime.MinValue;
        public static DateTime SyncHistoryMaxTime = DateTime.MinValue;
		
        private static Timer TaskTimer = null;
    }
}
