/*
 * Static driver state and transport for one device link, all through a single shared WxCommPort.
 * OpenPort applies settings and opens the port, SendRequest flushes old input and writes a packet,
 * and ReceiveResponse reads the reply as an 11-byte header (10 header bytes then a header CRC),
 * then a payload of the size that header gives, then one payload CRC byte. Each of these steps
 * reports its outcome through QUATEVODriver.LastError, where 0 means success. _commMutex guards
 * open, close, baud change and sequence decrement, but the send and receive methods do not take it
 * themselves. The remaining properties store device details and version strings.
 */
using System;
using System.Resources;
using System.IO.Ports; 
using System.Threading;
using System.Windows.Forms;
using System.Reflection;
using System.Collections;

using LorvoRa;
using QUATEVOJobs;
using QUATEVOProtocol;
using WxCommunication;

namespace QUATEVOJobs
{
    public class SSXDriver
    {
        private SSXDriver()
        {
        }

      /// <summary>
      /// Runs once before first use: sizes the 16-entry threshold, channel and zone tables, creates
      /// the mutex, sets the version strings and builds the port with 0x00 terminators and no port
      /// type until SettingsStruct is assigned.
      /// </summary>
      static SSXDriver()
      {
            _thresholdCfg = new ArrayList(16);
            _channelCfg = new Channel[16];
            _commMutex = new Mutex();

            _ssmSystemVersion = "V1.1.0";

            _compatibleVersions = new string[7]{"Virtual v1.1.0", "SSMXv1.1", "Virtual v1.0.1", "Virtual v1.0.0", "SSMXv1.0", "SSMXV1.1.0", "SSMXV1.0.2"};
            _protocolVersion = "SSMXv1.1";

            _zoneCfg = new Zone[16];
            _wxComm = new WxCommPort();
            _wxComm.TxTerminator = 0x00;
            _wxComm.RxTerminator = 0x00;
            _wxComm.PortType = WxCommunication.CommType.NotDefined;

            _isOpen = false;
            _dataPort = PushCfg.undefined;
            _cancelUpload = false;

            _commInfoStruct = new CommInfoStruct();


            Assembly.GetExecutingAssembly().GetManifestResourceStream("SSMXProtocol.ssmx.ico");
      }

        public static string SSMSystemVersion
        {
            get { return _ssmSystemVersion;}
            set { _ssmSystemVersion = value; }
        }

        public static string SSMDspCodeVersion
        {
            get { return _ssmDspCodeVersion; }
            set { _ssmDspCodeVersion = value; }
        }

        public static string SSMAlgorithmCodeVersion
        {
            get { return _ssmAlgorithmCodeVersion; }
            set { _ssmAlgorithmCodeVersion = value; }
        }

        public static string SSMFpgaCodeVersion
        {
            get { return _ssmFpgaCodeVersion; }
            set { _ssmFpgaCodeVersion = value; }
        }

        public static string SSMFpaaCodeVersion
        {
            get { return _ssmFpaaCodeVersion; }
            set { _ssmFpaaCodeVersion = value; }
        }

        public static string SensorSystemVersion
        {
            get { return _sensorSystemVersion;}
            set { _sensorSystemVersion = value; }
        }

        public static string SensorDspCodeVersion
        {
            get { return _sensorDspCodeVersion; }
            set { _sensorDspCodeVersion = value; }
        }

        public static string SensorAlgorithmCodeVersion
        {
            get { return _sensorAlgorithmCodeVersion; }
            set { _sensorAlgorithmCodeVersion = value; }
        }

        public static string SensorFpgaCodeVersion
        {
            get { return _sensorFpgaCodeVersion; }
            set { _sensorFpgaCodeVersion = value; }
        }

        public static string SensorFpaaCodeVersion
        {
            get { return _sensorFpaaCodeVersion; }
            set { _sensorFpaaCodeVersion = value; }
        }

