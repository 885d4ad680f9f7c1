/*
 * Backs a car-picking popup. On construction it fetches the client's cars and fills CarList,
 * flagging the car whose id matches the stored Settings.CarId. A tap on a row goes through
 * CarStateChangedCommand, which flags the tapped car, points SelectedCar at the list entry with
 * that id and clears the flag on every car with another id. SaveSelected copies the chosen car's
 * fields into Settings and broadcasts "CarSelected". With no selection, it only updates
 * IsSelected.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AppClient.Helpers;
using AppClient.Messages;
using AppClient.Models;
using AppClient.Services;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;

namespace AppClient.ViewModels
{
    public class SelectCarPopupViewModel : BaseViewModel
    {
        private readonly UserService _userService;
        private CarModel _selectedCar { get; set; }
        public CarModel SelectedCar
        {
            get { return _selectedCar; }
            set
            {
                _selectedCar = value;
                OnPropertyChanged(nameof(SelectedCar));
            }
        }
        private ObservableRangeCollection<CarModel> _carList { get; set; }
        public ObservableRangeCollection<CarModel> CarList
        {
            get { return _carList; }
            set
            {
                _carList = value;
                OnPropertyChanged(nameof(CarList));
            }
        }

        private bool _isSelected { get; set; }
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }
        private string _TitleText;
        public string TitleText
        {
            get { return _TitleText; }
            set { _TitleText = value; OnPropertyChanged(nameof(TitleText)); }
        }

        /// <summary>
        /// Bound to row taps. The tapped item arrives as the command parameter.
        /// </summary>
        public System.Windows.Input.ICommand CarStateChangedCommand { get; set; }

        public SelectCarPopupViewModel()
        {
            _userService = new UserService();
            CarStateChangedCommand = new Command(OnCarSelectedCommand);
            CarList = new ObservableRangeCollection<CarModel>();
            TitleText = Settings.UserName + ", selecciona tu auto:";
            // The load starts on a worker thread, so construction returns at once. LoadMyCars then
            // queues the fetch on the main thread, so CarList can still be empty when the popup
            // first shows.
            Task.Run(() =>
            {
                LoadMyCars();
            });
        }

        private void OnCarSelectedCommand(object car)
        {
            try
            {
                // A parameter that is not a CarModel is ignored. A tap on the car that is already
                // selected returns early, which leaves every flag as it was.
                if (car == null) return;
                if (car is CarModel)
                {
                    CarModel cSelected = (CarModel) car;
                    if (SelectedCar != null && SelectedCar._id == cSelected._id) return;

                    // The flag is set on the tapped object. SelectedCar is then looked up in
                    // CarList by id, so it is the list's instance even when the parameter is
                    // another object with the same id.
                    cSelected.radio_selected = true;
                    
                    SelectedCar = CarList.FirstOrDefault(c => c._id == cSelected._id);
                    // The tapped car keeps its flag, and every car with a different id loses its
                    // flag.
                    ResetSelecteds();
                }
            }
            catch (Exception)
            {
            }
        }

        public void LoadMyCars()
        {
            try
            {
                // With no stored client id nothing is fetched, and CarList stays empty.
                if (!string.IsNullOrEmpty(Settings.ClientId))
                {
                    // The fetch runs on the main thread because it clears and refills the bound
                    // CarList and toggles IsBusy, which the UI observes.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        IsBusy = true;
                        var response = await _userService.GetMyCars<CarModel>(Settings.ClientId);
                        // The list is cleared before the success check. A null or failed response
                        // therefore leaves an empty list, and SelectedCar becomes null below.
                        CarList.Clear();
                        if (response != null && response.success)
                        {
                            foreach (var car in response.data)
                            {
                                // Each car is copied into a new model whose radio_selected comes
                                // from Settings.CarId. For example, a stored id "x" flags only the
                                // car whose _id is "x".
                                CarList.Add(new CarModel
                                {
                                    brand = car.brand,
                                    categoryId = car.categoryId,
                                    color = car.color,
                                    model = car.model,
                                    modelId = car.modelId,
                                    plate = car.plate,
                                    radio_selected = car._id == Settings.CarId,
                                    _id = car._id
                                });
                            }
                        }
                        // This is the first flagged car, or null when no car matches the stored
                        // id.
                        SelectedCar = CarList.FirstOrDefault(c => c.radio_selected);
                        IsBusy = false;
                    });
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        public void SaveSelected()
        {
            // With nothing selected, IsSelected only reports whether any car has its selected flag
            // set. Settings stays unchanged.
            if (SelectedCar == null)
            {
                IsSelected = CarList.Any(c => c.selected == true);
                return;
            }

            IsSelected = true;
            // CarId and VehicleId both receive the car's _id. LoadMyCars reads CarId to preselect
            // this car the next time it runs.
            Settings.CarId = SelectedCar._id;
            Settings.CategoryId = SelectedCar.categoryId;
            Settings.BrandCar = SelectedCar.brand;
            Settings.ColorCar = SelectedCar.color;
            Settings.ModelCar = SelectedCar.model;
            Settings.PlateCar = SelectedCar.plate;
            Settings.VehicleId = SelectedCar._id;
            // Sender and message are both the string "CarSelected", so subscribers must subscribe
            // with string as the sender type.
            MessagingCenter.Send("CarSelected", "CarSelected");
        }

        public void ResetSelecteds()
        {
            if (SelectedCar == null)
            {
                IsSelected = CarList.Any(c => c.selected == true);
                return;
            }
            // Only the flags of the other cars are cleared. The selected car's flag is left as it
            // is.
            CarList.Where(c => c._id != SelectedCar._id).ToList().ForEach(cc => cc.radio_selected = false);

        }
    }
}
