namespace QUATEVOJobs
{

	public partial class SetupChannelsForm : LorvoRa.BaseForm
	{
		private void CheckStateChanged(object sender, System.EventArgs e)
		{
			//determine which field was changed and make the edit

			//edit channel enabled
			if(sender == _channelEnabledCheck)
			{
				// The channel is read, edited and assigned back through the property, so the edit
				// goes through CurrentChannel's setter.
				var channel = this.CurrentChannel;
				channel.Enabled = this._channelEnabledCheck.Checked;
				this.CurrentChannel = channel;
				
				// The channel's enabled state sets the tab colours, so the form is repainted.
				this.Refresh();
			}
			if(sender == _maxLatchedCheck)
			{
				var channel = this.CurrentChannel;
				channel.MDEnabled = this._maxLatchedCheck.Checked;
				this.CurrentChannel = channel;
				
				this.Refresh();
			}
			if(sender == _alertEnabledCheck) //change alert enabled
			{
				// The alert is read, edited and assigned back through CurrentAlert, the same way
				// as for the channel.
				var alert = this.CurrentAlert;
				alert.Enabled = this._alertEnabledCheck.Checked;
				this.CurrentAlert = alert;

				//if it is a priority channel then the zone must also be updated
				if(this.CurrentChannel.Type == QUATEVOJobs.ChannelType.priority && this._selectedAlert == 2)
				{
					var zone = this.CurrentZone;
					zone.Enabled = this._alertEnabledCheck.Checked;
					this.CurrentZone = zone;
				}

				//refresh alert controls and repaint
				this.RefreshAlerts();
			}
			//determine which zone is being inverted
			if(sender == _z1InvertCheck)
			{
				var alert = this.CurrentAlert;
				// Zone indexes are 0 to 3 for checkboxes 1 to 4.
				alert.InvertZone(0, this._z1InvertCheck.Checked);
				this.CurrentAlert = alert;
			}
			if(sender == _z2InvertCheck)
			{
				var alert = this.CurrentAlert;
				alert.InvertZone(1, this._z2InvertCheck.Checked);
				this.CurrentAlert = alert;
			}
			if(sender == _z3InvertCheck)
			{
				var alert = this.CurrentAlert;
				alert.InvertZone(2, this._z3InvertCheck.Checked);
				this.CurrentAlert = alert;
			}
			if(sender == _z4InvertCheck)
			{
				var alert = this.CurrentAlert;
				alert.InvertZone(3, this._z4InvertCheck.Checked);
				this.CurrentAlert = alert;
			}
			if(sender == _zoneEnabledCheck) //change zone enabled
			{
				//set the new value and refresh the controls
				var zone = this.CurrentZone;
				zone.Enabled = this._zoneEnabledCheck.Checked;
				this.CurrentZone = zone;
				this.RefreshZones();
			}
			if(sender == _speedCheck) //change speed enabled
			{
				var zone = this.CurrentZone;
				zone.SpeedEnabled = this._speedCheck.Checked;
				this.CurrentZone = zone;
			}
			if(sender == _etaCheck) //change eta enabled
			{
				var zone = this.CurrentZone;
				zone.ETAEnabled = this._etaCheck.Checked;
				this.CurrentZone = zone;
			}
			if(sender == _rangeCheck) //change range enabled
			{
				//set the new value
				var zone = this.CurrentZone;
				zone.Enabled = this._rangeCheck.Checked;
				this.CurrentZone = zone;

				//for priority channels the range check also turns off/on the alert
				if(this.CurrentChannel.Type == QUATEVOJobs.ChannelType.priority)
				{
					var alert = this.CurrentAlert;
					alert.Enabled = this._rangeCheck.Checked;
					this.CurrentAlert = alert;
					this.RefreshAlerts();
				}
			}	
			//close open popups because the chekbox state was changed
			this.CloseFilterPopups(false);
		}

