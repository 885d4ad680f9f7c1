// Stands in for Plugin.FirebaseAuth's phone sign-in. VerifyPhoneNumberAsync makes a random
// six-digit code for a verification id and "sends" it by showing "~~ sms <code>" on the screen
// (printing seam); signing in accepts only that code for that id, else FirebaseAuthException.
// The user id comes from the phone number ("u" + its digits), the id token from the uid and time.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Plugin.FirebaseAuth
{
    public static class CrossFirebaseAuth
    {
        public static FirebaseAuth Current { get; } = new FirebaseAuth();
    }

    public class FirebaseAuth
    {
        public Auth Instance { get; } = new Auth();
        public PhoneAuthProvider PhoneAuthProvider { get; } = new PhoneAuthProvider();
    }

    public class FirebaseAuthException : Exception
    {
        public FirebaseAuthException(string message) : base(message) { }
    }

    public class PhoneNumberVerificationResult
    {
        // Always null here: no number is verified without the typed code.
        public PhoneAuthCredential Credential { get; set; }
        public string VerificationId { get; set; }
    }

    public class PhoneAuthCredential
    {
        internal string VerificationId;
        internal string Code;
    }

    public class PhoneAuthProvider
    {
        public Task<PhoneNumberVerificationResult> VerifyPhoneNumberAsync(Auth auth, string phoneNumber)
        {
            var digits = phoneNumber?.StartsWith("+") == true ? phoneNumber.Substring(1) : "";
            if (digits.Length < 8 || digits.Length > 15 || !digits.All(char.IsAsciiDigit))
                throw new FirebaseAuthException("The phone number is not valid: " + phoneNumber);
            var code = RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6");
            var id = Guid.NewGuid().ToString("N");
            auth.Remember(id, code, phoneNumber);
            MessagingCenter.Send<object, string>(new object(), "FormsHost.Print", "~~ sms " + code);
            return Task.FromResult(new PhoneNumberVerificationResult { VerificationId = id });
        }

        public PhoneAuthCredential GetCredential(Auth auth, string verificationId, string verificationCode)
        {
            return new PhoneAuthCredential { VerificationId = verificationId, Code = verificationCode };
        }
    }

    public class Auth
    {
        readonly Dictionary<string, (string Code, string Phone)> pending = new Dictionary<string, (string, string)>();

        internal void Remember(string id, string code, string phone)
        {
            lock (pending)
                pending[id] = (code, phone);
        }

        public Task<AuthResult> SignInWithCredentialAsync(PhoneAuthCredential credential)
        {
            (string Code, string Phone) sent;
            lock (pending)
            {
                if (credential?.VerificationId == null || !pending.TryGetValue(credential.VerificationId, out sent))
                    throw new FirebaseAuthException("The verification id is not valid.");
            }
            if (credential.Code != sent.Code)
                throw new FirebaseAuthException("The SMS verification code is not valid.");
            var user = new User { Uid = "u" + new string(sent.Phone.Where(char.IsAsciiDigit).ToArray()), PhoneNumber = sent.Phone };
            return Task.FromResult(new AuthResult { User = user });
        }
    }

    public class AuthResult
    {
        public User User { get; set; }
    }

    public class User
    {
        public string Uid { get; set; }
        public string PhoneNumber { get; set; }

        /// <summary>
        /// forceRefresh is ignored, and the token is base64 text rather than the signed JWT that
        /// Firebase issues, so no server can verify it.
        /// </summary>
        public Task<string> GetIdTokenAsync(bool forceRefresh)
        {
            var text = Uid + ":" + DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            return Task.FromResult(Convert.ToBase64String(Encoding.UTF8.GetBytes(text)));
        }
    }
}
