/*
 * Holds one protocol message: a header string of up to three command characters, a byte payload,
 * and per-request settings such as retries, added delay, latency detection, reconnect and access
 * type. Message classes read and write it through RequestPacket and ResponsePacket, building the
 * header and payload in their constructors. The constructors default to request mode, header "S0",
 * an empty payload, and zero retries and delay.
 */
using System;

namespace QUATEVOProtocol
{
	public class Z0Packet
	{
		private PacketMode _mode;
		private string _header;
		private byte[] _payload;
		private bool _detectLatency;
		private int _retries;
		private int _addedDelay;
		private bool _reconnect;
		/// <summary>
		/// No constructor assigns this field, so it keeps the enum's default until Access is set.
		/// </summary>
		private SS200Msg.AccessType _access;
		/// <summary>
		/// Default Constructor
		/// </summary>
		public Z0Packet()
		{
			this._mode			= PacketMode.request;
			this._header		= "S0";
			this._detectLatency = false;
			this._reconnect		= false;
			this._retries		= 0;
			this._addedDelay	= 0;
			this._payload = new byte[0];
		}

		/// <summary>
		/// Parameterized Constructor 1
		/// </summary>
		/// <param name="mode"></param>
		public Z0Packet(PacketMode mode)
		{
			this._mode			= mode;
			this._header		= "S0";
			this._detectLatency = false;
			this._reconnect		= false;
			this._retries		= 0;
			this._addedDelay	= 0;
			this._payload = new byte[0];
		}

		/// <summary>
		/// Parameterized Constructor 2
		/// </summary>
		/// <param name="mode"></param>
		/// <param name="header"></param>
		/// <param name="payload"></param>
		public Z0Packet(PacketMode mode, string header, byte[] payload)
		{
			this._mode			= mode;
			this._header		= header;
			// Copies the caller's array so that later changes to it do not reach the packet;
			// payload must not be null.
			this._payload = new byte[payload.Length];
			payload.CopyTo(this._payload, 0);
			this._detectLatency = false;
			this._reconnect		= false;
			this._retries		= 0;
			this._addedDelay	= 0;
		}

		/// <summary>
		/// Property to store mode of packet
		/// </summary>
		public PacketMode Mode
		{
			get
			{
				return this._mode;
			}
			set
			{
				this._mode = value;
			}
		}
		
		/// <summary>
		/// Property to store header of packet
		/// </summary>
		public string Header
		{
			get
			{
				return this._header;
			}
			set
			{				
				this._header = value;
			}
		}
		
		/// <summary>
		/// Property to store payload of packet in the form of the array of bytes
		/// </summary>
		public byte[] Payload
		{
			// Returns the stored array itself, so indexed writes such as RequestPacket.Payload[0]
			// = x change the packet directly.
			get
			{
				if (this._payload != null)
				{
					return this._payload;
				}
				else
				{
					return null;
				}
			}
			// Stores a copy and ignores null or empty arrays, so an empty payload cannot replace a
			// non-empty one.
			set
			{
				if (value != null)
				{
					if (value != null && value.Length != 0)
					{
						this._payload = new byte[value.Length];
						value.CopyTo(this._payload, 0);
					}
				}
			}
		}

		/// <summary>
		/// Property to read header size
		/// </summary>
		public int HeaderSize
		{
			get
			{
				return this._header.Length;
			}
		}

		/// <summary>
		/// Property to read payload size
		/// </summary>
		public int PayloadSize
		{
			get
			{
				if (this._payload != null)
				{
					return this._payload.Length;
				}
				else
				{
					return 0;
				}
			}
		}

		/// <summary>
		/// Property to read total size of packet
		/// </summary>
		public int PacketSize
		{
			// Adds the header length and the payload length: header "D1" with a 245-byte payload
			// gives 247.
			get
			{
				int size = 0;
				size += this.HeaderSize;				
				if (this._payload != null)
				{
					size += this._payload.Length;
				}				
				return size;
			}
		}

		public char CmdType
		{
			get
			{
				if (this._header.Length > 0)
				{
					return this._header[0];
				}
				else
				{
					return '\0';
				}
			}
			// Replaces the first character and keeps at most the next two, so "SR0" with 'D'
			// becomes "DR0".
			set
			{
				string temp = "";
				temp += value.ToString();
				if (this._header.Length > 1)
				{
					temp += this._header[1].ToString();
				}
				if (this._header.Length > 2)
				{
					temp += this._header[2].ToString();
				}
				this._header = temp;
			}
		}

		public char CmdIndex
		{
			get
			{
				if ( this._header.Length > 1)
				{
					return this._header[1];
				}
				else
				{
					return '\0';
				}
			}
			// An empty header becomes "S" first. The third character is kept only when the header
			// is exactly 3 long, so "SR0" with '1' gives "S10"; a header of any other length ends
			// up with two characters.
			set
			{
				if ( this._header.Length == 0 )
				{
					this._header = "S";
				}
				string temp = "";
				temp += this._header[0].ToString();
				temp += value.ToString();
				if (this._header.Length == 3)
				{
					temp += this._header[2].ToString();
				}
				this._header = temp;				
			}
		}

		public char CmdIndexExtension
		{
			get
			{
				if ( this._header.Length > 2)
				{
					return this._header[2];
				}
				else
				{
					return '\0';
				}
			}
			// Pads the header to two characters with "S" and "0" as needed and then sets the
			// third, so an empty header with 'X' gives "S0X".
			set
			{
				if ( this._header.Length == 0 )
				{
					this._header = "S";
				}
				if ( this._header.Length == 1 )
				{
					this._header += "0";
				}
				string temp = "";
				temp += this._header[0].ToString();
				temp += this._header[1].ToString();
				temp += value.ToString();
				this._header = temp;				
			}
		}

		public bool DetectLatency
		{
			get
			{
				return this._detectLatency;
			}
			set
			{
				this._detectLatency = value;
			}
		}

		public int Retries
		{
			get
			{
				return this._retries;
			}
			set
			{
				this._retries = value;
			}
		}

		public int AddedDelay
		{
			get
			{
				return this._addedDelay;
			}
			set
			{
				this._addedDelay = value;
			}
		}
		public bool Reconnect
		{
			get
			{
				return this._reconnect;
			}
			set
			{
				this._reconnect = value;
			}
		}
		public SS200Msg.AccessType Access
		{
			get
			{
				return this._access;
			}
			set
			{
				this._access = value;
			}
		}
	}
}
