/*
 * Modal OK/Cancel message box: Show builds the window with the given text, blocks on ShowDialog,
 * and returns true for OK and false for Cancel.
 */
using System.Windows;
using System.Windows.Controls;

namespace VelleRex.Page
{
    /// <summary>
    /// MsgBoxWin.xaml 的交互逻辑
    /// </summary>
    public partial class MsgBoxWin : Window
    {
        public MsgBoxWin(string message)
        {
            InitializeComponent();
            MessageText.Text = message;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        public static bool Show(string message)
        {
            MsgBoxWin msgBox = new MsgBoxWin(message);
            // If the window is closed without either button, WPF's ShowDialog returns false, so
            // Value returns false rather than throwing.
            return msgBox.ShowDialog().Value;
        }
    }
}
