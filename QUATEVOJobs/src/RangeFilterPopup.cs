using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;
using LorvoRa;
using QUATEVOProtocol;
using QUATEVOLanguage;

namespace QUATEVOJobs
{
	/// <summary>
	/// Popup dialog for editing the near and far range of a zone.
	/// </summary>
	public class RangeFilterPopup : BaseDlgBox
	{
		private Alert _currentAlert;                    // The current alert
		private int _zoneNumber;                        // The current zone

		private int _sensorDistance;                      // The channel's distance to the sensor pod
		private System.Drawing.Icon _upIcon;			  // The icon of the UP button
		private System.Drawing.Icon _upPressedIcon;		  // The icon of the UP button when the mouse button is down
		private System.Drawing.Icon _downIcon;			  // The icon of the DOWN button
		private System.Drawing.Icon _downPressedIcon;	  // The icon of the DOWN button when the mouse button is down
		private System.Drawing.Icon _beamIcon;			  // The icon of the beam
		private System.Drawing.Icon _leftHandleIcon;	  // The icon of the left range handle
		private System.Drawing.Icon _rightHandleIcon;	  // The icon of the right range handle
		private bool _moveFarUp;						  // Boolean that says if we are clicking on the far range up button
		private bool _moveFarDown;						  // Boolean that says if we are clicking on the far range down button
		private bool _moveNearUp;						  // Boolean that says if we are clicking on the near range up button
		private bool _moveNearDown;						  // Boolean that says if we are clicking on the near range down button
		private bool _zoneDrag;							  // Boolean that says if we are dragging a zone
		private bool _dragFarBound;						  // Boolean that says if we are dragging a far bound
		private bool _dragNearBound;					  // Boolean that says if we are dragging a near bound
		private Rectangle[] _zoneBounds;				  // The current zone bounds
		private bool _stopbarBeforeSensor;				  // Does the SSM channel have the stopbar before the sensor pod
		private Units _units;							  // Miles or Metric units
		private int _sensorY;							  // The the sensor pod's Y value
		private int _stopbarY;							  // The stopbar's Y value
		private int _minRangeY;                           // The smallest Y value allowed for ranges.  If the ranges exceed 
														  // this Y value, the sensor will just record detections in the next zone up.
		private int _maxRangeY;                           // The largest possible Y value for the far range.
		private bool _flowToSensor;						  // Does traffic flow to the detection zone?
		private int _zoneClicked;						  // The zone the mouse just clicked on
		private Rectangle _roadwayRect;                   // The roadway rectangle
		private Point _clickPoint;						  // The point that was just clicked
		private int _clickXOffset;						  // The x offset from the just clicked point to the zone origin
		private int _clickYOffset;						  // The y offset from the just clicked point to the zone origin
		private Rectangle _prevZoneNumberRect;			  // The previous zone number
		private Rectangle _z1DefaultRect;				  // The default software rectangle for zone 1
		private Rectangle _z2DefaultRect;				  // The default software rectangle for zone 2
		private Rectangle _z3DefaultRect;				  // The default software rectangle for zone 3
		private Rectangle _z4DefaultRect;				  // The default software rectangle for zone 4
		private Rectangle _clientRect;					  // The dialog's client rectangle
		private Rectangle _leftHandleRect;                // The left handle.
		private Rectangle _rightHandleRect;			      // The right handle.
		private Rectangle _leftLabelRect;				  // The left handle's label.
		private Rectangle _rightLabelRect;				  // The right handle's label.
		private Rectangle _oldLocation;					  // The old location of the selected zone
		private Rectangle _newLocation;					  // The new location of the selected zone
		private Timer _timer;							  // Timer for repeating the arrow buttons
		private double _pixels;							  // Pixels per range bin

		/// <summary>
		/// Public constructor for the RangeFilter class.
		/// </summary>
		public RangeFilterPopup (Alert alert, int zonenumber, int sensorDistance, bool flowToSensor)
		{
			// Set the background color.
			BackColor = Color.FromArgb(213, 196, 98);

			// Set up the variables.
			CurrentAlert    = alert;
			ZoneNumber      = zonenumber;
			_sensorDistance = sensorDistance;
			_units          = Units.english;
			_pixels         = 1.8;

			// Pixels per range bin shrink as the sensor sits farther from the stop bar, so more
			// road fits in the view. sensorDistance / 5 is integer division. Example: 50 gives 1.8
			// - .013 * 10 = 1.67. Anything over 75 uses a flat 1.6.
			if (_sensorDistance > 75)
				_pixels = 1.6;
			else if (_sensorDistance > 0)													
				_pixels = 1.8 - .013 * (_sensorDistance/5);

			// The Extended edition covers a longer range (180 bins instead of 120 in
			// SetupRoadway), so it uses a smaller scale. It overrides the values set above.
			if (QUATEVOProtocol.QUATEVODriver._sensorEdition == "Extended")
			{
				_pixels   = 1.25;

				if (_sensorDistance > 75)
					_pixels = 1.14;

				else if (_sensorDistance > 0)													
					_pixels = 1.25 - .013 * (_sensorDistance/5);
			}

			if (QUATEVOProtocol.QUATEVODriver.MetricUnits)
				_units      = Units.metric;

			_flowToSensor = flowToSensor;

			SetupRoadway();
			_zoneClicked = ZoneNumber;

			// Set the dialog box title.
			string units = QUATEVOStrings.STR("(feet)");

			if (_units == Units.metric)
				units = QUATEVOStrings.STR("(meters)");
 
			Title = QUATEVOStrings.STR("Edit Range ") + units;
			ShowTitleBar = true;

			// Allow the popup to be moved
			DragAbility = DragState.Standard;

			_moveFarUp        = false;
			_moveFarDown      = false;
			_moveNearUp       = false;
			_moveNearDown     = false;
			_zoneDrag         = _dragFarBound = _dragNearBound    = false;

			// Load the icons from the embedded resources.
			Assembly thisExe  = System.Reflection.Assembly.GetExecutingAssembly();
			Stream stream     = thisExe.GetManifestResourceStream("QUATEVOJobs.ChannelsAlertsZonesJob.Graphics.up.ico");
			_upIcon           = new System.Drawing.Icon(stream,17,17);
			stream            = thisExe.GetManifestResourceStream("QUATEVOJobs.ChannelsAlertsZonesJob.Graphics.upPress.ico");
			_upPressedIcon    = new System.Drawing.Icon(stream,17,17);
			stream            = thisExe.GetManifestResourceStream("QUATEVOJobs.ChannelsAlertsZonesJob.Graphics.down.ico");
			_downIcon         = new System.Drawing.Icon(stream,17,17);
			stream            = thisExe.GetManifestResourceStream("QUATEVOJobs.ChannelsAlertsZonesJob.Graphics.downPress.ico");
			_downPressedIcon  = new System.Drawing.Icon(stream,17,17);
			stream            = thisExe.GetManifestResourceStream("QUATEVOJobs.ChannelsAlertsZonesJob.Graphics.beam.ico");
			_beamIcon         = new System.Drawing.Icon(stream,20,34);
			stream            = thisExe.GetManifestResourceStream("QUATEVOJobs.ChannelsAlertsZonesJob.Graphics.leftHandle.ico");
			_leftHandleIcon   = new System.Drawing.Icon(stream,17,10);
			stream            = thisExe.GetManifestResourceStream("QUATEVOJobs.ChannelsAlertsZonesJob.Graphics.rightHandle.ico");
			_rightHandleIcon  = new System.Drawing.Icon(stream,17,10);

			Width  = BaseGlobals.MultiAdjust(190, true, true);
			Height = BaseGlobals.MultiAdjust(271, true, true);

			// 999 marks that no zone drag has started, and OnMouseMove will not move a zone until
			// OnMouseDown replaces it.
			_clickXOffset        = _clickYOffset        = 999;
			_clientRect          = new Rectangle(ClientRectangle.X + 5, ClientRectangle.Y + 19, ClientRectangle.Width - 10, ClientRectangle.Height - 25);

			_timer               = new Timer();
			// The first repeat of a held arrow waits 400 ms. TimerTick then drops the interval to
			// 100 ms, and OnMouseDown restores 400 for the next press.
			_timer.Interval      = 400;
			_timer.Enabled       = false;
			_timer.Tick         += new EventHandler(TimerTick);
		}

		/// <summary>
		/// Public accessor to the CurrentAlert variable
		/// </summary>
		public Alert CurrentAlert 
		{ 
			get 
			{ 
				return _currentAlert; 
			}
			set 
			{
				// Keeps a new Alert built from the argument rather than the argument itself. Edits
				// are read back through this property.
				_currentAlert = new Alert(value);
			}
		}

