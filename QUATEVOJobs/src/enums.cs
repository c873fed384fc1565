namespace QUATEVOJobs
{
	/// <summary>
	/// Shared status enumerations. Values take their implicit order starting at 0.
	/// </summary>
	public enum AccessType
	{
		read,
		write,
		errorResult
	}

	public enum AlertType
	{
		norm,
		latchOn,
		latchOff,
		none
	}

	public enum ChannelType
	{
		normal,
		latched,
		simple,
		priority,
		/// <summary>
		/// count comes last among the channel types.
		/// </summary>
		count
	}

	public enum CommStatus
	{
		ready,
		connecting,
		cancellingconnection,
		connectioncancelled,
		connected,
		connectionfailed,
		responsefailed,
		disconnecting,
		disconnected,
		searching,
		newdiscovery,
		cancellingsearch,
		searchcancelled,
		searched,
		searchfailed,
		/// <summary>
		/// undefined is the last value, after the connection and search states.
		/// </summary>
		undefined
	}


	public enum OutputLogic
	{
		or,
		and,
		none
	}

	public enum PacketMode
	{
		// adapter -> unit
		send,
		// unit -> adapter
		recv,
		// adapter -> unit -> adapter
		sendrecv,
		// listen
		listen
	}

	// version of the communications protocol
	public enum Protocol
	{
		/// <summary>
		/// Protocol versions are listed in ascending order from Z0.
		/// </summary>
		Z0,
		Z1,
		Z2,
		Z3,
		Z4
	}

	// push configuration types for samples
	public enum PushCfg
	{
		// don't push
		both_off,
		// push uart0 responses
		uart_0,
		// push uart1 responses
		uart_1,
		// push uart0 and uart1 responses
		both_on,
		undefined
	}

	/// <summary>
	/// channel comes before channel0 to channel7, followed by four alert and four zone entries,
	/// with none last.
	/// </summary>
	public enum RightSidebarObject
	{
		channel,
		channel0,
        channel1,
        channel2,
        channel3,
        channel4,
        channel5,
        channel6,
        channel7,
		alert0,
		alert1,
		alert2,
		alert3,
		zone0,
		zone1,
		zone2,
		zone3, 

		none
	}

	public enum RightSidebarState
	{
		/// <summary>
		/// a0Expanded to a3Expanded follow the alert0 to alert3 numbering in RightSidebarObject.
		/// </summary>
		collapsed,
		expanded,
		a0Expanded,
		a1Expanded,
		a2Expanded,
		a3Expanded,
        none
    }
}
