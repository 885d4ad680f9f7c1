using AppClient.Helpers;

namespace AppClient.ViewModels
{
    /// <summary>
    /// The note on valuables or special care that InformationCarPage edits; it goes with the order
    /// as vehicleObs.
    /// </summary>
    public class InformationCarViewModel : BaseViewModel
    {
        public string SpecialCareCar
        {
            get { return Settings.VehicleObs; }
            set { Settings.VehicleObs = value; OnPropertyChanged(); }
        }
    }
}
