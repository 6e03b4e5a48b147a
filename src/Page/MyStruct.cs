/*
 * Plain data holders with public get/set properties and no behavior. Node forms a tree of named
 * entries through its child list and parent id. FunItem holds one entry's addresses, text fields
 * and numeric limits. Data pairs a 16-bit address with a value, and locate holds two counters.
 */
using System.Collections.Generic;

namespace VelleRex.Page
{
    /// <summary>
    /// Tree entry that links both ways: to its children by reference in Nodes, and to its parent
    /// only by the integer ParentID.
    /// </summary>
    public class Node
    {
        public Node()
        {
            // The child list is created up front, so callers can add children straight away
            // without a null check.
            Nodes = new List<Node>();
            // A node whose parent is never assigned keeps -1.
            ParentID = -1;
        }
        public int ID { get; set; }
        public string Name { get; set; }
        public int ParentID { get; set; }
        public string strKey { get; set; }
        public List<Node> Nodes { get; set; }
    }

    /// <summary>
    /// The address fields are ushort and so hold only 0 to 65535. The limits and default use int,
    /// and the current value is short, so values of different widths sit side by side.
    /// </summary>
    public class FunItem
    {
        public ushort intFirstAddr { get; set; }
        public ushort intAddrHex { get; set; }
        public ushort intAddrOffset { get; set; }
        public ushort intAddrRelative { get; set; }

        public string strName { get; set; }
        public string strDescription { get; set; }
        public string strCurrentVar { get; set; }
        public string strDefVar { get; set; }
        /// <summary>
        /// The current value is held twice, as text in strCurrentVar and as a 16-bit number here,
        /// and the two are set independently.
        /// </summary>
        public short intCurrentVar { get; set; }
        public int intDefVar { get; set; }
        public int intMaxVar { get; set; }
        public int intMinVar { get; set; }
        public string strWrite { get; set; }
        public short intResolution { get; set; }
        public string strUnit { get; set; }
        public short intFormat { get; set; }
        public short intSigned { get; set; }
        public string strMaxValue { get; set; }
        public string strMinValue { get; set; }
        public string strUplink { get; set; }
        public string strDownlink { get; set; }
        public string strDetails { get; set; }
    }

    /// <summary>
    /// Two independent integer counters with no logic tying them together; both start at 0.
    /// </summary>
    public class locate
    {
        public int cnt { get; set; }
        public int preCnt { get; set; }
    }

    /// <summary>
    /// Address and value pair: the address is limited to ushort, while iValue is an int and can
    /// hold values outside the 16-bit range.
    /// </summary>
    public class Data
    {
        public ushort intAddr { get; set; }
        public int iValue { get; set; }
    }
}
