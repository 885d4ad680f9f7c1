/*
 * Backs the order review screen. It shows the chosen service, car, address, date and prices read
 * from Settings, lets the user pick a payment method, and sends the order. CreateOrder checks the
 * profile data, the payment method and a non-zero location, then on the main thread calls Create.
 * Create builds an Order from Settings and posts it; on success it stores the returned order id,
 * and CreateOrder raises GoToWaitingPage. The static waitingReview marks the instance whose order
 * is waiting, so only that instance answers Resend by posting the order again with a later wash
 * time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Input;
using AppClient.Helpers;
using AppClient.Messages;
using AppClient.Models;
using AppClient.ProxyModels;
using AppClient.Services;
using Microsoft.AppCenter.Crashes;
using Plugin.Settings.Abstractions;
using Syncfusion.SfCalendar.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace AppClient.ViewModels
{
    public class WashRequestReviewViewModel : BaseViewModel
    {
        public readonly WashRequestService washService;

        public string CategoryName => Settings.CategoryName;
        public string ServiceName => Settings.ServiceName;
        /// <summary>
        /// The price is PriceNumber, plus ExtraPrice when an extra is chosen, divided by 1000 and
        /// shown with three decimals. For example, 15000 gives "$15.000" under a culture whose
        /// decimal separator is a dot, and 500 gives "$.500" because "#" drops the leading zero.
        /// </summary>
        public string Price
        {
            get
            {
                if (!Settings.Extra)
                    return "$" + string.Format("{0:#.000}",Convert.ToDecimal(Settings.PriceNumber)/1000);
                else
                    return "$" + string.Format("{0:#.000}",Convert.ToDecimal(Settings.PriceNumber + Settings.ExtraPrice)/1000);
            }

        }

        /// <summary>
        /// "{0:#}" shows the rate as a whole number; for example, 15 gives "Cupón: 15% dcto".
        /// </summary>
        public string DiscountLabel => "Cupón: " + string.Format("{0:#}", Convert.ToDecimal(Settings.DiscountRate)) + "% dcto";

        public string DiscountValue
        {
            get
            {
                    // The rate is applied as a percentage of the same base that Price uses, then
                    // scaled by 1000 in the same way.
                    if (!Settings.Extra)
                        return "- $" + string.Format("{0:#.000}",Convert.ToDecimal(Settings.DiscountRate/100 * Settings.PriceNumber/1000));
                    else
                        return "- $" + string.Format("{0:#.000}",Convert.ToDecimal(Settings.DiscountRate/100 * (Settings.PriceNumber + Settings.ExtraPrice)/1000));
            }
            
        }

        public string FinalPrice
        {
            get
            {
                // The base is scaled by one minus the rate fraction and then divided by 1000 in
                // the same way as Price.
                if (!Settings.Extra)
                    return "$" + string.Format("{0:#.000}",Convert.ToDecimal((1 - (Settings.DiscountRate/100)) * Settings.PriceNumber)/1000);
                else
                    return "$" + string.Format("{0:#.000}",Convert.ToDecimal((1 - (Settings.DiscountRate/100)) * (Settings.PriceNumber + Settings.ExtraPrice))/1000);
            }
        }

        /// <summary>
        /// "-" is shown when no indications were entered.
        /// </summary>
        public string DirectionIndications => !string.IsNullOrWhiteSpace(Settings.DirectionIndications) ? Settings.DirectionIndications : "-";

        public string Direction
        {
            get
            {
                var address = Settings.Direction;
                // Each optional part is added only when it is set. For example, address "A" with
                // dpto "5" and no parking gives "A ,5".
                var dptoPart = !string.IsNullOrWhiteSpace(Settings.DirectionDpto) ? " ," + Settings.DirectionDpto : "";
                var parkingPart = !string.IsNullOrWhiteSpace(Settings.DirectionParking) ? " , est." + Settings.DirectionParking : "";
                return address + dptoPart + parkingPart;

            }
        }

        public string Car => $"{Settings.BrandCar} {Settings.ModelCar} {Settings.ColorCar} {Settings.PlateCar}";
        public string ExtraService => Settings.Extra ? "Si" : "No";
        public string SpecialCare => !string.IsNullOrWhiteSpace(Settings.VehicleObs) ? Settings.VehicleObs : "-";
        
        public string ServiceDate
        {
            get
            {
                // Scheduled orders show the wash date spelled out in the es-MX culture, for
                // example with the weekday name, followed by the stored time block.
                return Settings.SendNow ? "Lo antes posible" : Settings.WashTime.ToString("dddd dd MMMM yyyy",CultureInfo.CreateSpecificCulture("es-MX")) + ", de " + Settings.WashTimeBlock;
            }
        }
        public string ClientEmail => Settings.UserEmail;

        public event EventHandler GoToWaitingPage;

        /// <summary>
        /// This field is static, so all instances share it. Create sets it only after a successful
        /// send.
        /// </summary>
        private static WashRequestReviewViewModel waitingReview;

        public ICommand CreateOrderCommand { get; set; }

        private bool _hasDiscount;
        public bool HasDiscount
        {
            get { return _hasDiscount; }
            set
            {
                _hasDiscount = value;
                OnPropertyChanged(nameof(HasDiscount));
            }
        }
        
        private bool _resultRequest;
        public bool ResultRequest
        {
            get { return _resultRequest; }
            set
            {
                _resultRequest = value;
                OnPropertyChanged(nameof(ResultRequest));
            }
        }
        
        private ObservableRangeCollection<PaymentMethodModel> _paymentMethods { get; set; }
        public ObservableRangeCollection<PaymentMethodModel> PaymentMethods
        {
            get { return _paymentMethods; }
            set
            {
                _paymentMethods = value;
                OnPropertyChanged(nameof(PaymentMethods));
            }
        }

        private PaymentMethodModel _selectedPaymentMethod { get; set; }
        public PaymentMethodModel SelectedPaymentMethod
        {
            get { return _selectedPaymentMethod; }
            set
            {
                _selectedPaymentMethod = value;
                OnPropertyChanged(nameof(SelectedPaymentMethod));
                // The icon getter works out its file from SelectedPaymentMethod.Value, so this
                // assignment mainly raises the icon's change notification.
                this.PaymentMethodSourceIcon = value?.Name;
            }
        }
        
        private string _paymentMethodIcon { get; set; }
        public string PaymentMethodSourceIcon
        { 
            get
            {
                // No selection or an unmatched value shows the money icon. The CARD and CASH enum
                // names map to their own icons.
                if (SelectedPaymentMethod == null)
                {
                    return "ic_money.png";
                }
                
                if (Equals(SelectedPaymentMethod.Value, Enum.GetName(typeof(PaymentMethodEnum), PaymentMethodEnum.CARD)))
                {
                    return "ic_card.svg";
                }
                if (Equals(SelectedPaymentMethod.Value, Enum.GetName(typeof(PaymentMethodEnum), PaymentMethodEnum.CASH)))
                {
                    return "ic_cash.svg";
                }
                
                return "ic_money.png";
            }
            set
            {
                _paymentMethodIcon = value;
                OnPropertyChanged(nameof(PaymentMethodSourceIcon));
            }
        }

        public WashRequestReviewViewModel()
        {
            washService = new WashRequestService();
            CreateOrderCommand = new Command(CreateOrder);
            App.Logger.LogEvent("fb_mobile_add_to_cart", Settings.PriceNumber);
            // "Resend" comes from the waiting page when a block expires. It creates the order
            // again with a shifted wash time; an earlier review, whose order is no longer the
            // waiting one, ignores it.
            MessagingCenter.Subscribe<Resend>(this, "Resend", async (sender) => 
            {
                if (waitingReview == this)
                    await Create(true); 
            }, null);
            // HasDiscount is computed once here, from the rate stored at construction.
            HasDiscount = Settings.DiscountRate > 0;
            
            PaymentMethods = new ObservableRangeCollection<PaymentMethodModel>();

            // One entry is created per enum member. Value holds the member name, which the icon
            // getter and Create compare against; Name holds the member's description.
            foreach (PaymentMethodEnum item in Enum.GetValues(typeof(PaymentMethodEnum)))
            {
                PaymentMethods.Add(new PaymentMethodModel()
                {
                    Value = Enum.GetName(typeof(PaymentMethodEnum), item),
                    Name = item.GetDescription()
                });
            }
            
        }
        
        public void CreateOrder()
        {
            // A tap while an order is being sent returns here, before the finally below.
            if (IsBusy) return;
            // Set once the send is handed to the main thread: from then on the send clears IsBusy
            // and the indicator itself, since on the main thread it runs at once, up to its await.
            bool sending = false;
            try
            {
                if (UserDataHelper.IsUserDataCompleted())
                {
                    if (SelectedPaymentMethod == null)
                    {
                        ToastDialogsHelper.ShowDialog("Seleccionar método de pago",
                            "Para poder solicitar el servicio, necesitamos que selecciones un método de pago.");
                        return;
                    }

                    // A coordinate that is exactly 0 is treated as a missing or broken address.
                    if (Settings.Latitude == 0 || Settings.Longitude == 0)
                    {
                        ToastDialogsHelper.ShowDialog("Dirección",
                            "Hay un problema con tú dirección, vuelve a ingresarla por favor.");
                        return;
                    }

                    sending = true;
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        // When an earlier tap queued a send that has already set IsBusy, this
                        // queued send drops out here.
                        if (IsBusy) return;

                        IsBusy = true;
                        ToastDialogsHelper.Loading(true);
                        // The waiting page opens once the order is created, so its id is known.
                        var order = await Create();
                        IsBusy = false;
                        ToastDialogsHelper.Loading(false);
                        // Create returns null on a failed reply or an exception, and the user then
                        // stays on this page.
                        if (order != null)
                            GoToWaitingPage?.Invoke(this, EventArgs.Empty);
                    });
                }
                else
                {
                    ToastDialogsHelper.ShowDialog("Datos personales obligatorios", "Para poder realizar el servicio, necesitamos que completes tus datos en Mi Perfil, en caso contrario no podrás solicitar tu lavado.");
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
            finally
            {
                if (!sending)
                {
                    IsBusy = false;
                    ToastDialogsHelper.Loading(IsBusy);
                }
            }
        }

        private async Task<Order> Create(bool resend = false)
        {
            try
            {
                // The main service id always comes first. When an extra is chosen, the ids in the
                // comma-separated ExtraServiceId are appended and empty pieces are skipped; for
                // example, "a,,b" gives [main, "a", "b"].
                var servicesIds = new List<string>();
                servicesIds.Add(Settings.ServiceId);
                
                //add all service as service id...
                if (Settings.Extra)
                {
                    var split  = Settings.ExtraServiceId.Split(",", StringSplitOptions.None);
                    
                    foreach (var s in split)
                    {
                        if (s != "" && s != null)
                            servicesIds.Add(s);
                    }
                }
                
                // The card choice is matched by enum name. SelectedPaymentMethod must be set by
                // this point, because the Resend path calls Create without the null check in
                // CreateOrder.
                Settings.IsCardPaymentMethodSelected = SelectedPaymentMethod.Value == Enum.GetName(typeof(PaymentMethodEnum), PaymentMethodEnum.CARD);
                
                // The timezoneOffset below keeps only the whole hours of the local UTC offset; for
                // example, -3:30 gives -3.
                var OrderToRequest = new Order()
                {
                    categoryId = Settings.CategoryId,
                    categoryRef = Settings.CategoryRef,
                    clientId = Settings.ClientId,
                    companyId = Settings.CompanyId,
                    created_at = Settings.CreatedAt,
                    direction = Settings.Direction, 
                    directionType = Settings.DirectionTypeSelected, 
                    currency = Settings.Currency,
                    extra = Settings.Extra,
                    geo = new GeoPair<double, double>(Settings.Latitude, Settings.Longitude),
                    sendNow = Settings.SendNow,
                    service = Settings.Service,
                    serviceId = Settings.ServiceId,
                    servicesIds = servicesIds,
                    serviceRef = Settings.ServiceRef,
                    vehicleBrand = Settings.BrandCar,
                    vehicleColor = Settings.ColorCar,
                    vehicleModel = Settings.ModelCar,
                    vehiclePlate = Settings.PlateCar,
                    vehicleObs = Settings.VehicleObs,
                    vehicle_id = Settings.VehicleId,
                    paymentSystem = Settings.PaymentSystem,
                    payMethod = SelectedPaymentMethod.Value,
                    status = 1,
                    timezoneOffset = TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow).Hours,
                    washerId = Settings.WasherId,
                    
                };
                if (!Settings.SendNow)
                {
                    if (resend)
                    {
                        // Each resend moves WashTimeResended 30 minutes forward and keeps the new
                        // value in Settings. The third resend is therefore 90 minutes after the
                        // value it held before the first resend.
                        Settings.WashTimeResended = Settings.WashTimeResended.AddMinutes(30);
                        OrderToRequest.wash_time = Settings.WashTimeResended;
                        
                    }
                    else
                    {
                        OrderToRequest.wash_time = Settings.WashTime; 
                    }
                }
                else
                {
                    // Orders sent now use the current local time.
                    OrderToRequest.wash_time = DateTime.Now;
                }
                //send request
                var rs = await washService.SendRequest(OrderToRequest);
                if (rs == null || !rs.success)
                    return null;
                // The reply names the created order; annul, payment and tracking use it.
                Settings.OrderId = rs.data.items[0]._id;
                // This instance becomes the one that answers Resend only after a successful send.
                waitingReview = this;
                // The request object built here is returned, not the server's reply.
                return OrderToRequest;
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                return null;
            }
        }

        
    }
}