		/// <summary>
		/// Public accessor to the FarRange variable
		/// </summary>
		public int FarRange    
		{ 
			get 
			{ 
				return CurrentAlert.Zones[_zoneNumber].FarRange;
			} 
			set 
			{
				// Zone is a struct, so the changed copy has to be written back through the
				// matching Zone1..Zone4 property.
				Zone currentZone           = CurrentAlert.Zones[_zoneNumber];
				currentZone.FarRange       = value;

				switch(_zoneNumber) 
				{
					case 0:
						CurrentAlert.Zone1 = currentZone;
						break;
					case 1:
						CurrentAlert.Zone2 = currentZone;
						break;
					case 2:
						CurrentAlert.Zone3 = currentZone;
						break;
					case 3:
						CurrentAlert.Zone4 = currentZone;
						break;
				}
			}
		}

		/// <summary>
		/// Public accessor to the NearRange variable
		/// </summary>
		public int NearRange   
		{ 
			get
			{ 
				return CurrentAlert.Zones[_zoneNumber].NearRange;
			}
			set 
			{
				// Same write-back as FarRange, needed because Zone is a struct.
				Zone currentZone         = CurrentAlert.Zones[_zoneNumber];
				currentZone.NearRange    = value;

				switch(_zoneNumber) 
				{
					case 0:
						CurrentAlert.Zone1 = currentZone;
						break;
					case 1:
						CurrentAlert.Zone2 = currentZone;
						break;
					case 2:
						CurrentAlert.Zone3 = currentZone;
						break;
					case 3:
						CurrentAlert.Zone4 = currentZone;
						break;
				}
			}
		}

		/// <summary>
		/// Public accessor to the StopbarBeforeSensor variable
		/// </summary>
		public bool StopbarBeforeSensor    
		{ 
			get
			{ 
				return _stopbarBeforeSensor;
			}
			set 
			{
				_stopbarBeforeSensor         = value;
			}
		}			

		/// <summary>
		/// Public accessor to the ZoneNumber variable
		/// </summary>
		public int ZoneNumber 
		{ 
			get 
			{ 
				return _zoneNumber;
			} 
			set 
			{
				// Any index outside 0..3 falls back to zone 0.
				if (value < 0 || value >= 4)
					_zoneNumber  = 0;

				else
					_zoneNumber  = value;
			}
		}			


		/// <summary>
		/// OnPaint method
		/// </summary>
		protected override void OnPaint (PaintEventArgs e) 
		{	
			// Drawing goes to _bitmap. base.OnPaint runs after this and is not shown here.
			Graphics g         = Graphics.FromImage(_bitmap);

			Font font          = new Font("Tahoma", 7, FontStyle.Bold);
			Color black        = Color.Black;
			Color white        = Color.White;
			Color gray         = Color.LightGray;
			Color yellow       = Color.FromArgb(255, 255, 170);
			Color darkYellow   = Color.FromArgb(255, 255, 170);

			// Draw the black rectangle behind the roadway.
			BaseGlobals.FillRectangle(g, black, 70, 19, 53, 246, false);

			// Draw the white line on the left.
			BaseGlobals.FillRectangle(g, white, 72, 19, 2, 246, false);

			// Draw the white line on the right.
			BaseGlobals.FillRectangle(g, white, 119, 19, 2, 246, false);

			// Draw the default rectangle for zone 1.
			BaseGlobals.DrawRectangle(g, darkYellow, _z1DefaultRect, false);
			BaseGlobals.DrawString(g, QUATEVOStrings.STR("Zone1"), font, yellow, 12, 190, false);

			// Draw the default rectangle for zone 2.
			BaseGlobals.DrawRectangle(g, darkYellow, _z2DefaultRect, false);
			BaseGlobals.DrawString(g, QUATEVOStrings.STR("Zone2"), font, yellow, 12, 210, false);

			// Draw the default rectangle for zone 3.
			BaseGlobals.DrawRectangle(g, darkYellow, _z3DefaultRect, false);
			BaseGlobals.DrawString(g, QUATEVOStrings.STR("Zone3"), font, yellow, 12, 230, false);

			// Draw the default rectangle for zone 4.
			BaseGlobals.DrawRectangle(g, darkYellow, _z4DefaultRect, false);
			BaseGlobals.DrawString(g, QUATEVOStrings.STR("Zone4"), font, yellow, 12, 250, false);

			// Release the font.
			font.Dispose();

			DrawBumpers(ref g);
			DrawBeam(ref g);	
			DrawStopbar(ref g);
			DrawZones(ref g);
			DrawSensor(ref g);

			// Let the base paint happen.
			base.OnPaint(e);

			// Cleanup
			g.Dispose();
		}

		/// <summary>
		/// Mouse Down handler.
		/// </summary>
		protected override void OnMouseDown (MouseEventArgs e)
		{
			_moveFarUp          = _moveFarDown          = _moveNearUp            = _moveNearDown = false;
			bool baseEvent      = true;					// Do we want to process the MouseDown event.
			_timer.Interval     = 400;

			if (e.Button == MouseButtons.Left)
			{
				// Hit-testing is on the zones first. Handle and label hits are only checked when
				// no zone was clicked.
				_zoneClicked    = GetZoneClicked(new Point(e.X, e.Y));

				// Did we click on a zone?
				if (_zoneClicked != -1)
				{
					// Get the zone.
					bool setChange  = true;

					if (_zoneClicked != ZoneNumber) 
						setChange   = true;

					ZoneNumber      = _zoneClicked;
					_zoneDrag       = true;
					_prevZoneNumberRect = _zoneBounds[ZoneNumber];
				
					int clickedY    = e.Y;		    
					// Y is kept even to match the 2-pixels-per-step layout. OnMouseMove rounds in
					// the same way, so both points of a drag agree.
					if (clickedY % 2 > 0)
						clickedY    --;

					// Setup the drag parameters.
					_clickPoint     = new Point(e.X, clickedY);
					// The offsets are taken in scaled screen pixels. OnMouseMove divides by DPI
					// times zoom to get back to layout coordinates.
					_clickXOffset   = BaseGlobals.MultiAdjust(_zoneBounds[_zoneNumber].X, true, true) - e.X; 
					_clickYOffset   = BaseGlobals.MultiAdjust(_zoneBounds[_zoneNumber].Y, true, true) - clickedY; 
					_newLocation    = _zoneBounds[_zoneNumber];

					// Update the new location of the zone.
					if (setChange)
						UpdateSelZone();

					baseEvent       = false;
				}

				// Did we click on the far mark?
				else if (BaseGlobals.MultiAdjust(_rightHandleRect, true, true, false).Contains(e.X, e.Y) || BaseGlobals.MultiAdjust(_rightLabelRect, true, true, false).Contains(e.X, e.Y))
				{
					// Enable far drag.
					_dragFarBound               = true;
					baseEvent                   = false;
				}

				// Did we click on the near mark?
				else if (BaseGlobals.MultiAdjust(_leftHandleRect, true, true, false).Contains(e.X, e.Y) || BaseGlobals.MultiAdjust(_leftLabelRect, true, true, false).Contains(e.X, e.Y))
				{
					// Enable near drag.
					_dragNearBound              = true;
					baseEvent                   = false;
				}

				// Did we click on the arrow up for near range?
				if (BaseGlobals.MultiAdjust(new Rectangle(9,119,17,17), true, true, false).Contains(new Point(e.X, e.Y)))
				{
					_moveNearUp                 = true;
					// The first step happens on press. The timer supplies the repeats while the
					// button is held.
					MoveNearUp();
					_timer.Enabled              = true;
					Invalidate(BaseGlobals.MultiAdjust(new Rectangle(9, 119, 17,17), true, true, false));
					Update();
					baseEvent                   = false;
				}

				// Did we click on the arrow down for near range?
				else if (BaseGlobals.MultiAdjust(new Rectangle(9,139,17,17), true, true, false).Contains(new Point(e.X, e.Y)))
				{
					_moveNearDown = true;
					MoveNearDown();
					_timer.Enabled = true;
					Invalidate(BaseGlobals.MultiAdjust(new Rectangle(9, 139, 17,17), true, true, false));
					Update();
					baseEvent = false;
				}

				// Did we click on the arrow up for far range?
				else if (BaseGlobals.MultiAdjust(new Rectangle(164,119,17,17), true, true, false).Contains(new Point(e.X, e.Y)))
				{
					_moveFarUp = true;
					MoveFarUp();
					_timer.Enabled = true;
					Invalidate(BaseGlobals.MultiAdjust(new Rectangle(164, 119, 17,17), true, true, false));
					Update();
					baseEvent = false;
				}

				// Did we click on the arrow down for far range?
				else if (BaseGlobals.MultiAdjust(new Rectangle(164,139,17,17), true, true, false).Contains(new Point(e.X, e.Y)))
				{
					_moveFarDown = true;
					MoveFarDown();
					_timer.Enabled = true;
					Invalidate(BaseGlobals.MultiAdjust(new Rectangle(164, 139, 17,17), true, true, false));
					Update();
					baseEvent = false;
				}
			}

			// Continue with the base mouse down.
			if (baseEvent)
				base.OnMouseDown(e);		
		}

