/*
 * Uploads an FPGA image the same way as the DSP message, but with header F0 and no bytes skipped
 * from the stream. DoUpload sends the F3 checksum, then the F1 ready command, waits one second,
 * runs Upload and then queries the F4 status. A failed step returns false before any later step
 * runs.
 */
using System.IO;

namespace QUATEVOProtocol
{
	public class F0_FPGAUpgradePacketMsg : BaseUpgradeMsg
	{
		public F0_FPGAUpgradePacketMsg(Stream stream) : base(false)
		{
			Z0Packet packet = this.RequestPacket;
			packet.Header = "F0";
			packet.Payload = new byte[MAX_BYTES_PER_MSG + 1];
			this.RequestPacket = packet;
			if( this.StoreData(stream) )
			{
				_dataReady = true;
			}
		}

		public int Sequence
		{
			get
			{				
				byte[] payload = this.RequestPacket.Payload;
				if( payload.Length >= 1 )
				{
					return (int)payload[0];					
				}
				return -1;
			}
			set
			{
				this.RequestPacket.Payload[0] = (byte)value;
			}
		}

		public byte[] Data
		{
			set
			{
				// Writes value starting at payload index 1, leaving index 0 for the sequence.
				byte[] payload = this.RequestPacket.Payload;
				for( int i = 0; i < value.Length && (i <= payload.Length); i++ )
				{
					payload[i+1] = value[i];
				}
			}
		}

		public bool DoUpload()
		{
			F3_FPGASendFileChecksumMsg msgChecksum = new F3_FPGASendFileChecksumMsg();
			msgChecksum.Checksum = _checksum;
			msgChecksum.RequestPacket.Retries = 2;
			if( msgChecksum.Communicate() == false )
			{
				return false;
			}

			F1_FPGAReadyDownloadMsg msgFpgaDownload = new F1_FPGAReadyDownloadMsg();
			msgFpgaDownload.RequestPacket.Retries = 2;
			if( msgFpgaDownload.Communicate() == false )
			{
				return false;
			}
			System.Threading.Thread.Sleep(1000);

			bool success = Upload();
			if( success == true )
			{
				F4_FPGAGetDownloadStatusMsg msgGetStatus = new F4_FPGAGetDownloadStatusMsg();
				msgGetStatus.RequestPacket.Retries = 2;
				// Unlike the DSP path, the status text must equal "Success" exactly, and the query
				// allows 2 retries.
				if( msgGetStatus.Communicate() == true && msgGetStatus.Status == "Success" )
				{
					success = true;
				}
				else
				{
					success = false;
				}
			}
			return success;
		}		
	}
}
