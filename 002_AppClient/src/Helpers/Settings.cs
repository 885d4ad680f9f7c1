/*
 * Keeps the app's state between screens and app starts in the settings plugin's store. Each static
 * property reads its value under its own name and falls back to a typed default when the key is
 * unset, and its setter writes the value back. Push handling, address saving and the other screens
 * share this state by reading and writing the same properties. Nothing is cached here, so a write
 * is seen by the next read anywhere. LogOff wipes the store but puts back the device token and
 * relaunch count, while ClearRequestData removes only the keys of a booking in progress.
 */
using System;
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace AppClient.Helpers
{
    /// <summary>
    /// The app's settings, kept in CrossSettings.Current under each property's own name.
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// Evaluated on every access, so each getter and setter goes to CrossSettings.Current at
        /// call time instead of holding a reference of its own.
        /// </summary>
        static ISettings AppSettings => CrossSettings.Current;

        /// <summary>
        /// Keys are nameof strings, so renaming a property also renames its stored key: a value
        /// saved under the old name then reads back as the default, here string.Empty. ClientId is
        /// the user id that AddressDetailViewModel.SaveNewAddress sends along with a new address.
        /// </summary>
        public static string ClientId { get => AppSettings.GetValueOrDefault(nameof(ClientId), string.Empty); set => AppSettings.AddOrUpdateValue(nameof(ClientId), value); }
        public static string AccessToken { get => AppSettings.GetValueOrDefault(nameof(AccessToken), string.Empty); set => AppSettings.AddOrUpdateValue(nameof(AccessToken), value); }
        /// <summary>
        /// Survives LogOff, which reads it before clearing the store and writes it back afterwards.
        /// </summary>
        public static string DeviceToken { get => AppSettings.GetValueOrDefault(nameof(DeviceToken), string.Empty); set => AppSettings.AddOrUpdateValue(nameof(DeviceToken), value); }
        public static string UserName { get => AppSettings.GetValueOrDefault(nameof(UserName), string.Empty); set => AppSettings.AddOrUpdateValue(nameof(UserName), value); }
        public static string UserLastName { get => AppSettings.GetValueOrDefault(nameof(UserLastName), string.Empty); set => AppSettings.AddOrUpdateValue(nameof(UserLastName), value); }
        public static string UserEmail { get => AppSettings.GetValueOrDefault(nameof(UserEmail), string.Empty); set => AppSettings.AddOrUpdateValue(nameof(UserEmail), value); }
        public static string UserPhoto { get => AppSettings.GetValueOrDefault(nameof(UserPhoto), string.Empty); set => AppSettings.AddOrUpdateValue(nameof(UserPhoto), value); }
        public static string UserPhoneNumber { get => AppSettings.GetValueOrDefault(nameof(UserPhoneNumber), string.Empty); set => AppSettings.AddOrUpdateValue(nameof(UserPhoneNumber), value); }
        public static string CarId { get => AppSettings.GetValueOrDefault(nameof(CarId), string.Empty); set => AppSettings.AddOrUpdateValue(nameof(CarId), value); }
        public static string VehicleId { get => AppSettings.GetValueOrDefault(nameof(VehicleId), string.Empty); set => AppSettings.AddOrUpdateValue(nameof(VehicleId), value); }
        public static string CategoryId { get => AppSettings.GetValueOrDefault(nameof(CategoryId), string.Empty); set => AppSettings.AddOrUpdateValue(nameof(CategoryId), value); }
        public static string CategoryName { get => AppSettings.GetValueOrDefault(nameof(CategoryName), string.Empty); set => AppSettings.AddOrUpdateValue(nameof(CategoryName), value); }
        public static string CategoryRef { get => AppSettings.GetValueOrDefault(nameof(CategoryRef), string.Empty); set => AppSettings.AddOrUpdateValue(nameof(CategoryRef), value); }
        public static string BrandCar { get => AppSettings.GetValueOrDefault(nameof(BrandCar), string.Empty); set => AppSettings.AddOrUpdateValue(nameof(BrandCar), value); }
        public static string ModelCar { get => AppSettings.GetValueOrDefault(nameof(ModelCar), string.Empty); set => AppSettings.AddOrUpdateValue(nameof(ModelCar), value); }
        public static string ColorCar { get => AppSettings.GetValueOrDefault(nameof(ColorCar), string.Empty); set => AppSettings.AddOrUpdateValue(nameof(ColorCar), value); }
        public static string PlateCar { get => AppSettings.GetValueOrDefault(nameof(PlateCar), string.Empty); set => AppSettings.AddOrUpdateValue(nameof(PlateCar), value); }
        public static string VehicleObs { get => AppSettings.GetValueOrDefault(nameof(VehicleObs), string.Empty); set => AppSettings.AddOrUpdateValue(nameof(VehicleObs), value); }
        public static string AddressId { get => AppSettings.GetValueOrDefault(nameof(AddressId), string.Empty); set => AppSettings.AddOrUpdateValue(nameof(AddressId), value); }
        public static string PlaceId { get => AppSettings.GetValueOrDefault(nameof(PlaceId), string.Empty); set => AppSettings.AddOrUpdateValue(nameof(PlaceId), value); }
        /// <summary>
        /// Direction, Latitude and Longitude describe the place chosen on the map.
        /// AddressDetailViewModel.IsSelected is true only while Direction is non-empty, and
        /// SaveNewAddress sends all three.
        /// </summary>
        public static string Direction { get => AppSettings.GetValueOrDefault(nameof(Direction), string.Empty); set => AppSettings.AddOrUpdateValue(nameof(Direction), value); }
        /// <summary>
        /// DirectionName through DirectionIndications are written by SaveNewAddress only after the
        /// save reports success; a failed save leaves their previous values in place.
        /// </summary>
        public static string DirectionName { get => AppSettings.GetValueOrDefault(nameof(DirectionName), string.Empty); set => AppSettings.AddOrUpdateValue(nameof(DirectionName), value); }
        public static string DirectionDpto { get => AppSettings.GetValueOrDefault(nameof(DirectionDpto), string.Empty); set => AppSettings.AddOrUpdateValue(nameof(DirectionDpto), value); }
        public static string DirectionParking { get => AppSettings.GetValueOrDefault(nameof(DirectionParking), string.Empty); set => AppSettings.AddOrUpdateValue(nameof(DirectionParking), value); }
        public static string DirectionType { get => AppSettings.GetValueOrDefault(nameof(DirectionType), string.Empty); set => AppSettings.AddOrUpdateValue(nameof(DirectionType), value); }
        /// <summary>
        /// SaveNewAddress assigns the same selected type to both DirectionType and
        /// DirectionTypeSelected in one chained assignment.
        /// </summary>
        public static string DirectionTypeSelected { get => AppSettings.GetValueOrDefault(nameof(DirectionTypeSelected), string.Empty); set => AppSettings.AddOrUpdateValue(nameof(DirectionTypeSelected), value); }
        public static string DirectionIndications { get => AppSettings.GetValueOrDefault(nameof(DirectionIndications), string.Empty); set => AppSettings.AddOrUpdateValue(nameof(DirectionIndications), value); }
        public static string ServiceId { get => AppSettings.GetValueOrDefault(nameof(ServiceId), string.Empty); set => AppSettings.AddOrUpdateValue(nameof(ServiceId), value); }
        public static string ServiceName { get => AppSettings.GetValueOrDefault(nameof(ServiceName), string.Empty); set => AppSettings.AddOrUpdateValue(nameof(ServiceName), value); }
        public static string ServiceRef { get => AppSettings.GetValueOrDefault(nameof(ServiceRef), string.Empty); set => AppSettings.AddOrUpdateValue(nameof(ServiceRef), value); }
        public static string PriceString { get => AppSettings.GetValueOrDefault(nameof(PriceString), string.Empty); set => AppSettings.AddOrUpdateValue(nameof(PriceString), value); }
        public static string ExtraPriceStr { get => AppSettings.GetValueOrDefault(nameof(ExtraPriceStr), string.Empty); set => AppSettings.AddOrUpdateValue(nameof(ExtraPriceStr), value); }
        public static string ExtraServiceId { get => AppSettings.GetValueOrDefault(nameof(ExtraServiceId), string.Empty); set => AppSettings.AddOrUpdateValue(nameof(ExtraServiceId), value); }
        public static string ExtraAddServiceId { get => AppSettings.GetValueOrDefault(nameof(ExtraAddServiceId), string.Empty); set => AppSettings.AddOrUpdateValue(nameof(ExtraAddServiceId), value); }
        public static string ExtraAddPriceStr { get => AppSettings.GetValueOrDefault(nameof(ExtraAddPriceStr), string.Empty); set => AppSettings.AddOrUpdateValue(nameof(ExtraAddPriceStr), value); }
        public static string InteriorAddServiceId { get => AppSettings.GetValueOrDefault(nameof(InteriorAddServiceId), string.Empty); set => AppSettings.AddOrUpdateValue(nameof(InteriorAddServiceId), value); }
        public static string InteriorAddPriceStr { get => AppSettings.GetValueOrDefault(nameof(InteriorAddPriceStr), string.Empty); set => AppSettings.AddOrUpdateValue(nameof(InteriorAddPriceStr), value); }
        /// <summary>
        /// Overwritten by every order push. Before writing, the push handler compares the stored
        /// value with the incoming orderId: an unset OrderId reads as string.Empty, which does not
        /// equal a push that lacks orderId (null), so that push is not treated as the same order.
        /// </summary>
        public static string OrderId { get => AppSettings.GetValueOrDefault(nameof(OrderId), string.Empty); set => AppSettings.AddOrUpdateValue(nameof(OrderId), value); }
        /// <summary>
        /// WasherId, WasherFullName and WasherUrlPicture are replaced on every order push, taken
        /// from its washerId, washerName and washerPicture entries.
        /// </summary>
        public static string WasherId { get => AppSettings.GetValueOrDefault(nameof(WasherId), string.Empty); set => AppSettings.AddOrUpdateValue(nameof(WasherId), value); }
        public static string WasherFullName { get => AppSettings.GetValueOrDefault(nameof(WasherFullName), string.Empty); set => AppSettings.AddOrUpdateValue(nameof(WasherFullName), value); }
        public static string WasherUrlPicture { get => AppSettings.GetValueOrDefault(nameof(WasherUrlPicture), string.Empty); set => AppSettings.AddOrUpdateValue(nameof(WasherUrlPicture), value); }
        public static string CompanyId { get => AppSettings.GetValueOrDefault(nameof(CompanyId), string.Empty); set => AppSettings.AddOrUpdateValue(nameof(CompanyId), value); }
        public static string PaymentSystem { get => AppSettings.GetValueOrDefault(nameof(PaymentSystem), string.Empty); set => AppSettings.AddOrUpdateValue(nameof(PaymentSystem), value); }
        /// <summary>
        /// Filled from the order push's paymentUrl entry.
        /// </summary>
        public static string FirestorePaymentUrl { get => AppSettings.GetValueOrDefault(nameof(FirestorePaymentUrl), string.Empty); set => AppSettings.AddOrUpdateValue(nameof(FirestorePaymentUrl), value); }
        public static string WashTimeBlock { get => AppSettings.GetValueOrDefault(nameof(WashTimeBlock), string.Empty); set => AppSettings.AddOrUpdateValue(nameof(WashTimeBlock), value); }
        /// <summary>
        /// Filled from the order push's arrivalWindow entry and kept as text.
        /// </summary>
        public static string RangeTotal { get => AppSettings.GetValueOrDefault(nameof(RangeTotal), string.Empty); set => AppSettings.AddOrUpdateValue(nameof(RangeTotal), value); }
        public static string ShowTotals { get => AppSettings.GetValueOrDefault(nameof(ShowTotals), string.Empty); set => AppSettings.AddOrUpdateValue(nameof(ShowTotals), value); }

        /// <summary>
        /// Bool settings default to false, so after LogOff IsLoggedIn reads false until it is set
        /// again.
        /// </summary>
        public static bool IsLoggedIn { get => AppSettings.GetValueOrDefault(nameof(IsLoggedIn), false); set => AppSettings.AddOrUpdateValue(nameof(IsLoggedIn), value); }
        public static bool IsFirstRun { get => AppSettings.GetValueOrDefault(nameof(IsFirstRun), false); set => AppSettings.AddOrUpdateValue(nameof(IsFirstRun), value); }
        /// <summary>
        /// SendNow is one of the keys ClearRequestData removes, so after that call it reads false.
        /// </summary>
        public static bool SendNow { get => AppSettings.GetValueOrDefault(nameof(SendNow), false); set => AppSettings.AddOrUpdateValue(nameof(SendNow), value); }
        public static bool Extra { get => AppSettings.GetValueOrDefault(nameof(Extra), false); set => AppSettings.AddOrUpdateValue(nameof(Extra), value); }
        public static bool IsWaiting { get => AppSettings.GetValueOrDefault(nameof(IsWaiting), false); set => AppSettings.AddOrUpdateValue(nameof(IsWaiting), value); }
        public static bool IsInPaymentProcess { get => AppSettings.GetValueOrDefault(nameof(IsInPaymentProcess), false); set => AppSettings.AddOrUpdateValue(nameof(IsInPaymentProcess), value); }
        public static bool IsReSchedule { get => AppSettings.GetValueOrDefault(nameof(IsReSchedule), false); set => AppSettings.AddOrUpdateValue(nameof(IsReSchedule), value); }
        public static bool IsCardPaymentMethodSelected { get => AppSettings.GetValueOrDefault(nameof(IsCardPaymentMethodSelected), false); set => AppSettings.AddOrUpdateValue(nameof(IsCardPaymentMethodSelected), value); }

        /// <summary>
        /// Defaults to 0 and is rewritten by every order push. The push handler opens
        /// WashAcceptedPage for status 5 unless the same order already had 5 stored. Example: a
        /// first status-5 push for order A (stored 0) opens the page, while a repeated status-5
        /// push for A is sent on as the "PushOrderUpdated" message instead.
        /// </summary>
        public static int CurrentWashStatus { get => AppSettings.GetValueOrDefault(nameof(CurrentWashStatus), 0); set => AppSettings.AddOrUpdateValue(nameof(CurrentWashStatus), value); }
        /// <summary>
        /// Survives LogOff together with DeviceToken.
        /// </summary>
        public static int Relaunch { get => AppSettings.GetValueOrDefault(nameof(Relaunch), 0); set => AppSettings.AddOrUpdateValue(nameof(Relaunch), value); }

        /// <summary>
        /// The 0L default selects the long overload of GetValueOrDefault, which matches the long
        /// the setter writes. PriceNumber is one of the keys ClearRequestData removes, so after
        /// that call it reads 0.
        /// </summary>
        public static long PriceNumber { get => AppSettings.GetValueOrDefault(nameof(PriceNumber), 0L); set => AppSettings.AddOrUpdateValue(nameof(PriceNumber), value); }
        public static long ExtraPrice { get => AppSettings.GetValueOrDefault(nameof(ExtraPrice), 0L); set => AppSettings.AddOrUpdateValue(nameof(ExtraPrice), value); }
        public static long ExtraAddPrice { get => AppSettings.GetValueOrDefault(nameof(ExtraAddPrice), 0L); set => AppSettings.AddOrUpdateValue(nameof(ExtraAddPrice), value); }
        public static long InteriorAddPrice { get => AppSettings.GetValueOrDefault(nameof(InteriorAddPrice), 0L); set => AppSettings.AddOrUpdateValue(nameof(InteriorAddPrice), value); }
        public static long Service { get => AppSettings.GetValueOrDefault(nameof(Service), 0L); set => AppSettings.AddOrUpdateValue(nameof(Service), value); }

        /// <summary>
        /// Doubles default to 0d, so an unset Latitude and Longitude read as the point 0, 0.
        /// </summary>
        public static double Latitude { get => AppSettings.GetValueOrDefault(nameof(Latitude), 0d); set => AppSettings.AddOrUpdateValue(nameof(Latitude), value); }
        public static double Longitude { get => AppSettings.GetValueOrDefault(nameof(Longitude), 0d); set => AppSettings.AddOrUpdateValue(nameof(Longitude), value); }
        public static double Washerlat { get => AppSettings.GetValueOrDefault(nameof(Washerlat), 0d); set => AppSettings.AddOrUpdateValue(nameof(Washerlat), value); }
        public static double Washerlong { get => AppSettings.GetValueOrDefault(nameof(Washerlong), 0d); set => AppSettings.AddOrUpdateValue(nameof(Washerlong), value); }
        public static double DiscountRate { get => AppSettings.GetValueOrDefault(nameof(DiscountRate), 0d); set => AppSettings.AddOrUpdateValue(nameof(DiscountRate), value); }

        /// <summary>
        /// An unset or removed DateTime reads as default(DateTime), that is DateTime.MinValue.
        /// WashTime and WashTimeResended are both removed by ClearRequestData.
        /// </summary>
        public static DateTime WashTime { get => AppSettings.GetValueOrDefault(nameof(WashTime), default(DateTime)); set => AppSettings.AddOrUpdateValue(nameof(WashTime), value); }
        public static DateTime WashTimeResended { get => AppSettings.GetValueOrDefault(nameof(WashTimeResended), default(DateTime)); set => AppSettings.AddOrUpdateValue(nameof(WashTimeResended), value); }
        public static DateTime CreatedAt { get => AppSettings.GetValueOrDefault(nameof(CreatedAt), default(DateTime)); set => AppSettings.AddOrUpdateValue(nameof(CreatedAt), value); }

        // Orders are priced in Chilean pesos (Order.currency defaults to it too).
        public static string Currency { get => AppSettings.GetValueOrDefault(nameof(Currency), "CLP"); set => AppSettings.AddOrUpdateValue(nameof(Currency), value); }

        /// <summary>
        /// Signs the user out: forgets the session, profile, car, address and order. The device's
        /// push token and the relaunch count (set once per app start) stay.
        /// </summary>
        public static void LogOff()
        {
            // Both values must be read before Clear. Reading them afterwards would return the
            // defaults, string.Empty and 0, and the token would be lost.
            var deviceToken = DeviceToken;
            var relaunch = Relaunch;
            // Removes every key in the store, so all other properties fall back to their defaults,
            // for example Currency to "CLP", CurrentWashStatus to 0 and IsLoggedIn to false.
            AppSettings.Clear();
            // Writes back the two saved values. A token that was never set is written back as
            // string.Empty, and a Relaunch that was never set is written back as 0.
            DeviceToken = deviceToken;
            Relaunch = relaunch;
        }

        /// <summary>
        /// Forgets the wash being booked (service, extras, time, notes); car, address, session and
        /// the order already sent stay.
        /// </summary>
        public static void ClearRequestData()
        {
            // Twelve keys, named with nameof so the list follows any rename of these properties.
            // Each removed key then reads its default: ServiceId and PriceString as string.Empty,
            // PriceNumber as 0, and Extra, SendNow, IsReSchedule and IsCardPaymentMethodSelected
            // as false. Keys not listed, such as ExtraAddServiceId, InteriorAddPrice or OrderId,
            // keep their values.
            foreach (var key in new[] { nameof(ServiceId), nameof(ServiceName), nameof(PriceNumber), nameof(PriceString),
                nameof(Extra), nameof(SendNow), nameof(WashTime), nameof(WashTimeResended), nameof(WashTimeBlock),
                nameof(VehicleObs), nameof(IsReSchedule), nameof(IsCardPaymentMethodSelected) })
                AppSettings.Remove(key);
        }
    }
}
