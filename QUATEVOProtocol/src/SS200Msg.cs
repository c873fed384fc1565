using System;
using QUATEVOLanguage;
using WxCommunication;

namespace QUATEVOProtocol
{
	/// <summary>
	/// The base class for sensor messages. It holds one request and one response packet and the
	/// big-endian helpers for encoding and decoding fields.
	/// </summary>
	public abstract class SS200Msg
	{
		private Z0Packet	_requestPacket;
		private Z0Packet	_responsePacket;
		private	bool		_ignoreTimeout;
		private	bool		_isMetric;

		// Error code and string
		private int			_errorCode;
		private string		_errorString;

		// Cmd Access
		public enum AccessType
		{
			read, write, listen
		};

		public SS200Msg()
		{
			_ignoreTimeout = false;
			_requestPacket = new Z0Packet(PacketMode.request);
			_responsePacket = new Z0Packet(PacketMode.response);
			// New messages default to read access. Subclasses change it for write or listen.
			_requestPacket.Access = AccessType.read;
			_isMetric = false;
		}


		/// <summary>
		/// Return the additional timeout.
		/// </summary>
		public int AddedTimeout
		{
			get
			{
				return (_requestPacket.AddedDelay);
			}
			set
			{
				_requestPacket.AddedDelay = value;
			}
		}

		/// <summary>
		/// Get/Set the member variable _ignorTimeout.
		/// </summary>
		public bool IgnoreTimeout
		{
			get
			{
				return (_ignoreTimeout);
			}
			set
			{
				_ignoreTimeout = value;
			}
		}

		/// <summary>
		/// Get the _errorCode variable of the msg.
		/// </summary>
		public int LastError
		{
			get
			{
				return (_errorCode);
			}
		}

		/// <summary>
		/// Read only access to error string.
		/// </summary>
		public string LastErrorString
		{
			get
			{
				return (_errorString);
			}
		}

		/// <summary>
		/// Return "true" if the pkt contains a valid response (ie has no 
		/// communication errors when cmmunicated). 
		/// </summary>
		public bool ValidResponse
		{
			get
			{
				if (LastError == 0) return (true);
				else return (false);
			}
		}

		/// <summary>
		/// Get/Set the Request Packet Interface.  Valid header and validated
		/// payload required before setting RequestPacket.
		/// </summary>
		public Z0Packet RequestPacket
		{
			get
			{
				return (_requestPacket);
			}
			set
			{
				if (value != null)
				{
					// The setter copies the packet fields into a new packet so that later changes
					// to the caller's object do not change this message. Access is not copied and
					// keeps its current value. A null value is ignored.
					AccessType access = _requestPacket.Access;
					_requestPacket = new Z0Packet(value.Mode);
					_requestPacket.Access = access;
					_requestPacket.Header = value.Header;
                    _requestPacket.Payload = value.Payload;
					_requestPacket.AddedDelay = value.AddedDelay;
					_requestPacket.DetectLatency = value.DetectLatency;
					_requestPacket.Reconnect = value.Reconnect;
					_requestPacket.Retries = value.Retries;
				}
			}
		}

		/// <summary>
		/// Get/Set the Response Packet Interface.  Valid header and validated
		/// payload required before setting RequestPacket.
		/// </summary>
		public Z0Packet ResponsePacket
		{
			get
			{
				return (_responsePacket);
			}
			set
			{
				if (value != null)
				{
					_responsePacket = new Z0Packet(value.Mode);
					_responsePacket.Header = value.Header;
                    _responsePacket.Payload = value.Payload;
					_responsePacket.AddedDelay = value.AddedDelay;
					_responsePacket.DetectLatency = value.DetectLatency;
					_responsePacket.Reconnect = value.Reconnect;
					_responsePacket.Retries = value.Retries;
				}
				else
				{
					// Unlike RequestPacket, null is stored. SendRequest returns null on a closed
					// connection, and that null lands here.
					_responsePacket = null;
				}
			}
		}

		public string ChangeCommID
		{
			set
			{
				QUATEVODriver.MultidropID = value;
			}
		}

		/// <summary>
		/// Return true if the request message has metric units.
		/// </summary>
		public bool IsMetric
		{
			get
			{
				return (_isMetric);
			}
			set
			{
				_isMetric = value;
			}
		}

