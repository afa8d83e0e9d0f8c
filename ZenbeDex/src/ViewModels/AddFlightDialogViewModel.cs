/*
 * Holds the bindable state of the add-aircraft dialog: Caption, IP and ConfirmText are set through
 * SetProperty, while Option and IconType assign their fields directly, so setting them does not go
 * through SetProperty.
 */
using ZenbeDex.Models;

namespace ZenbeDex.ViewModels
{
    public class AddFlightDialogViewModel:ViewModelBase
    {
        string caption = "添加飞行器:";
        string ip = "192.168.1.1";

        private string confirmText = "添加";
        private FlightsOptions option;
        private IconTypes iconType;

        public string Caption
        {
            get { return caption; }
            set { SetProperty(ref caption, value); }
        }
        public string IP
        {
            get { return ip; }
            set { SetProperty(ref ip, value); }
        }
        public string ConfirmText
        {
            get { return confirmText; }
            set { SetProperty(ref confirmText, value); }
        }

        public FlightsOptions Option
        {
            get { return option; }
            set { option = value; }
        }
        public IconTypes IconType
        {
            get { return iconType; }
            set { iconType = value; }
        }
    }
}