        public static string FirmwareVersion
        {
            get {return _firmwareVersion;}
            set {_firmwareVersion = value; }
        }

        public static string DSPFirmwareFile
        {
            get {return _dspFile;}
            set {_dspFile = value; }
        }

        public static string FPGAFirmwareFile
        {
            get {return _fpgaFile;}
            set {_fpgaFile = value; }
        }

        public static string FPAAFirmwareFile
        {
            get {return _fpaaFile;}
            set {_fpaaFile = value; }
        }

        public static Protocol Proto
        {
            get {return _proto;}
            set {_proto = value; }
        }

        public static bool SuspendHeartbeat
        {
            get { return _suspendHeartbeat; }
            set { _suspendHeartbeat = value; }
        }

        public static bool StopPush
        {
         get { return _stopPush; }
         set { _stopPush = value; }
        }

        public static bool StatusFlag
        {
            get { return _statusFlag; }
            set { _statusFlag = value; }
        }


        public static string CurrentPort
        {
            get {return _currentPort;}
            set { _currentPort = value;}
        }

        public static PushCfg DataPort
        {
            get { return _dataPort; }
            set { _dataPort = value; }
        }

        public static bool MetricUnits
        {
            get { return ( _metricUnits ); }
            set { _metricUnits = value; }
        }

        public static int RFChannel
        {
            get {return(_rfChannel);}
            set {_rfChannel=value;}
        }

        public static bool DetailsChanged
        {
         get {return _detailsChanged;}
         set {_detailsChanged = value;}
        }

        public static string Serial
        {
            get {return _serial;}
            set { _serial = value; }
        }

        public static string Location
        {
            get { return _location; }
            set { _location = value; }
        }

        public static string Description
        {
            get { return _description; }
            set {_description = value; }
        }

        public static string ApproachName
        {
            get { return _approachName; }
            set { _approachName = value; }
        }

        public static int UIOrientation
        {
            get { return _uiSensorOrientation; }
            set { _uiSensorOrientation = value; }
        }

        /// <summary>
        /// Reads and writes the shared port's settings directly; OpenPort assigns this just before
        /// opening the port.
        /// </summary>
        public static WxCommunication.WxCommPort.WxCommSettingsStruct SettingsStruct
        {
            get { return _wxComm.SettingsStruct; }
            set
            {
                if (value._portType == CommType.Network)
                {
                    _wxComm.SettingsStruct = value;
                }
                else
                {
                    _wxComm.SettingsStruct = value;
                }
            }
        }

        public static int HeartbeatInterval
        {
            get { return _heartbeatInterval; }
            set 
            { 
                _heartbeatInterval = value;

                // Any nonzero value below 100 is raised to 100 and 0 is kept: 50 becomes 100, -5
                // becomes 100, 0 stays 0.
                if ( (_heartbeatInterval < 100) && (_heartbeatInterval != 0) )
                    _heartbeatInterval = 100;
            }
        }

        public static int StopPushInterval
        {
            get { return _stopPushInterval; }
            set
            {
                _stopPushInterval = value;

                // Unlike HeartbeatInterval there is no exception for zero: 0 and 40 both become
                // 100.
                if (_stopPushInterval < 100)
                    _stopPushInterval = 100;
            }
        }

        public static Packet LastRequest
        {
            get { return _lastRequest; }
            set {_lastRequest = value;}
        }

        public static int RxUserDelay
        {
            get { return _wxComm.RxUserDelay; }
            set { _wxComm.RxUserDelay = value; }
        }

        /// <summary>
        /// Read-only; only OpenPort and ClosePort change it.
        /// </summary>
        public static bool IsOpen
        {
            get {return _isOpen;}
        }

        public static bool CancelUpload
        {
            get {return _cancelUpload;}
            set { _cancelUpload = value;}
        }

        public static int SourceID
        {
            get { return _sourceID; }
            set {_sourceID = value;}
        }

