/*
 * Provides a WPF window where the user picks a serial port, baud rate, data format and Modbus
 * station, then opens or closes a Modbus RTU link through the shared modbusRTU object.
 * Window_Loaded reads the saved choices from Config.ini and scans for ports. It then applies those
 * choices to the combo boxes. Opening or closing updates bRTUOpen, locks or unlocks the settings,
 * and raises OnComCallback with 1 after an open and 2 after a close. A successful open, the X
 * button and the Exit button hide the window instead of closing it, so the same instance and its
 * port state stay in use.
 */
namespace VelleRex.Communicate
{
    using HandyControl.Data;
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Windows;
    using System.Xml.Linq;

    public partial class CommunicateWin : Window
    {
        /// <summary>
        /// Every open and close goes through this one object. SetCRC and the station logic write
        /// their settings into it.
        /// </summary>
        public Modbus modbusRTU = new Modbus();
        /// <summary>
        /// Serves as the ItemsSource of ComCoboBox and is refilled in place by InitCom. It is a
        /// plain List with no change notifications, so InitCom calls Items.Refresh after refilling
        /// it.
        /// </summary>
        private IList<customer> comList = new List<customer>();
        /// <summary>
        /// Decides whether OpenBtn opens or closes the port. ComClose and both close paths clear
        /// it.
        /// </summary>
        public bool bRTUOpen = false;
        /// <summary>
        /// Called after a successful close with level 2. It must be assigned before the user closes
        /// the port, or that call throws NullReferenceException.
        /// </summary>
        public MainWindow.dShowMsg ShowMsg;
        private string[] ports;
        public string strCodePath;
        /// <summary>
        /// ReadIni fills these from Config.ini. nPort, nBaud and nIndex are combo box positions,
        /// not baud or port values, and nState is the station number.
        /// </summary>
        private short nPort;
        private short nBaud;
        private short nIndex;
        private short nState;
        private short nModel;

        /// <summary>
        /// Raised with 1 after an open and 2 after a close. It needs a subscriber, because it is
        /// invoked without a null check.
        /// </summary>
        public delegate void ComCallback(int iType);
        public event ComCallback OnComCallback;
        public CommunicateWin()
        {
            InitializeComponent();
        }

        public void SetCRC(ushort crc)
        {
            modbusRTU.nCRC = crc;
        }

        /// <summary>
        /// ReadIni must run before InitCom, because InitCom selects the port at position nPort. For
        /// example, nBaudIndex=1 in the file selects "9600" below.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ReadIni();
            InitCom();
            IList<customer> c1 = new List<customer>();
            c1.Add(new customer() { BaudRate = "4800" });
            c1.Add(new customer() { BaudRate = "9600" });
            c1.Add(new customer() { BaudRate = "19200" });
            c1.Add(new customer() { BaudRate = "38400" });
            c1.Add(new customer() { BaudRate = "57600" });
            c1.Add(new customer() { BaudRate = "115200" });
            RateCoboBox.ItemsSource = c1;
            RateCoboBox.DisplayMemberPath = "BaudRate";
            RateCoboBox.SelectedValuePath = "BaudRate";
            RateCoboBox.SelectedIndex = nBaud;
            IList<customer> c3 = new List<customer>();
            c3.Add(new customer() { Station = "1" });
            c3.Add(new customer() { Station = "2" });
            c3.Add(new customer() { Station = "3" });
            c3.Add(new customer() { Station = "4" });
            c3.Add(new customer() { Station = "5" });
            // Each format splits on '-': position 1 is data bits, 2 is stop bits, 3 is the parity
            // letter. For example, "1-8-1-E" gives Dbits "8", Sbits "1" and Parity "E".
            IList<customer> c2 = new List<customer>();
            c2.Add(new customer() { DataFormat = "1-8-2-N" });
            c2.Add(new customer() { DataFormat = "1-8-1-E" });
            c2.Add(new customer() { DataFormat = "1-8-1-O" });
            ParityCoboBox.ItemsSource = c2;
            ParityCoboBox.DisplayMemberPath = "DataFormat";
            ParityCoboBox.SelectedValuePath = "DataFormat";
            ParityCoboBox.SelectedIndex = nIndex;
            txtStation.Text = nState.ToString();
            // The stored station is pushed to modbusRTU at load. A negative nState makes
            // Convert.ToUInt16 throw OverflowException.
            modbusRTU.nStation = Convert.ToUInt16(nState);
        }
        /// <summary>
        /// Reads the same five values as ReadIni, but from the Modbus element of Config.xml. A
        /// missing element yields null, and the following .Value access throws.
        /// </summary>
        private void ReadXml()
        {
            string strPath = System.Environment.CurrentDirectory + "\\Config.xml";
            XDocument xDoc = XDocument.Load(strPath);
            XElement xRoot = xDoc.Root;
            XElement xModbus = xRoot.Element("Modbus");
            XElement xUIPort = xModbus.Element("nPortIndex");
            nPort = System.Convert.ToInt16(xUIPort.Value);
            XElement xnBaud = xModbus.Element("nBaudIndex");
            nBaud = System.Convert.ToInt16(xnBaud.Value);
            XElement xnIndex = xModbus.Element("nIndex");
            nIndex = System.Convert.ToInt16(xnIndex.Value);
            XElement xState = xModbus.Element("nState");
            nState = System.Convert.ToInt16(xState.Value);
            XElement xnModel = xModbus.Element("nModel");
            nModel = System.Convert.ToInt16(xnModel.Value);
        }

