using System;
using QUATEVOProtocol;
using LorvoRa;
using LorvoRa.Time;

namespace QUATEVOJobs
{
	/// <summary>
	/// Comm function for messages
	/// Basically this class is an virtual class 
	/// for any command in SS125(SS120,Z4,SS200,etc) and should implement communication interface.
	/// </summary>
	public abstract class SSXMsg
	{
		public enum MsgMode { 
								normal,	// send and receive
								send,	// Send only
								recv	// receive only
							};
		private Protocol _proto;
		private Packet _requestPacket;
		private Packet _responsePacket;
		private int _addedTimeout;
		private MsgMode _mode;
		private bool _ignoreError;
		private bool _isMetric;
		private bool _useMutex;

		public SSXMsg(Protocol proto)
		{
			_mode = MsgMode.normal;
			_proto = proto;
			_addedTimeout = 0;
			_ignoreError = false;
			_requestPacket = new Packet(proto);
			// The IDs are copied when the message is constructed. A later ChangeCommID affects
			// only messages created after it.
			_requestPacket.Header.DestID = SSXDriver.DestID;
			_requestPacket.Header.SourceID = SSXDriver.SourceID;
			_responsePacket = new Packet(proto);
			_useMutex = true;
			_isMetric = false;
		}

		public int AddedTimeout
		{
			set{_addedTimeout = value;}
			get{return _addedTimeout;}
		}
		public bool IgnoreError
		{
			set{_ignoreError = value;}
			get{return _ignoreError;}
		}
		public MsgMode Mode
		{
			set{_mode = value;}
			get{return _mode;}
		}
		public int LastError
		{
			get{return QUATEVODriver.LastError;}
		}
		public string LastErrorString
		{
			get{return QUATEVODriver.Errors.LastErrorString;}
		}
		public bool ValidResponse
		{
			get{
				if(LastError==0)
					return true;
				else
					return false;
			}
		}
		/// <summary>
		/// The result is big-endian: bytes 0x01,0x02 give 258.
		/// </summary>
		public int MessageResult
		{
			get{
				if(ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null)
					return 9999;
				if(ResponsePacket.Payload.Data.Length!=2)
					return -1;
				else
					return((ResponsePacket.Payload.Data[0]<<8)+ResponsePacket.Payload.Data[1]);
			}
		}
		public Protocol Proto
		{
			get{return _proto;}
		}
		public Packet RequestPacket
		{
			set{
				// A null value is ignored and the current packet is kept.
				if(value != null)
					_requestPacket = new Packet(value.Proto, value.Buffer);}
			get{return _requestPacket;}
		}
		public Packet ResponsePacket
		{
			set{
				if(value != null)
					_responsePacket = new Packet(value.Proto, value.Buffer);}
			get{return _responsePacket;}
		}
		public int ChangeCommID
		{
			set{SSXDriver.DestID = (ushort)value;}
		}
		public bool IsMetric
		{
			set{_isMetric=value;}
			get{return _isMetric;}
		}
		public bool UseMutex
		{
			get
			{
				return _useMutex;
			}
			set
			{
				_useMutex = value;
			}
		}

