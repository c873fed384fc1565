/*
 * Holds the fixed 10-byte packet header: two sync bytes, a three-byte destination and a three-byte
 * source address, a sequence number and the payload size. Every constructor derives sync byte 1
 * from the protocol, so caller-supplied bytes never set the first two positions there. The Buffer
 * setter keeps the array at ten bytes by padding or truncating, so Length is always 10.
 */
using System;

namespace QUATEVOJobs
{
	public class Header
	{
		// - private representation
		private byte[]		_buffer;
		private Protocol	_proto;	

		// - Construct  Default
		public Header(Protocol proto)
		{
			_proto = proto;
			// Starts at '3', so a protocol outside Z1-Z4 gets the same sync value as Z3. The
			// switch then picks the ASCII digit that matches the protocol, for example Z2 gives
			// byte 0x32.
			byte ub = Convert.ToByte(Convert.ToChar("3"));
			switch(_proto)
			{
				case Protocol.Z1:
					ub = Convert.ToByte(Convert.ToChar("1"));
					break;
				case Protocol.Z2:
					ub = Convert.ToByte(Convert.ToChar("2"));
					break;
				case Protocol.Z3:
					ub = Convert.ToByte(Convert.ToChar("3"));
					break;
				case Protocol.Z4:
					ub = Convert.ToByte(Convert.ToChar("4"));
					break;
			}

			// - default buffer buffer ? ready
			_buffer = new byte[10];
			_buffer[0] = Convert.ToByte(Convert.ToChar("Z"));	// SYNC 1
			_buffer[1] = ub;									// SYNC 2

			_buffer[2] = Convert.ToByte(0);						// DESTNET
			_buffer[3] = Convert.ToByte(0);						// DESTID1
			_buffer[4] = Convert.ToByte(0);						// DESTID0

			_buffer[5] = Convert.ToByte(0);						// SRCNET
			_buffer[6] = Convert.ToByte(0);						// SRCID1
			_buffer[7] = Convert.ToByte(0);						// SRCID0
			_buffer[8] = Convert.ToByte(0);						// SEQ

			_buffer[9] = Convert.ToByte(0);						// PAYLOAD SZ
		}

		public Header(Protocol proto, byte destNet, ushort destID, byte sourceNet, ushort sourceID, byte seqNum, byte payloadSz)
		{
			_proto = proto;
			byte ub = Convert.ToByte(Convert.ToChar("3"));
			switch(_proto)
			{
				case Protocol.Z1:
					ub = Convert.ToByte(Convert.ToChar("1"));
					break;
				case Protocol.Z2:
					ub = Convert.ToByte(Convert.ToChar("2"));
					break;
				case Protocol.Z3:
					ub = Convert.ToByte(Convert.ToChar("3"));
					break;
				case Protocol.Z4:
					ub = Convert.ToByte(Convert.ToChar("4"));
					break;
			}

			// - default buffer buffer ? ready
			_buffer = new byte[10];
			_buffer[0] = Convert.ToByte(Convert.ToChar("Z"));	// SYNC 1
			_buffer[1] = ub;									// SYNC 2

			_buffer[2] = destNet;								// DESTNET
			// The 16-bit IDs are split high byte first, so destID 0x1234 puts 0x12 in DESTID1 and
			// 0x34 in DESTID0; the network byte is stored as given.
			_buffer[3] = (byte)(destID >> 8);					// DESTID1
			_buffer[4] = (byte)(destID & 0x00ff);				// DESTID0

			_buffer[5] = sourceNet;								// SRCNET
			_buffer[6] = (byte)(sourceID >> 8);					// SRCID1
			_buffer[7] = (byte)(sourceID & 0x00ff);				// SRCID0
			_buffer[8] = seqNum;								// SEQ

			_buffer[9] = payloadSz;								// PAYLOAD SZ
		}

		public Header(Protocol proto, byte[] header)
		{
			_proto = proto;
			byte ub = Convert.ToByte(Convert.ToChar("3"));
			switch(_proto)
			{
				case Protocol.Z1:
					ub = Convert.ToByte(Convert.ToChar("1"));
					break;
				case Protocol.Z2:
					ub = Convert.ToByte(Convert.ToChar("2"));
					break;
				case Protocol.Z3:
					ub = Convert.ToByte(Convert.ToChar("3"));
					break;
				case Protocol.Z4:
					ub = Convert.ToByte(Convert.ToChar("4"));
					break;
			}

			// - default buffer buffer ? ready
			_buffer = new byte[10];
			_buffer[0] = Convert.ToByte(Convert.ToChar("Z"));	// SYNC 1
			_buffer[1] = ub;									// SYNC 2

			// Copies bytes 2 to 9 from header while keeping the protocol-based sync bytes, and
			// leaves zero wherever header is shorter than ten bytes.
			for(int i = 2; i < 10; i++)
			{
				_buffer[i] = new byte();
				if(i<header.Length)
					_buffer[i] = header[i];
			}
		}

		// get - the proto
		public Protocol Proto
		{
			get { return _proto; }
		}

		public ushort Version
		{
			get
			{
				byte ub = Convert.ToByte(Convert.ToChar("3"));
				switch(_proto)
				{
					case Protocol.Z1:
						ub = Convert.ToByte(Convert.ToChar("1"));
						break;
					case Protocol.Z2:
						ub = Convert.ToByte(Convert.ToChar("2"));
						break;
					case Protocol.Z3:
						ub = Convert.ToByte(Convert.ToChar("3"));
						break;
					case Protocol.Z4:
						ub = Convert.ToByte(Convert.ToChar("4"));
						break;
				}
				// Puts 'Z' (0x5A) in the high byte and the protocol digit in the low byte, so Z4
				// gives 0x5A34, the same pair as buffer bytes 0 and 1.
				return (ushort)(0x5A00 | ub);
			}
		}

		// get & set - the dst net
		public int DestID
		{
			// Reads the three bytes as one big-endian 24-bit number, so 0x01, 0x12, 0x34 gives
			// 0x011234; the setter keeps only the low 24 bits of value.
			get { return (_buffer[2]<<16) + (_buffer[3]<<8) + _buffer[4]; }
			set
			{
				_buffer[2] = (byte)(value >> 16);
				_buffer[3] = (byte)(value >> 8);
				_buffer[4] = (byte)(value & 0x00FF);
			}
		}

		// get & set - the src net
		public int SourceID
		{
			get { return (_buffer[5]<<16) + (_buffer[6]<<8) + _buffer[7]; }
			set
			{
				_buffer[5] = (byte)(value >> 16);
				_buffer[6] = (byte)(value >> 8);
				_buffer[7] = (byte)(value & 0x00FF);
			}
		}
		// get & set - the sequence number
		public byte Sequence
		{
			get {return _buffer[8];}
			set	{	_buffer[8] = value;	}
		}

		// get & set - the payload sz
		public byte PayloadSz
		{
			get {return _buffer[9];}
			set	
			{ 
				_buffer[9] = value;
			}
		}

		// get - size of the payload
		public int Length
		{
			get { return this.Buffer.Length; }
		}

		// get & set - the buffer
		public byte[] Buffer
		{
			get { return _buffer; }
			set
			{
				// Always allocates a new ten-byte array, so a shorter value leaves zeros at the
				// end, a longer one is cut at ten bytes, and the caller's array is not kept.
				// Unlike the array constructor, this setter also overwrites the two sync bytes.
				_buffer = new byte[10];
				for(int i = 0; i < 10; i++)
				{
					_buffer[i] = new byte();
					if(i<value.Length)
						_buffer[i] = value[i];
				}
			}
		}
	}
}
