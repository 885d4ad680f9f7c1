/*
 * Lists the signed-in client's cars, tracks which one is chosen and saves the choice into
 * Settings. LoadMyCars rebuilds CarList from UserService, pre-marking the car whose id equals
 * Settings.CarId; the select command points SelectedCar at the list entry with the tapped id and
 * ResetSelecteds clears the rest. SaveSelected writes the chosen car to Settings and goes to the
 * main page, while deleting a car asks first, drops any matching selection and reloads.
 */
using AppClient.Helpers;
using AppClient.Models;
using AppClient.Services;
using Microsoft.AppCenter.Crashes;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace AppClient.ViewModels
{
    public class MyCarsViewModel : BaseViewModel
    {

        private readonly UserService _userService;
        private CarModel _selectedCar { get; set; }
        public CarModel SelectedCar
        {
            get { return _selectedCar; }
            set { _selectedCar = value; OnPropertyChanged("SelectedCar"); }
        }

        private ObservableRangeCollection<CarModel> _carList { get; set; }
        public ObservableRangeCollection<CarModel> CarList
        {
            get { return _carList; }
            set { _carList = value; OnPropertyChanged("CarList"); }
        }

        private bool _isSelected { get; set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { _isSelected = value; OnPropertyChanged("IsSelected"); }
        }

        public ICommand DeleteCarCommand { get; set; }
        public ICommand CarStateChangedCommand { get; set; }

        public MyCarsViewModel()
        {
            _userService = new UserService();
            DeleteCarCommand = new Command<object>(OnDeleteCarCommand);
            CarStateChangedCommand = new Command<object>(OnCarSelectedCommand);
            CarList = new ObservableRangeCollection<CarModel>();

            Device.BeginInvokeOnMainThread(() =>
            {
                LoadMyCars();
            });
        }



        /// <summary>
        /// Tapping the car that is already selected does nothing; otherwise the tapped car is
        /// flagged, SelectedCar becomes the CarList entry with the same id, or null if none
        /// matches, and the others are cleared. Exceptions are swallowed.
        /// </summary>
        void OnCarSelectedCommand(object car)
        {
            try
            {
                if (car == null) return;
                if (car is CarModel)
                {
                    var cSelected = (CarModel)car;
                    if (SelectedCar != null && SelectedCar._id == cSelected._id) return;
                    cSelected.radio_selected = true;
                    SelectedCar = CarList.FirstOrDefault(c => c._id == cSelected._id);
                    ResetSelecteds();
                }
            }
            catch (Exception ex)
            {

            }

        }

        public async void LoadMyCars()
        {
            try
            {
                if (!string.IsNullOrEmpty(Helpers.Settings.ClientId))
                {
                    IsBusy = true;
                    var ressult = await _userService.GetMyCars<CarModel>(Helpers.Settings.ClientId);
                    // Each server item is copied into a new CarModel, so references held from an
                    // earlier load are not the entries now in the list.
                    CarList.Clear();
                    // A failed or null result leaves the list empty after the clear above.
                    if (ressult != null && ressult.success)
                    {
                        foreach (var item in ressult.data)
                        {
                            CarList.Add(new CarModel()
                            {
                                brand = item.brand,
                                categoryId = item.categoryId,
                                color = item.color,
                                model = item.model,
                                modelId = item.modelId,
                                plate = item.plate,
                                radio_selected = item._id == AppClient.Helpers.Settings.CarId,
                                _id = item._id
                            });
                        }
                    }
                    IsBusy = false;
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                IsBusy = false;
            }

        }

        /// <summary>
        /// With nothing selected, IsSelected only reports whether any car's selected flag is set,
        /// and nothing is saved or navigated.
        /// </summary>
        public void SaveSelected()
        {
            if (SelectedCar == null)
            {
                IsSelected = CarList.Any(c => c.selected);
                return;
            }
            IsSelected = true;

            // The same id goes into both CarId and VehicleId; the delete handler clears both
            // together when this car is removed.
            AppClient.Helpers.Settings.CarId = SelectedCar._id;
            AppClient.Helpers.Settings.CategoryId = SelectedCar.categoryId;
            AppClient.Helpers.Settings.BrandCar = SelectedCar.brand;
            AppClient.Helpers.Settings.ColorCar = SelectedCar.color;
            AppClient.Helpers.Settings.ModelCar = SelectedCar.model;
            AppClient.Helpers.Settings.PlateCar = SelectedCar.plate;
            AppClient.Helpers.Settings.VehicleId = SelectedCar._id;
            NavigationHelper.GotoMainPage();
        }

        /// <summary>
        /// The argument is cast straight to CarModel; the reload after a successful delete rebuilds
        /// the list with no entry for the removed car.
        /// </summary>
        public async void OnDeleteCarCommand(object o)
        {
            var car = (CarModel)o;

            var res = await ToastDialogsHelper.ShowConfirmDialog("Eliminar", "¿Está seguro de eliminar este auto?");
            if (res)
            {
                var result = await _userService.DeleteMyCar(Helpers.Settings.ClientId, car._id);
                if (result)
                {
                    ToastDialogsHelper.ShowToast("Auto eliminado con éxito");
                    // The deleted car must not stay chosen, on this page or for the booking.
                    if (SelectedCar != null && SelectedCar._id == car._id)
                        SelectedCar = null;
                    if (AppClient.Helpers.Settings.CarId == car._id)
                        AppClient.Helpers.Settings.CarId = AppClient.Helpers.Settings.VehicleId = string.Empty;

                    LoadMyCars();
                }
                else {
                    ToastDialogsHelper.ShowToast("Auto no ha sido eliminado, intentalo más tarde");
                }
            }
        }

        /// <summary>
        /// Entries are compared by id, so the one sharing SelectedCar's id keeps its flag.
        /// </summary>
        public void ResetSelecteds()
        {
            if (SelectedCar == null)
            {
                IsSelected = CarList.Any(c => c.selected);
                return;
            }
            CarList.Where(c => c._id != SelectedCar._id).ToList().ForEach(cc => { cc.radio_selected = false; });
        }
    }
}