		/// <summary>
		/// Mouse move handler
		/// </summary>
		protected override void OnMouseMove (MouseEventArgs e) 
		{	
			int newY                  = e.Y;
			// Layout coordinates are unscaled. This maps the mouse position back into them for the
			// edge drags.
			int y                     = (int)((float)e.Y/(BaseGlobals.DpiFactor * BaseGlobals.ZoomFactor));

			// Are we dragging the mouse?
			if (e.Button == MouseButtons.Left)
			{
				// Make sure the movement rect has an even y coordinate.
				if (newY % 2 > 0)
					newY --;

				// Drag the zone.
				if (_zoneDrag && _clickXOffset != 999 && _clickYOffset != 999)
				{
					int width  = _zoneBounds[_zoneNumber].Width;
					int height = _zoneBounds[_zoneNumber].Height;

					// Calculate the new zone location.
					int newX   = (int)((_clickPoint.X + _clickXOffset)/(BaseGlobals.DpiFactor * BaseGlobals.ZoomFactor));
					int newY1  = (int)((_clickPoint.Y + _clickYOffset)/(BaseGlobals.DpiFactor * BaseGlobals.ZoomFactor));

					// Create a new bounding rectangle.
					Rectangle newRect     = new Rectangle (newX, newY1, width, height);

					// If the client rect contains the new rectangle,
					// it becomes the new rectangle.
					if (_clientRect.Contains(newRect)) 
					{
						// Set the old location and new locations
						_oldLocation             = _zoneBounds[ZoneNumber];
						_newLocation             = _zoneBounds[ZoneNumber] = newRect;

						UpdateSelZoneRange();

						// Invalidate.
						_clickPoint              = new Point(e.X, newY);
						UpdateSelZone();
					}

					else
						_clickPoint              = new Point(e.X, newY);
				}
			
				// Drag the far bound.
				else if (_dragFarBound)
				{
					Rectangle r = _zoneBounds[ZoneNumber];

					// The bottom stays fixed while the top follows the mouse.
					r.Height    = r.Bottom - y;
					r.Y         = y;

					// Accept the new bounds if they neither intersect another zone
					// nor exceed the range limits.
					if(!IntersectsActiveZones(r, ZoneNumber) && !ExceedsAllowableRangeLimits(r, ZoneNumber))
					{
						_oldLocation                  = _zoneBounds[ZoneNumber];
						_newLocation                  = _zoneBounds[ZoneNumber]  = r;
					}

					// The far bound will exceed the maximum range or 
					// it intersects another zone.
					if (ExceedsAllowableRangeLimits(r, ZoneNumber) || IntersectsActiveZones(r, ZoneNumber))
					{
						// It exceeds the max range
						if (!IntersectsActiveZones(r, ZoneNumber))
						{
							if (r.Bottom - 2 >= r.Top)
							{
								// Pins the top to the far limit and keeps the bottom where it was.
								r.Height   = r.Height + r.Y - _maxRangeY;
								r.Y        = _maxRangeY;
							}

							else
							{
								// Fallback when the zone has collapsed: a 2 px zone just above the
								// bottom edge.
								r.Y        = (int)(r.Bottom - _pixels);
								r.Height   = 2;
							}

							_oldLocation         = _zoneBounds[ZoneNumber];
							_newLocation         = _zoneBounds[ZoneNumber] = r;
						}

						// It intersects another zone.
						else
						{
							bool stop     = false;
							for (int i    = 0; i < _zoneBounds.Length && !stop; i++)
							{
								if (i != _zoneNumber && CurrentAlert.Zones[i].Enabled && r.IntersectsWith(_zoneBounds[i]))
								{
									int bottom = r.Bottom;

									// Moves the top down to just below the zone it hit, keeping
									// the bottom fixed.
									r.Y        = _zoneBounds[i].Bottom;
									r.Height   = bottom - r.Y;

									// Make sure these new coordinates don't intersect another active zone.
									for (int j    = 0; j < _zoneBounds.Length; j++)
									{
										if (j != _zoneNumber && CurrentAlert.Zones[i].Enabled && r.IntersectsWith(_zoneBounds[j]))
										{
											break;
										}

										else
										{
											stop  = true;
										}
									}
								}
							}

							_oldLocation          = _zoneBounds[ZoneNumber];
							_newLocation          = _zoneBounds[ZoneNumber] = r;
						}

						
					}

					UpdateSelZoneRange();
					UpdateSelZone();
				}

				// Drag the near bound.
				else if (_dragNearBound)
				{
					Rectangle r      = _zoneBounds[ZoneNumber];

					// The top stays fixed while the bottom follows the mouse.
					r.Height         = y - r.Y;

					// Accept the new bounds if they neither intersect another zone
					// nor exceed the range limits.
					if(!IntersectsActiveZones(r, ZoneNumber) && !ExceedsAllowableRangeLimits(r, ZoneNumber))
					{
						_oldLocation                  = _zoneBounds[ZoneNumber];
						_newLocation                  = _zoneBounds[ZoneNumber] = r;
					}

					// The near bound will exceed the maximum range or 
					// it intersects another zone.
					if (ExceedsAllowableRangeLimits(r, ZoneNumber) || IntersectsActiveZones(r, ZoneNumber))
					{
						// It exceeds the minimum range
						if (!IntersectsActiveZones(r, ZoneNumber))
						{
							if (r.Top + 2 <= r.Bottom)
								r.Height   = _minRangeY - r.Y;

							else
								r.Height   = 2;

							_oldLocation         = _zoneBounds[ZoneNumber];
							_newLocation         = _zoneBounds[ZoneNumber] = r;
						}

						// It intersects another zone.
						else
						{
							// Now increase the height of r until it stops intersecting another zone.
							bool stop = false;
							for (int i    = 0; i < _zoneBounds.Length && !stop; i++)
							{
								if (i != _zoneNumber && r.IntersectsWith(_zoneBounds[i]) && CurrentAlert.Zones[i].Enabled)
								{
									// Stops the bottom at the top of the zone it hit.
									r.Height   = _zoneBounds[i].Y - r.Y;

									// Make sure these new coordinates don't intersect another active zone.
									for (int j    = 0; j < _zoneBounds.Length; j++)
									{
										if (j != _zoneNumber && CurrentAlert.Zones[i].Enabled && r.IntersectsWith(_zoneBounds[j]))
										{
											break;
										}

										else
										{
											stop  = true;
										}
									}
								}
							}

							_oldLocation          = _zoneBounds[ZoneNumber];
							_newLocation          = _zoneBounds[ZoneNumber] = r;
						}

						
					}

					// Update the selected zone.
					UpdateSelZoneRange();
					UpdateSelZone();
				}
			}
	  
			// Let the base mouse move happen.
			base.OnMouseMove(e);
		}

		/// <summary>
		/// Mouse up handler
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e)
		{			
			// Are we releasing the left button?
			if (e.Button == MouseButtons.Left)
			{
				// Disable the timer for the arrow ups and downs
				_timer.Enabled       = false;

				// Did we release the mouse up for the near up arrow?
				if (_moveNearUp)
				{
					// Turn the flag off.
					_moveNearUp      = false;
					Invalidate(BaseGlobals.MultiAdjust(new Rectangle(9, 119, 17,17), true, true, false));
					Update();
				}

				// Did we release the mouse up for the near down arrow?
				else if (_moveNearDown)
				{
					_moveNearDown    = false;
					Invalidate(BaseGlobals.MultiAdjust(new Rectangle(9, 139, 17,17), true, true, false));
					Update();
				}

				// Did we release the mouse up for the far up arrow?
				else if (_moveFarUp)
				{
					_moveFarUp       = false;
					Invalidate(BaseGlobals.MultiAdjust(new Rectangle(164, 119, 17,17), true, true, false));
					Update();
				}

				// Did we release the mouse up for the far down arrow?
				else if (_moveFarDown)
				{
					_moveFarDown     = false;
					Invalidate(BaseGlobals.MultiAdjust(new Rectangle(164, 139, 17,17), true, true, false));
					Update();
				}

				//Did we release the left mouse button drag for a zone?
				if (_zoneDrag || _dragFarBound || _dragNearBound)
				{
					// Turn off the drag flags
					_zoneDrag            = _dragFarBound = _dragNearBound     = false;

					// Update the bounding rectangle
					UpdateSelZoneLocation();
					UpdateSelZoneRange();
					this.Refresh();
				}				
				
				// 999 is the "no drag in progress" marker that OnMouseMove tests before moving a
				// zone.
				_clickXOffset            = _clickYOffset = 999;
			} 
			// Continue with the base mouse up.
			base.OnMouseUp(e);
		}

