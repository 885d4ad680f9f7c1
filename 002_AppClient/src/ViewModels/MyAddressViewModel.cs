/*
 * Lists the signed-in client's saved addresses, lets one be marked as chosen and writes the chosen
 * one into Settings for later screens. LoadMyAddress fills AddressList from UserService,
 * pre-marking the entry whose id equals Settings.AddressId; the select command sets
 * SelectedAddress and ResetSelecteds clears the other radio flags. SaveSelected copies the chosen
 * address into Settings and goes to the main page, while deleting an address asks for confirmation
 * and then reloads the list.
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
    public class MyAddressViewModel : BaseViewModel
    {

        private readonly UserService _userService;
        private AddressListModel _selectedAddress;
        private ObservableRangeCollection<AddressListModel> _AddressList;

        public AddressListModel SelectedAddress
        {
            get { return _selectedAddress; }
            set { _selectedAddress = value; OnPropertyChanged("SelectedAddress"); }
        }

        public ObservableRangeCollection<AddressListModel> AddressList
        {
            get { return _AddressList; }
            set { _AddressList = value; OnPropertyChanged("AddressList"); }
        }

        private bool _isSelected { get; set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { _isSelected = value; OnPropertyChanged("IsSelected"); }
        }

        public ICommand DeleteAddressCommand { get; set; }
        public ICommand StateChangedCommand { get; set; }

        public MyAddressViewModel()
        {
            AddressList = new ObservableRangeCollection<AddressListModel>();
            _userService = new UserService();
            DeleteAddressCommand = new Command<object>(OnDeleteAddressCommand);
            StateChangedCommand = new Command<object>(OnAddressSelectedCommand);
            // Loading runs on the main thread, so the bound collection changes on the UI thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                LoadMyAddress();
            });
        }

        public async void LoadMyAddress()
        {
            try
            {
                // With no ClientId nothing is requested and the current list and IsBusy are left
                // as they are.
                if (!string.IsNullOrEmpty(Helpers.Settings.ClientId))
                {
                    IsBusy = true;
                    var ressult = await _userService.GetMyAddress<AddressModel>(Helpers.Settings.ClientId);
                    // Cleared only after the request returns, so an unsuccessful or empty result
                    // leaves the list empty.
                    AddressList.Clear();
                    if (ressult != null && ressult.success && ressult.data.Any())
                    {
                        foreach (var address in ressult.data)
                        {
                            // Only the first two comma-separated parts are used: "Main St 10,
                            // Springfield, Country" gives street "Main St 10" and city
                            // "Springfield" after trimming the leading space; an address with no
                            // comma gets an empty city.
                            var dirSplited = address.address.Split(",");
                            var street = dirSplited[0];
                            var city = dirSplited.Length > 1 ? dirSplited[1] : "";
                            AddressList.Add(new AddressListModel()
                            {
                                model = address,
                                name = address.name,
                                street = street.TrimStart(),
                                city = city.TrimStart(),
                                radio_selected = address._id == AppClient.Helpers.Settings.AddressId
                            });
                        }
                    }
                    IsBusy = false;
                }
            }
            catch (Exception e)
            {
                // Errors go to App Center crash reporting, and the list keeps whatever entries
                // were added before the failure.
                Crashes.TrackError(e);
                IsBusy = false;
            }

        }

        /// <summary>
        /// Flags the tapped entry, makes it SelectedAddress and clears every other entry's radio
        /// flag; null or non-AddressListModel arguments are ignored and any exception is swallowed.
        /// </summary>
        void OnAddressSelectedCommand(object address)
        {
            try
            {
                if (address == null) return;
                if (address is AddressListModel)
                {
                    var dirSelected = (AddressListModel)address;
                    dirSelected.radio_selected = true;
                    SelectedAddress = dirSelected;
                    ResetSelecteds();
                }
            }
            catch (Exception ex)
            {

            }

        }

        /// <summary>
        /// The argument is cast straight to AddressListModel; the delete call uses the id from its
        /// model, and a successful delete reloads the list from the server.
        /// </summary>
        public async void OnDeleteAddressCommand(object o)
        {
            var address = (AddressListModel)o;
            var res = await ToastDialogsHelper.ShowConfirmDialog("Eliminar", "¿Está seguro de eliminar este Dirección?");
            if (res)
            {
                var result = await _userService.DeleteMyAddress(Helpers.Settings.ClientId, address.model._id);
                if (result)
                {
                    ToastDialogsHelper.ShowToast("Dirección eliminado con éxito");

                    LoadMyAddress();
                }
                else {
                    ToastDialogsHelper.ShowToast("Dirección no ha sido eliminado, intentalo más tarde");
                }
            }

        }

        /// <summary>
        /// With nothing selected, IsSelected only reports whether any entry's selected flag is set,
        /// and nothing is saved or navigated.
        /// </summary>
        public void SaveSelected()
        {
            if (SelectedAddress == null)
            {
                IsSelected = AddressList.Any(c => c.selected);
                return;
            }
            IsSelected = true;

            // Each field of the chosen model is copied so later screens read the address from
            // Settings; AddressId is what LoadMyAddress compares to pre-mark this entry next time.
            AppClient.Helpers.Settings.Direction = SelectedAddress.model.address;
            AppClient.Helpers.Settings.Longitude = SelectedAddress.model.lon;
            AppClient.Helpers.Settings.Latitude = SelectedAddress.model.lat;
            AppClient.Helpers.Settings.DirectionName = SelectedAddress.name;
            AppClient.Helpers.Settings.DirectionDpto = SelectedAddress.model.floor;
            AppClient.Helpers.Settings.DirectionParking = SelectedAddress.model.parking;
            AppClient.Helpers.Settings.DirectionType = SelectedAddress.model.type;
            AppClient.Helpers.Settings.DirectionIndications = SelectedAddress.model.refer;
            AppClient.Helpers.Settings.DirectionTypeSelected = AppClient.Helpers.Settings.DirectionType;

            AppClient.Helpers.Settings.AddressId = SelectedAddress.model._id;

            NavigationHelper.GotoMainPage();
        }

        public void ResetSelecteds()
        {
            if (SelectedAddress == null)
            {
                IsSelected = AddressList.Any(c => c.selected);
                return;
            }
            // Entries are matched by model id, so the entry sharing SelectedAddress's id keeps its
            // flag even if it is a different instance.
            AddressList.Where(c => c.model._id != SelectedAddress.model._id).ToList().ForEach(cc => { cc.radio_selected = false; });
        }
    }
}
