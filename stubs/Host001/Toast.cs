// Stands in for the phone's toast (001's IToast, which the Android head showed as a short toast):
// prints "~~ toast <text>" on the FormsHost screen.
using AppClient.Code;

namespace Host001
{
    public class Toast : IToast
    {
        public void ShortAlert(string message) => Program.Print("toast " + message);
    }
}
