using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using NPOI.SS.UserModel;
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
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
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
            comWin.Loaded += ComWin_Loaded;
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

        /// <summary>
        /// The communication window has read Config.ini by now, so the table named there loads.
        /// </summary>
        private void ComWin_Loaded(object sender, RoutedEventArgs e)
        {
            string strPath = comWin.GetFilePath();
            if (!string.IsNullOrEmpty(strPath))
                LoadTable(strPath);
        }

        private void menuTable_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "Excel files(*.xlsx;*.xls)|*.xlsx;*.xls|All files(*.*)|*.*";
            ofd.FilterIndex = 1;
            if (ofd.ShowDialog() == true)
                LoadTable(ofd.FileName);
        }

        private void Search_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            watch.SearchFunCode();
        }

        /// <summary>
        /// Loads the first sheet of a function-code table into the parameter page and remembers
        /// its path in Config.ini. A file that cannot be read or whose rows do not fit leaves the
        /// old table in place.
        /// </summary>
        public void LoadTable(string strPath)
        {
            FileStream fs;
            try
            {
                fs = new FileStream(strPath, FileMode.Open, FileAccess.Read);
            }
            catch (IOException)
            {
                MessageBox.Show(LangHelper.GetEnum("MainWindow_0012"));
                return;
            }
            ISheet sheet;
            try
            {
                sheet = WorkbookFactory.Create(fs).GetSheetAt(0);
            }
            catch (Exception)
            {
                MessageBox.Show(LangHelper.GetEnum("MainWindow_0014"));
                return;
            }
            finally
            {
                fs.Close();
            }
            bLoadTable = true;
            try
            {
                Dictionary<int, FunItem> table = ReadTable(sheet);
                if (table == null)
                {
                    MessageBox.Show(LangHelper.GetEnum("MainWindow_0013"));
                    return;
                }
                watch.ExcelTable = table;
                watch.LoadList();
                watch.LoadTree();
                comWin.LoadFile(strPath);
                WritePrivateProfileString("PATH", "path1", strPath, Environment.CurrentDirectory + "\\Config.ini");
            }
            finally
            {
                bLoadTable = false;
            }
        }

        /// <summary>
        /// Reads the rows after the header: code, description, default, minimum, maximum, unit,
        /// write mark, resolution, format, signed and details. Returns null when a row does not
        /// fit these columns.
        /// </summary>
        private Dictionary<int, FunItem> ReadTable(ISheet sheet)
        {
            Dictionary<int, FunItem> table = new Dictionary<int, FunItem>();
            DataFormatter formatter = new DataFormatter();
            try
            {
                for (int i = 1; i <= sheet.LastRowNum; i++)
                {
                    IRow row = sheet.GetRow(i);
                    if (row == null)
                        continue;
                    string[] strCell = new string[11];
                    for (int j = 0; j < strCell.Length; j++)
                        strCell[j] = formatter.FormatCellValue(row.GetCell(j)).Trim();
                    if (strCell[0] == "")
                        continue;
                    if (!Regex.IsMatch(strCell[0], "^[A-Za-z][0-9]\\.[0-9]{2}$"))
                        return null;
                    FunItem item = new FunItem();
                    item.strName = strCell[0];
                    item.strDescription = strCell[1];
                    item.intDefVar = Convert.ToInt32(strCell[2]);
                    item.strDefVar = strCell[2];
                    item.srtCurrentVar = strCell[2];
                    item.intMinVar = Convert.ToInt32(strCell[3]);
                    item.intMaxVar = Convert.ToInt32(strCell[4]);
                    item.strUnit = strCell[5];
                    item.strWrite = strCell[6];
                    item.intResolution = Convert.ToInt16(strCell[7]);
                    item.intFormat = Convert.ToInt16(strCell[8]);
                    item.intSigned = Convert.ToInt16(strCell[9]);
                    item.strDetails = strCell[10];
                    if (item.strWrite.Length != 1 || !"◎△×※".Contains(item.strWrite) || item.intResolution < 0 || item.intResolution > 4 ||
                        item.intFormat < 0 || item.intFormat > 1 || item.intSigned < 0 || item.intSigned > 1)
                        return null;
                    item.intAddrHex = (ushort)watch.StrToHexAddr(item.strName, 2);
                    item.intFirstAddr = (ushort)watch.StrToHexAddr(item.strName, 1);
                    item.intAddrOffset = (ushort)watch.StrToHexAddr(item.strName, 3);
                    item.intAddrRelative = (ushort)table.Count;
                    table.Add(table.Count, item);
                }
            }
            catch (FormatException)
            {
                return null;
            }
            catch (OverflowException)
            {
                return null;
            }
            return table.Count == 0 ? null : table;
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
                watch.ReadSoftVer();
                MODBUS_READPACKAGE pkg = new MODBUS_READPACKAGE();
                watch.bDef = !comWin.modbusRTU.ReadDef(0, 1, ref pkg);
                txtLink.Text = LangHelper.GetEnum("MainWindow_000A") + "  " + comWin.ComCoboBox.SelectedValue + "  " +
                    comWin.RateCoboBox.SelectedValue + "  " + LangHelper.GetEnum("MainWindow_001C") + strFormat[3] + "  " + watch.strSoftVer;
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