		/// <summary>
		/// Returns response from 200.
		/// </summary>
		public string Response
		{
			// Check if this is a select command pkt
			get
			{
				string str = "";
				if (ResponsePacket == null) return ("");
				byte[] payload = ResponsePacket.Payload;
				// Only the first 8 bytes are checked for a status word. "No lanes" fills all
				// eight.
				for (int i=0;i<payload.Length && i<8;i++)
				{
					str += ((char)payload[i]);
				}
				if (str.IndexOf("Success") == 0 || 
					str.IndexOf("Failure") == 0 ||
					str.IndexOf("Invalid") == 0 ||
					str.IndexOf("Ready") == 0 ||
					str.IndexOf("Empty") == 0 ||
					str.IndexOf("Null") == 0 || 
					str.IndexOf("No lanes") == 0)  return(str);

				return("");
			}
		}

		/// <summary>
		/// Calls the driver to send a request and receive a response to above fields
		/// </summary>
		/// <returns></returns>
		public virtual bool Communicate()
		{
			// Include the global user delay
			int addedDelay = _requestPacket.AddedDelay;
			if (!_ignoreTimeout)
			{
				// The delay is added to the stored packet for this send and the previous value
				// is restored afterwards.
				_requestPacket.AddedDelay += QUATEVODriver.RxUserDelay;
			}

			_responsePacket = new Z0Packet(PacketMode.response);
			// _errorCode is filled in by reference from the driver's result code.
			ResponsePacket = QUATEVODriver.SendRequest(_requestPacket, ref _errorCode);
			_requestPacket.AddedDelay = addedDelay;
			_errorString = QUATEVODriver.Errors.ErrorToString(_errorCode);

			if (_errorCode == 0) return (true);
			else return (false);
		}

		/// <summary>
		/// Build an unsigned long from an array of bytes.
		/// </summary>
		/// <param name="buffer">Bytes to be converted.</param>
		/// <param name="bufferOffset">Starting position.</param>
		/// <param name="length">Number of bytes to process.</param>
		/// <returns>Converted data.</returns>
		protected long CreateLong(byte[] buffer, int bufferOffset, int length)
		{
			if (length > 8) throw (new Exception(QUATEVOStrings.STR("You cannot shift a long by more than 8 bytes")));
			long val = 0;
			// Bytes are read most significant first. For example, {1, 2} with length 2 gives 258.
			int shiftVal = (length - 1);
			for (int i = bufferOffset; i < (bufferOffset + length); i++)
			{
				val |= ((long)buffer[i] << shiftVal * 8);
				shiftVal--;
			}
			return (val);
		}

		/// <summary>
		/// Build an unsigned int from an array of bytes.
		/// </summary>
		/// <param name="buffer">Bytes to be converted.</param>
		/// <param name="bufferOffset">Starting position.</param>
		/// <param name="length">Number of bytes to process.</param>
		/// <returns>Converted data.</returns>
		protected int CreateInt(byte[] buffer, int bufferOffset, int length)
		{
			// An out-of-range read returns -1 rather than throwing. Callers cannot tell this apart
			// from a decoded -1.
			if ((bufferOffset + length) > buffer.Length) return (-1); //PC104 failure status byte
			if (length > 4) throw (new Exception(QUATEVOStrings.STR("You cannot shift an integer by more than 4 bytes")));
			int val = 0;
			int shiftVal = (length - 1);
			for (int i = bufferOffset; i < (bufferOffset + length); i++)
			{
				val |= (int)buffer[i] << shiftVal * 8;
				shiftVal--;
			}
			return (val);
		}

		/// <summary>
		/// Build a string data type from an array of bytes.
		/// </summary>
		/// <param name="buffer">Bytes to be converted.</param>
		/// <param name="bufferOffset">Starting position.</param>
		/// <param name="length">Number of bytes to process.</param>
		/// <returns>Converted data.</returns>
		protected string CreateString(byte[] buffer, int bufferOffset, int length)
		{
			if ((bufferOffset + length) > buffer.Length) return ("");
			string str = "";
			for (int i = bufferOffset; i < (bufferOffset + length); i++)
			{
				str += ((char)buffer[i]);
			}
			return (str);
		}

		protected float CreateFloat(byte[] buffer, int bufferOffset, int length)
		{
			if ((bufferOffset + length) > buffer.Length) return (-1); //PC104 failure status byte
			float val = 0.0f;
			// Two bytes hold a whole part and a 1/256 fraction. For example, {5, 128} gives 5.5.
			if (length == 2) 
			{
				val = (float)buffer[bufferOffset];
				val += (float)((float)buffer[bufferOffset + 1] / (float)256);
			}
			else if (length == 3)
			{
				int temp = (int)buffer[bufferOffset] << 8;
				temp += (int)buffer[bufferOffset + 1];
				//Remove the valid/invalid bit if present
				temp &= 32767;
				//If the number is negative, invert the bits and add one
				int isNeg = 16384;
				if ((temp & isNeg) != 0)
				{
					// This leaves only the magnitude, so the result is always positive. For
					// example, 0x7FFF gives 1. This overload drops the sign, so use the ref
					// overload to get it.
					temp ^= 16383;
					temp++;
					temp &= 16383;
				}
				// The fraction is added to the magnitude, so a negative value comes back as
				// magnitude plus fraction with no sign.
				val = temp + (float)((float)buffer[bufferOffset + 2] / (float)256);
			}
			else
			{
				throw (new Exception(QUATEVOStrings.STR("Unsupported conversion to float for SS200 Driver")));
			}
			return (val);
		}

