/*
 * Turns a hex-text stream into a series of numbered request packets and sends them with retries.
 * StoreData must run first: it keeps only hex digit characters in _dataArr and builds the
 * 8-character file checksum in _checksum, which the subclasses send before the packets. Upload
 * then splits _dataArr into chunks of up to MAX_BYTES_PER_MSG, frames each one and sends it
 * through Communicate, raises UploadProgress, and stops on failure or when
 * QUATEVODriver.CancelUpload is set.
 */
using System;
using System.Collections;
using System.IO;

namespace QUATEVOProtocol
{	
	public class BaseUpgradeMsg : SS200Msg
	{
		public delegate void UploadEvent(int progress);
		public event UploadEvent UploadProgress;

		/// <summary>
		/// Each numeric value matches the ASCII digit the device returns at response payload index
		/// 1, which Result maps back to this enum.
		/// </summary>
		public enum ResultCodes 
		{
			not_ready = 0,
			invalid_sequence = 1,
			length_error = 4,
			checksum_error = 5,
			flash_error = 6,
			first_packet_error = 8,
			out_of_sequence = 9
		}

		/// <summary>
		/// ASCII hex digit bytes kept by StoreData, in stream order; it stays null until StoreData
		/// accepts a stream.
		/// </summary>
		protected ArrayList _dataArr;
		protected bool _dataReady;
		public byte[] _checksum;
		public static int MAX_BYTES_PER_MSG = 240;
		/// <summary>
		/// When true, StoreData discards the first 10 bytes of the stream before it collects
		/// digits.
		/// </summary>
		private bool _dsp;		

		public BaseUpgradeMsg(bool dsp) : base()
		{
			_dsp = dsp;
		}

		public bool IsDataReady
		{
			get
			{
				return _dataReady;
			}
		}
		/// <summary>
		/// A missing response, a payload shorter than 2 bytes or an unlisted digit all read as
		/// length_error.
		/// </summary>
		public ResultCodes Result
		{
			get
			{
				if( this.ResponsePacket != null )
				{
					if( this.ResponsePacket.Payload != null )
					{
						if( this.ResponsePacket.Payload.Length >= 2 )
						{
							char c = (char)this.ResponsePacket.Payload[1];
							switch( c )
							{
								case '0':
									return ResultCodes.not_ready;
								case '1':
									return ResultCodes.invalid_sequence;
								case '4':
									return ResultCodes.length_error;
								case '5':
									return ResultCodes.checksum_error;
								case '6':
									return ResultCodes.flash_error;
								case '8':
									return ResultCodes.first_packet_error;
								case '9':
									return ResultCodes.out_of_sequence;
								default:
									return ResultCodes.length_error;
							}
						}
					}
				}
				return ResultCodes.length_error;
			}
		}

		public bool StoreData(Stream stream)
		{
			// Streams shorter than 4 bytes are rejected, and any earlier data and checksum are
			// left unchanged.
			if( stream == null || stream.Length < 4 )
			{
				return false;
			}
			_dataArr = new ArrayList();
			int lineHeaders = 0;
			long checksum = 0;
			int i = 0;
			string checksumString;
			byte[] checksumBytes;
			int checksumDiff;
			if( _dsp == true )
			{
				for( i = 0; i < 10; i++ )
				{
					lineHeaders = stream.ReadByte();
				}
			}
			for( i = 0; i < stream.Length; )
			{
				lineHeaders = stream.ReadByte();
				if( lineHeaders == -1 )
				{
					break;
				}
				// Only hex digit characters are kept, so line breaks, separators and any other
				// bytes are dropped; i counts kept digits only, and the loop ends at end of
				// stream.
				if( (lineHeaders >= '0' && lineHeaders <= '9') || (lineHeaders >= 'A' && lineHeaders <= 'F') || (lineHeaders >= 'a' && lineHeaders <= 'f') )
				{
					_dataArr.Add((byte)lineHeaders);
					checksum = checksum + (byte)lineHeaders;
					i++;
				}
			}
			// Sums the ASCII codes of the kept digits and right-aligns the hex result in eight '0'
			// characters; for the digits "1A", 49 + 65 = 114 = 0x72, giving "00000072".
			checksumString = checksum.ToString("X");
			checksumBytes = System.Text.Encoding.ASCII.GetBytes(checksumString);
			_checksum = new byte[] { (byte)'0', (byte)'0', (byte)'0', (byte)'0', (byte)'0', (byte)'0', (byte)'0', (byte)'0' };
			checksumDiff = _checksum.Length - checksumBytes.Length;
			for( i = checksumDiff; i < _checksum.Length; i++ )
			{
				_checksum[i] = checksumBytes[i - checksumDiff];
			}
			return true;
		}

