/*
 * Tests ServiceUrls and ServiceContext<T> against a LocalServer, which also redirects every
 * address through the environment variable. Get parses the body of both success and error replies.
 * Post and Delete give null on an error. A context can Put after a Get. Thousands of contexts made
 * at once each receive their own answer. A 401 reply logs the user off and shows the login page.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AppClient.Helpers;
using AppClient.Models;
using AppClient.Services;
using Xamarin.Forms;
using Xunit;

namespace AppClient002.Tests
{
    public class ServiceContextTests
    {
        [Fact]
        public void AddressesTakeTheirSchemeAndHostFromTheSetting()
        {
            // With the variable unset, addresses use the built-in host. With it set, the scheme,
            // host and port come from the variable, and the path and query are appended unchanged.
            Environment.SetEnvironmentVariable("APPCLIENT_WASH_URL", null);
            Assert.Equal("https://us-central1-carwash-backend.example/api/userinfo/u1", ServiceUrls.UserInfo("u1"));
            Environment.SetEnvironmentVariable("APPCLIENT_WASH_URL", "http://localhost:7802/");
            try
            {
                Assert.Equal("http://localhost:7802/api/userinfo/u1", ServiceUrls.UserInfo("u1"));
                Assert.Equal("http://localhost:7802/maps/api/place/details/json?placeid=p1&key=YOUR_GOOGLE_MAPS_API_KEY", ServiceUrls.GetAddressFromPlaceID("p1"));
                // The coordinates appear as origin=lat,lng and destination=lat,lng, followed by
                // the given key.
                Assert.Equal("http://localhost:7802/maps/api/directions/json?origin=1.5,2&destination=3,4&key=k", ServiceUrls.GetPath(1.5, 2, 3, 4, "k"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("APPCLIENT_WASH_URL", null);
            }
        }

        [Fact]
        public async Task GetParsesTheBodyOfA200AndOfAnError()
        {
            // The stub answers 200 with a user only for u1, and 404 with success=false for anyone
            // else.
            using var server = new LocalServer((request, body) => request.EndsWith("/userinfo/u1")
                ? (200, "{\"success\":true,\"data\":{\"_id\":\"u1\",\"name\":\"Ana\",\"discountRate\":10.5}}")
                : (404, "{\"success\":false}"));

            var found = await new ServiceContext<UserRequestResponseModel>().Get(ServiceUrls.UserInfo("u1"));
            var missing = await new ServiceContext<UserRequestResponseModel>().Get(ServiceUrls.UserInfo("nobody"));

            Assert.True(found.success);
            Assert.Equal("Ana", found.data.name);
            Assert.Equal(10.5, found.data.discountRate);
            // Get parses the error body as well, so missing is a non-null reply whose success is
            // false.
            Assert.False(missing.success);
            // The empty body of a GET leaves the logged entry ending in a space.
            Assert.Equal("GET /api/userinfo/u1 ", server.Requests[0]);
        }

        [Fact]
        public async Task ContextsOfOneTypeMadeWhileAnotherSendsEachGetTheirAnswer()
        {
            // The stub echoes the last path segment as the _id, so each answer can be matched to
            // the request that asked for it.
            using var server = new LocalServer((request, body) => (200, "{\"success\":true,\"data\":{\"_id\":\"" + request.Substring(request.LastIndexOf('/') + 1) + "\"}}"));

            // 3000 UserService calls run in parallel, each with a context of its own. Task.WhenAll
            // keeps input order, so a crossed answer would show up as a mismatched id.
            var users = await Task.WhenAll(Enumerable.Range(0, 3000).Select(i => Task.Run(() => new UserService().UserInfo("u" + i))));

            Assert.Equal(Enumerable.Range(0, 3000).Select(i => "u" + i), users.Select(u => u._id));
        }

        [Fact]
        public async Task PostAndDeleteParseA200AndGiveNullOnAnError()
        {
            // Only adding a car and deleting car c9 of u1 get 200; every other request gets 500.
            using var server = new LocalServer((request, body) => request.Contains("/add_car") || request.StartsWith("DELETE /api/userinfo/u1/car/c9")
                ? (200, "{\"_id\":\"c9\"}")
                : (500, "{\"success\":false}"));

            var saved = await new ServiceContext<CarModel>().Post(ServiceUrls.UserAddCar("u1"), new CarModel { brandId = "b1", plate = "AB1234" });
            // An anonymous object is serialized as the body, just like a model.
            var failed = await new ServiceContext<RequestResponseModel>().Post(ServiceUrls.CreateOrder(), new { status = 1 });
            var deleted = await new ServiceContext<CarModel>().Delete(ServiceUrls.UserDeleteCar("u1", "c9"));
            var notDeleted = await new ServiceContext<CarModel>().Delete(ServiceUrls.UserDeleteCar("u1", "c1"));

            Assert.Equal("c9", saved._id);
            // The model is sent as JSON that uses its field names as declared.
            Assert.Contains("\"plate\":\"AB1234\"", server.Requests[0]);
            // Post gives null on 500, and deleting c1 also gets 500 and so returns null.
            Assert.Null(failed);
            Assert.Equal("c9", deleted._id);
            Assert.Null(notDeleted);
        }

        [Fact]
        public async Task PutSendsAfterAGetOfTheSameContext()
        {
            using var server = new LocalServer((request, body) => (200, "{\"success\":true,\"data\":{\"_id\":\"u1\",\"name\":\"Ana\"}}"));
            var context = new ServiceContext<UserRequestResponseModel>();
            await context.Get(ServiceUrls.UserInfo("u1"));

            var updated = await context.Put(ServiceUrls.UserInfo("u1"), new { name = "Ana" });

            Assert.True(updated.success);
            // The second logged request is the PUT, with its body serialized as compact JSON.
            Assert.Equal("PUT /api/userinfo/u1 {\"name\":\"Ana\"}", server.Requests[1]);
        }

        [Fact]
        public async Task A401LogsOffAndShowsTheLoginPage()
        {
            // Init may replace the synchronization context, so the test context is saved and put
            // back to keep the awaits below running as before.
            var context = SynchronizationContext.Current;
            FormsHost.Platform.Init();
            SynchronizationContext.SetSynchronizationContext(context);
            // A bare Application gives the 401 handling an Application.Current on which to set
            // MainPage.
            Application.Current = new Application();
            using var server = new LocalServer((request, body) => (401, "{\"success\":false}"));
            Settings.IsLoggedIn = true;
            Settings.ClientId = "u1";

            // The 401 body is still parsed and returned, and the login settings are cleared.
            var reply = await new ServiceContext<UserRequestResponseModel>().Get(ServiceUrls.UserInfo("u1"));

            Assert.False(reply.success);
            Assert.False(Settings.IsLoggedIn);
            Assert.Equal("", Settings.ClientId);
            Assert.IsType<AppClient.Views.LoginPage>(Application.Current.MainPage);
        }
    }
}
