/*
 * Polls a device through the Modbus object mRs485, shows its status, lamps and analog readings,
 * and lets the user browse, read, edit, save and load the parameter tables described by
 * ExcelTable. A background loop in ReadFun acts on the shared integer nRead, which the timers,
 * buttons, menu handlers and ShowFun set to ask for a status read, a full or selected-row refresh,
 * a command write or a frequency check; most cases reset it to 0 afterwards. LoadList and LoadTree
 * turn ExcelTable into tree nodes and row ranges, and selecting a node runs ShowFun on a task,
 * which rebuilds the bound DataTable dt and then queues a full read. Refresh fills dt from the
 * device and, when a save writer is open, writes and closes the file, while WriteAllFunc and
 * LoadFunc send a saved file back to the device. The UI thread, the read thread and worker threads
 * all share the reply package result and the flags bAll, bClick and bEdit.
 */
using VelleRex.Communicate;
using VelleRex.Language;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace VelleRex.Page
{
    /// <summary>
    /// Watch.xaml 的交互逻辑
    /// </summary>
    public partial class Watch : UserControl
    {
        /// <summary>
        /// Win32 INI-file writer; WriteIni uses it to store the monitor list in Config.ini.
        /// </summary>
        [DllImport("kernel32")]//返回0表示失败，非0为成功
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
        /// <summary>
        /// Win32 INI-file reader used by ReadIni; it copies at most size characters into retVal, so
        /// a longer stored value comes back truncated.
        /// </summary>
        [DllImport("kernel32")]//返回取得字符串缓冲区的长度
        private static extern long GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);
        /// <summary>
        /// Connection used by every read and write here; UserControl_Loaded creates the timers and
        /// starts the read thread only once this has been assigned.
        /// </summary>
        public Communicate.Modbus mRs485 = null;
        public delegate void WatchCallback(int type);
        /// <summary>
        /// Raised by ReadState with a link code: 1 when a read succeeds after a failure, 0 when an
        /// established link fails, 3 for a station or exception error, and 5 when a read fails
        /// while already disconnected.
        /// </summary>
        public event WatchCallback OnWatchCallback;
        public delegate void MsgShowCallback(string msg, int type);
        /// <summary>
        /// Raised by WriteAllFunc with a message and type 2 just before it starts writing a loaded
        /// file.
        /// </summary>
        public event MsgShowCallback OnMsgShowCallback;
        /// <summary>
        /// Set from the password dialog in ShowFun; while it is true the All view includes codes
        /// containing N, and the N0 and N1 subgroups open without asking again.
        /// </summary>
        public bool boolLocked = false;
        /// <summary>
        /// IsOpen and bShow must both be true before the timer handlers or ReadState touch the
        /// device.
        /// </summary>
        public bool IsOpen = false;
        public bool bShow = false;
        /// <summary>
        /// Handshake between ShowFun and Refresh: ShowFun sets it to stop a running read, and
        /// Refresh clears it, together with bAll, when it stops.
        /// </summary>
        public bool bClick = false;     //选中标志
        /// <summary>
        /// Parameter definitions keyed by a zero-based index; LoadList, ShowFun and FindU2Addr read
        /// keys 0 to Count-1, so the keys must run consecutively from 0.
        /// </summary>
        public Dictionary<int, FunItem> ExcelTable = new Dictionary<int, FunItem>();   //excel列表
        /// <summary>
        /// Group nodes keyed from 1 in creation order; LoadList looks a name up by scanning keys 1
        /// to Count.
        /// </summary>
        private Dictionary<int, Node> nodeParentTable = new Dictionary<int, Node>();  //父节点表
        private Dictionary<int, Node> nodeChildTable = new Dictionary<int, Node>();   //子节点表
        /// <summary>
        /// Maps each subgroup node name, suffix included, to the number of its ExcelTable entries
        /// (cnt) and the index of the first one (preCnt); ShowFun uses it to pick the rows of a
        /// subgroup.
        /// </summary>
        private Dictionary<string, locate> cntGroup = new Dictionary<string, locate>();//字节点查询表
        /// <summary>
        /// Code-to-value map filled from a parameter file by WriteAllFunc and LoadFunc; Add throws
        /// on a code that appears twice.
        /// </summary>
        private Dictionary<string, double> lst = new Dictionary<string, double>();//字节点查询表
        /// <summary>
        /// Indices into ExcelTable for the custom view, kept in Config.ini as '#'-separated numbers
        /// by WriteIni and ReadIni.
        /// </summary>
        private List<int> monitorList = new List<int>();    //监控列表
        /// <summary>
        /// Flat list of all tree nodes in the order LoadList creates them; Bind turns it into the
        /// tree.
        /// </summary>
        List<Node> nodes = new List<Node>();               //节点列表
        private string strCur = "";     //当前组名
        private string strGroupName = "a0";     //组名
        private string strCodePath = "";        //功能码文件路径
        /// <summary>
        /// Group counter for StrToHexAddr; it carries over from one call to the next.
        /// </summary>
        private ushort GroupAddrHex = 0;
        public ushort InAddr = 0;
        public ushort OutAddr = 0;
        /// <summary>
        /// Register addresses of the entries named U2.00, U2.01 and U2.02, set by FindU2Addr; the
        /// value read from U2Addr heads every saved parameter file and is checked when a file is
        /// loaded.
        /// </summary>
        public ushort U2Addr = 0;
        public ushort U201Addr = 0;
        public ushort U202Addr = 0;
        /// <summary>
        /// Toggle for time_Tick2, which alternates between a status-only request and a selected-row
        /// request.
        /// </summary>
        ushort nCnt = 0;
        /// <summary>
        /// This class sets it to 0 (time_Tick1) or 2 (run buttons); the run buttons restart the
        /// time_Tick1 timer only when it equals 1.
        /// </summary>
        ushort iIdenty = 0;                      //造成上电寻址不成功
        /// <summary>
        /// Working description of the parameter being written; the key handlers and WriteAllFunc
        /// overwrite its address, format, sign and resolution before each write.
        /// </summary>
        public paramData currentParam = new paramData();
        public string strSoftVer = "";  //软件版本
        public string strCurSoftVer = "";//当前显示版本
        public string strVer1 = "";
        public string strVer2 = "";
        public bool bConnect = false;   //连接失败标志
        public bool bTaskRun = false;           //后台任务线程启动
        /// <summary>
        /// True while the All view is read in full; it turns on progress messages and the finished
        /// message in Refresh, and makes ShowFun wait for a running read to stop.
        /// </summary>
        public bool bAll = false;               //全部参数读取
        /// <summary>
        /// When true, Refresh also reads default values into column 10 and colours rows that
        /// differ; menuSaveChanged_Click refuses to run without it.
        /// </summary>
        public bool bDef = false;               //写默认值
        /// <summary>
        /// Lets Refresh read unselected rows in blocks of consecutive registers instead of one
        /// register per request.
        /// </summary>
        public bool bBatch = true;          //批量读标志
        public bool bEdit = false;
        /// <summary>
        /// While true, Refresh returns at once; menuSave_Click holds it during its file dialog so
        /// the full read started by selecting All does nothing, and the read it queues afterwards
        /// is the one that writes the file.
        /// </summary>
        public bool bSaveClick = false;
        /// <summary>
        /// Command word polled every millisecond by ReadFun: 9 status read, 1 full read, 3 selected
        /// rows plus status, 4 to 7 the command writes listed in ReadFun, 8 frequency check, 2 ends
        /// the loop, 0 idle.
        /// </summary>
        public int nRead = 0;       //后台线程工作流程控制
        /// <summary>
        /// Reply package shared by most reads; the constructor gives it a one-element nRegResult.
        /// It is used from the UI thread, the read thread and worker threads, so each read's values
        /// are taken from it before the next read.
        /// </summary>
        MODBUS_READPACKAGE result = new MODBUS_READPACKAGE();
        /// <summary>
        /// Package for the default-value blocks Refresh reads through ReadDef.
        /// </summary>
        MODBUS_READPACKAGE defResult = new MODBUS_READPACKAGE();
        /// <summary>
        /// Background loop thread; ReadFun clears this field as it exits, and StartRead starts a
        /// new loop only while it is null.
        /// </summary>
        Thread thrRead = null;
        Thread thrLoad = null;
        List<Data> grpList = new List<Data>();
        /// <summary>
        /// Grid data. Much code indexes columns by position: 0 code, 1 current value, 3 select, 4
        /// edit value, 5 save flag, 6 address, 7 format, 8 signed, 9 resolution, 10 default, 14
        /// unit.
        /// </summary>
        public DataTable dt = new DataTable();
        /// <summary>
        /// Tree that raised the last selection change; ShowFun and dtView_PreviewKeyDown read its
        /// selected node.
        /// </summary>
        private TreeView obj;                   //当前选中节点
        public DispatcherTimer dispatcherTimer; //记录定时器
        public DispatcherTimer dispatcherTimer1;//运行状态定时器
        public DispatcherTimer dispatcherTimer2;//运行状态定时器
        public DispatcherTimer dispatcherTimerCheckFreq;//运行状态定时器
        private string filepath;
        private string filepath1;
        /// <summary>
        /// myFl and myWr hold the recording file, myF2 and myWr2 a full save, myF3 and myWr3 a
        /// changed-values save; Refresh writes and closes the last two at the end of a full read
        /// and sets their writers back to null.
        /// </summary>
        FileStream myFl = null;
        FileStream myF2 = null;
        FileStream myF3 = null;
        StreamWriter myWr = null;
        StreamWriter myWr2 = null;
        StreamWriter myWr3 = null;
        /// <summary>
        /// Progress window shown and hidden by LoadFunc.
        /// </summary>
        Loading ldWin;
        /// <summary>
        /// Keeps ReadFun looping; WriteAllFunc clears it before each write and StartRead sets it
        /// again.
        /// </summary>
        private bool bRead = true;
        /// <summary>
        /// Set by menuLoad_Click so the All view that ShowFun builds does not start a full read
        /// before the file is written.
        /// </summary>
        private bool bLoadData = false;
        /// <summary>
        /// Set by StartRead when nFlag is 502 so that the next full read in ReadFun is followed by
        /// a frequency check.
        /// </summary>
        private bool bWriteAll = false;
        MainWindow mw;
        /// <summary>
        /// Open dialog kept as a field so WriteAllFunc, running on its own thread, can read the
        /// chosen file name.
        /// </summary>
        FileDialog sfd;
        public Watch(MainWindow _mw)
        {
            mw = _mw;
            InitializeComponent();
            // Gives the shared package a slot 0 before any code reads nRegResult[0].
            result.nRegResult = new int[1];
            // Columns are added in this exact order because Refresh, the save paths and the write
            // paths read many of them by index instead of by name.
            dt.Columns.Add("strCode", typeof(string));
            dt.Columns.Add("strCurrentValue", typeof(string));
            dt.Columns.Add("strDescription", typeof(string));
            dt.Columns.Add("bSelect", typeof(bool));
            dt.Columns.Add("strValue", typeof(string));
            dt.Columns.Add("bSave", typeof(bool));
            dt.Columns.Add("intAddr", typeof(ushort));
            dt.Columns.Add("intFormat", typeof(ushort));
            dt.Columns.Add("intSigned", typeof(ushort));
            dt.Columns.Add("intResolutin", typeof(ushort));
            dt.Columns.Add("strDefValue", typeof(string));
            dt.Columns.Add("intAddrRelative", typeof(ushort));
            dt.Columns.Add("strFontColor", typeof(string));
            dt.Columns.Add("strDetails", typeof(string));
            dt.Columns.Add("strUnit", typeof(string));
            bTaskRun = false;
            dtView.ItemsSource = dt.DefaultView;
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Timers and the read thread are created only once a connection object exists, and
            // each null check keeps a repeated Loaded event from adding a second timer or thread.
            if (null != mRs485)
            {
                if (null == dispatcherTimer)    //函数时间
                {
                    // time_Tick1 timer; left disabled here and enabled by the run buttons when
                    // iIdenty is 1.
                    dispatcherTimer = new DispatcherTimer();
                    dispatcherTimer.Interval = TimeSpan.FromSeconds(1);
                    dispatcherTimer.Tick += time_Tick1;
                }
                if (null == dispatcherTimer2)    //记录时间
                {
                    // Recording timer; Record_Click enables it after opening the file that
                    // time_Tick3 appends to.
                    dispatcherTimer2 = new DispatcherTimer();
                    dispatcherTimer2.Interval = TimeSpan.FromSeconds(1);
                    dispatcherTimer2.Tick += time_Tick3;
                }
                if (null == dispatcherTimer1)    //查询时间
                {
                    // Enabled now; each tick alternates a status read with a selected-row refresh
                    // through nRead.
                    dispatcherTimer1 = new DispatcherTimer();
                    dispatcherTimer1.Interval = TimeSpan.FromSeconds(1);
                    dispatcherTimer1.Tick += time_Tick2;
                    dispatcherTimer1.IsEnabled = true;
                }
                if (null == dispatcherTimerCheckFreq)    //查询时间
                {
                    // Enabled now; its handler requests a frequency check each second, but only
                    // when nFlag is 502.
                    dispatcherTimerCheckFreq = new DispatcherTimer();
                    dispatcherTimerCheckFreq.Interval = TimeSpan.FromSeconds(1);
                    dispatcherTimerCheckFreq.Tick += time_TickCheckFreq;
                    dispatcherTimerCheckFreq.IsEnabled = true;
                }
                // Starts the background command loop before the first ReadState call, unless one
                // is already running.
                if (null == thrRead)
                {
                    thrRead = new Thread(ReadFun);
                    thrRead.IsBackground = true;
                    thrRead.Start();
                }
                // The first status read runs on the UI thread at once instead of waiting for a
                // timer tick.
                ReadState();
            }
            // With nFlag 9 the second output lamp, the sixth input lamp and the stpX78 panel are
            // hidden; ReadState's branch for that nFlag does not update those lamps either.
            if (mw.nFlag == 9)
            {
                OutLight2.Visibility = Visibility.Hidden;
                tbY2.Visibility = Visibility.Hidden;
                InLight6.Visibility = Visibility.Hidden;
                tbX6.Visibility = Visibility.Hidden;
                stpX78.Visibility = Visibility.Hidden;
            }
            else
            {
                OutLight2.Visibility = Visibility.Visible;
                tbY2.Visibility = Visibility.Visible;
                InLight6.Visibility = Visibility.Visible;
                tbX6.Visibility = Visibility.Visible;
                stpX78.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Appends one line per tick to the recording file: code=current value for each selected
        /// row, separated by two tabs. Two selected rows give 'A0.01=5\t\tA0.02=1.5\t\t\r\n'; with
        /// rows but none selected an empty line is written, and an empty table writes nothing.
        /// </summary>
        private void time_Tick3(object sender, EventArgs e)
        {
            string strIn = "";
            if (dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    if (Convert.ToBoolean(dt.Rows[i][3]))
                    {
                        strIn += dt.Rows[i][0] + "=" + dt.Rows[i][1] + "\t\t";
                    }
                }
                strIn += "\r\n";
                myWr.Write(strIn);
            }
        }

        /// <summary>
        /// 定时器
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void time_Tick1(object sender, EventArgs e)
        {
            if (!bShow)
                return;
            if (!IsOpen)
            {
                return;
            }
            try
            {
                // Reads register 2582; a successful read whose value is 0 disables this timer,
                // resets iIdenty and queues the stop command 7 for ReadFun. A failed read or an
                // exception leaves the timer running and changes nothing.
                if (!mRs485.ReadCoil(2582, 1, ref result))
                {
                    if (0 == result.nRegResult[0])
                    {
                        dispatcherTimer.IsEnabled = false;      //关闭定时器
                        iIdenty = 0;
                        nRead = 7;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// 定时器
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void time_Tick2(object sender, EventArgs e)
        {
            // Skipped while a full read (1) is pending or running, so that request is not
            // overwritten.
            if (!bShow || nRead == 1)
                return;
            if (!IsOpen)
            {
                return;
            }
            else
            {
                // Ticks alternate: with nCnt 0 the tick queues 9 and sets nCnt to 1, the next
                // queues 3 and resets it, so selected rows are refreshed every two seconds and the
                // status in between.
                if (nCnt >= 1)
                {
                    nRead = 3;
                    nCnt = 0;
                }
                else
                {
                    nRead = 9;
                    nCnt++;
                }
            }
        }

        /// <summary>
        /// 定时器
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void time_TickCheckFreq(object sender, EventArgs e)
        {
            // Runs each second whether or not the link is open; ReadFun handles 8 by calling
            // mw.CheckFreq on the UI thread.
            if (mw.nFlag == 502)
                nRead = 8;
        }

        /// <summary>
        /// Reads the status registers and updates the status panel; it writes controls, so it must
        /// run on the UI thread, which is why ReadFun calls it through Dispatcher.Invoke. A false
        /// ReadCoil return is treated as a successful read throughout.
        /// </summary>
        public void ReadState()
        {
            if (!bShow)
                return;
            if (!IsOpen)
            {
                return;
            }
            double d = 0;
            // The status register comes first because its outcome drives the link callbacks, and a
            // failure here returns before any other register is read.
            if (!mRs485.ReadCoil(25344, 1, ref result))//读
            {
                if (!bConnect)
                {
                    OnWatchCallback(1);     //通信正常
                    bConnect = true;
                }
                // The low two bits pick the state text: 3 (binary 11) gives Watch_0000, 1 gives
                // Watch_0001, and any value with bit 0 clear, 0 or 2, gives Watch_0002.
                if ((result.nRegResult[0] & 3) == 3)
                {
                    rState.Text = LangHelper.GetEnum("Watch_0000");
                    rState.Foreground = System.Windows.Media.Brushes.LightGreen;

                }
                else if ((result.nRegResult[0] & 3) == 1)
                {
                    rState.Text = LangHelper.GetEnum("Watch_0001");
                    rState.Foreground = System.Windows.Media.Brushes.LightGreen;
                }
                else if ((result.nRegResult[0] & 1) == 0)
                {
                    rState.Text = LangHelper.GetEnum("Watch_0002");
                    rState.Foreground = System.Windows.Media.Brushes.White;
                }
            }
            else
            {
                if (bConnect)
                {
                    // Error codes nErrStation and nErrException are reported as a bad Modbus
                    // address rather than a lost link. The method returns before any further
                    // reads.
                    if (result.nErrCode == Modbus.nErrStation || result.nErrCode == Modbus.nErrException)  //无效地址读取
                    {
                        OnWatchCallback(3);     //MODBUS地址不正确
                        bConnect = false;
                        return;
                    }
                    OnWatchCallback(0);     //通信异常
                    bConnect = false;
                }
                else
                {
                    if (result.nErrCode == Modbus.nErrStation || result.nErrCode == Modbus.nErrException)
                    {
                        OnWatchCallback(3);     //MODBUS地址不正确
                        return;
                    }
                    // Already disconnected: report code 5 and stop; bConnect stays false until a
                    // status read succeeds again.
                    OnWatchCallback(5);     //启动重新连接
                    return;
                }
            }

            if (!mRs485.ReadCoil(25345, 1, ref result))//读
            {
                d = Convert.ToDouble(result.nRegResult[0]);
                // rFreqResolution sets the decimal places: raw 5000 shows '50.00Hz' at 2 and
                // '500.0Hz' at 1, and any other value leaves the old text.
                if (mw.rFreqResolution == 2)
                    rFreq.Text = (d / 100).ToString("#0.00") + "Hz";
                else if (mw.rFreqResolution == 1)
                    rFreq.Text = (d / 10).ToString("#0.0") + "Hz";
            }
            if (!mRs485.ReadCoil(25349, 1, ref result))//读
            {
                rTreq.Text = result.nRegResult[0].ToString("#0") + "Rpm";
            }
            if (!mRs485.ReadCoil(25346, 1, ref result))//读
            {
                d = Convert.ToDouble(result.nRegResult[0]);
                // Tenths of an ampere: raw 123 shows '12.3A'.
                oCurrent.Text = (d / 10).ToString("#0.0") + "A";
            }
            if (!mRs485.ReadCoil(25347, 1, ref result))//读
            {
                oVolt.Text = result.nRegResult[0].ToString("#0") + "V";
            }
            if (!mRs485.ReadCoil(25350, 1, ref result))//读
            {
                bVolt.Text = result.nRegResult[0].ToString("#0") + "V";
            }
            if (!mRs485.ReadCoil(25351, 1, ref result))//读
            {
                // The register arrives as an unsigned 16-bit number and is folded to signed: 65526
                // becomes -10 and shows as '-1.0%'.
                int data = result.nRegResult[0];
                short val = 0;
                if (data >= 32768)
                    val = Convert.ToInt16(data - 65536);
                else
                    val = Convert.ToInt16(result.nRegResult[0]);
                d = Convert.ToDouble(val);
                oTerq.Text = (d / 10).ToString("#0.0") + "%";
            }

            if (!mRs485.ReadCoil(25379, 1, ref result))//读
            {
                // A non-zero fault code replaces the state text set above, so this read must come
                // after the status register.
                if (0 != result.nRegResult[0])
                {
                    rState.Text = LangHelper.GetEnum("Watch_000E");
                    rState.Foreground = System.Windows.Media.Brushes.OrangeRed;
                }
                faultCode.Text = result.nRegResult[0].ToString("#0");
            }

            string strOn = "../Image/Error.ico";
            string strOff = "../Image/Inactive.ico";
            // For these nFlag values input bits 0 to 4 drive InLight1 to 5 and output bits 4, 6
            // and 7 drive OutLight1, 3 and 4, with analog values at 25362 and 25363; other values
            // use input bits 0 to 7, output bits 0 to 3 and analog registers 25363 and 25364.
            if (mw.nFlag == 9 || mw.nFlag == 5 || mw.nFlag == 96 || mw.nFlag == 502)
            {
                if (!mRs485.ReadCoil(25355, 1, ref result))     //输入端子
                {
                    int val = result.nRegResult[0];
                    // Each lamp tests one bit: value 0x05 lights InLight1 and InLight3 and shows
                    // the inactive icon on the others.
                    InLight1.Source = new BitmapImage(new Uri((val & 1) == 1 ? strOn : strOff, UriKind.Relative));
                    InLight2.Source = new BitmapImage(new Uri((val & 2) == 2 ? strOn : strOff, UriKind.Relative));
                    InLight3.Source = new BitmapImage(new Uri((val & 4) == 4 ? strOn : strOff, UriKind.Relative));
                    InLight4.Source = new BitmapImage(new Uri((val & 8) == 8 ? strOn : strOff, UriKind.Relative));
                    InLight5.Source = new BitmapImage(new Uri((val & 16) == 16 ? strOn : strOff, UriKind.Relative));
                }
                if (!mRs485.ReadCoil(25356, 1, ref result))     //输出端子
                {
                    int val = result.nRegResult[0];
                    OutLight1.Source = new BitmapImage(new Uri((val & 16) == 16 ? strOn : strOff, UriKind.Relative));
                    OutLight3.Source = new BitmapImage(new Uri((val & 64) == 64 ? strOn : strOff, UriKind.Relative));
                    OutLight4.Source = new BitmapImage(new Uri((val & 128) == 128 ? strOn : strOff, UriKind.Relative));
                }
                if (!mRs485.ReadCoil(25362, 1, ref result))
                {
                    d = Convert.ToDouble(result.nRegResult[0]);
                    txtAI1.Text = (d / 100).ToString("#0.00") + "V";
                }
                if (!mRs485.ReadCoil(25363, 1, ref result))
                {
                    d = Convert.ToDouble(result.nRegResult[0]);
                    txtAI2.Text = (d / 100).ToString("#0.00") + "V";
                }
            }
            else
            {
                if (!mRs485.ReadCoil(25355, 1, ref result))     //输入端子
                {
                    int val = result.nRegResult[0];
                    InLight1.Source = new BitmapImage(new Uri((val & 1) == 1 ? strOn : strOff, UriKind.Relative));
                    InLight2.Source = new BitmapImage(new Uri((val & 2) == 2 ? strOn : strOff, UriKind.Relative));
                    InLight3.Source = new BitmapImage(new Uri((val & 4) == 4 ? strOn : strOff, UriKind.Relative));
                    InLight4.Source = new BitmapImage(new Uri((val & 8) == 8 ? strOn : strOff, UriKind.Relative));
                    InLight5.Source = new BitmapImage(new Uri((val & 16) == 16 ? strOn : strOff, UriKind.Relative));
                    InLight6.Source = new BitmapImage(new Uri((val & 32) == 32 ? strOn : strOff, UriKind.Relative));
                    InLight7.Source = new BitmapImage(new Uri((val & 64) == 64 ? strOn : strOff, UriKind.Relative));
                    InLight8.Source = new BitmapImage(new Uri((val & 128) == 128 ? strOn : strOff, UriKind.Relative));
                }
                if (!mRs485.ReadCoil(25356, 1, ref result))     //输出端子
                {
                    int val = result.nRegResult[0];
                    OutLight1.Source = new BitmapImage(new Uri((val & 1) == 1 ? strOn : strOff, UriKind.Relative));
                    OutLight2.Source = new BitmapImage(new Uri((val & 2) == 2 ? strOn : strOff, UriKind.Relative));
                    OutLight3.Source = new BitmapImage(new Uri((val & 4) == 4 ? strOn : strOff, UriKind.Relative));
                    OutLight4.Source = new BitmapImage(new Uri((val & 8) == 8 ? strOn : strOff, UriKind.Relative));
                }
                if (!mRs485.ReadCoil(25363, 1, ref result))
                {
                    d = Convert.ToDouble(result.nRegResult[0]);
                    txtAI1.Text = (d / 100).ToString("#0.00") + "V";
                }
                // ReadFun calls this while nRead still holds 1 or 3, so in those cases AI2 is
                // skipped and only status-only reads (9) or direct calls update it.
                if (nRead == 1 || nRead == 3)
                    return;
                if (!mRs485.ReadCoil(25364, 1, ref result))
                {
                    d = Convert.ToDouble(result.nRegResult[0]);
                    txtAI2.Text = (d / 100).ToString("#0.00") + "V";
                }
            }
        }
        /// <summary>
        /// Reads device values into column 1. bflag true reads every row, a full read; false reads
        /// only rows whose select column is checked. ReadFun runs the full read on its own thread
        /// and the selected-row read through the dispatcher, and the write handlers call it after a
        /// write; any exception inside a row is caught and the loop moves on.
        /// </summary>
        private void Refresh(bool bflag)
        {
            if (bSaveClick)
                return;
            if (dt.Rows.Count == 0)
            {
                bClick = false;
                bAll = false;
                return;
            }
            // Block size limit in rows for batch and default reads; it only ever shrinks during
            // one call, and the default reads below share it.
            ushort cnt = 127;
            ushort iOff = 0;
            ushort iGrp = 0;
            int iStart = -1;
            // Reads into a package of its own, so a read on another thread cannot replace a block
            // while it is being used.
            MODBUS_READPACKAGE result = new MODBUS_READPACKAGE();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                try
                {
                    // ShowFun sets bClick to stop a running refresh before it rebuilds the table.
                    // Both flags are cleared here so ShowFun's wait loop can continue. A refresh
                    // that writes a save file is not stopped, and ShowFun waits for it.
                    if (bClick && null == myWr2 && null == myWr3)
                    {
                        bClick = false;
                        bAll = false;
                        return;
                    }
                    // Selected rows are read on every call; unselected rows only in a full read.
                    if (bflag || Convert.ToBoolean(dt.Rows[i][3]))
                    {
                        // A selected row takes the single-read path without advancing iGrp, so the
                        // next unselected row usually no longer lines up with iStart + iGrp and
                        // starts a new block.
                        if (bBatch && !Convert.ToBoolean(dt.Rows[i][3]))
                        {
                            // Batch mode treats the block as consecutive registers starting at the
                            // address of the row that opens it (iStart). iGrp is the row's position
                            // in the block.
                            ushort intAddr = Convert.ToUInt16(dt.Rows[i]["intAddr"]);
                            // A new block is requested at the first row, after 127 rows have been
                            // consumed, or at a row whose register does not follow on in the block.
                            if (iGrp == cnt || (0 == i && 0 == iGrp) || intAddr != iStart + iGrp)
                            {
                                // A block never runs past the last row: with 300 rows at
                                // consecutive addresses, blocks start at rows 0, 127 and 254, the
                                // last one for 46 registers.
                                if ((dt.Rows.Count - i) < cnt)
                                    cnt = Convert.ToUInt16(dt.Rows.Count - i);
                                mRs485.ReadCoil(intAddr, cnt, ref result);//读
                                iStart = intAddr;
                                iGrp = 0;
                            }
                            // An error on the block stops the whole refresh, leaving the remaining
                            // rows with their old values.
                            if (0 == result.nErrCode)
                            {

                                // Format 1 shows hex, format 0 shows decimal scaled by
                                // strResolution; any other format keeps column 1 as it was apart
                                // from the case change below.
                                if (dt.Rows[i]["intFormat"].ToString() == "1")       //16进制
                                {
                                    dt.Rows[i][1] = "0X" + Convert.ToString(result.nRegResult[iGrp], 16);
                                }
                                else if (dt.Rows[i]["intFormat"].ToString() == "0")  //十进制
                                {
                                    if (dt.Rows[i]["intSigned"].ToString() == "1")    //有符号
                                    {
                                        int d = result.nRegResult[iGrp];
                                        short val = 0;
                                        // Folds the unsigned register to signed: 65535 becomes -1,
                                        // and strResolution with resolution 1 then gives '-0.1'.
                                        if (d >= 32768)
                                        {
                                            val = Convert.ToInt16((d - 65536));
                                        }
                                        else
                                        {
                                            val = Convert.ToInt16(result.nRegResult[iGrp]);
                                        }
                                        dt.Rows[i][1] = Convert.ToString(val);
                                        dt.Rows[i][1] = strResolution(dt.Rows[i][1].ToString(), Convert.ToInt16(dt.Rows[i]["intResolutin"]));
                                    }
                                    else        //无符号
                                    {
                                        dt.Rows[i][1] = Convert.ToString(result.nRegResult[iGrp]);
                                        dt.Rows[i][1] = strResolution(dt.Rows[i][1].ToString(), Convert.ToInt16(dt.Rows[i]["intResolutin"]));
                                    }
                                }
                                // Normalises the prefix: hex value 0x1a becomes '0X1a', then
                                // '0X1A', then '0x1A'; decimal text is unchanged.
                                dt.Rows[i][1] = dt.Rows[i][1].ToString().ToUpper().Replace("0X", "0x");
                                dt.Rows[i]["strFontColor"] = "LightGreen";
                                // During a full read the edit column is reset to the device value;
                                // periodic refreshes leave a pending edit alone.
                                if (1 == nRead)
                                    dt.Rows[i][4] = dt.Rows[i][1];
                                iGrp++;
                            }
                            else
                                break;
                        }
                        else
                        {
                            ushort intAddr = Convert.ToUInt16(dt.Rows[i]["intAddr"]);
                            // Single register read; a timeout stops the refresh, while any other
                            // error skips only this row.
                            if (!mRs485.ReadCoil(intAddr, 1, ref result))//读
                            {
                                if (dt.Rows[i]["intFormat"].ToString() == "1")       //16进制
                                {
                                    dt.Rows[i][1] = "0X" + Convert.ToString(result.nRegResult[0], 16);
                                }
                                else if (dt.Rows[i]["intFormat"].ToString() == "0")  //十进制
                                {
                                    if (dt.Rows[i]["intSigned"].ToString() == "1")    //有符号
                                    {
                                        int d = result.nRegResult[0];
                                        short val = 0;
                                        if (d >= 32768)
                                        {
                                            val = Convert.ToInt16((d - 65536));
                                        }
                                        else
                                        {
                                            val = Convert.ToInt16(result.nRegResult[0]);
                                        }
                                        dt.Rows[i][1] = Convert.ToString(val);
                                        dt.Rows[i][1] = strResolution(dt.Rows[i][1].ToString(), Convert.ToInt16(dt.Rows[i]["intResolutin"]));
                                    }
                                    else        //无符号
                                    {
                                        dt.Rows[i][1] = Convert.ToString(result.nRegResult[0]);
                                        dt.Rows[i][1] = strResolution(dt.Rows[i][1].ToString(), Convert.ToInt16(dt.Rows[i]["intResolutin"]));
                                    }
                                }
                                dt.Rows[i][1] = dt.Rows[i][1].ToString().ToUpper().Replace("0X", "0x");
                                dt.Rows[i]["strFontColor"] = "LightGreen";
                                if (1 == nRead)
                                    dt.Rows[i][4] = dt.Rows[i][1];
                            }
                            else
                                if (Modbus.nErrTimeout == result.nErrCode)
                                break;
                        }
                        // Progress message every 50 rows in a non-batch All read; once myF2 has
                        // been set, the save text replaces the read text.
                        if (!bBatch && bAll && i % 50 == 0 && i != 0 && !result.bError)
                        {
                            HandyControl.Data.GrowlInfo info = new HandyControl.Data.GrowlInfo();
                            info.WaitTime = 1;
                            info.Token = "MwMsg";
                            info.Message = LangHelper.GetEnum("Watch_0019") + i + "/" + dt.Rows.Count;
                            if (myF2 != null)
                            {
                                info.Message = LangHelper.GetEnum("Watch_0018") + i + "/" + dt.Rows.Count;
                            }
                            HandyControl.Controls.Growl.Info(info);
                        }
                        // Defaults are read in blocks by relative offset through ReadDef into
                        // defResult, with iOff walking the block. A new block starts when iOff
                        // reaches cnt, or at the first default row when its offset is 0 or the
                        // view is not All. A failed default block stops the refresh.
                        if (bDef && (!Convert.ToBoolean(dt.Rows[i][3])))
                        {
                            ushort intAddrOffset = Convert.ToUInt16(dt.Rows[i]["intAddrRelative"]);
                            if (iOff >= cnt || ((0 == intAddrOffset || !bAll) && 0 == iOff))
                            {
                                // Clamps the block to the rows left after the offset: 200 rows and
                                // offset 150 limit it to 50; a negative remainder falls back to
                                // the row count.
                                if (dt.Rows.Count - intAddrOffset < 0)
                                {
                                    cnt = (ushort)dt.Rows.Count;
                                }
                                else
                                    if ((dt.Rows.Count - intAddrOffset) < cnt)
                                    cnt = Convert.ToUInt16(dt.Rows.Count - intAddrOffset);
                                mRs485.ReadDef(intAddrOffset, cnt, ref defResult);//读
                                iOff = 0;
                            }
                            if (!defResult.bError)
                            {
                                if (dt.Rows[i]["intFormat"].ToString() == "1")       //16进制
                                {
                                    dt.Rows[i][10] = "0X" + Convert.ToString(defResult.nRegResult[iOff], 16);
                                }
                                else if (dt.Rows[i]["intFormat"].ToString() == "0")  //十进制
                                {
                                    if (dt.Rows[i]["intSigned"].ToString() == "1")    //有符号
                                    {
                                        int d = defResult.nRegResult[iOff];
                                        short val = 0;
                                        if (d >= 32768)
                                        {
                                            val = Convert.ToInt16((d - 65536));
                                        }
                                        else
                                        {
                                            val = Convert.ToInt16(defResult.nRegResult[iOff]);
                                        }
                                        dt.Rows[i][10] = Convert.ToString(val);
                                        dt.Rows[i][10] = strResolution(dt.Rows[i][10].ToString(), Convert.ToInt16(dt.Rows[i]["intResolutin"]));
                                    }
                                    else        //无符号
                                    {
                                        dt.Rows[i][10] = Convert.ToString(defResult.nRegResult[iOff]);
                                        dt.Rows[i][10] = strResolution(dt.Rows[i][10].ToString(), Convert.ToInt16(dt.Rows[i]["intResolutin"]));
                                    }
                                }
                                dt.Rows[i][10] = dt.Rows[i][10].ToString().ToUpper().Replace("0X", "0x");
                                // Both texts went through the same formatting; a row whose value
                                // differs from its default turns yellow, replacing the green set
                                // by the read.
                                if (dt.Rows[i][1].ToString() != dt.Rows[i][10].ToString())
                                {
                                    dt.Rows[i]["strFontColor"] = "Yellow";
                                }
                                iOff++;
                            }
                            else
                                break;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            // The "read finished" message is shown only for an "All" read that is not part of a
            // save. After a cell edit in the "All" view (bEdit) the message is suppressed once.
            if (bflag && bAll && null == myWr2)
            {
                bAll = false;
                if (!bEdit)
                {
                    // result here is this method's own package, so bError reflects the last read
                    // made in the loop.
                    if (!result.bError)
                        MessageBox.Show(LangHelper.GetEnum("Watch_0003"));
                }
                else
                {
                    bEdit = false;
                }
            }
            // Adjusts the grid once per control after the first full read, since bTaskRun then
            // blocks repeats: grid columns 7 to 10 by position are hidden, column 3 gets width 400
            // and the others 100.
            if (bflag && !bTaskRun)
            {

                Dispatcher.Invoke(new Action(() =>
                {
                    dtView.HeadersVisibility = DataGridHeadersVisibility.Column;
                    bTaskRun = true;
                    for (int i = 0; i < dtView.Columns.Count; i++)
                        if (i == 7 || i == 8 || i == 9 || i == 10)
                            dtView.Columns[i].Visibility = Visibility.Hidden;

                    for (int i = 0; i < dtView.Columns.Count; i++)
                    {
                        if (i == 3) dtView.Columns[i].Width = 400;
                        else dtView.Columns[i].Width = 100;
                    }
                }));
            }
            // Full save: the version line comes first, retried up to five times 50 ms apart, then
            // a 'CODE=value' line for each row up to the first code containing N, skipping codes
            // containing U0 or P.
            if (bflag && null != myWr2)
            {
                string strIn = "";
                string strTmp = "";
                int j = 0;
                do
                {
                    strTmp = ReadU2Fun(false);
                    if (strTmp != "") break;
                    Thread.Sleep(50);
                    j++;
                } while (j < 5);
                // j reaches 5 only when every attempt returned an empty text; the partial file is
                // then closed and deleted and an error is shown.
                if (5 <= j)
                {
                    myWr2.Close();
                    myF2.Close();
                    myWr2 = null;
                    bAll = false;
                    File.Delete(filepath1);
                    MessageBox.Show(LangHelper.GetEnum("Watch_0027"));
                    return;
                }
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    if (dt.Rows[i][0].ToString().Contains("N"))
                    {
                        break;
                    }
                    if (!(dt.Rows[i][0].ToString().Contains("U0") || dt.Rows[i][0].ToString().Contains("P")))
                        strIn += dt.Rows[i][0] + "=" + dt.Rows[i][1] + "\r\n";
                }
                strIn = strTmp + strIn;
                myWr2.Write(strIn);
                myWr2.Close();
                myF2.Close();
                myWr2 = null;
                bAll = false;
                MessageBox.Show(LangHelper.GetEnum("Watch_0004"));
            }
            // Changed-values save: one version read with no retry, then rows before the first code
            // containing U or P whose current value differs from column 10.
            if (bflag && null != myWr3)
            {
                string strIn = "";
                string strTmp = "";
                strTmp = ReadU2Fun(false);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    if (dt.Rows[i][0].ToString().Contains("U") || dt.Rows[i][0].ToString().Contains("P"))
                    {
                        break;
                    }
                    if (dt.Rows[i][1].ToString() != dt.Rows[i][10].ToString())
                        strIn += dt.Rows[i][0] + "=" + dt.Rows[i][1] + "\r\n";
                }
                strIn = strTmp + strIn;
                myWr3.Write(strIn);
                myWr3.Close();
                myF3.Close();
                myWr3 = null;
                MessageBox.Show(LangHelper.GetEnum("Watch_0004"));
            }
        }

        //读取软件版本号
        private string ReadU2Fun(bool bflag = false)
        {
            string strIn = "";

            // Returns '0X' plus lowercase hex, e.g. 6699 gives '0X1a2b'. bflag false adds \r\n for
            // use as a file's first line; true returns the bare text to compare against a loaded
            // file's first line. A failed read returns an empty string.
            if (!mRs485.ReadCoil(U2Addr, 1, ref result))               //读
            {
                if (!bflag)
                    strIn = "0X" + Convert.ToString(result.nRegResult[0], 16) + "\r\n";
                else
                    strIn = "0X" + Convert.ToString(result.nRegResult[0], 16);
            }

            return strIn;

        }
        /// <summary>
        /// Joins U2.00, U2.01 and U2.02 in lowercase hex separated by '_': 0x102, 3 and 0x10 give
        /// '102_3_10'. A failed first read leaves that part out, and a failed later read drops its
        /// part and its underscore.
        /// </summary>
        private string ReadU2Fun012()
        {
            string strIn = "";

            if (!mRs485.ReadCoil(U2Addr, 1, ref result))               //读
            {
                strIn = Convert.ToString(result.nRegResult[0], 16);
            }
            if (!mRs485.ReadCoil(U201Addr, 1, ref result))    //读
            {
                strIn += "_" + Convert.ToString(result.nRegResult[0], 16);
            }
            if (!mRs485.ReadCoil(U202Addr, 1, ref result))    //读
            {
                strIn += "_" + Convert.ToString(result.nRegResult[0], 16);
            }

            return strIn;

        }
        /// <summary>
        /// Reloads the monitor list, then rebuilds the node lists and cntGroup from ExcelTable;
        /// with an empty ExcelTable it returns false before anything is cleared, so the previous
        /// tree data stays.
        /// </summary>
        public bool LoadList()           //加载功能码
        {
            ReadIni();
            if (ExcelTable.Count == 0)
                return false;
            int flag;
            int heap = 0;
            dt.Clear();
            nodeChildTable.Clear();
            nodeParentTable.Clear();
            nodes.Clear();
            cntGroup.Clear();
            int nParent = 1;
            int nChild = 1;
            for (int i = 0; i < ExcelTable.Count; i++)
            {
                FunItem obj = ExcelTable[i];
                string strGrpName;
                string strChdName;

                // Names are expected to be five characters like 'A0.01': removing four characters
                // from index 1 leaves the group 'A', removing three from index 2 leaves the
                // subgroup 'A0'. A shorter name throws.
                strGrpName = obj.strName.Remove(1, 1 + 3);     //父节点
                strGrpName = strGrpName.ToUpper();
                strChdName = obj.strName.Remove(2, 3);
                strChdName = strChdName.ToUpper();
                string strPar = strGrpName + LangHelper.GetEnum("Watch_0005");
                string strChd = strChdName + LangHelper.GetEnum("Watch_0005");

                // Linear search over keys 1 to Count; when nothing matches, flag ends at Count + 1
                // and a new group node is added below.
                for (flag = 1; flag <= nodeParentTable.Count; flag++)      //添加父节点
                {
                    if (strPar == nodeParentTable[flag].Name)
                    {
                        break;
                    }
                }
                if (nodeParentTable.Count == 0 || flag > nodeParentTable.Count)
                {
                    Node nod = new Node();
                    nod.ID = nParent;
                    nod.Name = strGrpName + LangHelper.GetEnum("Watch_0005");
                    nodeParentTable.Add(nParent, nod);
                    nodes.Add(nod);
                    nParent++;
                }

                for (flag = 1; flag <= nodeChildTable.Count; flag++)      //添加子节点
                {
                    if (strChd == nodeChildTable[flag].Name)
                    {
                        break;
                    }
                }
                // A new subgroup hangs under the group created most recently, so ExcelTable must
                // list all entries of a group together.
                if (nodeChildTable.Count == 0 || flag > nodeChildTable.Count)
                {
                    Node nod = new Node();
                    nod.ID = 0;
                    nod.Name = strChdName;
                    nodeChildTable.Add(nChild, nod);
                    nod.Name += LangHelper.GetEnum("Watch_0005");
                    nod.ParentID = nParent - 1;
                    nodes.Add(nod);
                    // Closes the previous subgroup: its heap entries end just before i. With
                    // A0.00, A0.01, A1.00, at i = 2 A0 gets cnt 2 and preCnt 0, and after the loop
                    // A1 gets cnt 1 and preCnt 2.
                    if (nChild != 1)
                    {
                        locate l = new locate();
                        l.cnt = heap;
                        l.preCnt = i - heap;
                        cntGroup.Add(nodeChildTable[nChild - 1].Name, l);
                        heap = 0;
                    }
                    nChild++;
                }
                heap++;
            }
            // The last subgroup is closed after the loop, then the All and custom nodes are added
            // as extra top-level entries; an empty table adds neither.
            if (nChild != 1)
            {
                locate l = new locate();
                l.cnt = heap;
                l.preCnt = ExcelTable.Count - heap;
                cntGroup.Add(nodeChildTable[nChild - 1].Name, l);
                Node nod = new Node();
                // These IDs equal the nodes' positions among the top-level items, since groups are
                // numbered from 1; the menu handlers pass them to ContainerFromIndex. The All ID
                // therefore equals the last group's ID, and FindDownward returns that group
                // because it comes earlier in nodes.
                nod.ID = nodeParentTable.Count;
                nod.Name = "All" + LangHelper.GetEnum("Watch_0005");
                nodeParentTable.Add(nParent, nod);
                nodes.Add(nod);
                nParent++;
                Node nod1 = new Node();
                nod1.ID = nodeParentTable.Count;
                nod1.Name = LangHelper.GetEnum("Watch_0015") + LangHelper.GetEnum("Watch_0005");
                nodeParentTable.Add(nParent, nod1);
                nodes.Add(nod1);
            }

            heap = 0;

            return true;
        }
        /// <summary>
        /// Must follow LoadList, which creates the fresh Node objects bound here.
        /// </summary>
        public void LoadTree()          //加载树形菜单
        {
            List<Node> Tree = Bind(nodes);
            treeView.ItemsSource = Tree;
        }
        /// <summary>
        /// Nodes with ParentID -1 go to the root and every other node is appended to its parent's
        /// Nodes, found by ID anywhere in the list; a ParentID that matches no node throws
        /// NullReferenceException.
        /// </summary>
        private List<Node> Bind(List<Node> nodes)
        {
            List<Node> Temp = new List<Node>();

            for (int i = 0; i < nodes.Count; i++)
            {
                if (nodes[i].ParentID == -1)
                {
                    Temp.Add(nodes[i]);
                }
                else
                {
                    FindDownward(nodes, nodes[i].ParentID).Nodes.Add(nodes[i]);
                }
            }
            return Temp;
        }
        /// <summary>
        /// Depth-first search that checks each node before its children and returns the first with
        /// the given ID, or null when none matches.
        /// </summary>
        private Node FindDownward(List<Node> nodes, int id)
        {
            if (nodes == null)
                return null;
            for (int i = 0; i < nodes.Count; i++)
            {
                if (nodes[i].ID == id)
                {
                    return nodes[i];
                }
                else
                {
                    Node nd = FindDownward(nodes[i].Nodes, id);
                    if (nd != null)
                    {
                        return nd;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Stores monitorList under [SEL] Item in Config.ini in the current working directory;
        /// indices 3 and 7 are written as '3#7#'.
        /// </summary>
        public void WriteIni()          //写入设置
        {
            string iniPath = System.Environment.CurrentDirectory;
            iniPath += "\\Config.ini";
            string strTmp = "";
            for (int i = 0; i < monitorList.Count(); i++)
                strTmp += monitorList[i].ToString() + "#";
            WritePrivateProfileString("SEL", "Item", strTmp, iniPath);
        }
        /// <summary>
        /// Reads the list back through a 100-character buffer; the empty piece after the last '#'
        /// and lone spaces are skipped, and a piece that is not a number throws.
        /// </summary>
        private void ReadIni()          //读取设置
        {
            string iniPath = System.Environment.CurrentDirectory;
            StringBuilder stringBuilder = new StringBuilder(100);
            string strTmp = "";
            iniPath += "\\Config.ini";
            GetPrivateProfileString("SEL", "Item", strTmp, stringBuilder, 100, iniPath);
            strTmp = stringBuilder.ToString();
            monitorList.Clear();
            if (strTmp != "")
            {
                string[] strAddr = strTmp.Split('#');
                foreach (string str in strAddr)
                {
                    if (" " == str || "" == str)
                        continue;
                    monitorList.Add(Convert.ToUInt16(str));
                }
            }
        }
        /// <summary>
        /// Turns a five-character code such as 'a1.05' into an address. The counter resets at 'a0'
        /// and rises by one whenever the group differs from the previous call's, so codes must come
        /// in order. After 'a0', 'a1.05' with flag 2 gives (1 &lt;&lt; 8) | 5 = 261; flag 1 gives
        /// the group part, flag 3 the subindex, anything else -1.
        /// </summary>
        public short StrToHexAddr(string Str, int flag)
        {
            string str = Str;
            if (5 != str.Count()) return -1;
            str = str.ToLower();
            ushort tmp;
            string strGrp = str.Substring(0, 2);
            string strChd = str.Substring(3, 2);
            tmp = Convert.ToUInt16(strChd);
            if (strGrp.Contains("a0"))
            {
                GroupAddrHex = 0;
                strGroupName = "a0";
            }
            if (!strGrp.Contains(strGroupName))
            {
                GroupAddrHex++;
                strGroupName = strGrp;
            }

            if (2 == flag)
                return Convert.ToInt16(GroupAddrHex << 8 | tmp);
            else if (1 == flag)
                return Convert.ToInt16(GroupAddrHex << 8);
            else if (3 == flag)
                return Convert.ToInt16(tmp);
            return -1;
        }
        /// <summary>
        /// Scans every entry; the last match wins, and an address keeps its old value when no entry
        /// has that name.
        /// </summary>
        private void FindU2Addr()
        {            //查找版本号地址
            for (int i = 0; i < ExcelTable.Count; i++)
            {
                if (ExcelTable[i].strName == "U2.00")
                    U2Addr = ExcelTable[i].intAddrHex;
                if (ExcelTable[i].strName == "U2.01")
                    U201Addr = ExcelTable[i].intAddrHex;
                if (ExcelTable[i].strName == "U2.02")
                    U202Addr = ExcelTable[i].intAddrHex;
            }
        }
        /// <summary>
        /// Runs on a worker task. It first stops any running full read: bClick is set and the loop
        /// waits until Refresh clears it, or until no full read or save is pending any more. Only
        /// when no full read or save is active is the flag cleared at once. The table is then
        /// rebuilt on the UI thread for the selected node.
        /// </summary>
        private void ShowFun()
        {          //显示功能码
            // Setting the flag asks a running read in Refresh to stop; the wait below ends when
            // Refresh clears it or when no full read or save remains pending.
            bClick = true;
            if (!bAll && null == myWr3)
            {
                bClick = false;
            }
            while (true == bClick && (bAll || null != myWr3))
                Thread.Sleep(1);
            bClick = false;

            // Looked up on each selection so the version address follows the current ExcelTable.
            FindU2Addr();

            // The rest touches the tree and the bound table, so it runs on the UI thread; the task
            // waits until it completes.
            Dispatcher.Invoke(new Action(() =>
            {
                Node node = (Node)obj.SelectedItem;
                // Nothing happens when no node is selected or the node's name is exactly two
                // characters long.
                if (null == node || 2 == node.Name.ToString().Length) return;
                dt.Rows.Clear();
                strCur = node.Name;
                if (node.Name == "All" + LangHelper.GetEnum("Watch_0005"))          //全部
                {
                    bAll = true;
                    for (int i = 0; i < ExcelTable.Count; i++)
                    {
                        // Codes containing n or N are left out of All until boolLocked has been
                        // set by the password dialog.
                        if ((ExcelTable[i].strName.Contains("n") || ExcelTable[i].strName.Contains("N")) && !boolLocked)
                        {
                            continue;
                        }

                        paramData tem = new paramData();
                        tem.cb = new CheckBox();
                        FunItem obj = ExcelTable[i];
                        tem.cb.IsChecked = false;
                        tem.strCode = obj.strName.ToUpper();
                        tem.strDescription = obj.strDescription;
                        tem.intSigned = obj.intSigned;
                        tem.intResolution = obj.intResolution;
                        tem.intFormat = obj.intFormat;
                        tem.strDefValue = obj.strDefVar;
                        tem.intAddrOffset = obj.intAddrOffset;
                        tem.intAddrRelative = obj.intAddrRelative;
                        tem.strDetails = obj.strDetails;
                        // Display limits: format 1 gives upper-case hex, so 255 becomes '0XFF';
                        // otherwise resolution 1 to 4 divides by 10 to 10000, e.g. default 500 at
                        // resolution 2 shows as 5, and any other resolution keeps the raw number.
                        if (1 == obj.intFormat)
                        {
                            tem.strDefValue = "0X" + Convert.ToString(obj.intDefVar, 16).ToUpper();
                            tem.strMax = "0X" + Convert.ToString(obj.intMaxVar, 16).ToUpper();
                            tem.strMin = "0X" + Convert.ToString(obj.intMinVar, 16).ToUpper();
                        }
                        else
                        {
                            double d = 0;
                            double dMax = 0;
                            double dMin = 0;
                            if (tem.intResolution == 1)
                            {
                                d = obj.intDefVar * 0.1;
                                dMax = obj.intMaxVar * 0.1;
                                dMin = obj.intMinVar * 0.1;
                            }
                            else if (tem.intResolution == 2)
                            {
                                d = obj.intDefVar * 0.01;
                                dMax = obj.intMaxVar * 0.01;
                                dMin = obj.intMinVar * 0.01;
                            }
                            else if (tem.intResolution == 3)
                            {
                                d = obj.intDefVar * 0.001;
                                dMax = obj.intMaxVar * 0.001;
                                dMin = obj.intMinVar * 0.001;
                            }
                            else if (tem.intResolution == 4)
                            {
                                d = obj.intDefVar * 0.0001;
                                dMax = obj.intMaxVar * 0.0001;
                                dMin = obj.intMinVar * 0.0001;
                            }
                            else
                            {
                                d = obj.intDefVar;
                                dMax = obj.intMaxVar;
                                dMin = obj.intMinVar;
                            }
                            tem.strDefValue = Convert.ToString(d);
                            tem.strMax = Convert.ToString(dMax);
                            tem.strMin = Convert.ToString(dMin);
                        }
                        tem.strUnit = obj.strUnit;
                        tem.intAddr = obj.intAddrHex;
                        tem.intFirstAddr = obj.intFirstAddr;
                        tem.intAddrOffset = obj.intAddrOffset;
                        tem.intAddrRelative = obj.intAddrRelative;
                        // Write-permission symbols map to 1 to 4; any other symbol leaves intWrite
                        // at its initial value.
                        if (obj.strWrite == "◎")
                        {
                            tem.intWrite = 1;
                        }
                        else if (obj.strWrite == "△")
                        {
                            tem.intWrite = 2;
                        }
                        else if (obj.strWrite == "×")
                        {
                            tem.intWrite = 3;
                        }
                        else if (obj.strWrite == "※")
                        {
                            tem.intWrite = 4;
                        }

                        tem.strCurrentValue = obj.strCurrentVar;
                        tem.strUplink = obj.strUplink;
                        tem.strDownlink = obj.strDownlink;
                        tem.strValue = "0";
                        // The row takes the code, texts, address data, default and unit; both the
                        // current and the edit column start from the stored current text.
                        DataRow row = dt.NewRow();
                        row["strCode"] = tem.strCode;
                        row["strCurrentValue"] = tem.strCurrentValue;
                        row["strDescription"] = tem.strDescription;
                        row["bSelect"] = false;
                        row["strValue"] = tem.strCurrentValue;
                        row["bSave"] = false;
                        row["intAddr"] = tem.intAddr;
                        row["intFormat"] = tem.intFormat;
                        row["intSigned"] = tem.intSigned;
                        row["intResolutin"] = tem.intResolution;
                        row["strDefValue"] = tem.strDefValue;
                        row["intAddrRelative"] = tem.intAddrRelative;
                        row["strDetails"] = tem.strDetails;
                        row["strUnit"] = tem.strUnit;
                        dt.Rows.Add(row);
                    }
                    // A normal selection queues a full read; during a file load (bLoadData) no
                    // read is queued, so bAll is cleared at once. bLoadData is used only once.
                    if (!bLoadData)
                        nRead = 1;
                    else
                        bAll = false;
                    bLoadData = false;
                }
                else if (node.Nodes.Count == 0)
                {
                    // Subgroup node: its rows are the contiguous ExcelTable range recorded by
                    // LoadList.
                    if (cntGroup.ContainsKey(node.Name))
                    {
                        // N0 and N1 subgroups ask for a password once; a cancelled or wrong entry
                        // leaves boolLocked false and the table empty.
                        if ((node.Name.Contains("N0") || node.Name.Contains("N1")) && !boolLocked)
                        {
                            PasswordWinxaml de = new PasswordWinxaml();
                            de.ShowDialog();
                            boolLocked = de.bOk;
                        }
                        if (!((node.Name.Contains("N0") || node.Name.Contains("N1")) && !boolLocked))
                        {
                            locate l = cntGroup[node.Name];
                            for (int i = 0; i < l.cnt; i++)
                            {
                                paramData tem = new paramData();
                                tem.cb = new CheckBox();
                                tem.cbSave = new CheckBox();
                                FunItem obj = ExcelTable[l.preCnt + i];
                                tem.cb.IsChecked = false;
                                tem.strCode = obj.strName.ToUpper();
                                tem.strDescription = obj.strDescription;
                                tem.intSigned = obj.intSigned;
                                tem.intResolution = obj.intResolution;
                                tem.intFormat = obj.intFormat;
                                tem.strDefValue = obj.strDefVar;
                                tem.strDetails = obj.strDetails;
                                if (1 == obj.intFormat)
                                {
                                    tem.strDefValue = "0X" + Convert.ToString(obj.intDefVar, 16).ToUpper();
                                    tem.strMax = "0X" + Convert.ToString(obj.intMaxVar, 16).ToUpper();
                                    tem.strMin = "0X" + Convert.ToString(obj.intMinVar, 16).ToUpper();
                                    // Hex rows prefix the stored current text with '0X' here,
                                    // which the All view does not do.
                                    tem.strCurrentValue = "0X" + obj.strCurrentVar;
                                }
                                else
                                {
                                    tem.strCurrentValue = obj.strCurrentVar;
                                    double d = 0;
                                    double dMax = 0;
                                    double dMin = 0;
                                    if (obj.intResolution == 1)
                                    {
                                        d = obj.intDefVar * 0.1;
                                        dMax = obj.intMaxVar * 0.1;
                                        dMin = obj.intMinVar * 0.1;
                                    }
                                    else if (obj.intResolution == 2)
                                    {
                                        d = obj.intDefVar * 0.01;
                                        dMax = obj.intMaxVar * 0.01;
                                        dMin = obj.intMinVar * 0.01;
                                    }
                                    else if (obj.intResolution == 3)
                                    {
                                        d = obj.intDefVar * 0.001;
                                        dMax = obj.intMaxVar * 0.001;
                                        dMin = obj.intMinVar * 0.001;
                                    }
                                    else if (tem.intResolution == 4)
                                    {
                                        d = obj.intDefVar * 0.0001;
                                        dMax = obj.intMaxVar * 0.0001;
                                        dMin = obj.intMinVar * 0.0001;
                                    }
                                    else
                                    {
                                        d = obj.intDefVar;
                                        dMax = obj.intMaxVar;
                                        dMin = obj.intMinVar;
                                    }
                                    tem.strDefValue = Convert.ToString(d);
                                    tem.strMax = Convert.ToString(dMax);
                                    tem.strMin = Convert.ToString(dMin);
                                }
                                tem.strUnit = obj.strUnit;
                                tem.intAddr = obj.intAddrHex;
                                tem.intFirstAddr = obj.intFirstAddr;
                                tem.intAddrOffset = obj.intAddrOffset;
                                tem.intAddrRelative = obj.intAddrRelative;
                                if (obj.strWrite == "◎")
                                {
                                    tem.intWrite = 1;
                                }
                                else if (obj.strWrite == "△")
                                {
                                    tem.intWrite = 2;
                                }
                                else if (obj.strWrite == "×")
                                {
                                    tem.intWrite = 3;
                                }
                                else if (obj.strWrite == "※")
                                {
                                    tem.intWrite = 4;
                                }

                                tem.strUplink = obj.strUplink;
                                tem.strDownlink = obj.strDownlink;
                                tem.strValue = "0";
                                DataRow row = dt.NewRow();
                                row["strCode"] = tem.strCode;
                                row["strCurrentValue"] = tem.strCurrentValue;
                                row["strDescription"] = tem.strDescription;
                                row["bSelect"] = false;
                                row["strValue"] = tem.strCurrentValue;
                                row["bSave"] = false;
                                row["intAddr"] = tem.intAddr;
                                row["intFormat"] = tem.intFormat;
                                row["intSigned"] = tem.intSigned;
                                row["intResolutin"] = tem.intResolution;
                                row["strDefValue"] = tem.strDefValue;
                                row["intAddrRelative"] = tem.intAddrRelative;
                                row["strDetails"] = tem.strDetails;
                                row["strUnit"] = tem.strUnit;
                                dt.Rows.Add(row);
                            }

                            // The full read is queued only while the link is open.
                            if (IsOpen)
                            {
                                nRead = 1;
                            }
                        }
                    }
                    else
                    {
                        // Custom node, which has no cntGroup entry: rows come from monitorList in
                        // its order, which MenuDelete_Click relies on to delete by index.
                        if (monitorList.Count() > 0)
                        {
                            foreach (int r in monitorList)
                            {
                                paramData tem = new paramData();
                                tem.cb = new CheckBox();
                                tem.cbSave = new CheckBox();
                                // Indices come from Config.ini, so an index missing from
                                // ExcelTable throws KeyNotFoundException here.
                                FunItem obj = ExcelTable[r];
                                tem.cb.IsChecked = false;
                                tem.strCode = obj.strName.ToUpper();
                                tem.strDescription = obj.strDescription;
                                tem.intSigned = obj.intSigned;
                                tem.intResolution = obj.intResolution;
                                tem.intFormat = obj.intFormat;
                                tem.strDefValue = obj.strDefVar;
                                if (1 == obj.intFormat)
                                {
                                    tem.strDefValue = "0X" + Convert.ToString(obj.intDefVar, 16).ToUpper();
                                    tem.strMax = "0X" + Convert.ToString(obj.intMaxVar, 16).ToUpper();
                                    tem.strMin = "0X" + Convert.ToString(obj.intMinVar, 16).ToUpper();
                                    tem.strCurrentValue = "0X" + obj.strCurrentVar;
                                }
                                else
                                {
                                    tem.strCurrentValue = obj.strCurrentVar;
                                    double d = 0;
                                    double dMax = 0;
                                    double dMin = 0;
                                    if (obj.intResolution == 1)
                                    {
                                        d = obj.intDefVar * 0.1;
                                        dMax = obj.intMaxVar * 0.1;
                                        dMin = obj.intMinVar * 0.1;
                                    }
                                    else if (obj.intResolution == 2)
                                    {
                                        d = obj.intDefVar * 0.01;
                                        dMax = obj.intMaxVar * 0.01;
                                        dMin = obj.intMinVar * 0.01;
                                    }
                                    else if (obj.intResolution == 3)
                                    {
                                        d = obj.intDefVar * 0.001;
                                        dMax = obj.intMaxVar * 0.001;
                                        dMin = obj.intMinVar * 0.001;
                                    }
                                    else if (tem.intResolution == 4)
                                    {
                                        d = obj.intDefVar * 0.0001;
                                        dMax = obj.intMaxVar * 0.0001;
                                        dMin = obj.intMinVar * 0.0001;
                                    }
                                    else
                                    {
                                        d = obj.intDefVar;
                                        dMax = obj.intMaxVar;
                                        dMin = obj.intMinVar;
                                    }
                                    tem.strDefValue = Convert.ToString(d);
                                    tem.strMax = Convert.ToString(dMax);
                                    tem.strMin = Convert.ToString(dMin);
                                }
                                tem.strUnit = obj.strUnit;
                                tem.intAddr = obj.intAddrHex;
                                tem.intFirstAddr = obj.intFirstAddr;
                                tem.intAddrOffset = obj.intAddrOffset;
                                tem.intAddrRelative = obj.intAddrRelative;
                                if (obj.strWrite == "◎")
                                {
                                    tem.intWrite = 1;
                                }
                                else if (obj.strWrite == "△")
                                {
                                    tem.intWrite = 2;
                                }
                                else if (obj.strWrite == "×")
                                {
                                    tem.intWrite = 3;
                                }
                                else if (obj.strWrite == "※")
                                {
                                    tem.intWrite = 4;
                                }
                                tem.strUplink = obj.strUplink;
                                tem.strDownlink = obj.strDownlink;
                                tem.strValue = "0";
                                DataRow row = dt.NewRow();
                                row["strCode"] = tem.strCode;
                                row["strCurrentValue"] = tem.strCurrentValue;
                                row["strDescription"] = tem.strDescription;
                                row["bSelect"] = false;
                                row["strValue"] = tem.strCurrentValue;
                                row["bSave"] = false;
                                row["intAddr"] = tem.intAddr;
                                row["intFormat"] = tem.intFormat;
                                row["intSigned"] = tem.intSigned;
                                row["intResolutin"] = tem.intResolution;
                                row["strDefValue"] = tem.strDefValue;
                                row["intAddrRelative"] = tem.intAddrRelative;
                                row["strDetails"] = tem.strDetails;
                                row["strUnit"] = tem.strUnit;
                                dt.Rows.Add(row);
                            }
                            if (IsOpen)
                            {
                                nRead = 1;
                            }
                        }
                    }
                }
                else
                {
                    // Group node: the matching top-level item toggles between fully expanded and
                    // collapsed.
                    foreach (object o in treeView.Items)
                    {
                        if (((Node)o).Name == node.Name)
                        {
                            DependencyObject temp = treeView.ItemContainerGenerator.ContainerFromItem(o);
                            if (!((TreeViewItem)temp).IsExpanded)
                                ((TreeViewItem)temp).ExpandSubtree();
                            else
                            {
                                CollapseTreeViewItems((TreeViewItem)temp);
                            }
                        }
                    }
                }
            }));
        }
        private void treeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {    //选中树形菜单
            // Ignored while mw.bLoadTable is set.
            if (mw.bLoadTable)
                return;
            obj = (TreeView)sender;
            Node data = (Node)obj.SelectedItem;
            // The custom node allows only delete; every other node allows save, load and monitor.
            if (data.Name == LangHelper.GetEnum("Watch_0015") + LangHelper.GetEnum("Watch_0005"))  //自定义
            {
                menuSave1.IsEnabled = false;
                menuLoad1.IsEnabled = false;
                menuMonitor.IsEnabled = false;
                menuDelete.IsEnabled = true;
            }
            else
            {
                menuSave1.IsEnabled = true;
                menuLoad1.IsEnabled = true;
                menuMonitor.IsEnabled = true;
                menuDelete.IsEnabled = false;
            }
            // ShowFun runs on a task because it may wait for a running read to stop; it reaches
            // the UI thread through Dispatcher.Invoke.
            var task = new Task(ShowFun);
            task.Start();
        }
        /// <summary>
        /// Collapses the item, then each child whose container the tree's own generator returns,
        /// recursing into children that have items.
        /// </summary>
        private void CollapseTreeViewItems(TreeViewItem Item)
        {
            Item.IsExpanded = false;
            foreach (object item in Item.Items)
            {
                DependencyObject treeitem = treeView.ItemContainerGenerator.ContainerFromItem(item);
                if (null != treeitem)
                {
                    ((TreeViewItem)treeitem).IsExpanded = false;
                    if (((TreeViewItem)treeitem).HasItems)
                    {
                        CollapseTreeViewItems((TreeViewItem)treeitem);
                    }
                }
            }
        }
        private void btnOpen_Click(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Builds 'hex_hex' from registers 8448 and 8449, e.g. 0x102 and 3 give '102_3'; a failed
        /// first read leaves '_3'. It checks the connection's IsOpen, not the IsOpen field.
        /// </summary>
        public void ReadSoftVer()
        {            //读取软件版本号
            if (!mRs485.IsOpen)
                return;
            string str = "";
            if (!mRs485.ReadCoil(8448, 1, ref result))
                str = Convert.ToString(result.nRegResult[0], 16);
            if (!mRs485.ReadCoil(8449, 1, ref result))
                str += "_" + Convert.ToString(result.nRegResult[0], 16);
            strSoftVer = str;
        }
        private void DtView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }
        /// <summary>
        /// Inserts a decimal point into an integer string so intRes digits follow it, padding with
        /// zeros and keeping a leading '-' in front: ('1234', 2) gives '12.34', ('5', 1) '0.5',
        /// ('-5', 2) '-0.05', ('-123', 3) '-0.123'. Any other intRes returns the text unchanged.
        /// </summary>
        public string strResolution(string str, int intRes)
        {         //显示功能码
            if (intRes == 1)
            {   //小数点一位
                if (str.Length == 1)
                {
                    str = str.Insert(str.Length - 1, "0.");
                }
                else
                {
                    // A signed two-character text needs a leading zero, '-5' becomes '-0.5';
                    // otherwise '12' becomes '1.2'.
                    if (str.Length == 2 && str.Contains("-"))
                        str = str.Insert(str.Length - 1, "0.");
                    else
                        str = str.Insert(str.Length - 1, ".");
                }
            }
            else if (intRes == 2)
            {     //小数点两位
                if (str.Length == 1)
                {
                    str = str.Insert(0, "0.0");
                }
                else if (str.Length == 2)
                {
                    if (str.Contains("-"))
                    {
                        str = str.Insert(1, "0.0");
                    }
                    else
                        str = str.Insert(0, "0.");
                }
                else
                {
                    // '-12' becomes '-0.12'; '123' becomes '1.23'.
                    if (str.Length == 3 && str.Contains("-"))
                        str = str.Insert(1, "0.");
                    else
                        str = str.Insert(str.Length - 2, ".");
                }
            }
            else if (intRes == 3)
            {     //小数点三位
                if (str.Length == 1)
                {
                    str = str.Insert(0, "0.00");
                }
                else if (str.Length == 2)
                {
                    if (str.Contains("-"))
                    {
                        str = str.Insert(1, "0.00");
                    }
                    else
                        str = str.Insert(0, "0.0");
                }
                else if (str.Length == 3)
                {
                    //判断是否带有符号
                    if (str.Contains("-"))
                        str = str.Insert(1, "0.0");
                    else
                        str = str.Insert(0, "0.");
                }
                else
                {
                    // '-123' becomes '-0.123'; '12345' becomes '12.345'.
                    if (str.Length == 4 && str.Contains("-"))
                        str = str.Insert(1, "0.");
                    else
                        str = str.Insert(str.Length - 3, ".");
                }
            }
            else if (intRes == 4)
            {
                if (str.Length == 1)
                {
                    str = str.Insert(0, "0.000");
                }
                else if (str.Length == 2)
                {
                    if (str.Contains("-"))
                        str = str.Insert(1, "0.000");
                    else
                        str = str.Insert(0, "0.00");
                }
                else if (str.Length == 3)
                {
                    if (str.Contains("-"))
                        str = str.Insert(1, "0.00");
                    else
                        str = str.Insert(0, "0.0");
                }
                else if (str.Length == 4)
                {
                    if (str.Contains("-"))
                        str = str.Insert(1, "0.0");
                    else
                        str = str.Insert(0, "0.");
                }
                else
                {
                    // '-1234' becomes '-0.1234'; '123456' becomes '12.3456'.
                    if (str.Length == 5 && str.Contains("-"))
                        str = str.Insert(1, "0.");
                    else
                        str = str.Insert(str.Length - 4, ".");
                }
            }
            return str;
        }
        /// <summary>
        /// Removes the selected custom row and the monitorList entry at the same index; Config.ini
        /// changes only when WriteIni runs.
        /// </summary>
        private void MenuDelete_Click(object sender, RoutedEventArgs e)
        {            //删除参数
            monitorList.RemoveAt(dtView.SelectedIndex);
            dt.Rows[dtView.SelectedIndex].Delete();
        }
        private void btnWrite_Click(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Polls nRead every millisecond until bRead is cleared or nRead is 2. UI work goes through
        /// Dispatcher.Invoke, which blocks this thread until it finishes; clearing thrRead on exit
        /// lets StartRead begin a new loop.
        /// </summary>
        private void ReadFun()
        {            //后台线程
            while (bRead)   //死循环
            {
                if (nRead == 9)     //读状态
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        ReadState();
                    }));
                    nRead = 0;
                }
                else if (nRead == 1)    //读取所有参数
                {
                    // The full read runs on this thread, and only the status read goes to the UI
                    // thread.
                    Refresh(true);
                    Dispatcher.Invoke(new Action(() =>
                    {
                        ReadState();
                    }));
                    nRead = 0;
                    // After a load with nFlag 502, the first full read is followed by a frequency
                    // check.
                    if (bWriteAll)
                    {
                        nRead = 8;
                        bWriteAll = false;
                    }
                }
                else if (nRead == 3)    //读非必全参数
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        Refresh(false);
                        ReadState();
                    }));
                    nRead = 0;
                }
                else if (nRead == 4)    //正转
                {
                    int i = 0;
                    // Each command value is written three times.
                    while (i++ < 3)
                        mRs485.WriteCoil(25088, 6, 1);
                    nRead = 0;
                }
                else if (nRead == 5)    //反转
                {
                    int i = 0;
                    while (i++ < 3)
                        mRs485.WriteCoil(25088, 6, 3);
                    nRead = 0;
                }
                else if (nRead == 6)    //复位报警状态
                {
                    int i = 0;
                    while (i++ < 3)
                        mRs485.WriteCoil(25088, 6, 8);
                    nRead = 0;
                }
                else if (nRead == 7)    //停机
                {
                    // Read-modify-write: mask 0xFA clears bits 0 and 2 and every bit above 7, so
                    // 0x0D becomes 0x08.
                    mRs485.ReadCoil(25088, 1, ref result);
                    ushort tmp = 0;
                    tmp = Convert.ToUInt16(result.nRegResult[0] & 0xFA);
                    mRs485.WriteCoil(25088, 6, tmp);
                    nRead = 0;
                }
                else if (nRead == 8)    //只读频率
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        // CheckFreq runs on the UI thread, and the grid is enabled again after
                        // dtView_PreviewKeyDown disabled it.
                        mw.CheckFreq();
                        dtView.IsEnabled = true;
                    }));
                    nRead = 0;
                }
                else if (nRead == 2)    //结束线程
                {
                    break;
                }
                Thread.Sleep(1);
            }
            thrRead = null;
        }

        private void header_Click(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtTime_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter in a text box writes to the device: FreqSet writes a frequency, any other box
            // writes the register described by currentParam. Without a link only a message is
            // shown.
            if (!IsOpen)
            {
                MessageBox.Show(LangHelper.GetEnum("Watch_0006"));
            }
            else
            {
                if (e.Key == Key.Return)
                {
                    HandyControl.Controls.TextBox t = sender as HandyControl.Controls.TextBox;
                    if (null == t)
                        return;
                    if (t.Name == "FreqSet")
                    {
                        ushort nData = 0;
                        ushort nCount = 0;
                        double value = 0;
                        string str = t.Text;
                        // Strips the unit: '50.00Hz' loses 'z' and then 'H', leaving '50.00', sent
                        // as 5000 three times to register 25091. A value whose hundredfold falls
                        // outside 0 to 65535 fails the conversion and shows an error.
                        str = str.Trim('z');
                        str = str.Trim('H');
                        try
                        {
                            value = Convert.ToDouble(str);
                            nData = Convert.ToUInt16(value * 100);
                        }
                        catch
                        {
                            MessageBox.Show(LangHelper.GetEnum("Watch_0007"));
                            return;
                        }
                        while (nCount++ < 3)
                            mRs485.WriteCoil(25091, 6, nData);
                        bVolt.Focus();
                        ReadState();
                    }
                    else
                    {
                        faultCode.Focus();
                        byte[] response = new byte[8];

                        ushort value = 0;
                        short valTmp = 0;

                        // Needs a non-empty text; currentParam must already describe the target
                        // register.
                        if ("" != t.Text && null != currentParam)
                        {
                            double d;
                            if (0 == currentParam.intFormat)
                            {
                                try
                                {
                                    d = Convert.ToDouble(t.Text);
                                    // Resolution scales the text to the register integer: '12.34'
                                    // at resolution 2 becomes 1234.
                                    if (currentParam.intResolution == 1)
                                        d = d * 10;
                                    else if (currentParam.intResolution == 2)
                                        d = d * 100;
                                    else if (currentParam.intResolution == 3)
                                        d = d * 1000;
                                    else if (currentParam.intResolution == 4)
                                        d = d * 10000;

                                    // Positives above 0xFFFF are refused; zero and negatives go
                                    // through short, so -1.5 at resolution 1 becomes -15 and is
                                    // sent as 65521, while anything below -32768 throws and shows
                                    // an error.
                                    if (d > 0)
                                    {
                                        if (d > 0xFFFF)
                                        {
                                            MessageBox.Show(LangHelper.GetEnum("Watch_000F"));
                                            t.Focus();
                                            return;
                                        }
                                        value = Convert.ToUInt16(d);
                                    }
                                    else
                                    {
                                        valTmp = Convert.ToInt16(d);
                                        value = Convert.ToUInt16(valTmp & 0xFFFF);
                                    }
                                }
                                catch
                                {
                                    MessageBox.Show(LangHelper.GetEnum("Watch_0007"));
                                    t.Focus();
                                    return;
                                }
                            }
                            else if (1 == currentParam.intFormat)
                            {
                                try
                                {
                                    value = Convert.ToUInt16(t.Text, 16);
                                }
                                catch
                                {
                                    MessageBox.Show(LangHelper.GetEnum("Watch_0007"));
                                    return;
                                }
                            }
                            // A checked save box passes 65 instead of 6 as WriteCoil's second
                            // argument.
                            if (currentParam.cbSave.IsChecked == true)
                                response = mRs485.WriteCoil(currentParam.intAddr, 65, value);
                            else
                                response = mRs485.WriteCoil(currentParam.intAddr, 6, value);
                            // An empty reply and a single zero byte are distinct failures; a
                            // second byte of 0x86 or 0xC1 marks a rejection whose third byte picks
                            // the message, and an unlisted third byte shows an empty message.
                            if (response.Count() == 0)
                            {
                                MessageBox.Show(LangHelper.GetEnum("Watch_0008"));
                                return;
                            }
                            if (response.Count() == 1 && response[0] == 0)
                            {
                                MessageBox.Show(LangHelper.GetEnum("MainWindow_000B"));
                                return;
                            }
                            if (response[1] == 0x86 || response[1] == 0xc1)
                            {
                                string str = "";
                                if (response[2] == 0x02)
                                    str = LangHelper.GetEnum("Watch_0009");
                                else if (response[2] == 0x03)
                                    str = LangHelper.GetEnum("Watch_000A");
                                else if (response[2] == 0x20)
                                    str = LangHelper.GetEnum("Watch_000B");
                                else if (response[2] == 0x21)
                                    str = LangHelper.GetEnum("Watch_000C");
                                else if (response[2] == 0x22)
                                    str = LangHelper.GetEnum("Watch_000D");
                                MessageBox.Show(str);
                                return;
                            }
                            // Bytes 4 and 5 of the reply hold the echoed value, high byte first:
                            // 0x04 and 0xD2 give 1234. This path shows the raw number without
                            // strResolution.
                            if (currentParam.intFormat == 1)
                            {
                                currentParam.strCurrentValue = Convert.ToString(response[4] << 8 | response[5], 16);
                                currentParam.strCurrentValue = "0X" + currentParam.strCurrentValue.ToUpper();
                                t.Text = currentParam.strCurrentValue;
                            }
                            else if (currentParam.intFormat == 0)
                            {
                                if (currentParam.intSigned == 1)
                                {
                                    int data = 0;
                                    short va = 0;
                                    data = response[4] << 8 | response[5];
                                    try
                                    {
                                        // Values above 32767 make ToInt16 throw, and the catch
                                        // folds them to negative: 65535 becomes -1.
                                        va = Convert.ToInt16(data);
                                    }
                                    catch
                                    {
                                        va = Convert.ToInt16(data - 65536);
                                    }
                                    d = Convert.ToDouble(va);
                                }
                                else
                                {
                                    d = Convert.ToDouble(response[4] << 8 | response[5]);
                                }
                                currentParam.strCurrentValue = Convert.ToString(d);
                                t.Text = currentParam.strCurrentValue;
                            }
                            // Full refresh afterwards, on the UI thread.
                            Refresh(true);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Focusing curSet disables dispatcherTimer1, which halts the alternating polling; this
        /// handler never enables it again.
        /// </summary>
        private void txtSet_GotFocus(object sender, RoutedEventArgs e)
        {
            HandyControl.Controls.TextBox tbSet = sender as HandyControl.Controls.TextBox;
            if (tbSet.Name == "curSet")
            {
                dispatcherTimer1.IsEnabled = false;
            }
        }
        private void pRun_Click(object sender, RoutedEventArgs e)
        {
            // Queues the command for ReadFun; when iIdenty is 1 the register-2582 timer is
            // restarted and iIdenty becomes 2.
            nRead = 4;
            if (1 == iIdenty)
            {
                iIdenty = 2;
                dispatcherTimer.IsEnabled = true;
            }
        }

        private void nRun_Click(object sender, RoutedEventArgs e)
        {
            // Same as pRun_Click with command 5.
            nRead = 5;
            if (1 == iIdenty)
            {
                iIdenty = 2;
                dispatcherTimer.IsEnabled = true;
            }
        }

        private void Resent_Click(object sender, RoutedEventArgs e)
        {
            nRead = 6;
        }

        private void Stop_Click(object sender, RoutedEventArgs e)
        {
            nRead = 7;
        }

        private void Jog_Click(object sender, RoutedEventArgs e)
        {
            // Runs on the UI thread and sets bit 2 of register 25088 by read-modify-write, so 0x01
            // becomes 0x05; it uses the same result package as the read thread.
            mRs485.ReadCoil(25088, 1, ref result);
            ushort tmp = 0;
            tmp = Convert.ToUInt16(result.nRegResult[0] | 0x04);
            mRs485.WriteCoil(25088, 6, tmp);
        }

        private void Jog_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            mRs485.ReadCoil(25088, 1, ref result);
            ushort tmp = 0;
            tmp = Convert.ToUInt16(result.nRegResult[0] | 0x04);
            mRs485.WriteCoil(25088, 6, tmp);
        }

        private void Jog_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Releasing the button clears bits 0 and 2 with the same mask as the stop command in
            // ReadFun.
            mRs485.ReadCoil(25088, 1, ref result);
            ushort tmp = 0;
            tmp = Convert.ToUInt16(result.nRegResult[0] & 0xFA);
            mRs485.WriteCoil(25088, 6, tmp);
        }

        /// <summary>
        /// The button text toggles between Watch_0013 and Watch_0014. Starting asks for a file
        /// named from the current date-time text with '/', ':' and spaces removed, so the name
        /// follows the culture's format, then opens it and enables the timer that appends lines;
        /// stopping disables the timer and closes the file.
        /// </summary>
        private void Record_Click(object sender, RoutedEventArgs e)
        {
            if (Record.Content.ToString() == LangHelper.GetEnum("Watch_0013"))
            {
                Record.Content = LangHelper.GetEnum("Watch_0014");
                string str = DateTime.Now.ToString();
                char[] arrDate = { '/', ':', ' ' };
                string[] strArrDate = str.Split(arrDate);
                str = "";
                foreach (string s in strArrDate)
                    str += s;
                SaveFileDialog sfd = new SaveFileDialog();
                sfd.FileName = str;
                sfd.DefaultExt = "txt";
                sfd.Filter = "Txt files(*.txt)|*.txt|All files(*.*)|*.*";
                sfd.FilterIndex = 1; //显示的是文件类型数组[index]
                bool? result = sfd.ShowDialog();
                if (true != result)
                    return;

                filepath = sfd.FileName;
                dispatcherTimer2.IsEnabled = true;
                myFl = new FileStream(filepath, FileMode.Create);
                myWr = new StreamWriter(myFl);
            }
            else if (Record.Content.ToString() == LangHelper.GetEnum("Watch_0014"))
            {
                Record.Content = LangHelper.GetEnum("Watch_0013");
                dispatcherTimer2.IsEnabled = false;
                if (myWr != null)
                {
                    myWr.Close();
                    myFl.Close();
                }
            }
        }
        public void menuSave_Click(object sender, RoutedEventArgs e)
        {
            // Held during the dialog so the full read started by selecting All returns at once;
            // the read queued below writes the file.
            bSaveClick = true;
            foreach (Node item in treeView.Items)
            {
                if (item.Name.Contains("All"))
                {
                    // item.ID is the node's top-level position, set in LoadList.
                    TreeViewItem container = (TreeViewItem)treeView.ItemContainerGenerator.ContainerFromIndex(item.ID);
                    container.IsSelected = true;
                }
            }
            string str = DateTime.Now.ToString();
            char[] arrDate = { '/', ':', ' ' };
            string[] strArrDate = str.Split(arrDate);
            // File name: the Watch_0025 text followed by the date-time text without '/', ':' or
            // spaces.
            str = LangHelper.GetEnum("Watch_0025");
            foreach (string s in strArrDate)
                str += s;
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.FileName = str;
            sfd.DefaultExt = "txt";
            sfd.Filter = "Txt files(*.txt)|*.txt|All files(*.*)|*.*";
            sfd.FilterIndex = 1; //显示的是文件类型数组[index]
            bool? result = sfd.ShowDialog();
            if (true != result)
            {
                bSaveClick = false;
                return;
            }
            bSaveClick = false;
            filepath1 = sfd.FileName;
            myF2 = new FileStream(filepath1, FileMode.Create);
            myWr2 = new StreamWriter(myF2);
            // bAll must be true for Refresh's save handling and progress messages; selecting All
            // may already have set it.
            nRead = 1;
            bAll = true;
        }

        /// <summary>
        /// Needs bDef so the defaults in column 10 exist; opens myWr3 and queues a full read, and
        /// Refresh writes only the changed rows when that read ends.
        /// </summary>
        public void menuSaveChanged_Click(object sender, RoutedEventArgs e)
        {
            foreach (Node item in treeView.Items)
            {
                if (item.Name.Contains("All"))
                {
                    TreeViewItem container = (TreeViewItem)treeView.ItemContainerGenerator.ContainerFromIndex(item.ID);
                    container.IsSelected = true;
                }
            }
            if (!bDef)
            {
                MessageBox.Show(LangHelper.GetEnum("Watch_0023"));
                return;
            }
            string str = DateTime.Now.ToString();
            char[] arrDate = { '/', ':', ' ' };
            string[] strArrDate = str.Split(arrDate);
            str = LangHelper.GetEnum("Watch_0024");
            foreach (string s in strArrDate)
                str += s;
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.FileName = str;
            sfd.DefaultExt = "txt";
            sfd.Filter = "Txt files(*.txt)|*.txt|All files(*.*)|*.*";
            sfd.FilterIndex = 1; //显示的是文件类型数组[index]
            bool? result = sfd.ShowDialog();
            if (true != result)
                return;
            string filepath2 = sfd.FileName;
            myF3 = new FileStream(filepath2, FileMode.Create);
            myWr3 = new StreamWriter(myF3);
            nRead = 1;
        }

        private void MenuMonitor_Click(object sender, RoutedEventArgs e)
        {
            // Adds the ExcelTable index of the selected row's code to monitorList unless already
            // present; names are compared in upper case.
            string LstA = dt.Rows[dtView.SelectedIndex][0].ToString();
            for (int i = 0; i < ExcelTable.Count; i++)
            {
                if (LstA == ExcelTable[i].strName.ToUpper())
                {
                    if (!monitorList.Contains(i))
                        monitorList.Add(i);
                }
            }
        }
        /// <summary>
        /// bLoadData is set before All is selected so ShowFun builds the rows without a full read.
        /// After a file is chosen the frequency timer stops and WriteAllFunc runs on a
        /// highest-priority thread, reading the file name from the sfd field.
        /// </summary>
        public void menuLoad_Click(object sender, RoutedEventArgs e)
        {
            foreach (Node item in treeView.Items)
            {
                if (item.Name.Contains("All"))
                {
                    TreeViewItem container = (TreeViewItem)treeView.ItemContainerGenerator.ContainerFromIndex(item.ID);
                    bLoadData = true;
                    container.IsSelected = true;
                }
            }

            sfd = new OpenFileDialog();
            sfd.DefaultExt = "txt";
            sfd.Filter = "txt files(*.txt)|*.txt|All files(*.*)|*.*";
            sfd.FilterIndex = 1; //显示的是文件类型数组[index]
            bool? result = sfd.ShowDialog();
            if (true != result)
                return;
            dispatcherTimerCheckFreq.IsEnabled = false;
            thrLoad = new Thread(WriteAllFunc);
            thrLoad.Priority = ThreadPriority.Highest;
            thrLoad.Start();
        }
        /// <summary>
        /// Loads a parameter file on its own thread. Line 1 must equal the device version string
        /// exactly and must not be empty. Each following line is "CODE=value", with "0x" marking
        /// hex. A line that does not parse, or a code that appears twice, stops the load with a
        /// message before anything is written.
        /// </summary>
        private void WriteAllFunc()
        {            //写所有参数
            string filepath = sfd.FileName;
            string[] strlines, strline;
            List<string> lstFail = new List<string>();
            string strVflag;
            // Version text without a line ending; File.ReadAllLines strips line endings, so the
            // first line of a file saved by this page matches it.
            strVflag = ReadU2Fun(true);
            double n = 0;
            lst.Clear();
            strlines = File.ReadAllLines(filepath);

            OnMsgShowCallback(LangHelper.GetEnum("Watch_0021"), 2);
            for (int i = 0; i < strlines.Count(); i++)
            {
                if (0 == i)
                    if (strVflag != strlines[i] || "" == strVflag)
                    {
                        MessageBox.Show(LangHelper.GetEnum("Watch_0012"));
                        return;
                    }
                    else
                    {
                        continue;
                    }
                strline = strlines[i].Split('=');
                try
                {
                    // Hex values drop their first two characters: '0x1F' gives 31. A line without
                    // '=' throws at strline[1] and gets the parse message.
                    if (strline[1].Contains("x") || strline[1].Contains("X"))
                    {
                        strline[1] = strline[1].Substring(2);
                        uint data = uint.Parse(strline[1], System.Globalization.NumberStyles.HexNumber);
                        n = data;
                    }
                    else
                        n = Convert.ToDouble(strline[1]);
                    lst.Add(strline[0], n);
                }
                catch
                {
                    MessageBox.Show(LangHelper.GetEnum("Watch_0010"));
                    return;
                }
            }
            byte[] response = new byte[8];
            ushort value = 0;
            short valTmp = 0, hRes = 0;
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // Writing stops at the first row whose code contains U or P, and only codes
                // present in the file are written.
                if (dt.Rows[i][0].ToString().Contains("U") || dt.Rows[i][0].ToString().Contains("P"))
                {
                    break;
                }
                if (lst.ContainsKey(dt.Rows[i][0].ToString()))
                {
                    currentParam.intAddr = Convert.ToUInt16(dt.Rows[i][6]);
                    currentParam.intFormat = Convert.ToInt16(dt.Rows[i][7]);
                    currentParam.intSigned = Convert.ToInt16(dt.Rows[i][8]);
                    currentParam.intResolution = Convert.ToInt16(dt.Rows[i][9]);
                    currentParam.strUnit = dt.Rows[i][14].ToString();
                    n = lst[dt.Rows[i][0].ToString()];
                    // With nFlag 502 the value for A0.07 becomes the resolution of later rows
                    // whose unit contains H; such rows before A0.07 use hRes 0, which applies no
                    // scaling.
                    if (502 == mw.nFlag)
                    {
                        if (dt.Rows[i][0].ToString().Contains("A0.07"))
                        {
                            hRes = (short)n;
                        }
                        if ((null != currentParam.strUnit) && currentParam.strUnit.Contains("H"))
                        {
                            currentParam.intResolution = hRes;
                        }
                    }
                    if (null != currentParam)
                    {
                        if (0 == currentParam.intFormat)
                        {
                            try
                            {
                                if (1 == currentParam.intResolution)
                                    n = n * 10;
                                else if (2 == currentParam.intResolution)
                                    n = n * 100;
                                else if (3 == currentParam.intResolution)
                                    n = n * 1000;
                                else if (4 == currentParam.intResolution)
                                    n = n * 10000;
                                if (n > 0)
                                {
                                    // A range or conversion error restarts the read loop and
                                    // abandons the rest of the file; writes already sent stay on
                                    // the device.
                                    if (n > 0xFFFF)
                                    {
                                        MessageBox.Show(LangHelper.GetEnum("Watch_000F"));
                                        StartRead();
                                        return;
                                    }
                                    value = Convert.ToUInt16(n);
                                }
                                else
                                {
                                    valTmp = Convert.ToInt16(n);
                                    value = Convert.ToUInt16(valTmp & 0xFFFF);
                                }
                            }
                            catch
                            {
                                MessageBox.Show(LangHelper.GetEnum("Watch_0007"));
                                StartRead();
                                return;
                            }
                        }
                        else if (1 == currentParam.intFormat)
                        {
                            try
                            {
                                // Hex values are cast straight to ushort.
                                value = (ushort)n;
                            }
                            catch
                            {
                                MessageBox.Show(LangHelper.GetEnum("Watch_0007"));
                                StartRead();
                                return;
                            }
                        }
                        // Cleared before each write so ReadFun's loop exits and no polling runs
                        // alongside the writes until StartRead.
                        bRead = false;
                        // With nFlag 502 WriteCoil gets 16 as its second argument; otherwise the
                        // save column picks 65 or 6.
                        if (502 == mw.nFlag)
                        {
                            response = mRs485.WriteCoil(currentParam.intAddr, 16, value);
                        }
                        else
                        {
                            if (Convert.ToBoolean(dt.Rows[i][5]))
                                response = mRs485.WriteCoil(currentParam.intAddr, 65, value);
                            else
                                response = mRs485.WriteCoil(currentParam.intAddr, 6, value);
                        }
                        if (response.Count() == 0)
                        {
                            MessageBox.Show(LangHelper.GetEnum("Watch_0008") + "  " + dt.Rows[i][0].ToString());
                            StartRead();
                            return;
                        }
                        if (response.Count() == 1 && response[0] == 0)
                        {
                            MessageBox.Show(LangHelper.GetEnum("MainWindow_000B"));
                            StartRead();
                            return;
                        }
                        // A rejected write, meaning a second byte of 0x86, 0x90 or 0xC1 or a
                        // three-byte reply, is listed with its reason and the load continues; an
                        // unlisted reason adds an empty text.
                        if (response[1] == 0x86 || response[1] == 0xc1 || response.Count() == 3 || response[1] == 0x90)
                        {
                            string str = "";
                            if (response[2] == 0x02)
                                str = LangHelper.GetEnum("Watch_0009");
                            else if (response[2] == 0x03)
                                str = LangHelper.GetEnum("Watch_000A");
                            else if (response[2] == 0x20)
                                str = LangHelper.GetEnum("Watch_000B");
                            else if (response[2] == 0x21)
                                str = LangHelper.GetEnum("Watch_000C");
                            else if (response[2] == 0x22)
                                str = LangHelper.GetEnum("Watch_000D");
                            lstFail.Add(dt.Rows[i][0].ToString() + ":" + str);
                            continue;
                        }

                        if (currentParam.intFormat == 1)
                        {
                            currentParam.strCurrentValue = Convert.ToString(response[4] << 8 | response[5], 16);
                            currentParam.strCurrentValue = "0X" + currentParam.strCurrentValue.ToUpper();
                        }
                        else if (currentParam.intFormat == 0)
                        {
                            if (currentParam.intSigned == 1)
                            {
                                int data = 0;
                                short va = 0;
                                data = response[4] << 8 | response[5];
                                try
                                {
                                    va = Convert.ToInt16(data);
                                }
                                catch
                                {
                                    va = Convert.ToInt16(data - 65536);
                                }
                                n = Convert.ToDouble(va);
                            }
                            else
                            {
                                n = Convert.ToDouble(response[4] << 8 | response[5]);
                            }
                            currentParam.strCurrentValue = Convert.ToString(n);
                            currentParam.strCurrentValue = strResolution(currentParam.strCurrentValue, currentParam.intResolution);
                        }
                        // Both the current and the edit column take the echoed value after
                        // strResolution: raw 1234 at resolution 2 shows '12.34'.
                        dt.Rows[i][1] = currentParam.strCurrentValue;
                        dt.Rows[i][4] = currentParam.strCurrentValue;
                    }
                }
                // Progress message every 50 rows, sent to the UI thread.
                if ((0 == i % 50 && i != 0) || i == dt.Rows.Count)
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        HandyControl.Data.GrowlInfo info = new HandyControl.Data.GrowlInfo();
                        info.WaitTime = 1;
                        info.Token = "MwMsg";
                        info.Message = LangHelper.GetEnum("Watch_0021") + i + "/" + dt.Rows.Count;
                        HandyControl.Controls.Growl.Info(info);
                    }));
                }
                // 10 ms pause between rows.
                Thread.Sleep(10);
            }
            StartRead();
            // Failures are listed three to a line, tab-separated: four failures A to D give
            // '\rA\tB\tC\t\rD\t'.
            string strSum = "\r";
            int ncnt = 0;
            foreach (string s in lstFail)
            {
                ncnt++;
                strSum += s + "\t";
                if (ncnt > 2)
                {
                    strSum += "\r";
                    ncnt = 0;
                }
            }
            System.Windows.MessageBox.Show(LangHelper.GetEnum("Watch_0011") + strSum);
        }
        /// <summary>
        /// Restarts the read loop and the frequency timer only when no loop thread is recorded;
        /// with nFlag 502 it also arranges a frequency check after the next full read.
        /// </summary>
        private void StartRead()
        {
            if (null == thrRead)
            {
                if (502 == mw.nFlag)
                    bWriteAll = true;
                bRead = true;
                thrRead = new Thread(ReadFun);
                thrRead.IsBackground = true;
                thrRead.Start();
                dispatcherTimerCheckFreq.IsEnabled = true;
            }
        }

        //双击修改属性
        private void dtView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter in the grid writes the selected row's edit column (4) to the device, using
            // columns 6 to 9 for address, format, sign and resolution. Without a link only a
            // message is shown.
            if (!IsOpen)
            {
                MessageBox.Show(LangHelper.GetEnum("Watch_0006"));
            }
            else
            {
                string strTreeView;
                Node obj = (Node)this.obj.SelectedItem;
                strTreeView = obj.Name;
                if (e.Key == Key.Return)
                {
                    DataGrid grid = sender as DataGrid;
                    // Kept so the edit column can be set back to it when parsing fails.
                    string str = dt.Rows[grid.SelectedIndex][4].ToString();

                    faultCode.Focus();

                    byte[] response = new byte[8];

                    ushort value = 0;
                    short valTmp = 0;

                    currentParam.intAddr = Convert.ToUInt16(dt.Rows[grid.SelectedIndex][6]);
                    currentParam.intFormat = Convert.ToInt16(dt.Rows[grid.SelectedIndex][7]);
                    currentParam.intSigned = Convert.ToInt16(dt.Rows[grid.SelectedIndex][8]);
                    currentParam.intResolution = Convert.ToInt16(dt.Rows[grid.SelectedIndex][9]);

                    double d;

                    // Text containing an x loses its first two characters; format 1 rows parse
                    // hex, so '0x1F' gives 31, and other rows parse decimal, so '0x10' in a
                    // decimal row is read as 10.
                    string tmp = dt.Rows[grid.SelectedIndex][4].ToString().ToUpper();
                    if (tmp.Contains("x") || tmp.Contains("X"))
                        tmp = tmp.Substring(2);
                    else
                        tmp = dt.Rows[grid.SelectedIndex][4].ToString();
                    try
                    {
                        if (1 == currentParam.intFormat)
                        {
                            uint strTmp = uint.Parse(tmp, System.Globalization.NumberStyles.HexNumber);
                            d = strTmp;
                        }
                        else
                        {
                            d = Convert.ToDouble(tmp);
                        }
                    }
                    catch
                    {
                        MessageBox.Show(LangHelper.GetEnum("Watch_0010"));
                        dt.Rows[grid.SelectedIndex][4] = str;
                        return;
                    }
                    if (null != grid && null != currentParam)
                    {
                        if (0 == currentParam.intFormat)
                        {
                            try
                            {
                                if (1 == currentParam.intResolution)
                                    d = d * 10;
                                else if (2 == currentParam.intResolution)
                                    d = d * 100;
                                else if (3 == currentParam.intResolution)
                                    d = d * 1000;
                                else if (4 == currentParam.intResolution)
                                    d = d * 10000;

                                // Same range rule as txtTime_KeyDown: '-1.5' at resolution 1 is
                                // sent as 65521, and positives above 0xFFFF are refused.
                                if (d > 0)
                                {
                                    if (d > 0xFFFF)
                                    {
                                        MessageBox.Show(LangHelper.GetEnum("Watch_000F"));
                                        grid.Focus();
                                        return;
                                    }
                                    value = Convert.ToUInt16(d);
                                }
                                else
                                {
                                    valTmp = Convert.ToInt16(d);
                                    value = Convert.ToUInt16(valTmp & 0xFFFF);
                                }
                            }
                            catch
                            {
                                MessageBox.Show(LangHelper.GetEnum("Watch_0007"));
                                grid.Focus();
                                return;
                            }
                        }
                        else if (1 == currentParam.intFormat)
                        {
                            try
                            {
                                // A hex value above 0xFFFF fails here and shows an error.
                                value = Convert.ToUInt16(d);
                            }
                            catch
                            {
                                MessageBox.Show(LangHelper.GetEnum("Watch_0007"));
                                return;
                            }
                        }
                        // A checked save column (5) passes 65 instead of 6.
                        if (Convert.ToBoolean(dt.Rows[grid.SelectedIndex][5]))
                            response = mRs485.WriteCoil(currentParam.intAddr, 65, value);
                        else
                            response = mRs485.WriteCoil(currentParam.intAddr, 6, value);
                        if (response.Count() == 0)
                        {
                            MessageBox.Show(LangHelper.GetEnum("Watch_0008"));
                            return;
                        }
                        if (response.Count() == 1 && response[0] == 0)
                        {
                            MessageBox.Show(LangHelper.GetEnum("MainWindow_000B"));
                            return;
                        }
                        if (response[1] == 0x86 || response[1] == 0xc1)
                        {
                            string strTmp = "";
                            if (response[2] == 0x02)
                                strTmp = LangHelper.GetEnum("Watch_0009");
                            else if (response[2] == 0x03)
                                strTmp = LangHelper.GetEnum("Watch_000A");
                            else if (response[2] == 0x20)
                                strTmp = LangHelper.GetEnum("Watch_000B");
                            else if (response[2] == 0x21)
                                strTmp = LangHelper.GetEnum("Watch_000C");
                            else if (response[2] == 0x22)
                                strTmp = LangHelper.GetEnum("Watch_000D");
                            MessageBox.Show(strTmp);
                            return;
                        }
                        if (currentParam.intFormat == 1)
                        {
                            currentParam.strCurrentValue = Convert.ToString(response[4] << 8 | response[5], 16);
                            currentParam.strCurrentValue = "0X" + currentParam.strCurrentValue.ToUpper();
                        }
                        else if (currentParam.intFormat == 0)
                        {
                            if (currentParam.intSigned == 1)
                            {
                                int data = 0;
                                short va = 0;
                                data = response[4] << 8 | response[5];
                                try
                                {
                                    va = Convert.ToInt16(data);
                                }
                                catch
                                {
                                    va = Convert.ToInt16(data - 65536);
                                }
                                d = Convert.ToDouble(va);
                            }
                            else
                            {
                                d = Convert.ToDouble(response[4] << 8 | response[5]);
                            }
                            currentParam.strCurrentValue = Convert.ToString(d);
                        }
                        // After an edit in the "All" view, bEdit suppresses the "read finished"
                        // message once.
                        if (strTreeView == "All" + LangHelper.GetEnum("Watch_0005"))
                        {
                            bAll = true;
                            bEdit = true;
                        }
                        // Re-reads every row; the edit column is refreshed only if nRead is 1 at
                        // that moment.
                        Refresh(true);
                        // Writing address 0x0A with nFlag 502 disables the grid until ReadFun's
                        // frequency check (8) enables it again.
                        if (502 == mw.nFlag && currentParam.intAddr == 0x0A)
                        {
                            dtView.IsEnabled = false;
                            nRead = 8;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the table as shown, without reading the device: the version line with \r\n first,
        /// then 'CODE=value' lines ending in \n until the first code containing U. Both writes use
        /// the system default encoding, and a failed version read leaves the first line out.
        /// </summary>
        private void mnSaveFunc_Click(object sender, RoutedEventArgs e)
        {
            string str;
            str = DateTime.Now.ToString();
            char[] arrDate = { '/', ':', ' ' };
            string[] strArrDate = str.Split(arrDate);
            str = "";
            foreach (string s in strArrDate)
                str += s;
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.FileName = str;
            sfd.DefaultExt = "txt";
            sfd.Filter = "Txt files(*.txt)|*.txt|All files(*.*)|*.*";
            sfd.FilterIndex = 1; //显示的是文件类型数组[index]
            bool? result = sfd.ShowDialog();
            if (true != result)
                return;
            string strI;
            str = sfd.FileName;
            strI = ReadU2Fun(false);
            System.IO.File.WriteAllText(str, strI, System.Text.Encoding.Default);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                strI = "";
                if (dt.Rows[i][0].ToString().Contains("U"))
                {
                    return;
                }
                strI = dt.Rows[i][0] + "=" + dt.Rows[i][1] + "\n";
                System.IO.File.AppendAllText(str, strI, System.Text.Encoding.Default);
            }
        }
        /// <summary>
        /// Works like WriteAllFunc but on the calling thread and without stopping the read loop: a
        /// malformed line or a repeated code throws out of the method, a rejected write leaves its
        /// row unchanged with no message, and writing stops at the first code containing U while
        /// ldWin is shown.
        /// </summary>
        private void LoadFunc()
        {
            if (dt.Rows.Count == 0)
                return;
            OpenFileDialog sfd = new OpenFileDialog();
            sfd.DefaultExt = "txt";
            sfd.Filter = "txt files(*.txt)|*.txt|All files(*.*)|*.*";
            sfd.FilterIndex = 1; //显示的是文件类型数组[index]
            bool? result = sfd.ShowDialog();
            if (true != result)
                return;
            string filepath;
            string[] strlines, strline;
            string strVflag;
            filepath = sfd.FileName;
            strVflag = ReadU2Fun(true);
            double n = 0;
            lst.Clear();
            strlines = File.ReadAllLines(filepath);
            for (int i = 0; i < strlines.Count(); i++)
            {
                // Unlike WriteAllFunc, an empty version text is not refused: a failed version read
                // matches a file whose first line is empty.
                if (0 == i)
                    if (strVflag != strlines[i])
                    {
                        MessageBox.Show(LangHelper.GetEnum("Watch_0012"));
                        return;
                    }
                    else
                    {
                        continue;
                    }
                strline = strlines[i].Split('=');
                if (strline[1].Contains("x") || strline[1].Contains("X"))
                {
                    strline[1] = strline[1].Substring(2);
                    uint data = uint.Parse(strline[1], System.Globalization.NumberStyles.HexNumber);
                    n = data;
                }
                else
                    n = Convert.ToDouble(strline[1]);
                lst.Add(strline[0], n);
            }
            Dispatcher.Invoke(new Action(() =>
            {
                ldWin.Show();
            }));
            byte[] response = new byte[8];
            ushort value = 0;
            short valTmp = 0;
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                if (dt.Rows[i][0].ToString().Contains(("U")))
                {
                    break;
                }
                if (lst.ContainsKey(dt.Rows[i][0].ToString()))
                {
                    currentParam.intAddr = Convert.ToUInt16(dt.Rows[i][6]);
                    currentParam.intFormat = Convert.ToInt16(dt.Rows[i][7]);
                    currentParam.intSigned = Convert.ToInt16(dt.Rows[i][8]);
                    currentParam.intResolution = Convert.ToInt16(dt.Rows[i][9]);
                    n = lst[dt.Rows[i][0].ToString()];
                    if (null != currentParam)
                    {
                        if (0 == currentParam.intFormat)
                        {
                            try
                            {
                                if (1 == currentParam.intResolution)
                                    n = n * 10;
                                else if (2 == currentParam.intResolution)
                                    n = n * 100;
                                else if (3 == currentParam.intResolution)
                                    n = n * 1000;
                                else if (4 == currentParam.intResolution)
                                    n = n * 10000;
                                if (n > 0)
                                {
                                    if (n > 0xFFFF)
                                    {
                                        Dispatcher.Invoke(new Action(() =>
                                        {
                                            ldWin.Hide();
                                        }));
                                        MessageBox.Show(LangHelper.GetEnum("Watch_000F"));
                                        return;
                                    }
                                    value = Convert.ToUInt16(n);
                                }
                                else
                                {
                                    valTmp = Convert.ToInt16(n);
                                    value = Convert.ToUInt16(valTmp & 0xFFFF);
                                }

                            }
                            catch
                            {
                                Dispatcher.Invoke(new Action(() =>
                                {
                                    ldWin.Hide();
                                }));
                                MessageBox.Show(LangHelper.GetEnum("Watch_0007"));
                                return;
                            }
                        }
                        else if (1 == currentParam.intFormat)
                        {
                            try
                            {
                                value = (ushort)n;
                            }
                            catch
                            {
                                Dispatcher.Invoke(new Action(() =>
                                {
                                    ldWin.Hide();
                                }));
                                MessageBox.Show(LangHelper.GetEnum("Watch_0007"));
                                return;
                            }
                        }

                        if (Convert.ToBoolean(dt.Rows[i][5]))
                            response = mRs485.WriteCoil(currentParam.intAddr, 65, value);
                        else
                            response = mRs485.WriteCoil(currentParam.intAddr, 6, value);

                        if (response.Count() == 0)
                        {
                            Dispatcher.Invoke(new Action(() =>
                            {
                                ldWin.Hide();
                            }));
                            MessageBox.Show(LangHelper.GetEnum("Watch_0008"));
                            return;
                        }
                        if (response.Count() == 1 && response[0] == 0)
                        {
                            Dispatcher.Invoke(new Action(() =>
                            {
                                ldWin.Hide();
                            }));
                            MessageBox.Show(LangHelper.GetEnum("MainWindow_000B"));
                            return;
                        }
                        if (response[1] == 0x86 || response[1] == 0xc1)
                        {
                            string str = ""; if (response[2] == 0x02)
                                str = LangHelper.GetEnum("Watch_0009");
                            else if (response[2] == 0x03)
                                str = LangHelper.GetEnum("Watch_000A");
                            else if (response[2] == 0x20)
                                str = LangHelper.GetEnum("Watch_000B");
                            else if (response[2] == 0x21)
                                str = LangHelper.GetEnum("Watch_000C");
                            else if (response[2] == 0x22)
                                str = LangHelper.GetEnum("Watch_000D");
                        }
                        else
                        {
                            if (currentParam.intFormat == 1)
                            {
                                currentParam.strCurrentValue = Convert.ToString(response[4] << 8 | response[5], 16);
                                currentParam.strCurrentValue = "0X" + currentParam.strCurrentValue.ToUpper();
                            }
                            else if (currentParam.intFormat == 0)
                            {
                                if (currentParam.intSigned == 1)
                                {
                                    int data = 0;
                                    short va = 0;
                                    data = response[4] << 8 | response[5];
                                    try
                                    {
                                        va = Convert.ToInt16(data);
                                    }
                                    catch
                                    {
                                        va = Convert.ToInt16(data - 65536);
                                    }
                                    n = Convert.ToDouble(va);
                                }
                                else
                                {
                                    n = Convert.ToDouble(response[4] << 8 | response[5]);
                                }
                                currentParam.strCurrentValue = Convert.ToString(n);
                                currentParam.strCurrentValue = strResolution(currentParam.strCurrentValue, currentParam.intResolution);
                            }
                            dt.Rows[i][1] = currentParam.strCurrentValue;
                            dt.Rows[i][4] = currentParam.strCurrentValue;
                        }

                    }

                }
            }
            Dispatcher.Invoke(new Action(() =>
            {
                ldWin.Hide();
            }));
            MessageBox.Show(LangHelper.GetEnum("Watch_0011"));
        }

        /// <summary>
        /// Depth-first search of the visual tree returning the first descendant of type T; each
        /// child is searched through before its next sibling is tried, and null comes back when
        /// none is found.
        /// </summary>
        public static T GetVisualChild<T>(System.Windows.Media.Visual parent) where T : System.Windows.Media.Visual
        {
            T child = default(T);

            int numVisuals = System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < numVisuals; i++)
            {
                System.Windows.Media.Visual v = (System.Windows.Media.Visual)System.Windows.Media.VisualTreeHelper.GetChild(parent, i);
                child = v as T;
                if (child == null)
                {
                    child = GetVisualChild<T>(v);
                }
                if (child != null)
                {
                    break;
                }
            }
            return child;
        }

        /// <summary>
        /// Opens the search dialog; a cancelled dialog does nothing, and empty input reaches
        /// GotoRow as '' and ends in the not-found message.
        /// </summary>
        public void SearchFunCode()
        {
            SearchWin request = new SearchWin();
            bool? dialogresult = request.ShowDialog();
            if (dialogresult ?? false)            //ShowDialog直接返回bool?类型数据
            {
                string targetFunCode = "";
                if (request.UserInput != "")
                    targetFunCode = request.UserInput.ToUpper();         //将用户输入返回到父窗口
                GotoRow(targetFunCode);
                return;
            }
        }
        /// <summary>
        /// 根据用户输入的关键词跳转到表格对应的行
        /// </summary>
        /// <param name="funCode">功能码</param>
        public void GotoRow(string funCode)
        {
            string targetFunCode = "";
            targetFunCode = funCode;
            // 'A1-05' becomes 'A1.05'; input without a '.' goes straight to the not-found message.
            if (targetFunCode.Contains("-"))
            {
                targetFunCode = targetFunCode.Replace("-", ".");          //格式转换
            }
            if (targetFunCode.Contains("."))
            {
                string[] strSplit = targetFunCode.Split(new char[] { '.' });
                foreach (Node item in treeView.Items)
                {
                    // Takes the first top-level node whose name contains the code's first letter,
                    // then expands it.
                    if (item.Name.Contains(strSplit[0].Substring(0, 1)))
                    {
                        TreeViewItem container = (TreeViewItem)treeView.ItemContainerGenerator.ContainerFromItem(item);
                        container.ExpandSubtree();
                        int nWin = 0;
                        // The second character must be a digit, or int.Parse throws
                        // FormatException.
                        nWin = int.Parse(strSplit[0].Substring(1, 1));
                        foreach (Node item1 in container.Items)
                        {
                            if (item1.Name.Contains(strSplit[0]))
                            {
                                TreeViewItem container1 = (TreeViewItem)container.ItemContainerGenerator.ContainerFromItem(item1);
                                // Selecting the subgroup raises treeView_SelectedItemChanged,
                                // which starts its own ShowFun task; this direct call rebuilds the
                                // table on this thread so the search below sees the new rows.
                                container1.IsSelected = true;
                                ShowFun();
                            }
                        }
                        break;
                    }
                }
                for (int i = 0; i < dt.Rows.Count; i++)                                 //查看表格行数
                {
                    if (dt.Rows[i][0].ToString() == targetFunCode)                      //col0即功能码列
                    {
                        // Selection and scrolling are queued on the dispatcher, so they run after
                        // the current handler returns.
                        dtView.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                            new Action(delegate
                            {
                                //选中行
                                dtView.SelectedIndex = i;
                                dtView.UpdateLayout();
                                //滚动到指定行
                                dtView.ScrollIntoView(dtView.SelectedItem, null);
                            })
                            );
                        return;
                    }

                }
            }
            // Reached when the code has no '.' or no row in the table has exactly that code.
            HandyControl.Data.GrowlInfo info = new HandyControl.Data.GrowlInfo();
            info.WaitTime = 1;
            info.Token = "MwMsg";
            info.Message = LangHelper.GetEnum("Watch_0022");
            HandyControl.Controls.Growl.Warning(info);
        }
    }
}
