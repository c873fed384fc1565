using System;

namespace QUATEVOJobs
{
	/// <summary>
	/// Message body split into a protocol-dependent header (ID, sub ID and so on) and data; _buffer
	/// is their concatenation.
	/// </summary>
	public class Payload
	{
		// private representation
		private int		_headerLen;
		private byte[]	_buffer;
		private byte[]	_header;
		private byte[]	_data;
		
		public Payload(int headerLen)
		{
			_headerLen = headerLen;
			_buffer = new byte[_headerLen];
			_header = new byte[_headerLen];
		}
		public Payload(int headerLen, byte[] buffer)
		{
			_headerLen = headerLen;
			if(buffer != null)
			{
				if(buffer.Length >= _headerLen)
				{
					_buffer = new byte[buffer.Length];
					buffer.CopyTo(_buffer, 0);
                    _header = new byte[_headerLen];

					for(int i = 0; i < _headerLen; i++)
						_header[i] = buffer[i];

					// The bytes after the header are copied into _data.
					if(buffer.Length > _headerLen)
					{
						_data = new byte[buffer.Length - _headerLen];
						Array.Copy(buffer, _headerLen, _data, 0, _data.Length);
					}
				}
				else
				{
					// just set the buffer
					_buffer = new byte[headerLen];
					for(int i = 0; i < buffer.Length; i++)
						_buffer[i] = buffer[i];
				}
			}
		}

		// get - the header len
		public int HeaderLength
		{
			get{return _headerLen;}
			set{if(value>0)_headerLen = value;}
		}

		// get & set - the header data
		public byte[] Header
		{
			get 
			{ 
				// Reads from _buffer, not _header, so it reflects the latest BufferWrite.
				byte[] header = new byte[_headerLen];
				for(int i = 0; i < _headerLen; i++)
					header[i] = _buffer[i];
				return header;
			}
			set
			{
				if(value != null)
				{
					_header = new byte[value.Length];
					value.CopyTo(_header, 0);
				}

                if(value != null && value.Length >= _headerLen)
                {
                   for(int i = 0; i < _headerLen; i++)
                        _buffer[i] = value[i];
                }
            }
		}

		// get & set - the payload data
		public byte[] Data
		{
			get { return _data;}
			set 
			{ 
				if(value != null)
				{
					_data = new byte[value.Length];
					value.CopyTo(_data, 0);
				}

				// Rebuilds _buffer from _header plus _data; a null value keeps the old data.
				int headerLen = 0;
				if(_header != null)
					headerLen = _header.Length;

				int dataLen = 0;
				if(_data != null)
					dataLen = _data.Length;

				int len = headerLen+dataLen;
				if(len > 0)
				{
					byte[] buf = new byte[len];

					// setup the buffer
					for(int i = 0; i < headerLen; i++)
						buf[i] = _header[i];

					int j = headerLen;
					for(int i = 0; i < dataLen; i++)
						buf[j++] = _data[i];

					_buffer = new byte[buf.Length];
					buf.CopyTo(_buffer, 0);
				}
				else
					_buffer = null;
			}
		}

		// get - the buffer of the payload
		public byte[] Buffer
		{
			get
			{
				int headerLen = 0;
				if(_header != null)
					headerLen = _header.Length;

				int dataLen = 0;
				if(_data != null)
					dataLen = _data.Length;

				int len = headerLen + dataLen;
				if(len > 0)
				{
					byte[] buf = new byte[len];

					// setup the buffer
					for(int i = 0; i < headerLen; i++)
						buf[i] = _header[i];

					int j = headerLen;
					for(int i = 0; i < dataLen; i++)
						buf[j++] = _data[i];

					// A getter with a side effect: _buffer is rebuilt on each read.
					_buffer = new byte[buf.Length];
					buf.CopyTo(_buffer, 0);
				}

				return _buffer;
			}
		}

		// get - the length of the payload buffer
		public byte Length
		{
			get
			{
				byte len = 0;

				if(_buffer != null)
				{
					len = (byte)_buffer.Length;
					// The byte cast wraps before this check, so a 256-byte buffer reports 0.
					if(len>255)len = 255;
				}

				return len;
			}
		}