		public bool Upload()
		{
			bool success = false;
			if( _dataArr == null )
			{
				return false;
			}
			// For 500 digits this gives 3 messages, carrying 240, 240 and 20 digits.
			int numMessages = _dataArr.Count / MAX_BYTES_PER_MSG + 1;
			int dataArrIndex = 0;
			int lastProgress = 0;
			byte seq = 0;
			for( int msgIndex = 0; msgIndex < numMessages; msgIndex++ )
			{
				long msgChecksum = 0;
				RequestPacket.Payload[0] = (byte)msgIndex;
				byte[] data = null;
				data = new byte[Math.Min(_dataArr.Count - dataArrIndex, MAX_BYTES_PER_MSG)];
				for( int dataIndex = 0; dataIndex < data.Length; dataIndex++ )
				{
					data[dataIndex] = (byte)_dataArr[dataIndex + dataArrIndex];
					msgChecksum += (byte)data[dataIndex];
				}
				dataArrIndex += data.Length;
				RequestPacket.Payload = new byte[data.Length + 5];
				// Payload layout: a sequence character '0' to '9', then the data digits, then the
				// chunk checksum as 4 hex characters.
				RequestPacket.Payload[0] = (byte)seq.ToString("X")[0];
				for( int dataIndex = 0; dataIndex < data.Length; dataIndex++ )
				{
					RequestPacket.Payload[dataIndex + 1] = (byte)data[dataIndex];
				}
				// Keeps only the last 4 hex digits of the sum; 240 '0' digits sum to 11520 =
				// 0x2D00, which is sent as "2D00".
				string tempChecksum = "0000" + msgChecksum.ToString("X");
				tempChecksum = tempChecksum.Substring(tempChecksum.Length - 4);
				int payloadIdx = data.Length + 1;
				for( int checksumIndex = 0; checksumIndex < 4; checksumIndex++ )
				{
					RequestPacket.Payload[payloadIdx] = (byte)tempChecksum[checksumIndex];
					payloadIdx++;
				}
				seq = (byte)(seq + 1);
				if( seq > 9 )
				{
					seq = 0;
				}
				int retryCnt = 5;
				success = false;
				// With 3 messages the values are 1, 34.3 and 67.7; the first does not exceed
				// lastProgress + 1, so the events report 34 and then 67.
				float curProgress = ((float)msgIndex) / ((float)numMessages)*100.0f + 1.0f;
				if( curProgress > (lastProgress + 1) )
				{
					lastProgress = (int)curProgress;
					if( this.UploadProgress != null )
					{
						this.UploadProgress(lastProgress);
					}
				}
				// Makes up to 5 attempts and waits 250 ms after each failed attempt except the
				// last.
				while( retryCnt > 0 && !success )
				{
					AddedTimeout = 0;
					success = Communicate();
					if( this.Result == ResultCodes.out_of_sequence )
					{
						success = true; //this is OK and will happen when a system try to reestablish contact
					}
					if( this.Result == ResultCodes.flash_error )
					{
						break; //we have to rewrite flash from the begining, no need to retry
					}
					retryCnt--;
					if( !success && retryCnt > 0 )
					{
						System.Threading.Thread.Sleep(250);
					}
					// Cancellation is checked after every attempt and again after each packet, and
					// at that second check it makes Upload return false.
					if( QUATEVODriver.CancelUpload == true )
					{
						break;
					}
				}
				if( !success )
				{
					break;
				}
				if( QUATEVODriver.CancelUpload == true )
				{
					success = false;
					break;
				}
			}
			return success;
		}
	}
}
