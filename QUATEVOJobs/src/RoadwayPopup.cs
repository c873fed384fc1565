/*
 * Shows a small dialog for picking a roadway view: a channel, then an alert in that channel, then
 * a zone in that alert. Each choice is a zero-based index, or -1 for all. The three drop-down
 * lists form a cascade. Picking a channel refills the alert list, and picking an alert refills the
 * zone list, because each populate method sets a selection that fires the next list's handler.
 * Only enabled channels, alerts and zones are listed, and a selected entry is turned back into an
 * index by finding a tag such as "(Ch3)" in its label. The channel array is held by reference, so
 * RepopulateComboBoxes rebuilds the lists from whatever the array holds at that moment.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using LorvoRa;
using QUATEVOLanguage;

namespace QUATEVOJobs
{
	public class RoadwayPopup : BaseDlgBox
	{
		private ComboBox			_channelBox;
		private ComboBox			_alertBox;
		private ComboBox			_zoneBox;
		private Channel[]			_channels;
		/// <summary>
		/// Current selections are zero-based indices, or -1 meaning all; the property setters clamp
		/// them into range.
		/// </summary>
		private int					_currentChannel;
		private int					_currentAlert;
		private int					_currentZone;
		/// <summary>
		/// Raised with the zero-based channel, alert and zone, each -1 for all.
		/// </summary>
		public delegate void		RoadwayPopupEvent(int channel, int alert, int zone);
		public event RoadwayPopupEvent ViewChanged;

		/// <summary>
		/// Handlers are attached before the lists are filled, so filling the channel list runs the
		/// whole cascade inside the constructor; nothing can be subscribed to ViewChanged yet, so
		/// no event reaches an owner here.
		/// </summary>
		public RoadwayPopup(ref Channel[] channels, int channel, int alert, int zone)
		{
			_channels = channels;
			Title = QUATEVOStrings.STR("Select Roadway View");//#ML26
			ShowTitleBar = true;
			Font plainTextFont = BaseGlobals.MultiAdjust(new Font("Tahoma", 8.0f, FontStyle.Bold), true, true);

			_channelBox				= new ComboBox();
			_channelBox.Font		= plainTextFont;
			_channelBox.DropDownStyle = ComboBoxStyle.DropDownList;
			_channelBox.SelectedIndexChanged+=new EventHandler(ChannelChanged);
			_channelBox.Bounds		= BaseGlobals.MultiAdjust(new Rectangle(64, 25, 115, 20), true, true, false);

			_alertBox				= new ComboBox();
			_alertBox.Font			= plainTextFont;
			_alertBox.DropDownStyle	= ComboBoxStyle.DropDownList;
			_alertBox.SelectedIndexChanged+=new EventHandler(AlertChanged);
			_alertBox.Bounds		= BaseGlobals.MultiAdjust(new Rectangle(64, 59, 115, 20), true, true, false);

			_zoneBox				= new ComboBox();
			_zoneBox.Font			= plainTextFont;
			_zoneBox.DropDownStyle	= ComboBoxStyle.DropDownList;
			_zoneBox.SelectedIndexChanged+=new EventHandler(ZoneChanged);
			_zoneBox.Bounds			= BaseGlobals.MultiAdjust(new Rectangle(64, 93, 115, 20), true, true, false);


			// Out-of-range arguments are clamped by the setters before the cascade reads them.
			CurrentChannel			= channel;
			CurrentAlert			= alert;
			CurrentZone				= zone;

			PopulateChannelCombo(channel);

			// Index 0 is the "all" entry in every list, so lower lists are disabled when their
			// parent is set to all.
			if (_channelBox.SelectedIndex == 0)
			{
				_alertBox.Enabled	= false;
				_zoneBox.Enabled	= false;
				
			}
			else if (_alertBox.SelectedIndex == 0)
			{
				_zoneBox.Enabled	= false;
			}

			Controls.Add(_channelBox);
			Controls.Add(_alertBox);
			Controls.Add(_zoneBox);
			Width					= BaseGlobals.MultiAdjust(189, true, true);
			Height					= BaseGlobals.MultiAdjust(125, true, true);
		}


		public int CurrentChannel
		{
			get 
			{
				return _currentChannel; 
			}				
			// Clamps to -1..7, the eight channels whose tags SelectedIndexToChannel can decode;
			// for example 9 becomes 7 and -5 becomes -1.
			set
			{
				_currentChannel		= value;
				
				if (_currentChannel < -1)
					_currentChannel	= -1;
				if (_currentChannel >= 8)
					_currentChannel	= 7;
			}
		}
				

		public int CurrentAlert
		{
			get 
			{
				return _currentAlert;
			}
			// Clamps to -1..3, the four alerts SelectedIndexToAlert can decode.
			set
			{
				_currentAlert		= value;

				if (_currentAlert < -1)
					_currentAlert	= -1;
				if (_currentAlert >= 4)
					_currentAlert	= 3;
			}
		}


		public int CurrentZone
		{
			get 
			{
				return _currentZone; 
			}
			// Clamps to -1..3, the four zones SelectedIndexToZone can decode.
			set
			{
				_currentZone		= value;

				if (_currentZone < -1)
					_currentZone	= -1;
				if (_currentZone >= 4)
					_currentZone	= 3;
			}
		}


		public void RepopulateComboBoxes()
		{
			PopulateChannelCombo(CurrentChannel);
		}


		#region private methods

		/// <summary>
		/// Rebuilds the channel list as "All channels" followed by one "(ChN) name" entry for each
		/// non-null, enabled channel, then selects the entry for the zero-based channel.
		/// </summary>
		private void PopulateChannelCombo(int channel)
		{
			_channelBox.Items.Clear();
			_channelBox.Items.Add(QUATEVOStrings.STR("All channels"));//#ML27

			int selectedIndex		= -1;
			int count				= 0;

			for (int i = 0; i < _channels.Length; i++)
			{
				string str			= "";
				if ((_channels[i] != null) && _channels[i].Enabled)
				{
					count ++;
					str				= "(" + QUATEVOStrings.STR("Ch") + (i + 1).ToString() + ") " + _channels[i].Name;
					_channelBox.Items.Add(str);


					// Matching is by label text, so list position and channel index can differ.
					// With only channels 0 and 2 enabled and channel 2 requested, the entries are
					// All, (Ch1), (Ch3); count is 2 at the match, so selectedIndex is 1 and the
					// list index is 2. A channel of -1 looks for "(Ch0)", which never matches.
					if (str.IndexOf("(" + QUATEVOStrings.STR("Ch") + (channel + 1).ToString() + ")") >= 0)
					selectedIndex = count - 1;
				}
				

			}

			// The +1 skips the All entry; a changed index raises SelectedIndexChanged, which runs
			// ChannelChanged and refills the alert list.
			if (_channelBox.SelectedIndex != selectedIndex + 1)
				_channelBox.SelectedIndex = selectedIndex + 1 ;

			// selectedIndex is tested first, so a channel of -1 or a disabled channel is never
			// used to index the array; simple channels get no alert or zone choice.
			if (selectedIndex < 0 || _channels[channel].Type == ChannelType.simple)
			{
				_alertBox.Enabled		= false;
				_zoneBox.Enabled			= false;
				return;
			}

			_alertBox.Enabled			= true;
			if (_alertBox.SelectedIndex >= 0)
				_zoneBox.Enabled			= true;
			else
				_zoneBox.Enabled			= false;
		}


		/// <summary>
		/// Lists the current channel's enabled alerts as "(AN) AlertN" and selects the one matching
		/// alert, falling back to "All alerts" when the channel is all or the alert is not enabled
		/// there.
		/// </summary>
		private void PopulateAlertCombo(int alert)
		{
			_alertBox.Items.Clear();
			_alertBox.Items.Add(QUATEVOStrings.STR("All alerts"));//#ML28


			int selectedIndex			= -1;
			
			if (CurrentChannel > -1)
			{
				int count					= 0;

				for (int i = 0; i < _channels[CurrentChannel].Alerts.Length; i++)
				{
					string str				= "";
					if (_channels[CurrentChannel].Alerts[i].Enabled)
					{
						count ++;
						str					= "(" + QUATEVOStrings.STR("A") + (i + 1).ToString() + ") " + QUATEVOStrings.STR("Alert") + (i + 1).ToString();//#ML29
						_alertBox.Items.Add(str);

						if (str.IndexOf("(" + QUATEVOStrings.STR("A") + (alert + 1).ToString() + ")") >= 0)
							selectedIndex		= count - 1;
					}
				}
	
			}
			// A changed index raises AlertChanged, which refills the zone list.
			if (_alertBox.SelectedIndex != selectedIndex + 1)
				_alertBox.SelectedIndex 	= selectedIndex + 1;
			
			if (CurrentChannel == -1 || _channels[CurrentChannel].Type == ChannelType.simple)
			{
				_alertBox.Enabled			= false;
				_zoneBox.Enabled			= false;
				return;
			}

			_alertBox.Enabled			= true;
			if (CurrentAlert >= 0)
				_zoneBox.Enabled			= true;
			else
				_zoneBox.Enabled			= false;
		}


		/// <summary>
		/// Follows the alert pattern for zones of the current alert; entries are added only when
		/// both a channel and an alert are chosen.
		/// </summary>
		private void PopulateZoneCombo(int zone)
		{
			_zoneBox.Items.Clear();
			_zoneBox.Items.Add(QUATEVOStrings.STR("All zones"));//#ML2


			int selectedIndex			= -1;
			
			if (CurrentChannel > -1 && CurrentAlert > -1)
			{
				int count					= 0;

				for (int i = 0; i < _channels[CurrentChannel].Alerts[CurrentAlert].Zones.Length; i++)
				{
					string str				= "";
					if (_channels[CurrentChannel].Alerts[CurrentAlert].Zones[i].Enabled)
					{
						count ++;
						str					= "(" + QUATEVOStrings.STR("Z") + (i + 1).ToString() + ") " + QUATEVOStrings.STR("Zone") + (i + 1).ToString();//#ML3
						_zoneBox.Items.Add(str);

						if (str.IndexOf("("  + QUATEVOStrings.STR("Z") + (zone + 1).ToString() + ")") >= 0)
							selectedIndex		= count - 1;
					}
				}
			}

			if (_zoneBox.SelectedIndex != selectedIndex + 1)
				_zoneBox.SelectedIndex 	= selectedIndex + 1;
			
			if (CurrentAlert < 0 || _channels[CurrentChannel].Type == ChannelType.simple)
			{
				_zoneBox.Enabled			= false;
				return;
			}

			_zoneBox.Enabled			= true;
		
		}


		#endregion


		#region overrides

		/// <summary>
		/// Reapplies the fixed size before every background paint, so any other size is overwritten
		/// at the next repaint.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
			Width						= BaseGlobals.MultiAdjust(189, true, true);
			Height						= BaseGlobals.MultiAdjust(125, true, true);

			base.OnPaintBackground(e);
		}

		/// <summary>
		/// Draws the row captions and separator lines onto the inherited _bitmap before the base
		/// paint; captions sit just below the combo tops at 25, 59 and 93, and the lines at 52 and
		/// 86 fall between the rows.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g					= Graphics.FromImage(_bitmap);
			Font plainTextFont			= new Font("Tahoma", 8, FontStyle.Bold);
			Color fgClr					= Color.Black;
			Color edgeClr				= Color.LightGray;

			BaseGlobals.DrawString(g, QUATEVOStrings.STR("Channel: "),	plainTextFont, fgClr,	11, 29, false);//#ML0

			BaseGlobals.DrawLine(g, edgeClr, 8, 52, 182, 52, false);
			BaseGlobals.DrawString(g, QUATEVOStrings.STR("Alert: "),	plainTextFont, fgClr,	19, 63, false);//#ML1

			BaseGlobals.DrawLine(g, edgeClr, 8, 86, 182, 86, false);
			BaseGlobals.DrawString(g, QUATEVOStrings.STR("Zone: "),	plainTextFont, fgClr,	19, 97, false);//#ML2

			base.OnPaint(e);

			g.Dispose();
		}

		#endregion


		#region events

		/// <summary>
		/// Reads the channel back from the selected label and refills the alerts, keeping the
		/// current alert if it is enabled in the new channel. ViewChanged is raised only on a real
		/// change, but the refill can trigger AlertChanged, which may raise ViewChanged first.
		/// </summary>
		private void ChannelChanged(Object sender, EventArgs e)
		{
			int prevIndex	= CurrentChannel;
			CurrentChannel	= SelectedIndexToChannel();
			PopulateAlertCombo(CurrentAlert);
			if (CurrentChannel != prevIndex)
				if (ViewChanged != null)
					ViewChanged(CurrentChannel, CurrentAlert, CurrentZone);

		}

		/// <summary>
		/// Refills the zones, keeping the current zone where it is still enabled, and raises
		/// ViewChanged only if the alert changed.
		/// </summary>
		private void AlertChanged(Object sender, EventArgs e)
		{
			int prevIndex	= CurrentAlert;
			CurrentAlert	= SelectedIndexToAlert();
			PopulateZoneCombo(CurrentZone);
			if (CurrentAlert != prevIndex)
				if (ViewChanged != null)
					ViewChanged(CurrentChannel, CurrentAlert, CurrentZone);
		}

		private void ZoneChanged(Object sender, EventArgs e)
		{
			int prevIndex	= CurrentZone;
			CurrentZone		= SelectedIndexToZone();
			if (CurrentZone != prevIndex)
				if (ViewChanged != null)
					ViewChanged(CurrentChannel, CurrentAlert, CurrentZone);
		}
		#endregion


		/// <summary>
		/// Returns N-1 for the first "(ChN)" tag, N from 1 to 8, found in the selected text; "All
		/// channels" has no tag and gives -1.
		/// </summary>
		private int SelectedIndexToChannel()
		{
			string str		= _channelBox.Text;
			
			for (int i = 1; i <= 8; i ++)
			{
				string strTest = "(" + QUATEVOStrings.STR("Ch") + i.ToString() + ")";
				if (str.IndexOf(strTest) >= 0)
					return i-1;
			}
			return -1;
		}

		/// <summary>
		/// Returns N-1 for the first "(AN)" tag, N from 1 to 4; "All alerts" gives -1.
		/// </summary>
		private int SelectedIndexToAlert()
		{
			string str		= _alertBox.Text;

			for (int i = 1; i <= 4; i ++)
			{
				string strTest = "(" + QUATEVOStrings.STR("A") + i.ToString() + ")";
				if (str.IndexOf(strTest) >= 0)
					return i-1;
			}
			return -1;
		}


		/// <summary>
		/// Returns N-1 for the first "(ZN)" tag, N from 1 to 4; "All zones" gives -1.
		/// </summary>
		private int SelectedIndexToZone()
		{
			string str		= _zoneBox.Text;
			
			for (int i = 1; i <= 4; i ++)
			{
				string strTest = "(" + QUATEVOStrings.STR("Z") + i.ToString() + ")";
				if (str.IndexOf(strTest) >= 0)
					return i-1;
			}
			return -1;
		}
		
	}	// end class RoadwayPopup
}	// end namespace 