        public void LoadFile(string str)
        {
            strCodePath = str;
        }

        public string GetFilePath()
        {
            return strCodePath;
        }

        /// <summary>
        /// The file is resolved against the current working directory, which can differ from the
        /// executable's folder.
        /// </summary>
        private void ReadIni()
        {
            string strPath = System.Environment.CurrentDirectory;
            StringBuilder temp = new StringBuilder(200);
            string def = "";
            strPath = strPath + "\\Config.ini";

            // A missing MODBUS key reads as "0", the station as "1". A key that holds non-numeric
            // text makes Convert.ToInt16 throw FormatException. The same StringBuilder is reused for
            // each read and holds only the latest value.
            GetPrivateProfileString("MODBUS", "nPortIndex", "0", temp, 100, strPath);
            nPort = System.Convert.ToInt16(temp.ToString());
            GetPrivateProfileString("MODBUS", "nBaudIndex", "0", temp, 100, strPath);
            nBaud = System.Convert.ToInt16(temp.ToString());
            GetPrivateProfileString("MODBUS", "nIndex", "0", temp, 100, strPath);
            nIndex = System.Convert.ToInt16(temp.ToString());
            GetPrivateProfileString("MODBUS", "nState", "1", temp, 100, strPath);
            nState = System.Convert.ToInt16(temp.ToString());
            GetPrivateProfileString("MODBUS", "nModel", "0", temp, 100, strPath);
            nModel = System.Convert.ToInt16(temp.ToString());

            // strCodePath keeps its previous value unless path1 names a file that exists.
            GetPrivateProfileString("PATH", "path1", def, temp, 200, strPath);
            string filePath = temp.ToString();
            if (System.IO.File.Exists(filePath))
            {
                strCodePath = filePath; 
            }
        }

        /// <summary>
        /// Writes the three combo positions and the raw station text into Config.xml, saving over
        /// the loaded document. nModel is not written.
        /// </summary>
        private void WriteXml()
        {
            string strPath = System.Environment.CurrentDirectory + "\\Config.xml";
            XDocument xDoc = XDocument.Load(strPath);
            XElement xRoot = xDoc.Root;
            XElement xModbus = xRoot.Element("Modbus");
            XElement xUIPort = xModbus.Element("nPortIndex");
            xUIPort.SetValue(Convert.ToString(ComCoboBox.SelectedIndex));
            XElement xnBaud = xModbus.Element("nBaudIndex");
            xnBaud.SetValue(Convert.ToString(RateCoboBox.SelectedIndex));
            XElement xnIndex = xModbus.Element("nIndex");
            xnIndex.SetValue(Convert.ToString(ParityCoboBox.SelectedIndex));
            XElement xState = xModbus.Element("nState");
            xState.SetValue(txtStation.Text);
            xDoc.Save(strPath);
        }
        /// <summary>
        /// Values are saved as combo positions and the station text. Station text that is not a
        /// number is not saved, so ReadIni can read the file on the next load.
        /// </summary>
        private void WriteIni()
        {
            string strPath = System.Environment.CurrentDirectory;
            strPath = strPath + "\\Config.ini";
            string str = "0";

            // SelectedIndex is -1 when nothing is selected, and -1 is saved. On the next load that
            // leaves the port box with no selection.
            str = Convert.ToString(ComCoboBox.SelectedIndex);//nPort
            WritePrivateProfileString("MODBUS", "nPortIndex", str, strPath);
            str = Convert.ToString(RateCoboBox.SelectedIndex);//nBaud
            WritePrivateProfileString("MODBUS", "nBaudIndex", str, strPath);
            str = Convert.ToString(ParityCoboBox.SelectedIndex);//nIndex
            WritePrivateProfileString("MODBUS", "nIndex", str, strPath);
            str = txtStation.Text;//nState
            ushort nStation;
            if (ushort.TryParse(str, out nStation))
                WritePrivateProfileString("MODBUS", "nState", str, strPath);
        }