        public static int DestID
        {
            get {return _destID;}
            set
            {
                _destID = value;
                // Keeps the padded device id in _commInfoStruct in step with the new destination.
                UpdateCommInfoDeviceID();
            }
        }

        public static byte SequenceNum
        {
            get {return _sequenceNum;}
            set
            {
                if ((value > 255) || (value < 0))
                    value = 0;

                _sequenceNum = value;
            }
        }


        /// <summary>
        /// Returns 1 on success and 0 otherwise. The port's error code is copied into
        /// QUATEVODriver.LastError in both cases.
        /// </summary>
        public static int OpenPort(WxCommPort.WxCommSettingsStruct settings)
        {
            int bRet = 0;

            // Held for the whole open so a concurrent ClosePort, baud change or sequence decrement
            // cannot interleave with it.
            _commMutex.WaitOne();

            SettingsStruct = settings;

            if ( _wxComm.OpenPort() == 1 )
            {
                bRet = 1;

            }

            // Copied on success as well, so LastError carries the port's own code after every
            // open.
            QUATEVODriver.LastError = (int)_wxComm.LastError;

            // Cleared first so a failed open leaves the driver marked closed even if it was open
            // before.
            _isOpen = false;

            if (bRet == 1)
            {
                _isOpen = true;
            }
            else
            {
                 QUATEVODriver.LastError = QUATEVODriver.LastError;
            }

            _commMutex.ReleaseMutex();

            return bRet;
        }

        public static int ClosePort()
        {
            _commMutex.WaitOne();

            int bRet = _wxComm.ClosePort();

            // Cleared whatever ClosePort returned.
            _isOpen = false;

            _commMutex.ReleaseMutex();

            return bRet;
        }

        public static void AdjustSerialBaudrate(WxCommunication.SerialComm.Baud newRate)
        {
            _commMutex.WaitOne();

            _wxComm.PortBaud = newRate;

            _commMutex.ReleaseMutex();
        }

        public static bool ConnectModem()
        {
            // Not wrapped in _commMutex and, unlike ModemConnectionComplete, leaves LastError
            // untouched.
            return (_wxComm.ConnectModem());
        }

        public static bool ModemConnectionComplete()
        {
            bool result = _wxComm.ModemConnectionComplete();

            QUATEVODriver.LastError = (int)_wxComm.LastError;

            return result;
        }

        public static void DecrementSSXSequence()
        {
            _commMutex.WaitOne();

            // The subtraction is done in int and cast to byte, so in the default unchecked context
            // 0 wraps to 255.
            SequenceNum = (byte)(_sequenceNum - 1);

            _commMutex.ReleaseMutex();
        }

        public static void SendRequest(Packet request)
        {
            // Preset so LastError is nonzero if the flush or send throws before a result is
            // recorded.
            QUATEVODriver.LastError = 1401;
            // Discarding unread input first keeps stale bytes from being taken as the start of the
            // reply.
            _wxComm.FlushRxBuffer();

            if (_wxComm.Send(request.Buffer, request.Length) <= 0)
            {
                // 1015 is the fallback for a zero or negative send count; a specific port error,
                // if any, replaces it.
                QUATEVODriver.LastError = 1015;

                if (_wxComm.LastError != WxError.NO_ERROR)
                {
                    QUATEVODriver.LastError = (int)_wxComm.LastError;
                }
            }
            else
            {
                QUATEVODriver.LastError = 0;
            }


            if (QUATEVODriver.LastError == 1505)
            {
                QUATEVODriver.LastError = 1505;
            }
        }

        public static void UpdateCommInfoDeviceID()
        {
            string id_str = DestID.ToString();
            // DestID 1234 gives "0001234"; ids longer than seven characters are left as they are,
            // since PadLeft never truncates.
            id_str = id_str.PadLeft(7,'0');
            _commInfoStruct._deviceId = id_str;
        }

        public static Packet ReceiveResponse(Packet request)
        {
            // The request argument is ignored; the parameterless overload does all the work.
            return ReceiveResponse();
        }

