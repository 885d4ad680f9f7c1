/*
 * Plays a video from a URL given at construction, using the shared CrossMediaManager player. On
 * each appearance the page stops whatever the player was doing, subscribes to its status and
 * playing events, and assigns the URL to the videoPlayer view. On disappearing it stops playback
 * and removes the same two handlers. Status events drive a label that fades in with a message
 * while loading, buffering or failed and fades out once playing, while playing events update a
 * progress bar.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using System.Runtime.CompilerServices;
using Plugin.MediaManager;
using Plugin.MediaManager.Abstractions.EventArguments;
using Plugin.MediaManager.Abstractions.Enums;
using AppClient.Code.Common;

namespace AppClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VideoPage : ContentPage
    {
        /// <summary>
        /// Set by the constructor and read on every appearance; when the constructor's argument is
        /// left out, this becomes null rather than the empty initial value.
        /// </summary>
        string videoUrl = string.Empty;


        public VideoPage(string url = null)
        {
            InitializeComponent();
            videoUrl = url;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                CrossMediaManager.Current.Stop();
                CrossMediaManager.Current.StatusChanged += Current_StatusChanged;
                CrossMediaManager.Current.PlayingChanged += Current_PlayingChanged;
                if (Device.RuntimePlatform == Device.iOS)
                {
                    videoUrl = videoUrl.Replace("http://", "https://");
                }
                videoPlayer.Source = videoUrl;
            }
            catch (Exception ex)
            {
                LogHelper.Log("VideoPage-OnAppearing:" + ex.ToString());
            }
        }
        private void Current_PlayingChanged(object sender, PlayingChangedEventArgs e)
        {
            // Player events can arrive off the UI thread, so the progress bar update is queued on
            // the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                progress.Progress = e.Progress;
            });
        }
        private void Current_StatusChanged(object sender, StatusChangedEventArgs statusChangedEventArgs)
        {
            try
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    switch (statusChangedEventArgs.Status)
                    {
                        case MediaPlayerStatus.Playing:
                            {
                                await StatusLabel.FadeTo(0);
                                break;
                            }
                        // Loading and Buffering show the same label text and fade it in.
                        case MediaPlayerStatus.Loading:
                            {
                                StatusLabel.Text = "加载中...";
                                await StatusLabel.FadeTo(1);
                                break;
                            }
                        case MediaPlayerStatus.Buffering:
                            {
                                StatusLabel.Text = "加载中...";
                                await StatusLabel.FadeTo(1);
                                break;
                            }
                        case MediaPlayerStatus.Failed:
                            {
                                StatusLabel.Text = "文件加载失败";
                                await StatusLabel.FadeTo(1);
                                break;
                            }
                        // Stopped and Paused leave the label as it was last set.
                        case MediaPlayerStatus.Stopped:
                        case MediaPlayerStatus.Paused:
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                });
            }
            catch (Exception ex)
            {
                LogHelper.Log("VideoPage-Current_StatusChanged:" + ex.ToString());
            }

        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Pairs with OnAppearing: removing both handlers keeps each return to the page from
            // adding another subscription on the shared player.
            CrossMediaManager.Current.Stop();
            CrossMediaManager.Current.StatusChanged -= Current_StatusChanged;
            CrossMediaManager.Current.PlayingChanged -= Current_PlayingChanged;
        }
    }
}
