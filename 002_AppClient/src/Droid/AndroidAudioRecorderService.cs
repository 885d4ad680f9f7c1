/*
 * Records microphone audio to a file through one reused Android MediaRecorder, behind
 * IAudioRecorder. Callers set AudioFilePath and AudioFileName, then call StartRecord, which
 * reconfigures the recorder on every call and writes AMR narrowband audio in a 3GP container to
 * the joined path. StopRecord ends the recording and returns the recorder to its idle state.
 * RequestPermissions sets the microphone source only once per instance, guarded by the requested
 * flag. Failures are written to the console and are not rethrown.
 */
using System;

using Android.Media;

using AppClient.Code;

namespace AppClient.Droid
{
    public class AndroidAudioRecorderService : IAudioRecorder
    {
        string audioFileName;
        string audioFilePath;

        public string AudioFileName
        {
            get
            {
                return audioFileName;
            }
            set
            {
                audioFileName = value;
            }
        }

        public string AudioFilePath
        {
            get
            {
                return audioFilePath;
            }
            set
            {
                audioFilePath = value;
            }
        }

        /// <summary>
        /// 录音工具
        /// </summary>
        public MediaRecorder Recorder
        {
            get;
            set;
        }

        /// <summary>
        /// Set only after RequestPermissions succeeds, so a failed attempt can be retried; nothing
        /// clears it.
        /// </summary>
        bool requested = false;
        
        /// <summary>
        /// 构造
        /// </summary>
        public AndroidAudioRecorderService()
        {
            Recorder = new MediaRecorder();
        }

        /// <summary>
        /// 请求权限
        /// </summary>
        public void RequestPermissions()
        {
            try
            {
                if (requested) return;

                Recorder.Reset();
                Recorder.SetAudioSource(AudioSource.Mic);
                requested = true;
            }
            catch(System.Exception ex)
            {
                this.StopRecord();
                System.Console.WriteLine(ex.Message);
            }

        }

        //----------------------------------------------------------------------
        /// <summary>
        /// 开始录音
        /// </summary>
        public bool StartRecord()
        {
            try
            {
                // Reset first so that a recorder left in any earlier state returns to idle. The
                // setters that follow must run in this order (source, format, encoder, output
                // file) before Prepare and Start.
                Recorder.Reset();
                Recorder.SetAudioSource(AudioSource.Mic);
                Recorder.SetOutputFormat(OutputFormat.ThreeGpp);
                Recorder.SetAudioEncoder(AudioEncoder.AmrNb);
                Recorder.SetOutputFile(AudioFilePath + "/" + AudioFileName);
                Recorder.Prepare();
                Recorder.Start();

                return true;
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(ex.Message);
                this.StopRecord();
                // False tells the caller that no recording is running; StopRecord catches its own
                // exception if the recorder never started.
                return false;
            }
        }

        /// <summary>
        /// 停止录音
        /// </summary>
        public void StopRecord()
        {
            try
            {
                Recorder.Stop();
                // Reset after Stop leaves the recorder idle for the next StartRecord; if Stop
                // throws, Reset is skipped, and the Reset at the start of StartRecord covers it.
                Recorder.Reset();
            }
            catch(System.Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
        }

    }
}