		/// <summary>
		/// Public virtual call for drived command message class
		/// call this when you actually have to communicate
		/// Communicate() will 
		///		1)send request
		///		2)receive and validate the response
		/// </summary>
		/// <returns>If respond valid return true;otherwise return false;</returns>
		public virtual bool Communicate()
		{
			// The mutex is taken before any shared driver state is touched, and it is released
			// only after the statistics update near the end. Set UseMutex to false only when the
			// caller already holds the lock.
			if(this._useMutex)
                SSXDriver._commMutex.WaitOne();

			// The delay is saved so that AddedTimeout lengthens the receive wait for this message
			// only. It is restored after the receive part.
			int savedDelay = SSXDriver.RxUserDelay;
			SSXDriver.RxUserDelay += _addedTimeout;
			// Send command message
			if(Mode==MsgMode.normal || Mode==MsgMode.send)
			{
				// The size and sequence are written before both CRCs are generated, so the CRCs
				// cover the final header. Moving the CRC lines up would send stale checksums.
				_requestPacket.Header.PayloadSz = _requestPacket.Payload.Length;
				SSXDriver.SequenceNum++;
				_requestPacket.Header.Sequence = SSXDriver.SequenceNum;
				_requestPacket.HeaderCRC = _requestPacket.GenerateHeaderCRC();
				_requestPacket.PayloadCRC = _requestPacket.GeneratePayloadCRC();

				SSXDriver.LastRequest = _requestPacket;
				SSXDriver.SendRequest(_requestPacket);
			} // end of sending part

			// Check response
			_responsePacket = new Packet(Proto);
			SSXDriver.Proto = Proto;
			if (QUATEVODriver.LastError == 0)
			{
				// Receive response for normal-mode command
				if (Mode == MsgMode.normal)
				{
					ResponsePacket = SSXDriver.ReceiveResponse();
					if (QUATEVODriver.LastError == 0 && ValidatePacket(ResponsePacket))
					{
						ValidateResponsePerRequest(RequestPacket, ResponsePacket);
					}
				}
				else if (Mode == MsgMode.recv) // Receive resposne only for receive-only command
				{
					// Receive-only mode passes the request to the driver and then checks the reply
					// against LastRequest. A byte-for-byte echo of that request is reported as
					// error 1401.
					ResponsePacket = SSXDriver.ReceiveResponse(_requestPacket);
					if (QUATEVODriver.LastError == 0)
					{
						ValidatePacket(ResponsePacket);

						// Handle a valid response type that comes back in packet echo format.
						if (IsPacketEcho(SSXDriver.LastRequest, ResponsePacket))
						{
							QUATEVODriver.LastError = 1401;
						}
					}
				}

				if (Mode == MsgMode.normal || Mode == MsgMode.recv)
				{
					if (QUATEVODriver.LastError == 0)
						SSXDriver.StatusFlag = true;
				}
			} // end of receiving part

			// Restore rxDelay
			SSXDriver.RxUserDelay = savedDelay;

			// Check result code
			if (QUATEVODriver.LastError==0 && 
				RequestPacket.Payload.Access == AccessType.write
				&& MessageResult!=0 && (!IgnoreError))
			{
				QUATEVODriver.LastError = MessageResult;
			}

			// Handle error
			if (QUATEVODriver.LastError != 0 && (!IgnoreError))
			{
				new Timestamp();
			}

			// Increment communication statistics
			SSXDriver._commInfoStruct._totalCnt++;
			SSXDriver._commInfoStruct._failCnt = QUATEVODriver.Errors.ErrorCount;
			SSXDriver._commInfoStruct._failRate = (float)(SSXDriver._commInfoStruct._failCnt) / SSXDriver._commInfoStruct._totalCnt;

            if (_useMutex)
                SSXDriver._commMutex.ReleaseMutex();
            
			if (QUATEVODriver.LastError == 0)
				return true;
			else
				return false;

		}

		/// <summary>
		/// compare the request and response buffers byte by byte,
		/// that is, this chk echo received from device
		/// </summary>
		private bool IsPacketEcho(Packet request, Packet response)
		{
			bool isEcho = true;

			if (request != null && response != null && request.Buffer != null && response.Buffer != null)
			{
				for (int i = 0; i < request.Buffer.Length && i < response.Buffer.Length; i++)
				{
					if (request.Buffer[i] != response.Buffer[i])
						isEcho = false;
				}
			}

			return isEcho;
		}

		protected long	CreateLong(byte[] buffer, int bufferOffset, int length)
		{
			if(length>8)
				throw new System.Exception("You cannot shift a long by more than 8 bytes");
			long result = 0;
			//sequence byte by byte, placing binary at its correct numeric offset 
			//from the current offset i.e. right to left
			int byteNum = length-1;
			// Bytes are read big-endian: 0x01,0x02 with length 2 gives 258.
			for(int i=bufferOffset;i < (bufferOffset+length); i++)
			{
				result |= ((long)buffer[i])<<(byteNum*8);
				byteNum--;
			}
			return result;
		}

		protected int	CreateInt(byte[] buffer, int bufferOffset, int length)
		{
			if((bufferOffset+length) > buffer.Length)
				return -1;
			if(length>4)
				throw new System.Exception("You cannot shift an integer by more than 4 bytes");
			int result = 0;
			//sequence byte by byte, placing binary at its correct numeric offset 
			//from the current offset i.e. right to left
			int byteNum = length-1;
			for(int i=bufferOffset;i < (bufferOffset+length); i++)
			{
				result |= (buffer[i])<<(byteNum*8);
				byteNum--;
			}
			return result;
		}

		protected string CreateString(byte[] buffer, int bufferOffset, int length)
		{
			if((bufferOffset+length) > buffer.Length)
				return "";
			string result = "";
			//sequence byte by byte..
			for(int i=bufferOffset;i < (bufferOffset+length); i++)
			{
				// Each byte becomes the char with the same code, 0 to 255. No decoding is applied.
				result += ((char)buffer[i]).ToString(); 
			}
			return result;
		}