		private void RadioCheckedChanged(object sender, System.EventArgs e)
		{
			//see which check chaned
			
			//change dynamic density Enabled
			if(sender == _dynamicDensityCheck)
			{
				// Checking one box clears the other, so the two act like a radio pair.
				this._qualCntCheck.Checked = false;
			}
			//change qualified count Enabled
			if(sender == _qualCntCheck)
			{
				this._dynamicDensityCheck.Checked = false;
			}
			//set the new values
			if(sender == _dynamicDensityCheck || sender == _qualCntCheck)
			{
				// Both flags are written from the final state of the two controls, so the zone
				// matches what is on screen after the other box was cleared.
				var zone = this.CurrentZone;
				zone.DynamicDensityEnabled = _dynamicDensityCheck.Checked;
				zone.QualifiedCountEnabled = _qualCntCheck.Checked;
				this.CurrentZone = zone;
			}			
		}

		private void CloseFilterPopups(bool changeZone) //close popups - used when checkbox changes or user changes to a different zone/alert and there is a popup open
		{
			System.Drawing.Rectangle rect = new System.Drawing.Rectangle(0,0,0,0);

			if(_rangePopup != null)
			{
				//strip off the popup and set the new value
				_rangePopup.Hide();
				// The popup's alert is copied back before Dispose, so edits made in the popup are
				// kept. Its Hide comes first so the popup is not on screen while the form takes
				// the value back.
				this.CurrentAlert = _rangePopup.CurrentAlert;
				// Only the timer path passes true. The selected zone then follows the zone the
				// popup was showing. A checkbox change passes false and keeps the current zone.
				if(changeZone)
					_selectedZone = _rangePopup.ZoneNumber;
				_rangePopup.Dispose();
				_rangePopup = null;
				base.BaseFormPopup.Dispose();
				// The range popup branch repaints the whole form, so it leaves rect empty and
				// skips the partial invalidate below.
				this.Refresh();
			}
			
			if(_filtersPopup != null)
			{
				//get the rectangle for the popup window and set all of the new values
				rect = LorvoRa.BaseGlobals.MultiAdjust( new System.Drawing.Rectangle(13,101,208,120), true, true, true);
				_filtersPopup.Hide();
				this.CurrentZone = _filtersPopup.CurrentZone;
				_filtersPopup.Dispose();
				_filtersPopup = null;
				base.BaseFormPopup.Dispose();
			}
			if(_qCountFilterPopup != null)
			{
				//get the rectangle for the popup window and set all of the new values
				rect = LorvoRa.BaseGlobals.MultiAdjust(new System.Drawing.Rectangle(165, 214, 60, 20), true, true, true);
				_qCountFilterPopup.Hide();
				this.CurrentZone = _qCountFilterPopup.CurrentZone;
				_qCountFilterPopup.Dispose();
				_qCountFilterPopup = null;
				base.BaseFormPopup.Dispose();
			}
			if(_dynamicDensityPopup != null)
			{
				//get the rectangle for the popup window and set all of the new values
				rect = LorvoRa.BaseGlobals.MultiAdjust(new System.Drawing.Rectangle(13,101,208,160), true, true, true);
				_dynamicDensityPopup.Hide();
				this.CurrentZone = _dynamicDensityPopup.CurrentZone;
				_dynamicDensityPopup.Dispose();
				_dynamicDensityPopup = null;
				base.BaseFormPopup.Dispose();
			}
			// rect stays 0x0 when no filter popup was open, so nothing is invalidated. If several
			// were open, only the last one assigned here is invalidated.
			if(rect.Width > 0 && rect.Height > 0)
			{
				//invalidate the popup window's rectangle so that the new values are drawn
				this.Invalidate(rect);
				this.Update();
			}		
		}

		//the close popup timer will tick after the user has used the popup window to change a value -
		//the popups then close after a few moments without any interaction from the user
		private void ClosePopupsTimerTick(object sender, System.EventArgs e)
		{
			// The timer is stopped first so it fires once per edit. It has to be started again for
			// the next popup.
			_closePopupsTimer.Enabled = false;
			this.CloseFilterPopups(true);
		}

