/*
 * Holds what is shown about one communication link: status and icon, device id, port, connection
 * time text, exchange and failure counts, failure rate and connect timestamp. SSXDriver keeps one
 * static instance and rewrites its _deviceId whenever DestID changes.
 */
using System.Resources;
using System.IO.Ports; 
using System.Drawing;
using System.Windows.Forms;

using LorvoRa;
using QUATEVOJobs;
using QUATEVOProtocol;
using WxCommunication;
using QUATEVOLanguage;

namespace QUATEVOJobs
{
    public class CommInfoStruct
    {
        public CommInfoStruct()
        {
            _status = CommStatus.disconnected;
            _deviceId = "---/-----";
            _port = "-----";
            _duration = "00:00:00";

            _failCnt = 0;
            _failRate = (float)0.0;
            _totalCnt = 0;
            _newInfo = true;

          _connectedTimestamp = new LorvoRa.Time.Timestamp();
        }

        /// <summary>
        /// Set true by the constructor; nothing in this class clears it.
        /// </summary>
        public bool _newInfo;
        public System.Drawing.Icon _statusIcon;
        public CommStatus _status;
        public string _deviceId;
        public string _port;
        public string _duration;
        public int _totalCnt;
        public int _failCnt;
        public float _failRate;
        public LorvoRa.Time.Timestamp _connectedTimestamp;
    }
}