      public static Packet ReceiveResponse()
      {
            // Defaults to "Z3" and is replaced from _proto; an aligned header starts with 'Z'
            // followed by this digit character.
            byte protocol_chr = 0x33;
            string protocol_str = "Z3";

            switch (_proto)
            {
                case Protocol.Z1:
                    protocol_chr = 0x31;
                    protocol_str = "Z1";
                    break;

                case Protocol.Z2:
                    protocol_chr = 0x32;
                    protocol_str = "Z2";
                    break;

                case Protocol.Z3:
                    protocol_chr = 0x33;
                    protocol_str = "Z3";
                    break;

                case Protocol.Z4:
                    protocol_chr = 0x34;
                    protocol_str = "Z4";
                    break;
            }

            byte[] buffer = new byte[11];
            // Allows three timeout units per expected byte plus the user delay: 33 plus
            // RxUserDelay for the header.
            _wxComm.RxTimeout = 11*3 + _wxComm.RxUserDelay;
            int b = _wxComm.Receive(out buffer, 11);
            int n = _wxComm.NumBytesRecvd;

            // A failed or short first read returns null at once with the port's error.
            if ( (b!=0) && (n == 11) )          //OK
            {
                int count = 0;
                // Up to 25 passes try to line the buffer up so the marker sits at index 0. Each
                // pass clears LastError, so only the error left by the last pass decides the
                // outcome.
                while ( (b != 0) && (count < 25) )
                {
                    count++;

                    string data = "";
                    for (int i = 0; i < buffer.Length; i++)
                    {
						// Each byte becomes one char so the marker can be found with IndexOf.
						data += ((char)buffer[i]).ToString() ;
                    }

                    QUATEVODriver.LastError = 0;

                    int index = data.IndexOf(protocol_str);
                    if (index < 0)
                    {
                        // No marker in the buffer: if the first 'Z' is the very last byte, the
                        // marker may be split across reads, so one more byte is read and, if it is
                        // the protocol digit, nine more complete the 11-byte header.
                        if ( data.IndexOf("Z") == (buffer.Length-1) )
                        {
                            _wxComm.RxTimeout = 10*1;
                            b = _wxComm.Receive(out buffer, 1);
                            n = _wxComm.NumBytesRecvd;
                            if ( (b != 0) && (buffer[0] == protocol_chr) )
                            {
                                byte[] new_data = new byte[9];
                                _wxComm.RxTimeout = 9*3;
                                b = _wxComm.Receive(out new_data, 9);
                                n = _wxComm.NumBytesRecvd;
                                if ( (b != 0) && (n == 9) )
                                {
                                    n = 11;
                                    // Rebuilt as 'Z', the digit, then the nine new bytes.
                                    buffer[0] = (byte)0x5A;
                                    buffer[1] = protocol_chr;
                                    new_data.CopyTo(buffer, 2);
                                    break;
                                }
                            }
                            else
                            {
                                // 566 means the byte after a trailing 'Z' was not the protocol
                                // digit; 577 below means there was no 'Z' at the end to continue
                                // from.
                                QUATEVODriver.LastError =  566;
                            }
                        }
                        else
                        {
                            QUATEVODriver.LastError = 577;
                        }
                    }
                    else if ( index > 0 )
                    {
                        //Add n more bytes to the end of b and reconstruct an 11 character buffer
                        data = data.Substring( index );
                        // Marker found past the start: bytes from it onward are kept and the rest
                        // read fresh. With the marker at index 4, seven bytes are kept and 4 more
                        // are read with a timeout of 12.
                        int remainder = 11 - data.Length;
                        byte[] new_data = new byte[remainder];
                        _wxComm.RxTimeout = remainder*3;
                        b = _wxComm.Receive(out new_data, remainder);
                        n = _wxComm.NumBytesRecvd;

                        if ( (b!=0) && (n==remainder) )
                        {
                            n = buffer.Length;
                            for (int i = 0; i < data.Length; i++)
                            {
                                buffer[i] = (byte)data[i];
                            }
                            new_data.CopyTo(buffer, data.Length);
                            break;
                        }
                        // 588 means the fill-up read came back short; the loop then tries a fresh
                        // 11 bytes.
                        QUATEVODriver.LastError =  588;
                    }
                    else if ( index == 0 )
                    {
                        // Already aligned, so the header is used as received.
                        break;
                    }

                    // Reached only when this pass did not align; unlike the first read no
                    // RxUserDelay is added, and a failed read ends the loop through the b check.
                    _wxComm.RxTimeout = 11*3;
                    b = _wxComm.Receive(out buffer, 11);
                    n = _wxComm.NumBytesRecvd;
                }

                // An error left by the last pass forces b to 0, so no header is copied below.
                if ( QUATEVODriver.LastError != 0 )
                {
                    b = 0;
                }
            }
            else
            {
                QUATEVODriver.LastError = (int)_wxComm.LastError;
                return null;
            }

            Packet responsePacket = new Packet(_proto);

            // When no aligned header was obtained this block is skipped and the packet is returned
            // without header data rather than null.
            if ( (b != 0) && ( n == 11 ) )
            {
                // Bytes 0 to 9 form the header and byte 10 its CRC, which is checked before any
                // payload is read.
                for (int i = 0; i < 10; i++)
                    responsePacket.Header.Buffer[i] = buffer[i];    //origin at [0]

                responsePacket.HeaderCRC = buffer[10];              //last character added

                if (!responsePacket.ValidateHeaderCRC())
                {
                    // 504 means the header CRC did not match; the payload is not read.
                    QUATEVODriver.LastError =  504;
                    return null;
                }

                buffer = new byte[responsePacket.Header.PayloadSz];

                buffer = new byte[responsePacket.Header.PayloadSz];

                // Same three-per-byte allowance: a 20-byte payload gets 60 plus RxUserDelay.
                _wxComm.RxTimeout = responsePacket.Header.PayloadSz * 3 + _wxComm.RxUserDelay;
                b = _wxComm.Receive(out buffer, responsePacket.Header.PayloadSz);
                n = _wxComm.NumBytesRecvd;
                if ((b != 0) && (n == responsePacket.Header.PayloadSz))                  //OK
                {
                    responsePacket.Payload.BufferWrite(buffer);
                    // The single payload CRC byte follows the payload and is stored in PayloadCRC.
                    _wxComm.RxTimeout = 10 + _wxComm.RxUserDelay;
                    b = _wxComm.Receive(out buffer, 1);
                    n = _wxComm.NumBytesRecvd;
                    if ((b != 0) && (n == 1))
                    {
                        responsePacket.PayloadCRC = buffer[0];
                        QUATEVODriver.LastError = 0;
                    }
                }
                // Any port error from the payload or CRC reads turns the whole result into null.
                if (_wxComm.LastError != WxError.NO_ERROR)
                {
                    QUATEVODriver.LastError = (int)_wxComm.LastError;
                    return null;
                }
            }
 
            return responsePacket;
      }

