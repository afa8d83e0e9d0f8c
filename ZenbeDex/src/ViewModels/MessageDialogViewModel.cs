/*
 * Holds the bindable state of a message dialog: a caption, the message text and whether Cancel is
 * shown (true by default) are set through SetProperty, while IconType assigns its field directly.
 */
using ZenbeDex.Models;

namespace ZenbeDex.ViewModels
{
    public class MessageDialogViewModel:ViewModelBase
    {
        string caption = "提示";
        private string messageInfo;
        private bool showCancel = true;
        private IconTypes iconType;

        public string Caption
        {
            get { return caption; }
            set { SetProperty(ref caption, value); }
        }
        public string MessageInfo
        {
            get { return messageInfo; }
            set{ SetProperty(ref messageInfo, value); }
        }       
        public bool ShowCancel
        {
            get { return showCancel; }
            set { SetProperty(ref showCancel, value); }
        }

        public IconTypes IconType
        {
            get { return iconType; }
            set { iconType = value; }
        }
    }
}
