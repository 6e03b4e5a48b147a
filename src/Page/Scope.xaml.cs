/*
 * Configures the four channels of the curve1 display. Each channel takes its address from one of
 * three lists, chosen by its type box: the ch list built by ReadUGroup or ReadTxt, or the fixed CM
 * and PG lists from ChTypeInit. A channel can also use a typed hex address, and each one carries a
 * coefficient, offset, condition value and sign flag. Selection, focus, Enter and button handlers
 * keep the shared Addr, CMAddr, PGAddr, ChType, Index and Resolution arrays in step, and they
 * report values to the host through OnScopeCallback as numeric type codes. ReadIni, ReadCoffIni
 * and WriteIni load and save the same keys in Config.ini, and ChTypeInit must fill the CM and PG
 * lists before SetChType restores the saved positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Threading;
using System.Runtime.InteropServices;
using System.IO;
using VelleRex.Language;
using Microsoft.Win32;
using HandyControl.Data;

namespace VelleRex.Page
{
    /// <summary>
    /// scope.xaml 的交互逻辑
    /// </summary>
    public partial class Scope : UserControl
    {
        /// <summary>
        /// Writes one key of an INI section. WriteIni uses it to store every channel setting in
        /// Config.ini under the current working directory, under the same sections and keys that
        /// ReadIni and ReadCoffIni read back.
        /// </summary>
        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
        /// <summary>
        /// Reads one key into the caller's StringBuilder and copies the default when the key or
        /// file is absent. Every call here passes a size of 100, so the buffer holds at most 99
        /// characters and a longer stored value comes back truncated.
        /// </summary>
        [DllImport("kernel32")]
        private static extern long GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);
        Thread thrRead;
        /// <summary>
        /// Host callback signature: type selects the kind of report, iflag carries a channel or
        /// slot number, and dval carries the value. Every call in this class ignores the returned
        /// bool.
        /// </summary>
        public delegate bool SCOPECallback(int type, int iflag = 0, double dval = 0);
        /// <summary>
        /// Stays null until the host subscribes. Only chCondition_SelectionChanged tests it for
        /// null before calling. The other callers invoke it directly, and the calls that sit inside
        /// try blocks turn a missing handler into the Watch_0007 message instead of an unhandled
        /// exception.
        /// </summary>
        public event SCOPECallback OnScopeCallback = null;
        // 地址字典
        Dictionary<int, string> dicAddr = new Dictionary<int, string>();
        // 比例字典
        Dictionary<int, string> dicRec = new Dictionary<int, string>();
        // 符号字典
        Dictionary<int, string> dicSign = new Dictionary<int, string>();
        /// <summary>
        /// Holds the 16-bit address of each channel for the ch list source (ChType 0); the typed
        /// address box also writes it. getAddrFun parses list addresses with Convert.ToUInt16, so
        /// an entry above 0xFFFF cannot be stored here.
        /// </summary>
        public UInt16[] Addr = new UInt16[4];
        /// <summary>
        /// Holds the address of each channel for the CM source (ChType 1). It is 32 bits wide: a CM
        /// list pick stores the list position minus 2, and a typed address is parsed without
        /// truncation.
        /// </summary>
        public UInt32[] CMAddr = new UInt32[4];
        /// <summary>
        /// Holds the address of each channel for the PG source (ChType 2). It is either the list
        /// position minus 2 or a typed hex value cast down to 16 bits.
        /// </summary>
        public UInt16[] PGAddr = new UInt16[4];
        /// <summary>
        /// Records the active source of each channel: 0 for the ch list, 1 for CM, 2 for PG, and -1
        /// while the chosen list sits on its first entry. WriteIni uses it to choose which address
        /// array to save as the custom address.
        /// </summary>
        public int[] ChType = new int[4];
        /// <summary>
        /// Holds the custom address text of each channel. It is read from the CUSTOMADDR section
        /// (default 0x0000) and rebuilt as "0x" plus lowercase hex when an address box is
        /// committed. The selection handlers drop its first two characters before parsing it as
        /// hex.
        /// </summary>
        string[] customAddr = new string[4];
        /// <summary>
        /// Holds the scale of each channel: the dicRec value of the selected ch list entry, or 1
        /// once a typed address has been committed through the Enter or LostFocus handler.
        /// </summary>
        public double[] Resolution = new double[4];
        /// <summary>
        /// Set to 1 when the channel's sign checkbox is checked and 0 otherwise. chkBox1_Click,
        /// getAddrFun and the address commit handlers keep it in step with the box.
        /// </summary>
        public int[] Sign = new int[4];
        /// <summary>
        /// Holds the selected position in each ch list. ReadIni loads it from the PARAM section,
        /// and ReadTxt and SetChType reapply it after the lists are rebuilt. A saved position only
        /// picks the same entry while the list content and its order are unchanged.
        /// </summary>
        int[] Index = new int[4];
        /// <summary>
        /// Holds the selected position in each CM list. The CM selection handlers record it before
        /// doing anything else, and WriteIni saves the box position under PARAMCM.
        /// </summary>
        public int[] IndexCM = new int[4];
        /// <summary>
        /// Holds the selected position in each PG list. The PG selection handlers record it, and
        /// WriteIni saves the box position under PARAMPG.
        /// </summary>
        public int[] IndexPG = new int[4];
        /// <summary>
        /// Holds the type box position of each channel. ChType_SelectionChanged stores the plain
        /// position here without the -1 override it may write into ChType. SetChType can then copy
        /// it back into ChType after the list reselections have overwritten ChType.
        /// </summary>
        int[] IndexType = new int[4];
        string strOldFileName = "";
        /// <summary>
        /// Set to 1 while btRelat1 shows "+", linking channels 1 and 2. The selection handlers of
        /// both channels reset it to 0, together with the button label, whenever either channel
        /// picks its first entry.
        /// </summary>
        public int iRelat1 = 0;
        /// <summary>
        /// Set to 1 while btRelat2 shows "+", linking channels 3 and 4. The handlers of channels 3
        /// and 4 reset it to 0 when either picks its first entry.
        /// </summary>
        public int iRelat2 = 0;
        /// <summary>
        /// Holds the last coefficient text of channel 1 that was sent successfully (initially "1";
        /// InitFun also refreshes it). ch1Addr_LostFocus puts it back when the box holds text that
        /// does not parse. Coff2str to Coff4str do the same for channels 2 to 4.
        /// </summary>
        string Coff1str = "1";
        string Coff2str = "1";
        string Coff3str = "1";
        string Coff4str = "1";

        /// <summary>
        /// Set to true by every channel list selection change and by SetComboBox. Nothing in this
        /// class sets it back to false.
        /// </summary>
        public bool bAddrChange = false;
        /// <summary>
        /// Selects the language for ChTypeInit: 2 picks the English CM and PG lists, and any other
        /// value picks the Chinese ones.
        /// </summary>
        public int iLang = 1;
        /// <summary>
        /// Maps addresses to tooltip texts. ch1Addr_LostFocus looks up Addr[0] here, and only when
        /// channel 1 uses the ch list source.
        /// </summary>
        public System.Collections.Generic.Dictionary<int, string> NoteTable = new System.Collections.Generic.Dictionary<int, string>();

        /// <summary>
        /// ReadIni runs after InitializeComponent because it writes into the generated controls. No
        /// host handler is attached yet, so the condition position it restores only toggles value
        /// box visibility in chCondition_SelectionChanged, which skips the callback while the event
        /// is null.
        /// </summary>
        public Scope()
        {
            InitializeComponent();
            curve1.indexTag = 1;
            ReadIni();
        }

        // 默认影响系数及偏移量
        public void InitFun()
        {
            // Pushes every channel setting to the host in one pass. Type 9 with flags 0 to 7
            // carries the coefficient (even flag) and the offset (odd flag) of channel flag/2 + 1.
            // Type 10 then carries the four condition positions, and SetCondition sends each value
            // box. The first unparsable text jumps to the catch: an unparsable ch2Offset means
            // flags 0 to 2 were sent, while flag 3 onwards and the Coff*str snapshot below are
            // skipped.
            try
            {
                OnScopeCallback(9, 0, Convert.ToDouble(ch1Coff.Text));
                OnScopeCallback(9, 1, Convert.ToDouble(ch1Offset.Text));
                OnScopeCallback(9, 2, Convert.ToDouble(ch2Coff.Text));
                OnScopeCallback(9, 3, Convert.ToDouble(ch2Offset.Text));
                OnScopeCallback(9, 4, Convert.ToDouble(ch3Coff.Text));
                OnScopeCallback(9, 5, Convert.ToDouble(ch3Offset.Text));
                OnScopeCallback(9, 6, Convert.ToDouble(ch4Coff.Text));
                OnScopeCallback(9, 7, Convert.ToDouble(ch4Offset.Text));

                OnScopeCallback(10, 0, ch1Condition.SelectedIndex);
                OnScopeCallback(10, 1, ch2Condition.SelectedIndex);
                OnScopeCallback(10, 2, ch3Condition.SelectedIndex);
                OnScopeCallback(10, 3, ch4Condition.SelectedIndex);
                // Each SetCondition call sends its value box as type 9 with flag 8 to 11 and
                // repeats the type 15 report for that channel, as described at SetCondition.
                SetCondition(1);
                SetCondition(2);
                SetCondition(3);
                SetCondition(4);
                // 横纵坐标缩放比例保存
                Coff1str = ch1Coff.Text;
                // These snapshots are what ch1Addr_LostFocus and its siblings restore when later
                // input fails to parse. They are only taken once every value above has parsed and
                // been sent.
                Coff2str = ch2Coff.Text;
                Coff3str = ch3Coff.Text;
                Coff4str = ch4Coff.Text;
                

            }
            catch
            {
                // Watch_0007 is the message this class shows for unparsable numeric input; it does
                // not name the box that failed.
                MessageBox.Show(LangHelper.GetEnum("Watch_0007"));
            }

        }

        /// <summary>
        /// Rebuilds the four ch lists and the three parallel dictionaries from a parameter table,
        /// starting at key index. Dictionary key k describes list item k: keys 0 and 1 belong to
        /// the first entry and the Scope_0001 entry, then one key follows per accepted table entry.
        /// Entries whose name contains "U0" come first, and entries containing "P" are held back
        /// and appended afterwards. The method ends with SetChType, so the saved positions and
        /// types are applied to the new lists.
        /// </summary>
        public void ReadUGroup(Dictionary<int, FunItem> table, int index, int nFlag, int uAddr)
        {
            int cnt = 0;
            // Clearing the lists moves their selection to -1. The selection handlers return early
            // on -1, so the clearing triggers no address or callback work.
            this.dicAddr.Clear();
            this.dicRec.Clear();
            this.dicSign.Clear();
            ch1.Items.Clear();
            ch2.Items.Clear();
            ch3.Items.Clear();
            ch4.Items.Clear();

            // Key 0 describes the first entry with address "0", scale "0" and sign "0". Picking
            // that entry through getAddrFun therefore sets Addr to 0 and writes 0 as the channel
            // coefficient.
            this.dicAddr.Add(0, "0");
            this.dicRec.Add(0, "0");
            this.dicSign.Add(0, "0");
            ch1.Items.Add(LangHelper.GetEnum("Scope_0000"));
            ch2.Items.Add(LangHelper.GetEnum("Scope_0000"));
            ch3.Items.Add(LangHelper.GetEnum("Scope_0000"));
            ch4.Items.Add(LangHelper.GetEnum("Scope_0000"));

            ch1.Items.Add(LangHelper.GetEnum("Scope_0001"));
            ch2.Items.Add(LangHelper.GetEnum("Scope_0001"));
            ch3.Items.Add(LangHelper.GetEnum("Scope_0001"));
            ch4.Items.Add(LangHelper.GetEnum("Scope_0001"));

            // Key 1 pairs with the Scope_0001 entry. Its values are placeholders, because the
            // handlers for that entry use the typed address box instead of calling getAddrFun.
            cnt = dicRec.Count;
            this.dicAddr.Add(cnt, "0");
            this.dicRec.Add(cnt, "1");
            this.dicSign.Add(cnt, "0");

            string strName = "0x0";
            // Holds the P entries, keyed by their table offset j, so they can be appended after
            // all U0 entries while keeping the address that offset gives them.
            Dictionary<int, FunItem> table2 = new Dictionary<int, FunItem>();
            // 卡访问区
            int i = index;
            int j = 0;
            while (i < table.Count)
            {
                // Names are tested with case-sensitive Contains. A name holding both "U0" and "P"
                // joins the held-back group, because the P test below decides between the two
                // groups.
                if (!table[i].strName.Contains("U0") && !table[i].strName.Contains("P"))
                {
                    i++;
                    j++;
                    continue;
                }

                if (table[i].strName.Contains("P"))
                {
                    table2.Add(j, table[i]);
                }
                else
                {
                    // Worked example with index 0 and names U0-00, F1, P0-01, U0-02: U0-00 becomes
                    // item 2 at offset 0 and F1 is skipped. P0-01 is held back with j 2, U0-02
                    // becomes item 3 at offset 3, and P0-01 is then appended as item 4 at offset
                    // 2.
                    cnt = this.dicAddr.Count;
                    // An address is uAddr plus a base plus j, written as lowercase hex without
                    // padding. nFlag 9, 5, 502 or 69 uses base 0xA400, and every other nFlag uses
                    // 0x9400; the 8 and 6 branch gives the same result as the fallback. With uAddr
                    // 0, nFlag 8 and j 3, the text is "0x9403".
                    if (nFlag == 8 || nFlag == 6)
                        strName = "0x" + Convert.ToString(uAddr + 0x9400 + j, 16);
                    else if (nFlag == 9 || nFlag == 5 || nFlag == 502 || nFlag == 69)
                        strName = "0x" + Convert.ToString(uAddr + 0xA400 + j, 16);
                    else
                    {
                        //表示控制变量区域
                        strName = "0x" + Convert.ToString(uAddr + 0x9400 + j, 16);
                    }
                    this.dicAddr.Add(cnt, strName);
                    // Maps intResolution to the scale text: 0 gives "1", 1 gives "0.1", 2 gives
                    // "0.01", 3 gives "0.001", and any other value, negative ones included, gives
                    // "0.0001".
                    if (table[i].intResolution == 0)
                        this.dicRec.Add(cnt, "1");
                    else if (table[i].intResolution == 1)
                        this.dicRec.Add(cnt, "0.1");
                    else if (table[i].intResolution == 2)
                        this.dicRec.Add(cnt, "0.01");
                    else if (table[i].intResolution == 3)
                        this.dicRec.Add(cnt, "0.001");
                    else
                        this.dicRec.Add(cnt, "0.0001");
                    // The sign value is stored as text under the same key as the address and
                    // scale, keeping all three dictionaries aligned with the list position.
                    strName = table[i].intSigned.ToString();
                    this.dicSign.Add(cnt, strName);
                    // The list text is name:description. The same string goes into all four ch
                    // lists, so one position means the same entry on every channel.
                    strName = table[i].strName + ":" + table[i].strDescription;
                    ch1.Items.Add(strName);
                    ch2.Items.Add(strName);
                    ch3.Items.Add(strName);
                    ch4.Items.Add(strName);
                }
                i++;
                j++;
            }

            // Appends the held-back P entries after the U0 entries. cnt is taken from
            // dicAddr.Count because keys were added without gaps, so the count is both the next
            // free key and the next list position.
            for (int k = 0; k < table2.Count; k++)
            {
                cnt = this.dicAddr.Count;
                KeyValuePair<int, FunItem> item = table2.ElementAt(k);
                int ikey = item.Key;
                // Uses the same base choice as the loop above, with the entry's stored table
                // offset ikey in place of j.
                if (nFlag == 8 || nFlag == 6)
                    strName = "0x" + Convert.ToString(uAddr + 0x9400 + ikey, 16);
                else if (nFlag == 9 || nFlag == 5 || nFlag == 502 || nFlag == 69)
                    strName = "0x" + Convert.ToString(uAddr + 0xA400 + ikey, 16);
                else
                    strName = "0x" + Convert.ToString(uAddr + 0x9400 + ikey, 16);
                this.dicAddr.Add(cnt, strName);
                if (item.Value.intResolution == 0)
                    this.dicRec.Add(cnt, "1");
                else if (item.Value.intResolution == 1)
                    this.dicRec.Add(cnt, "0.1");
                else if (item.Value.intResolution == 2)
                    this.dicRec.Add(cnt, "0.01");
                else if (item.Value.intResolution == 3)
                    this.dicRec.Add(cnt, "0.001");
                else
                    this.dicRec.Add(cnt, "0.0001");
                strName = item.Value.intSigned.ToString();
                this.dicSign.Add(cnt, strName);
                strName = item.Value.strName + ":" + item.Value.strDescription;
                ch1.Items.Add(strName);
                ch2.Items.Add(strName);
                ch3.Items.Add(strName);
                ch4.Items.Add(strName);
            }

            // Reapplies the saved positions and types. For a ch list channel, the forced
            // reselection in SetChType runs getAddrFun again against the new dictionaries and
            // sends the resulting values to the host.
            SetChType();
        }

        // 读文件
        public void ReadTxt(string strFileName)
        {
            // The lists are cleared before the file check. A missing file leaves all four lists
            // empty.
            this.dicAddr.Clear();
            this.dicRec.Clear();
            this.dicSign.Clear();
            ch1.Items.Clear();
            ch2.Items.Clear();
            ch3.Items.Clear();
            ch4.Items.Clear();
            // Loads the ch lists from <working directory>\<name>.txt instead of a parameter table.
            // Each line holds up to four tab or space separated fields: hex address, list text,
            // sign and scale. Any further fields are ignored, and a space inside the list text
            // shifts the remaining fields.
            string filePath = Directory.GetCurrentDirectory() + "\\" + strFileName + ".txt";
            // On a missing file, the method returns before the fixed entries are added and before
            // Index is reapplied, so every ch list is left without a selection.
            if (!File.Exists(filePath))
            {
                MessageBox.Show(filePath + LangHelper.GetEnum("Scope_0002"));
                return;
            }
            string[] strAll = File.ReadAllLines(filePath, Encoding.Default);
            string[] strItem;
            string strAdd = "";
            int cnt = 0;
            int y = 0;
          
            // Keys 0 and 1 get the same fixed values as in ReadUGroup. Each complete file line
            // then becomes the next list item after these two fixed entries.
            this.dicAddr.Add(0, "0");
            this.dicRec.Add(0, "0");
            this.dicSign.Add(0, "0");
            ch1.Items.Add(LangHelper.GetEnum("Scope_0000"));
            ch2.Items.Add(LangHelper.GetEnum("Scope_0000"));
            ch3.Items.Add(LangHelper.GetEnum("Scope_0000"));
            ch4.Items.Add(LangHelper.GetEnum("Scope_0000"));

            ch1.Items.Add(LangHelper.GetEnum("Scope_0001"));
            ch2.Items.Add(LangHelper.GetEnum("Scope_0001"));
            ch3.Items.Add(LangHelper.GetEnum("Scope_0001"));
            ch4.Items.Add(LangHelper.GetEnum("Scope_0001"));

            y = dicRec.Count;
            this.dicAddr.Add(y, "0");
            this.dicRec.Add(y, "1");
            this.dicSign.Add(y, "0");


            // Fields are counted per line, and cnt is reset after each line. Every non-blank line
            // must carry all four fields: a shorter line adds to dicAddr without the matching list
            // item, sign or scale, and later keys then no longer line up with list positions. A
            // blank line adds nothing.
            foreach (string strLine in strAll)
            {

                // Splitting on tab and space yields empty strings between repeated separators;
                // those are skipped below, so runs of blanks act as one separator. For example,
                // "0x9400\tSpeed\t1\t0.01" gives address "0x9400", list text "Speed", sign "1" and
                // scale "0.01".
                strItem = strLine.Split('\t', ' ');
                foreach (string strItemSingle in strItem)
                {
                    if (strItemSingle != "")
                    {
                        cnt++;
                        if (cnt == 1)
                        {
                            strAdd = strItemSingle.Trim(' ');
                            y = this.dicAddr.Count;
                            this.dicAddr.Add(y, strAdd);
                        }
                        else if (cnt == 2)
                        {
                            strAdd = strItemSingle.Trim(' ');
                            ch1.Items.Add(strAdd);
                            ch2.Items.Add(strAdd);
                            ch3.Items.Add(strAdd);
                            ch4.Items.Add(strAdd);
                        }
                        else if (cnt == 3)
                        {
                            strAdd = strItemSingle.Trim(' ');
                            y = this.dicSign.Count;
                            this.dicSign.Add(y,strAdd);
                        }
                        else if (cnt == 4)
                        {
                            strAdd = strItemSingle.Trim(' ');
                            y = this.dicRec.Count;
                            this.dicRec.Add(y,strAdd);
                        }
                    }
                }
                cnt = 0;
            }
            // Restores the saved ch list positions, which fires the ch selection handlers against
            // the new dictionaries. The CM, PG and type boxes are left as they are, unlike the
            // SetChType call that ends ReadUGroup.
            ch1.SelectedIndex = Index[0];
            ch2.SelectedIndex = Index[1];
            ch3.SelectedIndex = Index[2];
            ch4.SelectedIndex = Index[3];

            strOldFileName = strFileName;
        }

        /// <summary>
        /// Loads the saved channel state from Config.ini in the working directory. The CHTYPE,
        /// PARAM, PARAMCM and PARAMPG positions go into the index arrays, and each channel's
        /// coefficient, offset, condition, value and sign go into its controls. The curve1 value
        /// text and the four custom addresses follow. The index arrays are only stored here; they
        /// reach the lists when SetChType or ReadTxt runs.
        /// </summary>
        public void ReadIni()
        {
            string strPath = Environment.CurrentDirectory;
            // One 100-character buffer is reused for every key, and each GetPrivateProfileString
            // call replaces its content.
            StringBuilder sb = new StringBuilder(100);
            string strdefault = "0";
            strPath = strPath + "\\Config.ini";
            // Missing keys default to "0". A stored value that is not a whole number in the Int16
            // range makes Convert.ToInt16 throw. Because the constructor calls ReadIni, the
            // control then fails to construct.
            for (int i = 0; i < 4; i++)
            {
                string str = "chType" + (i+1).ToString();
                GetPrivateProfileString("CHTYPE", str, "0", sb, 100, strPath);
                // ChType and IndexType both start from the saved type box position. The -1
                // first-entry state is never written to the file by WriteIni, so it is not
                // restored here.
                this.ChType[i] = Convert.ToInt16(sb.ToString());
                this.IndexType[i] = Convert.ToInt16(sb.ToString());
                str = "ch" + (i + 1).ToString();
                GetPrivateProfileString("PARAM", str, strdefault, sb, 100, strPath);
                Index[i] = Convert.ToInt16(sb.ToString());
                str = "chCM" + (i + 1).ToString();
                GetPrivateProfileString("PARAMCM", str, strdefault, sb, 100, strPath);
                this.IndexCM[i] = Convert.ToInt16(sb.ToString());
                str = "chPG" + (i + 1).ToString();
                GetPrivateProfileString("PARAMPG", str, strdefault, sb, 100, strPath);
                this.IndexPG[i] = Convert.ToInt16(sb.ToString());
            }
            GetPrivateProfileString("PARAMCH1", "ch1coff", strdefault, sb, 100, strPath);
            ch1Coff.Text = sb.ToString();
            GetPrivateProfileString("PARAMCH1", "ch1offset", strdefault, sb, 100, strPath);
            ch1Offset.Text = sb.ToString();
            GetPrivateProfileString("PARAMCH1", "ch1condition", strdefault, sb, 100, strPath);
            // Setting the condition position raises chCondition_SelectionChanged, which shows or
            // hides ch1Val for the restored position.
            int  x = Convert.ToInt16(sb.ToString());
            ch1Condition.SelectedIndex = x;
            GetPrivateProfileString("PARAMCH1", "ch1Val", strdefault, sb, 100, strPath);
            ch1Val.Text = sb.ToString();
            GetPrivateProfileString("PARAMCH1", "ch1Sign", strdefault, sb, 100, strPath);
            // Only a stored "1" checks the box and sets the Scope_0003 label. Any other value
            // leaves the box's current state untouched.
            if ( "1" == sb.ToString())
            {
                chkBox1.IsChecked = true;
                chkBox1.Content = LangHelper.GetEnum("Scope_0003");
            }

            GetPrivateProfileString("PARAMCH2", "ch2coff", strdefault, sb, 100, strPath);
            ch2Coff.Text = sb.ToString();
            GetPrivateProfileString("PARAMCH2", "ch2offset", strdefault, sb, 100, strPath);
            ch2Offset.Text = sb.ToString();
            GetPrivateProfileString("PARAMCH2", "ch2condition", strdefault, sb, 100, strPath);
            x = Convert.ToInt16(sb.ToString());
            ch2Condition.SelectedIndex = x;
            GetPrivateProfileString("PARAMCH2", "ch2Val", strdefault, sb, 100, strPath);
            ch2Val.Text = sb.ToString();
            GetPrivateProfileString("PARAMCH2", "ch2Sign", strdefault, sb, 100, strPath);
            if ("1" == sb.ToString())
            {
                chkBox2.IsChecked = true;
                chkBox2.Content = LangHelper.GetEnum("Scope_0003");
            }

            GetPrivateProfileString("PARAMCH3", "ch3coff", strdefault, sb, 100, strPath);
            ch3Coff.Text = sb.ToString();
            GetPrivateProfileString("PARAMCH3", "ch3offset", strdefault, sb, 100, strPath);
            ch3Offset.Text = sb.ToString();
            GetPrivateProfileString("PARAMCH3", "ch3condition", strdefault, sb, 100, strPath);
            x = Convert.ToInt16(sb.ToString());
            ch3Condition.SelectedIndex = x;
            GetPrivateProfileString("PARAMCH3", "ch3Val", strdefault, sb, 100, strPath);
            ch3Val.Text = sb.ToString();
            GetPrivateProfileString("PARAMCH3", "ch3Sign", strdefault, sb, 100, strPath);
            if ("1" == sb.ToString())
            {
                chkBox3.IsChecked = true;
                chkBox3.Content = LangHelper.GetEnum("Scope_0003");
            }

            GetPrivateProfileString("PARAMCH4", "ch4coff", strdefault, sb, 100, strPath);
            ch4Coff.Text = sb.ToString();
            GetPrivateProfileString("PARAMCH4", "ch4offset", strdefault, sb, 100, strPath);
            ch4Offset.Text = sb.ToString();
            GetPrivateProfileString("PARAMCH4", "ch4condition", strdefault, sb, 100, strPath);
            x = Convert.ToInt16(sb.ToString());
            ch4Condition.SelectedIndex = x;
            GetPrivateProfileString("PARAMCH4", "ch4Val", strdefault, sb, 100, strPath);
            ch4Val.Text = sb.ToString();
            GetPrivateProfileString("PARAMCH4", "ch4Sign", strdefault, sb, 100, strPath);
            if ("1" == sb.ToString())
            {
                chkBox4.IsChecked = true;
                chkBox4.Content = LangHelper.GetEnum("Scope_0003");
            }

            // PARAM/var sets the text of curve1's val box, and WriteIni saves it back under the
            // same key.
            GetPrivateProfileString("PARAM", "var", strdefault, sb, 100, strPath);
            curve1.val.Text = sb.ToString();

            // Custom addresses default to "0x0000" when absent. The selection handlers later parse
            // this text after dropping its first two characters, so a stored value needs a
            // two-character prefix in front of the hex digits.
            GetPrivateProfileString("CUSTOMADDR", "ch1", "0x0000", sb, 100, strPath);
            customAddr[0] = sb.ToString();
            GetPrivateProfileString("CUSTOMADDR", "ch2", "0x0000", sb, 100, strPath);
            customAddr[1] = sb.ToString();
            GetPrivateProfileString("CUSTOMADDR", "ch3", "0x0000", sb, 100, strPath);
            customAddr[2] = sb.ToString();
            GetPrivateProfileString("CUSTOMADDR", "ch4", "0x0000", sb, 100, strPath);
            customAddr[3] = sb.ToString();
        }
        /// <summary>
        /// Same as the second half of ReadIni: reloads coefficients, offsets, conditions, sign
        /// flags and custom addresses without touching the channel indexes and types. Unlike
        /// ReadIni, it also unchecks a checked sign box whose saved flag is not "1".
        /// </summary>
        public void ReadCoffIni()
        {
            // Uses the same path, buffer and defaults as ReadIni, so both methods read identical
            // values for every key they share.
            string strPath = Environment.CurrentDirectory;
            StringBuilder sb = new StringBuilder(100);
            string strdefault = "0";
            strPath = strPath + "\\Config.ini";
            GetPrivateProfileString("PARAMCH1", "ch1coff", strdefault, sb, 100, strPath);
            ch1Coff.Text = sb.ToString();
            GetPrivateProfileString("PARAMCH1", "ch1offset", strdefault, sb, 100, strPath);
            ch1Offset.Text = sb.ToString();
            GetPrivateProfileString("PARAMCH1", "ch1condition", strdefault, sb, 100, strPath);
            // A stored condition that is not a whole number makes Convert.ToInt16 throw out of
            // this method, and nothing here catches it.
            int x = Convert.ToInt16(sb.ToString());
            ch1Condition.SelectedIndex = x;
            GetPrivateProfileString("PARAMCH1", "ch1Val", strdefault, sb, 100, strPath);
            ch1Val.Text = sb.ToString();
            GetPrivateProfileString("PARAMCH1", "ch1Sign", strdefault, sb, 100, strPath);
            if ("1" == sb.ToString())
            {
                chkBox1.IsChecked = true;
                chkBox1.Content = LangHelper.GetEnum("Scope_0003");
            }
            else if (true == chkBox1.IsChecked)
            {
                // Sign[0] is not changed here. It follows the box again at the next click, list
                // selection or address commit.
                chkBox1.IsChecked = false;
                chkBox1.Content = LangHelper.GetEnum("Scope_0007");
            }

            GetPrivateProfileString("PARAMCH2", "ch2coff", strdefault, sb, 100, strPath);
            ch2Coff.Text = sb.ToString();
            GetPrivateProfileString("PARAMCH2", "ch2offset", strdefault, sb, 100, strPath);
            ch2Offset.Text = sb.ToString();
            GetPrivateProfileString("PARAMCH2", "ch2condition", strdefault, sb, 100, strPath);
            x = Convert.ToInt16(sb.ToString());
            ch2Condition.SelectedIndex = x;
            GetPrivateProfileString("PARAMCH2", "ch2Val", strdefault, sb, 100, strPath);
            ch2Val.Text = sb.ToString();
            GetPrivateProfileString("PARAMCH2", "ch2Sign", strdefault, sb, 100, strPath);
            if ("1" == sb.ToString())
            {
                chkBox2.IsChecked = true;
                chkBox2.Content = LangHelper.GetEnum("Scope_0003");
            }
            else if (true == chkBox2.IsChecked)
            {
                chkBox2.IsChecked = false;
                chkBox2.Content = LangHelper.GetEnum("Scope_0007");
            }

            GetPrivateProfileString("PARAMCH3", "ch3coff", strdefault, sb, 100, strPath);
            ch3Coff.Text = sb.ToString();
            GetPrivateProfileString("PARAMCH3", "ch3offset", strdefault, sb, 100, strPath);
            ch3Offset.Text = sb.ToString();
            GetPrivateProfileString("PARAMCH3", "ch3condition", strdefault, sb, 100, strPath);
            x = Convert.ToInt16(sb.ToString());
            ch3Condition.SelectedIndex = x;
            GetPrivateProfileString("PARAMCH3", "ch3Val", strdefault, sb, 100, strPath);
            ch3Val.Text = sb.ToString();
            GetPrivateProfileString("PARAMCH3", "ch3Sign", strdefault, sb, 100, strPath);
            if ("1" == sb.ToString())
            {
                chkBox3.IsChecked = true;
                chkBox3.Content = LangHelper.GetEnum("Scope_0003");
            }
            else if (true == chkBox3.IsChecked)
            {
                chkBox3.IsChecked = false;
                chkBox3.Content = LangHelper.GetEnum("Scope_0007");
            }

            GetPrivateProfileString("PARAMCH4", "ch4coff", strdefault, sb, 100, strPath);
            ch4Coff.Text = sb.ToString();
            GetPrivateProfileString("PARAMCH4", "ch4offset", strdefault, sb, 100, strPath);
            ch4Offset.Text = sb.ToString();
            GetPrivateProfileString("PARAMCH4", "ch4condition", strdefault, sb, 100, strPath);
            x = Convert.ToInt16(sb.ToString());
            ch4Condition.SelectedIndex = x;
            GetPrivateProfileString("PARAMCH4", "ch4Val", strdefault, sb, 100, strPath);
            ch4Val.Text = sb.ToString();
            GetPrivateProfileString("PARAMCH4", "ch4Sign", strdefault, sb, 100, strPath);
            if ("1" == sb.ToString())
            {
                chkBox4.IsChecked = true;
                chkBox4.Content = LangHelper.GetEnum("Scope_0003");
            }
            else if (true == chkBox4.IsChecked)
            {
                chkBox4.IsChecked = false;
                chkBox4.Content = LangHelper.GetEnum("Scope_0007");
            }

            // Custom addresses are reloaded into customAddr only. Addr, CMAddr and PGAddr keep
            // their values until a selection handler or an address box commit parses the new text.
            GetPrivateProfileString("PARAM", "var", strdefault, sb, 100, strPath);
            curve1.val.Text = sb.ToString();

            GetPrivateProfileString("CUSTOMADDR", "ch1", "0x0000", sb, 100, strPath);
            customAddr[0] = sb.ToString();
            GetPrivateProfileString("CUSTOMADDR", "ch2", "0x0000", sb, 100, strPath);
            customAddr[1] = sb.ToString();
            GetPrivateProfileString("CUSTOMADDR", "ch3", "0x0000", sb, 100, strPath);
            customAddr[2] = sb.ToString();
            GetPrivateProfileString("CUSTOMADDR", "ch4", "0x0000", sb, 100, strPath);
            customAddr[3] = sb.ToString();

        }
        // 界面切换
        public void ScopeWhole(int iType)
        {
            // iType 1 hides grid2 and lets border1 and curve1 span both rows. iType 2 shrinks them
            // back to one row and shows grid2. Any other value changes nothing.
            if (iType == 1)
            {
                grid2.Visibility = Visibility.Hidden;
                Grid.SetRowSpan(border1, 2);
                Grid.SetRowSpan(curve1, 2);
            }
            else if (iType == 2)
            {
                Grid.SetRowSpan(border1, 1);
                Grid.SetRowSpan(curve1, 1);
                grid2.Visibility = Visibility.Visible;
            }
        }

        // 写配置文件
        public void WriteIni()
        {
            // Saves the state that ReadIni and ReadCoffIni load, under the same sections and keys.
            // Positions are taken from the controls, so a list with no selection is saved as -1,
            // which ReadIni parses back unchanged.
            string strPath = Environment.CurrentDirectory;
            strPath = strPath + "\\Config.ini";
            string str = "0";
            string strKey;
            // For each channel, writes the ch, CM and PG list positions and the type box position.
            // The type box position is saved instead of ChType, so a -1 set for a first-entry pick
            // is not stored.
            for (int i = 0; i < 4; i++)
            {
                if (i == 0)
                    str = Convert.ToString(ch1.SelectedIndex);
                else if (i == 1)
                    str = Convert.ToString(ch2.SelectedIndex);
                else if (i == 2)
                    str = Convert.ToString(ch3.SelectedIndex);
                else if (i == 3)
                    str = Convert.ToString(ch4.SelectedIndex);
                strKey = "ch" + (i + 1).ToString();
                WritePrivateProfileString("PARAM", strKey, str, strPath);
                if (i == 0)
                    str = Convert.ToString(ch1CM.SelectedIndex);
                else if (i == 1)
                    str = Convert.ToString(ch2CM.SelectedIndex);
                else if (i == 2)
                    str = Convert.ToString(ch3CM.SelectedIndex);
                else if (i == 3)
                    str = Convert.ToString(ch4CM.SelectedIndex);
                strKey = "chCM" + (i + 1).ToString();
                WritePrivateProfileString("PARAMCM", strKey, str, strPath);
                if (i == 0)
                    str = Convert.ToString(ch1PG.SelectedIndex);
                else if (i == 1)
                    str = Convert.ToString(ch2PG.SelectedIndex);
                else if (i == 2)
                    str = Convert.ToString(ch3PG.SelectedIndex);
                else if (i == 3)
                    str = Convert.ToString(ch4PG.SelectedIndex);
                strKey = "chPG" + (i + 1).ToString();
                WritePrivateProfileString("PARAMPG", strKey, str, strPath);
                if (i == 0)
                    str = Convert.ToString(ch1Type.SelectedIndex);
                else if (i == 1)
                    str = Convert.ToString(ch2Type.SelectedIndex);
                else if (i == 2)
                    str = Convert.ToString(ch3Type.SelectedIndex);
                else if (i == 3)
                    str = Convert.ToString(ch4Type.SelectedIndex);
                strKey = "chType" + (i + 1).ToString();
                WritePrivateProfileString("CHTYPE", strKey, str, strPath);
            }
            str = ch1Coff.Text;
            WritePrivateProfileString("PARAMCH1", "ch1coff", str, strPath);
            str = ch1Offset.Text;
            WritePrivateProfileString("PARAMCH1", "ch1offset", str, strPath);
            str = ch1Condition.SelectedIndex.ToString();
            // Win32 profile keys are matched without regard to case, so ch1Condition written here
            // is read back by ReadIni under ch1condition.
            WritePrivateProfileString("PARAMCH1", "ch1Condition", str, strPath);
            str = ch1Val.Text;
            WritePrivateProfileString("PARAMCH1", "ch1Val", str, strPath);
            // The sign flag is saved as "1" or "0" from the checkbox state, not from Sign[0].
            if (true == chkBox1.IsChecked)
                WritePrivateProfileString("PARAMCH1", "ch1Sign", "1", strPath);
            else
                WritePrivateProfileString("PARAMCH1", "ch1Sign", "0", strPath);

            str = ch2Coff.Text;
            WritePrivateProfileString("PARAMCH2", "ch2coff", str, strPath);
            str = ch2Offset.Text;
            WritePrivateProfileString("PARAMCH2", "ch2offset", str, strPath);
            str = ch2Condition.SelectedIndex.ToString();
            WritePrivateProfileString("PARAMCH2", "ch2Condition", str, strPath);
            str = ch2Val.Text;
            WritePrivateProfileString("PARAMCH2", "ch2Val", str, strPath);
            if (true == chkBox2.IsChecked)
                WritePrivateProfileString("PARAMCH2", "ch2Sign", "1", strPath);
            else
                WritePrivateProfileString("PARAMCH2", "ch2Sign", "0", strPath);

            str = ch3Coff.Text;
            WritePrivateProfileString("PARAMCH3", "ch3coff", str, strPath);
            str = ch3Offset.Text;
            WritePrivateProfileString("PARAMCH3", "ch3offset", str, strPath);
            str = ch3Condition.SelectedIndex.ToString();
            WritePrivateProfileString("PARAMCH3", "ch3Condition", str, strPath);
            str = ch3Val.Text;
            WritePrivateProfileString("PARAMCH3", "ch3Val", str, strPath);
            if (true == chkBox3.IsChecked)
                WritePrivateProfileString("PARAMCH3", "ch3Sign", "1", strPath);
            else
                WritePrivateProfileString("PARAMCH3", "ch3Sign", "0", strPath);

            str = ch4Coff.Text;
            WritePrivateProfileString("PARAMCH4", "ch4coff", str, strPath);
            str = ch4Offset.Text;
            WritePrivateProfileString("PARAMCH4", "ch4offset", str, strPath);
            str = ch4Condition.SelectedIndex.ToString();
            WritePrivateProfileString("PARAMCH4", "ch4Condition", str, strPath);
            str = ch4Val.Text;
            WritePrivateProfileString("PARAMCH4", "ch4Val", str, strPath);
            if (true == chkBox4.IsChecked)
                WritePrivateProfileString("PARAMCH4", "ch4Sign", "1", strPath);
            else
                WritePrivateProfileString("PARAMCH4", "ch4Sign", "0", strPath);

            str = curve1.val.Text;
            WritePrivateProfileString("PARAM", "var", str, strPath);

            // The custom address saved for each channel comes from the array that ChType selects,
            // formatted as uppercase hex padded to four digits. ChType 1 with CMAddr 5 gives
            // "0x0005", larger values simply print more digits, and a ChType of -1 or any other
            // value gives "0x0000". For a ch list channel this is the selected entry's address,
            // not only a typed one.
            if (ChType[0] == 0)
                str = string.Format("0x{0:X4}", Addr[0]);
            else if (ChType[0] == 1)
                str = string.Format("0x{0:X4}", CMAddr[0]);
            else if (ChType[0] == 2)
                str = string.Format("0x{0:X4}", PGAddr[0]);
            else
                str = string.Format("0x{0:X4}", 0);
            WritePrivateProfileString("CUSTOMADDR", "ch1", str, strPath);
            if (ChType[1] == 0)
                str = string.Format("0x{0:X4}", Addr[1]);
            else if (ChType[1] == 1)
                str = string.Format("0x{0:X4}", CMAddr[1]);
            else if (ChType[1] == 2)
                str = string.Format("0x{0:X4}", PGAddr[1]);
            else
                str = string.Format("0x{0:X4}", 0);
            WritePrivateProfileString("CUSTOMADDR", "ch2", str, strPath);
            if (ChType[2] == 0)
                str = string.Format("0x{0:X4}", Addr[2]);
            else if (ChType[2] == 1)
                str = string.Format("0x{0:X4}", CMAddr[2]);
            else if (ChType[2] == 2)
                str = string.Format("0x{0:X4}", PGAddr[2]);
            else
                str = string.Format("0x{0:X4}", 0);
            WritePrivateProfileString("CUSTOMADDR", "ch3", str, strPath);
            if (ChType[3] == 0)
                str = string.Format("0x{0:X4}", Addr[3]);
            else if (ChType[3] == 1)
                str = string.Format("0x{0:X4}", CMAddr[3]);
            else if (ChType[3] == 2)
                str = string.Format("0x{0:X4}", PGAddr[3]);
            else
                str = string.Format("0x{0:X4}", 0);
            WritePrivateProfileString("CUSTOMADDR", "ch4", str, strPath);
        }
        /// <summary>
        /// Forwards a type 6 report with the default flag and value; nothing changes locally.
        /// </summary>
        private void btnItem_Click(object sender, RoutedEventArgs e)
        {
            OnScopeCallback(6);
        }
        // ch1 ch2 ch3  ch4下拉框Enable
        public void EnableCh(bool bflag)
        {
            // Marshals onto the control's dispatcher thread so a background thread can call it.
            // Dispatcher.Invoke blocks the caller until the four boxes are updated.
            this.Dispatcher.Invoke(new Action(() =>
            {
                this.ch1.IsEnabled = bflag;
                this.ch2.IsEnabled = bflag;
                this.ch3.IsEnabled = bflag;
                this.ch4.IsEnabled = bflag;
            }));
        }
        // ch1 ch2 ch3  ch4下拉框Enable
        public void EnablechFun(bool bflag)
        {
            // Does the same work as EnableCh but touches the boxes directly, so it must be called
            // on the thread that owns the control.
            this.ch1.IsEnabled = bflag;
            this.ch2.IsEnabled = bflag;
            this.ch3.IsEnabled = bflag;
            this.ch4.IsEnabled = bflag;
        }

        /// <summary>
        /// Runs when the channel 1 ch list selection changes. The Scope_0001 entry switches the
        /// channel to a typed address, and any other entry takes its address, scale and sign
        /// through getAddrFun. Both paths leave ChType[0] at 0, except for the first entry, which
        /// sets it to -1.
        /// </summary>
        private void ch1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A selection of -1 comes from clearing the lists or from SetChType's forced
            // reselection. Returning early keeps these transient states from touching the channel.
            if (ch1.SelectedIndex == -1)
                return;
            bAddrChange = true;
            // Entries are told apart by comparing the list text with the localized Scope_0001
            // string. The test therefore depends on the same language being active as when the
            // list was filled.
            if (Convert.ToString(ch1.Items[ch1.SelectedIndex]) == LangHelper.GetEnum("Scope_0001"))
            {
                ch1Addr.Visibility = Visibility.Visible;
                btnGreenShow.Visibility = Visibility.Visible;
                ch1Addr.Text = customAddr[0];
                // The coefficient is reset to "1" before SetFun, so the host receives 1 for a
                // typed address.
                ch1Coff.Text = "1";
                // customAddr is parsed after dropping its first two characters, then cast to 16
                // bits. In the default unchecked context this keeps only the low four hex digits,
                // so "0x12345" gives 0x2345.
                if (customAddr[0] != "")
                    Addr[0] = (UInt16)Convert.ToUInt32(customAddr[0].Substring(2), 16);
                if (true == chkBox1.IsChecked)
                    Sign[0] = 1;
                SetFun(1);
                ChType[0] = 0;
                Index[0] = ch1.SelectedIndex;
            }
            else
            {
                ch1Addr.Visibility = Visibility.Hidden;
                btnGreenShow.Visibility = Visibility.Visible;
                // getAddrFun also records Index[0] and sends the channel's values through SetFun,
                // so the host is updated on this path as well.
                getAddrFun(ch1.SelectedIndex, 0);
                // For the first entry, the link between channels 1 and 2 is dropped, matching
                // btRelat1_Click, which refuses to link while either channel shows that entry.
                if (Convert.ToString(ch1.Items[ch1.SelectedIndex]) == LangHelper.GetEnum("Scope_0000"))
                {
                    btRelat1.Content = "-";
                    iRelat1 = 0;
                    ChType[0] = -1;
                    
                }
                else
                {
                    ChType[0] = 0;
                }              
            }
        }

        /// <summary>
        /// Performs the same steps as ch1_SelectionChanged for channel 2, with the yellow show
        /// button. Its first entry resets btRelat1, the link it shares with channel 1.
        /// </summary>
        private void ch2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ch2.SelectedIndex == -1)
                return;
            bAddrChange = true;
            if (Convert.ToString(ch2.Items[ch2.SelectedIndex]) == LangHelper.GetEnum("Scope_0001"))
            {
                ch2Addr.Visibility = Visibility.Visible;
                btnYellowShow.Visibility = Visibility.Visible;
                ch2Coff.Text = "1";
                ch2Addr.Text = customAddr[1];
                if (customAddr[1] != "")
                    Addr[1] = (UInt16)Convert.ToUInt32(customAddr[1].Substring(2), 16);
                if (true == chkBox2.IsChecked)
                    Sign[1] = 1;
                SetFun(2);
                ChType[1] = 0;
                Index[1] = ch2.SelectedIndex;
            }
            else
            {
                ch2Addr.Visibility = Visibility.Hidden;
                btnYellowShow.Visibility = Visibility.Visible;
                getAddrFun(ch2.SelectedIndex, 1);
                if (Convert.ToString(ch2.Items[ch2.SelectedIndex]) == LangHelper.GetEnum("Scope_0000"))
                {
                    btRelat1.Content = "-";
                    iRelat1 = 0;
                    ChType[1] = -1;
                }
                else
                {
                    ChType[1] = 0;
                }
            }
        }

        /// <summary>
        /// Performs the same steps for channel 3, with the red show button. Its first entry resets
        /// btRelat2, the link it shares with channel 4.
        /// </summary>
        private void ch3_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ch3.SelectedIndex == -1)
                return;
            bAddrChange = true;
            if (Convert.ToString(ch3.Items[ch3.SelectedIndex]) == LangHelper.GetEnum("Scope_0001"))
            {
                ch3Addr.Visibility = Visibility.Visible;
                btnRedShow.Visibility = Visibility.Visible;
                ch3Coff.Text = "1";
                ch3Addr.Text = customAddr[2];
                if (customAddr[2] != "")
                    Addr[2] = (UInt16)Convert.ToUInt32(customAddr[2].Substring(2), 16);
                if (true == chkBox3.IsChecked)
                    Sign[2] = 1;
                SetFun(3);
                ChType[2] = 0;
                Index[2] = ch3.SelectedIndex;
            }
            else
            {
                ch3Addr.Visibility = Visibility.Hidden;
                btnRedShow.Visibility = Visibility.Visible;
                getAddrFun(ch3.SelectedIndex, 2);
                if (Convert.ToString(ch3.Items[ch3.SelectedIndex]) == LangHelper.GetEnum("Scope_0000"))
                {
                    btRelat2.Content = "-";
                    iRelat2 = 0;
                    ChType[2] = -1;
                }
                else
                {
                    ChType[2] = 0;
                }
            }
        }

        /// <summary>
        /// Performs the same steps for channel 4, with the blue show button. Its first entry also
        /// resets btRelat2.
        /// </summary>
        private void ch4_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ch4.SelectedIndex == -1)
                return;
            bAddrChange = true;
            if (Convert.ToString(ch4.Items[ch4.SelectedIndex]) == LangHelper.GetEnum("Scope_0001"))
            {
                ch4Addr.Visibility = Visibility.Visible;
                btnBlueShow.Visibility = Visibility.Visible;
                ch4Coff.Text = "1";
                ch4Addr.Text = customAddr[3];
                if (customAddr[3] != "")
                    Addr[3] = (UInt16)Convert.ToUInt32(customAddr[3].Substring(2), 16);
                if (true == chkBox4.IsChecked)
                    Sign[3] = 1;
                SetFun(4);
                ChType[3] = 0;
                Index[3] = ch4.SelectedIndex;
            }
            else
            {
                ch4Addr.Visibility = Visibility.Hidden;
                btnBlueShow.Visibility = Visibility.Visible;
                getAddrFun(ch4.SelectedIndex, 3);
                if (Convert.ToString(ch4.Items[ch4.SelectedIndex]) == LangHelper.GetEnum("Scope_0000"))
                {
                    btRelat2.Content = "-";
                    iRelat2 = 0;
                    ChType[3] = -1;
                }
                else
                {
                    ChType[3] = 0;
                }
            }
        }

        /// <summary>
        /// Runs when the channel 1 CM list selection changes. The position is recorded and the
        /// coefficient reset to "1" before the branch, so every path starts from 1, and the first
        /// entry then overrides it with "0".
        /// </summary>
        private void ch1CM_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ch1CM.SelectedIndex == -1)
                return;
            bAddrChange = true;
            IndexCM[0] = ch1CM.SelectedIndex;            
            ch1Coff.Text = "1";
            // The Scope_0001 entry reads the typed address into CMAddr[0] using the full 32 bits,
            // unlike the 16-bit cast used for Addr and PGAddr.
            if (Convert.ToString(ch1CM.Items[ch1CM.SelectedIndex]) == LangHelper.GetEnum("Scope_0001"))
            {
                ch1Addr.Visibility = Visibility.Visible;
                btnGreenShow.Visibility = Visibility.Visible;
                ch1Addr.Text = customAddr[0];
                if (customAddr[0] != "")
                    CMAddr[0] = Convert.ToUInt32(customAddr[0].Substring(2), 16);
                if (true == chkBox1.IsChecked)
                    Sign[0] = 1;
                SetFun(1);
                ChType[0] = 1;
            }
            else
            {
                ch1Addr.Visibility = Visibility.Hidden;
                btnGreenShow.Visibility = Visibility.Visible;
                if (Convert.ToString(ch1CM.Items[ch1CM.SelectedIndex]) == LangHelper.GetEnum("Scope_0000"))
                {
                    // The first entry writes "0" as the coefficient and sets ChType[0] to -1. As
                    // with the ch list, it also drops the link between channels 1 and 2.
                    ch1Coff.Text = "0";
                    btRelat1.Content = "-";
                    iRelat1 = 0;
                    ChType[0] = -1;
                }
                else
                {
                    // Any other entry uses its position minus 2 as the address, matching the "n:"
                    // prefix that ChTypeInit puts on the text: position 7 shows "5:..." and stores
                    // CMAddr 5. Unlike the ch list path, SetFun is not called here, so the reset
                    // coefficient reaches the host only at the next SetFun, Enter or focus change.
                    ChType[0] = 1;
                    CMAddr[0] = Convert.ToUInt32((ch1CM.SelectedIndex-2));
                }
            }
        }

        /// <summary>
        /// Channel 2 version of ch1CM_SelectionChanged; its first entry resets the btRelat1 link.
        /// </summary>
        private void ch2CM_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ch2CM.SelectedIndex == -1)
                return;
            bAddrChange = true;
            IndexCM[1] = ch2CM.SelectedIndex;            
            ch2Coff.Text = "1";
            if (Convert.ToString(ch2CM.Items[ch2CM.SelectedIndex]) == LangHelper.GetEnum("Scope_0001"))
            {
                ch2Addr.Visibility = Visibility.Visible;
                btnYellowShow.Visibility = Visibility.Visible;
                ch2Addr.Text = customAddr[1];
                if (customAddr[1] != "")
                    CMAddr[1] = Convert.ToUInt32(customAddr[1].Substring(2), 16);
                if (true == chkBox2.IsChecked)
                    Sign[1] = 1;
                SetFun(2);
                ChType[1] = 1;
            }
            else
            {
                ch2Addr.Visibility = Visibility.Hidden;
                btnYellowShow.Visibility = Visibility.Visible;
                if (Convert.ToString(ch2CM.Items[ch2CM.SelectedIndex]) == LangHelper.GetEnum("Scope_0000"))
                {
                    btRelat1.Content = "-";
                    iRelat1 = 0;
                    ChType[1] = -1;
                    ch2Coff.Text = "0"; 
                }
                else
                {
                    ChType[1] = 1;
                    CMAddr[1] = Convert.ToUInt32((ch2CM.SelectedIndex-2));
                }
            }
        }

        /// <summary>
        /// Channel 3 version of ch1CM_SelectionChanged; its first entry resets the btRelat2 link.
        /// </summary>
        private void ch3CM_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ch3CM.SelectedIndex == -1)
                return;
            bAddrChange = true;
            IndexCM[2] = ch3CM.SelectedIndex;            
            ch3Coff.Text = "1";
            if (Convert.ToString(ch3CM.Items[ch3CM.SelectedIndex]) == LangHelper.GetEnum("Scope_0001"))
            {
                ch3Addr.Visibility = Visibility.Visible;
                btnRedShow.Visibility = Visibility.Visible;
                ch3Addr.Text = customAddr[2];
                if (customAddr[2] != "")
                    CMAddr[2] = Convert.ToUInt32(customAddr[2].Substring(2), 16);
                if (true == chkBox3.IsChecked)
                    Sign[2] = 1;
                SetFun(3);
                ChType[2] = 1;
            }
            else
            {
                ch3Addr.Visibility = Visibility.Hidden;
                btnRedShow.Visibility = Visibility.Visible;
                if (Convert.ToString(ch3CM.Items[ch3CM.SelectedIndex]) == LangHelper.GetEnum("Scope_0000"))
                {
                    btRelat2.Content = "-";
                    iRelat2 = 0;
                    ChType[2] = -1; 
                    ch3Coff.Text = "0";
                }
                else
                {
                    ChType[2] = 1;
                    CMAddr[2] = Convert.ToUInt32((ch3CM.SelectedIndex-2));
                }
            }
        }

        /// <summary>
        /// Channel 4 version of ch1CM_SelectionChanged; its first entry resets the btRelat2 link.
        /// </summary>
        private void ch4CM_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ch4CM.SelectedIndex == -1)
                return;
            bAddrChange = true;
            IndexCM[3] = ch4CM.SelectedIndex;            
            ch4Coff.Text = "1";
            if (Convert.ToString(ch4CM.Items[ch4CM.SelectedIndex]) == LangHelper.GetEnum("Scope_0001"))
            {
                ch4Addr.Visibility = Visibility.Visible;
                btnBlueShow.Visibility = Visibility.Visible;
                ch4Addr.Text = customAddr[3];
                if (customAddr[3] != "")
                    CMAddr[3] = Convert.ToUInt32(customAddr[3].Substring(2), 16);
                if (true == chkBox4.IsChecked)
                    Sign[3] = 1;
                SetFun(4);
                ChType[3] = 1;
            }
            else
            {
                ch4Addr.Visibility = Visibility.Hidden;
                btnBlueShow.Visibility = Visibility.Visible;
                if (Convert.ToString(ch4CM.Items[ch4CM.SelectedIndex]) == LangHelper.GetEnum("Scope_0000"))
                {
                    btRelat2.Content = "-";
                    iRelat2 = 0;
                    ChType[3] = -1;
                    ch4Coff.Text = "0"; 
                }
                else
                {
                    ChType[3] = 1;
                    CMAddr[3] = Convert.ToUInt32((ch4CM.SelectedIndex-2));
                }
            }
        }

        /// <summary>
        /// Runs when the channel 1 PG list selection changes. It follows the same flow as the CM
        /// handler but stores into PGAddr[0] and sets ChType[0] to 2.
        /// </summary>
        private void ch1PG_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ch1PG.SelectedIndex == -1)
                return;
            bAddrChange = true;
            IndexPG[0] = ch1PG.SelectedIndex;
            ch1Coff.Text = "1";
            if (Convert.ToString(ch1PG.Items[ch1PG.SelectedIndex]) == LangHelper.GetEnum("Scope_0001"))
            {
                ch1Addr.Visibility = Visibility.Visible;
                btnGreenShow.Visibility = Visibility.Visible;
                ch1Addr.Text = customAddr[0];
                if (customAddr[0] != "")
                    PGAddr[0] = (UInt16)Convert.ToUInt32(customAddr[0].Substring(2), 16);
                if (true == chkBox1.IsChecked)
                    Sign[0] = 1;
                SetFun(1);
                ChType[0] = 2;
            }
            else
            {
                ch1Addr.Visibility = Visibility.Hidden;
                btnGreenShow.Visibility = Visibility.Visible;
                
                if (Convert.ToString(ch1PG.Items[ch1PG.SelectedIndex]) == LangHelper.GetEnum("Scope_0000"))
                {
                    btRelat1.Content = "-";
                    iRelat1 = 0;
                    ChType[0] = -1;
                    ch1Coff.Text = "0";
                }
                else
                {
                    ChType[0] = 2;
                    // With lists built by ChTypeInit, positions 0 and 1 are handled above, so the
                    // subtraction never goes below zero and position 2 maps to PGAddr 0.
                    PGAddr[0] = Convert.ToUInt16((ch1PG.SelectedIndex-2));
                }
            }
        }

        /// <summary>
        /// Channel 2 version of ch1PG_SelectionChanged; its first entry resets the btRelat1 link.
        /// </summary>
        private void ch2PG_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ch2PG.SelectedIndex == -1)
                return;
            bAddrChange = true;
            IndexPG[1] = ch2PG.SelectedIndex;
            ch2Coff.Text = "1";

            if (Convert.ToString(ch2PG.Items[ch2PG.SelectedIndex]) == LangHelper.GetEnum("Scope_0001"))
            {
                ch2Addr.Visibility = Visibility.Visible;
                btnYellowShow.Visibility = Visibility.Visible;
                ch2Addr.Text = customAddr[1];
                if (customAddr[1] != "")
                    PGAddr[1] = (UInt16)Convert.ToUInt32(customAddr[1].Substring(2), 16);
                if (true == chkBox2.IsChecked)
                    Sign[1] = 1;
                SetFun(2);
                ChType[1] = 2;
            }
            else
            {
                ch2Addr.Visibility = Visibility.Hidden;
                btnYellowShow.Visibility = Visibility.Visible;
                if (Convert.ToString(ch2PG.Items[ch2PG.SelectedIndex]) == LangHelper.GetEnum("Scope_0000"))
                {
                    btRelat1.Content = "-";
                    iRelat1 = 0;
                    ChType[1] = -1;
                    ch2Coff.Text = "0";                    
                }
                else
                {
                    ChType[1] = 2;
                    PGAddr[1] = Convert.ToUInt16((ch2PG.SelectedIndex-2));
                }
            }
        }

        /// <summary>
        /// Channel 3 version of ch1PG_SelectionChanged; its first entry resets the btRelat2 link.
        /// </summary>
        private void ch3PG_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ch3PG.SelectedIndex == -1)
                return;
            bAddrChange = true;
            IndexPG[2] = ch3PG.SelectedIndex;
            ch3Coff.Text = "1";
            if (Convert.ToString(ch3PG.Items[ch3PG.SelectedIndex]) == LangHelper.GetEnum("Scope_0001"))
            {
                ch3Addr.Visibility = Visibility.Visible;
                btnRedShow.Visibility = Visibility.Visible;
                ch3Addr.Text = customAddr[2];
                if (customAddr[2] != "")
                    PGAddr[2] = (UInt16)Convert.ToUInt32(customAddr[2].Substring(2), 16);
                if (true == chkBox3.IsChecked)
                    Sign[2] = 1;
                SetFun(3);
                ChType[2] = 2;
            }
            else
            {
                ch3Addr.Visibility = Visibility.Hidden;
                btnRedShow.Visibility = Visibility.Visible;
                if (Convert.ToString(ch3PG.Items[ch3PG.SelectedIndex]) == LangHelper.GetEnum("Scope_0000"))
                {
                    btRelat2.Content = "-";
                    iRelat2 = 0;
                    ChType[2] = -1;
                    ch3Coff.Text = "0";                    
                }
                else
                {
                    ChType[2] = 2;
                    PGAddr[2] = Convert.ToUInt16((ch3PG.SelectedIndex-2));
                }
            }
        }

        /// <summary>
        /// Channel 4 version of ch1PG_SelectionChanged; its first entry resets the btRelat2 link.
        /// </summary>
        private void ch4PG_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ch4PG.SelectedIndex == -1)
                return;
            bAddrChange = true;
            IndexPG[3] = ch4PG.SelectedIndex;
            ch4Coff.Text = "1";
            if (Convert.ToString(ch4PG.Items[ch4PG.SelectedIndex]) == LangHelper.GetEnum("Scope_0001"))
            {
                ch4Addr.Visibility = Visibility.Visible;
                btnBlueShow.Visibility = Visibility.Visible;
                ch4Addr.Text = customAddr[3];
                if (customAddr[3] != "")
                    PGAddr[3] = (UInt16)Convert.ToUInt32(customAddr[3].Substring(2), 16);
                if (true == chkBox4.IsChecked)
                    Sign[3] = 1;
                SetFun(4);
                ChType[3] = 2;
            }
            else
            {
                ch4Addr.Visibility = Visibility.Hidden;
                btnBlueShow.Visibility = Visibility.Visible;
                if (Convert.ToString(ch4PG.Items[ch4PG.SelectedIndex]) == LangHelper.GetEnum("Scope_0000"))
                {
                    btRelat2.Content = "-";
                    iRelat2 = 0;
                    ChType[3] = -1;
                    ch4Coff.Text = "0";                      
                }
                else
                {
                    ChType[3] = 2;
                    PGAddr[3] = Convert.ToUInt16((ch4PG.SelectedIndex-2));
                }
            }
        }

        // 用于从列表中查找相应的地址及系数、偏移量
        public void SetComboBox(string str, int nCh)
        {
            // Applies a saved channel description
            // "address,coefficient,offset[,condition,value[,type]]" to channel nCh (0 to 3). The
            // address is hex, with or without a 0x prefix, and must fit 16 bits. A description
            // with fewer than three fields throws IndexOutOfRangeException.
            int uAddr;
            int index = -1;
            string[] strSplit = str.Split(',');
            uAddr = Convert.ToUInt16(strSplit[0], 16);
            // Searches dicAddr for the same numeric address, so "0x9403" and "9403" both match.
            // Key 0 holds "0", so address 0 selects the first entry. Every dicAddr value must
            // parse as hex, or the search throws FormatException.
            for (int i = 0; i < dicAddr.Count; i++)
            {
                if (uAddr == Convert.ToUInt16(dicAddr[i], 16))
                {
                    index = i;
                    break;
                }
            }
            // An address that is not in the list falls back to the Scope_0001 entry, and the
            // address is then written into the typed address box below.
            if (index == -1)
            {
                index = 1;
            }

            if (nCh == 0)
            {
                // The selection is set before the coefficient, because the selection handler
                // overwrites ch1Coff with the entry's scale, or with "1" for the typed entry.
                // Writing strSplit[1] afterwards lets the saved coefficient win. If index equals
                // the current selection, no handler runs.
                ch1.SelectedIndex = index;
                if (index == 1)
                {
                    // Example: "1A2B,1,0" with no matching entry selects Scope_0001, shows
                    // "0x1a2b" and sets Addr[0] to 0x1A2B, replacing the value the handler took
                    // from customAddr.
                    ch1Addr.Text = "0x" + Convert.ToString(uAddr, 16);
                    this.Addr[0] = Convert.ToUInt16(uAddr);
                }
                ch1Coff.Text = strSplit[1];
                // Focus moves back and forth between the boxes so that each edited box loses
                // focus. A LostFocus handler such as ch1Addr_LostFocus, which checks for these box
                // names, can then send the box's value.
                ch1Coff.Focus();
                ch1Offset.Text = strSplit[2];
                bAddrChange = true;
                ch1Offset.Focus();
                bAddrChange = true;
                ch1Coff.Focus();
                // Descriptions with only three or four fields stop here and leave the condition
                // untouched.
                if (strSplit.Length < 5)
                    return;
                ch1Condition.SelectedIndex = Convert.ToInt16(strSplit[3]);
                ch1Val.Text = strSplit[4];
                bAddrChange = true;
                ch1Val.Focus();
                // A sixth field selects the type box for channels 1 and 2. The channel 3 and 4
                // branches below read no sixth field.
                if (strSplit.Length > 5)
                    ch1Type.SelectedIndex = Convert.ToInt16(strSplit[5]);
            }
            else if (nCh == 1)
            {
                ch2.SelectedIndex = index;
                if (index == 1)
                {
                    ch2Addr.Text = "0x" + Convert.ToString(uAddr, 16);
                    this.Addr[1] = Convert.ToUInt16(uAddr);
                }
                ch2Coff.Text = strSplit[1];
                ch2Coff.Focus();
                ch2Offset.Text = strSplit[2];
                bAddrChange = true;
                ch2Offset.Focus();
                bAddrChange = true;
                ch2Coff.Focus();
                if (strSplit.Length < 5)
                    return;
                ch2Condition.SelectedIndex = Convert.ToInt16(strSplit[3]);
                ch2Val.Text = strSplit[4];
                bAddrChange = true;
                ch2Val.Focus();
                if (strSplit.Length > 5)
                    ch2Type.SelectedIndex = Convert.ToInt16(strSplit[5]);
            }
            else if (nCh == 2)
            {
                ch3.SelectedIndex = index;
                if (index == 1)
                {
                    ch3Addr.Text = "0x" + Convert.ToString(uAddr, 16);
                    this.Addr[2] = Convert.ToUInt16(uAddr);
                }
                ch3Coff.Text = strSplit[1];
                ch3Coff.Focus();
                ch3Offset.Text = strSplit[2];
                bAddrChange = true;
                ch3Offset.Focus();
                bAddrChange = true;
                ch3Coff.Focus();
                if (strSplit.Length < 5)
                    return;
                ch3Condition.SelectedIndex = Convert.ToInt16(strSplit[3]);
                ch3Val.Text = strSplit[4];
                bAddrChange = true;
                ch3Val.Focus();
            }
            else if (nCh == 3)
            {
                ch4.SelectedIndex = index;
                if (index == 1)
                {
                    ch4Addr.Text = "0x" + Convert.ToString(uAddr, 16);
                    this.Addr[3] = Convert.ToUInt16(uAddr);
                }
                ch4Coff.Text = strSplit[1];
                ch4Coff.Focus();
                ch4Offset.Text = strSplit[2];
                bAddrChange = true;
                ch4Offset.Focus();
                bAddrChange = true;
                ch4Coff.Focus();
                if (strSplit.Length < 5)
                    return;
                ch4Condition.SelectedIndex = Convert.ToInt16(strSplit[3]);
                ch4Val.Text = strSplit[4];
                bAddrChange = true;
                ch4Val.Focus();
            }
        }
        // 通过下拉框索引变化从字典表中提取地址
        private void getAddrFun(int cnt, int index)
        {
            // Loads channel slot index (0 to 3) from ch list position cnt. The address comes from
            // dicAddr parsed as hex, the scale from dicRec, and Sign from the channel's checkbox.
            // cnt must be a dictionary key, and an address above 0xFFFF makes Convert.ToUInt16
            // throw OverflowException out of the calling selection handler.
            this.Index[index] = cnt;
            this.Addr[index] = Convert.ToUInt16(dicAddr[cnt], 16);
            this.Resolution[index] = Convert.ToDouble(dicRec[cnt]);
            if(index == 0)
            {
                if (true == chkBox1.IsChecked)
                    Sign[index] = 1;
                else
                    Sign[index] = 0;
            }
            else if(index == 1)
            {
                if (true == chkBox2.IsChecked)
                    Sign[index] = 1;
                else
                    Sign[index] = 0;
            }
            else if (index == 2)
            {
                if (true == chkBox3.IsChecked)
                    Sign[index] = 1;
                else
                    Sign[index] = 0;
            }
            else if (index == 3)
            {
                if (true == chkBox4.IsChecked)
                    Sign[index] = 1;
                else
                    Sign[index] = 0;
            }
            // Sign was just copied from the checkbox, so both branches only refresh the box's
            // label and state, then write the scale as the coefficient and send everything with
            // SetFun. For example, an entry with scale "0.01" sets ch1Coff to 0.01 and SetFun(1)
            // sends 0.01 as flag 0; the first entry sends 0.
            if (Sign[index] == 1)
            {
                if (index == 0)
                {
                    chkBox1.Content = LangHelper.GetEnum("Scope_0003");
                    chkBox1.IsChecked = true;
                    ch1Coff.Text = Convert.ToString(Resolution[0]);
                    SetFun(1);
                }
                else if (index == 1)
                {
                    chkBox2.Content = LangHelper.GetEnum("Scope_0003");
                    chkBox2.IsChecked = true;
                    ch2Coff.Text = Convert.ToString(Resolution[1]);
                    SetFun(2);
                }
                else if (index == 2)
                {
                    chkBox3.Content = LangHelper.GetEnum("Scope_0003");
                    chkBox3.IsChecked = true;
                    ch3Coff.Text = Convert.ToString(Resolution[2]);
                    SetFun(3);
                }
                else if (index == 3)
                {
                    chkBox4.Content = LangHelper.GetEnum("Scope_0003");
                    chkBox4.IsChecked = true;
                    ch4Coff.Text = Convert.ToString(Resolution[3]);
                    SetFun(4);
                }
            }
            else
            {
                if (index == 0)
                {
                    chkBox1.Content = LangHelper.GetEnum("Scope_0007");
                    chkBox1.IsChecked = false;
                    ch1Coff.Text = Convert.ToString(Resolution[0]);
                    SetFun(1);
                }
                else if (index == 1)
                {
                    chkBox2.Content = LangHelper.GetEnum("Scope_0007");
                    chkBox2.IsChecked = false;
                    ch2Coff.Text = Convert.ToString(Resolution[1]);
                    SetFun(2);
                }
                else if (index == 2)
                {
                    chkBox3.Content = LangHelper.GetEnum("Scope_0007");
                    chkBox3.IsChecked = false;
                    ch3Coff.Text = Convert.ToString(Resolution[2]);
                    SetFun(3);
                }
                else if (index == 3)
                {
                    chkBox4.Content = LangHelper.GetEnum("Scope_0007");
                    chkBox4.IsChecked = false;
                    ch4Coff.Text = Convert.ToString(Resolution[3]);
                    SetFun(4);
                }
            }
        }

        private void btnMinus_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Enter handler shared by the address, coefficient, offset and value boxes of all four
        /// channels, which it tells apart by control name. Other keys are ignored.
        /// </summary>
        private void chAddr_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox tx = sender as TextBox;
            string strText;
            if (e.Key == Key.Return)
            {
                // Focus moves to txtFocus before the text is read, so the edited box is no longer
                // focused when its value is applied.
                txtFocus.Focus();
                if (tx.Name == "ch1Addr")
                {
                    strText = ch1Addr.Text;
                    // When the text contains 0x or 0X, its first two characters are dropped to
                    // remove a leading prefix, and the rest is parsed as hex.
                    if (strText.Contains("0x") || strText.Contains("0X"))
                        strText = strText.Substring(2);
                    if (strText != "")
                    {
                        // Addr[0] is always parsed as 16 bits, and the active type's own array is
                        // parsed as well. Parse failures are swallowed and the arrays keep their
                        // old values. Text above FFFF throws on the first parse, so the CM and PG
                        // assignments are skipped too.
                        try
                        {
                            this.Addr[0] = Convert.ToUInt16(strText, 16);
                            if (ChType[0] == 1)
                                this.CMAddr[0] = Convert.ToUInt32(strText, 16);
                            else if (ChType[0] == 2)
                                PGAddr[0] = Convert.ToUInt16(strText, 16);
                        }
                        catch { }
                        // A typed address has scale 1. customAddr is rebuilt from Addr[0] in
                        // lowercase hex: the text "0X1A2" gives Addr 0x1A2 and customAddr "0x1a2".
                        Resolution[0] = 1;                        
                        if (true == chkBox1.IsChecked)
                            Sign[0] = 1;
                        else
                            Sign[0] = 0;
                        customAddr[0] = "0x" + Convert.ToString(Addr[0], 16);
                    }
                    else
                    {
                        // Empty text leaves the stored addresses unchanged and only shows
                        // Scope_0006.
                        MessageBox.Show(LangHelper.GetEnum("Scope_0006"));
                    }
                }
                // The channel 2 to 4 blocks repeat the channel 1 steps on their own array slots
                // and boxes.
                if (tx.Name == "ch2Addr")
                {
                    strText = ch2Addr.Text;
                    if (strText.Contains("0x") || strText.Contains("0X"))
                        strText = strText.Substring(2);
                    if (strText != "")
                    {
                        try
                        {
                            this.Addr[1] = Convert.ToUInt16(strText, 16);
                            if (ChType[1] == 1)
                                this.CMAddr[1] = Convert.ToUInt32(strText, 16);
                            else if (ChType[1] == 2)
                                PGAddr[1] = Convert.ToUInt16(strText, 16);
                        }
                        catch { }
                        Resolution[1] = 1;
                        if (true == chkBox2.IsChecked)
                            Sign[1] = 1;
                        else
                            Sign[1] = 0;
                        customAddr[1] = "0x" + Convert.ToString(Addr[1], 16);
                    }
                    else
                    {
                        MessageBox.Show(LangHelper.GetEnum("Scope_0006"));
                    }
                }
                if (tx.Name == "ch3Addr")
                {
                    strText = ch3Addr.Text;
                    if (strText.Contains("0x") || strText.Contains("0X"))
                        strText = strText.Substring(2);
                    if (strText != "")
                    {
                        try
                        {
                            this.Addr[2] = Convert.ToUInt16(strText, 16);
                            if (ChType[2] == 1)
                                this.CMAddr[2] = Convert.ToUInt32(strText, 16);
                            else if (ChType[2] == 2)
                                PGAddr[2] = Convert.ToUInt16(strText, 16);
                        }
                        catch { }
                        Resolution[2] = 1;                        
                        if (true == chkBox3.IsChecked)
                            Sign[2] = 1;
                        else
                            Sign[2] = 0;
                        customAddr[2] = "0x" + Convert.ToString(Addr[2], 16);
                    }
                    else
                    {
                        MessageBox.Show(LangHelper.GetEnum("Scope_0006"));
                    }
                }
                if (tx.Name == "ch4Addr")
                {
                    strText = ch4Addr.Text;
                    if (strText.Contains("0x") || strText.Contains("0X"))
                        strText = strText.Substring(2);
                    if (strText != "")
                    {
                        try
                        {
                            this.Addr[3] = Convert.ToUInt16(strText, 16);
                            if (ChType[3] == 1)
                                this.CMAddr[3] = Convert.ToUInt32(strText, 16);
                            else if (ChType[3] == 2)
                                PGAddr[3] = Convert.ToUInt16(strText, 16);
                        }
                        catch { }
                        Resolution[3] = 1;                        
                        if (true == chkBox4.IsChecked)
                            Sign[3] = 1;
                        else
                            Sign[3] = 0;
                        customAddr[3] = "0x" + Convert.ToString(Addr[3], 16);
                    }
                    else
                    {
                        MessageBox.Show(LangHelper.GetEnum("Scope_0006"));
                    }
                }
                // Coefficient and offset boxes send type 9, using flag 2 × (channel − 1) for the
                // coefficient and one more for the offset, so ch1Coff uses 0 and ch4Offset uses 7.
                // A value that does not parse shows Watch_0007 and puts focus back in the box,
                // leaving the text for the user to correct.
                if (tx.Name == "ch1Coff")
                {
                    try
                    {
                        OnScopeCallback(9, 0, Convert.ToDouble(ch1Coff.Text));
                    }
                    catch
                    {
                        MessageBox.Show(LangHelper.GetEnum("Watch_0007"));
                        tx.Focus();
                        return;
                    }
                }
                if (tx.Name == "ch1Offset")
                {
                    try
                    {
                        OnScopeCallback(9, 1, Convert.ToDouble(ch1Offset.Text));
                    }
                    catch
                    {
                        MessageBox.Show(LangHelper.GetEnum("Watch_0007"));
                        tx.Focus();
                        return;
                    }
                }
                if (tx.Name == "ch2Coff")
                {
                    try
                    {
                        OnScopeCallback(9, 2, Convert.ToDouble(ch2Coff.Text));
                    }
                    catch
                    {
                        MessageBox.Show(LangHelper.GetEnum("Watch_0007"));
                        tx.Focus();
                        return;
                    }
                }
                if (tx.Name == "ch2Offset")
                {
                    try
                    {
                        OnScopeCallback(9, 3, Convert.ToDouble(ch2Offset.Text));
                    }
                    catch
                    {
                        MessageBox.Show(LangHelper.GetEnum("Watch_0007"));
                        tx.Focus();
                        return;
                    }
                }
                if (tx.Name == "ch3Coff")
                {
                    try
                    {
                        OnScopeCallback(9, 4, Convert.ToDouble(ch3Coff.Text));
                    }
                    catch
                    {
                        MessageBox.Show(LangHelper.GetEnum("Watch_0007"));
                        tx.Focus();
                        return;
                    }
                }
                if (tx.Name == "ch3Offset")
                {
                    try
                    {
                        OnScopeCallback(9, 5, Convert.ToDouble(ch3Offset.Text));
                    }
                    catch
                    {
                        MessageBox.Show(LangHelper.GetEnum("Watch_0007"));
                        tx.Focus();
                        return;
                    }
                }
                if (tx.Name == "ch4Coff")
                {
                    try
                    {
                        OnScopeCallback(9, 6, Convert.ToDouble(ch4Coff.Text));
                    }
                    catch
                    {
                        MessageBox.Show(LangHelper.GetEnum("Watch_0007"));
                        tx.Focus();
                        return;
                    }
                }
                if (tx.Name == "ch4Offset")
                {
                    try
                    {
                        OnScopeCallback(9, 7, Convert.ToDouble(ch4Offset.Text));
                    }
                    catch
                    {
                        MessageBox.Show(LangHelper.GetEnum("Watch_0007"));
                        tx.Focus();
                        return;
                    }
                }
                // Value boxes go through SetCondition, which parses the text as hex with a 0x
                // prefix or as a decimal number and sends it with the channel's type 15 report.
                // Its exceptions land in this catch.
                if (tx.Name == "ch1Val")
                {
                    try
                    {
                        SetCondition(1);
                    }
                    catch
                    {
                        MessageBox.Show(LangHelper.GetEnum("Watch_0007"));
                        tx.Focus();
                        return;
                    }
                }
                if (tx.Name == "ch2Val")
                {
                    try
                    {
                        SetCondition(2);
                    }
                    catch
                    {
                        MessageBox.Show(LangHelper.GetEnum("Watch_0007"));
                        tx.Focus();
                        return;
                    }
                }
                if (tx.Name == "ch3Val")
                {
                    try
                    {
                        SetCondition(3);
                    }
                    catch
                    {
                        MessageBox.Show(LangHelper.GetEnum("Watch_0007"));
                        tx.Focus();
                        return;
                    }
                }
                if (tx.Name == "ch4Val")
                {
                    try
                    {
                        SetCondition(4);
                    }
                    catch
                    {
                        MessageBox.Show(LangHelper.GetEnum("Watch_0007"));
                        tx.Focus();
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Toggle shared by the four show buttons, ignored while curve1.bStart is true. A button
        /// labelled Scope_0005 sends type 8 with an odd flag (green 1, yellow 3, red 5, blue 7) and
        /// relabels itself Scope_0004. Pressed again, it sends the next even flag and returns to
        /// Scope_0005.
        /// </summary>
        private void btnShow_Click(object sender, RoutedEventArgs e)
        {
            if (curve1.bStart == true)
                return;
            Button bt = sender as Button;
            // The current label decides the direction, so the button text doubles as the toggle
            // state.
            if (bt.Content.ToString() == LangHelper.GetEnum("Scope_0005"))
            {
                if (bt.Name == "btnGreenShow")
                {
                    // Nothing is sent and the label stays unchanged while the channel's data
                    // source has no points. Green reads dataSource1, yellow dataSource2, red
                    // dataSource4 and blue dataSource5.
                    if (curve1.dataSource1.Collection.Count() == 0)
                        return;
                    OnScopeCallback(8, 1);
                }
                else if (bt.Name == "btnYellowShow")
                {
                    if (curve1.dataSource2.Collection.Count() == 0)
                        return;
                    OnScopeCallback(8, 3);
                }
                else if (bt.Name == "btnRedShow")
                {
                    if (curve1.dataSource4.Collection.Count() == 0)
                        return;
                    OnScopeCallback(8, 5);
                }
                else if (bt.Name == "btnBlueShow")
                {
                    if (curve1.dataSource5.Collection.Count() == 0)
                        return;
                    OnScopeCallback(8, 7);
                }
                bt.Content = LangHelper.GetEnum("Scope_0004");
            }
            else
            {
                // The label is switched back before the report, and this direction does not need
                // any data points.
                bt.Content = LangHelper.GetEnum("Scope_0005");
                if (bt.Name == "btnGreenShow")
                    OnScopeCallback(8, 2);
                else if (bt.Name == "btnYellowShow")
                    OnScopeCallback(8, 4);
                else if (bt.Name == "btnRedShow")
                    OnScopeCallback(8, 6);
                else if (bt.Name == "btnBlueShow")
                    OnScopeCallback(8, 8);
            }
        }

        /// <summary>
        /// Shared by the four condition boxes. With a selection and a subscribed host, it sends
        /// type 15 with the channel slot (0 to 3) and 1 when position 5 is chosen, otherwise 0,
        /// then type 10 with the position. For example, ch3Condition at 5 gives (15, 2, 1) and then
        /// (10, 2, 5).
        /// </summary>
        private void chCondition_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            if (cb.Name == "ch1Condition")
            {
                // The null test lets ReadIni restore condition positions from the constructor,
                // before any host is attached.
                if (cb.SelectedIndex != -1 && OnScopeCallback != null)
                {
                    if (cb.SelectedIndex == 5)
                        OnScopeCallback(15, 0, 1);
                    else
                        OnScopeCallback(15, 0, 0);
                    OnScopeCallback(10, 0, cb.SelectedIndex);
                }
                // Position 0 hides the value box; every other position, -1 included, shows it.
                if (cb.SelectedIndex == 0)
                    ch1Val.Visibility = Visibility.Hidden;
                else
                    ch1Val.Visibility = Visibility.Visible;
            }
            else if (cb.Name == "ch2Condition")
            {
                if (cb.SelectedIndex != -1 && OnScopeCallback != null)
                {
                    if (cb.SelectedIndex == 5)
                        OnScopeCallback(15, 1, 1);
                    else
                        OnScopeCallback(15, 1, 0);
                    OnScopeCallback(10, 1, cb.SelectedIndex);
                }
                if (cb.SelectedIndex == 0)
                    ch2Val.Visibility = Visibility.Hidden;
                else
                    ch2Val.Visibility = Visibility.Visible;
            }
            else if (cb.Name == "ch3Condition")
            {
                if (cb.SelectedIndex != -1 && OnScopeCallback != null)
                {
                    if (cb.SelectedIndex == 5)
                        OnScopeCallback(15, 2, 1);
                    else
                        OnScopeCallback(15, 2, 0);
                    OnScopeCallback(10, 2, cb.SelectedIndex);
                }
                if (cb.SelectedIndex == 0)
                    ch3Val.Visibility = Visibility.Hidden;
                else
                    ch3Val.Visibility = Visibility.Visible;
            }
            else if (cb.Name == "ch4Condition")
            {
                if (cb.SelectedIndex != -1 && OnScopeCallback != null)
                {
                    if (cb.SelectedIndex == 5)
                        OnScopeCallback(15, 3, 1);
                    else
                        OnScopeCallback(15, 3, 0);
                    OnScopeCallback(10, 3, cb.SelectedIndex);
                }
                if (cb.SelectedIndex == 0)
                    ch4Val.Visibility = Visibility.Hidden;
                else
                    ch4Val.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Click handler shared by the four sign boxes. It updates only the label and the matching
        /// Sign slot, and nothing is sent to the host from here.
        /// </summary>
        private void chkBox1_Click(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            if (true == cb.IsChecked)
            {
                cb.Content = LangHelper.GetEnum("Scope_0003");
                if (cb.Name == "chkBox1")
                    Sign[0] = 1;
                else if (cb.Name == "chkBox2")
                    Sign[1] = 1;
                else if (cb.Name == "chkBox3")
                    Sign[2] = 1;
                else if (cb.Name == "chkBox4")
                    Sign[3] = 1;
            }
            else
            {
                cb.Content = LangHelper.GetEnum("Scope_0007");
                if (cb.Name == "chkBox1")
                    Sign[0] = 0;
                else if (cb.Name == "chkBox2")
                    Sign[1] = 0;
                else if (cb.Name == "chkBox3")
                    Sign[2] = 0;
                else if (cb.Name == "chkBox4")
                    Sign[3] = 0;
            }
        }

        /// <summary>
        /// LostFocus handler shared by the address, coefficient, offset and value boxes of all
        /// channels, told apart by name. Unlike the Enter handler, it parses an address only into
        /// the array of the active type and reports parse failures. It also restores a fallback
        /// text when a numeric box does not parse.
        /// </summary>
        private void ch1Addr_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox tx = sender as TextBox;
            // txtFocus takes the focus first. When parsing later fails, tx.Focus() hands focus
            // back to the box, which by then holds its fallback text.
            txtFocus.Focus();
            string strText;
            if (tx.Name == "ch1Addr")
            {
                strText = ch1Addr.Text;
                if (strText.Contains("0x") || strText.Contains("0X"))
                    strText = strText.Substring(2);
                if (strText != "")
                {
                    try
                    {
                        // ChType picks the target: 0 fills Addr, 1 fills the 32-bit CMAddr, and 2
                        // fills PGAddr. With -1 nothing is parsed, but customAddr is still rebuilt
                        // below from Addr.
                        if (ChType[0] == 0)
                            this.Addr[0] = Convert.ToUInt16(strText, 16);                        
                        else if (ChType[0] == 1)
                            this.CMAddr[0] = Convert.ToUInt32(strText, 16);
                        else if (ChType[0] == 2)
                            this.PGAddr[0] = Convert.ToUInt16(strText, 16);
                    }
                    catch
                    {
                        MessageBox.Show(LangHelper.GetEnum("Watch_0007"));
                    }
                    Resolution[0] = 1;                    
                    if (true == chkBox1.IsChecked)
                        Sign[0] = 1;
                    else
                        Sign[0] = 0;
                    // customAddr is rebuilt from the value just stored for the active type, in
                    // lowercase hex. ChType 1 with the text "1A2B3" gives CMAddr 0x1A2B3 and
                    // customAddr "0x1a2b3". After a failed parse, it reflects the previous value.
                    customAddr[0] = "0x" + Convert.ToString(ChType[0] == 1 ? CMAddr[0] : ChType[0] == 2 ? PGAddr[0] : Addr[0], 16);
                    // Only channel 1 gets a tooltip: the NoteTable text for Addr[0] when one
                    // exists, otherwise an empty tooltip.
                    if (ChType[0] == 0)
                    {
                        if (this.NoteTable.ContainsKey(Addr[0]))
                        {
                            ch1Addr.ToolTip = NoteTable[Addr[0]];
                        }
                        else
                        {
                            ch1Addr.ToolTip = "";
                        }
                    }
				}
				else
				{
					MessageBox.Show(LangHelper.GetEnum("Scope_0006"));
				}
			}
			// Channels 2 to 4 repeat the address steps without the tooltip.
			if (tx.Name == "ch2Addr")
			{
				strText = ch2Addr.Text;
				if (strText.Contains("0x") || strText.Contains("0X"))
					strText = strText.Substring(2);
				if (strText != "")
                {
                    try
                    {
                        if (ChType[1] == 0)
                            this.Addr[1] = Convert.ToUInt16(strText, 16);                        
                        else if (ChType[1] == 1)
                            this.CMAddr[1] = Convert.ToUInt32(strText, 16);
                        else if (ChType[1] == 2)
                            this.PGAddr[1] = Convert.ToUInt16(strText, 16);
                    }
                    catch
                    {
                        MessageBox.Show(LangHelper.GetEnum("Watch_0007"));
                    }
                    Resolution[1] = 1;                    
                    if (true == chkBox2.IsChecked)
                        Sign[1] = 1;
                    else
                        Sign[1] = 0;
                    customAddr[1] = "0x" + Convert.ToString(ChType[1] == 1 ? CMAddr[1] : ChType[1] == 2 ? PGAddr[1] : Addr[1], 16);

                }
				else
				{
					MessageBox.Show(LangHelper.GetEnum("Scope_0006"));
				}
			}
			if (tx.Name == "ch3Addr")
			{
				strText = ch3Addr.Text;
				if (strText.Contains("0x") || strText.Contains("0X"))
					strText = strText.Substring(2);
				if (strText != "")
                {
                    try
                    {
                        if (ChType[2] == 0)
                            this.Addr[2] = Convert.ToUInt16(strText, 16);
                        if (ChType[2] == 1)
                            this.CMAddr[2] = Convert.ToUInt32(strText, 16);
                        else if (ChType[2] == 2)
                            this.PGAddr[2] = Convert.ToUInt16(strText, 16);
                    }
                    catch
                    {
                        MessageBox.Show(LangHelper.GetEnum("Watch_0007"));
                    }
                    Resolution[2] = 1;                    
                    if (true == chkBox3.IsChecked)
                        Sign[2] = 1;
                    else
                        Sign[2] = 0;
                    customAddr[2] = "0x" + Convert.ToString(ChType[2] == 1 ? CMAddr[2] : ChType[2] == 2 ? PGAddr[2] : Addr[2], 16);

                }
				else
				{
					MessageBox.Show(LangHelper.GetEnum("Scope_0006"));
				}
			}
			if (tx.Name == "ch4Addr")
			{
				strText = ch4Addr.Text;
				if (strText.Contains("0x") || strText.Contains("0X"))
					strText = strText.Substring(2);
				if (strText != "")
                {
                    try
                    {
                        if (ChType[3] == 0)
                            this.Addr[3] = Convert.ToUInt16(strText, 16);
                        else if (ChType[3] == 1)
                            this.CMAddr[3] = Convert.ToUInt32(strText, 16);
                        else if (ChType[3] == 2)
                            this.PGAddr[3] = Convert.ToUInt16(strText, 16);
                    }
                    catch
                    {
                        MessageBox.Show(LangHelper.GetEnum("Watch_0007"));
                    }
                    Resolution[3] = 1;                    
                    if (true == chkBox4.IsChecked)
                        Sign[3] = 1;
                    else
                        Sign[3] = 0;
                    customAddr[3] = "0x" + Convert.ToString(ChType[3] == 1 ? CMAddr[3] : ChType[3] == 2 ? PGAddr[3] : Addr[3], 16);

                }
				else
				{
					MessageBox.Show(LangHelper.GetEnum("Scope_0006"));
				}
			}
			// A coefficient that parses is sent as type 9 and remembered in Coff1str. One that
			// does not parse is replaced by the last remembered text, which is the last value that
			// passed here or through InitFun.
			if (tx.Name == "ch1Coff")
			{
				try
				{
					OnScopeCallback(9, 0, Convert.ToDouble(ch1Coff.Text));
					Coff1str = ch1Coff.Text;
				}
				catch
				{
					MessageBox.Show(LangHelper.GetEnum("Watch_0007"));
                    ch1Coff.Text = Coff1str;
					tx.Focus();
					return;
				}
			}
			// An offset that does not parse is reset to "0" instead of a remembered value, and
			// that "0" is not sent until the box is committed again.
			if (tx.Name == "ch1Offset")
			{
				try
				{
					OnScopeCallback(9, 1, Convert.ToDouble(ch1Offset.Text));
				}
				catch
				{
					MessageBox.Show(LangHelper.GetEnum("Watch_0007"));
					ch1Offset.Text = "0";
					tx.Focus();
					return;
				}
			}
			if (tx.Name == "ch2Coff")
			{
				try
				{
					OnScopeCallback(9, 2, Convert.ToDouble(ch2Coff.Text));
					Coff2str = ch2Coff.Text;
				}
				catch
				{
					MessageBox.Show(LangHelper.GetEnum("Watch_0007"));
					ch2Coff.Text = Coff2str;
					tx.Focus();
					return;
				}
			}
			if (tx.Name == "ch2Offset")
			{
				try
				{
					OnScopeCallback(9, 3, Convert.ToDouble(ch2Offset.Text));
				}
				catch
				{
					MessageBox.Show(LangHelper.GetEnum("Watch_0007"));
					ch2Offset.Text = "0";
					tx.Focus();
					return;
				}
			}
			if (tx.Name == "ch3Coff")
			{
				try
				{
					OnScopeCallback(9, 4, Convert.ToDouble(ch3Coff.Text));
					Coff3str = ch3Coff.Text;
				}
				catch
				{
					MessageBox.Show(LangHelper.GetEnum("Watch_0007"));
					ch3Coff.Text = Coff3str;
					tx.Focus();
					return;
				}
			}
			if (tx.Name == "ch3Offset")
			{
				try
				{
					OnScopeCallback(9, 5, Convert.ToDouble(ch3Offset.Text));
				}
				catch
				{
					MessageBox.Show(LangHelper.GetEnum("Watch_0007"));
					ch3Offset.Text = "0";
					tx.Focus();
					return;
				}
			}
			if (tx.Name == "ch4Coff")
			{
				try
				{
					OnScopeCallback(9, 6, Convert.ToDouble(ch4Coff.Text));
					Coff4str = ch4Coff.Text;
				}
				catch
				{
					MessageBox.Show(LangHelper.GetEnum("Watch_0007"));
					ch4Coff.Text = Coff4str;
					tx.Focus();
					return;
				}
			}
			if (tx.Name == "ch4Offset")
			{
				try
				{
					OnScopeCallback(9, 7, Convert.ToDouble(ch4Offset.Text));
				}
				catch
				{
					MessageBox.Show(LangHelper.GetEnum("Watch_0007"));
					ch4Offset.Text = "0";
					tx.Focus();
					return;
				}
			}
			// A value box that fails in SetCondition is reset to "0" and focused again, and the
			// reset value is not sent.
			if (tx.Name == "ch1Val")
			{
				try
				{
					SetCondition(1);
				}
				catch
				{
					MessageBox.Show(LangHelper.GetEnum("Watch_0007"));
					ch1Val.Text = "0";
					tx.Focus();
					return;
				}
			}
			if (tx.Name == "ch2Val")
			{
				try
				{
					SetCondition(2);
				}
				catch
				{
					MessageBox.Show(LangHelper.GetEnum("Watch_0007"));
					ch2Val.Text = "0";
					tx.Focus();
					return;
				}
			}
			if (tx.Name == "ch3Val")
			{
				try
				{
					SetCondition(3);
				}
				catch
				{
					MessageBox.Show(LangHelper.GetEnum("Watch_0007"));
					ch3Val.Text = "0";
					tx.Focus();
					return;
				}
			}
			if (tx.Name == "ch4Val")
			{
				try
				{
					SetCondition(4);
				}
				catch
				{
					MessageBox.Show(LangHelper.GetEnum("Watch_0007"));
					ch4Val.Text = "0";
					tx.Focus();
				}
			}
		}

        // 变量设置回调函数
        private void SetFun(int iflag)
        {
            // Sends one channel's full setting. The coefficient goes as type 9 with flag 2(n−1)
            // and the offset with flag 2(n−1)+1, then the condition value goes through
            // SetCondition, and finally type 16 with channel number n. The first failure shows
            // Watch_0007, focuses the failing box and returns. For n = 3: flags 4 and 5, then (9,
            // 10, value) and (15, 2, …), then (16, 3).
            if (iflag == 1)
            {
                try
                {
                    OnScopeCallback(9, 0, Convert.ToDouble(ch1Coff.Text));

                }
                catch
                {
                    MessageBox.Show(LangHelper.GetEnum("Watch_0007"));
                    ch1Coff.Focus();
                    return;
                }
                try
                {
                    OnScopeCallback(9, 1, Convert.ToDouble(ch1Offset.Text));
                }
                catch
                {
                    MessageBox.Show(LangHelper.GetEnum("Watch_0007"));
                    ch1Offset.Focus();
                    return;
                }
                try
                {
                    SetCondition(1);
                }
                catch
                {
                    MessageBox.Show(LangHelper.GetEnum("Watch_0007"));
                    ch1Val.Focus();
                    return;
                }
                // This line is reached only when all three steps above succeeded, so the host gets
                // type 16 only after a complete set of values for the channel.
                OnScopeCallback(16, 1);
            }
            else if(iflag == 2)
            {
                try
                {
                    OnScopeCallback(9, 2, Convert.ToDouble(ch2Coff.Text));

                }
                catch
                {
                    MessageBox.Show(LangHelper.GetEnum("Watch_0007"));
                    ch2Coff.Focus();
                    return;
                }
                try
                {
                    OnScopeCallback(9, 3, Convert.ToDouble(ch2Offset.Text));
                }
                catch
                {
                    MessageBox.Show(LangHelper.GetEnum("Watch_0007"));
                    ch2Offset.Focus();
                    return;
                }
                try
                {
                    SetCondition(2);
                }
                catch
                {
                    MessageBox.Show(LangHelper.GetEnum("Watch_0007"));
                    ch2Val.Focus();
                    return;
                }
                OnScopeCallback(16, 2);
            }
            else if(iflag == 3)
            {
                try
                {
                    OnScopeCallback(9, 4, Convert.ToDouble(ch3Coff.Text));
                }
                catch
                {
                    MessageBox.Show(LangHelper.GetEnum("Watch_0007"));
                    ch3Coff.Focus();
                    return;
                }
                try
                {
                    OnScopeCallback(9, 5, Convert.ToDouble(ch3Offset.Text));
                }
                catch
                {
                    MessageBox.Show(LangHelper.GetEnum("Watch_0007"));
                    ch3Offset.Focus();
                    return;
                }
                try
                {
                    SetCondition(3);
                }
                catch
                {
                    MessageBox.Show(LangHelper.GetEnum("Watch_0007"));
                    ch3Val.Focus();
                    return;
                }
                OnScopeCallback(16, 3);
            }
            else if(iflag == 4)
            {
                try
                {
                    OnScopeCallback(9, 6, Convert.ToDouble(ch4Coff.Text));
                }
                catch
                {
                    MessageBox.Show(LangHelper.GetEnum("Watch_0007"));
                    ch4Coff.Focus();
                    return;
                }
                try
                {
                    OnScopeCallback(9, 7, Convert.ToDouble(ch4Offset.Text));
                }
                catch
                {
                    MessageBox.Show(LangHelper.GetEnum("Watch_0007"));
                    ch4Offset.Focus();
                    return;
                }
                try
                {
                    SetCondition(4);
                }
                catch
                {
                    MessageBox.Show(LangHelper.GetEnum("Watch_0007"));
                    ch4Val.Focus();
                    return;                    
                }
                OnScopeCallback(16, 4);
            }
        }

        /// <summary>
        /// Maps btnSet, btnSet2, btnSet3 and btnSet4 to channels 1 to 4; other senders do nothing.
        /// </summary>
        private void btnSet_Click(object sender, RoutedEventArgs e)
        {
            Button bt = sender as Button;
            if (bt.Name == "btnSet")
            {
                SetFun(1);
            }
            else if(bt.Name == "btnSet2")
            {
                SetFun(2);
            }
            else if(bt.Name == "btnSet3")
            {
                SetFun(3);
            }
            else if(bt.Name == "btnSet4")
            {
                SetFun(4);
            }
        }

        /// <summary>
        /// Sends all four channels in order. Each SetFun call handles its own failures, so a bad
        /// value on one channel still lets the later channels be sent.
        /// </summary>
        public void setAllCh()
        {
            SetFun(1);
            SetFun(2);
            SetFun(3);
            SetFun(4);
        }

        /// <summary>
        /// Forwards type 11 with flag 1. This button, btnNRote (type 12) and btnStop (type 13) each
        /// send one fixed report and change nothing locally.
        /// </summary>
        private void btnRRote_Click(object sender, RoutedEventArgs e)
        {
            OnScopeCallback(11, 1);
        }

        private void btnNRote_Click(object sender, RoutedEventArgs e)
        {
            OnScopeCallback(12, 1);
        }

        private void btnStop_Click(object sender, RoutedEventArgs e)
        {
            OnScopeCallback(13, 1);
        }

        /// <summary>
        /// Toggles the link between channels 1 and 2 between "-" (iRelat1 0) and "+" (iRelat1 1).
        /// The click is ignored in both directions while either ch list is blank or shows the first
        /// entry. Only the ch1 and ch2 lists are checked, whatever source type the channels use.
        /// </summary>
        private void btRelat1_Click(object sender, RoutedEventArgs e)
        {
            if (ch1.Text == "" || ch2.Text == "" || ch1.Text == LangHelper.GetEnum("Scope_0000") || ch2.Text == LangHelper.GetEnum("Scope_0000"))
                return;
            Button bt = sender as Button;
            if (bt.Content.ToString() == "-")
            {
                // Before linking, the first-entry test is repeated on the text of the selected
                // list items rather than on the box text.
                if (Convert.ToString(ch1.Items[ch1.SelectedIndex]) == LangHelper.GetEnum("Scope_0000") || Convert.ToString(ch2.Items[ch2.SelectedIndex]) == LangHelper.GetEnum("Scope_0000"))
                    return;
                bt.Content = "+";
                iRelat1 = 1;
            }
            else if (bt.Content.ToString() == "+")
            {
                bt.Content = "-";
                iRelat1 = 0;
            }
        }


        /// <summary>
        /// Type box handler for all channels. It stores the box position in ChType and IndexType,
        /// shows the matching list (0 for ch, 1 for CM, 2 for PG) and hides the other two. ChType
        /// becomes -1 when the shown list is on its first entry, and the address box shows only
        /// while that list is on position 1. Addresses are not re-read, so the arrays keep the
        /// values from each list's last selection.
        /// </summary>
        private void ChType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = (ComboBox)sender;
            if (cb.SelectedIndex == -1)
                return;
            if (cb.Name == "ch1Type")
            {
                ChType[0] = cb.SelectedIndex;
                // 为了保存选择框的索引和地址，故此用另外两个索引保存
                IndexType[0] = cb.SelectedIndex;
                if (cb.SelectedIndex == 0)
                {
                    ch1.Visibility = Visibility.Visible;
                    ch1CM.Visibility = Visibility.Hidden;
                    ch1PG.Visibility = Visibility.Hidden;
                    // Example: setting ch1Type to 0 while ch1 shows its first entry leaves
                    // IndexType[0] at 0 but ChType[0] at -1, so WriteIni saves "0x0000" as channel
                    // 1's custom address.
                    if (ch1.SelectedIndex == 0)
                        ChType[0] = -1;
                    if (ch1.SelectedIndex == 1)
                        ch1Addr.Visibility = Visibility.Visible;
                    else
                        ch1Addr.Visibility = Visibility.Hidden;
                }
                else if (cb.SelectedIndex == 1)
                {
                    ch1CM.Visibility = Visibility.Visible;
                    ch1.Visibility = Visibility.Hidden;
                    ch1PG.Visibility = Visibility.Hidden;
                    if (ch1CM.SelectedIndex == 0)
                        ChType[0] = -1;
                    if (ch1CM.SelectedIndex == 1)
                        ch1Addr.Visibility = Visibility.Visible;
                    else
                        ch1Addr.Visibility = Visibility.Hidden;
                }
                else if (cb.SelectedIndex == 2)
                {
                    ch1PG.Visibility = Visibility.Visible;
                    ch1CM.Visibility = Visibility.Hidden;
                    ch1.Visibility = Visibility.Hidden;
                    if (ch1PG.SelectedIndex == 0)
                        ChType[0] = -1;
                    if (ch1PG.SelectedIndex == 1)
                        ch1Addr.Visibility = Visibility.Visible;
                    else
                        ch1Addr.Visibility = Visibility.Hidden;
                }
            }
            else if (cb.Name == "ch2Type")
            {
                // Channels 2 to 4 repeat the channel 1 steps with their own lists and address
                // boxes.
                ChType[1] = cb.SelectedIndex;
                // 为了保存选择框的索引和地址，故此用另外两个索引保存
                IndexType[1] = cb.SelectedIndex;
                if (cb.SelectedIndex == 0)
                {
                    ch2.Visibility = Visibility.Visible;
                    ch2CM.Visibility = Visibility.Hidden;
                    ch2PG.Visibility = Visibility.Hidden;
                    if (ch2.SelectedIndex == 0)
                        ChType[1] = -1;
                    if (ch2.SelectedIndex == 1)
                        ch2Addr.Visibility = Visibility.Visible;
                    else
                        ch2Addr.Visibility = Visibility.Hidden;
                }
                else if (cb.SelectedIndex == 1)
                {
                    ch2CM.Visibility = Visibility.Visible;
                    ch2.Visibility = Visibility.Hidden;
                    ch2PG.Visibility = Visibility.Hidden;
                    if (ch2CM.SelectedIndex == 0)
                        ChType[1] = -1;
                    if (ch2CM.SelectedIndex == 1)
                        ch2Addr.Visibility = Visibility.Visible;
                    else
                        ch2Addr.Visibility = Visibility.Hidden;
                }
                else if (cb.SelectedIndex == 2)
                {
                    ch2PG.Visibility = Visibility.Visible;
                    ch2CM.Visibility = Visibility.Hidden;
                    ch2.Visibility = Visibility.Hidden;
                    if (ch2PG.SelectedIndex == 0)
                        ChType[1] = -1;
                    if (ch2PG.SelectedIndex == 1)
                        ch2Addr.Visibility = Visibility.Visible;
                    else
                        ch2Addr.Visibility = Visibility.Hidden;
                }
            }
            else if (cb.Name == "ch3Type")
            {
                ChType[2] = cb.SelectedIndex;
                // 为了保存选择框的索引和地址，故此用另外两个索引保存
                IndexType[2] = cb.SelectedIndex;
                if (cb.SelectedIndex == 0)
                {
                    ch3.Visibility = Visibility.Visible;
                    ch3CM.Visibility = Visibility.Hidden;
                    ch3PG.Visibility = Visibility.Hidden;
                    if (ch3.SelectedIndex == 0)
                        ChType[2] = -1;
                    if (ch3.SelectedIndex == 1)
                        ch3Addr.Visibility = Visibility.Visible;
                    else
                        ch3Addr.Visibility = Visibility.Hidden;
                }
                else if (cb.SelectedIndex == 1)
                {
                    ch3CM.Visibility = Visibility.Visible;
                    ch3.Visibility = Visibility.Hidden;
                    ch3PG.Visibility = Visibility.Hidden;
                    if (ch3CM.SelectedIndex == 0)
                        ChType[2] = -1;
                    if (ch3CM.SelectedIndex == 1)
                        ch3Addr.Visibility = Visibility.Visible;
                    else
                        ch3Addr.Visibility = Visibility.Hidden;
                }
                else if (cb.SelectedIndex == 2)
                {
                    ch3PG.Visibility = Visibility.Visible;
                    ch3CM.Visibility = Visibility.Hidden;
                    ch3.Visibility = Visibility.Hidden;
                    if (ch3PG.SelectedIndex == 0)
                        ChType[2] = -1;
                    if (ch3PG.SelectedIndex == 1)
                        ch3Addr.Visibility = Visibility.Visible;
                    else
                        ch3Addr.Visibility = Visibility.Hidden;
                }
            }
            else if (cb.Name == "ch4Type")
            {
                ChType[3] = cb.SelectedIndex;
                // 为了保存选择框的索引和地址，故此用另外两个索引保存
                IndexType[3] = cb.SelectedIndex;
                if (cb.SelectedIndex == 0)
                {
                    ch4.Visibility = Visibility.Visible;
                    ch4CM.Visibility = Visibility.Hidden;
                    ch4PG.Visibility = Visibility.Hidden;
                    if (ch4.SelectedIndex == 0)
                        ChType[3] = -1;
                    if (ch4.SelectedIndex == 1)
                        ch4Addr.Visibility = Visibility.Visible;
                    else
                        ch4Addr.Visibility = Visibility.Hidden;
                }
                else if (cb.SelectedIndex == 1)
                {
                    ch4CM.Visibility = Visibility.Visible;
                    ch4.Visibility = Visibility.Hidden;
                    ch4PG.Visibility = Visibility.Hidden;
                    if (ch4CM.SelectedIndex == 0)
                        ChType[3] = -1;
                    if (ch4CM.SelectedIndex == 1)
                        ch4Addr.Visibility = Visibility.Visible;
                    else
                        ch4Addr.Visibility = Visibility.Hidden;
                }
                else if (cb.SelectedIndex == 2)
                {
                    ch4PG.Visibility = Visibility.Visible;
                    ch4CM.Visibility = Visibility.Hidden;
                    ch4.Visibility = Visibility.Hidden;
                    if (ch4PG.SelectedIndex == 0)
                        ChType[3] = -1;
                    if (ch4PG.SelectedIndex == 1)
                        ch4Addr.Visibility = Visibility.Visible;
                    else
                        ch4Addr.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Same toggle as btRelat1_Click, for the link between channels 3 and 4 tracked in iRelat2.
        /// Only the ch3 and ch4 lists are checked.
        /// </summary>
        private void btRelat2_Click(object sender, RoutedEventArgs e)
        {
            if (ch3.Text == "" || ch4.Text == "" || ch3.Text == LangHelper.GetEnum("Scope_0000") || ch4.Text == LangHelper.GetEnum("Scope_0000"))
                return;
            Button bt = sender as Button;
            if (bt.Content.ToString() == "-")
            {               
                if (Convert.ToString(ch3.Items[ch3.SelectedIndex]) == LangHelper.GetEnum("Scope_0000") || Convert.ToString(ch4.Items[ch4.SelectedIndex]) == LangHelper.GetEnum("Scope_0000"))
                    return;
                bt.Content = "+";
                iRelat2 = 1;
            }
            else if (bt.Content.ToString() == "+")
            {
                bt.Content = "-";
                iRelat2 = 0;
            }
  
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
           
        }

        // 界面使能
        public void EnableFun(bool bflag)
        {
            // Enables or disables only the two link buttons. EnableCh and EnablechFun handle the
            // channel lists.
            btRelat1.IsEnabled = bflag;
            btRelat2.IsEnabled = bflag;
        }

        // 设置条件值
        public void SetCondition(int nflag)
        {
            // Sends the value box of channel nflag (1 to 4) as type 9 with flag 7 + nflag (8 to
            // 11). It then sends type 15 with slot nflag − 1 and 1 when condition position 5 is
            // selected, otherwise 0. Other nflag values do nothing, and parse errors are not
            // caught here; every caller in this class catches them and shows Watch_0007.
            string str;
            double d =0;
            if (1 == nflag)
            {
                str = ch1Val.Text;
                // Text containing 0x or 0X loses its first two characters, and the rest is read as
                // 16-bit hex; other text is read as a decimal number. "0x1F4" gives 500, "12.5"
                // gives 12.5, and "0x10000" throws OverflowException.
                if (str.Contains("0x") || str.Contains("0X"))
                {
                    str = str.Substring(2);
                    d = Convert.ToUInt16(str, 16);
                }
                else
                {
                    d = Convert.ToDouble(str);
                }
                OnScopeCallback(9, 8, d);
                if (ch1Condition.SelectedIndex == 5)
                    OnScopeCallback(15, 0, 1);
                else
                    OnScopeCallback(15, 0, 0);
            }
            else if (2 == nflag)
            {
                str = ch2Val.Text;
                if (str.Contains("0x") || str.Contains("0X"))
                {
                    str = str.Substring(2);
                    d = Convert.ToUInt16(str, 16);
                }
                else
                {
                    d = Convert.ToDouble(str);
                }
                OnScopeCallback(9, 9, d);
                if (ch2Condition.SelectedIndex == 5)
                    OnScopeCallback(15, 1, 1);
                else
                    OnScopeCallback(15, 1, 0);
            }
            else if (3 == nflag)
            {
                str = ch3Val.Text;
                if (str.Contains("0x") || str.Contains("0X"))
                {
                    str = str.Substring(2);
                    d = Convert.ToUInt16(str, 16);
                }
                else
                {
                    d = Convert.ToDouble(str);
                }
                OnScopeCallback(9, 10, d);
                if (ch3Condition.SelectedIndex == 5)
                    OnScopeCallback(15, 2, 1);
                else
                    OnScopeCallback(15, 2, 0);
            }
            else if (4 == nflag)
            {
                   str = ch4Val.Text;
                if (str.Contains("0x") || str.Contains("0X"))
                {
                    str = str.Substring(2);
                    d = Convert.ToUInt16(str, 16);
                }
                else
                {
                    d = Convert.ToDouble(str);
                }
                OnScopeCallback(9, 11, d);
                if (ch4Condition.SelectedIndex == 5)
                    OnScopeCallback(15, 3, 1);
                else
                    OnScopeCallback(15, 3, 0);
            }
        }

        /// <summary>
        /// Fills the type boxes and the shared CM and PG lists, in English when iLang is 2 and in
        /// Chinese otherwise. Each list starts with the localized Scope_0000 and Scope_0001
        /// entries, so the text tests in the selection handlers match, followed by fixed names. It
        /// must run before SetChType, which selects positions in these lists.
        /// </summary>
        public void ChTypeInit()
        {
            List<string> cbtype = new List<string>() {
                LangHelper.GetEnum("Scope_0008"),
                LangHelper.GetEnum("Scope_0009"),
                LangHelper.GetEnum("Scope_000A") };
            List<string> cmste = new List<string>();
            List<string> pgste = new List<string>();
            // Only the register names change with the language. The first two entries and the type
            // box texts come from LangHelper in both cases.
            if (this.iLang == 2)
            {
                cmste = new List<string>() {                    
                    LangHelper.GetEnum("Scope_0000"),
                    LangHelper.GetEnum("Scope_0001"),
                    "Command Type" ,
                    "Address" ,
                    "CTRL" ,
                    "Card Command Status",
                    "Card Communication Status" ,
                    "Target Position" ,
                    "Target Frequency",
                    "Target Torque" ,
                    "Feedback Position" ,
                    "Status Word" ,
                    "Feedback Frequency" ,
                    "Feedback Torque" ,
                    "Reserved" , "Reserved" , "Reserved" , "Reserved" , "Reserved" ,
                    "Reserved" , "Reserved" , "Reserved" , "Reserved" , "Reserved" ,
                    "Reserved" , "Reserved" , "Reserved" , "Reserved" , "Reserved" ,
                    "Reserved" , "Reserved" , "Reserved" , "Reserved" , "Reserved" ,
                    "Reserved" , "Reserved" , "Reserved" , "Reserved" , "Reserved" ,
                    "Reserved" , "Reserved" , "Reserved" , "Reserved" , "Reserved" ,
                    "Reserved" , "Reserved" , "Reserved" , "Reserved" , "Reserved" ,
                    "Reserved" , "Reserved" , "Reserved" , "Reserved"};

                pgste = new List<string>() {
                    LangHelper.GetEnum("Scope_0000"),
                    LangHelper.GetEnum("Scope_0001"),
                    "Reserved" ,
                    "Position Loop Output Frequency Scale" ,
                    "Encoder Feedback Frequency Scale (Unfiltered)" ,
                    "Pulse Command Frequency Scale" ,
                    "Position Loop Acceleration" ,
                    "Motor Encoder Z-Latch Value Low 16 Bits (Reserved for Absolute Encoder Card)" ,
                    "Motor Encoder Z-Latch Value High 16 Bits (Reserved for Absolute Encoder Card)" ,
                    "Spindle Encoder Z-Latch Value Low 16 Bits (Reserved for Absolute Encoder Card)" ,
                    "Spindle Encoder Z-Latch Value High 16 Bits (Reserved for Absolute Encoder Card)" ,
                    "Motor Encoder Feedback Pulse Increment" ,
                    "Spindle Encoder Feedback Pulse Increment (Reserved for Absolute Encoder Card)" ,
                    "Pulse Increment" ,
                    "Received Pulse Previous Cycle Low 16 Bits" ,
                    "Received Pulse Previous Cycle High 16 Bits" ,
                    "Received Pulse Next Cycle Low 16 Bits",
                    "Received Pulse Next Cycle High 16 Bits" ,
                    "Filtered Received Pulse Previous Cycle Low 16 Bits" ,
                    "Filtered Received Pulse Previous Cycle High 16 Bits" ,
                    "Filtered Received Pulse Next Cycle Low 16 Bits" ,
                    "Filtered Received Pulse Next Cycle High 16 Bits" ,
                    "Position Error Q10" ,
                    "Pulse Follow / Speed-Position Mode Switch Flag" ,
                    "Shaft Lock Flag" ,
                    "Error Frequency (0.01Hz / 0.1Hz)" ,
                    "Orientation Acceleration Disabled Flag (1 = Disabled, Reserved for Absolute Encoder Card)" ,
                    "Pulse Follow Acceleration Disabled Flag (1 = Disabled, Reserved for Absolute Encoder Card)" ,
                    "Bus Control Flag" ,
                    "Bus Sequence Number (0~15)" ,
                    "Bus Position Command Low 16 Bits" ,
                    "Bus Position Command High 16 Bits",
                    "Bus Pulse Increment" ,
                    "Target Position Command Low 16 Bits" ,
                    "Target Position Command High 16 Bits" ,
                    "PG 5V Supply" ,
                    "Position Mode" ,
                    "Position Mode Status" ,
                    "8K Mode Flag" ,
                    "Interpolated Sine/Cos Encoder Position Low 16 Bits (Reserved for Absolute Encoder Card)" ,
                    "Interpolated Sine/Cos Encoder Position High 16 Bits (Reserved for Absolute Encoder Card)" ,
                    "Sine/Cos Encoder Arctan Value (Reserved for Absolute Encoder Card)" ,
                    "Reserved" , "Reserved" , "Reserved" , "Reserved" ,
                    "Reserved" , "Reserved" , "Reserved" , "Reserved" ,
                    "Reserved" , "Reserved" , "Reserved" , "Reserved"};
            }
            else
            {
                cmste = new List<string>() {                    
                    LangHelper.GetEnum("Scope_0000"),
                    LangHelper.GetEnum("Scope_0001"),
                    "命令类型" ,
                    "地址" ,
                    "CTRL" ,
                    "卡命令状态" ,
                    "卡通讯状态" ,
                    "目标位置" ,
                    "目标频率",
                    "目标转矩" ,
                    "反馈位置" ,
                    "状态字" ,
                    "反馈频率" ,
                    "反馈扭矩" ,
                    "保留" , "保留" , "保留" , "保留" , "保留" ,
                    "保留" , "保留" , "保留" , "保留" , "保留" ,
                    "保留" , "保留" , "保留" , "保留" , "保留" ,
                    "保留" , "保留" , "保留" , "保留" , "保留" ,
                    "保留" , "保留" , "保留" , "保留" , "保留" ,
                    "保留" , "保留" , "保留" , "保留" , "保留" ,
                    "保留" , "保留" , "保留" , "保留" , "保留" ,
                    "保留" , "保留" , "保留" , "保留" };
                pgste = new List<string>() {
                    LangHelper.GetEnum("Scope_0000"),
                    LangHelper.GetEnum("Scope_0001"),
                    "保留" ,
                    "位置环输出频率定标值" ,
                    "没滤波的编码器反馈频率定标值" ,
                    "脉冲给给定频率定标值" ,
                    "位置环加速度" ,
                    "电机编码器Z信号锁存值低16位（绝对值卡保留）" ,
                    "电机编码器Z信号锁存值高16位（绝对值卡保留）" ,
                    "主轴编码器Z信号锁存值低16位（绝对值卡保留）" ,
                    "主轴编码器Z信号锁存值高16位（绝对值卡保留）" ,
                    "电机编码器反馈脉冲增量" ,
                    "主轴编码器反馈脉冲增量（绝对值卡保留）" ,
                    "脉冲增量" ,
                    "接收到的脉冲此轮比前低16位" ,
                    "接收到的脉冲此轮比前高16位" ,
                    "接收到的脉冲此轮比后低16位",
                    "接收到的脉冲此轮比后高16位" ,
                    "接收到的脉冲此轮比前滤波后低16位" ,
                    "接收到的脉冲此轮比前滤波后高16位" ,
                    "接收到的脉冲此轮比后滤波后低16位" ,
                    "接收到的脉冲此轮比后滤波后高16位;" ,
                    "位置误差Q10" ,
                    "脉冲跟随速度位置切换标志位" ,
                    "锁轴标志位\t" ,
                    "误差频率0.01HZ 0.1HZ" ,
                    "定向加速度不起作用标志位；1不起作用（绝对值卡保留）" ,
                    "脉冲跟随加速度不起作用标志位；1不起作用（绝对值卡保留）" ,
                    "总线控制标志位" ,
                    "总线传过来的序列号0~15" ,
                    "总线传过来的位置指令低16位" ,
                    "总线传过来的位置指令高16位",
                    "总线传过来的脉冲增量" ,
                    "目标位置指令低16位" ,
                    "目标位置指令高16位" ,
                    "PG的5V" ,
                    "位置模式" ,
                    "位置模式下的状态" ,
                    "8K模式标志" ,
                    "正余弦编码器细分后的位置低16位（绝对值卡保留）" ,
                    "正余弦编码器细分后的位置高16位（绝对值卡保留）" ,
                    "正余弦编码器的arctan值（绝对值卡保留）" ,
                    "保留" , "保留" , "保留" , "保留" ,
                    "保留" , "保留" , "保留" , "保留" ,
                    "保留" , "保留" , "保留"};
            }
            // Prefixes positions 2 to 52 with "0:" to "50:", the same number the CM and PG
            // handlers store as the address (position minus 2). Each list must hold at least 53
            // entries, or the indexer throws ArgumentOutOfRangeException.
            for (int i = 0; i <= 50; i++)
            {
                pgste[i + 2] = i + ":" + pgste[i + 2];
            }
            for (int i = 0; i <= 50; i++)
            {
                cmste[i + 2] = i + ":" + cmste[i + 2];
            }
            // The same three list instances back all four channels, so each box keeps its own
            // selection over shared items. A List<string> raises no change notifications, so later
            // edits to these lists would not appear in the boxes.
            ch1Type.ItemsSource = cbtype;
            ch1CM.ItemsSource = cmste;
            ch1PG.ItemsSource = pgste;
            ch2Type.ItemsSource = cbtype;
            ch2CM.ItemsSource = cmste;
            ch2PG.ItemsSource = pgste;
            ch3Type.ItemsSource = cbtype;
            ch3CM.ItemsSource = cmste;
            ch3PG.ItemsSource = pgste;
            ch4Type.ItemsSource = cbtype;
            ch4CM.ItemsSource = cmste;
            ch4PG.ItemsSource = pgste;
        }
        // 设置通道地址类型
        public void SetChType()
        {
            // Restores the saved positions into all three lists of every channel first, so a
            // hidden list already holds its saved entry when the user switches type. Each
            // assignment fires that list's handler, which rewrites ChType, so the loop below
            // copies IndexType back afterwards. OnScopeCallback should be attached before this
            // runs, because the handlers can reach SetFun.
            this.ch1CM.SelectedIndex = this.IndexCM[0];
            this.ch2CM.SelectedIndex = this.IndexCM[1];
            this.ch3CM.SelectedIndex = this.IndexCM[2];
            this.ch4CM.SelectedIndex = this.IndexCM[3];
            this.ch1PG.SelectedIndex = this.IndexPG[0];
            this.ch2PG.SelectedIndex = this.IndexPG[1];
            this.ch3PG.SelectedIndex = this.IndexPG[2];
            this.ch4PG.SelectedIndex = this.IndexPG[3];
            this.ch1.SelectedIndex = this.Index[0];
            this.ch2.SelectedIndex = this.Index[1];
            this.ch3.SelectedIndex = this.Index[2];
            this.ch4.SelectedIndex = this.Index[3];
            // Restoring ChType from IndexType undoes what the list handlers above left behind. For
            // example, setting ch1PG to a named entry sets ChType[0] to 2 even when channel 1 uses
            // the ch list.
            for (int i = 0; i < 4; i++)
            {
                this.ChType[i] = this.IndexType[i];
            }
            // 界面赋值
            this.ch1Type.SelectedIndex = this.ChType[0];
            // Setting a type box to a new position fires ChType_SelectionChanged, which shows the
            // matching list and may turn ChType into -1 for a first-entry pick.
            this.ch2Type.SelectedIndex = this.ChType[1];
            this.ch3Type.SelectedIndex = this.ChType[2];
            this.ch4Type.SelectedIndex = this.ChType[3];

            // The active list is set to -1 and back, so its handler runs even when the position
            // did not change. This recomputes the address, coefficient and host values of the
            // source in use after the other lists' handlers have run. A ChType of -1 skips the
            // reselection.
            if(this.ChType[0] == 0)
            {
                this.ch1.SelectedIndex = -1;
                this.ch1.SelectedIndex = this.Index[0];
            }
            else if (this.ChType[0] == 1)
            {
                this.ch1CM.SelectedIndex = -1;
                this.ch1CM.SelectedIndex = this.IndexCM[0];
            }
            else if (this.ChType[0] == 2)
            {
                this.ch1PG.SelectedIndex = -1;
                this.ch1PG.SelectedIndex = this.IndexPG[0];
            }
            if (this.ChType[1] == 0)
            {
                this.ch2.SelectedIndex = -1;
                this.ch2.SelectedIndex = this.Index[1];
            }
            else if (this.ChType[1] == 1)
            {
                this.ch2CM.SelectedIndex = -1;
                this.ch2CM.SelectedIndex = this.IndexCM[1];
            }
            else if (this.ChType[1] == 2)
            {
                this.ch2PG.SelectedIndex = -1;
                this.ch2PG.SelectedIndex = this.IndexPG[1];
            }
            if (this.ChType[2] == 0)
            {
                this.ch3.SelectedIndex = -1;
                this.ch3.SelectedIndex = this.Index[2];
            }
            else if (this.ChType[2] == 1)
            {
                this.ch3CM.SelectedIndex = -1;
                this.ch3CM.SelectedIndex = this.IndexCM[2];
            }
            else if (this.ChType[2] == 2)
            {
                this.ch3PG.SelectedIndex = -1;
                this.ch3PG.SelectedIndex = this.IndexPG[2];
            }
            if (this.ChType[3] == 0)
            {
                this.ch4.SelectedIndex = -1;
                this.ch4.SelectedIndex = this.Index[3];
            }
            else if (this.ChType[3] == 1)
            {
                this.ch4CM.SelectedIndex = -1;
                this.ch4CM.SelectedIndex = this.IndexCM[3];
            }
            else if (this.ChType[3] == 2)
            {
                this.ch4PG.SelectedIndex = -1;
                this.ch4PG.SelectedIndex = this.IndexPG[3];
            }
        }
    }
}
