using System.ComponentModel;

namespace AppClient.Models
{
    /// <summary>
    /// Menu ids. The menus and MainPage name the same entry differently, so those names share a
    /// value.
    /// </summary>
    public enum MenuItemType
    {
        NewWashRequest = 2, WashRequest = 2,
        MyAccount = 3, Profile = 3,
        MyCars = 4,
        MyAddresses = 5, MyAddress = 5, SearchBrands = 5,
        ServiceCoverage = 6, Coverage = 6,
        MyServices = 7,
        Pricing = 8,
        HowWeWash = 9,
        TermsOfSecurity = 10, TOS = 10,
        FAQs = 11, Faq = 11,
        Wasap = 12,
        RateUs = 13,
        MoreInformation = 14,
        Share = 15,
        Settings = 16
    }

    public enum MenuType
    {
        StartRequest = 2
    }

    /// <summary>
    /// Order statuses from 6 on (a washer has the order); 11 is a finished wash.
    /// </summary>
    public enum WashStatusEnum
    {
        WasherIncoming = 6,
        WasherArrive = 7,
        WasherReady = 8,
        WasherWashing = 9,
        WasherFinished = 11
    }

    public enum ServiceTypeEnum
    {
        primary
    }

    /// <summary>
    /// Values must stay 0..n-1 in this order: the review page builds them from a running index.
    /// </summary>
    public enum PaymentMethodEnum
    {
        [Description("Tarjeta")]
        CARD,
        [Description("Efectivo")]
        CASH
    }
}