		// get & set - the msg id
		public byte MsgID
		{
			get
			{
				if(_buffer != null)
					return _buffer[0];
				else
					return 0x00;
			}
			set
			{
				this.BufferWrite(0, value);
			}
		}

		// get & set - the msg sub id
		public byte MsgSubID
		{
			get
			{
				if(_buffer != null && _buffer.Length >= 2)
					return _buffer[1];
				else
					return 0x00;
			}
			set
			{
				if(_buffer != null && _buffer.Length >= 2)
					this.BufferWrite(1, value);
			}
		}

		// Common Descriptor Index (index of the item for which the descriptor
		// information is needed
		public byte CommandIndex
		{
			get
			{
				if(_buffer != null && _buffer.Length > 0)
					return _buffer[0];
				else
					return 0x00;
			}
			set
			{
				if(_buffer != null && _buffer.Length > 0)
					this.BufferWrite(0, value);
			}
		}

		// Sub command Index
		// This is one of the indexes used fro commands with data
		public byte SubCommandIndex
		{
			get
			{
				if(_buffer != null && _buffer.Length >= 2)
					return _buffer[1];
				else
					return 0x00;
			}
			set
			{
				if(_buffer != null && _buffer.Length >= 2)
					this.BufferWrite(1, value);
			}
		}

		// get - the access type
		public AccessType Access
		{
			get
			{
				// Byte 2 equal to 0x01 means write; any other value or a short buffer means read.
				if(_buffer != null && _buffer.Length >= 3 && _buffer[2] == 0x01)
					return AccessType.write;
				else
					return AccessType.read;
			}

			set
			{
				if(_buffer != null && _buffer.Length >= 3)
				{
					this.BufferWrite(2, (byte)0x00);
					if(value == AccessType.write)
						this.BufferWrite(2, (byte)0x01);
				}
			}
		}

		// writes the given char to the spcified position int he payload
		// buffer
		public void BufferWrite(int index, byte value)
		{
			// determine the size of the buffer
			int len = _headerLen;
			if(_data != null)
				len += _data.Length;
			// Writing past the end grows the buffer to index + 1 bytes.
			if(index >= len)
				len = index + 1;

			// setup the buffer
			if(_buffer == null || _buffer.Length < len)
				_buffer = new byte[len];

			// set header
			int i;
			if(_header != null)
				for(i = 0; i < _header.Length && i < _headerLen; i++)
					_buffer[i] = _header[i];

			// set data
			int j;
			if(_data != null)
			{
				j = _headerLen;
				for(i = 0; i < _data.Length; i++)
					_buffer[j++] = _data[i];
			}

			// set index
			_buffer[index] = value;
			// The value is mirrored into _header or _data so a later Buffer read does not lose it.
			if(index < _headerLen)
			{
				if(_header == null || _header.Length < _headerLen)
					_header = new byte[_headerLen];

				_header[index] = value;
			}
			else
			{
				int dataIndex = (index - _headerLen);
				if(_data == null || _data.Length <= dataIndex)
					_data = new byte[(dataIndex+1)];
				_data[dataIndex] = value;
			}
		}

		// Write buffer to the payload and parse it
		public void BufferWrite(byte[] buf)
		{
			if(buf==null)
				return;

			// Setup the whole buffer
			_buffer = new byte[buf.Length];
			buf.CopyTo(_buffer, 0);

			if(_buffer != null)
			{
				int len = _buffer.Length;
				// A buffer shorter than the header length is kept raw, and _header and _data stay
				// as they were.
				if(len >= _headerLen)
				{
					// copy the header
					for(int i = 0; i < _headerLen; i++)
						_header[i] = _buffer[i];

					// copy the data
					_data = null;
					if(len > _headerLen)
					{
						_data = new byte[(len - _headerLen)];
						for(int i = 0; i < _data.Length; i++)
							_data[i] = _buffer[_headerLen+i];
					}
				}
			}
		}
	}
}
