/*
 * Asks for a password in a modal window and records whether the correct one was entered. Clicking
 * OK or pressing Return compares the input with a fixed string. A match sets bOk to true and
 * closes the window. A mismatch shows an InfoWin message and returns focus to the box. Cancel and
 * X close the window and leave bOk false.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace VelleRex.Page
{
    /// <summary>
    /// PasswordWinxaml.xaml 的交互逻辑
    /// </summary>
    public partial class PasswordWinxaml : Window
    {
        /// <summary>
        /// Callers read this after the window closes to tell a correct password from a cancel or
        /// close.
        /// </summary>
        public bool bOk = false;

        public PasswordWinxaml()
        {
            InitializeComponent();
            this.txtPassword.Focus();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (this.txtPassword .Password== "888888")
            {
                bOk = true;
                Close();
            }
            else
            {
                InfoWin winInfo = new InfoWin();
                winInfo.Owner = this;
                
                winInfo.ShowDialog();

                // Focus returns only after the modal message is dismissed, so the user can retype
                // at once.
                this.txtPassword.Focus();
               
            }
           
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// This repeats the OK button's check, so a change to the accepted password must be made in
        /// both handlers.
        /// </summary>
        private void txtPassword_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Keys other than Return are ignored here, so typing still reaches the password box.
            if (e.Key == System.Windows.Input.Key.Return)
            {
                if (this.txtPassword.Password == "888888")
                {
                    bOk = true;
                    Close();
                }
                else
                {
                    InfoWin winInfo = new InfoWin();
                    winInfo.Owner = this;

                    winInfo.ShowDialog();

                    this.txtPassword.Focus();
                }
            }
           
        }

        private void X_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
