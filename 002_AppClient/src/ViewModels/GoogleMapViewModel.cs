using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using AppClient.Helpers;
using AppClient.Models;
using AppClient.Services;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;

namespace AppClient.ViewModels
{
    /// <summary>
    /// The map pages' state: the address text and its place suggestions, the coverage verdict, the
    /// washer's name and times, and the submit of the address held in Settings (SubmitOk when it
    /// lies inside the coverage, else OutsideOfRange).
    /// </summary>
    public class GoogleMapViewModel : BaseViewModel
    {
        public event EventHandler SubmitOk;
        public event EventHandler OutsideOfRange;

        public ICommand SubmitAddressCommand { get; }
        public ObservableRangeCollection<AddressInfo> Addresses { get; } = new ObservableRangeCollection<AddressInfo>();

        /// <summary>Set by a tap on a suggestion, so the text change it makes fetches nothing.</summary>
        public bool IsTappedAddress { get; set; }

        string _fullAddress;
        public string FullAddress { get => _fullAddress; set { _fullAddress = value; OnPropertyChanged(); } }

        bool _showListItems;
        public bool ShowListItems { get => _showListItems; set { _showListItems = value; OnPropertyChanged(); } }

        bool _noShowListItems = true;
        public bool noShowListItems { get => _noShowListItems; set { _noShowListItems = value; OnPropertyChanged(); } }

        string _bottomtext;
        public string bottomtext { get => _bottomtext; set { _bottomtext = value; OnPropertyChanged(); } }

        bool _showyes;
        public bool showyes { get => _showyes; set { _showyes = value; OnPropertyChanged(); } }

        bool _showno;
        public bool showno { get => _showno; set { _showno = value; OnPropertyChanged(); } }

        /// <summary>Where the maps open: central Santiago.</summary>
        public CameraUpdate FirstCameraUpdate { get; } = CameraUpdateFactory.NewCameraPosition(new CameraPosition(new Position(-33.4372, -70.6506), 12, 0, 0));

        /// <summary>The page's title; the pages bind Title.</summary>
        public string TitlePage { get => Title; set => Title = value; }

        string _washerfullname;
        public string washerfullname { get => _washerfullname; set { _washerfullname = value; OnPropertyChanged(); } }

        string _remaintime;
        public string remaintime { get => _remaintime; set { _remaintime = value; OnPropertyChanged(); } }

        string _estimatetime;
        public string estimatetime { get => _estimatetime; set { _estimatetime = value; OnPropertyChanged(); } }

        public GoogleMapViewModel()
        {
            SubmitAddressCommand = new Command(async () => await SubmitAddress());
        }

        public void ResetAddresses()
        {
            Addresses.Clear();
            ShowListItems = false;
            noShowListItems = true;
        }

        /// <summary>Fills Addresses with the places whose text matches FullAddress.</summary>
        public async Task GetPlacesPredictionsAsync()
        {
            var response = await new ServiceContext<PlacesPredictions>().Get(ServiceUrls.PlacesAutocomplete(FullAddress));
            Addresses.Clear();
            if (response?.predictions != null)
                Addresses.AddRange(response.predictions.Select(p => new AddressInfo { Address = p.description, PlaceId = p.place_id }));
            ShowListItems = Addresses.Any();
            noShowListItems = !ShowListItems;
        }

        async Task SubmitAddress()
        {
            IsBusy = true;
            var inside = await new MapsServices().CheckRange();
            IsBusy = false;
            (inside ? SubmitOk : OutsideOfRange)?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>A place autocomplete answer (maps/api/place/autocomplete/json).</summary>
    public class PlacesPredictions
    {
        public List<PlacePrediction> predictions { get; set; }
    }

    public class PlacePrediction
    {
        public string description { get; set; }
        public string place_id { get; set; }
    }
}