		/// <summary>
		/// Unselected zones are drawn first so the selected zone and its labels paint over them.
		/// </summary>
		private void DrawZones(ref Graphics g)
		{
			// This draws non selected zones
			for (int i = 0;i < CurrentAlert.Zones.Length;i++) 
			{
				if (CurrentAlert.Zones[i] != null && i != ZoneNumber) 
				{
					DrawZoneRect(ref g,i);
				}
			}

			// If we are dragging, draw the highlighted selected zone.
			if (_zoneDrag)
				DrawSelZoneRect(ref g);

			// This is drawing selected zones
			else
			{
				DrawZoneRect(ref g, ZoneNumber);
			}
			
			DrawSelZoneLabels(ref g);
		}

		/// <summary>
		/// Sets up the default location for the roadway and its zones.
		/// </summary>
		private void SetupRoadway()
		{
			double sensorBeamAngle   = 5;

			// These default locations are in a 2 pixel per 10-clicks coordinate system
			_roadwayRect             = new Rectangle(76,19,41,246);
			_z1DefaultRect           = new Rectangle(7,188,41,15);
			_z2DefaultRect           = new Rectangle(7,208,41,15);
			_z3DefaultRect           = new Rectangle(7,228,41,15);
			_z4DefaultRect           = new Rectangle(7,248,41,15);

			// Calculate the distance of the sensor to the stopbar.
			if (_sensorDistance >= 0)
			{
				if (_sensorDistance > 75)
				{
					_sensorY          = 231;

				}
				else
				{
					// sensorBeamAngle is a double, so this division is not truncated. Example:
					// distance 50 at 1.67 px/bin gives 258 - (int)16.7 = 242. Beyond 75 the sensor
					// is pinned at row 231, and a negative distance keeps it on the stop bar row
					// 258.
					_sensorY          = 258 - (int)((_sensorDistance/sensorBeamAngle) * _pixels);
				}
			}
			else
				_sensorY              = 258;

			// Calculate the minimum range.
			_minRangeY                = (int)(_sensorY-10*_pixels);

			// Calculate the maximum range.
			int maxranges             = (int)(120*_pixels);

			if (QUATEVOProtocol.QUATEVODriver._sensorEdition == "Extended")
				maxranges           = (int)(180*_pixels);

			// Example: 120 bins at 1.67 px/bin is 200 pixels, so with sensorY 242 the far edge may
			// not go above row 42.
			_maxRangeY                = _sensorY - maxranges;

			// Setup the rectangles.
			_zoneBounds                      = new Rectangle[4];
			int y;
			int height;

			// Setup the rectangles for enabled zones.
			for (int i = 0; i < CurrentAlert.Zones.Length; i++)
			{
				if (CurrentAlert.Zones[i] != null) 
				{
					// Converts bins to pixel rows measured up from the sensor. FarRange + 1 puts
					// the top edge above the last far bin. Example: sensorY 258, 1.8 px/bin,
					// FarRange 100, NearRange 10 give y = 258 - 181 = 77 and height = 258 - 77 -
					// 18 = 163, so the bottom is at row 240.
					y                        = (int)((CurrentAlert.Zones[i].FarRange + 1)*_pixels);
					height                   = (int)(CurrentAlert.Zones[i].NearRange*_pixels);
					y                        = _sensorY - y;
					height                   = _sensorY - y - height;
					_zoneBounds[i]           = new Rectangle(76, y, 41, height);
				}
			}

			// Setup the rectangles for disabled zones.
			for (int i = 0; i < _zoneBounds.Length; i++)
				if (!CurrentAlert.Zones[i].Enabled)
				{
					switch (i)
					{
						case 0:
							_zoneBounds[i] = _z1DefaultRect;
							break;
						case 1:
							_zoneBounds[i] = _z2DefaultRect;
							break;
						case 2:
							_zoneBounds[i] = _z3DefaultRect;
							break;
						case 3:
							_zoneBounds[i] = _z4DefaultRect;
							break;
					}
				}

			// Check to see if any rectangles intersect with one another.  We
			// want the lower rectangles to use their default coordinates.
			for (int i = _zoneBounds.Length - 1; i >= 0; i --)
			{
				for (int j = 0; j < _zoneBounds.Length; j ++)
				{
					if (i != j && _zoneBounds[i].IntersectsWith(_zoneBounds[j]))
					{
						// Setup the far range, near range, and enabled flag.
						// We need to do it this way because Zone is a struct.
						Zone tempZone           = CurrentAlert.Zones[i];
						tempZone.FarRange       = 120;
						tempZone.NearRange      = 10;
						tempZone.Enabled        = false;
						CurrentAlert.Zones[i]   = tempZone;

						// Set up the default zone.
						switch (i)
						{
							case 0:
								_zoneBounds[i] = _z1DefaultRect;
								break;
							case 1:
								_zoneBounds[i] = _z2DefaultRect;
								break;
							case 2:
								_zoneBounds[i] = _z3DefaultRect;
								break;
							case 3:
								_zoneBounds[i] = _z4DefaultRect;
								break;
						}

						break;
					}
				}
			}

			// The locations to be invalidated.
			_oldLocation              = _zoneBounds[ZoneNumber];
			_oldLocation.X           -= 42;
			_oldLocation.Width       += 84;
			_oldLocation.Y           -= 24;
			_oldLocation.Height      += 48;
		}

		/// <summary>
		/// Determines whether this zone has been clicked on
		/// </summary>
		private int GetZoneClicked(Point p) 
		{
			// This should be right because the rectangles don't intersect each other. 
			for (int i = 0; i < _zoneBounds.Length; i++) 
			{
				// Bounds are stored in layout coordinates and scaled here to match the mouse. The
				// first hit wins, which relies on zones not overlapping.
				if (BaseGlobals.MultiAdjust(_zoneBounds[i], true, true, false).Contains(p)) 
				{
					return i;
				}
			}

			// -1 means no zone was hit.
			return -1;
		}

		/// <summary>
		/// Converts the specified bins value to feet.
		/// </summary>
		/// <param name="bins">The bins value to be converted to feet.</param>
		public int BinsToFeet(int bins)
		{
			return bins*5;
		}

		/// <summary>
		/// Converts the specified bins value to meters.
		/// </summary>
		/// <param name="bins">The bins value to be converted to meters.</param>
		public float BinsToMeters(int bins)
		{
			// One bin is 5 ft. Result is rounded to 0.1 m, away from zero. Example: 7 bins = 35 ft
			// = 10.668 m, which gives 10.7.
			float meters         = (float)(bins*5*.3048);
			int roundedMeters    = 0;

			if (meters < 0)
				roundedMeters    = (int)(meters*10.0f-.5f);
			else
				roundedMeters    = (int)(meters*10.0f+.5f);

			return meters        = roundedMeters/10.0f;
		}

		/// <summary>
		/// Converts the specified number of feet to its bins value.
		/// </summary>
		/// <param name="feet">The feet value to be converted to bins.</param>
		public int FeetToBins(int feet)
		{
			// We need to round up or down depending on whether the feet value is positive or negative
			if (feet < 0)
				return (int)(feet/5 - 0.5);
		
			// feet / 5 is integer division. Example: 52 gives 10.
			return (int)(feet/5 + 0.5);
		}

		/// <summary>
		/// Converts the specified number of meters to its bins value.
		/// </summary>
		/// <param name="meters">The meters value to be converted to bins.</param>
		public int MetersToBins(float meters)
		{
			// We need to round up or down depending on whether the meters value is positive or negative
			if (meters < 0)
				return (int)((meters*3.2808399)/5 - 0.5);
		
			// Example: 10 m is 32.8 ft, /5 = 6.56, plus .5 gives 7 bins.
			return (int)((meters*3.2808399)/5 + 0.5);
		}

