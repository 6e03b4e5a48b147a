/*
 * Shows a message in a window whose OK button is hidden, which the caller or its click handlers
 * hide or close.
 */
using System.Windows;

namespace VelleRex.Page
{
    /// <summary>
    /// InfoWin.xaml 的交互逻辑
    /// </summary>
    public partial class InfoWin : Window
    {
        public InfoWin() => this.InitializeComponent();

        public void Init(string str)
        {
            // Hidden keeps the button's layout space but makes it unclickable.
            this.btnOk.Visibility = Visibility.Hidden;
            this.txtInfo.Text = str;
        }

        /// <summary>
        /// Hide keeps the window reusable, whereas WPF cannot show it again after Close.
        /// </summary>
        public void dlgHide() => this.Hide();

        public void dlgClosed() => this.Close();

        private void btnOk_Click(object sender, RoutedEventArgs e) => this.Close();

        private void X_Click(object sender, RoutedEventArgs e) => this.Close();
    }
}