        /// <summary>
        /// Standard kernel32 profile API. Writing creates the file and section when they are
        /// absent.
        /// </summary>
        [DllImport("kernel32")]
        private static extern int WritePrivateProfileString(string section, string key, string val, string filePath);

        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        /// <summary>
        /// Saves settings and hides the window. An open port stays open.
        /// </summary>
        private void X_Click(object sender, RoutedEventArgs e)
        {
            WriteIni();
            this.Hide();
        }
        /// <summary>
        /// Closes the port and resets the controls without raising OnComCallback or calling
        /// ShowMsg, unlike the close branch of OpenBtn_Click.
        /// </summary>
        public void ComClose()
        {
            modbusRTU.ClosePort();
            OpenBtn.Content = VelleRex.Language.LangHelper.GetEnum("CommunicateWin_0001");
            ComCoboBox.IsEnabled = true;
            RateCoboBox.IsEnabled = true;
            ParityCoboBox.IsEnabled = true;
            bRTUOpen = false;
        }
        private void OpenBtn_Click(object sender, RoutedEventArgs e)
        {
            if (ComCoboBox.SelectedValue == null)
            {
                HandyControl.Controls.MessageBox.Show(VelleRex.Language.LangHelper.GetEnum("CommunicateWin_0005"), null);
                // Removes items from the end so the remaining indexes do not shift during the
                // loop.
                for (int i = comList.Count - 1; i >= 0; i--)
                    comList.RemoveAt(i);
                ComCoboBox.SelectedValue = "";
            }
            else
            {
                if (!bRTUOpen)//开起
                {
                    string str = ParityCoboBox.SelectedValue.ToString();
                    string[] sArray = str.Split('-');
                    string Parity = "";
                    string Dbits = sArray[1];
                    string Sbits = sArray[2];
                    Parity = sArray[3];
                    // The letter becomes "0", "1" or "2" for OpenPort, so "E" becomes "1". Any
                    // other letter passes through unchanged.
                    if(Parity == "N")
                        Parity = "0";
                    else if(Parity == "E")
                        Parity = "1";
                    else if(Parity == "O")
                        Parity = "2";
                    ushort nStation;
                    // Station text that is not a number keeps the station already set in
                    // modbusRTU.
                    if (ushort.TryParse(txtStation.Text, out nStation))
                        modbusRTU.nStation = nStation;

                   // On failure the port list is emptied and the method returns before any state
                   // changes, so bRTUOpen stays false and nothing is saved.
                   if(modbusRTU.OpenPort(ComCoboBox.SelectedValue.ToString(), RateCoboBox.SelectedValue.ToString(),
                       Parity, Dbits, Sbits) == false)
                    {
                        for (int i = comList.Count - 1; i >= 0; i--)
                            comList.RemoveAt(i);
                        ComCoboBox.SelectedValue = "";
                        return;
                    }

                    OpenBtn.Content = VelleRex.Language.LangHelper.GetEnum("CommunicateWin_0002");
                    bRTUOpen = true;                   
                    // The owner is notified before the settings are locked and saved.
                    OnComCallback(1);//接受回调消息
                    //按扭状态改变
                    ComCoboBox.IsEnabled = false;
                    RateCoboBox.IsEnabled = false;
                    ParityCoboBox.IsEnabled = false;
                    //保存配置文件
                    WriteIni();
                    GrowlInfo growlInfo = new GrowlInfo() { WaitTime = 1, Token = "MwMsg", Message = VelleRex.Language.LangHelper.GetEnum("CommunicateWin_0006") };
                    HandyControl.Controls.Growl.Success(growlInfo);
                    OnHide(1);
                }
                else//关闭
                {
                    // When ClosePort throws, the UI is still unlocked, the flag cleared and the
                    // main window told, as after a close with no exception.
                    try
                    {
                        modbusRTU.ClosePort();
                        OpenBtn.Content = VelleRex.Language.LangHelper.GetEnum("CommunicateWin_0001");
                        bRTUOpen = false;
                        ComCoboBox.IsEnabled = true;
                        RateCoboBox.IsEnabled = true;
                        ParityCoboBox.IsEnabled = true;
                        //发送日志信息
                        ShowMsg(VelleRex.Language.LangHelper.GetEnum("CommunicateWin_0007"), 2);
                        OnHide(2);
                    }
                    catch
                    {
                        HandyControl.Controls.MessageBox.Show(VelleRex.Language.LangHelper.GetEnum("CommunicateWin_0003"), null);
                        bRTUOpen = false;
                        ComCoboBox.IsEnabled = true;
                        RateCoboBox.IsEnabled = true;
                        ParityCoboBox.IsEnabled = true;
                        OnComCallback(2);
                        return;
                    }
                    // Reached only when no exception occurred. The catch raises 2 itself before
                    // returning, so each close notifies exactly once.
                    OnComCallback(2);//接受回调消息
                }
            }
        }
        /// <summary>
        /// Rescans the ports. The selection returns to the saved position nPort.
        /// </summary>
        private void SearchBtn_Click(object sender, RoutedEventArgs e)
        {
            InitCom();
        }
     
