/*
 * Hosts the scope and watch pages, and wires them to the communication window's Modbus link, which
 * the watch page shares through mRs485. A scope run copies the channel setup, then samples each
 * channel's register on a background thread until a trigger is met. After that it hands batches of
 * samples to the UI thread, which stores the raw values and plots them scaled, so a channel can be
 * redrawn later with a new coefficient. Function-code tables are read from Excel with NPOI and
 * checked row by row, and only a valid table replaces the pages' lists. bCollect is the stop flag
 * shared by the UI and the sampling thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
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
        /// <summary>
        /// Win32 INI writer; LoadTable uses it to store the path of the last table that loaded.
        /// </summary>
        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
        /// <summary>
        /// Win32 INI reader: copies at most size characters into retVal, or def when the key is
        /// absent.
        /// </summary>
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
        /// <summary>
        /// True only while the watch page rebuilds its list and tree in LoadTable and
        /// menuLang_Click; a finally block resets it.
        /// </summary>
        public bool bLoadTable = false;
        CommunicateWin comWin;
        Scope scope;
        Watch watch;
        /// <summary>
        /// Register areas of the communication card and the PG card; a channel's register number is
        /// added to its card's base.
        /// </summary>
        private const ushort nCMBase = 0x9600;
        private const ushort nPGBase = 0x9700;
        /// <summary>
        /// X distance between two samples; CurveTab turns X back into the sample index with it.
        /// </summary>
        public const double dStep = 0.002;
        /// <summary>
        /// Per-channel trigger and scaling settings, index 0 to 3. Every entry starts at 0 and
        /// changes only through Scope_OnScopeCallback.
        /// </summary>
        double[] dCoff = new double[4];
        double[] dOffset = new double[4];
        double[] dCondVal = new double[4];
        int[] nCondition = new int[4];
        bool[] bMask = new bool[4];
        /// <summary>
        /// The raw samples of the last run, one list a channel, so that a channel can be redrawn
        /// with a new coefficient and offset.
        /// </summary>
        List<double>[] lstRaw = { new List<double>(), new List<double>(), new List<double>(), new List<double>() };
        /// <summary>
        /// Stop flag of a scope run: set just before the worker starts and cleared by a second
        /// Collect click, by the link closing, or by the window closing. The worker tests it on
        /// every pass.
        /// </summary>
        bool bCollect = false;
        bool bWhole = false;

        public MainWindow()
        {
            InitializeComponent();
            StringBuilder sb = new StringBuilder(100);
            // Config.ini is looked up in the current directory; a missing key yields "0".
            GetPrivateProfileString("MODBUS", "nModel", "0", sb, 100, Environment.CurrentDirectory + "\\Config.ini");
            nFlag = Convert.ToInt32(sb.ToString());
            // The communication window is built first because the watch page takes its modbusRTU
            // as its link.
            comWin = new CommunicateWin();
            comWin.ShowMsg = ShowMsg;
            comWin.OnComCallback += ComWin_OnComCallback;
            comWin.Loaded += ComWin_Loaded;
            scope = new Scope();
            watch = new Watch(this);
            watch.mRs485 = comWin.modbusRTU;
            watch.OnWatchCallback += Watch_OnWatchCallback;
            watch.OnMsgShowCallback += ShowMsg;
            scope.OnScopeCallback += Scope_OnScopeCallback;
            // Channel setup is read before the pages enter the grid; SetText below reads
            // scope.curve1, so the scope must exist first.
            InitScope();
            gridPage.Children.Add(scope);
            gridPage.Children.Add(watch);
            SetText();
            txtLink.Text = LangHelper.GetEnum("MainWindow_000B");
            // The window opens on the scope page.
            ShowPage(false);
        }

        /// <summary>
        /// Sets this window's texts in the current language.
        /// </summary>
        private void SetText()
        {
            btnScope.Content = LangHelper.GetEnum("MainWindow_0001");
            btnWatch.Content = LangHelper.GetEnum("MainWindow_0002");
            menuScope.Header = LangHelper.GetEnum("MainWindow_0001");
            // While a run is on, the collect button shows the stop text.
            btnCollect.Content = LangHelper.GetEnum(scope.curve1.bStart ? "MainWindow_0017" : "MainWindow_0009");
            menuWhole.Header = LangHelper.GetEnum(bWhole ? "MainWindow_0019" : "MainWindow_0018");
            menuCurve1.Header = LangHelper.GetEnum("MainWindow_0005");
            menuCurve2.Header = LangHelper.GetEnum("MainWindow_0006");
            menuCurve3.Header = LangHelper.GetEnum("MainWindow_0007");
            menuCurve4.Header = LangHelper.GetEnum("MainWindow_0008");
        }

        /// <summary>
        /// Fills the scope's channel lists from the U0 rows of the loaded table, or from Scope.txt
        /// when the table has none.
        /// </summary>
        private void ReadScopeList()
        {
            // ReadTable keys rows 0 to Count-1, so the loop can index by key and finds the first
            // row whose code starts with U0.
            for (int i = 0; i < watch.ExcelTable.Count; i++)
            {
                if (watch.ExcelTable[i].strName.StartsWith("U0"))
                {
                    scope.ReadUGroup(watch.ExcelTable, i, nFlag, 0);
                    return;
                }
            }
            // Fallback when no U0 row exists; SetChType runs only here, while ReadUGroup handles
            // the table case.
            scope.ReadTxt("Scope");
            scope.SetChType();
        }

        private void InitScope()
        {
            scope.ChTypeInit();
            ReadScopeList();
            scope.ReadCoffIni();
            scope.InitFun();
            scope.NoteTable.Clear();
            // Maps each row's address to its description; when two rows share an address, the
            // later row wins.
            foreach (FunItem item in watch.ExcelTable.Values)
                scope.NoteTable[item.intAddrHex] = item.strDescription;
        }

        /// <summary>
        /// Callback codes: 8 hides a curve, 9 sets a number, 10 a condition, 15 a mask, 16 redraws
        /// a channel, and 11 to 13 set watch.nRead. Always returns true.
        /// </summary>
        private bool Scope_OnScopeCallback(int type, int iflag, double dval)
        {
            if (type == 8)
            {
                scope.curve1.HidePlot(iflag);
            }
            else if (type == 9)
            {
                // iflag 0 to 7 alternates coefficient and offset per channel; 8 to 11 are
                // condition values. For example, iflag 5 sets dOffset[2], and iflag 9 sets
                // dCondVal[1].
                if (iflag >= 8)
                    dCondVal[iflag - 8] = dval;
                else if (iflag % 2 == 0)
                    dCoff[iflag / 2] = dval;
                else
                    dOffset[iflag / 2] = dval;
            }
            else if (type == 10)
            {
                // 0 means no condition in Triggered; 1 to 4 pick a comparison.
                nCondition[iflag] = (int)dval;
            }
            else if (type == 15)
            {
                bMask[iflag] = dval == 1;
            }
            else if (type == 16)
            {
                // Only the list of channel iflag (1 to 4) is filled from the kept raw samples; the
                // other three lists stay empty.
                List<Point>[] lstPoint = { new List<Point>(), new List<Point>(), new List<Point>(), new List<Point>() };
                int nCh = iflag - 1;
                for (int k = 0; k < lstRaw[nCh].Count; k++)
                    lstPoint[nCh].Add(new Point(k * dStep, lstRaw[nCh][k] * dCoff[nCh] + dOffset[nCh]));
                scope.curve1.AddMany(lstPoint[0], lstPoint[1], lstPoint[2], lstPoint[3]);
            }
            else if (type == 11)
            {
                watch.nRead = 4;
            }
            else if (type == 12)
            {
                watch.nRead = 5;
            }
            else if (type == 13)
            {
                watch.nRead = 7;
            }
            return true;
        }

        private void btnCollect_Click(object sender, RoutedEventArgs e)
        {
            // A click during a run only clears the flag; the worker leaves its loop and resets the
            // button on the UI thread.
            if (scope.curve1.bStart)
            {
                bCollect = false;
                return;
            }
            if (!watch.IsOpen)
            {
                MessageBox.Show(LangHelper.GetEnum("Watch_0006"));
                return;
            }
            // ChType -1 marks a channel as unused.
            if (scope.ChType[0] == -1 && scope.ChType[1] == -1 && scope.ChType[2] == -1 && scope.ChType[3] == -1)
            {
                MessageBox.Show(LangHelper.GetEnum("MainWindow_0010"));
                return;
            }
            scope.setAllCh();
            scope.curve1.ClearPlot();
            scope.curve1.bStart = true;
            scope.EnableFun(false);
            btnCollect.Content = LangHelper.GetEnum("MainWindow_0017");
            // Cleared on the UI thread before the worker starts, so PlotBatch's X values restart
            // at 0.
            foreach (List<double> lst in lstRaw)
                lst.Clear();
            int nSamples;
            // Text that fails to parse leaves 0, which the worker takes as no sample limit.
            int.TryParse(scope.curve1.val.Text, out nSamples);
            // The worker gets its own copy, so changing a channel on the page does not affect a
            // running run.
            int[] nType = (int[])scope.ChType.Clone();
            ushort[] nAddr = new ushort[4];
            for (int i = 0; i < 4; i++)
            {
                // A card channel adds its register number to the card base unless its Index is 1.
                // For example, CMAddr 5 with IndexCM 0 reads 0x9605, and PGAddr 5 reads 0x9705.
                if (nType[i] == 1)
                    nAddr[i] = (ushort)(scope.IndexCM[i] == 1 ? scope.CMAddr[i] : nCMBase + scope.CMAddr[i]);
                else if (nType[i] == 2)
                    nAddr[i] = (ushort)(scope.IndexPG[i] == 1 ? scope.PGAddr[i] : nPGBase + scope.PGAddr[i]);
                else
                    nAddr[i] = scope.Addr[i];
            }
            // Set before Start so the worker's first loop test sees it.
            bCollect = true;
            Thread thrScope = new Thread(() => ScopeFun(nSamples, nType, nAddr));
            // A background thread does not keep the process alive after the window closes.
            thrScope.IsBackground = true;
            thrScope.Start();
        }

        /// <summary>
        /// Worker of a run: samples every channel in use until stopped, until nSamples samples are
        /// kept (0: no limit) or until a read fails. Samples are kept from the first one that meets
        /// every channel's trigger condition, and reach the plot a batch at a time.
        /// </summary>
        private void ScopeFun(int nSamples, int[] nType, ushort[] nAddr)
        {
            scope.EnableCh(false);
            MODBUS_READPACKAGE pkg = new MODBUS_READPACKAGE();
            List<double[]> lstBatch = new List<double[]>();
            bool bTrigger = false;
            bool bFail = false;
            int nKept = 0;
            // nKept counts only samples after the trigger, so samples dropped before it do not use
            // up nSamples.
            while (bCollect && (nSamples <= 0 || nKept < nSamples))
            {
                // Fresh for each sample; unused channels stay 0.
                int[] nValue = new int[4];
                for (int i = 0; i < 4 && !bFail; i++)
                {
                    if (nType[i] == -1)
                        continue;
                    // ReadCoil returns true on failure. The run counts as failed only while still
                    // collecting with the port open, so a failed read caused by Stop or by closing
                    // the link ends the run without a message.
                    if (comWin.modbusRTU.ReadCoil(nAddr[i], 1, ref pkg))
                        bFail = bCollect && comWin.modbusRTU.IsOpen;
                    else
                        nValue[i] = pkg.nRegResult[0];
                }
                // A failed read also stops the run before the partly read sample is used.
                if (bFail || !bCollect || !comWin.modbusRTU.IsOpen)
                    break;
                double[] dRaw = new double[4];
                for (int i = 0; i < 4; i++)
                    dRaw[i] = scope.Sign[i] == 1 ? (short)nValue[i] : nValue[i];
                // Channels 1 and 2 (or 3 and 4) combine into one 32-bit value on the first channel
                // of the pair, with that channel as the low word. The second channel keeps its own
                // value.
                if (scope.iRelat1 == 1)
                    dRaw[0] = Join(nValue[0], nValue[1], scope.Sign[0]);
                if (scope.iRelat2 == 1)
                    dRaw[2] = Join(nValue[2], nValue[3], scope.Sign[2]);
                // The trigger latches: once met, every later sample is kept without testing it
                // again.
                if (!bTrigger)
                    bTrigger = Triggered(nType, dRaw);
                if (!bTrigger)
                    continue;
                lstBatch.Add(dRaw);
                nKept++;
                // Batches of 50 reach the UI. A new list is made instead of clearing the old one
                // because the queued UI action still reads the old list.
                if (lstBatch.Count >= 50)
                {
                    PlotBatch(lstBatch, nType);
                    lstBatch = new List<double[]>();
                }
            }
            // Sends the remainder of fewer than 50 samples; an empty batch is skipped.
            PlotBatch(lstBatch, nType);
            // Resetting the run state goes through the UI thread because the controls belong to
            // it.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                bCollect = false;
                scope.EnableCh(true);
                scope.EnableFun(true);
                scope.curve1.bStart = false;
                btnCollect.Content = LangHelper.GetEnum("MainWindow_0009");
                if (bFail)
                    MessageBox.Show(LangHelper.GetEnum("MainWindow_000F"));
            }));
        }

        /// <summary>
        /// The 32-bit value of a low and a high register, signed when nSign is 1.
        /// </summary>
        private static double Join(int nLow, int nHigh, int nSign)
        {
            // For example, low 0x0001 and high 0xFFFF join to 0xFFFF0001: that is -65535 when
            // signed and 4294901761 when not.
            uint nJoined = (uint)nHigh << 16 | (uint)nLow;
            if (nSign == 1)
                return (int)nJoined;
            return nJoined;
        }

        /// <summary>
        /// True only when every used channel that has a condition meets it; with no conditions set,
        /// the first sample triggers.
        /// </summary>
        private bool Triggered(int[] nType, double[] dRaw)
        {
            for (int i = 0; i < 4; i++)
            {
                if (nType[i] == -1 || nCondition[i] == 0)
                    continue;
                bool bMeet = true;
                // A mask overrides the comparison: the sample and the value are truncated to
                // integers and ANDed. For example, raw 6 with value 4 meets the mask, and raw 3
                // does not. Condition values outside 1 to 4 count as met.
                if (bMask[i])
                    bMeet = ((long)dRaw[i] & (long)dCondVal[i]) != 0;
                else if (nCondition[i] == 1)
                    bMeet = dRaw[i] > dCondVal[i];
                else if (nCondition[i] == 2)
                    bMeet = dRaw[i] < dCondVal[i];
                else if (nCondition[i] == 3)
                    bMeet = dRaw[i] == dCondVal[i];
                else if (nCondition[i] == 4)
                    bMeet = dRaw[i] != dCondVal[i];
                if (!bMeet)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Hands a batch of raw samples to the UI thread, which keeps them and plots them scaled.
        /// </summary>
        private void PlotBatch(List<double[]> lstBatch, int[] nType)
        {
            if (lstBatch.Count == 0)
                return;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // The curve's point lists and lstRaw are only touched on the UI thread, where this
                // action runs.
                List<Point>[] data = { scope.curve1.data1, scope.curve1.data2, scope.curve1.data3, scope.curve1.data4 };
                foreach (double[] dRaw in lstBatch)
                {
                    for (int i = 0; i < 4; i++)
                    {
                        if (nType[i] == -1)
                            continue;
                        // X comes from the count before the add, so it is the sample index times
                        // dStep. The current coefficient and offset scale it; a later type 16
                        // callback can redraw with new ones.
                        data[i].Add(new Point(lstRaw[i].Count * dStep, dRaw[i] * dCoff[i] + dOffset[i]));
                        lstRaw[i].Add(dRaw[i]);
                    }
                }
                // One Plot call per batch rather than per sample.
                scope.curve1.Plot();
            }));
        }

        private void menuWhole_Click(object sender, RoutedEventArgs e)
        {
            bWhole = !bWhole;
            scope.ScopeWhole(bWhole ? 1 : 2);
            menuWhole.Header = LangHelper.GetEnum(bWhole ? "MainWindow_0019" : "MainWindow_0018");
        }

        private void menuCurve_Click(object sender, RoutedEventArgs e)
        {
            scope.curve1.PlotNewCurve(Convert.ToInt32(((MenuItem)sender).Tag));
        }

        /// <summary>
        /// The first four lines are the channels as Scope.SetComboBox takes them: address in hex,
        /// coefficient, offset, condition index, condition value and type. Then one line a sample:
        /// X and the four Y values, separated by tabs, blank where a channel has none.
        /// </summary>
        private void menuSaveScope_Click(object sender, RoutedEventArgs e)
        {
            // The default file name is the label followed by the current time with '/', ':' and
            // spaces removed, so it follows the culture's date format.
            string str = DateTime.Now.ToString();
            char[] arrDate = { '/', ':', ' ' };
            string[] strArrDate = str.Split(arrDate);
            str = LangHelper.GetEnum("MainWindow_0016");
            foreach (string s in strArrDate)
                str += s;
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.FileName = str;
            sfd.DefaultExt = "txt";
            sfd.Filter = "Txt files(*.txt)|*.txt|All files(*.*)|*.*";
            sfd.FilterIndex = 1;
            if (sfd.ShowDialog() != true)
                return;
            TextBox[] txtCoff = { scope.ch1Coff, scope.ch2Coff, scope.ch3Coff, scope.ch4Coff };
            TextBox[] txtOffset = { scope.ch1Offset, scope.ch2Offset, scope.ch3Offset, scope.ch4Offset };
            TextBox[] txtVal = { scope.ch1Val, scope.ch2Val, scope.ch3Val, scope.ch4Val };
            ComboBox[] cbCondition = { scope.ch1Condition, scope.ch2Condition, scope.ch3Condition, scope.ch4Condition };
            ComboBox[] cbType = { scope.ch1Type, scope.ch2Type, scope.ch3Type, scope.ch4Type };
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < 4; i++)
            {
                uint nAddr = 0;
                // Writes the channel's own register number without the card base, so the file
                // matches what SetComboBox reads back; an unused channel writes 0.
                if (scope.ChType[i] == 0)
                    nAddr = scope.Addr[i];
                else if (scope.ChType[i] == 1)
                    nAddr = scope.CMAddr[i];
                else if (scope.ChType[i] == 2)
                    nAddr = scope.PGAddr[i];
                sb.Append(string.Format("{0:X},{1},{2},{3},{4},{5}\r\n", nAddr, txtCoff[i].Text, txtOffset[i].Text,
                    cbCondition[i].SelectedIndex, txtVal[i].Text, cbType[i].SelectedIndex));
            }
            ObservableCollection<Point>[] data = { scope.curve1.dataSource1.Collection, scope.curve1.dataSource2.Collection,
                scope.curve1.dataSource4.Collection, scope.curve1.dataSource5.Collection };
            // There are as many sample lines as the longest channel has points.
            int nCount = 0;
            foreach (ObservableCollection<Point> ch in data)
                nCount = Math.Max(nCount, ch.Count);
            for (int k = 0; k < nCount; k++)
            {
                string strX = "";
                string strY = "";
                foreach (ObservableCollection<Point> ch in data)
                {
                    strY += "\t";
                    if (k < ch.Count)
                    {
                        strX = ch[k].X.ToString();
                        strY += ch[k].Y.ToString();
                    }
                }
                sb.Append(strX + strY + "\r\n");
            }
            File.WriteAllText(sfd.FileName, sb.ToString());
        }

        private void menuOpenScope_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.DefaultExt = "txt";
            ofd.Filter = "Txt files(*.txt)|*.txt|All files(*.*)|*.*";
            ofd.FilterIndex = 1;
            if (ofd.ShowDialog() != true)
                return;
            string[] strLines = File.ReadAllLines(ofd.FileName);
            // At least the four header lines are needed.
            if (strLines.Length < 4)
            {
                MessageBox.Show(LangHelper.GetEnum("Watch_0012"));
                return;
            }
            List<Point>[] lstPoint = { new List<Point>(), new List<Point>(), new List<Point>(), new List<Point>() };
            try
            {
                // Sample lines start after the four header lines. Blank columns are skipped, and a
                // line with fewer columns fills only the channels it has.
                for (int k = 4; k < strLines.Length; k++)
                {
                    string[] strItem = strLines[k].Split('\t');
                    double dX = Convert.ToDouble(strItem[0]);
                    for (int i = 0; i < 4 && i + 1 < strItem.Length; i++)
                    {
                        if (strItem[i + 1] != "")
                            lstPoint[i].Add(new Point(dX, Convert.ToDouble(strItem[i + 1])));
                    }
                }
                // The file holds only scaled values, so the raw lists are emptied instead of
                // filled.
                foreach (List<double> lst in lstRaw)
                    lst.Clear();
                scope.curve1.ClearPlot();
                for (int i = 0; i < 4; i++)
                    scope.SetComboBox(strLines[i], i);
            }
            catch (Exception)
            {
                MessageBox.Show(LangHelper.GetEnum("Watch_0012"));
                return;
            }
            // Drawn only after every line parsed and the channel setup was applied.
            scope.curve1.AddMany(lstPoint[0], lstPoint[1], lstPoint[2], lstPoint[3]);
        }

        private void menuLang_Click(object sender, RoutedEventArgs e)
        {
            // The menu item's Tag holds the language number.
            int nLang = Convert.ToInt32(((MenuItem)sender).Tag);
            LangHelper.SetEnum(nLang);
            // Application resources and this window's texts switch first, then the scope's channel
            // lists are read again in the new language.
            App.SetResource();
            scope.iLang = nLang;
            SetText();
            if (watch.IsOpen)
                txtLink.Text = LinkText();
            else
                txtLink.Text = LangHelper.GetEnum("MainWindow_000B");
            scope.ChTypeInit();
            ReadScopeList();
            scope.SetChType();
            // The flag brackets the rebuild of the watch page, and finally resets it even if
            // loading throws.
            bLoadTable = true;
            try
            {
                watch.LoadList();
                watch.LoadTree();
            }
            finally
            {
                bLoadTable = false;
            }
        }

        /// <summary>
        /// The status text of an open link: port, baud rate, parity and the drive's software
        /// version.
        /// </summary>
        private string LinkText()
        {
            // The parity item's text is split at '-', and its fourth part is shown, so the text
            // must have at least four parts.
            string[] strFormat = comWin.ParityCoboBox.SelectedValue.ToString().Split('-');
            return LangHelper.GetEnum("MainWindow_000A") + "  " + comWin.ComCoboBox.SelectedValue + "  " +
                comWin.RateCoboBox.SelectedValue + "  " + LangHelper.GetEnum("MainWindow_001C") + strFormat[3] + "  " + watch.strSoftVer;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Owning the communication window keeps it above the main window.
            comWin.Owner = this;
            comWin.Show();
        }

        /// <summary>
        /// The communication window has read Config.ini by now, so the table named there loads.
        /// </summary>
        private void ComWin_Loaded(object sender, RoutedEventArgs e)
        {
            // An empty path means no table was remembered, and no table loads.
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
                // WorkbookFactory reads either .xls or .xlsx; the stream closes in finally once
                // the workbook has been read or has failed.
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
                // A null result keeps the old table and pages.
                Dictionary<int, FunItem> table = ReadTable(sheet);
                if (table == null)
                {
                    MessageBox.Show(LangHelper.GetEnum("MainWindow_0013"));
                    return;
                }
                // The table is set before the list, the tree and InitScope read it; the path is
                // stored only after all of these ran.
                watch.ExcelTable = table;
                watch.LoadList();
                watch.LoadTree();
                comWin.LoadFile(strPath);
                InitScope();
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
                // Row 0 is the header; missing rows and rows with an empty code are skipped.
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
                    // The code must look like "A0.07": a letter, a digit, a dot and two digits.
                    // Any row that does not match rejects the whole table.
                    if (!Regex.IsMatch(strCell[0], "^[A-Za-z][0-9]\\.[0-9]{2}$"))
                        return null;
                    FunItem item = new FunItem();
                    item.strName = strCell[0];
                    item.strDescription = strCell[1];
                    item.intDefVar = Convert.ToInt32(strCell[2]);
                    item.strDefVar = strCell[2];
                    item.intMinVar = Convert.ToInt32(strCell[3]);
                    item.intMaxVar = Convert.ToInt32(strCell[4]);
                    item.strUnit = strCell[5];
                    item.strWrite = strCell[6];
                    item.intResolution = Convert.ToInt16(strCell[7]);
                    item.intFormat = Convert.ToInt16(strCell[8]);
                    item.intSigned = Convert.ToInt16(strCell[9]);
                    // The current value starts as the default. With format 1 it is upper-case hex,
                    // so 255 gives "FF"; otherwise strResolution applies the decimals.
                    item.strCurrentVar = item.intFormat == 1 ? Convert.ToString(item.intDefVar, 16).ToUpper() :
                        watch.strResolution(Convert.ToString(item.intDefVar), item.intResolution);
                    item.strDetails = strCell[10];
                    // The write mark must be exactly one of the four symbols, resolution must be 0
                    // to 4, and format and signed must each be 0 or 1.
                    if (item.strWrite.Length != 1 || !"◎△×※".Contains(item.strWrite) || item.intResolution < 0 || item.intResolution > 4 ||
                        item.intFormat < 0 || item.intFormat > 1 || item.intSigned < 0 || item.intSigned > 1)
                        return null;
                    item.intAddrHex = (ushort)watch.StrToHexAddr(item.strName, 2);
                    item.intFirstAddr = (ushort)watch.StrToHexAddr(item.strName, 1);
                    item.intAddrOffset = (ushort)watch.StrToHexAddr(item.strName, 3);
                    // The relative address and the key both equal the row's position among the
                    // kept rows, so keys run from 0 without gaps.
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
            // A sheet with no code rows also counts as unusable.
            return table.Count == 0 ? null : table;
        }

        public void ShowMsg(string msg, int type)
        {
            // Queued to the UI thread so that workers can call it; type is not used.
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
            // Hidden keeps each page alive and in layout, and watch.bShow tells the watch page
            // whether it is in view.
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
                watch.ReadSoftVer();
                MODBUS_READPACKAGE pkg = new MODBUS_READPACKAGE();
                // ReadDef returns false on success, so bDef is true when the drive answers
                // function 0x42.
                watch.bDef = !comWin.modbusRTU.ReadDef(0, 1, ref pkg);
                txtLink.Text = LinkText();
            }
            else if (iType == 2)
            {
                watch.IsOpen = false;
                // Closing the link also stops a running scope run.
                bCollect = false;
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
                // Closes and reopens the link, then shows the result.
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
                // Only the first A0.07 row is used, and the method returns after it whether the
                // read succeeded or not.
                if (item.strName == "A0.07")
                {
                    MODBUS_READPACKAGE pkg = new MODBUS_READPACKAGE();
                    if (!comWin.modbusRTU.ReadCoil(item.intAddrHex, 1, ref pkg))
                    {
                        rFreqResolution = pkg.nRegResult[0];
                        foreach (System.Data.DataRow row in watch.dt.Rows)
                        {
                            // Any unit containing a capital H takes the new decimals, and Hz is
                            // one such unit.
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
            // Declining the prompt cancels the close.
            if (!MsgBoxWin.Show(LangHelper.GetEnum("MainWindow_0003")))
            {
                e.Cancel = true;
                return;
            }
            // The run stops and the settings are saved before the port closes, and ClosePort waits
            // for the link lock.
            bCollect = false;
            scope.WriteIni();
            watch.WriteIni();
            watch.nRead = 2;
            comWin.modbusRTU.ClosePort();
        }
    }
}
