/*
 * Shows one picture from a URL given to the constructor and lets the user save it to the device's
 * pictures folder. The URL is kept in a field, assigned to the img control in OnAppearing, and
 * reused by the save handler. Saving runs on a background task: it downloads the bytes, writes
 * them to a file named after the URL and then shows a toast with the folder path on the main
 * thread. Failures are written to the log and not shown to the user.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AppClient.Code.Common;
using AppClient.Code;
using System.IO;

namespace AppClient.Views
{
    /// <summary>
    /// 查看图片
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PictureViewPage : ContentPage
    {
        private string picUrl = string.Empty;
        private double currentScale = 1;
        private double startScale = 1;
        private double xOffset = 0;
        private double yOffset = 0;
        /// <summary>
        /// The url may be null; then OnAppearing leaves the image empty and OnSavePicture returns
        /// at once.
        /// </summary>
        public PictureViewPage(string url = null)
        {
            InitializeComponent();
            picUrl = url;
        }

        private void PinchGesture_PinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            try
            {
            }
            catch (Exception ex)
            {
                LogHelper.Log("PictureViewPage-PinchGesture_PinchUpdated:" + ex.ToString());
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                // The string is converted implicitly to an ImageSource, so the control loads it
                // itself.
                if (!string.IsNullOrEmpty(picUrl))
                    img.Source = picUrl;
            }
            catch (Exception ex)
            {
                LogHelper.Log("PictureViewPage-OnAppearing:" + ex.ToString());
            }
        }


        /// <summary>
        /// 下载图片
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSavePicture(object sender, EventArgs e)
        {
            // Saving needs both a URL and an image source that OnAppearing has set.
            if (string.IsNullOrEmpty(picUrl) || img.Source == null)
                return;//如果图片为空不下载
            Action act = new Action(() =>
            {
                try
                {
                    byte[] datas = DownLoadFile.DownloadFile(picUrl);
                    string fileexp = Path.GetExtension(picUrl);
                    string fileName = Path.GetFileName(picUrl);
                    // For example, ".../photo" is saved as "photo.jpg", while ".../photo.png"
                    // keeps its name unchanged.
                    fileName += string.IsNullOrEmpty(fileexp) ? ".jpg" : "";//如果没有扩展名自动加jpg
                    string path = DependencyService.Get<IFileHelper>().GetMyPicturesPath();
                    string fp = Path.Combine(path, fileName);
                    MemoryStream stream = new MemoryStream(datas);
                    using FileStream fs = new FileStream(fp, FileMode.Create);
                    stream.WriteTo(fs);
                    stream.Close();
                    fs.Close();

                    // The toast has to run on the UI thread, because this code runs on a
                    // thread-pool task.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DependencyService.Get<IToast>().ShortAlert(path);
                    });

                }
                catch (Exception ex)
                {
                    LogHelper.Log("PictureViewPage-OnSavePicture:" + ex.ToString());
                }
            });
            // The handler returns right away and nothing waits for the task.
            System.Threading.Tasks.Task.Run(act);
        }

    }
}
