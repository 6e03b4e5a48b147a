using System.Collections.Generic;

namespace System.Windows
{
    /// <summary>
    /// Test double of the WPF message box that Modbus calls: it records the texts shown.
    /// </summary>
    public static class MessageBox
    {
        public static readonly List<string> Shown = new List<string>();

        public static void Show(string messageBoxText)
        {
            Shown.Add(messageBoxText);
        }
    }
}
