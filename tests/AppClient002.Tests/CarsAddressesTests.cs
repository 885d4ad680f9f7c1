/*
 * Tests my cars, my addresses and the coverage map on the real App and on their view models. Most
 * tests log in through AppFixture.LogIn, open a page through the menu popup with Open, act on it
 * by labels and then check both the screen and what WashServer stored. Some seed cars or addresses
 * through the fixture's Post before the page loads. The last tests build view models directly, to
 * check which thread changes their lists, that loading stops when the server cannot be reached,
 * and that a refused car is not reported saved.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using AppClient.Helpers;
using AppClient.Models;
using AppClient.ViewModels;
using FormsHost;
using Xunit;

namespace AppClient002.Tests
{
    /// <summary>Issue 14's jobs on the real App: my cars, my addresses, the coverage map.</summary>
    public class CarsAddressesTests
    {
        static void Open(Host h, int row, int? subRow = null)
        {
            h.Menu();
            // MainPage pushes the menu popup from another thread.
            Assert.True(h.WaitFor("== popup AppClient.Views.MenuPage"), h.Screen());
            h.Row("ListViewMenu", row);
            // A second row in the same list opens an entry nested under the first, as 6 then 0
            // does for the coverage map.
            if (subRow != null) h.Row("ListViewMenu", subRow.Value);
        }

        [Fact]
        public void ACarAddedThroughBrandModelColourAndPlateIsStoredAndListed()
        {
            using var f = new AppFixture();
            var uid = f.LogIn();
            var h = f.Host;
            Open(h, 2);
            h.Tap("Agregar");
            // The brand list has loaded, so typing a brand can match it.
            Assert.True(h.WaitFor("[Chevrolet|Hyundai|Kia|Toyota|Nissan]"), h.Screen());
            h.Type("BrandBox", "Toyota");
            Assert.True(h.WaitFor("[Yaris|RAV4|Hilux]"), h.Screen());
            h.Type("-", "Yaris");
            h.Type("Color (Obligatorio)", "Rojo");
            h.Type("Patente (Obligatorio)", "AB1234");
            h.Tap("Siguiente");

            // The list row joins the car's labels with " | ".
            Assert.True(h.WaitFor(s => s.Contains("MyCarsPage") && s.Contains("[0] Toyota | Yaris | Color: | Rojo | Patente: | AB1234")), h.Screen());
            var car = f.Get($"api/userinfo/{uid}/cars")["data"].Single();
            Assert.Equal(new[] { "toyota", "toyota-yaris", "Rojo", "AB1234" },
                new[] { (string)car["brandId"], (string)car["modelId"], (string)car["color"], (string)car["plate"] });
        }

        [Fact]
        public void SelectingACarFillsTheSettingsTheBookingReads()
        {
            using var f = new AppFixture();
            var uid = f.LogIn();
            var id = (string)f.Post($"api/userinfo/{uid}/add_car", new { brandId = "kia", modelId = "kia-sportage", color = "Azul", plate = "CD5678" })["_id"];
            var h = f.Host;
            Open(h, 2);
            // The seeded car appears only after the list loads from the server.
            Assert.True(h.WaitFor("Kia | Sportage"), h.Screen());

            h.Row("CarList", 0);

            Assert.True(h.WaitFor("== page AppClient.Views.WashRequestPage"), h.Screen());
            // CarId and VehicleId both take the car's id, and the category is the one the server
            // gives the Kia model.
            Assert.Equal(new[] { id, id, "fRaiVXe7BlGoS4qB9gd7", "Kia", "Sportage", "Azul", "CD5678" },
                new[] { Settings.CarId, Settings.VehicleId, Settings.CategoryId, Settings.BrandCar, Settings.ModelCar, Settings.ColorCar, Settings.PlateCar });
        }

        [Fact]
        public void AnAddressFoundByItsTextIsStoredAndListed()
        {
            using var f = new AppFixture();
            var uid = f.LogIn();
            var h = f.Host;
            Open(h, 3);
            h.Tap("Agregar");
            h.Type("entryAddress", "Providencia");
            Assert.True(h.WaitFor("[0] Av. Providencia 1234, Providencia, Santiago, Chile"), h.Screen());
            h.Row("-", 0);
            // The pin's label is street and number joined with "N°", at the suggestion's
            // coordinates.
            Assert.True(h.WaitFor("pin Av. ProvidenciaN°1234: -33.4263,-70.617"), h.Screen());
            h.Tap("Continuar");
            Assert.True(h.WaitFor("== page AppClient.Views.AddressDetailPage"), h.Screen());
            h.Type("Nombre", "Casa de Ana");
            h.Type("-2", "Departamento");
            h.Tap("Guardar");

            Assert.True(h.WaitFor(s => s.Contains("MyAddressPage") && s.Contains("[0] Casa de Ana | Av. Providencia 1234 | Providencia")), h.Screen());
            var a = f.Get($"api/userinfo/{uid}/address")["data"].Single();
            // The stored address is the full suggestion text, while the list above shows it split.
            Assert.Equal(new object[] { "Casa de Ana", "Av. Providencia 1234, Providencia, Santiago, Chile", -33.4263, -70.617, "Departamento" },
                new object[] { (string)a["name"], (string)a["address"], (double)a["lat"], (double)a["lon"], (string)a["type"] });
            Assert.Equal("Casa de Ana", Settings.DirectionName);
        }

        [Fact]
        public void ATappedSuggestionIsCheckedAndTheNextTypedTextIsLookedUp()
        {
            using var f = new AppFixture();
            f.LogIn();
            var h = f.Host;
            Open(h, 6, 0);
            Assert.True(h.WaitFor("polygon: 5 points"), h.Screen());
            h.Type("entryAddress", "Av. Provi");
            Assert.True(h.WaitFor("[0] Av. Providencia 1234, Providencia, Santiago, Chile"), h.Screen());

            h.Row("-", 0);
            // The suggestion list must be gone and the coverage answer shown before the next text
            // is typed.
            Assert.True(h.WaitFor(s => s.Contains("label: ¡Si tenemos cobertura!") && !s.Contains("list -:")), h.Screen());
            h.Wait(1);
            h.Type("entryAddress", "Av. Apo");

            Assert.True(h.WaitFor("[0] Av. Apoquindo 4500, Las Condes, Santiago, Chile"), h.Screen());
        }

        [Fact]
        public void TheCoverageAreaKeepsItsPlaceOnAPhoneThatWritesDecimalsWithAComma()
        {
            using var f = new AppFixture();
            f.LogIn();
            var h = f.Host;
            var (culture, threads) = (CultureInfo.CurrentCulture, CultureInfo.DefaultThreadCurrentCulture);
            // es-CL writes decimals with a comma; the polygon must still have its 5 points.
            CultureInfo.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("es-CL");
            try
            {
                Open(h, 6, 0);
                Assert.True(h.WaitFor("polygon: 5 points"), h.Screen());
            }
            finally
            {
                (CultureInfo.CurrentCulture, CultureInfo.DefaultThreadCurrentCulture) = (culture, threads);
            }

            // The map page is the current page of MainPage's detail navigation.
            var page = (Xamarin.Forms.Page)((Xamarin.Forms.NavigationPage)((AppClient.Views.MainPage)h.App.MainPage).Detail).CurrentPage;
            var area = ((Xamarin.Forms.GoogleMaps.Map)page.FindByName("map")).Polygons.Single().Positions;
            // These are read after the culture is restored, so the positions print with "."
            // decimals.
            Assert.Equal("-33.38,-70.7", area[0].ToString());
            Assert.Equal("-33.52,-70.55", area[3].ToString());
        }

        [Fact]
        public void APositionOutsideTheAreaGetsTheOutOfRangeAnswer()
        {
            // The variables are set before the fixture starts, so the App's device position is
            // outside the area; "pin Yo" shows it.
            Environment.SetEnvironmentVariable("APPCLIENT_LAT", "-33.0150");
            Environment.SetEnvironmentVariable("APPCLIENT_LON", "-71.5500");
            try
            {
                using var f = new AppFixture();
                f.LogIn();
                var h = f.Host;
                Open(h, 6, 0);
                Assert.True(h.WaitFor(s => s.Contains("polygon: 5 points") && s.Contains("pin Yo: -33.015,-71.55")), h.Screen());

                // The position button asks for coverage at the device's position.
                h.Tap("ic_position");

                Assert.True(h.WaitFor("label: No tenemos cobertura!"), h.Screen());
                // The indicator shown while the coverage is asked goes away with the answer.
                Assert.True(h.WaitFor(_ => h.Printed.Contains("~~ loading end Cargando")), string.Join("\n", h.Printed));
            }
            finally
            {
                Environment.SetEnvironmentVariable("APPCLIENT_LAT", null);
                Environment.SetEnvironmentVariable("APPCLIENT_LON", null);
            }
        }

        [Fact]
        public void AnAddressOutsideTheAreaIsNotTakenToItsDetails()
        {
            using var f = new AppFixture();
            f.LogIn();
            var h = f.Host;
            Open(h, 3);
            h.Tap("Agregar");
            h.Type("entryAddress", "San Martín");
            Assert.True(h.WaitFor("Viña del Mar"), h.Screen());
            h.Row("-", 0);
            Assert.True(h.WaitFor("pin Av. San MartínN°100"), h.Screen());

            h.Tap("Continuar");

            // The alert stops the flow: AddressDetailPage is never pushed.
            Assert.True(h.WaitFor("!! alert \"Fuera de cobertura\""), h.Screen());
            Assert.DoesNotContain("AddressDetailPage", h.Screen());
        }

        [Fact]
        public void DeletingTheChosenCarLeavesNoCarChosen()
        {
            using var f = new AppFixture();
            var uid = f.LogIn();
            Settings.CarId = Settings.VehicleId = (string)f.Post($"api/userinfo/{uid}/add_car", new { brandId = "kia", modelId = "kia-sportage", color = "Azul", plate = "CD5678" })["_id"];
            var h = f.Host;
            Open(h, 2);
            Assert.True(h.WaitFor("Kia | Sportage"), h.Screen());

            // The row's "eliminar" action, confirmed by Ok.
            h.Row("CarList", 0, "eliminar");
            h.Answer("Ok");

            Assert.True(h.WaitFor("list CarList: 0 rows"), h.Screen());
            // Both settings become empty strings, not null.
            Assert.Equal(new[] { "", "" }, new[] { Settings.CarId, Settings.VehicleId });
        }

        [Fact]
        public void TheListsOfThePagesChangeOnTheMainThread()
        {
            using var f = new AppFixture();
            // The user is never registered; only a car and an address are stored under the id,
            // which is enough for these lists.
            var uid = "u" + Guid.NewGuid().ToString("N");
            f.Post($"api/userinfo/{uid}/add_car", new { brandId = "kia", modelId = "kia-sportage", color = "Azul", plate = "CD5678" });
            f.Post($"api/userinfo/{uid}/add_address", new { name = "Casa", address = "Av. Providencia 1234, Providencia", lat = -33.4263, lon = -70.617, type = "Casa" });
            Settings.ClientId = uid;
            // A category is set so that the services and prices lists have something to load.
            Settings.CategoryId = "fRaiVXe7BlGoS4qB9gd7";
            var main = Environment.CurrentManagedThreadId;
            var threads = new System.Collections.Concurrent.ConcurrentDictionary<string, int>();
            void Watch(string name, System.Collections.Specialized.INotifyCollectionChanged list) =>
                list.CollectionChanged += (s, e) => threads.AddOrUpdate(name, Environment.CurrentManagedThreadId, (k, t) => t == main ? Environment.CurrentManagedThreadId : t);

            var cars = new MyCarsViewModel();
            var addresses = new MyAddressViewModel();
            var popup = new SelectAddressPopupViewModel();
            var services = new ServiceCarViewModel();
            var history = new MyServicesViewModel();
            var prices = new PricePageViewModel();
            Watch("cars", cars.CarList);
            Watch("addresses", addresses.AddressList);
            Watch("popup", popup.AddressList);
            Watch("services", services.ServiceList);
            Watch("history", history.NextServiceList);
            Watch("prices", prices.CServiceList);

            // History may stay empty, so its IsBusy going false marks that it has finished
            // loading.
            Assert.True(f.Host.WaitFor(_ => threads.Count == 6 && cars.CarList.Any() && addresses.AddressList.Any() && popup.AddressList.Any()
                && services.ServiceList.Any() && prices.CServiceList.Any() && !history.IsBusy), string.Join(", ", threads.Keys));
            Assert.All(threads, t => Assert.Equal(main, t.Value));
        }

        [Fact]
        public void ListsWhoseServerCannotBeReachedStopLoading()
        {
            using var f = new AppFixture();
            Settings.ClientId = "u1";
            // The unreachable address is set after the fixture has set its own URL, so it replaces
            // it.
            Environment.SetEnvironmentVariable("APPCLIENT_WASH_URL", "http://127.0.0.1:9/");

            var cars = new MyCarsViewModel();
            var popup = new SelectAddressPopupViewModel();
            f.Host.Pump(2);

            // Two seconds of pumping must be enough for both failed loads to clear IsBusy.
            Assert.False(cars.IsBusy);
            Assert.False(popup.IsBusy);
        }

        [Fact]
        public async Task ACarTheServerRefusesIsNotReportedSaved()
        {
            // Every request, add_car included, is answered 400.
            using var server = new LocalServer((request, body) => (400, "{\"success\":false}"));
            Settings.ClientId = "u1";
            var vm = new CategoryCarViewModel
            {
                SelectedBrand = new CarBrandModel { _id = "b1" }, SelectedModel = new CarModelModel { _id = "m1" }, ColorCar = "Rojo", PlateCar = "AB1234"
            };
            bool saved = false;
            vm.OnSavedCar += (s, e) => saved = true;

            // The direct call returns false; the command path must also leave OnSavedCar unraised
            // after 300 ms.
            Assert.False(await vm.SaveNewCar());
            vm.SaveCarCommand.Execute(null);
            await Task.Delay(300);
            Assert.False(saved);
            Assert.Contains(server.Requests, r => r.StartsWith("POST /api/userinfo/u1/add_car"));
        }
    }
}
