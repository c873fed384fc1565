using System;
using System.Windows.Forms;


namespace QUATEVOJobs
{
	#region Enumerations

	/// <summary>
	/// Enumeration for the Tracker data values as passed by the S200D Server.
	/// </summary>
	public enum TrackerDataType
	{
		/// <summary>
		/// Matches asDataString
		/// </summary>
		range,
		/// <summary>
		/// Matches asDataString
		/// </summary>
		speed,
		/// <summary>
		/// Matches asDataString
		/// </summary>
		eta,
		/// <summary>
		/// Matches asDataString
		/// </summary>
		id,
		/// <summary>
		/// Matches asDataString
		/// </summary>
		qcount,
		/// <summary>
		/// Matches asDataString
		/// </summary>
		discoveryrange,
		/// <summary>
		/// Matches asDataString
		/// </summary>
		priority,
		/// <summary>
		/// Matches asDataString
		/// </summary>
		multi,
		/// <summary>
		/// Use this when the values are TrackerDataString
		/// </summary>
		none,
		/// <summary>
		/// Use this when the entire tracker is to be disabled
		/// </summary>
		disabled,
	}

	/// <summary>
	/// Enumeration for how distance should be displayed, not the normal internal format
	/// </summary>
	public enum Units { metric, english };

	/// <summary>
	/// Enumeration for Available Zone Blacklight Checkbox Filter
	/// </summary>
	public enum ZoneFilter
	{
		/// <summary>
		/// Update Zones In Range Highlight
		/// </summary>
		range,
		/// <summary>
		/// Update Zones In Speed Highlight
		/// </summary>
		speed,
		/// <summary>
		/// Update Zones With ETA Highlight
		/// </summary>
		eta,
		/// <summary>
		/// Update Zones With Vehicles In Queue Highlight
		/// </summary>
		qualcnt,
		/// <summary>
		/// Update Zones Within Some Time Of A Computed Headway Position Highlight
		/// </summary>
		headway,
		/// <summary>
		/// Update Zone \ Station Pairs In Utilization Tuning Mode Highlight
		/// </summary>
		utilization,
		/// <summary>
		/// Update Zone \ Station Pairs In Utilization Tuning Mode Highlight... VERY SAME AS utilization. Just here for compatibility
		/// </summary>
		tuning,
		/// <summary>
		/// Handle Clearing Of All Layers
		/// </summary>
		none
	};

	#endregion
}
