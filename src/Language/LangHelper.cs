/*
 * Holds a process-wide table of UI texts that maps fixed keys to display strings, so the user
 * interface can switch language at run time. SetEnum clears the one shared dictionary and refills
 * it: flag 1 loads Chinese texts and flag 2 loads English texts under the same 85 keys. GetEnum
 * then looks a key up in whichever set was loaded last. Every lookup returns null until SetEnum
 * has run with 1 or 2. Because the table is shared, every later GetEnum call sees the texts of the
 * most recent SetEnum call.
 */
using System.Collections.Generic;

namespace VelleRex.Language
{
    /// <summary>
    /// Static class with no instance state: callers share the single dictionary below and cannot
    /// hold per-window language settings.
    /// </summary>
    public static class LangHelper
    {
        /// <summary>
        /// The one store for all texts. It is created empty at type initialization and is only ever
        /// changed by SetEnum, which replaces its whole content.
        /// </summary>
        private static Dictionary<string, string> dicEnum =
         new Dictionary<string, string>();

        /// <summary>
        /// Replaces the whole text table with one language: 1 selects the Chinese set and 2 the
        /// English set. Any other value still clears the table and adds nothing, so afterwards
        /// GetEnum returns null for every key.
        /// </summary>
        public static void SetEnum(int iflag)
        {
            // Clearing first is required because Dictionary.Add throws ArgumentException on a key
            // that is already present. Without it, a second call such as SetEnum(1) followed by
            // SetEnum(2) would fail on the first Add. Between this Clear and the last Add, the
            // table is empty or only partly filled.
            dicEnum.Clear();
            // Each branch adds the same key set. The keys in one branch must stay distinct, or Add
            // throws partway through and leaves a partial table.
            if (iflag == 1)
            {
                // Keys are grouped by prefix (MainWindow, Watch, Scope, CurveTab, CommunicateWin,
                // Modbus). Lookups compare keys ordinally and case-sensitively, so a caller must
                // pass the exact spelling, including the hex-style suffix such as 000A.
                dicEnum.Add("MainWindow_0001", "示波器");
                dicEnum.Add("MainWindow_0002", "参数读写");
                dicEnum.Add("MainWindow_0003", "         确定要退出？");
                dicEnum.Add("MainWindow_0004", " 询问");
                dicEnum.Add("MainWindow_0005", "Ch1前后项差");
                dicEnum.Add("MainWindow_0006", "Ch2前后项差");
                dicEnum.Add("MainWindow_0007", "Ch3前后项差");
                dicEnum.Add("MainWindow_0008", "Ch4前后项差");
                dicEnum.Add("MainWindow_0009", "采集数据");
                dicEnum.Add("MainWindow_000A", "串口已连接");
                dicEnum.Add("MainWindow_000B", "串口未连接");
                dicEnum.Add("MainWindow_000C", "串口已连接，正在通讯");
                dicEnum.Add("MainWindow_000D", "串口异常，未连接");
                dicEnum.Add("MainWindow_000E", "连接上位机");
                dicEnum.Add("MainWindow_000F", "控制器无响应！");
                dicEnum.Add("MainWindow_0010", "请输入监控的地址！");
                dicEnum.Add("MainWindow_0011", "串口异常！");
                dicEnum.Add("MainWindow_0012", "文件可能已经被其他软件打开！请检查！");
                dicEnum.Add("MainWindow_0013", "加载的Excel不对！");
                dicEnum.Add("MainWindow_0014", "文件无效或文件已加密！");
                dicEnum.Add("MainWindow_0015", "数值超出范围！");
                dicEnum.Add("MainWindow_0016", "示波器数据");
                dicEnum.Add("MainWindow_0017", "停止采集");
                dicEnum.Add("MainWindow_0018", "全屏");
                dicEnum.Add("MainWindow_0019", "缩小");
                dicEnum.Add("MainWindow_001A", "连接键盘");
                dicEnum.Add("MainWindow_001B", "采集数据");
                // This value ends in a dash, and the English entry for the same key does too. The
                // text is stored exactly as written, with no trimming.
                dicEnum.Add("MainWindow_001C", "校验方式-");

                // After Watch_0019 the suffixes go on at Watch_0020, so keys such as Watch_001A
                // are not in the table and return null.
                dicEnum.Add("Watch_0000", "反转运行");
                dicEnum.Add("Watch_0001", "正转运行");
                dicEnum.Add("Watch_0002", "停止");
                dicEnum.Add("Watch_0003", "读取完成！");
                dicEnum.Add("Watch_0004", "文件保存完成！");
                dicEnum.Add("Watch_0005", "组");
                dicEnum.Add("Watch_0006", "串口未打开！");
                dicEnum.Add("Watch_0007", "输入数据格式不对！");
                dicEnum.Add("Watch_0008", "写入不成功，请检查控制器连接情况！");
                dicEnum.Add("Watch_0009", "写非法寄存器地址");
                dicEnum.Add("Watch_000A", "数据超出上下限");
                dicEnum.Add("Watch_000B", "参数不可修改");
                dicEnum.Add("Watch_000C", "运行时参数不可修改");
                dicEnum.Add("Watch_000D", "参数受密码保护");
                dicEnum.Add("Watch_000E", "故障");
                dicEnum.Add("Watch_000F", "数据输入超限！");
                dicEnum.Add("Watch_0010", "输入格式不正确！");
                dicEnum.Add("Watch_0011", "文件恢复完成！");
                dicEnum.Add("Watch_0012", "文件不匹配！");
                dicEnum.Add("Watch_0013", "记录");
                dicEnum.Add("Watch_0014", "停止记录");
                dicEnum.Add("Watch_0015", "监控");
                // Watch_0016 and Watch_0017 carry their own tab and carriage-return characters.
                // Whatever code shows them gets that layout as part of the text.
                dicEnum.Add("Watch_0016", "\t软件版本号与表格不一致:\r\t软件版本号：");
                dicEnum.Add("Watch_0017", "\r\t表格版本号：");
                dicEnum.Add("Watch_0018", "正在写入文件:");
                dicEnum.Add("Watch_0019", "正在读取:");
                dicEnum.Add("Watch_0020", "控制器参数");
                dicEnum.Add("Watch_0021", "正在加载功能码:");
                dicEnum.Add("Watch_0022", "输入错误");
                dicEnum.Add("Watch_0023", "控制器软件未实现此接口，请升级控制器软件");
                dicEnum.Add("Watch_0024", "已更改参数");
                dicEnum.Add("Watch_0025", "控制器参数");
                dicEnum.Add("Watch_0026", "请检查文件首行软件版本号与控制器软件版本号是否相符！");
                dicEnum.Add("Watch_0027", "软件版本号读取失败，请重试\r温馨提示：参数读取完成再保存参数");


                // Scope_0002 starts with a space in both languages, so it reads correctly only
                // when it follows other text.
                dicEnum.Add("Scope_0000", "无");
                dicEnum.Add("Scope_0001", "自定义");
                dicEnum.Add("Scope_0002", " 文件不存在！");
                dicEnum.Add("Scope_0003", "有符号");
                dicEnum.Add("Scope_0004", "隐藏");
                dicEnum.Add("Scope_0005", "显示");
                dicEnum.Add("Scope_0006", "请输入正确的地址");
                dicEnum.Add("Scope_0007", "无符号");
                dicEnum.Add("Scope_0008", "控制器");
                dicEnum.Add("Scope_0009", "通讯卡");
                dicEnum.Add("Scope_000A", "PG卡");

                dicEnum.Add("CurveTab_0000", "运算");

                // Two pairs of keys hold identical texts: MainWindow_0009 and MainWindow_001B, and
                // Watch_0020 and Watch_0025 in the Chinese set. The keys stay separate, so a
                // change to one text does not change the other.
                dicEnum.Add("CommunicateWin_0000", "搜索串口");
                dicEnum.Add("CommunicateWin_0001", "打开串口");
                dicEnum.Add("CommunicateWin_0002", "关闭串口");
                dicEnum.Add("CommunicateWin_0003", "无法关闭串口，请检测此串口是否有效或被其他占用");
                dicEnum.Add("CommunicateWin_0004", "请在通讯设置页面选择串口！");
                dicEnum.Add("CommunicateWin_0005", "无可用串口，无法打开！\n确认串口线连接状态！");
                dicEnum.Add("CommunicateWin_0006", "串口打开成功！");
                dicEnum.Add("CommunicateWin_0007", "串口已关闭！");

                dicEnum.Add("Modbus_0000", "无法打开串口，请检测此串口是否有效或被其他占用");
                dicEnum.Add("Modbus_0001", "数组");
                dicEnum.Add("Modbus_0002", "出错");
            }
            else if (iflag == 2)
            {
                // English set for flag 2, with the same keys as the Chinese set above. Switching
                // language swaps the texts without any change to the keys callers use.
                dicEnum.Add("MainWindow_0001", "Scope");
                dicEnum.Add("MainWindow_0002", "Parameter setting");
                dicEnum.Add("MainWindow_0003", " Sure to exit?");
                dicEnum.Add("MainWindow_0004", " Request");
                dicEnum.Add("MainWindow_0005", "Ch1 front-to-back difference");
                dicEnum.Add("MainWindow_0006", "Ch2 front-to-back difference");
                dicEnum.Add("MainWindow_0007", "Ch3 front-to-back difference");
                dicEnum.Add("MainWindow_0008", "Ch4 front-to-back difference");
                dicEnum.Add("MainWindow_0009", "Collect data");
                dicEnum.Add("MainWindow_000A", "SerialPort connected");
                dicEnum.Add("MainWindow_000B", "SerialPort not connected");
                dicEnum.Add("MainWindow_000C", "SerialPort connected,communicating...");
                dicEnum.Add("MainWindow_000D", "SerialPort abnormal!");
                dicEnum.Add("MainWindow_000E", "Connect PC");
                dicEnum.Add("MainWindow_000F", "Inverter no responding");
                dicEnum.Add("MainWindow_0010", "Please enter the monitoring address!");
                dicEnum.Add("MainWindow_0011", "SerialPort abnormal!");
                dicEnum.Add("MainWindow_0012", "The file may be opened by other,please check!");
                dicEnum.Add("MainWindow_0013", "The loaded excel is wrong!");
                dicEnum.Add("MainWindow_0014", "The file is invalid or encrypted!");
                dicEnum.Add("MainWindow_0015", "Data exceeds limit.");
                dicEnum.Add("MainWindow_0016", "ScopeData");
                dicEnum.Add("MainWindow_0017", "Stop collect");
                dicEnum.Add("MainWindow_0018", "Full screen");
                dicEnum.Add("MainWindow_0019", "Shrink");
                dicEnum.Add("MainWindow_001A", "Connect key");
                dicEnum.Add("MainWindow_001B", "Collect data");
                // Like its Chinese counterpart, this value keeps its trailing dash exactly as
                // stored.
                dicEnum.Add("MainWindow_001C", "Parity-");

                dicEnum.Add("Watch_0000", "Reverse running");
                dicEnum.Add("Watch_0001", "Running");
                dicEnum.Add("Watch_0002", "Stop");
                dicEnum.Add("Watch_0003", "Read complete");
                dicEnum.Add("Watch_0004", "The file is saved.");
                dicEnum.Add("Watch_0005", " group");
                dicEnum.Add("Watch_0006", "SerialPort is not open");
                dicEnum.Add("Watch_0007", "Input data format is wrong");
                dicEnum.Add("Watch_0008", "Write not successful,check controller connection.");
                dicEnum.Add("Watch_0009", "Illegal register addr");
                dicEnum.Add("Watch_000A", "Input data out of limited");
                dicEnum.Add("Watch_000B", "Parameters cannot be modified");
                dicEnum.Add("Watch_000C", "Parameters cannot be modified while running");
                dicEnum.Add("Watch_000D", "Parameters are password protected");
                dicEnum.Add("Watch_000E", "Fault");
                dicEnum.Add("Watch_000F", "Data entry exceeds limit.");
                dicEnum.Add("Watch_0010", "Input format is wrong.");
                dicEnum.Add("Watch_0011", "File recovery complete.");
                dicEnum.Add("Watch_0012", "The files don't match.");
                dicEnum.Add("Watch_0013", "Record");
                dicEnum.Add("Watch_0014", "Stop record");
                dicEnum.Add("Watch_0015", "monitor");
                // Unlike the Chinese Watch_0016, this text does not begin with a tab. The layout
                // of the two languages therefore differs slightly when shown.
                dicEnum.Add("Watch_0016", "The software version number is inconsistent with the table version number:\r\tSoftware version number：");
                dicEnum.Add("Watch_0017", "\r\tTtable version number：");
                dicEnum.Add("Watch_0018", "Writing file:");
                dicEnum.Add("Watch_0019", "Reading:");
                dicEnum.Add("Watch_0020", "ControllerParam");
                dicEnum.Add("Watch_0021", "Loading:");
                dicEnum.Add("Watch_0022", "Input error");
                dicEnum.Add("Watch_0023", "The controller software has not implemented this interface. Please upgrade the controller software.");
                dicEnum.Add("Watch_0024", "Parameters_changed");
                dicEnum.Add("Watch_0025", "Controller_parameters");
                dicEnum.Add("Watch_0026", "Please check whether the software version code in the first line of the document matches that of the controller.");
                dicEnum.Add("Watch_0027", "The reading of the software version code failed. Please wait for the parameter reading to be completed before saving the parameters.");

                dicEnum.Add("Scope_0000", "None");
                dicEnum.Add("Scope_0001", "Customize");
                dicEnum.Add("Scope_0002", " file no exsit.");
                dicEnum.Add("Scope_0003", "Signed");
                dicEnum.Add("Scope_0004", "Hide");
                dicEnum.Add("Scope_0005", "Show");
                dicEnum.Add("Scope_0006", "Please enter correct address.");
                dicEnum.Add("Scope_0007", "Unsigned");
                dicEnum.Add("Scope_0008", "Controller");
                dicEnum.Add("Scope_0009", "Communication Card");
                dicEnum.Add("Scope_000A", "PG Card");
                dicEnum.Add("CurveTab_0000", "Operation");

                dicEnum.Add("CommunicateWin_0000", "Search serial port");
                dicEnum.Add("CommunicateWin_0001", "Open");
                dicEnum.Add("CommunicateWin_0002", "Close");
                dicEnum.Add("CommunicateWin_0003", "Unable to close serial port,please check!");
                dicEnum.Add("CommunicateWin_0004", "Please select serial port on the communication setting page.");
                dicEnum.Add("CommunicateWin_0005", "No serial port available,cannot open!\nConfirm the connection.");
                dicEnum.Add("CommunicateWin_0006", "Serial port opened successfully!");
                dicEnum.Add("CommunicateWin_0007", "Serial port is closed!");

                // Modbus_0000 and CommunicateWin_0003 report serial-port failures in different
                // wording, and each is reached only through its own key.
                dicEnum.Add("Modbus_0000", "Can't open serial port,please check!");
                dicEnum.Add("Modbus_0001", "array");
                dicEnum.Add("Modbus_0002", "error");

            }
        }

        /// <summary>
        /// Returns the text for strKey in the language last loaded by SetEnum. An unknown key, or
        /// any key when nothing is loaded, gives null, so callers that use the result directly must
        /// handle null. A null strKey makes ContainsKey throw ArgumentNullException.
        /// </summary>
        public static string GetEnum(string strKey)
        {
            // Looks the key up twice, once in ContainsKey and again in the indexer. Checking first
            // means a missing key gives null instead of the KeyNotFoundException the indexer alone
            // would throw.
            if (dicEnum.ContainsKey(strKey))
                return dicEnum[strKey];
            else
            {
                // Null here is the only signal that a key is missing. No fallback to the other
                // language is attempted.
                return null;
            }
        }
    }
}