		/// <summary>
		/// Converts the specified number of meters to feet.
		/// </summary>
		/// <param name="meters">The meters value to be converted to feet.</param>
		public int MetersToFeet(float meters)
		{
			// We need to round up or down depending on whether the meters value is positive or negative
			if (meters < 0)
				return (int)(meters*3.2808399 - 0.5);
		
			return (int)(meters*3.2808399 + 0.5);
		}

		/// <summary>
		/// Converts the specified number of feet to meters.
		/// </summary>
		/// <param name="feet">The feet value to be converted to meters.</param>
		public float FeetToMeters(float feet)
		{
			// Rounds to 0.1 m, away from zero. Example: 10 ft is 3.048 m, which gives 3.0.
			float meters         = (float)(feet*.3048);
			int roundedMeters    = 0;

			if (meters < 0)
				roundedMeters    = (int)(meters*10.0f-.5f);
			else
				roundedMeters    = (int)(meters*10.0f+.5f);

			return meters        = roundedMeters/10.0f;
		}
		/// <summary>
		/// Returns the Near Range (in Bins units) for the specified zone
		/// </summary>
		/// <param name="zone">The specified zone.</param>
		/// <returns></returns>
		public int GetNearBins(int zone)
		{
			return CurrentAlert.Zones[ZoneNumber].NearRange;
		}

		/// <summary>
		/// Returns the Far Range (in Bins units) for the specified zone
		/// </summary>
		/// <param name="zone">The specified zone.</param>
		/// <returns></returns>
		public int GetFarBins(int zone)
		{
			return CurrentAlert.Zones[ZoneNumber].FarRange;
		}

		/// <summary>
		/// Returns the Near Range (in Feet units) for the specified zone
		/// </summary>
		/// <param name="zone">The specified zone.</param>
		/// <returns></returns>
		public int GetNearFeet(int zone)
		{
			return (int)CurrentAlert.Zones[ZoneNumber].NearRange*5;
		}
		
		/// <summary>
		/// Returns the Far Range (in Feet units) for the specified zone
		/// </summary>
		/// <param name="zone">The specified zone.</param>
		/// <returns></returns>
		public int GetFarFeet(int zone)
		{
			return (int)CurrentAlert.Zones[ZoneNumber].FarRange*5;
		}

		public float GetNearMeters(int zone)
		{
			int meters        = (int)((float)(CurrentAlert.Zones[ZoneNumber].NearRange*5*.3048) * 10.0 +.5);
			return (float)meters/10;
		}

		/// <summary>
		/// Returns the Far Range (in Meters units) for the specified zone
		/// </summary>
		/// <param name="zone">The specified zone.</param>
		/// <returns></returns>
		public float GetFarMeters(int zone)
		{
			int meters        = (int)((float)(CurrentAlert.Zones[ZoneNumber].FarRange*5*.3048) * 10.0 +.5);
			return (float)meters/10;
		}

		/// <summary>
		/// Returns the Near Range (in Feet units) for the specified zone, with padding
		/// </summary>
		/// <param name="zone">The specified zone.</param>
		/// <param name="pad">The number of zeros to pad if ness.</param>
		/// <returns></returns>
		public string GetNearFeetString(int zone, int pad)
		{
			return GetNearFeet(zone).ToString().PadLeft(pad,'0');
		}
		
		/// <summary>
		/// Returns the Far Range (in Feet units) for the specified zone, with padding
		/// </summary>
		/// <param name="zone">The specified zone.</param>
		/// <param name="pad">The number of zeros to pad if ness.</param>
		/// <returns></returns>		
		public string GetFarFeetString(int zone, int pad)
		{
			return GetFarFeet(zone).ToString().PadLeft(pad,'0');
		}

		/// <summary>
		/// Returns the Near Range (in Meters units) for the specified zone, with padding
		/// </summary>
		/// <param name="zone">The specified zone.</param>
		/// <param name="pad">The number of zeros to pad if ness.</param>
		/// <returns></returns>
		public string GetNearMetersString(int zone, int pad)
		{
			return GetNearMeters(zone).ToString().PadLeft(pad,'0');
		}
		
		/// <summary>
		/// Returns the Far Range (in Meters units) for the specified zone, with padding
		/// </summary>
		/// <param name="zone">The specified zone.</param>
		/// <param name="pad">The number of zeros to pad if ness.</param>
		/// <returns></returns>		
		public string GetFarMetersString(int zone, int pad)
		{
			return GetFarMeters(zone).ToString().PadLeft(pad,'0');
		}

		/// <summary>
		/// Draws the bumpers onto the graphics context
		/// </summary>
		private void DrawBumpers(ref Graphics g)
		{
			Color yellow       = Color.FromArgb(255, 255, 170);
			BaseGlobals.FillRectangle(g, yellow, 8,117,19,41, false);
			BaseGlobals.FillRectangle(g, yellow, 163,117,19,41, false);

			if (_moveFarUp)
				BaseGlobals.DrawIcon(g, _upPressedIcon,164,119,false);
			else
				BaseGlobals.DrawIcon(g, _upIcon,164,119,false);

			if (_moveFarDown)
				BaseGlobals.DrawIcon(g, _downPressedIcon,164,139,false);
			else
				BaseGlobals.DrawIcon(g, _downIcon,164,139,false);

			if (_moveNearUp)
				BaseGlobals.DrawIcon(g, _upPressedIcon,9,119,false);
			else
				BaseGlobals.DrawIcon(g, _upIcon,9,119,false);

			if (_moveNearDown)
				BaseGlobals.DrawIcon(g, _downPressedIcon,9,139,false);
			else
				BaseGlobals.DrawIcon(g, _downIcon,9,139,false);
		}
	
		/// <summary>
		/// Draws the beam onto the graphics context
		/// </summary>
		private void DrawBeam(ref Graphics g)
		{
			int x         = 85 + QUATEVOProtocol.QUATEVODriver._sensorSetupInfo._distanceToLaneCenter/2;
			BaseGlobals.DrawIcon(g, _beamIcon, x, _sensorY - 36, false);
		}

		/// <summary>
		/// Draws the sensor onto the graphics context
		/// </summary>
		private void DrawSensor(ref Graphics g)
		{
			int x               = 87 + QUATEVOProtocol.QUATEVODriver._sensorSetupInfo._distanceToLaneCenter/2;
			int y               = _sensorY;			
			int width           = 17;
			int height          = 5;
			int bins            = 0;
			string strDistance  = "";
			float meters        = 0.0f;
			int feet            = 0;

			Font font           = new Font("Tahoma", 7, FontStyle.Bold);	

			// Draw the sensor.
			BaseGlobals.FillRectangle(g, Color.Black, x,y,width,height, false);
			BaseGlobals.FillRectangle(g, Color.White, x+2,y+1,width-4,height-2, false);
			BaseGlobals.DrawLine(g, Color.White, x+1,y+2,x+width-2,y+2,false);

			// compute the distance string
			if (_units == Units.metric)
			{
				bins            = FeetToBins(_sensorDistance);
				if (bins < 0) bins = 0 - bins;
				meters          = BinsToMeters(bins);
				strDistance     = meters.ToString();				
			}
			else
			{
				bins            = FeetToBins(_sensorDistance);
				// A stop bar behind the sensor gives a negative distance. The label shows its
				// magnitude.
				if (bins < 0) bins = 0 - bins;
				feet            = BinsToFeet(bins);
				strDistance     = feet.ToString();
			}

			// draw the distance string
			x          += 18;
			y           = _sensorY - 3;

			SizeF size  = g.MeasureString(strDistance, font);
			BaseGlobals.FillRectangle(g, Color.White, x,y,(int)(size.Width + 3),(int)(size.Height - 1),false);
			// One pixel of nudge when BaseGlobals.FullFramework is false.
			if (!BaseGlobals.FullFramework) x++;
			BaseGlobals.DrawString(g, strDistance, font, Color.Black, x,y, false);
		}	

