/*
 * A button that carries a start command and an end command alongside its normal click.
 */
using System.Windows.Input;
using Xamarin.Forms;


namespace AppClient.Controls.VoiceRecord
{
    public class VoiceRecordButton : Button
    {
        public ICommand StartCommand { get; set; }
        public ICommand EndCommand { get; set; }
    }
}