		protected float CreateFloat(byte[] buffer, int bufferOffset, int length, ref bool valid, ref bool negative)
		{
			if ((bufferOffset + length) > buffer.Length) return (-1); //PC104 failure status byte
			float val = 0.0f;
			if (length == 3)
			{
				int temp = (int)buffer[bufferOffset] << 8;
				temp += (int)buffer[bufferOffset + 1];
				//Check the valid bit.
				int valid_mask = 32768;
				valid = false;
				if ((temp & valid_mask) != 0) valid = true;
				//Remove the valid/invalid bit if present
				temp &= 32767;
				//If the number is negative, invert the bits and add one
				int isNeg = 16384;
				negative = false;
				if ((temp & isNeg) != 0)
				{
					temp ^= 16383;
					temp++;
					temp &= 16383;
					negative = true;
				}
				val = temp + (float)((float)buffer[bufferOffset + 2] / (float)256);
			}
			else
			{
				throw (new Exception(QUATEVOStrings.STR("Unsupported conversion to float for SS200 Driver")));
			}
			return (val);
		}

		protected byte[] StoreBytesToBuffer(byte[] buffer, int bufferOffset, int length, long val)
		{
			if ((bufferOffset + length) > buffer.Length) return (buffer);
			if (length > 8) throw (new Exception(QUATEVOStrings.STR("Cannot shift Long more than 8 bytes")));

			int numToShift = length - 1;
			//Store value within buffer with most significant bit first
			for (int i = bufferOffset; i < (bufferOffset + length); i++)
			{
				// Written most significant byte first, the same order CreateLong reads.
				buffer[i] = (byte)(val >> (numToShift*8));
				numToShift--;
			}
			return (buffer);
		}

		protected byte[] StoreBytesToBuffer(byte[] buffer, int bufferOffset, int length, int val)
		{
			if ((bufferOffset + length) > buffer.Length) return (buffer);
			if (length > 4) throw (new Exception(QUATEVOStrings.STR("Cannot shift Integer more than 4 bytes")));

			int numToShift = length - 1;
			//Store value within buffer with most significant bit first
			for (int i = bufferOffset; i < (bufferOffset + length); i++)
			{
				buffer[i] = (byte)(val >> (numToShift*8));
				numToShift--;
			}
			return (buffer);
		}

		protected byte[] StoreBytesToBuffer(byte[] buffer, int bufferOffset, int length, string val)
		{
			// The length is trimmed to the buffer. Strings shorter than the field are padded with
			// zero bytes, and characters above 255 keep only their low byte.
			if ((length + bufferOffset) > buffer.Length) length = buffer.Length - bufferOffset;
			for (int i = bufferOffset; i < (bufferOffset + length); i++)
			{
				if ((i - bufferOffset) < val.Length) 
				{
					buffer[i] = (byte)(val[(i - bufferOffset)]);
				}
				else 
				{
					buffer[i] = (byte)0;
				}
			}
			return (buffer);
		}

		protected byte[] StoreBytesToBuffer(byte[] buffer, int bufferOffset, int length, string val, int stringOffset)
		{
			if ((length + bufferOffset) > buffer.Length) length = buffer.Length - bufferOffset;
			for (int i = bufferOffset; i < (bufferOffset + length); i++)
			{
				// stringOffset is added to the field position i - bufferOffset.
				if ((i - bufferOffset + stringOffset) < val.Length) 
				{
					buffer[i] = (byte)(val[(i - bufferOffset + stringOffset)]);
				}
				else 
				{
					buffer[i] = (byte)0;
				}
			}
			return (buffer);
		}

		protected byte[] StoreBytesToBuffer(byte[] buffer, int bufferOffset, int length, float val)
		{
			if (length == 2) 
			{
				buffer[bufferOffset] = (byte)val;
				// The fraction is rounded to the nearest 1/256. For example, 5.5 stores {5, 128}.
				buffer[bufferOffset + 1] = (byte)(((float)(val - buffer[bufferOffset]) * 256) + 0.5f);
			}
			else if (length != 3)
			{
				throw (new Exception(QUATEVOStrings.STR("Unsupported conversion from float for SS200 Driver")));
			}
			return (buffer);
		}

	}
}
