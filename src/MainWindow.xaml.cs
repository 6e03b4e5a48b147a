using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using VelleRex.Communicate;
using VelleRex.Language;
using VelleRex.Page;

namespace VelleRex
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        [DllImport("kernel32")]
        private static extern long GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);
        public delegate void dShowMsg(string msg, int type);
        /// <summary>
        /// The drive model, Config.ini [MODBUS] nModel.
        /// </summary>
        public int nFlag = 0;
        /// <summary>
        /// Decimals of the frequency, read from the drive by CheckFreq.
        /// </summary>
        public int rFreqResolution = 2;
        public bool bLoadTable = false;
        CommunicateWin comWin;
        Scope scope;
        Watch watch;

        public MainWindow()
        {
            InitializeComponent();
            StringBuilder sb = new StringBuilder(100);
            GetPrivateProfileString("MODBUS", "nModel", "0", sb, 100, Environment.CurrentDirectory + "\\Config.ini");
            nFlag = Convert.ToInt32(sb.ToString());
            comWin = new CommunicateWin();
            comWin.ShowMsg = ShowMsg;
            comWin.OnComCallback += ComWin_OnComCallback;
            scope = new Scope();
            watch = new Watch(this);
            watch.mRs485 = comWin.modbusRTU;
            watch.OnWatchCallback += Watch_OnWatchCallback;
            watch.OnMsgShowCallback += ShowMsg;
            gridPage.Children.Add(scope);
            gridPage.Children.Add(watch);
            btnScope.Content = LangHelper.GetEnum("MainWindow_0001");
            btnWatch.Content = LangHelper.GetEnum("MainWindow_0002");
            txtLink.Text = LangHelper.GetEnum("MainWindow_000B");
            ShowPage(false);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            comWin.Owner = this;
            comWin.Show();
        }

        public void ShowMsg(string msg, int type)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                txtMsg.Text = msg;
            }));
        }

        /// <summary>
        /// Both pages stay in the grid and only their visibility changes, so each loads once.
        /// </summary>
        private void ShowPage(bool bWatch)
        {
            scope.Visibility = bWatch ? Visibility.Hidden : Visibility.Visible;
            watch.Visibility = bWatch ? Visibility.Visible : Visibility.Hidden;
            watch.bShow = bWatch;
        }

        private void btnScope_Click(object sender, RoutedEventArgs e)
        {
            ShowPage(false);
        }

        private void btnWatch_Click(object sender, RoutedEventArgs e)
        {
            ShowPage(true);
        }

        private void menuCom_Click(object sender, RoutedEventArgs e)
        {
            comWin.Show();
        }

        private void ComWin_OnComCallback(int iType)
        {
            if (iType == 1)
            {
                watch.IsOpen = true;
                string[] strFormat = comWin.ParityCoboBox.SelectedValue.ToString().Split('-');
                txtLink.Text = LangHelper.GetEnum("MainWindow_000A") + "  " + comWin.ComCoboBox.SelectedValue + "  " +
                    comWin.RateCoboBox.SelectedValue + "  " + LangHelper.GetEnum("MainWindow_001C") + strFormat[3];
            }
            else if (iType == 2)
            {
                watch.IsOpen = false;
                txtLink.Text = LangHelper.GetEnum("MainWindow_000B");
            }
        }

        private void Watch_OnWatchCallback(int type)
        {
            if (type == 1)
            {
                txtLink.Text = LangHelper.GetEnum("MainWindow_000C");
            }
            else if (type == 0)
            {
                txtLink.Text = LangHelper.GetEnum("MainWindow_000F");
            }
            else if (type == 3)
            {
                txtLink.Text = LangHelper.GetEnum("MainWindow_0011");
            }
            else if (type == 5)
            {
                comWin.ComClose();
                comWin.OpenFun(true);
                watch.IsOpen = comWin.bRTUOpen;
                if (watch.IsOpen)
                    txtLink.Text = LangHelper.GetEnum("MainWindow_000A");
                else
                    txtLink.Text = LangHelper.GetEnum("MainWindow_000D");
            }
        }

        /// <summary>
        /// Reads the decimals of the frequency (row "A0.07" of the function-code table) from the
        /// drive, and on success applies them to every parameter row whose unit is in Hz.
        /// </summary>
        public void CheckFreq()
        {
            foreach (FunItem item in watch.ExcelTable.Values)
            {
                if (item.strName == "A0.07")
                {
                    MODBUS_READPACKAGE pkg = new MODBUS_READPACKAGE();
                    if (!comWin.modbusRTU.ReadCoil(item.intAddrHex, 1, ref pkg))
                    {
                        rFreqResolution = pkg.nRegResult[0];
                        foreach (System.Data.DataRow row in watch.dt.Rows)
                        {
                            if (row["strUnit"].ToString().Contains("H"))
                                row["intResolutin"] = (ushort)rFreqResolution;
                        }
                    }
                    return;
                }
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (!MsgBoxWin.Show(LangHelper.GetEnum("MainWindow_0003")))
            {
                e.Cancel = true;
                return;
            }
            scope.WriteIni();
            watch.WriteIni();
            watch.nRead = 2;
            comWin.modbusRTU.ClosePort();
        }
    }
}
