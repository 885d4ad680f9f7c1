/*
 * Shows the user's saved addresses in a popup with one of them radio-selected, and on save copies
 * the chosen one into Settings and broadcasts it. The constructor sets the title from the user
 * name and queues LoadMyAddress on the main thread. LoadMyAddress fetches the addresses for
 * Settings.ClientId, splits each into street and city, marks the one whose id matches
 * Settings.AddressId, and selects it. Choosing an address through the command or the
 * SelectedAddress setter runs ResetSelecteds, which unchecks every other address. SaveSelected
 * writes the selection to Settings and sends the "AddressSelected" message.
 */
using AppClient.Helpers;
using AppClient.Models;
using AppClient.Services;
using AppClient.Views;
using Microsoft.AppCenter.Crashes;
using System;
using System.Linq;
using Xamarin.Forms;
using AppClient.Messages;
using System.Windows.Input;

namespace AppClient.ViewModels
{
    public class SelectAddressPopupViewModel : BaseViewModel
    {
        #region members
        private readonly UserService _userService;

        #endregion

        #region properties
        private AddressListModel _selectedAddress { get; set; }
        public AddressListModel SelectedAddress
        {
            get => _selectedAddress;
            // ResetSelecteds runs before the change notification, so the other items are unchecked
            // by the time bindings react.
            set { _selectedAddress = value; ResetSelecteds(); OnPropertyChanged(nameof(SelectedAddress)); }
        }
        private ObservableRangeCollection<AddressListModel> _AddressList { get; set; }
        public ObservableRangeCollection<AddressListModel> AddressList
        {
            get => _AddressList;
            set { _AddressList = value; OnPropertyChanged(nameof(AddressList)); }
        }

        private bool _isSelected { get; set; }
        public bool IsSelected
        {
            get => _isSelected;
            // Becomes true after a save with a selection. With no selection, it instead reflects
            // whether any item's selected flag is set.
            set { _isSelected = value; OnPropertyChanged(nameof(IsSelected)); }
        }

        private string _TitleText;

        public string TitleText
        {
            get => _TitleText;
            set
            {
                _TitleText = value;
                OnPropertyChanged(nameof(TitleText));
            }
        }

        /// <summary>
        /// Expects an AddressListModel as its parameter; null or any other type is ignored.
        /// </summary>
        public ICommand StateChangedCommand { get; set; }

        #endregion

        public SelectAddressPopupViewModel()
        {
            _userService = new UserService();
            StateChangedCommand = new Command(OnAddressSelectedCommand);
            AddressList = new ObservableRangeCollection<AddressListModel>();
            TitleText = Settings.UserName + ", ésta es tu dirección actual";

            Device.BeginInvokeOnMainThread(() => { LoadMyAddress(); });
        }

        #region methods

        public async void LoadMyAddress()
        {
            try
            {
                // Without a ClientId nothing is requested, and the list and IsBusy stay as they
                // were.
                if (!string.IsNullOrEmpty(Settings.ClientId))
                {
                    IsBusy = true;
                    var addresses = await _userService.GetMyAddress<AddressModel>(Settings.ClientId);

                    // Cleared after the await, so the old entries stay visible while the request
                    // runs.
                    AddressList.Clear();

                    // A null, failed or empty response leaves the list empty.
                    if (addresses != null && addresses.success && addresses.data.Any())
                    {
                        foreach (var ad in addresses.data)
                        {
                            // The part before the first comma is the street and the part after
                            // it is the city (empty when there is no comma).
                            string street = ad.address.Split(",")[0];
                            // ElementAtOrDefault keeps the city empty when there is no comma. For
                            // example, "A, B, C" gives street "A" and city "B" after trimming, and
                            // drops "C".
                            string city = ad.address.Split(",").ElementAtOrDefault(1) ?? "";

                            AddressList.Add(new AddressListModel
                            {
                                model = ad,
                                name = ad.name,
                                street = street.TrimStart(),
                                city = city.TrimStart(),
                                radio_selected = ad._id == Settings.AddressId
                            });
                        }
                    }

                    if (AddressList != null && AddressList.Any())
                    {
                        // FirstOrDefault yields null when no address matches the saved id, which
                        // clears any previous selection.
                        SelectedAddress = AddressList.FirstOrDefault(a => a.radio_selected == true);
                    }


                    // IsBusy is reset here and in the catch, not in a finally block.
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
        /// The tapped item is marked before it is assigned, so it stays checked when ResetSelecteds
        /// unchecks the others. Exceptions are ignored.
        /// </summary>
        private void OnAddressSelectedCommand(object address)
        {
            try
            {
                if (address == null) return;

                if (address is AddressListModel)
                {
                    var add = (AddressListModel)address;
                    add.radio_selected = true;
                    SelectedAddress = add;
                    ResetSelecteds();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// With no selection, nothing is written and no message is sent; IsSelected only reflects
        /// the items' selected flags.
        /// </summary>
        public void SaveSelected()
        {
            if (SelectedAddress == null)
            {
                IsSelected = AddressList.Any(c => c.selected == true);
            }
            else
            {
                IsSelected = true;
                Settings.AddressId = SelectedAddress.model._id;
                Settings.Direction = SelectedAddress.model.address;
                Settings.Longitude = SelectedAddress.model.lon;
                Settings.Latitude = SelectedAddress.model.lat;

                Settings.DirectionName = SelectedAddress.name;
                Settings.DirectionDpto = SelectedAddress.model.floor;
                Settings.DirectionParking = SelectedAddress.model.parking;
                Settings.DirectionType = SelectedAddress.model.type;
                Settings.DirectionIndications = SelectedAddress.model.refer;
                Settings.DirectionTypeSelected = Settings.DirectionType;

                // Both the sender and the message name are the string "AddressSelected", so
                // subscribers must subscribe with string as the sender type.
                MessagingCenter.Send("AddressSelected", "AddressSelected");
            }
        }

        /// <summary>
        /// Items are compared by model._id, so any item sharing the selected id stays checked. The
        /// selected item's own flag is left untouched.
        /// </summary>
        public void ResetSelecteds()
        {
            if (SelectedAddress == null)
            {
                IsSelected = AddressList.Any(c => c.selected == true);
            }
            else
            {
                var otherItems = AddressList.Where(c => c.model._id != SelectedAddress.model._id).ToList();
                otherItems.ForEach(cc => cc.radio_selected = false);
            }

        }
        #endregion
    }
}