		//when the user changes the IncDec control of delay, the values must be reset on the current channel
		private void DelayIncDecChanged(int field, int val, double fval)
		{
			var channel = this.CurrentChannel;
			// Only the floating value is used; field and the integer value are ignored. Delay is
			// kept as a float, so the double is narrowed.
			channel.Delay = (float)fval;
			this.CurrentChannel = channel;
		}		

		private void DrawAlertControls(System.Drawing.Graphics g) //draw the controls on the alert tab
		{
			// Grey background and white text mean a disabled alert. They are replaced below when
			// the alert is enabled.
			_alertTextColor = System.Drawing.Color.White;
			_alertBackColor = System.Drawing.Color.FromArgb(128, 128, 128);
			
			//see what the value of the alert is and set all of the controls
			if(this.CurrentAlert.Enabled)
			{
				_alertEnabledCheck.Checked = true;
				_alertTextColor = System.Drawing.Color.Black;
				_alertBackColor = System.Drawing.Color.White;
			}
			else
			{
				_alertEnabledCheck.Checked = false;
			}
			// Indexes 0 to 3 map to the four invert checkboxes and the labels "1" to "4".
			if(this.CurrentAlert.ZonesInverted[0])
			{
				_z1InvertCheck.Checked = true;
			}
			else
			{
				_z1InvertCheck.Checked = false;
			}
			if(this.CurrentAlert.ZonesInverted[1])
			{
				_z2InvertCheck.Checked = true;
			}
			else
			{
				_z2InvertCheck.Checked = false;
			}
			if(this.CurrentAlert.ZonesInverted[2])
			{
				_z3InvertCheck.Checked = true;
			}
			else
			{
				_z3InvertCheck.Checked = false;
			}
			if(this.CurrentAlert.ZonesInverted[3])
			{
				_z4InvertCheck.Checked = true;
			}
			else
			{
				_z4InvertCheck.Checked = false;
			}

			_alertEnabledCheck.BackColor = _z1InvertCheck.BackColor = _z2InvertCheck.BackColor = _z3InvertCheck.BackColor = _z4InvertCheck.BackColor = _alertBackColor;
			_alertEnabledCheck.ForeColor = _alertTextColor;
			
			//zone logic value
			if(this.CurrentAlert.Logic == OutputLogic.or)
			{
				// Any logic other than OR shows as the second combo entry.
				_logicCombo.SelectedIndex = 0;
			}
			else
			{
				_logicCombo.SelectedIndex = 1;
			}

			//draw texts
			LorvoRa.BaseGlobals.DrawString(g, "1", _alertFont, _alertTextColor, 127, 136, true);
			LorvoRa.BaseGlobals.DrawString(g, "2", _alertFont, _alertTextColor, 151, 136, true);
			LorvoRa.BaseGlobals.DrawString(g, "3", _alertFont, _alertTextColor, 175, 136, true);
			LorvoRa.BaseGlobals.DrawString(g, "4", _alertFont, _alertTextColor, 199, 136, true);
			LorvoRa.BaseGlobals.DrawString(g, QUATEVOLanguage.QUATEVOStrings.STR("Enabled:"), _alertFont, _alertTextColor, 11, 120, true);
			LorvoRa.BaseGlobals.DrawString(g, QUATEVOLanguage.QUATEVOStrings.STR("Logic:"), _alertFont, _alertTextColor, 74, 120, true);
			LorvoRa.BaseGlobals.DrawString(g, QUATEVOLanguage.QUATEVOStrings.STR("Zones Inverted:"), _alertFont, _alertTextColor, 128, 120, true);		

			//draw zones tabs and contrls below the alert tab
			this.DrawZoneTabs(g);
			this.DrawZoneControls(g);
		}

