/*
 * Dialog that collects one line of text: Enter or OK copies the box into UserInput and sets
 * DialogResult true if non-empty, else false; Escape sets false.
 */
using HandyControl.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace VelleRex.Page
{
    /// <summary>
    /// SearchWin.xaml 的交互逻辑
    /// </summary>
    public partial class SearchWin : HandyControl.Controls.Window
    {
        public string UserInput { get; private set; }
        public SearchWin()
        {
            InitializeComponent();
            // Focus goes to the text box at once so typing can begin immediately.
            funTextBox.Focus();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            UserInput = funTextBox.Text;
            if (funTextBox.Text != "") DialogResult = true; else DialogResult = false;
        }

        private void FunTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Mirrors OkButton_Click so Enter and OK behave alike.
                UserInput = funTextBox.Text;
                if (funTextBox.Text != "") DialogResult = true; else DialogResult = false;
            }else if (e.Key == Key.Escape)
                DialogResult = false;
        }
    }
}
