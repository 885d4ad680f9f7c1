/*
 * Drives a form for registering a client's car. Car brands load in the background when the form is
 * built, and picking a brand fetches that brand's models into a second list. The save command
 * checks the chosen brand, model, color and plate before handing them to the user service. The
 * selection and text fields are bindable properties that raise change notifications, and the model
 * list is tied to the chosen brand through the brand setter. A successful save raises OnSavedCar,
 * while errors are sent to App Center crash tracking and count as a failed save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using AppClient.Helpers;
using AppClient.Models;
using AppClient.Services;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;

namespace AppClient.ViewModels
{
    public class CategoryCarViewModel : BaseViewModel
    {
        /// <summary>
        /// Raised only from the save command, and only when SaveNewCar returns true.
        /// </summary>
        public event EventHandler OnSavedCar;

        ObservableRangeCollection<CarBrandModel> _carBrandList;
        public ObservableRangeCollection<CarBrandModel> CarBrandList
        {
            get => _carBrandList;
            set
            {
                _carBrandList = value;
                OnPropertyChanged("CarBrandList");
            }
        }

        CarBrandModel _SelectedBrand;
        public CarBrandModel SelectedBrand
        {
            get => _SelectedBrand;
            set
            {
                _SelectedBrand = value;
                // A non-null brand starts a model fetch that is not awaited, so the setter returns
                // before the list changes. A null brand empties the model list at once.
                if (_SelectedBrand != null)
                    LoadModelsOfSelectedBrand();
                else
                    CarModelList.Clear();

                OnPropertyChanged("SelectedBrand");
            }
        }

        CarModelModel _SelectedModel;
        public CarModelModel SelectedModel
        {
            get => _SelectedModel;
            set
            {
                _SelectedModel = value;

                OnPropertyChanged("SelectedModel");
            }
        }

        string _searchBrand;

        public string searchBrand
        {
            get => _searchBrand;
            set
            {
                _searchBrand = value;

                // Clearing the search text replaces both selections with new empty objects rather
                // than null. The brand setter therefore takes its non-null branch and starts a
                // model fetch for the empty brand.
                if(_searchBrand == "")
                {
                    SelectedBrand = new CarBrandModel();
                    SelectedModel = new CarModelModel();
                }


                OnPropertyChanged("searchBrand");
            }
        }



        string _ColorCar;
        public string ColorCar
        {
            get => _ColorCar;
            set
            {
                _ColorCar = value;
                OnPropertyChanged("ColorCar");
            }
        }

        string _PlateCar;
        public string PlateCar
        {
            get => _PlateCar;
            set
            {
                _PlateCar = value;
                OnPropertyChanged("PlateCar");
            }
        }

        ObservableRangeCollection<CarModelModel> _carModelList;
        public ObservableRangeCollection<CarModelModel> CarModelList
        {
            get => _carModelList;
            set
            {
                _carModelList = value;
                OnPropertyChanged("CarModelList");
            }
        }

        readonly CarService _carService;
        readonly UserService _userService;
        public ICommand SaveCarCommand { get; set; }

        public CategoryCarViewModel()
        {
            // The command awaits the save; SaveNewCar catches its own exceptions and turns them
            // into a false result.
            SaveCarCommand = new Command(async () => await OnSaveCarAsync());

            CarBrandList = new ObservableRangeCollection<CarBrandModel>();
            CarModelList = new ObservableRangeCollection<CarModelModel>();

            _userService = new UserService();
            _carService = new CarService();

            // LoadBrands is started on a thread-pool thread, but it only posts its work to the
            // main thread, where the bound brand list is changed.
            Task.Run(() =>
            {
                LoadBrands();
            });

        }
        private async Task OnSaveCarAsync()
        {
            if (await SaveNewCar())
            {
                OnSavedCar?.Invoke(this, EventArgs.Empty);
            }
        }
        public void LoadBrands()
        {
            try
            {

                Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(async () =>
                {
                    IsBusy = true;

                    var Brands = await _carService.GetCarBrands("", 1, 10000);

                    // The list is cleared only after the fetch returns, so the old brands stay
                    // visible until then. A null or empty result leaves the list empty.
                    CarBrandList.Clear();

                    if (Brands != null && Brands.Any())
                        CarBrandList.AddRange(Brands);

                    IsBusy = false;
                });
                
            }catch(Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// Being async void, callers cannot await this. Each brand change starts another fetch, and
        /// whichever fetch finishes last fills the list.
        /// </summary>
        public async void GetModelsByBrandsByType()
        {
            try
            {
                IsBusy = true;

                // SelectedBrand is read when the call starts, so the request uses the brand chosen
                // at that moment.
                var Models = await _carService.GetCarModelsByBrandsByTypeId(SelectedBrand._id, "", 1, 1000);

                CarModelList.Clear();

                if (Models != null && Models.Any())
                    CarModelList.AddRange(Models);

                IsBusy = false;
            }
            catch(Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        public void LoadModelsOfSelectedBrand()
        {
            GetModelsByBrandsByType();
        }

        public async Task<bool> SaveNewCar()
        {

            try
            {

                // Each field must be non-null and non-empty, though whitespace-only text passes.
                // If SelectedBrand or SelectedModel is null, reading _id throws, and the catch
                // below returns false.
                if (SelectedBrand._id == null || SelectedBrand._id == "" || SelectedModel._id == null ||
                    SelectedModel._id == "" || ColorCar == null || ColorCar == "" || PlateCar == null || PlateCar == "")
                {
                    ToastDialogsHelper.ShowDialog("Completar datos", "Completa todos los datos para continuar");
                    return false;
                }

                // The loading overlay is shown only after validation passes. It is hidden again on
                // both the success path and the catch path.
                ToastDialogsHelper.Loading(true);


                // The category is taken from the selected model, not the brand, and the car is
                // saved under the client id held in Settings.
                var resp = await _userService.SaveMyCar(Settings.ClientId, new CarModel()
                {
                    brandId = SelectedBrand._id,
                    categoryId = SelectedModel.categoryId,
                    color = ColorCar,
                    modelId = SelectedModel._id,
                    plate = PlateCar
                });

                

                ToastDialogsHelper.Loading(false);
                // The service's boolean result is passed straight back to OnSaveCarAsync, which
                // decides from it whether to raise OnSavedCar.
                return resp;
            }catch(Exception e)
            {
                ToastDialogsHelper.Loading(false);
                Crashes.TrackError(e);
                return false;
            }

        }

    }
}
