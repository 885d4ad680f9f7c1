using System.Collections.Generic;
using System.Threading.Tasks;
using AppClient.Helpers;
using AppClient.Models;
using AppClient.Services;

namespace AppClient.ViewModels
{
    /// <summary>
    /// The details of the address chosen on the map (Settings.Direction, Latitude, Longitude):
    /// its name, type, floor, parking and directions. SaveNewAddress stores it for the user and,
    /// once stored, makes it the address the booking reads.
    /// </summary>
    public class AddressDetailViewModel : BaseViewModel
    {
        readonly UserService _userService = new UserService();

        public List<DirectionType> DirectionTypeList { get; } = new List<DirectionType>
        {
            new DirectionType { Name = "Casa" }, new DirectionType { Name = "Departamento" },
            new DirectionType { Name = "Oficina" }, new DirectionType { Name = "Otro" }
        };

        string _name;
        public string name { get => _name; set { _name = value; OnPropertyChanged(); } }

        string _directionTypeItemSelected;
        public string DirectionTypeItemSelected { get => _directionTypeItemSelected; set { _directionTypeItemSelected = value; OnPropertyChanged(); } }

        string _dpto;
        public string Dpto { get => _dpto; set { _dpto = value; OnPropertyChanged(); } }

        string _parking;
        public string Parking { get => _parking; set { _parking = value; OnPropertyChanged(); } }

        string _indications;
        public string Indications { get => _indications; set { _indications = value; OnPropertyChanged(); } }

        /// <summary>An address has been chosen on the map, so there is something to save.</summary>
        public bool IsSelected => !string.IsNullOrEmpty(Settings.Direction);

        public async Task<bool> SaveNewAddress()
        {
            IsBusy = true;
            var saved = await _userService.SaveMyAddress(Settings.ClientId, new AddressModel
            {
                name = name,
                address = Settings.Direction,
                lat = Settings.Latitude,
                lon = Settings.Longitude,
                floor = Dpto,
                parking = Parking,
                type = DirectionTypeItemSelected,
                refer = Indications
            });
            IsBusy = false;
            if (saved)
            {
                Settings.DirectionName = name;
                Settings.DirectionDpto = Dpto;
                Settings.DirectionParking = Parking;
                Settings.DirectionType = Settings.DirectionTypeSelected = DirectionTypeItemSelected;
                Settings.DirectionIndications = Indications;
            }
            return saved;
        }
    }

    public class DirectionType
    {
        public string Name { get; set; }
    }
}
