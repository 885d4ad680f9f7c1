/*
 * Profile reply shapes: UserRequestResponseModel wraps a UserModel with a success flag, and
 * RequestResponseModel carries only the flag, which is what WashServices.SendWasherQualification
 * returns.
 */
namespace AppClient.Models
{
    /// <summary>
    /// A client's (or washer's) profile as the backend sends it.
    /// </summary>
    public class UserModel
    {
        public string _id { get; set; }
        public string name { get; set; }
        public string lastname { get; set; }
        public string email { get; set; }
        public string phoneNumber { get; set; }
        public string picture { get; set; }
        public string base64 { get; set; }
        public int remainingDiscountMins { get; set; }
        /// <summary>
        /// A double, like Settings.DiscountRate.
        /// </summary>
        public double discountRate { get; set; }
    }

    public class UserRequestResponseModel
    {
        public bool success { get; set; }
        public UserModel data { get; set; }
    }

    public class RequestResponseModel
    {
        public bool success { get; set; }
    }
}
