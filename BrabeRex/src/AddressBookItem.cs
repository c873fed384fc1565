/*
 * Holds one address-book entry, with device, type, sensor ID, serial, description and connection
 * details, all kept as strings. An entry round-trips through a '?'-separated line: the string
 * constructor parses it with fromString, and toString writes it back. Which trailing fields are
 * read or written depends on whether the type equals the QUATEVOStrings.STR text for "Serial",
 * "Internet" or "Modem". GetListItem turns the entry into a ten-column list row and returns null
 * when the filter excludes it; for serial entries it may rewrite the stored baud text.
 */
using System;
using System.Windows.Forms;
using QUATEVOLanguage;
namespace BrabeRex
{
    public class AddressBookItem
    {
        #region Attributes
        private string _device;
        private string _type;
        private string _sensorID;
        private string _serialNum;
        private string _description;
        private string _ipAddress;
        private string _comPort;
        private string _ipPort;
        private string _baud;
        private string _phoneNumber;
        /// <summary>
        /// Only used as the suffix of Id_Tag; neither constructor sets it, so it stays 0 unless a
        /// caller assigns it.
        /// </summary>
        public int _idx;

        #endregion
        #region Constructors

        public AddressBookItem()
        {
        }

        public AddressBookItem(string info)
        {
            // Needs at least four '?' separators before the type-specific part; if one is missing,
            // IndexOf returns -1 and Substring throws ArgumentOutOfRangeException.
            fromString(info);
        }
        #endregion

        #region Properties

        /// <summary>
        /// The first three parts are joined with no separator, so device "A", type "Serial", sensor
        /// "7" and index 3 give "ASerial7-3".
        /// </summary>
        public string Id_Tag { get { return _device + _type + _sensorID + "-" + _idx.ToString(); } }
       
        public string SensorID {
            get { return _sensorID; }
            set { _sensorID = value; }
        }
        
        public string Device
        {
            get { return _device; }
            set { _device = value; }
        }
       
        public string Type
        {
            get { return _type; }
            set { _type = value; }
        }
       
        public string Serial
        {
            get { return _serialNum; }
            set { _serialNum = value; }
        }
       
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        public string PhoneNumber
        {
            get { return _phoneNumber; }
            set { _phoneNumber = value; }
        }

        public string IP_Address
        {
            get { return _ipAddress; }
            set { _ipAddress = value; }
        }

        public string IP_Port
        {
            get { return _ipPort; }
            set { _ipPort = value; }
        }

        public string COM_Port
        {
            get { return _comPort; }
            set { _comPort = value; }
        }

        public string Baud
        {
            get { return _baud; }
            set { _baud = value; }
        }
         
        #endregion

        #region functions
       
        /// <summary>
        /// Fields are written in the order fromString reads them, for example
        /// "dev?Modem?id?sn?desc?555". A type matching none of the three branches yields an empty
        /// string.
        /// </summary>
        public string toString()
        {
            string str = "";

            if (_type == QUATEVOStrings.STR("Serial")) {
                str = 
                _device + "?" +
                _type + "?" +
                _sensorID + "?" +
                _serialNum + "?" +
                _description + "?" +
                _comPort + "?" +
                _baud;
            }

            if (_type == QUATEVOStrings.STR("Internet")) {
                str = 
                _device + "?" +
                _type + "?" +
                _sensorID + "?" +
                _serialNum + "?" +
                _description + "?" +
                _ipAddress + "?" +
                _ipPort;
            }

            if (_type == QUATEVOStrings.STR("Modem")) {
                str =
                _device + "?" +
                _type + "?" +
                _sensorID + "?" +
                _serialNum + "?" +
                _description + "?" +
                _phoneNumber;
            }

            return str;
        }

