// Stand-in for HandyControl's MessageBox: shows the text in a WPF message box.
namespace HandyControl.Controls
{
    public static class MessageBox
    {
        public static System.Windows.MessageBoxResult Show(string messageBoxText, string caption)
        {
            return System.Windows.MessageBox.Show(messageBoxText, caption ?? "");
        }
    }
}