		/// <summary>
		/// Draws the stopbar onto the graphics context
		/// </summary>
		private void DrawStopbar(ref Graphics g)
		{
			Font font          = new Font("Tahoma", 7, FontStyle.Bold);
			Color white        = Color.White;
			Color black        = Color.Black;

			// Draw the stop bar.
			if (_sensorDistance >= 0)
			{

				// Draw it as a special case onto the screen with an arrow pointing to it.
				if (_sensorDistance > 75)
				{
					BaseGlobals.DrawString(g, QUATEVOStrings.STR("Stop Bar"), font, white, 76, 243, false);

					string special         = "";
					int offset       = (int)g.MeasureString(special, font).Width;
					int position     = 92 - offset;

					BaseGlobals.DrawString(g, special, font, white, position, 243, false);
					BaseGlobals.FillPolygon(g, white, new Point[]{new Point(97,264), new Point(93,259),new Point(96,259),new Point(96,256),new Point(99,256),new Point(99,259), new Point(102,259), new Point(97,264)}, false);
				}
				else
				{
					// Draw the stopbar at its location.
					_stopbarY     = 258;
					BaseGlobals.DrawRectangle(g, black, 70, _stopbarY - 1, 53, 5, false);
					BaseGlobals.FillRectangle(g, white, 71, _stopbarY, 51, 3, false);
				}
			}

			// We have the stopbar behind the sensor.
			else
			{
				// Draw it differently if its a long way back.
				if (_sensorDistance < -585)
				{
					BaseGlobals.DrawString(g, QUATEVOStrings.STR("Stop bar"), font, white, 76, 28, false);

					string special         = "";
					int offset       = (int)g.MeasureString(special, font).Width;
					int position     = 92 - offset;

					BaseGlobals.DrawString(g, special, font, white, position, 39, false);
					BaseGlobals.FillPolygon(g, white, new Point[]{new Point(97,19), new Point(92,25),new Point(96,25),new Point(96,28),new Point(99,28),new Point(99,25), new Point(103, 25), new Point(97,19)}, false);
				}

				// Otherwise track it its position in can change based on the sensor's position.
				else
				{
					// Rows grow downward, so a negative distance puts the stop bar above row 258
					// at the same px/bin scale.
					_stopbarY        = 258 + (int)((_sensorDistance/5) * _pixels);
					BaseGlobals.DrawRectangle(g, black, 70, _stopbarY-1, 53, 5, false);
					BaseGlobals.FillRectangle(g, white, 71, _stopbarY, 51, 3, false);
				}
			}

			font.Dispose();
		}

		/// <summary>
		/// Updates the selected zone's new location after dragging
		/// </summary>
		private void UpdateSelZone()
		{
			// Widens the old area to cover the labels and handles drawn beside and above the zone.
			// Zones under 12 px tall get extra height because their number is drawn off to the
			// upper left.
			_oldLocation.Y     -= 10;

			if (_oldLocation.Height < 12)
			{
				_oldLocation.Y     -= 5;
				_oldLocation.Height += 5;
			}
			_oldLocation.Height += 20;
			_oldLocation.X     -= 45;
			_oldLocation.Width += 90;

			// Short zones draw their label up and to the left, so the new area grows up by 13 and
			// widens by 38 to repaint it.
			if (_newLocation.Height < 12)
			{
				_newLocation.Y     -= 13;
				_newLocation.Height += 13;
				_newLocation.Width  += 38;
			}
			_newLocation.Height += 2;
			_newLocation.Width   += 2;
			
			Invalidate(BaseGlobals.MultiAdjust(_oldLocation, true, true, false));
			Invalidate(BaseGlobals.MultiAdjust(_newLocation, true, true, false));
			Update();
		}

		/// <summary>
		/// Draws the selected zone onto the graphics context
		/// </summary>
		private void DrawSelZoneRect(ref Graphics g)
		{
			Font font         = new Font("Tahoma", 7, FontStyle.Bold);
			Color black       = Color.Black;
			Color lightBlue   = Color.FromArgb(98,255,255);

			if (_zoneBounds != null)
			{
				int current      = ZoneNumber;
				string zone      = QUATEVOStrings.STR("Zone") + (current + 1).ToString();
				int x            = _zoneBounds[current].X + 5;
				int y            = _zoneBounds[current].Y + _zoneBounds[current].Height/2 - 5;

				// Draw the black drop shadow.
				BaseGlobals.DrawRectangle(g, black, _zoneBounds[current].X + 1, _zoneBounds[current].Y + 1, _zoneBounds[current].Width, _zoneBounds[current].Height, false);


				// Draw the zone rectangle and the zone number.
				BaseGlobals.DrawRectangle(g, lightBlue, _zoneBounds[current], false);				

				// If the bounding rectangle is too small, draw the zone number off to the left.
				if (_zoneBounds[current].Height < 12)
				{
					x            = _zoneBounds[current].X - _zoneBounds[current].Width + 12;
					y            = _zoneBounds[current].Y + _zoneBounds[current].Height/2 - 15;
					SizeF size   = g.MeasureString(zone, font);

					BaseGlobals.FillRectangle(g, black, new Rectangle(x, y, (int)size.Width, (int)size.Height), false);

					// Draw lines with a tail.										
					int lineX    = _zoneBounds[current].X + 6;
					int lineY2   = y + 6;
					BaseGlobals.DrawLine(g, lightBlue, lineX, lineY2, lineX+12, lineY2, false);
					BaseGlobals.DrawLine(g, black, lineX, lineY2+1, lineX+12, lineY2+1, false);
					BaseGlobals.DrawLine(g, lightBlue, lineX+12, lineY2, lineX+21, lineY2+9, false);
					BaseGlobals.DrawLine(g, black, lineX+12, lineY2+1, lineX+20, lineY2+9, false);
					BaseGlobals.DrawLine(g, lightBlue, lineX+21, lineY2+9, lineX+18, lineY2+9, false);
					BaseGlobals.DrawLine(g, lightBlue, lineX+21, lineY2+9, lineX+21, lineY2+6, false);
					BaseGlobals.DrawLine(g, black, lineX+21, lineY2+10, lineX+18, lineY2+10, false);
					BaseGlobals.DrawLine(g, black, lineX+22, lineY2+10, lineX+22, lineY2+6, false);
				}

				// Draw the black drop shadow. 
				int pad      = 0;

				if (!BaseGlobals.FullFramework)
					pad++;

				BaseGlobals.DrawString(g,zone,font,black,x+1+pad,y+1, false);
				BaseGlobals.DrawString(g,zone,font,lightBlue,x+pad,y, false);
			}

			font.Dispose();
		}

		/// <summary>
		/// Draws the labels for the left and right bounds of the zone
		/// </summary>
		private void DrawSelZoneLabels(ref Graphics g)
		{
			if (_zoneBounds != null) 
			{
				_leftHandleRect                  = new Rectangle(0,0,0,0);
				// Handle hit areas are cleared first so a hidden handle leaves no clickable
				// rectangle behind.
				_rightHandleRect                 = new Rectangle(0,0,0,0);

				// Don't draw the handles if outside the pixels range.
				if (_zoneBounds[ZoneNumber].Bottom > _minRangeY + 1 || _zoneBounds[ZoneNumber].Top < _maxRangeY - 1)
					return;

				// or it doesn't intersect the roadway.
				if (!_roadwayRect.IntersectsWith(_zoneBounds[ZoneNumber]))
					return;

				Font font        = new Font("Tahoma", 7, FontStyle.Bold);

				int current      = ZoneNumber;
				int left         = _zoneBounds[current].Left - 1;
				int right        = _zoneBounds[current].Right + 2;
				int top          = _zoneBounds[current].Top - 5;
				int bottom       = _zoneBounds[current].Bottom - 5;
				string sFar      = "";
				string sNear     = "";
				Color background = Color.White;
				Color foreground = Color.Black;

				// Handles are drawn only when the zone lies fully on the roadway and is not being
				// dragged. Their rectangles are stored for OnMouseDown.
				if (_roadwayRect.Contains(_zoneBounds[current]) && !_zoneDrag)
				{
					left        -= 10;

					// draw handles
					BaseGlobals.DrawIcon(g, _leftHandleIcon,left,bottom-3, false);
					BaseGlobals.DrawIcon(g, _rightHandleIcon,right,top-3, false);

					_leftHandleRect  = new Rectangle(left,bottom-3,10,17);
					_rightHandleRect = new Rectangle(right,top-3,10,17);

					right       += 10;
				}

				// draw labels
				int range        = 0;
				float meters     = 0;
				int feet         = 0;
				SizeF tsize      = new SizeF(0,0);

				// If using metric units.
				if (_units == Units.metric)
				{
					// Labels show distance from the stop bar, not the sensor, so the sensor offset
					// is added in bins. A negative total is shown as its absolute value. Far uses
					// FarRange + 1, matching the top edge in SetupRoadway.
					range        = (CurrentAlert.Zones[current].FarRange + 1);
					range       += FeetToBins(_sensorDistance);
					if (range < 0) range = 0 - range;
					meters       = BinsToMeters(range);
					sFar         = meters.ToString();
					// Whole values get ".0" so metric labels always show one decimal.
					if (sFar.IndexOf(".") < 0) sFar += ".0";

					range        = CurrentAlert.Zones[current].NearRange;
					range       += FeetToBins(_sensorDistance);
					if (range < 0) range = 0 - range;
					meters       = BinsToMeters(range);
					sNear        = meters.ToString();
					if (sNear.IndexOf(".") < 0) sNear += ".0";
				}
				// Else using feet units.
				else
				{
					range        = (CurrentAlert.Zones[current].FarRange + 1);
					range       += FeetToBins(_sensorDistance);
					if (range < 0) range = 0 - range;
					feet         = BinsToFeet(range);
					sFar         = feet.ToString();

					range        = CurrentAlert.Zones[current].NearRange;
					range       += FeetToBins(_sensorDistance);
					if (range < 0) range = 0 - range;
					feet         = BinsToFeet(range);
					sNear        = feet.ToString();
				}

				left            -= (int)g.MeasureString(sNear, font).Width;
				tsize            = g.MeasureString(sNear, font);
				_leftLabelRect   = new Rectangle(left-2,bottom, (int)tsize.Width+2,(int)tsize.Height-1);
				BaseGlobals.FillRectangle(g, background, left - 2,bottom,(int)tsize.Width+2,(int)tsize.Height-1,false);
				int pad          = 0;

				if (!BaseGlobals.FullFramework)
					pad++;

				BaseGlobals.DrawString(g, sNear, font, foreground, left-2+pad, bottom, false);

				tsize            = g.MeasureString(sFar, font);
				_rightLabelRect  = new Rectangle(right,top, (int)tsize.Width+1,(int)tsize.Height-1);
				BaseGlobals.FillRectangle(g, background, right,top,(int)tsize.Width+1,(int)tsize.Height-1,false);
				BaseGlobals.DrawString(g, sFar, font, foreground, right-1+pad, top, false);
			
			}
		}

