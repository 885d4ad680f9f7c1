/*
 * Contract for platform recording into a file named by a directory path and file name.
 */
namespace AppClient.Code
{
    public interface IAudioRecorder
    {
        bool StartRecord();
        void StopRecord();

        void RequestPermissions();

        string AudioFileName { get; set; }

        string AudioFilePath { get; set; }
    }
}