        /// <summary>
        /// Each step takes the text before the first '?' and then drops everything through it, so
        /// the fields are consumed left to right. For an unknown type only the four common fields
        /// are set, and the rest stay null.
        /// </summary>
        private void fromString(string info)
        {
            _device = info.Substring(0, info.IndexOf("?"));
            info = info.Substring(info.IndexOf("?") + 1);
            _type = info.Substring(0, info.IndexOf("?"));
            info = info.Substring(info.IndexOf("?") + 1);
            _sensorID = info.Substring(0, info.IndexOf("?"));
            info = info.Substring(info.IndexOf("?") + 1);
            _serialNum = info.Substring(0, info.IndexOf("?"));
            info = info.Substring(info.IndexOf("?") + 1);

            if (_type == QUATEVOStrings.STR("Serial")) {
                _description = info.Substring(0, info.IndexOf("?"));
                info = info.Substring(info.IndexOf("?") + 1);
                _comPort = info.Substring(0, info.IndexOf("?"));
                _baud = info.Substring(info.IndexOf("?") + 1);
            }

            if (_type == QUATEVOStrings.STR("Internet")) {
                _description = info.Substring(0, info.IndexOf("?"));
                info = info.Substring(info.IndexOf("?") + 1);
                _ipAddress = info.Substring(0, info.IndexOf("?"));
                info = info.Substring(info.IndexOf("?") + 1);
                // Unlike the other last fields, the port is trimmed of '?' and spaces at both
                // ends, so a trailing separator or padding does not end up in the port.
                _ipPort = info.Trim(new char[] { '?', ' ' });
            }

            if (_type == QUATEVOStrings.STR("Modem")) {
                _description = info.Substring(0, info.IndexOf("?"));
                _phoneNumber = info.Substring(info.IndexOf("?") + 1);
            }
        }

        public System.Windows.Forms.ListViewItem GetListItem(String filter)
        {
             // Column 3 is filled below with the connection summary and column 5 holds Id_Tag. The
             // item is built before the filter check, so it is discarded when the filter rejects
             // the entry.
             System.Windows.Forms.ListViewItem item =
                new System.Windows.Forms.ListViewItem(new string[] { 
                    _sensorID,
                    _description,
                    _device,
                    "",
                    _serialNum,
                    Id_Tag,
                    "",
                    "",
                    "",
                    "" });

            // The "All" text passes every type; any other filter must equal the type exactly.
            if(filter != QUATEVOStrings.STR("All") && filter != _type)
                return null;

            if(_type == QUATEVOStrings.STR("Serial"))
            {
                // ImageIndex selects from the ListView's ImageList: 0 for serial, 1 for internet,
                // 2 for modem.
                item.ImageIndex = 0;
                // This changes the stored field, so "9600" becomes "9600 bps", and later toString
                // calls write that text. Because it then ends with "bps", repeated calls leave it
                // alone.
                if (!_baud.EndsWith("bps") && !_baud.StartsWith(QUATEVOStrings.STR("AutoDetect")))
                    _baud = _baud.Trim() + " bps";
                // Auto-detect text is cut to its first 10 characters before display.
                if (_baud.StartsWith(QUATEVOStrings.STR("AutoDetect")))
                    _baud = _baud.Substring(0, 10);
                item.SubItems[3].Text = string.Format(QUATEVOStrings.STR("port") + ":{0}   " + QUATEVOStrings.STR("baud") + ":{1}", _comPort, _baud);
            }

            if (_type == QUATEVOStrings.STR("Internet")) {
                item.ImageIndex = 1;
                 item.SubItems[3].Text = string.Format(QUATEVOStrings.STR("ip") + ":{0}   " + QUATEVOStrings.STR("port") + ":{1}", _ipAddress, _ipPort);
            }

            if (_type == QUATEVOStrings.STR("Modem")) {
                item.ImageIndex = 2;
                item.SubItems[3].Text = string.Format(QUATEVOStrings.STR("ph") + ":{0}", _phoneNumber);
            }
            return item;
        }

        #endregion
    }
}
