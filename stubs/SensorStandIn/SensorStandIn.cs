// Stand-in for a sensor on a line, for the network, serial and modem jobs: a plain console program
// that runs the project's own virtual sensor (QUATEVOProtocol.QUATEVOSimulator, on a .vsf file)
// behind a TCP port on 127.0.0.1, speaking the framing of QUATEVOProtocol.Execution.CommandExecution:
//   request: [Z0<ID>]<header><payload> CR
//   reply:   [Z0<ID>]<header><reply payload> CR  (the XU track replies are binary, with no CR)
// A request addressed to another ID, or one the virtual sensor refuses, gets no reply.
// "modem": AT command lines are answered first (OK; CONNECT after ATD), and requests are served
// only while connected. "pty": socat links a pseudo-terminal to the TCP port for the serial and
// modem jobs; its device is printed, to be named by WXCOMM_COM<n> (see stubs/WxCommunication).
// Usage: mono SensorStandIn.exe <file.vsf> <tcp port, 0 = any free one> [modem] [pty]
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using QUATEVOProtocol;
using WxCommunication;

namespace StandIns
{
	public class SensorStandIn
	{
		private readonly QUATEVOSimulator _sensor = new QUATEVOSimulator("standin");
		private readonly bool _modem;
		private readonly TcpListener _listener;
		// Every request header the messages send, with its payload length when the message fixes it.
		private readonly Dictionary<string, int> _headers = new Dictionary<string, int>();

		public SensorStandIn(string vsfFile, int port, bool modem)
		{
			if (_sensor.Start(vsfFile) != 1)
			{
				throw new ArgumentException("the virtual sensor cannot start on " + vsfFile + " (error " + _sensor._lastError + ")");
			}
			_modem = modem;
			foreach (Type type in typeof(SS200Msg).Assembly.GetTypes())
			{
				foreach (ConstructorInfo ctor in type.IsSubclassOf(typeof(SS200Msg)) ? type.GetConstructors() : new ConstructorInfo[0])
				{
					try
					{
						ParameterInfo[] parameters = ctor.GetParameters();
						object[] values = new object[parameters.Length];
						for (int i = 0; i < values.Length; i++)
						{
							values[i] = parameters[i].ParameterType.IsValueType ? Activator.CreateInstance(parameters[i].ParameterType) : null;
						}
						Z0Packet packet = ((SS200Msg)ctor.Invoke(values)).RequestPacket;
						_headers[packet.Header] = packet.Payload.Length;
					}
					catch (Exception)
					{
						// A message built from a file or a stream cannot be made empty.
					}
				}
			}
			_listener = new TcpListener(IPAddress.Loopback, port);
			_listener.Start();
			new Thread(Accept) { IsBackground = true }.Start();
		}

		public int Port
		{
			get { return ((IPEndPoint)_listener.LocalEndpoint).Port; }
		}

		public static int Main(string[] args)
		{
			if (args.Length < 2)
			{
				Console.Error.WriteLine("usage: SensorStandIn.exe <file.vsf> <tcp port> [modem] [pty]");
				return 2;
			}
			SensorStandIn standIn = new SensorStandIn(args[0], int.Parse(args[1]), Array.IndexOf(args, "modem") >= 0);
			Console.WriteLine("TCP 127.0.0.1:" + standIn.Port);
			if (Array.IndexOf(args, "pty") >= 0)
			{
				Console.WriteLine("PTY " + (standIn.LinkPseudoTerminal() ?? "(socat failed)"));
			}
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}

		/// <summary>
		/// Has socat link a pseudo-terminal to the TCP port; gives its device, or null when socat
		/// fails. socat ends with this process.
		/// </summary>
		public string LinkPseudoTerminal()
		{
			Process socat = Process.Start(new ProcessStartInfo("socat", "-d -d pty,raw,echo=0 tcp:127.0.0.1:" + Port) { UseShellExecute = false, RedirectStandardError = true });
			AppDomain.CurrentDomain.ProcessExit += delegate { socat.Kill(); };
			string line;
			while ((line = socat.StandardError.ReadLine()) != null && line.IndexOf("PTY is ") < 0)
			{
			}
			return line == null ? null : line.Substring(line.IndexOf("PTY is ") + 7);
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
			List<byte> line = new List<byte>();
			bool connected = !_modem;
			int b;
			while ((b = stream.ReadByte()) >= 0)
			{
				if (b != '\r')
				{
					if (b != '\n' || line.Count > 0)
					{
						line.Add((byte)b);
					}
					continue;
				}
				string request = Encoding.GetEncoding(28591).GetString(line.ToArray());
				line.Clear();
				string reply = null;
				if (_modem && request.StartsWith("AT", StringComparison.OrdinalIgnoreCase))
				{
					string command = request.Substring(2).ToUpper();
					connected = command.StartsWith("D") || (connected && !command.StartsWith("H") && !command.StartsWith("Z"));
					reply = command.StartsWith("D") ? "\r\nCONNECT 9600\r\n" : "\r\nOK\r\n";
				}
				else if (connected)
				{
					reply = Answer(request);
				}
				if (reply != null)
				{
					byte[] bytes = Encoding.GetEncoding(28591).GetBytes(reply);
					stream.Write(bytes, 0, bytes.Length);
				}
			}
			client.Close();
		}

		/// <summary>
		/// The virtual sensor's reply to one request line, or null when it sends none.
		/// </summary>
		private string Answer(string request)
		{
			string address = "";
			if (request.StartsWith("Z0") && request.Length >= 6)
			{
				address = request.Substring(0, 6);
				request = request.Substring(6);
			}
			// A header whose message fixes exactly this payload length wins, else the longest.
			string header = null;
			int best = -1;
			foreach (KeyValuePair<string, int> known in _headers)
			{
				int score = known.Key.Length + (known.Value == request.Length - known.Key.Length ? 100 : 0);
				if (request.StartsWith(known.Key) && score > best)
				{
					header = known.Key;
					best = score;
				}
			}
			lock (_sensor)
			{
				if (header == null || (address != "" && address.Substring(2) != Ask("B0", "")))
				{
					return null;
				}
				string payload = Ask(header, request.Substring(header.Length));
				return payload == null ? null : address + header + payload + (header.StartsWith("XU") ? "" : "\r");
			}
		}

		private string Ask(string header, string payload)
		{
			byte[] reply = new byte[256];
			Encoding latin1 = Encoding.GetEncoding(28591);
			WxError err = _sensor.ProcessRequest(new Z0Packet(PacketMode.request, header, latin1.GetBytes(payload)), ref reply);
			return err == WxError.NO_ERROR ? latin1.GetString(reply) : null;
		}
	}
}
