// Stand-in for a bus of rack cards, for the Tools job's rack card tools (QUATEVOJobs RackCardForm
// through SSXDriver): a plain console program holding two cards behind a TCP port on 127.0.0.1.
// It reads the packets of QUATEVOJobs.Packet (10-byte header "Z"+protocol digit, destination,
// source, sequence, payload size; CRC-8; payload = message ID + data; CRC-8) and answers the
// messages of ClickMsgs.cs, StopAllPushMsg and Z4IdentifyRackCardsMsg. A card takes a packet sent
// to its ID or to the broadcast ID 0xFFFFFF; a reply goes back to the sender with the sequence
// plus one. Held per card: ID, module type, description, location, firmware version, failsafe
// (2, "Timeout (No data)", until outputs arrive, then 0, "OK"), identify seconds, the 16 channel
// outputs and the seconds pushes are stopped for.
//   Z2 0x20/0x21 broadcast on/off, 0x22 request ID (each card answers), 'R' config, 0x04 version;
//   Z4 0x00 outputs, 0x01 identify, 0x03 tidy up, 0x04 failsafe, 0x05 stop pushes.
// Messages the form only sends (outputs, stop pushes, broadcast on/off) get no reply.
// Usage: mono RackCardStandIn.exe [tcp port; none or 0: any free one, printed]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using QUATEVOJobs;

namespace StandIns
{
	public class RackCardStandIn
	{
		public class Card
		{
			public int Id;
			public string ModuleType = "Rack Card (stand-in)";
			public string Description;
			public string Location;
			public string Version;
			public byte Failsafe = 2;
			public int IdentifySeconds;
			public int Outputs;			// bit n: channel n+1
			public int PushStopSeconds;
		}

		public readonly List<Card> Cards = new List<Card>();
		private readonly TcpListener _listener;

		public RackCardStandIn(int port)
		{
			for (int i = 1; i <= 2; i++)
			{
				Card card = new Card();
				card.Id = 100 + i;
				card.Description = "Stand-in card " + i;
				card.Location = "Slot " + i;
				card.Version = "V1.0." + i;
				Cards.Add(card);
			}
			_listener = new TcpListener(IPAddress.Loopback, port);
			_listener.Start();
			new Thread(Accept) { IsBackground = true }.Start();
		}

		public int Port
		{
			get { return ((IPEndPoint)_listener.LocalEndpoint).Port; }
		}

		public static void Main(string[] args)
		{
			Console.WriteLine("TCP 127.0.0.1:" + new RackCardStandIn(args.Length > 0 ? int.Parse(args[0]) : 0).Port);
			Thread.Sleep(Timeout.Infinite);
		}

		private void Accept()
		{
			while (true)
			{
				TcpClient client = _listener.AcceptTcpClient();
				new Thread(delegate () { Serve(client); }) { IsBackground = true }.Start();
			}
		}

		private void Serve(TcpClient client)
		{
			NetworkStream stream = client.GetStream();
			byte[] frame = new byte[11];
			try
			{
				while (Read(stream, frame, 0, 11))
				{
					// Slide byte by byte until a header with a good CRC lines up.
					while (frame[0] != 'Z' || new CRC(Slice(frame, 0, 10)).Value != frame[10])
					{
						Array.Copy(frame, 1, frame, 0, 10);
						if (!Read(stream, frame, 10, 1))
						{
							return;
						}
					}
					byte[] buffer = new byte[11 + frame[9] + 1];
					frame.CopyTo(buffer, 0);
					if (!Read(stream, buffer, 11, frame[9] + 1))
					{
						return;
					}
					Protocol proto = frame[1] == '4' ? Protocol.Z4 : Protocol.Z2;
					Packet request = new Packet(proto, buffer);
					if (!request.ValidatePayloadCRC())
					{
						continue;
					}
					lock (Cards)
					{
						foreach (Card card in Cards)
						{
							if (request.Header.DestID == card.Id || request.Header.DestID == 0xFFFFFF)
							{
								byte[] data = Answer(card, proto, request.Payload.MsgID, request.Payload.Data ?? new byte[0]);
								if (data != null)
								{
									byte[] reply = Reply(card, request, data);
									stream.Write(reply, 0, reply.Length);
								}
							}
						}
					}
				}
			}
			catch (IOException)
			{
				// The program closed the port.
			}
			finally
			{
				client.Close();
			}
		}

		/// <summary>
		/// Applies a message to a card; returns the reply data, or null when it sends none.
		/// </summary>
		private static byte[] Answer(Card card, Protocol proto, byte id, byte[] data)
		{
			if (proto == Protocol.Z2)
			{
				switch (id)
				{
					case 0x22: return new byte[0];
					case (byte)'R':
						byte[] config = new byte[128];
						Text(config, 0, card.ModuleType);
						Text(config, 64, card.Description);
						Text(config, 96, card.Location);
						return config;
					case 0x04: return Encoding.ASCII.GetBytes("\0" + card.Version);
				}
				return null;
			}
			switch (id)
			{
				case 0x00:
					if (data.Length == 3)
					{
						card.Outputs = (data[1] << 8) | data[2];
						card.Failsafe = 0;
					}
					return null;
				case 0x01:
					card.IdentifySeconds = data.Length > 0 ? data[0] : 0;
					return new byte[2];
				case 0x03: return new byte[2];
				case 0x04: return new byte[] { card.Failsafe };
				case 0x05:
					card.PushStopSeconds = data.Length == 2 ? (data[0] << 8) | data[1] : 0;
					return null;
			}
			return null;
		}

		private static byte[] Reply(Card card, Packet request, byte[] data)
		{
			Packet reply = new Packet(request.Proto);
			reply.Header.DestID = request.Header.SourceID;
			reply.Header.SourceID = card.Id;
			reply.Header.Sequence = (byte)(request.Header.Sequence + 1);
			reply.Payload.MsgID = request.Payload.MsgID;
			reply.Payload.Data = data;
			reply.Header.PayloadSz = reply.Payload.Length;
			reply.HeaderCRC = reply.GenerateHeaderCRC();
			reply.PayloadCRC = reply.GeneratePayloadCRC();
			return reply.Buffer;
		}

		private static void Text(byte[] buffer, int offset, string text)
		{
			Encoding.ASCII.GetBytes(text, 0, Math.Min(text.Length, 32), buffer, offset);
		}

		private static byte[] Slice(byte[] buffer, int offset, int length)
		{
			byte[] part = new byte[length];
			Array.Copy(buffer, offset, part, 0, length);
			return part;
		}

		private static bool Read(Stream stream, byte[] buffer, int offset, int count)
		{
			while (count > 0)
			{
				int n = stream.Read(buffer, offset, count);
				if (n <= 0)
				{
					return false;
				}
				offset += n;
				count -= n;
			}
			return true;
		}
	}
}