		private void DrawAlertTabs(System.Drawing.Graphics g) //draw alert tabs at the top of the channel tab
		{			
			_alertBackColor = System.Drawing.Color.LightGray;
			_alertTextColor = System.Drawing.Color.FromArgb(128, 128, 128);
			_alertBorderColor = System.Drawing.Color.Black;

			// The array is rebuilt on every paint with 4 slots. For latched channels, slots 2 and
			// 3 stay empty rectangles and hit-test nothing.
			_alertTabRect = new System.Drawing.Rectangle[4];

			//initialize variables to draw

			int x = 6;
			int y = 97;
			int twidth = 47;

			int textx = 11;
			int texty = 98;

			int lwidth = 63;

			int numAlerts = 4;

			int incAmt = 15;

			bool enabled = true;

			var channel = this.CurrentChannel;

			//only latched has 2 alerts, all others have 4
			if(channel.Type == QUATEVOJobs.ChannelType.latched)
			{
				numAlerts = 2;
				twidth = lwidth;
			}		

			//loop through all alerts
			for(int i = 0; i < numAlerts; i++)
			{
				switch(i)
				{
					case 0:
						enabled = channel.Alert1.Enabled;
						break;
					case 1:
						enabled = channel.Alert2.Enabled;
						break;
					case 2:
						enabled = channel.Alert3.Enabled;
						break;
					case 3:
						enabled = channel.Alert4.Enabled;
						break;
					default:
						break;
				}
				
				//see if the alert is enabled or disabled and set the colors accordingly
				_alertTextColor = System.Drawing.Color.Black;
				_alertBackColor = System.Drawing.Color.White;
				_alertBorderColor = System.Drawing.Color.Black;
				// A disabled alert tab is drawn grey with a white border and text. An enabled one
				// is white with black.
				if(!enabled)
				{
					_alertBackColor = System.Drawing.Color.FromArgb(128, 128, 128);
					_alertTextColor = System.Drawing.Color.White;
					_alertBorderColor = System.Drawing.Color.White;
				}
			
				//if the alert iis currently selected then draw it differntly
				if(i == this._selectedAlert)
				{
					// The selected tab is 3 px taller (97 + 15 + 3 = 115), so its bottom meets the
					// alert panel that starts at y 115.
					LorvoRa.BaseGlobals.FillRectangle(g, _alertBackColor, x, y, twidth, incAmt + 3, true);
					LorvoRa.BaseGlobals.DrawRectangle(g, _alertBorderColor, x, y, twidth + 1, incAmt + 4, true);
					_alertTabRect[i] = LorvoRa.BaseGlobals.MultiAdjust(new System.Drawing.Rectangle(x, y, twidth, incAmt+3), true, true, true);
				
					//draw the alert text
					if(channel.Type == QUATEVOJobs.ChannelType.normal)
					{
						LorvoRa.BaseGlobals.DrawString(g, QUATEVOLanguage.QUATEVOStrings.STR("Alert") + (i+1).ToString(), _alertFont, _alertTextColor, textx, texty+2, true);
					}
					else if(channel.Type == QUATEVOJobs.ChannelType.latched)
					{
						if(i == 0)
						{
							LorvoRa.BaseGlobals.DrawString(g, QUATEVOLanguage.QUATEVOStrings.STR("On Alert"), _alertFont, _alertTextColor, textx+2, texty+2, true);
						}
						else
						{
							LorvoRa.BaseGlobals.DrawString(g, QUATEVOLanguage.QUATEVOStrings.STR("Off Alert"), _alertFont, _alertTextColor, textx+2, texty+2, true);
						}
					}

					//draw the background and border of the alert
					LorvoRa.BaseGlobals.FillRectangle(g, _alertBackColor, 6, 115, 222, 153, true);
					LorvoRa.BaseGlobals.DrawLine(g, _alertBorderColor, 6, 115, 6, 267, true);
					LorvoRa.BaseGlobals.DrawLine(g, _alertBorderColor, 6, 267, 227, 267, true);
					LorvoRa.BaseGlobals.DrawLine(g, _alertBorderColor, 227, 267, 227, 115, true);
					// The panel's top border is drawn only right of the selected tab and at its
					// left edge. This leaves a gap so the tab opens into the panel.
					LorvoRa.BaseGlobals.DrawLine(g, _alertBorderColor, x + twidth, 115, 227, 115, true);
					LorvoRa.BaseGlobals.DrawLine(g, _alertBorderColor, x, 115, 6, 115, true);							
				}
				else //if not then just draw it normally
				{
					LorvoRa.BaseGlobals.FillRectangle(g, _alertBackColor, x, y, twidth, incAmt, true);
					LorvoRa.BaseGlobals.DrawRectangle(g, _alertBorderColor, x, y, twidth, incAmt, true);
					//draw the alert text
					if(channel.Type == QUATEVOJobs.ChannelType.normal) 
					{
						LorvoRa.BaseGlobals.DrawString(g, QUATEVOLanguage.QUATEVOStrings.STR("Alert") + (i+1).ToString(), _alertFont, _alertTextColor, textx, texty, true);
					}
					else if(channel.Type == QUATEVOJobs.ChannelType.latched)
					{
						if(i == 0 )
						{
							LorvoRa.BaseGlobals.DrawString(g, QUATEVOLanguage.QUATEVOStrings.STR("On Alert"), _alertFont, _alertTextColor, textx+2, texty, true);
						}
						else
						{
							LorvoRa.BaseGlobals.DrawString(g, QUATEVOLanguage.QUATEVOStrings.STR("Off Alert"), _alertFont, _alertTextColor, textx+2, texty, true);
						}
					}
					//make the rectangle for this alert
					_alertTabRect[i] = LorvoRa.BaseGlobals.MultiAdjust(new System.Drawing.Rectangle(x, y, twidth, incAmt), true, true, true);
				}

				//increment to next position
				x += 9;
				textx += 9;
				if(channel.Type == QUATEVOJobs.ChannelType.latched)
				{
					x += lwidth;
					textx += lwidth;
				}
				else
				{
					x += twidth;
					textx += twidth;
				}
			}
		}

