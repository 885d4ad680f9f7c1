using System.Globalization;
using System.Linq;
using AppClient.Helpers;
using AppClient.ViewModels;
using Xunit;

namespace AppClient002.Tests
{
    public class BookingRuleTests
    {
        [Fact]
        public void ReviewTotalsAddTheExtraAndTakeTheDiscount()
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            Settings.PriceNumber = 15000;
            Settings.ExtraPrice = 3500;
            Settings.DiscountRate = 10;
            Settings.Extra = false;

            var vm = new WashRequestReviewViewModel();

            Assert.True(vm.HasDiscount);
            Assert.Equal("Cupón: 10% dcto", vm.DiscountLabel);
            Assert.Equal("$15.000", vm.Price);
            Assert.Equal("- $1.500", vm.DiscountValue);
            Assert.Equal("$13.500", vm.FinalPrice);

            Settings.Extra = true;
            Assert.Equal("$18.500", vm.Price);
            Assert.Equal("- $1.850", vm.DiscountValue);
            Assert.Equal("$16.650", vm.FinalPrice);

            Assert.Equal(new[] { "CARD", "CASH" }, vm.PaymentMethods.Select(p => p.Value));
            Assert.Equal(new[] { "Tarjeta", "Efectivo" }, vm.PaymentMethods.Select(p => p.Name));
        }
    }
}