		protected float	CreateFloat(byte[] buffer, int bufferOffset, int length)
		{
			if((bufferOffset+length) > buffer.Length)
				return -1;
			float result = 0;
			// With length 2, the layout is an integer byte followed by a fraction byte: 0x03,0x80
			// gives 3.5.
			if(length==2)
			{
				result = buffer[bufferOffset];
				result += (float)buffer[bufferOffset+1]/256;
			}
			else if(length==3)
			{
				// With length 3, bit 15 is dropped and bit 14 is the sign of a 14-bit
				// two's-complement integer. The fraction byte follows. This overload returns only
				// the magnitude: 0x7F,0xFF,0x80 gives 1 + 0.5 = 1.5.
				int tmp = buffer[bufferOffset]<<8;
				tmp += buffer[bufferOffset+1];
				//make sure to clear bit 15 - Sign bits
				tmp &= 0x7FFF;
				//check bit 14 - Sign bit
				int signBit = 0x4000;
				if((tmp & signBit)!= 0)
				{
					tmp ^= 0x3FFF;
					tmp ++;
					tmp &= 0x3FFF;
				}
				result = tmp;
				result += (float)buffer[bufferOffset+2]/256;
			}
			else
				throw new System.Exception("Unsupported conversion to float for SS125 Driver");
			return result;
		}

		/// <summary>
		/// This basically works in the same way as the function above call 
		/// except it validates the value being passed back and returns. 
		/// 
		/// Note that this is specific to the 16 bit format that the SSX driver uses.
		/// vale : Whether the value is valid or not 
		/// negative : Whether the calculated value is negative or not which will be 
		/// recalculated to absolute positive value. 
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="bufferOffset"></param>
		/// <param name="length"></param>
		/// <param name="valid"></param>
		/// <param name="negative"></param>
		/// <returns></returns>
		protected float CreateFloat(byte[] buffer, int bufferOffset, int length, ref bool valid, ref bool negative)
		{
			if ((bufferOffset + length)>buffer.Length)
				return -1;
			float result = 0;
			if (length == 3)
			{
				int tmp = buffer[bufferOffset] << 8;
				tmp += buffer[bufferOffset + 1];

				//Check first bit 15 to determine whether it is a valid value or not. 
				int validBit = 0x8000;
				// Bit 15 set means valid. The sign goes out through negative, and the return value
				// is always the magnitude.
				valid = false;
				if ((tmp & validBit) != 0)
					valid = true;

				// Clean the bit 15 as it is not part of data
				tmp &= 0x7FFF;

				// check bit 14 - Sign bit to determine whether it is a negative or 
				// positive value. 
				int signBit = 0x4000;
				negative = false;
				if ((tmp & signBit) != 0)
				{
					// Do 2s complement to convert it to positive value.
					tmp ^= 0x3FFF;
					tmp++;
					tmp &= 0x3FFF;
					negative = true;
				}
				result = tmp;
				result += (float)buffer[bufferOffset + 2] / 256;
			}
			else
				throw new System.Exception("Unsupported conversion to float for SS125 Driver");
			return result;
		}

		/// <summary>
		/// Take a byte int and an offset and outputs an updated buffer array
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="bufferOffset"></param>
		/// <param name="length"></param>
		/// <param name="val"></param>
		/// <returns></returns>
		protected byte[] StoreBytesToBuffer(byte[] buffer, int bufferOffset, int length, long val)
		{
			if((bufferOffset+length) > buffer.Length)
				return buffer;	//oops, don't have to discard current buffer
			if(length>8)
				throw new System.Exception("Cannot shift Long more than 8 bytes");
			int byteNum = length-1;
			for(int i=bufferOffset;i < (bufferOffset+length); i++)
			{
				//There are a maximum of 8 bytes in a long - our value should be the byte that is currently running over
				buffer[i] = (byte)(val >> (byteNum*8));
				//Subsequently we grab the right most byte
				//offset by 8 bits each time to get each byte we need
				byteNum--;
			}
			return buffer;
		}

		protected byte[] StoreBytesToBuffer(byte[] buffer, int bufferOffset, int length, int val)
		{
			if((bufferOffset+length) > buffer.Length)
				return buffer;	//oops, don't have to discard current buffer
			if(length>4)
				throw new System.Exception("Cannot shift Integer more than 4 bytes");
			int byteNum = length-1;
			for(int i=bufferOffset;i < (bufferOffset+length); i++)
			{
				buffer[i] = (byte) ((int)(val>>(byteNum*8)));
				byteNum--;
			}
			return buffer;
		}

		protected byte[] StoreBytesToBuffer(byte[] buffer, int bufferOffset, int length, string val)
		{
			// Length is clipped to the buffer. Unused positions are zero-filled, and chars above
			// 0xFF keep only their low byte.
			if((length + bufferOffset) > buffer.Length)
				length = buffer.Length - bufferOffset;
			for(int i=bufferOffset;i < (bufferOffset+length); i++)
			{
				if((i-bufferOffset) < val.Length)
					buffer[i] = (byte) val[(int)(i-bufferOffset)];
				else
					buffer[i] = 0;
			}
			return buffer;
		}

