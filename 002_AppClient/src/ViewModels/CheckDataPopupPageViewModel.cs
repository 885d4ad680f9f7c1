using AppClient.Helpers;

namespace AppClient.ViewModels
{
    /// <summary>
    /// What CheckDataPopupPage shows before booking: with service, car and address chosen it asks
    /// to confirm the address and car; otherwise it lists the address or car still missing.
    /// </summary>
    public class CheckDataPopupPageViewModel : BaseViewModel
    {
        public string AddressName { get; }
        public string CarName { get; }
        public bool SelectedAddress { get; }
        public bool SelectedCar { get; }
        public bool SelectedService { get; }
        public bool NotSelectedService => !SelectedService;

        public CheckDataPopupPageViewModel()
        {
            bool address = !string.IsNullOrWhiteSpace(Settings.Direction) && Settings.Latitude != 0 && Settings.Longitude != 0;
            bool car = !string.IsNullOrWhiteSpace(Settings.CarId);
            SelectedService = address && car && !string.IsNullOrWhiteSpace(Settings.ServiceId);
            SelectedAddress = SelectedService || !address;
            SelectedCar = SelectedService || !car;
            AddressName = address ? Settings.Direction : "Dirección";
            CarName = car ? Settings.BrandCar + " " + Settings.ModelCar : "Auto";
        }
    }
}