		/// <summary>
		/// Draws the specified zone onto the graphics context
		/// </summary>
		private void DrawZoneRect(ref Graphics g, int i)
		{
			Font font        = new Font("Tahoma", 7, FontStyle.Bold);
			Color c2         = Color.FromArgb(150,150,150);
			Color c3         = Color.FromArgb(255, 255, 170);
			Color c5         = Color.FromArgb(150,150,150);
			int y            = _zoneBounds[i].Y + _zoneBounds[i].Height/2 - 5;
			int x            = _zoneBounds[i].X + 4;
			string zone      = QUATEVOStrings.STR("Zone") + (i + 1).ToString();

			if (_zoneBounds[i].IntersectsWith(_roadwayRect))
			{
				c2           = c5 = Color.FromArgb(255, 255, 128);
				Color black  = Color.Black;

				// Draw the black drop shadow.
				BaseGlobals.DrawRectangle(g, black, _zoneBounds[i].X + 1, _zoneBounds[i].Y + 1, _zoneBounds[i].Width, _zoneBounds[i].Height, false);

				// Draw the zone rectangle.
				BaseGlobals.DrawRectangle(g, c5, _zoneBounds[i], false);

				// Draw the zone number.
				// If the bounding rectangle is too small, draw the zone number off to the left.
				if (_zoneBounds[i].Height < 12)
				{
					if (i == ZoneNumber)
					{
						x        = _zoneBounds[i].X - _zoneBounds[i].Width + 12;
						y        = _zoneBounds[i].Y + _zoneBounds[i].Height/2 - 15;
						SizeF s  = g.MeasureString(zone, font);
						BaseGlobals.FillRectangle(g, black, new Rectangle(x, y, (int)s.Width, (int)s.Height), false);

						// Draw lines with a tail.										
						int lineX    = _zoneBounds[i].X + 6;
						int lineY2   = y + 6;
						BaseGlobals.DrawLine(g, c5, lineX, lineY2, lineX+12, lineY2, false);
						BaseGlobals.DrawLine(g, black, lineX, lineY2+1, lineX+12, lineY2+1, false);
						BaseGlobals.DrawLine(g, c5, lineX+12, lineY2, lineX+21, lineY2+9, false);
						BaseGlobals.DrawLine(g, black, lineX+12, lineY2+1, lineX+20, lineY2+9, false);
						BaseGlobals.DrawLine(g, c5, lineX+21, lineY2+9, lineX+18, lineY2+9, false);
						BaseGlobals.DrawLine(g, c5, lineX+21, lineY2+9, lineX+21, lineY2+6, false);
						BaseGlobals.DrawLine(g, black, lineX+21, lineY2+10, lineX+18, lineY2+10, false);
						BaseGlobals.DrawLine(g, black, lineX+22, lineY2+10, lineX+22, lineY2+6, false);
					
						// Draw the black drop shadow. 
						int padx  = 0;

						if (!BaseGlobals.FullFramework)
							padx++;

						BaseGlobals.DrawString(g,zone,new Font("Tahoma", 7, FontStyle.Bold),Color.Black,x+1+padx,y+1, false);
						BaseGlobals.DrawString(g,zone,new Font("Tahoma", 7, FontStyle.Bold),c5,x+padx,y, false);
					}
				}

				// Draw the zone number.
				else
				{
					// Draw the black drop shadow. 
					int padx  = 0;

					if (!BaseGlobals.FullFramework)
						padx++;

					BaseGlobals.DrawString(g,zone,new Font("Tahoma", 7, FontStyle.Bold),Color.Black,x+1+padx,y+1, false);
					BaseGlobals.DrawString(g,zone,new Font("Tahoma", 7, FontStyle.Bold),c5,x+padx,y, false);
				}

				// Enabled is derived from position: any zone drawn on the roadway is marked
				// enabled. Zone is a struct, so the copy is written back.
				Zone tempZone          = CurrentAlert.Zones[i];
				tempZone.Enabled       = true;
				CurrentAlert.Zones[i]  = tempZone;
			}

			// If not in the roadway, draw an 2-D rectangle for zones that intersect other zones.
			else
			{
				// Draw the zone rectangle.
				BaseGlobals.FillRectangle(g, c3, _zoneBounds[i], false);
				BaseGlobals.DrawRectangle(g, c2, _zoneBounds[i], false);

				// Draw the zone number.
				int padx = 0;

				if (!BaseGlobals.FullFramework)
					padx++;

				BaseGlobals.DrawString(g,zone,new Font("Tahoma", 7, FontStyle.Bold),c5,_zoneBounds[i].X+4+padx,y, false);

				// A zone drawn off the roadway is disabled and reset to 100/10 the first time it
				// is drawn there. Later paints leave it alone because Enabled is already false.
				Zone tempZone            = CurrentAlert.Zones[i];

				// Uncheck it and make it use the 100 and 10 range values.
				if (tempZone.Enabled)
				{
					tempZone.FarRange       = 100;
					tempZone.NearRange      = 10;
					tempZone.Enabled        = false;
					CurrentAlert.Zones[i]   = tempZone;
				}
			}
	
			font.Dispose();
		}

		/// <summary>
		/// Updates the selected zones range after dragging
		/// </summary>
		private void UpdateSelZoneRange()
		{
			int range;

			// The adjusted Y and a possible "off by one" error, so we add 0.5 and cast to an int.
			range     = (int)((float)(_sensorY - _zoneBounds[ZoneNumber].Top)/_pixels + .5);
			FarRange  = range - 1;

			// Do the same for the near range.
			range     = (int)((float)(_sensorY - _zoneBounds[ZoneNumber].Bottom)/_pixels + .5);
			NearRange = range;
		}

