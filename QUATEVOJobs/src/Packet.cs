using System;

namespace QUATEVOJobs
{
	/// <summary>
	/// Wire layout: header (10), header CRC (1), payload, payload CRC (1).
	/// </summary>
	public class Packet
	{
		// - private representation
		private Protocol	_proto;
		private Header		_header;
		private byte		_headerCRC;
		private Payload		_payload;
		private byte		_payloadCRC;
		// This is for flexibility with note-to-note and module-to-module variations
		private int			_payloadHeaderLen;

		// - Ctor - default new packet
		public Packet(Protocol proto)
		{
			_proto		= proto;
			_header		= new Header(proto);
			// Payload header length depends on protocol: 3 for Z1 and Z3, 1 for Z2 and Z4.
			_payload	= new Payload(this.PayloadHeaderLenFromProto(proto));
		}

		public Packet(Header header, Payload payload)
		{
			this.Header = header;
			// The Header setter already replaces null with a Z3 header.
			if(header == null)
				_header	= new Header(Protocol.Z3);
			
			_header.PayloadSz = 0;
			if(payload != null)
				_header.PayloadSz = payload.Length;
			
			this.Payload = payload;
		}

		// - Ctor - a packet from a buffer
		public Packet(Protocol proto, byte[] buffer)
		{
			_proto = proto;
			_header = new Header(proto);
			_payload = new Payload(this.PayloadHeaderLenFromProto(proto));

			if(buffer != null)
			{
				// setup the header
				int i;
				for(i = 0; i < buffer.Length && i < _header.Length; i++)
					_header.Buffer[i] = buffer[i];

				// setup the header crc
				if(buffer.Length > _header.Length)
					_headerCRC = buffer[i];

				// setup the payload
				int j = 0;
				if(buffer.Length > _header.Length + 1)
				{
					// Payload bytes are everything between the header CRC and the trailing payload
					// CRC, so 14 bytes gives 2.
					byte[] tempBuf = new byte[buffer.Length-(_header.Length+2)];
					
					for(i = _header.Length+1; i < buffer.Length-1; i++)
						tempBuf[j++] = buffer[i];

					// write and parse the buffer
					_payload.BufferWrite(tempBuf);
				}

				// setup the payload crc
				if(buffer.Length > _header.Length + 1 + this.Payload.HeaderLength)
					_payloadCRC = buffer[buffer.Length - 1];
			}
		}

		// get - the proto of the packet
		public Protocol Proto
		{
			get{ return _proto; }
		}

		// get - the header
		public Header Header
		{
			get { return _header; }
			set
			{
				if(value != null)
					_header = new Header(value.Proto, value.Buffer);
				else
					_header	= new Header(Protocol.Z3);
			
				_proto = _header.Proto;
				// PayloadSz is recalculated from the current payload and never taken from the
				// source header.
				_header.PayloadSz = 0;
				if(_payload != null)
					_header.PayloadSz = this.Payload.Length;
			}
		}

		// get - the payload
		public Payload Payload
		{
			get { return _payload; }
			set { _payload = value; }
		}

		/// <summary>
		/// This is for flexibility with note-to-note and module-to-module variations
		/// </summary>
		public int PayloadHeaderLen
		{
			get{return _payloadHeaderLen;}
			set{_payloadHeaderLen = value;}
		}

		// get & set - the header crc
		public byte HeaderCRC
		{
			get { return _headerCRC; }
			set	{ _headerCRC = value; }
		}

		// get & set - the payload crc
		public byte PayloadCRC
		{
			get { return _payloadCRC; }
			set	{ _payloadCRC = value; }
		}

		// get & set - the buffer of the packet
		public byte[] Buffer
		{
			get
			{
				if(this.Length > 0)
				{
					byte[] buf = new byte[this.Length];

					// setup the buffer
					int i;
					for(i = 0; i < _header.Length; i++)
						buf[i] = _header.Buffer[i];
					buf[i++] = _headerCRC;
					for(int j = 0; j < _payload.Length; j++)
						buf[i++] = _payload.Buffer[j];
					// The stored CRCs are written unchanged; callers must set them with
					// GenerateHeaderCRC and GeneratePayloadCRC first.
					buf[i] = _payloadCRC;

					return buf;
				}
				else
					return null;
			}
			set
			{
				if(value != null)
				{
					int i;

					// setup the header
					if(_header==null)
						_header = new Header(this.Proto);
					for(i = 0; i < value.Length; i++)
					{
						if(i < _header.Length)
							_header.Buffer[i] = value[i];
					}

					// setup the header crc
					if(value.Length > _header.Length)
						_headerCRC = value[_header.Length];

					// create buffer if needed
					if(_payload==null)
						_payload = new Payload(this.PayloadHeaderLenFromProto(this.Proto));

					// setup the payload, its header and data, from the bytes between the two CRCs
					int j = 0;
					if(value.Length > _header.Length +1)
					{
						byte[] tempBuf = new byte[value.Length-(_header.Length+2)];
						for(i = _header.Length+1; i < value.Length-1; i++)
						{
							tempBuf[j++] = value[i];
						}
						_payload.BufferWrite(tempBuf);
					}

					// setup the payload crc
					if(value.Length > _header.Length + 1 + this.Payload.HeaderLength)
						_payloadCRC = value[value.Length - 1];
				}
			}
		}

		// get - the length of the packet
		public int Length
		{
			get
			{
				int len = 0;

				if(_header != null)
					len += _header.Length;
				if(_payload != null)
					len += _payload.Length;
				
				// The 2 counts the header CRC byte and the payload CRC byte.
				len += 2;

				return len;
			}
		}

		// Generate the header crc and return it
		public byte GenerateHeaderCRC()
		{
			// Covers only the ten header bytes, not the header CRC byte.
			CRC crc = new CRC(this.Header.Buffer);
			return crc.Value;
		}

		// Validates the packet header
		public bool ValidateHeaderCRC()
		{
			CRC crc = new CRC(this.Header.Buffer);
			if(_headerCRC == crc.Value)
				return true;
			return false;
		}

		// Generate the payload crc and return it
		public byte GeneratePayloadCRC()
		{
			// Covers the payload header and data, not the CRCs.
			CRC crc = new CRC(this.Payload.Buffer);
			return crc.Value;
		}

		public int PayloadHeaderLenFromProto(Protocol proto)
		{
			switch(proto)
			{
				case(Protocol.Z1):
					return 3;
				case(Protocol.Z2):
					return 1;
				case(Protocol.Z3):
					return 3;
				case(Protocol.Z4):
					return 1;
				default:
					return 3;
			}
		}

		// Validates the packet payload
		public bool ValidatePayloadCRC()
		{
			CRC crc = new CRC(this.Payload.Buffer);
			if(_payloadCRC == crc.Value)
				return true;
			return false;
		}
	}
}
