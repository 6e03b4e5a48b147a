/*
 * Loading window based on the HandyControl window type; its constructor only loads the XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace VelleRex.Page
{
    /// <summary>
    /// Loading.xaml 的交互逻辑
    /// </summary>
    public partial class Loading : HandyControl.Controls.Window
    {
        public Loading()
        {
            InitializeComponent();
        }
    }
}
