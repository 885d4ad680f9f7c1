/*
 * Loads the wash services for the category held in Settings and tracks which one the user picks.
 * Primary services fill ServiceList, sorted by price from highest to lowest. Any other service is
 * written to Settings as the extra service, together with its price formatted as text. Setting
 * ServiceSelected copies the choice into Settings and clears the selected flag of differently
 * priced items, and IsSelectedService shows whether a choice exists. The choice reaches other code
 * through these shared Settings values rather than a return value.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AppClient.Helpers;
using AppClient.Models;
using AppClient.Services;
using Microsoft.AppCenter.Crashes;

namespace AppClient.ViewModels
{
    public class ServiceCarViewModel : BaseViewModel
    {
        ObservableRangeCollection<CategoryServicePrice> _serviceList;

        readonly WashServices _washService;

        public ObservableRangeCollection<CategoryServicePrice> ServiceList
        {
            get => _serviceList;
            set
            {
                _serviceList = value;
                OnPropertyChanged("ServiceList");
            }
        }

        /// <summary>
        /// Plain auto-properties that raise no change notification.
        /// </summary>
        public string TimeMin { get; set; }
        public string TimeMax { get; set; }

        CategoryServicePrice _serviceSelected { get; set; }
        public CategoryServicePrice ServiceSelected
        {
            get => _serviceSelected;
            set
            {
                _serviceSelected = value;
                // Saving runs before resetting. For a null value, saving is skipped and
                // ResetSelecteds recomputes IsSelectedService from the items' own flags.
                if (_serviceSelected != null)
                    SaveSelected();

                ResetSelecteds();

                OnPropertyChanged("ServiceSelected");
            }
        }

        bool _selectedService { get; set; }
        public bool IsSelectedService
        {
            get => _selectedService;
            set
            {
                _selectedService = value;
                OnPropertyChanged("IsSelectedService");
            }
        }


        public ServiceCarViewModel()
        {

            ServiceList = new ObservableRangeCollection<CategoryServicePrice>();

            _washService = new WashServices();

            // Loading runs on the main thread, where the bound list changes; LoadServices is async
            // void, so its exceptions are caught inside it and the constructor never waits for it.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                LoadServices();
            });

        }

        async void LoadServices()
        {

            try
            {
                IsBusy = true;

                // The list is emptied before the request, so it stays empty while loading and also
                // if success is false.
                ServiceList.Clear();

                var services = await _washService.GetServicesByCategoryId<ServiceModel>(Settings.CategoryId);

                if (services.success)
                {
                    foreach (var service in services.data)
                    {
                        // The service type is compared with the enum member's name as text.
                        if (service.serviceType == ServiceTypeEnum.primary.ToString())
                        {
                            ServiceList.Add(new CategoryServicePrice()
                            {
                                ServiceName = service.name,
                                price = service.price,
                                descriptionService = service.description,
                                serviceId = service.serviceId,
                                time_max = service.time_max,
                                time_min = service.time_min
                            });
                        }
                        else
                        {
                            // Each non-primary service overwrites these values, so the last one in
                            // the data wins.
                            Settings.ExtraPrice = service.price;
                            Settings.ExtraServiceId = service.serviceId;
                            // The price is divided by 1000 and shown with three decimals in the
                            // current culture. For example, 12500 gives 12.5 and then "$12.500". A
                            // price under 1000, such as 500, gives "$.500", because "#" prints no
                            // leading zero.
                            Settings.ExtraPriceStr = "$" + string.Format("{0:#.000}", Convert.ToDecimal(Settings.ExtraPrice) / 1000);
                        }

                    }
                }

                // ToList builds the sorted copy before ReplaceRange changes the collection.
                // Distinct removes only items that CategoryServicePrice's own equality counts as
                // equal.
                ServiceList.ReplaceRange(ServiceList.Where(c => true).OrderByDescending(s => s.price).Distinct().ToList());

                IsBusy = false;
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);

            }
            finally
            {
                // The finally block also clears IsBusy when an exception was caught.
                IsBusy = false;
            }

        }

        void SaveSelected()
        {
            if (ServiceSelected == null)
            {
                IsSelectedService = ServiceList.Any(s => s.selected);
                return;
            }

            IsSelectedService = true;

            Settings.ServiceId = ServiceSelected.serviceId;
            Settings.ServiceName = ServiceSelected.ServiceName;
            Settings.PriceNumber = ServiceSelected.price;
            Settings.PriceString = ServiceSelected.formatedPrice;
        }

        public void ResetSelecteds()
        {

            if (ServiceSelected == null)
            {
                IsSelectedService = ServiceList.Any(s => s.selected);
                return;
            }


            // Items priced the same as the selection keep their flag, so two services with equal
            // prices can both stay selected.
            ServiceList.Where(c => c.price != ServiceSelected.price).ToList().ForEach(cc => { cc.selected = false; });

        }


    }
}
