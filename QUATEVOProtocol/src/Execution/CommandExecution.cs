using System;
using WxCommunication;

namespace QUATEVOProtocol.Execution
{
	/// <summary>
	/// Runs one sensor command on the real port for QUATEVODriver.
	/// Sent: [address] header payload CR, where the address "Z0" + the 4-character multidrop ID
	/// is put in front on an addressed network (Multidrop, InternalSerialNetwork, Primary) for
	/// every command except the B broadcasts.
	/// Read: everything up to the port's terminator; with no terminator (XU0 binary replies) until
	/// the line stays quiet. An echoed address and header are dropped, so the caller gets exactly
	/// the reply payload, escape flags included. detectLatency, showInfo and description go unused:
	/// no packet asks for a latency measurement (Z0Packet.DetectLatency stays false), and the
	/// driver shows nothing.
	/// </summary>
	public class CommandExecution
	{
		public WxCommPort	_wxComm;
		public string		_newSensorID;

		private const int	BASE_TIMEOUT	= 250;	// ms for a reply, before the message's added delay
		private const int	QUIET_TIME		= 100;	// ms of silence that ends a reply without terminator
		private const int	MAX_REPLY		= 512;
		private const char	TX_TERMINATOR	= '\r';

		/// <summary>
		/// Called from the driver's static constructor: it opens nothing and never throws.
		/// </summary>
		public CommandExecution()
		{
			_wxComm = new WxCommPort();
			_newSensorID = "0000";
		}

		/// <summary>
		/// Sends a command and reads its reply, trying retries more times on a missing or partial
		/// reply. reply becomes a new array holding the reply payload alone.
		/// </summary>
		public WxError SSCmd(string header, byte[] payload, ref byte[] reply, int retries, bool showInfo, int addedDelay, bool detectLatency, string description, SS200Msg.AccessType access)
		{
			SSCMDSTRUCT cmd		= new SSCMDSTRUCT();
			cmd.header			= header;
			cmd.responseHdr		= header;
			cmd.payload			= payload == null ? new byte[0] : payload;
			cmd.addedDelay		= addedDelay;
			cmd.retries			= retries;
			cmd.txTerminator	= TX_TERMINATOR;
			cmd.access			= access;

			string address = Address(header);
			string frame = address + cmd.header + cmd.Payload;
			byte[] txBuf = new byte[frame.Length];
			for (int i = 0; i < frame.Length; i++)
			{
				txBuf[i] = (byte)frame[i];
			}

			WxError err = WxError.NO_RESPONSE;
			byte[] rxBuf = new byte[0];
			for (int attempt = 0; attempt <= cmd.retries; attempt++)
			{
				_wxComm.FlushRxBuffer();
				// A listen command only waits for what the sensor pushes.
				if (cmd.access != SS200Msg.AccessType.listen && _wxComm.Send(txBuf, txBuf.Length) <= 0)
				{
					err = _wxComm.LastError == WxError.NO_ERROR ? WxError.FAILURE : _wxComm.LastError;
				}
				else
				{
					err = ReadReply(BASE_TIMEOUT + Math.Max(cmd.addedDelay, 0), out rxBuf);
				}
				if (err != WxError.NO_RESPONSE && err != WxError.PARTIAL_PAYLOAD && !IsTimeout(err))
				{
					break;
				}
			}

			int start = 0;
			if (StartsWith(rxBuf, start, address))
			{
				start += address.Length;
			}
			if (StartsWith(rxBuf, start, cmd.responseHdr))
			{
				start += cmd.responseHdr.Length;
			}
			int end = rxBuf.Length;
			if (end > start && _wxComm.RxTerminator != 0 && rxBuf[end - 1] == _wxComm.RxTerminator)
			{
				end--;
			}
			reply = new byte[end - start];
			Array.Copy(rxBuf, start, reply, 0, reply.Length);
			return err;
		}

		/// <summary>
		/// The address in front of an addressed command, "" when the network is not addressed.
		/// </summary>
		private string Address(string header)
		{
			TargetNetwork net = _wxComm.TargetNet;
			bool addressed = net == TargetNetwork.Multidrop || net == TargetNetwork.InternalSerialNetwork || net == TargetNetwork.Primary;
			if (!addressed || header.StartsWith("B") || _newSensorID == null)
			{
				return "";
			}
			return "Z0" + _newSensorID;
		}

		private WxError ReadReply(int timeout, out byte[] rxBuf)
		{
			byte terminator = _wxComm.RxTerminator;
			byte[] part;
			_wxComm.RxTimeout = timeout;
			int n = _wxComm.Receive(out part, terminator != 0 ? MAX_REPLY : 1);
			WxError portError = _wxComm.LastError;
			rxBuf = new byte[n];
			Array.Copy(part, rxBuf, n);
			if (n == 0)
			{
				return IsTimeout(portError) || portError == WxError.NO_ERROR ? WxError.NO_RESPONSE : portError;
			}
			if (terminator != 0)
			{
				if (rxBuf[n - 1] == terminator)
				{
					return WxError.NO_ERROR;
				}
				return IsTimeout(portError) ? WxError.PARTIAL_PAYLOAD : portError;
			}

			// No terminator: the reply ends when the line stays quiet.
			_wxComm.RxTimeout = QUIET_TIME;
			while (rxBuf.Length < MAX_REPLY)
			{
				n = _wxComm.Receive(out part, -1);
				if (n <= 0)
				{
					break;
				}
				byte[] longer = new byte[rxBuf.Length + n];
				rxBuf.CopyTo(longer, 0);
				Array.Copy(part, 0, longer, rxBuf.Length, n);
				rxBuf = longer;
			}
			portError = _wxComm.LastError;
			return IsTimeout(portError) ? WxError.NO_ERROR : portError;
		}

		private static bool IsTimeout(WxError err)
		{
			return err == WxError.SERIALPORT_TIMEOUT || err == WxError.NETWORKPORT_TIMEOUT || err == WxError.MODEMPORT_TIMEOUT;
		}

		private static bool StartsWith(byte[] buf, int start, string text)
		{
			if (text == null || buf.Length - start < text.Length || text.Length == 0)
			{
				return false;
			}
			for (int i = 0; i < text.Length; i++)
			{
				if (buf[start + i] != (byte)text[i])
				{
					return false;
				}
			}
			return true;
		}
	}
}
