/*
 * Holds one parameter entry for a WPF view: address and format numbers, text values, a colour, two
 * check boxes and an image. Only strCode, strDescription, strDefValue, strMax, strMin, strUnit,
 * strCurrentValue, strValue and rgbValue raise PropertyChanged, so bound controls refresh only for
 * those. The other properties are plain auto-properties and send no notification.
 */
using HandyControl.Controls;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using System.Windows.Media;

namespace VelleRex.Page
{
    public class paramData : INotifyPropertyChanged
    {
        /// <summary>
        /// The entry keeps its own check box controls as well as its data.
        /// </summary>
        public CheckBox cb { get; set; }
        public CheckBox cbSave { get; set; }
        public ImageSource imgPhoto { get; set; }

        /// <summary>
        /// The address fields are ushort, so their values range from 0 to 65535.
        /// </summary>
        public ushort intAddr { get; set; }
        public ushort intFirstAddr { get; set; }
        public ushort intAddrOffset { get; set; }
        public ushort intAddrRelative { get; set; }
        /// <summary>
        /// These three are signed 16-bit, unlike the unsigned address fields.
        /// </summary>
        public short intFormat { get; set; }
        public short intResolution { get; set; }
        public short intSigned { get; set; }
        public ushort intWrite { get; set; }

        public string strUplink { get; set; }
        public string strDownlink { get; set; }
        public string strDetails { get; set; }
        public string strCode
        {
            // CallerMemberName supplies "strCode" as the property name. The event is raised even
            // when the new value equals the old one.
            set { sCode = value; OnPropertyChanged(); }
            get { return sCode; }
        }
        public string strDescription
        {
            set { sDescription = value; OnPropertyChanged(); }
            get { return sDescription; }
        }
        public string strDefValue
        {
            set { sDefValue = value; OnPropertyChanged(); }
            get { return sDefValue; }
        }
        public string strMax
        {
            set { sMax = value; OnPropertyChanged(); }
            get { return sMax; }
        }
        public string strMin
        {
            set { sMin = value; OnPropertyChanged(); }
            get { return sMin; }
        }
        public string strUnit
        {
            set { sUnit = value; OnPropertyChanged(); }
            get { return sUnit; }
        }
        public string strCurrentValue
        {
            set { sCurrentValue = value; OnPropertyChanged(); }
            get { return sCurrentValue; }
        }
        public string strValue
        {
            set { sValue = value; OnPropertyChanged(); }
            get { return sValue; }
        }
        /// <summary>
        /// Color is a struct, so the backing field holds its own copy of the assigned value.
        /// </summary>
        public Color rgbValue
        {
            set { rgbVal = value; OnPropertyChanged(); }
            get { return rgbVal; }
        }

        private string sCode;
        private string sDescription;
        private string sDefValue;
        private string sMax;
        private string sMin;
        private string sUnit;
        private string sCurrentValue;
        private string sValue;
        private Color rgbVal;
        private string sDetails;

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // The null check skips raising the event when no handler is attached, because invoking
            // a null delegate would throw.
            if (PropertyChanged != null)
            {
                // CallerMemberName 指示编译器，拿到调用方法的名称作为 propertyName 的值
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