		/// <summary>
		/// Update's the selected zone's location after a drag.
		/// </summary>
		private void UpdateSelZoneLocation()
		{
			// Make sure we didn't drag beyond the maximum or minimum ranges.
			Rectangle r        = _zoneBounds[ZoneNumber];

			// After a drag the zone is clamped into the range limits. If the clamped position
			// overlaps another road zone, the zone returns to where it was when the mouse went
			// down.
			if (r.Top < _maxRangeY)
			{
				r.Y            = _maxRangeY;

				if (IntersectsActiveZones(r, ZoneNumber))
					_zoneBounds[ZoneNumber] = _prevZoneNumberRect;
				else
					_zoneBounds[ZoneNumber]  = r;
			}
			
			else if (r.Bottom > _minRangeY)
			{
				r.Y            = _minRangeY - r.Height;

				if (IntersectsActiveZones(r, ZoneNumber))
					_zoneBounds[ZoneNumber] = _prevZoneNumberRect;
				else
					_zoneBounds[ZoneNumber]  = r;
			}
			
			// Make sure we didn't drag off an existing zone.
			for (int i = 0; i < _zoneBounds.Length; i++)
			{
				// Checks r, the possibly clamped rectangle, against every other zone on the
				// roadway. Any overlap restores the position from mouse-down.
				if (i != ZoneNumber && _zoneBounds[i].IntersectsWith(_roadwayRect) && r.IntersectsWith(_zoneBounds[i]))
				{
					_zoneBounds[ZoneNumber] = _prevZoneNumberRect;
					return;
				}
			}

			// Set this zone to its default location.
			if (r.IntersectsWith(_roadwayRect))
			{
				_zoneBounds[ZoneNumber].X = _roadwayRect.X;
			}
			else
			{
				switch (ZoneNumber)
				{
					case 0:
						_zoneBounds[ZoneNumber] = _z1DefaultRect;
						break;
					case 1:
						_zoneBounds[ZoneNumber] = _z2DefaultRect;
						break;
					case 2:
						_zoneBounds[ZoneNumber] = _z3DefaultRect;
						break;
					case 3:
						_zoneBounds[ZoneNumber] = _z4DefaultRect;
						break;
				}
			}
		}

		/// <summary>
		/// Determines whether this zone is the max allowable range.
		/// </summary>
		private bool IsFullRange(Zone zone)
		{
			// A zone spanning 550 or more bins (850 in the Extended edition) counts as full range.
			int fullrange = 550;

			if (QUATEVOProtocol.QUATEVODriver._sensorEdition == "Extended")
				fullrange = 850;

			if (zone.FarRange - zone.NearRange >= fullrange)
				return true;

			return false;
		}

		/// <summary>
		/// Moves the far range up one pixel.
		/// </summary>
		private void MoveFarUp()
		{
			// Make sure the selected zone intersects the roadway.
			if (!_zoneBounds[ZoneNumber].IntersectsWith(_roadwayRect))
				return;

			// Move the selected far range up one pixel if it doesn't overlap an 
			// existing zone
			Rectangle r          = _zoneBounds[ZoneNumber];

			r.Y -= 1;
			r.Height += 1;

			// Stop if we intersect a zone.
			if (IntersectsActiveZones(r, ZoneNumber))
				return;

			// Stop if we exceed the max or min ranges.
			if (ExceedsAllowableRangeLimits(r, ZoneNumber))
				return;

			// Set the rects.
			_oldLocation         = _zoneBounds[ZoneNumber];
			_newLocation         = _zoneBounds[ZoneNumber] = r;

			// Several pixels can map to the same bin. If the far range did not change after one
			// pixel, the edge moves one more pixel so each press or timer tick changes the range.
			int ty               = (int)((float)(_sensorY - _zoneBounds[ZoneNumber].Top)/_pixels + .5);
			if (FarRange == ty - 1)
			{
				_zoneBounds[ZoneNumber].Y -= 1;
				_zoneBounds[ZoneNumber].Height += 1;
			}

			// Update the labels.
			UpdateSelZoneRange();
			UpdateSelZone();
		}

		/// <summary>
		/// Moves the far range down one pixel.
		/// </summary>
		private void MoveFarDown()
		{
			// Make sure the selected zone intersects the roadway.
			if (!_zoneBounds[ZoneNumber].IntersectsWith(_roadwayRect))
				return;

			// Move the selected far range down one pixel if it doesn't overlap an 
			// existing zone
			Rectangle r          = _zoneBounds[ZoneNumber];

			r.Y += 1;
			r.Height -= 1;

			// Stop if we intersect a zone.
			if (IntersectsActiveZones(r, ZoneNumber))
				return;

			// Stop if we exceed the max or min ranges.
			if (ExceedsAllowableRangeLimits(r, ZoneNumber))
				return;

			// Set the rects.
			_oldLocation          = _zoneBounds[ZoneNumber];
			_newLocation          = _zoneBounds[ZoneNumber] = r;

			// Same rule as MoveFarUp, going the other way: step once more when the one-pixel move
			// left FarRange unchanged.
			int ty                = (int)((float)(_sensorY - _zoneBounds[ZoneNumber].Top)/_pixels + .5);
			if (FarRange == ty - 1)
			{
				_zoneBounds[ZoneNumber].Y += 1;
				_zoneBounds[ZoneNumber].Height -= 1;
			}

			// Update the labels.
			UpdateSelZoneRange();
			UpdateSelZone();
		}

		/// <summary>
		/// Moves the near range up one pixel.
		/// </summary>
		private void MoveNearUp()
		{
			// Make sure the selected zone intersects the roadway.
			if (!_zoneBounds[ZoneNumber].IntersectsWith(_roadwayRect))
				return;

			// Move the selected near range up one pixel if it doesn't overlap an 
			// existing zone
			Rectangle r          = _zoneBounds[ZoneNumber];

			r.Height -= 1;

			// Stop if we intersect a zone.
			if (IntersectsActiveZones(r, ZoneNumber))
				return;

			// Stop if we exceed the max or min ranges.
			if (ExceedsAllowableRangeLimits(r, ZoneNumber))
				return;

			// Set the rects.
			_oldLocation          = _zoneBounds[ZoneNumber];
			_newLocation          = _zoneBounds[ZoneNumber] = r;

			// If the near range still matches the new bottom edge, the edge takes one more pixel
			// so the near range visibly steps.
			int ty                = (int)((float)(_sensorY - _zoneBounds[ZoneNumber].Bottom)/_pixels + .5);
			if (NearRange == ty)
				_zoneBounds[ZoneNumber].Height -= 1;

			// Update the labels.
			UpdateSelZoneRange();
			UpdateSelZone();
		}

		/// <summary>
		/// Moves the near range down one pixel.
		/// </summary>
		private void MoveNearDown()
		{
			// Make sure the selected zone intersects the roadway.
			if (!_zoneBounds[ZoneNumber].IntersectsWith(_roadwayRect))
				return;

			// Move the selected near range down one pixel if it doesn't overlap an 
			// existing zone
			Rectangle r          = _zoneBounds[ZoneNumber];

			r.Height += 1;

			// Stop if we intersect a zone.
			if (IntersectsActiveZones(r, ZoneNumber))
				return;

			// Stop if we exceed the max or min ranges.
			if (ExceedsAllowableRangeLimits(r, ZoneNumber))
				return;

			// Set the rects.
			_oldLocation          = _zoneBounds[ZoneNumber];
			_newLocation          = _zoneBounds[ZoneNumber] = r;

			// Same extra step as MoveNearUp, growing the rectangle downward.
			int ty                = (int)((float)(_sensorY - _zoneBounds[ZoneNumber].Bottom)/_pixels + .5);
			if (NearRange == ty)
				_zoneBounds[ZoneNumber].Height += 1;

			// Update the labels.
			UpdateSelZoneRange();
			UpdateSelZone();
		}

		/// <summary>
		/// Returns true if the rectangle being applied has a zone that intersects it.
		/// </summary>
		private bool IntersectsActiveZones(Rectangle rect, int index)
		{
			for (int i = 0; i < _zoneBounds.Length; i++)
			{
				// Only zones sitting on the roadway count. Parked zones beside the road never
				// block a move.
				if (i != index && rect.IntersectsWith(_zoneBounds[i]) && _zoneBounds[i].IntersectsWith(_roadwayRect))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Returns true if the rectangle being applied exceeds the allowable range limits.
		/// </summary>
		private bool ExceedsAllowableRangeLimits(Rectangle rect, int index)
		{
			// Exceeded yet?!
			if (rect.Bottom > _minRangeY || rect.Top < _maxRangeY)
			{
				return true;
			}

			// Zones must be a minimum of 2 pixels high.
			if (rect.Bottom - 1 <= rect.Top)
				return true;

			return false;
		}

		/// <summary>
		/// Timer tick handler for the arrows
		/// </summary>
		private void TimerTick(object sender, EventArgs e)
		{
			// Later repeats while the button stays down come every 100 ms.
			_timer.Interval = 100;
			
			if (_moveFarUp)
			{
				MoveFarUp();
			}
			if (_moveFarDown)
			{
				MoveFarDown();
			}
			if (_moveNearUp)
			{
				MoveNearUp(); 
			}
			if (_moveNearDown)
			{
				MoveNearDown();
			}
		}
	}
}
