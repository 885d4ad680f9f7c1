/*
 * Loads priced services for three categories and exposes them as three bound lists, and opens an
 * information popup for a tapped service. The constructor creates the services, the command and
 * three empty lists, then queues LoadServices on the main thread. LoadServices runs its three
 * requests one after another, awaiting each before starting the next. Each request fills its own
 * list with primary-type services only and then reorders that list by price, highest first. A
 * failure in one category is reported to App Center Crashes, and the later categories still load.
 * IsBusy is set to true and back to false once for each category, not once for the whole load.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AppClient.Helpers;
using AppClient.Models;
using AppClient.Services;
using AppClient.Views;
using Microsoft.AppCenter.Crashes;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace AppClient.ViewModels
{
    public class PricePageViewModel : BaseViewModel
    {
        #region members
        private readonly UserService _userService;
        private readonly WashServices _washService;

        /// <summary>
        /// Each list belongs to one category. LoadServices changes these instances in place and
        /// never replaces them, so bound views update through collection change events rather than
        /// through the property setters.
        /// </summary>
        private ObservableRangeCollection<CategoryServicePrice> _AserviceList;
        private ObservableRangeCollection<CategoryServicePrice> _BserviceList;
        private ObservableRangeCollection<CategoryServicePrice> _CserviceList;
        #endregion

        #region properties
        public ObservableRangeCollection<CategoryServicePrice> AServiceList
        {
            get { return _AserviceList; }
            set
            {
                _AserviceList = value;
                OnPropertyChanged(nameof(AServiceList));
            }
        }

        public ObservableRangeCollection<CategoryServicePrice> BServiceList
        {
            get { return _BserviceList; }
            set
            {
                _BserviceList = value;
                OnPropertyChanged(nameof(BServiceList));
            }
        }

        public ObservableRangeCollection<CategoryServicePrice> CServiceList
        {
            get { return _CserviceList; }
            set
            {
                _CserviceList = value;
                OnPropertyChanged(nameof(CServiceList));
            }
        }

        /// <summary>
        /// Bound per service item, and the item itself is passed as the parameter; OnOpenModalInfo
        /// casts it to CategoryServicePrice.
        /// </summary>
        public System.Windows.Input.ICommand ShowModalCommand { get; set; }

        #endregion

        #region constructor
        public PricePageViewModel()
        {
            _userService = new UserService();
            _washService = new WashServices();
            ShowModalCommand = new Command(OnOpenModalInfo);
            AServiceList = new ObservableRangeCollection<CategoryServicePrice>();
            BServiceList = new ObservableRangeCollection<CategoryServicePrice>();
            CServiceList = new ObservableRangeCollection<CategoryServicePrice>();
            // Loading runs after the constructor, on the main thread where the bound lists change,
            // so the page can show before the three requests finish; the lists already exist, so
            // bindings never see null.
            Device.BeginInvokeOnMainThread(LoadServices);
        }
        #endregion

        #region methods

        /// <summary>
        /// Picks a popup by the substrings in ServiceName, using case-sensitive Contains. The
        /// combined test must come first: otherwise a name holding both "Exterior" and "Interior"
        /// would match the Exterior branch. For example, "Exterior + Interior" opens the combined
        /// popup and "Exterior" alone opens the exterior page. A name holding neither word opens
        /// nothing. The second PushAsync argument turns on the animation.
        /// </summary>
        private async void OnOpenModalInfo(object obj)
        {
            var current = (CategoryServicePrice)obj;

            if (current.ServiceName.Contains("Exterior") && current.ServiceName.Contains("Interior"))
            {
                await PopupNavigation.Instance.PushAsync(new Views.ExteriorInteriorServicesPopupPage(), true);
            }
            else if (current.ServiceName.Contains("Exterior"))
            {
                await PopupNavigation.Instance.PushAsync(new Views.ExteriorServicePage(), true);
            }
            else if (current.ServiceName.Contains("Interior"))
            {
                await PopupNavigation.Instance.PushAsync(new Views.InteriorServicePopupPage(), true);
            }


        }

        /// <summary>
        /// Callers cannot await this because it is async void. Each category has its own try/catch,
        /// so an exception thrown in one block cannot skip the blocks after it.
        /// </summary>
        public async void LoadServices()
        {
            #region Cat A

            try
            {
                IsBusy = true;
                // Clearing before the request means a reload does not append to the earlier
                // results, and the page shows an empty list while waiting.
                AServiceList.Clear();

                // The literal selects which set of services the request returns; each block passes
                // its own literal and fills its own list.
                var services = await _washService.GetServicesByCategoryId<ServiceModel>("phCi8vcH2nTN3gLN0UXu");
                // When success is false nothing is added, so the list stays empty; the reordering
                // below still runs on it.
                if (services.success)
                {
                    
                    foreach (var item in services.data)
                    {
                        // The enum member's ToString yields its name, so only items whose
                        // serviceType is exactly that lowercase text pass; a value that differs
                        // only in case is skipped.
                        if (item.serviceType == ServiceTypeEnum.primary.ToString())
                        {
                            

                            AServiceList.Add(new CategoryServicePrice
                            {
                                Id = item._id,
                                ServiceName = item.name,
                                price = item.price,
                                descriptionService = item.description,
                                serviceId = item.serviceId,
                                time_max = item.time_max,
                                time_min = item.time_min
                            });
                        }
                    }
                }


                // ToList runs the query before ReplaceRange swaps the contents, because the query
                // reads the same list it replaces. For example, prices 30, 50, 40 become 50, 40,
                // 30.
                AServiceList.ReplaceRange(AServiceList.Where(c => true)
                    .OrderByDescending(s => s.price).Distinct().ToList());
                IsBusy = false;
            }
            catch (Exception e)
            {
                // The error is reported and the method goes on to the next category; the list
                // keeps whatever was added before the throw.
                Crashes.TrackError(e);
            }
            finally
            {
                // Resets IsBusy even after an exception, so the busy indicator cannot stay on.
                IsBusy = false;
            }

            #endregion

            #region

            try
            {
                IsBusy = true;
                BServiceList.Clear();

                // Same steps as the first block, using this block's own literal and filling
                // BServiceList.
                var services = await _washService.GetServicesByCategoryId<ServiceModel>("fRaiVXe7BlGoS4qB9gd7");
                if (services.success)
                {
                    foreach (var item in services.data)
                    {
                        if (item.serviceType == ServiceTypeEnum.primary.ToString())
                        {
                            

                            BServiceList.Add(new CategoryServicePrice
                            {
                                Id = item._id,
                                ServiceName = item.name,
                                price = item.price,
                                descriptionService = item.description,
                                serviceId = item.serviceId,
                                time_max = item.time_max,
                                time_min = item.time_min
                            });
                        }
                    }
                }


                BServiceList.ReplaceRange(BServiceList.Where(c => true)
                    .OrderByDescending(s => s.price).Distinct().ToList());
                IsBusy = false;
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
            finally
            {
                IsBusy = false;
            }

            #endregion

            #region

            try
            {
                IsBusy = true;
                CServiceList.Clear();

                // Same steps again, with this block's literal and CServiceList; this is the last
                // request.
                var services = await _washService.GetServicesByCategoryId<ServiceModel>("98Y72cU9rk81RpWpbEiM");
                if (services.success)
                {
                    foreach (var item in services.data)
                    {
                        if (item.serviceType == ServiceTypeEnum.primary.ToString())
                        {
                            CServiceList.Add(new CategoryServicePrice
                            {
                                Id = item._id,
                                ServiceName = item.name,
                                price = item.price,
                                descriptionService = item.description,
                                serviceId = item.serviceId,
                                time_max = item.time_max,
                                time_min = item.time_min
                            });
                        }
                    }
                }


                CServiceList.ReplaceRange(CServiceList.Where(c => true)
                    .OrderByDescending(s => s.price).Distinct().ToList());
                IsBusy = false;
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
            finally
            {
                IsBusy = false;
            }

            #endregion
        }
        #endregion
    }
}
