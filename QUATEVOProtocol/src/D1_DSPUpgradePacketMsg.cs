/*
 * Uploads a DSP image. The constructor sets header D1 and a 241-byte payload, then parses the
 * stream with the 10-byte skip and marks the data ready only when parsing succeeds. DoUpload sends
 * the file checksum, then the ready command, waits one second, runs Upload and finally asks for
 * the download status.
 */
using System;
using System.IO;

namespace QUATEVOProtocol
{	
	public class D1_DSPUpgradePacketMsg : BaseUpgradeMsg
	{
		public D1_DSPUpgradePacketMsg(Stream stream) : base(true)
		{
			Z0Packet packet = this.RequestPacket;
			packet.Header = "D1";
			packet.Payload = new byte[MAX_BYTES_PER_MSG + 1];
			this.RequestPacket = packet;
			if (this.StoreData(stream))
			{
				_dataReady = true;
			}
		}

		public int Sequence
		{
			get
			{
				byte[] payload = this.RequestPacket.Payload;
				if (payload.Length >= 1)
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
				for (int i = 0; i < value.Length && (i <= payload.Length); i++)
				{
					payload[i + 1] = value[i];
				}
			}
		}

		public bool DoUpload()
		{
			D5_DSPSendFileChecksumMsg msgChecksum = new D5_DSPSendFileChecksumMsg();
			msgChecksum.Checksum = _checksum;
			msgChecksum.RequestPacket.Retries = 2;
			if (msgChecksum.Communicate() == false)
			{
				return false;
			}

			D3_DSPReadyDownloadMsg msgDspDownload = new D3_DSPReadyDownloadMsg();
			msgDspDownload.RequestPacket.Retries = 2;
			if (msgDspDownload.Communicate() == false)
			{
				return false;
			}
			System.Threading.Thread.Sleep(1000);

			bool success = Upload();
			if( success == true )
			{
				D6_DSPGetDownloadStatusMsg msgGetStatus = new D6_DSPGetDownloadStatusMsg();
				msgGetStatus.RequestPacket.Retries = 0;
				// Counts as success when the status text contains "Success" anywhere; this status
				// query gets no retries.
				if( msgGetStatus.Communicate() == true && msgGetStatus.Status.IndexOf("Success") >= 0 )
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