		private void DrawChannelControls(System.Drawing.Graphics g) //draw all controls controls on the channel tab
		{
			//set up colors
			_channelBackColor = System.Drawing.Color.LightGray;
			_channelTextColor = System.Drawing.Color.Black;
						
			//discard priority+ if this is not channel 1
			if(QUATEVOProtocol.QUATEVODriver._sensorEdition == "Extended")
			{
				if(_selectedChannel != 0)
				{
					// Priority+ is offered only on the first channel. It is removed whenever
					// another channel is shown.
					if(_typeCombo.Items.IndexOf(QUATEVOLanguage.QUATEVOStrings.STR("Priority+")) != -1)
					{
						_typeCombo.Items.Remove(QUATEVOLanguage.QUATEVOStrings.STR("Priority+"));
					}
				}
				else if(_typeCombo.Items.IndexOf(QUATEVOLanguage.QUATEVOStrings.STR("Priority+")) == -1)
				{
					// Priority+ is added back only when the backdoor is on or channel 0 is already
					// a priority combo channel.
					if(QUATEVOProtocol.QUATEVODriver.BackdoorEnabled || (_channels[0].Type == QUATEVOJobs.ChannelType.priority && _channels[0].ComboChannel))
					{
						_typeCombo.Items.Add(QUATEVOLanguage.QUATEVOStrings.STR("Priority+"));
					}
				}
				//do not display priority if this is channel 4 - because there can be only 2 priority channels
				if(_selectedChannel >= 3)
				{
					if(_typeCombo.Items.IndexOf(QUATEVOLanguage.QUATEVOStrings.STR("Priority")) != -1)
					{
						_typeCombo.Items.Remove(QUATEVOLanguage.QUATEVOStrings.STR("Priority"));
					}
				}
				else if(_typeCombo.Items.IndexOf(QUATEVOLanguage.QUATEVOStrings.STR("Priority")) == -1)
				{
					_typeCombo.Items.Add(QUATEVOLanguage.QUATEVOStrings.STR("Priority"));
				}
			}
		
			//check channel enabled check and set the colors accordingly
			if(this.CurrentChannel.Enabled)
			{
				_channelEnabledCheck.Checked = true;
				_channelBackColor = System.Drawing.Color.FromArgb(213, 196, 98);
				_channelTextColor = System.Drawing.Color.Black;
			}
			else
			{
				_channelEnabledCheck.Checked = false;
			}
			
			_channelEnabledCheck.BackColor = _channelBackColor;

			//latch max setting
			if(this.CurrentChannel.Type == QUATEVOJobs.ChannelType.latched)
			{
				_maxLatchedCheck.BackColor = _channelBackColor;
				_maxLatchedCheck.Checked = this.CurrentChannel.MDEnabled;	
			}

			//channel name
			_nameText.Text = this.CurrentChannel.Name;			

			//channel type
			_alertEnabledCheck.Enabled = true;
			// The alert enable box is re-enabled here and turned off only for latched channels,
			// because their two alerts cannot be switched off.
			if(this.CurrentChannel.Type == QUATEVOJobs.ChannelType.normal)
			{
				_typeCombo.SelectedIndex = 1;
			}
			else if(this.CurrentChannel.Type == QUATEVOJobs.ChannelType.latched)
			{
				_alertEnabledCheck.Enabled = false;
				_typeCombo.SelectedIndex = 2;
			}
			else if(this.CurrentChannel.Type == QUATEVOJobs.ChannelType.simple)
			{
				_typeCombo.SelectedIndex = 0;
			}
			else if(this.CurrentChannel.Type == QUATEVOJobs.ChannelType.priority)
			{
				// The type combo is selected by position. Priority+ must sit at index 5 and
				// Priority at index 4. If neither is there, the previous selection stays.
				if(_typeCombo.Items.IndexOf(QUATEVOLanguage.QUATEVOStrings.STR("Priority+")) == 5 && this.CurrentChannel.ComboChannel == true)
				{
					_typeCombo.SelectedIndex = 5;
				}
				else if(_typeCombo.Items.IndexOf(QUATEVOLanguage.QUATEVOStrings.STR("Priority")) == 4)
				{
					_typeCombo.SelectedIndex = 4;
				}
			}
			else if(this.CurrentChannel.Type == QUATEVOJobs.ChannelType.count)
			{
				_typeCombo.SelectedIndex = 3;
			}

			//setup the knob controls
			this.UpdateExtendIncDec();			
			this.UpdateDelayIncDec();
			this.UpdateMaxIncDec();

			//draw the labels
			LorvoRa.BaseGlobals.DrawString(g, QUATEVOLanguage.QUATEVOStrings.STR("Name"), _channelFont, _channelTextColor, 5, 29, true);
			LorvoRa.BaseGlobals.DrawString(g, QUATEVOLanguage.QUATEVOStrings.STR("Type"), _channelFont, _channelTextColor, 9, 53, true);
			if(this.CurrentChannel.Type == QUATEVOJobs.ChannelType.normal || this.CurrentChannel.Type == QUATEVOJobs.ChannelType.latched)
			{
				LorvoRa.BaseGlobals.DrawString(g, QUATEVOLanguage.QUATEVOStrings.STR("Delay (s)"), _channelFont, _channelTextColor, 126, 29, true);
				LorvoRa.BaseGlobals.DrawString(g, QUATEVOLanguage.QUATEVOStrings.STR("Extend (s)"), _channelFont, _channelTextColor, 117, 52, true);
			}
			if(this.CurrentChannel.Type == QUATEVOJobs.ChannelType.latched)
			{
				LorvoRa.BaseGlobals.DrawString(g, QUATEVOLanguage.QUATEVOStrings.STR("Max (s)"), _channelFont, _channelTextColor, 131, 75, true);
			}	

			//draw channel specific controls and elements
			if(this.CurrentChannel.Type == QUATEVOJobs.ChannelType.simple)
			{
				this.DrawSimpleChannel(g);
			}
			else if(this.CurrentChannel.Type == QUATEVOJobs.ChannelType.count)
			{
				this.DrawCountingChannel(g);
			}
			else if(this.CurrentChannel.Type == QUATEVOJobs.ChannelType.priority)
			{
				this.DrawPriorityChannel(g);
			}
			else
			{
				// Normal and latched channels fall through to here and get alert tabs. Simple,
				// count and priority channels have their own layouts.
				this.DrawAlertTabs(g);
				this.DrawAlertControls(g);
			}
		}