        /// <summary>
        /// Opens the port from the current selections without prompts. It returns false only when
        /// no port, or an empty port, is selected, and returns true whether or not OpenPort
        /// succeeded.
        /// </summary>
        public bool OpenFun(bool bflag)
        {
            string str = ParityCoboBox.SelectedValue.ToString();

            // A null selection returns false silently, while an empty selection also shows a
            // message.
            if (ComCoboBox.SelectedValue == null)
                return false;

            if (ComCoboBox.SelectedValue.ToString() == "")
            {
                HandyControl.Controls.MessageBox.Show(VelleRex.Language.LangHelper.GetEnum("CommunicateWin_0004"), null);
                return false;
            }

            string[] sArray = str.Split('-');
            string Parity;
            string Dbits = sArray[1];
            string Sbits = sArray[2];
            Parity = sArray[3];
            if (Parity == "N")
                Parity = "0";
            else if (Parity == "E")
                Parity = "1";
            else if (Parity == "O")
                Parity = "2";
            string b = "";
            if (bflag)
            {
                b = RateCoboBox.SelectedValue.ToString();
                if (modbusRTU.OpenPort(ComCoboBox.SelectedValue.ToString(), b, Parity,Dbits,Sbits) == true)
                {
                    OpenBtn.Content = VelleRex.Language.LangHelper.GetEnum("CommunicateWin_0002");
                    bRTUOpen = true;
                }
            }
            else
            {
                if (!bflag)
                {
                    b = "19200";
                    if (modbusRTU.OpenPort(ComCoboBox.SelectedValue.ToString(), b, Parity,Dbits,Sbits))
                    {
                        OpenBtn.Content = VelleRex.Language.LangHelper.GetEnum("CommunicateWin_0001");
                        bRTUOpen = false;
                    }
                    else
                        bRTUOpen = false;
                }
            }
            return true;
        }
        private void InitCom()
        {
            // The list is cleared first, so a rescan never keeps ports that have disappeared.
            comList.Clear();
            ports = modbusRTU.GetPorts();     
            ComCoboBox.SelectedValue = "";
            if (ports.Length != 0)
            {
                for (int i = 0; i < ports.Length; i++)
                {
                    comList.Add(new customer() { com = ports[i] });
                }                
                ComCoboBox.ItemsSource = comList;
                ComCoboBox.DisplayMemberPath = "com";
                ComCoboBox.SelectedValuePath = "com";
                // With a single port, position 0 is forced. For example, a saved nPortIndex of 2
                // with one port found selects that port.
                if (ports.Length == 1)
                    nPort = 0;
                ComCoboBox.SelectedIndex = nPort;
                ComCoboBox.Items.Refresh();
               
            }
            else
            {//没有通讯端口
                // With no ports the list stays empty, and the earlier ItemsSource binding is left
                // as it was.
                comList.Clear();
            }
        }

        /// <summary>
        /// Resets only the controls. It leaves bRTUOpen and the port untouched.
        /// </summary>
        public void ComReset()
        {
            //按扭状态改变
            ComCoboBox.IsEnabled = true;
            RateCoboBox.IsEnabled = true;
            ParityCoboBox.IsEnabled = true;
            OpenBtn.Content = VelleRex.Language.LangHelper.GetEnum("CommunicateWin_0001");
        }

        /// <summary>
        /// Types 1, 3 and 5 hide the window, while 2 and 4 leave it shown.
        /// </summary>
        private void OnHide(int itype)
        {
            switch (itype)
            {
                case 1://通讯页面：“连接”操作成功，通讯页面自动关闭
                    this.Hide();
                    break;
                case 2://通讯页面：“中断连接”
                    break;
                case 3:
                    this.Hide();
                    break;
                case 4:
                    break;
                case 5:
                    this.Hide();
                    break;
            }
        }

        /// <summary>
        /// Hides without calling WriteIni, unlike the X button.
        /// </summary>
        private void ExitBtn_Click(object sender, RoutedEventArgs e)
        {
            OnHide(3);
        }
    }

    #region "COM Helper"

    /// <summary>
    /// One row type serves every combo box. Each instance fills only the property that the box
    /// names in DisplayMemberPath and SelectedValuePath.
    /// </summary>
    public class customer
    {
        public string com { get; set; }	
        public string BaudRate { get; set; }
        public string Parity { get; set; }
        public string ParityValue { get; set; }
        public string Dbits { get; set; }
        public string Sbits { get; set; }
        public string Station { get; set; }
        public string DataFormat { get; set; }
    }

    #endregion
}