		protected byte[] StoreBytesToBuffer(byte[] buffer, int bufferOffset, int length, string val, int stringOffset)
		{
			if((length + bufferOffset) > buffer.Length)
				length = buffer.Length-bufferOffset;
			for(int i=bufferOffset;i < (bufferOffset+length); i++)
			{
				if((i-bufferOffset+stringOffset) < val.Length)
					buffer[i] = (byte) val[(int)(i-bufferOffset+stringOffset)];
				else
					buffer[i] = 0;
			}
			return buffer;
		}

		protected byte[] StoreBytesToBuffer(byte[] buffer, int bufferOffset, int length, float val)
		{
			if(length==2)
			{
				// The fraction is rounded to the nearest 1/256: 3.5 gives 0x03,0x80.
				buffer[bufferOffset] = (byte)((int)val);
				buffer[bufferOffset+1] = (byte)(((val - (float)buffer[bufferOffset]) * 256)+0.5f);
			}
			else if(length!=3)
			{
				throw new System.Exception("Unsupported conversion from float for SS125 Driver");
			}
			return buffer;
		}

		protected float CreateFloatFrom10Dot6(byte[] buffer, int bufferOffset, int length)
		{
			if((bufferOffset+length) > buffer.Length)
			{
				return -999;
			}
			else
			{
				int int10_6 = 0;

				int byteNum = length-1;
				for(int i=bufferOffset;i < (bufferOffset+length); i++)
				{
					int10_6 |= (buffer[i])<<(byteNum*8);
					byteNum--;
				}

				// 10.6 fixed point means the raw value divided by 64: 0x01,0x40 = 320 gives 5.0.
				return int10_6 / 64.0f;
			}
		}

		protected byte[] StoreAs10Dot6(byte[] buffer, int bufferOffset, int length, float val)
		{
			if(length==2)
			{
				// Truncates toward zero: 5.25 * 64 = 336 gives 0x01,0x50. Any value at 1024 or
				// above overflows the 16 bits.
				int int10_6 = (int)(val * 64);

				buffer[bufferOffset] = (byte)(int10_6 >> 8);
				buffer[bufferOffset+1] = (byte)int10_6;
			}
			else
			{
				throw new System.Exception("Unsupported conversion from float for SSX Driver");
			}
			return buffer;
		}

		protected byte[] StoreAs10Dot6(byte[] buffer, int bufferOffset, int length, double val)
		{
			if(length==2)
			{
				int int10_6 = (int)(val * 64);

				buffer[bufferOffset] = (byte)(int10_6 >> 8);
				buffer[bufferOffset+1] = (byte)int10_6;
			}
			else
			{
				throw new System.Exception("Unsupported conversion from float for SSX Driver");
			}
			return buffer;
		}

		public bool ValidatePacket(Packet packet)
		{
			if(!packet.ValidateHeaderCRC())
			{
				QUATEVODriver.LastError = 1504;
				return false;
			}
			if(!packet.ValidatePayloadCRC())
			{
				QUATEVODriver.LastError = 1505;
				return false;
			}
			return true;
		}

		/// <summary>
		/// Checks run in a fixed order, and the first failure sets the error. Version, ID and
		/// sequence mismatches give 1504. Message ID and payload size mismatches give 1505.
		/// </summary>
		public bool ValidateResponsePerRequest(Packet request, Packet response)
		{
			bool validResponse = false;
			bool validMsgID = false;
			bool validID = false;
			bool validSeq = false;
			bool validPayloadSz = false;

			if(request.Header.Version == response.Header.Version)
				validResponse = true;
			if(request.Payload.MsgID == response.Payload.MsgID)
				validMsgID = true;
			if(request.Header.SourceID == response.Header.DestID)
			{
				// A request sent to 0x00FFFFFF accepts a reply from any source ID.
				if(request.Header.DestID == 0x00FFFFFF || request.Header.DestID == response.Header.SourceID)
					validID = true;
			}
			// The sequence compare wraps at one byte, so request 255 expects reply 0.
			if((byte)(request.Header.Sequence+1) == response.Header.Sequence)
				validSeq = true;
			if(response.Header.PayloadSz == response.Payload.Length)
				validPayloadSz = true;

			if(!validResponse)
			{
				QUATEVODriver.LastError = 1504;
				return false;
			}
			if(!validMsgID)
			{
				QUATEVODriver.LastError = 1505;
				return false;
			}
			if(!validID)
			{
				QUATEVODriver.LastError = 1504;
				return false;
			}
			if(!validSeq)
			{
				QUATEVODriver.LastError = 1504;
				return false;
			}
			if(!validPayloadSz)
			{
				QUATEVODriver.LastError = 1505;
				return false;
			}
			return true;
		}
	}
}