		private void DrawSimpleChannel(System.Drawing.Graphics g) //draw controls for 'simple' type channels
		{
			System.Drawing.Color c = System.Drawing.Color.FromArgb(239, 233, 186);
			System.Drawing.Font f = new System.Drawing.Font("Tahoma", 8, System.Drawing.FontStyle.Bold);
		
			//draw rect and header
			LorvoRa.BaseGlobals.DrawRectangle(g, System.Drawing.Color.Black, 7, 96, 95, 21, true);
			LorvoRa.BaseGlobals.DrawRectangle(g, System.Drawing.Color.Black, 7, 109, 123, 159, true);
			LorvoRa.BaseGlobals.DrawRectangle(g, System.Drawing.Color.Black, 127, 22, 101, 246, true);
		
			LorvoRa.BaseGlobals.FillRectangle(g, c, 8, 97, 93, 20, true);
			LorvoRa.BaseGlobals.FillRectangle(g, c, 8, 110, 121, 157, true);
			LorvoRa.BaseGlobals.FillRectangle(g, c, 128, 23, 99, 244, true);
			LorvoRa.BaseGlobals.DrawString(g, QUATEVOLanguage.QUATEVOStrings.STR("Zone Settings"), f, System.Drawing.Color.Black, 14, 98, true);

			//draw lables
			if(QUATEVOProtocol.QUATEVODriver.MetricUnits == true)
			{
				LorvoRa.BaseGlobals.DrawString(g, QUATEVOLanguage.QUATEVOStrings.STR("Range (m):"), f, System.Drawing.Color.Black, 19, 123, true);
				LorvoRa.BaseGlobals.DrawString(g, QUATEVOLanguage.QUATEVOStrings.STR("Speed (kph):"), f, System.Drawing.Color.Black, 39, 173, true);
			}
			else
			{
				LorvoRa.BaseGlobals.DrawString(g, QUATEVOLanguage.QUATEVOStrings.STR("Range (feet):"), f, System.Drawing.Color.Black, 19, 123, true);
				LorvoRa.BaseGlobals.DrawString(g, QUATEVOLanguage.QUATEVOStrings.STR("Speed (mph):"), f, System.Drawing.Color.Black, 39, 173, true);
			}			

			LorvoRa.BaseGlobals.DrawString(g, QUATEVOLanguage.QUATEVOStrings.STR("ETA (seconds):"), f, System.Drawing.Color.Black, 39, 219, true);
			
			//set the ckecked state of these check boxes
			if(this.CurrentZone.SpeedEnabled)
				_speedCheck.Checked = true;
			else
				_speedCheck.Checked = false;

			if(this.CurrentZone.ETAEnabled)
			{
				_etaCheck.Checked = true;
			}
			else
			{
				_etaCheck.Checked = false;
			}
			
			//draw the roadway
			LorvoRa.BaseGlobals.FillRectangle(g, System.Drawing.Color.Black, _simpleRoadwayRect.X, _simpleRoadwayRect.Y, _simpleRoadwayRect.Width, _simpleRoadwayRect.Height, false);

			//draw lane lines
			LorvoRa.BaseGlobals.FillRectangle(g, System.Drawing.Color.White, 154, 22, 2, 246, true);
			LorvoRa.BaseGlobals.FillRectangle(g, System.Drawing.Color.White, 201, 22, 2, 246, true);

			//draw beam
			this.DrawBeam(ref g);
		
			//draw stopbar
			this.DrawStopbar(ref g);
		
			//draw zone
			this.DrawSimpleZone(ref g);

			//draw sensor
			this.DrawSensor(ref g);

			//draw labels on the zone
			this.DrawSimpleZoneLabels(ref g);
		}