      /// <summary>
      /// Derives the SSM version strings from the names of embedded firmware resources in the
      /// calling assembly and keeps the full resource names in _dspFile, _fpgaFile and _fpaaFile.
      /// </summary>
      public static void QuerySSMFirmwareVersions()
      {
            string dspFilename = "";
            string algFilename = "";
            string fpgaFilename = "";
            string fpaaFilename = "";

            string[] manifests = Assembly.GetCallingAssembly().GetManifestResourceNames();
            for ( int i=0; i<manifests.Length; i++ )
            {
                if (manifests[i].StartsWith("SSMXCommunication.SSX_FIRMWARE.DSP.SSX_DSPC"))
                {
                    // After removing "_Diag" and the first 46 characters, the first 10 characters
                    // give the DSP version, and skipping 11 then removing 4 characters at index 10
                    // gives the algorithm version. String.Remove throws
                    // ArgumentOutOfRangeException if a name is too short for these offsets.
                    _dspFile = dspFilename = manifests[i];
					dspFilename = dspFilename.Replace("_Diag","");
                    dspFilename = dspFilename.Remove(0, 46);
                    algFilename = dspFilename;
                    dspFilename = dspFilename.Remove(10, 15);
                    algFilename = algFilename.Remove(0, 11);
                    algFilename = algFilename.Remove(10, 4);
                }
                if (manifests[i].StartsWith("SSMXCommunication.SSX_FIRMWARE.FPGA.SSX_FPGA"))
                {
                    _fpgaFile = fpgaFilename = manifests[i];
                    // FPGA and FPAA names drop 47 leading characters and then four characters
                    // starting at index 10.
                    fpgaFilename = fpgaFilename.Remove(0, 47);
                    fpgaFilename = fpgaFilename.Remove(10, 4);
                }
                if (manifests[i].StartsWith("SSMXCommunication.SSX_FIRMWARE.FPAA.SSX_FPAA"))
                {
                    _fpaaFile = fpaaFilename = manifests[i];
                    fpaaFilename = fpaaFilename.Remove(0, 47);
                    fpaaFilename = fpaaFilename.Remove(10, 4);
                }
                // Stops once all three kinds are found; a kind never found leaves its version as
                // an empty string, and the algorithm version follows the DSP one.
                if ( (dspFilename != "") && (fpgaFilename != "") && (fpaaFilename != "" ) )
                    break;
            }

            SSMDspCodeVersion = dspFilename;
            SSMAlgorithmCodeVersion = algFilename;
            SSMFpgaCodeVersion = fpgaFilename;
            SSMFpaaCodeVersion = fpaaFilename;
      }

