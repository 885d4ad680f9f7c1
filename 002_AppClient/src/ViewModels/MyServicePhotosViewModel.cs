/*
 * Fetches the photos of one service order through UserService and exposes them as Photo items for
 * a photo browser, raising OnLoadPhotos once items are added. A caller can await
 * LoadMyServicePhotos directly, or a "loadPhotos" message can start it on a background task
 * without awaiting it. An empty list and a failed or null response show the same dialog, and
 * exceptions go to crash tracking. Width and Height are a quarter of the main display size, read
 * once at construction.
 */
using System;
using AppClient.Services;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AppClient.Models;
using Xamarin.Essentials;
using AppClient.Helpers;
using Xamarin.Forms;
using Stormlion.PhotoBrowser;
using Microsoft.AppCenter.Crashes;

namespace AppClient.ViewModels
{
    public class MyServicePhotosViewModel : BaseViewModel
    {
        public event EventHandler OnLoadPhotos;

        private ObservableRangeCollection<ImageModel> _servicePhotoList;
        public ObservableRangeCollection<ImageModel> ServicePhotoList
        {
            get { return _servicePhotoList; }
            set
            {
                _servicePhotoList = value;
                OnPropertyChanged();
            }
        }

        private ObservableRangeCollection<Photo> _servicePhotos;
        public ObservableRangeCollection<Photo> ServicePhotos
        {
            get { return _servicePhotos; }
            set
            {
                _servicePhotos = value;
                OnPropertyChanged();
            }
        }

        private readonly UserService _userService;
        private int _width;
        public int Width
        {
            get { return _width; }
            set { _width = value; OnPropertyChanged(); }
        }

        private int _height;
        public int Height
        {
            get { return _height; }
            set { _height = value; OnPropertyChanged(); }
        }

        public MyServicePhotosViewModel()
        {
            _userService = new UserService();
            ServicePhotoList = new ObservableRangeCollection<ImageModel>();
            ServicePhotos = new ObservableRangeCollection<Photo>();
            Width = GetWidth();
            Height = GetHeight();

            // The handler runs the load on a thread-pool task and returns at once, so the sender
            // gets no completion or result; the message's Value is used as the order id.
            MessagingCenter.Subscribe<MyServicePhotosMsg>(
                this, "loadPhotos", (args) =>
                {
                    Task.Run(() => LoadMyServicePhotos(args.Value));
                }
            );
        }

        public async Task LoadMyServicePhotos(string orderId)
        {
            IsBusy = true;
            try
            {
                var hRes = await _userService.MyServicePhotos<ImageModel>(Settings.ClientId, orderId);

                if (ServicePhotoList == null)
                {
                    ServicePhotoList = new ObservableRangeCollection<ImageModel>();
                }
                ServicePhotoList.Clear();

                if (hRes != null && hRes.success)
                {
                    if (hRes.data.items != null && hRes.data.items.Any())
                    {
                        // Each returned item becomes a Photo that carries only its download URL,
                        // and the whole range is added in one call with the Add action.
                        ServicePhotos.AddRange(
                            hRes.data.items.Select(p => new Photo
                            {
                                URL = p.downloadURL,
                            }), System.Collections.Specialized.NotifyCollectionChangedAction.Add
                            );
                        // Fires only after at least one photo has been added, so listeners never
                        // see an empty load.
                        OnLoadPhotos?.Invoke(this, EventArgs.Empty);
                    }
                    else
                    {
                        await ToastDialogsHelper.ShowConfirmDialog("Fotos", "Sin fotos del servicio");
                    }
                }
                else
                {
                    // A null or unsuccessful response is reported to the user the same way as a
                    // successful one with no items.
                    await ToastDialogsHelper.ShowConfirmDialog("Fotos", "Sin fotos del servicio");
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                // The busy flag is cleared on the error path as well, and the line after the catch
                // clears it again in both paths.
                IsBusy = false;
            }
            IsBusy = false;
        }

        private int GetWidth()
        {
            // The cast truncates the display width before the integer division, e.g. a width of
            // 1081.5 becomes 1081, and 1081 / 4 gives 270.
            return (int)DeviceDisplay.MainDisplayInfo.Width / 4;
        }

        private int GetHeight()
        {
            return (int)DeviceDisplay.MainDisplayInfo.Height / 4;
        }
    }
}