		private void DrawCountingChannel(System.Drawing.Graphics g) //draw controls for 'counting' type channels
		{
			System.Drawing.Color c = System.Drawing.Color.FromArgb(239, 233, 186);
			System.Drawing.Font f = new System.Drawing.Font("Tahoma", 8, System.Drawing.FontStyle.Bold);
		
			//draw rect and header
			LorvoRa.BaseGlobals.DrawRectangle(g, System.Drawing.Color.Black, 7, 96, 95, 21, true);
			LorvoRa.BaseGlobals.DrawRectangle(g, System.Drawing.Color.Black, 7, 109, 123, 159, true);
			LorvoRa.BaseGlobals.DrawRectangle(g, System.Drawing.Color.Black, 127, 22, 101, 246, true);
		
			LorvoRa.BaseGlobals.FillRectangle(g, c, 8, 97, 93, 20, true);
			LorvoRa.BaseGlobals.FillRectangle(g, c, 8, 110, 121, 157, true);
			LorvoRa.BaseGlobals.FillRectangle(g, c, 128, 23, 99, 244, true);
			LorvoRa.BaseGlobals.DrawString(g, QUATEVOLanguage.QUATEVOStrings.STR("Zone Settings"), f, System.Drawing.Color.Black, 14, 98, true);

			//draw lables
			if(QUATEVOProtocol.QUATEVODriver.MetricUnits == true)
			{
				LorvoRa.BaseGlobals.DrawString(g, QUATEVOLanguage.QUATEVOStrings.STR("Range (m):"), f, System.Drawing.Color.Black, 19, 123, true);
				LorvoRa.BaseGlobals.DrawString(g, QUATEVOLanguage.QUATEVOStrings.STR("Speed (kph):"), f, System.Drawing.Color.Black, 39, 173, true);
			}
			else
			{
				LorvoRa.BaseGlobals.DrawString(g, QUATEVOLanguage.QUATEVOStrings.STR("Range (feet):"), f, System.Drawing.Color.Black, 19, 123, true);
				LorvoRa.BaseGlobals.DrawString(g, QUATEVOLanguage.QUATEVOStrings.STR("Speed (mph):"), f, System.Drawing.Color.Black, 39, 173, true);
			}			

			//set the ckecked state of these check boxes
			if(this.CurrentZone.SpeedEnabled)
				_speedCheck.Checked = true;
			else
				_speedCheck.Checked = false;

			//this is a counting channel, so make sure ETA is not enabled
			_etaCheck.Checked = false;
			
			//draw the roadway
			LorvoRa.BaseGlobals.FillRectangle(g, System.Drawing.Color.Black, _simpleRoadwayRect.X, _simpleRoadwayRect.Y, _simpleRoadwayRect.Width, _simpleRoadwayRect.Height, false);

			//draw lane lines
			LorvoRa.BaseGlobals.FillRectangle(g, System.Drawing.Color.White, 154, 22, 2, 246, true);
			LorvoRa.BaseGlobals.FillRectangle(g, System.Drawing.Color.White, 201, 22, 2, 246, true);

			//draw beam
			this.DrawBeam(ref g);
		
			//draw stopbar
			this.DrawStopbar(ref g);
		
			//draw zone
			this.DrawSimpleZone(ref g);

			//draw sensor
			this.DrawSensor(ref g);

			//draw labels on the zone
			this.DrawSimpleZoneLabels(ref g);
		}	
	}
}