        #region Class Variables
        private static int _destID;
        private static int _heartbeatInterval;
        private static bool _detailsChanged;
        private static bool  _isOpen;
        private static int   _rfChannel;
        private static bool _cancelUpload;

        private static bool _metricUnits;

        private static bool _suspendHeartbeat;
        private static bool _stopPush;

        private static bool _statusFlag;

        /// <summary>
        /// Single shared display record; UpdateCommInfoDeviceID writes its device id.
        /// </summary>
        public static CommInfoStruct _commInfoStruct;

        public static ArrayList _thresholdCfg;

        private static string _approachName;
        private static string _currentPort;

        public static Channel[] _channelCfg;

        private static byte _sequenceNum;

        private static string _description;
        private static string _location;
        private static string _serial;

        private static string _firmwareVersion;

        private static string _ssmSystemVersion;
        private static string _ssmDspCodeVersion;
        private static string _ssmAlgorithmCodeVersion;
        private static string _ssmFpgaCodeVersion;
        private static string _ssmFpaaCodeVersion;
        private static string _sensorSystemVersion;
        private static string _sensorDspCodeVersion;
        private static string _sensorAlgorithmCodeVersion;
        private static string _sensorFpgaCodeVersion;
        private static string _sensorFpaaCodeVersion;


        private static string _dspFile;
        private static string _fpgaFile;
        private static string _fpaaFile;

        private static int _sourceID;
        private static int _stopPushInterval;

        private static Protocol _proto;

        private static PushCfg  _dataPort;

        private static int _uiSensorOrientation;

        public static double _minPulseWidth;

        private static Packet _simulatorPacket;

        private static Packet _lastRequest;

        public static string[] _compatibleVersions;
        public static string _protocolVersion;

        /// <summary>
        /// The one port that every open, close, send and receive in this class goes through.
        /// </summary>
        public static WxCommPort _wxComm;

        public static Zone[] _zoneCfg;

        /// <summary>
        /// Taken by OpenPort, ClosePort, AdjustSerialBaudrate and DecrementSSXSequence; being
        /// public, it can also be taken by code outside this class.
        /// </summary>
        public static Mutex _commMutex;
        #endregion
   }
}
