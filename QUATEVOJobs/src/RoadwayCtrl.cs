/*
 * Draws a top-down lane of road as a WinForms control, showing the roadway, up to four detection
 * zones, a stop bar, the sensor and its beam icon, an optional discovery-range line, vehicle
 * tracker boxes and a clickable data selector. Each paint runs the Draw* helpers back to front
 * into the off-screen _bitmap and then copies it to the screen. ZonesArr rebuilds the zone
 * rectangles through ResizeRoadway and SetupRoadway, and UpdateTrackers feeds a TrackerList and
 * invalidates the boxes it touches. Mouse presses select zones, raise RoadwayClicked or cycle the
 * selector's data type. A long press timed by _mouseDownTimer raises OpenTriViewEditor or
 * OpenDataSelectorMenu.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;
using System.IO;

using LorvoRa;
using LorvoRa.Strings;
using QUATEVOProtocol;
using QUATEVOLanguage;

namespace QUATEVOJobs
{
	/// <summary>
	/// Summary description for RoadwayCtrl.
	/// </summary>
	public class RoadwayCtrl : Control
	{
		// private member vars

		private Rectangle[]		_zoneBounds = null;
		/// <summary>
		/// Zones share their index with _zoneBounds, the four colour arrays and _zonesHighlighted.
		/// SetupRoadway writes _zoneBounds[i] for each zone index into an array it allocates with
		/// four slots.
		/// </summary>
		private Zone[]			_zonesArr = null;

		/// <summary>
		/// Per-zone colours used when a zone is not highlighted. InitializeRoadway fills four
		/// entries, and DrawZoneRect reads them by zone index.
		/// </summary>
		private Color[]			_zoneBorderColors = null;
		private Color[]			_zoneFillColors = null;

		/// <summary>
		/// Used in place of the plain colours when _zonesHighlighted[i] is set. DrawTrackers also
		/// compares tracker colours against border entries 1 and 3 to switch tracker text to white.
		/// Those two entries equal etaViolationColor and wwColor in GetTrackerColors, so changing
		/// one side alone stops the white text from appearing.
		/// </summary>
		private Color[]			_zoneBorderHighlightColors = null;
		private Color[]			_zoneFillHighlightColors = null;

		/// <summary>
		/// One flag per zone. The ZonesHighlighted setter compares a new array against this one so
		/// that it repaints only the zones whose flag changed.
		/// </summary>
		private bool[]			_zonesHighlighted = null;
		
		/// <summary>
		/// Stays null until the first UpdateTrackers call with a non-empty array. Until then the
		/// type properties fall back to the cached fields below, and the tracker arrays report
		/// null.
		/// </summary>
		private TrackerList  	_trackerList 				= null;
		/// <summary>
		/// Cached data type. Once a TrackerList exists, the list holds the real value and the
		/// getter copies it back here on every read.
		/// </summary>
		private TrackerDataType	_currentTrackerDataType		= TrackerDataType.range;

		/// <summary>
		/// Column types for the three-column multi view, defaulting to range, speed and eta. They
		/// are pushed into the TrackerList when it is created and read back from it by the
		/// TriViewType getters.
		/// </summary>
		private TrackerDataType	_triViewType1				= TrackerDataType.range;
		private TrackerDataType	_triViewType2				= TrackerDataType.speed;
		private TrackerDataType	_triViewType3				= TrackerDataType.eta;
		
		/// <summary>
		/// Per-tracker strings refilled by DrawTrackers on every paint: _trackerData for the single
		/// view, and 1 to 3 for the three columns. They are indexed by tracker position, like
		/// TrackerBounds.
		/// </summary>
		private	String[]		_trackerData				= null;
		private String[]		_trackerData1				= null;
		private String[]		_trackerData2				= null;
		private String[]		_trackerData3				= null;

		/// <summary>
		/// The constructor sets this to true. When false, the selector is neither drawn nor
		/// hit-tested, and DrawTrackers draws plain boxes with no text.
		/// </summary>
		private bool			_showDataSelector			= false;
		/// <summary>
		/// Set by a press inside the selector and cleared by the matching button release. While it
		/// is set, DrawDataSelector draws the button one pixel down and right, and a left click
		/// outside zones does not raise RoadwayClicked.
		/// </summary>
		private bool			_dataSelectorPressed		= false;

		private bool			_showTrackerHighlighting	= false;

		/// <summary>
		/// Painted pale yellow behind the road, with darker and lighter overlays where it crosses
		/// the road and lane lines. The default zero-size rectangle paints nothing and intersects
		/// nothing.
		/// </summary>
		private Rectangle		_areaSelected				= new Rectangle(0, 0, 0, 0);

		/// <summary>
		/// Index of the zone whose detail is shown. A click on a zone sets it, and CurrentZone,
		/// FarRange, NearRange and the Get*Bins, Get*Feet and Get*Meters methods all read it.
		/// </summary>
		private int 			_zoneNumber					= 0;
		/// <summary>
		/// Signed distance in feet, as passed to the constructor. Its sign and size choose the stop
		/// bar placement in DrawStopbar and shift the zone labels in DrawSelZoneLabels, and
		/// DrawSensor prints it converted through FeetToBins.
		/// </summary>
		private int 			_sensorDistance				= 0;

		private Icon			_beamIcon					= null;
		private bool			_stopbarBeforeSensor		= false;

		/// <summary>
		/// Toggled by left clicks. When true, the selected zone gets its caption and range labels,
		/// and DrawSensor prints the sensor distance label.
		/// </summary>
		private bool			_showZoneDetail				= false;

		/// <summary>
		/// Fixed at construction from QUATEVODriver.MetricUnits and used for the zone and sensor
		/// labels. GetTrackerDataTypeCaption reads the driver flag directly instead, so the two can
		/// differ if the flag changes later.
		/// </summary>
		private Units			_units						= Units.english;
	
		private int				_sensorY					= 0;
		private int				_stopbarY					= 0;
		private int				_minRangeY					= 0;
		private int				_maxRangeY					= 0;
	
		/// <summary>
		/// Set to -1 when the last left press missed every zone, otherwise to the index returned by
		/// GetZoneClicked. RoadwayClicked therefore always receives -1.
		/// </summary>
		private int				_zoneClicked				= -1;

		private Bitmap			_semaphoreBmp				= null;
		/// <summary>
		/// Road area between the lane lines, running from the top down to the sensor line.
		/// DrawZoneRect draws only zones whose rectangle intersects it, and disabling tracker data
		/// invalidates it.
		/// </summary>
		private Rectangle		_roadwayRect				= new Rectangle(0, 0, 0, 0);
		/// <summary>
		/// Client coordinates of the last left press, as the mouse event reports them.
		/// </summary>
		private Point			_clickPoint					= new Point(0, 0);

		private Rectangle		_oldLocation				= new Rectangle(0, 0, 0, 0);
		private Rectangle		_newLocation				= new Rectangle(0, 0, 0, 0);

		private Rectangle		_sensorRect					= new Rectangle(0, 0, 0, 0);
		/// <summary>
		/// Set by DrawStopbar when the sensor distance exceeds 75 ft or falls below -585 ft. Its Y
		/// value decides whether the bar is drawn or replaced by an off-screen arrow and label.
		/// </summary>
		private Rectangle		_stopbarRect				= new Rectangle(0, 0, 0, 0);

		/// <summary>
		/// Hit-test rectangle of the selector button in unscaled pixels. DrawDataSelector
		/// recomputes it on every paint, and the CurrentTrackerDataType setter recomputes it too.
		/// Mouse handlers pass it through MultiAdjust before testing points.
		/// </summary>
		private Rectangle		_dataSelectorRect			= new Rectangle(0, 0, 0, 0);

		/// <summary>
		/// Off-screen buffer one pixel wider than the control. The Bounds setter recreates it so it
		/// keeps pace with a size change.
		/// </summary>
		private Bitmap			_bitmap						= null;

		/// <summary>
		/// Left edge of the black road; most x positions elsewhere are offsets from it.
		/// ResizeRoadway sets the width to 53 for the narrow road and 116 for the wide one.
		/// </summary>
		private int				_roadwayX					= 0;
		private int				_roadwayWidth				= 53;

		/// <summary>
		/// Each flag removes one data type from the selector's click cycle. The priority and
		/// discovery flags also keep those types out of the three tri-view columns.
		/// </summary>
		private bool			_filterMultiSelector        = false;
		private bool			_filterQCountSelector       = false;
        private bool            _filterPrioritySelector     = false;
        private bool            _filterDiscoverySelector    = false;

        /// <summary>
        /// The wide format widens the road to 116 px, zones to 105 px and tracker boxes to 106 px.
        /// It also moves most labels and enables the discovery-range line.
        /// </summary>
        private bool            _useWideRoadFormat                  = false;

		// mouse state-tracking members

		private int				_mouseDownX					= 0;

		/// <summary>
		/// Press point that anchors the long-press rings and the square invalidated to erase them.
		/// Together with _mouseDownX it is set only on a left press inside the selector.
		/// </summary>
		private int				_mouseDownY					= 0;
		
		/// <summary>
		/// Set when a long press has opened an editor or menu, so that the following left release
		/// leaves the data type unchanged instead of stepping it.
		/// </summary>
		private bool			_skipMouseUp				= false;

		/// <summary>
		/// Counts timer ticks since the press. Ticks 1 to 3 draw growing rings. Passing 3 sets it
		/// to -2, which fires the long-press action and resets it to 0.
		/// </summary>
		private int				_timerTicks					= 0;

		/// <summary>
		/// Runs only between a left press on the selector and either the release or the long-press
		/// action.
		/// </summary>
		private Timer			_mouseDownTimer				= null;

        // the normal size of the control (i.e., at 96 DPI (1X) and 100% zoom
		private int				_normalWidth				= 0;

		/// <summary>
		/// Unscaled size of the control. The Bounds setter derives it by dividing the real size by
		/// DpiFactor × ZoomFactor, so 590 px at a combined factor of 2 gives 295.
		/// </summary>
		private int				_normalHeight				= 0;
		
		/// <summary>
		/// Unscaled pixels per range bin. Bin counts are multiplied by it to get heights above
		/// _sensorY; for example, 40 bins at 2.0 puts a point 80 px above the sensor line.
		/// </summary>
		private double			_pixels						= 0;

        // discovery range
        private int _dRange = -65535;

		// outside delegates
		public delegate void RoadwayMouseEvent(Point point, int zone);

		/// <summary>
		/// Raised by a left press that hits no zone and misses the selector while no zone detail is
		/// open and no selector press is pending.
		/// </summary>
		public event RoadwayMouseEvent RoadwayClicked = null;
		
		public delegate void RoadwaySelectorEvent(TrackerDataType type1,
			TrackerDataType type2, TrackerDataType type3);
		
		/// <summary>
		/// Raised by a long press while the type is multi, with the three current column types, so
		/// a caller can edit them and pass them back through SetTriViewData.
		/// </summary>
		public event RoadwaySelectorEvent OpenTriViewEditor = null;
		
		/// <summary>
		/// Raised by a long press on any type other than multi. The three arguments are always
		/// TrackerDataType.none.
		/// </summary>
		public event RoadwaySelectorEvent OpenDataSelectorMenu = null;

		/// <summary>
		/// Builds the control at an unscaled size of 234×295 with the road at x 87 (234/2 − 30). It
		/// loads the beam icon and bitmap from embedded resources and lays out the sensor line
		/// before allocating the buffer. It then sets the colour arrays and the idle long-press
		/// timer. The wide-format road width is applied only when ResizeRoadway runs, which the
		/// ZonesArr setter triggers.
		/// </summary>
		public RoadwayCtrl(int sensorDistance, bool wideFormat, double pixels)
		{
			_useWideRoadFormat = wideFormat;
			this.BackColor = Color.FromArgb(213, 196, 98);
			_sensorDistance = sensorDistance;

			_units = Units.english;
			if (QUATEVODriver.MetricUnits)
			{
				_units = Units.metric;
			}

			_pixels = pixels;
			_zoneClicked = -1;
			_showZoneDetail = false;

			Assembly assembly = Assembly.GetExecutingAssembly();
			// GetManifestResourceStream returns null for an unknown name, so the resource names
			// must match the embedded paths exactly or the Icon and Bitmap constructors below
			// fail.
			Stream stream = assembly.GetManifestResourceStream("QUATEVOJobs.ChannelsAlertsZonesJob.Graphics.beam.ico");
			_beamIcon = new Icon(stream, 20, 34);
			stream = assembly.GetManifestResourceStream("QUATEVOJobs.ChannelsAlertsZonesJob.Graphics.semaphore.bmp");
			_semaphoreBmp = new Bitmap(stream);

			this.Width = _normalWidth = 234;
			this.Height = _normalHeight = 295;

			_triViewType1 = TrackerDataType.range;
			_triViewType2 = TrackerDataType.speed;
			_triViewType3 = TrackerDataType.eta;

			_roadwayX = this.Width/2 - 30;
			_roadwayWidth = 53;

			// Needs _roadwayX and _sensorDistance already set. With _zonesArr still null, it only
			// places the sensor and range lines and leaves four empty zone slots.
			this.SetupRoadway();

			_bitmap = new Bitmap(this.Width + 1, this.Height);

			_oldLocation = new Rectangle(0, 0, 0, 0);
			_newLocation = new Rectangle(0, 0, 0, 0);

			_showDataSelector = true;
			_dataSelectorPressed = false;
			_showTrackerHighlighting = false;
			_dRange = -65535;

			this.InitializeRoadway();

			_mouseDownTimer = new Timer();
			// At 200 ms per tick, rings appear on ticks 1 to 3 and the action fires on tick 4, so
			// a hold of about 0.8 s opens the editor or menu.
			_mouseDownTimer.Interval = 200;
			_mouseDownTimer.Tick += new EventHandler(MouseDownTimerTick);
			_mouseDownTimer.Enabled = false;

			_mouseDownX = _mouseDownY = 0;
			_skipMouseUp = false;
			_timerTicks = 0;
		}

		/// <summary>
		/// Determines whether the control runs on the full framework rather than Windows CE.
		/// </summary>
		public bool FullFramework
		{
			// Several Draw methods and DrawDataSelector move text one pixel to the right when this
			// returns false, that is, on Windows CE.
			get 
			{
				if (Environment.OSVersion.Platform == PlatformID.WinCE)
				{
					return false;
				}
				else
				{
					return true;
				}
			}
		}
		
		/// <summary>
		/// Used to set the discovery range of the sensor, if any.
		/// </summary>
		public int DiscoveryRange
		{
			set
			{
                // The value -65535 means no discovery range, and DrawDiscoveryRange skips drawing
                // for it. Nothing is repainted here, so a new value appears at the next paint.
                _dRange = value;
			}
		}

        public bool            UseWideRoadFormat
        {
            get { return _useWideRoadFormat; }
            set { _useWideRoadFormat = value; }
        }

        /// <summary>
		/// Used to disable Qualified Count from display cycle.
		/// </summary>
		public bool FilterQCountSelector
		{
			// Setting the flag while qcount is showing switches to none through the
			// CurrentTrackerDataType setter, which also moves the selector and repaints. Clearing
			// the flag only puts qcount back into the click cycle; OnMouseUp skips integer step 4
			// while it is set.
			set
			{
				_filterQCountSelector = value;
				//if set and qcount is current, cycle to n/a
				if (_filterQCountSelector && 
					this.CurrentTrackerDataType == TrackerDataType.qcount)
				{
					this.CurrentTrackerDataType = TrackerDataType.none;
				}
			}
		}
		
		public bool FilterMultiSelector
		{
			set
			{
				// Same rule for multi. OnMouseUp skips integer step 7 in either direction while
				// the flag is set.
				_filterMultiSelector = value;
				//if set and multi is current, cycle to n/a
				if (_filterMultiSelector && 
					this.CurrentTrackerDataType == TrackerDataType.multi)
				{
					this.CurrentTrackerDataType = TrackerDataType.none;
				}
			}
		}

        public bool FilterPrioritySelector
        {
            set
            {
                // Beyond skipping integer step 6 in the click cycle, this flag makes the
                // TriViewType setters store none in place of priority.
                _filterPrioritySelector = value;
                //if set and priority is current, cycle to n/a
                if (_filterPrioritySelector &&
                    this.CurrentTrackerDataType == TrackerDataType.priority)
                {
                    this.CurrentTrackerDataType = TrackerDataType.none;
                }
            }
        }

        public bool FilterDiscoverySelector
        {
            set
            {
                // Beyond skipping integer step 5 in the click cycle, this flag makes the
                // TriViewType setters store none in place of discoveryrange.
                _filterDiscoverySelector = value;
                //if set and discovery is current, cycle to n/a
                if (_filterDiscoverySelector &&
                    this.CurrentTrackerDataType == TrackerDataType.discoveryrange)
                {
                    this.CurrentTrackerDataType = TrackerDataType.none;
                }
            }
        }

		public TrackerDataType CurrentTrackerDataType
		{
			// Reading through the list lets a type change made inside TrackerList show up here.
			// The cached field is refreshed as a side effect.
			get 
			{
				if (_trackerList != null)
				{
					_currentTrackerDataType = _trackerList.CurrentDataType;
				}

				return _currentTrackerDataType;

			}
			set 
			{
				// Holds the list's previous type, or the new value itself when no list exists yet.
				// That previous type decides the selector width computed below.
				TrackerDataType lastDataType = value;

				if (_trackerList != null)
				{
					lastDataType = _trackerList.CurrentDataType;
		    		_trackerList.CurrentDataType = value;
					_currentTrackerDataType = value;

					// Disabling clears every tracker from the list and invalidates the road so the
					// boxes disappear at the next paint.
					if (_trackerList.CurrentDataType == 
						TrackerDataType.disabled)
					{
						_trackerList.Clear();
						Invalidate(_roadwayRect.MultiAdjust(true, true, false));
					}
				}
				else
				{
					_currentTrackerDataType = value;
				}

				// Mirrors the layout in DrawDataSelector. The button is 70 px wide at _roadwayX −
				// 9 (or + 22 when wide) and 17 px above the bottom. Widened, it is 103 px at
				// _roadwayX − 26 (or + 6). With the road at 91, this gives 82 to 152 normally and
				// 65 to 168 widened.
				int x = _roadwayX - 9;
				if (_useWideRoadFormat)
				{
					x = _roadwayX + 22;
				}

				int y = _normalHeight - 17;
				int width = 70;
				int height = 14;

				// The width here follows the previous type, while DrawDataSelector rebuilds the
				// rectangle from the current type on the next paint. The value set here therefore
				// holds only until that paint.
				if (lastDataType == TrackerDataType.multi ||
					lastDataType == TrackerDataType.qcount || 
					lastDataType == TrackerDataType.discoveryrange)
				{
					x = _roadwayX - 26;

					if (_useWideRoadFormat)
					{
						x = _roadwayX + 6;
					}

					width = 103;
				}
				
				_dataSelectorRect = new Rectangle(x, y, width, height);
				
				// For disabled, Refresh repaints at once, before the setter returns. Other types
				// only invalidate and repaint when the message loop next paints.
				if (CurrentTrackerDataType == TrackerDataType.disabled)
				{
					this.Refresh();
				}
				else
				{
					this.Invalidate();
				}
			}
		}

		public TrackerDataType TriViewType1
		{
			get 
			{
				if (_trackerList != null)
				{
					// Assigns the list's column type to the cache and returns it in one step, so
					// reading this property also refreshes _triViewType1.
					return _triViewType1 = _trackerList.MultiDataType1;
				}
				
				return _triViewType1;
			}
			set 
			{
				// A filtered priority or discovery type becomes none before it is stored, so
				// neither the cache nor the list receives it while the filter is set. Other types,
				// qcount and multi included, pass through unchanged.
				TrackerDataType localType = value;
                //pri and discovery are not acceptable
                if ((_filterPrioritySelector && localType == TrackerDataType.priority) ||
                    (_filterDiscoverySelector && localType == TrackerDataType.discoveryrange))
                {
                    localType = TrackerDataType.none;
                }
                
                _triViewType1 = localType;

				if (_trackerList != null)
				{
					_trackerList.MultiDataType1 = localType;
				}
			}
		}
		
		public TrackerDataType TriViewType2
		{
			get 
			{
				if (_trackerList != null)
				{
					return _triViewType2 = _trackerList.MultiDataType2;
				}
				
				return _triViewType2;
			}
			set 
			{
				TrackerDataType localType = value;
                //pri and discovery are not acceptable
                if ((_filterPrioritySelector && localType == TrackerDataType.priority) ||
                    (_filterDiscoverySelector && localType == TrackerDataType.discoveryrange))
                {
                    localType = TrackerDataType.none;
                }

                _triViewType2 = localType;
				
				if (_trackerList != null)
				{
					_trackerList.MultiDataType2 = localType;
				}
			}
		}

		public TrackerDataType TriViewType3
		{
			get 
			{
				if (_trackerList != null)
				{
					return _triViewType3 = _trackerList.MultiDataType3;
				}
				
				return _triViewType3;
			}
			set 
			{
				TrackerDataType localType = value;
                //pri and discovery are not acceptable
                if ((_filterPrioritySelector && localType == TrackerDataType.priority) ||
                    (_filterDiscoverySelector && localType == TrackerDataType.discoveryrange))
                {
                    localType = TrackerDataType.none;
                }

				_triViewType3 = localType;
				
				if (_trackerList != null)
				{
					_trackerList.MultiDataType3 = localType;
				}
			}
		}
		
		public string DataSelectorCaption
		{
			get
			{	
				// A single type yields its long caption. Multi joins the short column captions
				// with '|'; for example, range, speed and eta give "Range|Speed|ETA". A column
				// whose caption is (blank) shows dashes, and a (disabled) column is left out.
				string caption = "";

				if (_currentTrackerDataType != TrackerDataType.multi)
				{
					caption = this.GetTrackerDataTypeCaption(
						_currentTrackerDataType, false);
				}
				else
				{
					string temp = this.GetTrackerDataTypeCaption(
						this.TriViewType1, true);
					
					if (_trackerList != null)
					{
						temp = this.GetTrackerDataTypeCaption(
							_trackerList.MultiDataType1, true);
					}

					// These tests compare against the same localized lookups that
					// GetTrackerDataTypeCaption returns, so both must use identical keys.
					if (temp != QUATEVOStrings.STR("(disabled)"))
					{
						if (temp == QUATEVOStrings.STR("(blank)"))
						{
							// Only the first blank column carries a leading space; the later ones
							// are appended straight after the previous '|'.
							caption = " - - - |";
						}
						else
						{
							caption = temp;
							caption += "|";
						}
					}
                    
					temp = this.GetTrackerDataTypeCaption(
						this.TriViewType2, true);

					if (_trackerList != null)
					{
						temp = this.GetTrackerDataTypeCaption(
							_trackerList.MultiDataType2, true);
					}

					if (temp != QUATEVOStrings.STR("(disabled)"))
					{
						if (temp == QUATEVOStrings.STR("(blank)"))
						{
							caption += "- - - |";
						}
						else
						{
							caption += temp;
							caption += "|";
						}
					}
                    
					temp = this.GetTrackerDataTypeCaption(
						this.TriViewType3, true);

					if (_trackerList != null)
					{
						temp = this.GetTrackerDataTypeCaption(
							_trackerList.MultiDataType3, true);
					}

					if (temp != QUATEVOStrings.STR("(disabled)"))
					{
						if (temp == QUATEVOStrings.STR("(blank)"))
						{
							caption += "- - -";
						}
						else
						{
							caption += temp;
						}
					}
				}

				return caption;
			}
		}

		public Rectangle Bounds
		{
			get
			{
				// This property hides the inherited Control.Bounds. Code that holds a RoadwayCtrl
				// reference reaches this setter, while code that uses a Control reference reaches
				// the base property and skips the recalculation below.
				return new Rectangle(Location.X, Location.Y, Width, Height);
			}
			set
			{
				this.Location = new Point(value.X, value.Y);
				this.Width = value.Width;
				this.Height = value.Height;
				// A new buffer replaces the old one at the new size. For example, 468×590 with
				// DpiFactor 2 and ZoomFactor 1 gives an unscaled 234×295 and a road at 117 − 26 =
				// 91. That is the narrow-road offset; ResizeRoadway is where the wide offset is
				// applied.
				_bitmap = new Bitmap(this.Width + 1, this.Height);
				_normalWidth = (int)(this.Width/(BaseGlobals.DpiFactor *
					BaseGlobals.ZoomFactor));
				_normalHeight = (int)(this.Height/(BaseGlobals.DpiFactor *
					BaseGlobals.ZoomFactor));

				_roadwayX = _normalWidth/2 - 26;
			    
				// SetupRoadway re-derives the zone rectangles for the moved road, and Refresh
				// repaints before the setter returns.
				this.SetupRoadway();		
				this.Refresh();
			}
		}
		
		public Rectangle AreaSelected
		{
			get 
			{
				return _areaSelected;
			}
			set
			{
				// Grows the old selection by one pixel on every side and invalidates it, then does
				// the same for the new one, so both the vacated and the newly covered areas
				// repaint.
				Rectangle localBounds = _areaSelected;
				localBounds.X--;
				localBounds.Y--;
				localBounds.Width += 2;
				localBounds.Height += 2;
				Invalidate(localBounds.MultiAdjust(true, true, false));

				_areaSelected = value;

				localBounds = _areaSelected;
				localBounds.X--;
				localBounds.Y--;
				localBounds.Width += 2;
				localBounds.Height += 2;
				Invalidate(localBounds.MultiAdjust(true, true, false));
			}
		}
		
		public Zone CurrentZone
		{
			get
			{
				// Only the upper bound is checked. With no zones, or ZoneNumber past the end, this
				// returns null and FarRange and NearRange return -1.
				if (_zonesArr != null && _zonesArr.Length > this.ZoneNumber)
				{
					return _zonesArr[this.ZoneNumber];
				}
                
				return null;
			}
		}

		public int FarRange
		{
			get
			{
				if (_zonesArr != null && _zonesArr.Length > this.ZoneNumber)
				{
					return _zonesArr[this.ZoneNumber].FarRange;
				}
				return -1;
			}
		}
		
		public int NearRange
		{
			get
			{
				if (_zonesArr != null && _zonesArr.Length > this.ZoneNumber)
				{
					return _zonesArr[this.ZoneNumber].NearRange;
				}
				return -1;
			}
		}

		public bool StopbarBeforeSensor
		{
			get 
			{		
				return _stopbarBeforeSensor;
			}
			set 
			{		
				_stopbarBeforeSensor = value;
			}
		}

		public Zone[] ZonesArr
		{
			get 
			{		
				return _zonesArr;
			}
			set 
			{		
				// Stores its own array of new Zone objects built from each entry rather than
				// keeping the caller's array.
				if (value != null)
				{
					_zonesArr = new Zone[value.Length];
					for(int i = 0; i < value.Length; i++)
					{
						_zonesArr[i] = new Zone(value[i]);
					}
				}
				else
				{
					_zonesArr = null;
				}
				// Recomputes the road position for the current format, rebuilds _zoneBounds and
				// repaints before returning.
				this.ResizeRoadway(); // redo zone rectangle bounds, etc.
			}
		}

		public int ZoneNumber
		{
			get 
			{		
				return _zoneNumber;
			}
			set 
			{		
				_zoneNumber = value;
			}
		}

		public Color[] ZoneBorderColors
		{
			get 
			{		
				return this._zoneBorderColors;
			}
			set 
			{		
				this._zoneBorderColors = value;
			}
		}
		
		public Color[] ZoneFillColors
		{
			get 
			{		
				return this._zoneFillColors;
			}
			set 
			{		
				this._zoneFillColors = value;
			}
		}
		
		public Color[] ZoneBorderHighlightColors
		{
			get 
			{		
				return this._zoneBorderHighlightColors;
			}
			set 
			{		
				this._zoneBorderHighlightColors = value;
			}
		}
		
		public Color[] ZoneFillHighlightColors
		{
			get 
			{		
				return this._zoneFillHighlightColors;
			}
			set 
			{		
				this._zoneFillHighlightColors = value;
			}
		}
		
		public bool[] ZonesHighlighted
		{
			get 
			{		
				return this._zonesHighlighted;
			}
			set 
			{		
				// Only zones whose flag changed are invalidated, grown by 2 px to cover the double
				// highlight border, and Update paints each one immediately. The loop stops at the
				// shorter of the old and new arrays.
				bool[] lastZonesHighlighted = this._zonesHighlighted;
				this._zonesHighlighted = value;
				if (value != null)
				{
					for(int i = 0; i < value.Length && i < lastZonesHighlighted.Length; i++)
					{
						if (value[i] != lastZonesHighlighted[i])
						{
							Rectangle localRect = new Rectangle(
								this._zoneBounds[i].X - 2, 
								this._zoneBounds[i].Y - 2, 
								this._zoneBounds[i].Width + 4, 
								this._zoneBounds[i].Height + 4);
							Invalidate(localRect.MultiAdjust(true, true, false));
							Update();
						}
					}
				}
			}
		}
		 
		public Tracker[] Trackers
		{
			get
			{
				return this._trackerList.Trackers;
			}
			set
			{
				// Discards the lost-tracker array that UpdateTrackers returns; callers that need
				// it call UpdateTrackers directly.
				this.UpdateTrackers(value);
			}
		}

		public Rectangle[] TrackerBounds
		{
			get
			{
				// Every read rebuilds the array from the tracker list, and DrawTrackers reads this
				// property many times per tracker.
				if (_trackerList == null || _trackerList.NumTrackers == 0)
				{
					return null;
				}

				Rectangle[] localBounds = new Rectangle[_trackerList.NumTrackers];					
				for(int i = 0; i < _trackerList.NumTrackers; i++)
				{
					// Box height is twice VehicleBinsLength. Take bin 50, _pixels 2 and a virtual
					// length of 40, which gives 8 bins and a height of 16. Then ypos is 100. For
					// two-way traffic the box top is 243 − 100 = 143; otherwise it is 243 − 100 −
					// 16 = 127, so the box ends at the tracker's position instead of starting
					// there.
					int ypos = (int)(_trackerList.TrackerBins[i] * this._pixels + .5);
			    
					int locationPadding = this.VehicleBinsLength * 2;
					if (QUATEVODriver._sensorSetupInfo._trafficDirection == 
						QUATEVOProtocol.SensorSetupInfo.TrafficDirection.twoway)
					{
						ypos = _sensorY - ypos ;
					}
					else
					{
						ypos = _sensorY - ypos  - locationPadding;
					}

					// A narrow box is 37 px wide at road x + 8. A wide box is 106 px at x + 5,
					// wide enough for the three tri-view columns that DrawTrackers splits it into.
					int x = 8;
					int width = 37;
					if (UseWideRoadFormat)
					{
						width += 69;
						x = 5;
					}
					localBounds[i] = new Rectangle(this._roadwayX + x, ypos, width, locationPadding);				
				}
		
				return localBounds;
			}
		}
		
		public int[] TrackerSpeeds
		{
			get
			{
				if (_trackerList == null || _trackerList.NumTrackers == 0)
				{
					return null;
				}

				int[] speeds = new int[_trackerList.NumTrackers];
				for(int i = 0; i < _trackerList.NumTrackers; i++)
				{
					speeds[i] = _trackerList.Trackers[i].Speed;
				}
				return speeds;
			}
		}

		public int[] TrackerIDs
		{
			get
			{
				if (_trackerList == null || _trackerList.NumTrackers == 0)
				{
					return null;
				}

				int[] ids = new int[_trackerList.NumTrackers];
				for(int i = 0; i < _trackerList.NumTrackers; i++)
				{
					ids[i] = _trackerList.Trackers[i].ID;
				}
				return ids;
			}
		}
		
		public Color[,] TrackerColors
		{
			get
			{
				if (_trackerList == null || _trackerList.NumTrackers == 0)
				{
					return null;
				}

                Tracker[] localTrackers = _trackerList.Trackers;
                int j = _trackerList.NumTrackers;
                Color[,] fillers = new Color[j,3]; // always 3
                // k advances only for non-null trackers and stops at NumTrackers, so the rows hold
                // the non-null trackers packed in order. GetTrackerColors is called once per
                // column.
                int k = 0;
				for(int i = 0; i < localTrackers.Length; i++)
				{
					if (localTrackers[i] != null && k < j)
					{
						fillers[k,0] = GetTrackerColors(localTrackers[i].HighlightMode)[0];
						fillers[k,1] = GetTrackerColors(localTrackers[i].HighlightMode)[1];
						fillers[k++,2] = GetTrackerColors(localTrackers[i].HighlightMode)[2];
					}
				}
                
                return fillers;
			}
		}
		
		public bool[] HighlightedTrackers
		{
			get
			{
				if (_trackerList == null || _trackerList.NumTrackers == 0)
				{
					return null;
				}

				bool[] highlighted = new bool[_trackerList.NumTrackers];
				for(int i = 0; i < _trackerList.NumTrackers; i++)
				{
					highlighted[i] = _trackerList.Trackers[i].Highlight;
				}
				return highlighted;
			}
		}
		
		public bool ShowDataSelector
		{
			get 
			{		
				return this._showDataSelector;
			}
			set 
			{		
				this._showDataSelector = value;
			}
		}
		
		public bool ShowTrackerHighlighting
		{
			get 
			{		
				return this._showTrackerHighlighting;
			}
			set 
			{		
				this._showTrackerHighlighting = value;
			}
		}
              
		public int VehicleBinsLength
		{
			get
			{
                // Virtual length divided by 5, with a floor of 5. For example, 60 gives 12, while
                // 15 gives 3 and is raised to 5.
                int bins = 5;

				int length = QUATEVODriver._sensorSetupInfo._virtualLength/bins;
				if (length < bins)
				{
					length = bins; // min 25 feet
				}
				return length; // bins
			}
		}
			
		public int NormalWidth
		{
			get
			{
				return _normalWidth;
			}
		}

		public int NormalHeight
		{
			get
			{
				return _normalHeight;
			}
		}
	
		private void InitializeRoadway()
		{
			// Four entries, one per zone. The border highlight colours, in order, equal
			// violationColor, etaViolationColor, speedViolationColor and wwColor in
			// GetTrackerColors, and the allZone modes there pick them by index.
			Color color = Color.FromArgb(192, 192, 192);
			this._zoneBorderColors = new Color[] {color, color, color, color};

			color = Color.FromArgb(117, 117, 0);
			this._zoneFillColors = new Color[] {color, color, color, color};

			color = Color.FromArgb(255, 255, 128);

			this._zoneBorderHighlightColors = new Color[] {
				Color.FromArgb(0, 255, 64), 
				Color.FromArgb(34, 145, 255), 
				Color.FromArgb(255, 255, 0), 
				Color.FromArgb(255, 51, 51)};

			color = Color.FromArgb(174, 174, 0);
			this._zoneFillHighlightColors = new Color[] {color, color, color, color};

			this._zonesHighlighted = new bool[] {false, false, false, false};

 			this._currentTrackerDataType = TrackerDataType.range;
        }


		/// <summary>
		/// OnPaint covers the whole surface by copying the bitmap, so skipping the background erase
		/// avoids a visible clear before each copy.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e) 
        {
			// nop
		}

		protected override void OnPaint(PaintEventArgs e) 
        {
			// All drawing goes into the buffer first; the screen sees only the finished frame
			// copied at the end.
			Graphics g = Graphics.FromImage(_bitmap);
			g.Clear(this.BackColor);

            // define colors and rectangles

	        Font font = new Font("Tahoma", 7, FontStyle.Bold);
    
			Color localBlackColor = Color.Black;
			Color localWhiteColor = Color.White;

			Color localSelectedColor = Color.FromArgb(255, 255, 170);
			Color localSelectedMutedColor = Color.FromArgb(255, 255, 170);

			// The road is drawn 295 px tall whatever the control's height. The lane lines are 2 px
			// wide and sit 2 px inside each road edge.
			Rectangle roadwayRect = new Rectangle(_roadwayX, 0, _roadwayWidth, 295);
			BaseGlobals.FillRectangle(g, localBlackColor, roadwayRect, false);

			Rectangle insideLeftRect = new Rectangle(_roadwayX + 2, 0, 2, 295);
			BaseGlobals.FillRectangle(g, localWhiteColor, insideLeftRect, false);

			Rectangle insideRightRect = new Rectangle(_roadwayX + _roadwayWidth - 4, 0, 2, 295);
			BaseGlobals.FillRectangle(g, localWhiteColor, insideRightRect, false);

			int segX = 0, segY = 0;
			int segW = 0, segH = 0;
						
			// draw area selected rectangle

			BaseGlobals.FillRectangle(g, Color.FromArgb(255, 255, 128), this._areaSelected, false);

			if (this._areaSelected.IntersectsWith(roadwayRect))
			{
				// Clips the selection to the road horizontally. For example, with the road at 87
				// to 140 and the selection at 60 to 110, segX is 87 and segW is 110 − 87 = 23.
				segX = roadwayRect.X;
				if (this._areaSelected.X >= _roadwayX)
				{
					segX = this._areaSelected.X;
				}	
				segY = this._areaSelected.Y;
				segW = roadwayRect.Right - segX;
				if (this._areaSelected.Right < roadwayRect.Right)
				{
					segW	= this._areaSelected.Right - segX;
				}
				segH = this._areaSelected.Height;
				BaseGlobals.FillRectangle(g, Color.FromArgb(164, 162, 113), segX, segY, segW, segH, false);
			}

			if (this._areaSelected.IntersectsWith(insideLeftRect))
			{
				segX = insideLeftRect.X;
				if (this._areaSelected.X >= segX)
				{
					segX = this._areaSelected.X;
				}	
				segY = this._areaSelected.Y;
				segW = insideLeftRect.Right - segX;
				if (this._areaSelected.Right < insideLeftRect.Right)
				{
					segW	= this._areaSelected.Right - segX;
				}
				segH = this._areaSelected.Height;
				BaseGlobals.FillRectangle(g, Color.FromArgb(164, 162, 113), segX, segY, segW, segH, false);
			}

			if (this._areaSelected.IntersectsWith(insideLeftRect))
			{
				segX = insideLeftRect.X;
				if (this._areaSelected.X >= segX)
				{
					segX = this._areaSelected.X;
				}	
				segY = this._areaSelected.Y;
				segW = insideLeftRect.Right - segX;
				if (this._areaSelected.Right < insideLeftRect.Right)
				{
					segW	= this._areaSelected.Right - segX;
				}
				segH = this._areaSelected.Height;
				BaseGlobals.FillRectangle(g, Color.FromArgb(255, 255, 210), segX, segY, segW, segH, false);
			}

			if (this._areaSelected.IntersectsWith(insideRightRect))
			{
				segX = insideRightRect.X;
				if (this._areaSelected.X >= segX)
				{
					segX = this._areaSelected.X;
				}	
				segY = this._areaSelected.Y;
				segW = insideRightRect.Right - segX;
				if (this._areaSelected.Right < insideRightRect.Right)
				{
					segW	= this._areaSelected.Right - segX;
				}
				segH = this._areaSelected.Height;
				BaseGlobals.FillRectangle(g, Color.FromArgb(255, 255, 210), segX, segY, segW, segH, false);
			}

			font.Dispose();

			// The order is back to front. Trackers cover zones and the beam, the sensor covers
			// trackers, and the selector is drawn last, so reordering these calls changes what
			// hides what.
			this.DrawDiscoveryRange(ref g);
			this.DrawStopbar(ref g);
			this.DrawZones(ref g);
			this.DrawBeam(ref g);

			if (_showZoneDetail && CurrentZone != null)
			{
				this.DrawSelZoneLabels(ref g);
			}
			
			this.DrawTrackers(ref g);
			this.DrawSensor(ref g);
			
			this.DrawDataSelector(ref g);

			// Copies the buffer into the control starting at its top-left corner, then disposes
			// the Graphics created over it.
			e.Graphics.DrawImage(_bitmap, 0, 0, this.ClientRectangle, GraphicsUnit.Pixel);
			g.Dispose();
		}
	
		protected override void OnMouseDown(MouseEventArgs e) 
		{

			if (e.Button == MouseButtons.Left)
			{
				_clickPoint = new Point(e.X, e.Y);

				// Zones are tested first, so a press inside any zone rectangle selects that zone
				// even if the selector also contains the point.
				_zoneClicked = GetZoneClicked(_clickPoint);

				if (_zoneClicked != -1)
				{
					// Opens the detail for the hit zone. UpdateSelZone repaints the whole control
					// immediately.
					_showZoneDetail = true;
					this.ZoneNumber = _zoneClicked;
					this.UpdateSelZone();
				}
				else
				{
					bool selectorHit = false;

					if (this.ShowDataSelector)
					{
						Rectangle localRect = _dataSelectorRect.MultiAdjust(true, true, false);
						if (localRect.Contains(e.X, e.Y))
						{
							// A left press on the selector starts the long-press timer. The area
							// invalidated is 1 px larger up and left and 4 px larger right and
							// down, to cover both the shadow and the shifted face.
							_dataSelectorPressed = true;

							_mouseDownX = e.X;
							_mouseDownY = e.Y;
							_mouseDownTimer.Enabled = true;

							localRect = new Rectangle(
								_dataSelectorRect.X - 1, 
								_dataSelectorRect.Y - 1, 
								_dataSelectorRect.Width + 4, 
								_dataSelectorRect.Height + 4);
							Invalidate(localRect.MultiAdjust(true, true, false));
							
							selectorHit = true;
						}
					}
					
					if (!selectorHit)
					{
						// A press outside zones and the selector first closes an open zone detail.
						// Only when none is open does it raise RoadwayClicked, and only if no
						// selector press is still pending.
						if (_showZoneDetail)
						{
							_showZoneDetail = false;
							this.UpdateSelZone();
						}
						else if (!_dataSelectorPressed && this.RoadwayClicked != null)
						{
							this.RoadwayClicked(new Point(e.X, e.Y), this._zoneClicked);
						} 
					}
				}
			}
			else if (e.Button == MouseButtons.Right)
			{
				// A right press marks the selector but starts no timer, so the right button never
				// opens the editor or menu.
				if (this.ShowDataSelector)
				{
					Rectangle localRect = _dataSelectorRect.MultiAdjust(true, true, false);
					if (localRect.Contains(e.X, e.Y))
					{
						_dataSelectorPressed = true;

						localRect = new Rectangle(
							_dataSelectorRect.X - 1, 
							_dataSelectorRect.Y - 1, 
							_dataSelectorRect.Width + 4, 
							_dataSelectorRect.Height + 4);
						Invalidate(localRect.MultiAdjust(true, true, false));
					}
				}
			}

			base.OnMouseDown (e);
			return;
		}
		
		protected override void OnMouseMove(MouseEventArgs e) 
		{
			base.OnMouseMove (e);
			return;
		}
		
		protected override void OnMouseUp(MouseEventArgs e) 
		{
			if (e.Button == MouseButtons.Left)
			{
				// Every left release stops the long-press timer and clears its count, even when
				// the press was not on the selector.
				_timerTicks = 0;
				_mouseDownTimer.Enabled = false;

				if (_dataSelectorPressed)
				{
					// The type is stepped as an integer. The filter tests run in ascending order,
					// so consecutive filtered steps are skipped in one pass: from 3 with the
					// qcount and discovery filters set, 4 becomes 5 and then 6. Values above 9
					// wrap to 0.
					int newType = (int)this.CurrentTrackerDataType;

					// This release ends a long press that already opened an editor or menu. The
					// type stays the same, but the setter below still runs and re-lays out the
					// selector.
					if (_skipMouseUp)
					{
						_skipMouseUp = false;
					}
					else
					{
						newType++;

						if (newType == 4 && _filterQCountSelector)
						{
							newType++;
						}
                        
                        if (newType == 5 && _filterDiscoverySelector)
                        {
                            newType++;
                        }

                        if (newType == 6 && _filterPrioritySelector)
                        {
                            newType++;
                        }

						if (newType == 7 && _filterMultiSelector)
						{
							newType++;
						}
						
						if (newType > 9) //loop around
						{
							newType = 0;
						}
					}

					_dataSelectorPressed = false;

					TrackerDataType lastType = this.CurrentTrackerDataType;
					// The setter moves and resizes the selector and starts a repaint; the explicit
					// Invalidate after it repeats that.
					this.CurrentTrackerDataType = (TrackerDataType)newType;

					this.Invalidate();
				}
			}
			else if (e.Button == MouseButtons.Right)
			{
				if (_dataSelectorPressed)
				{
					// A right release steps back with the filter tests in descending order, so
					// chains skip downward: from 8 with the multi and priority filters set, 7
					// becomes 6 and then 5. Values below 0 wrap to 9. This path does not consult
					// _skipMouseUp.
					int newType = (int)this.CurrentTrackerDataType;
					
					newType--;

					if (newType == 7 && _filterMultiSelector)
					{
						newType--;
					}
				
                    if (newType == 6 && _filterPrioritySelector)
                    {
                        newType--;
                    }

                    if (newType == 5 && _filterDiscoverySelector)
                    {
                        newType--;
                    }

                    if (newType == 4 && _filterQCountSelector)
					{
						newType--;
					}
						
					if (newType < 0) //loop around
					{
						newType = 9;
					} 

					_dataSelectorPressed = false;

					TrackerDataType lastType = this.CurrentTrackerDataType;
					this.CurrentTrackerDataType = (TrackerDataType)newType;

					this.Invalidate();
				}
			}

			base.OnMouseUp (e);
			return;
		}

		private void DrawDiscoveryRange(ref Graphics g)
		{
            // Draws only when a range has been set, the road is wide and the driver reports the
            // "Extended" edition. Any other combination draws nothing.
            if (this._dRange != -65535 &&
               this.UseWideRoadFormat &&
               QUATEVODriver._sensorEdition == "Extended")
            {
                // The range is in feet, converted to bins and then to pixels above the sensor. For
                // example, 300 ft is 60 bins; at _pixels 0.5 that is 30 px, so y is 213.
                int y = (int)(this._sensorY - FeetToBins(this._dRange) * this._pixels);

                Rectangle localRect = new Rectangle(this._roadwayX, y - 1, 114, 4);
                BaseGlobals.FillRectangle(g, Color.Black, localRect, false);

                // Dashes are 9 px long and placed every 15 px across the 114 px black band,
                // starting at x + 1, which gives eight dashes.
                for(int x = this._roadwayX + 1; x < this._roadwayX + 114; x += 15)
                {
                    localRect = new Rectangle(x, y, 9, 2);
                    BaseGlobals.FillRectangle(g, Color.DarkGray, localRect, false);
                }
            }
		}
		
		private void DrawZones(ref Graphics g)
		{
			if (this._zonesArr != null)
			{
				for(int i = 0; i < this._zonesArr.Length; i++)
				{
					if (this._zonesArr[i] != null) 
					{
						this.DrawZoneRect(ref g, i);
					}
				}
			}
		}
			
		private void DrawSelZoneLabels(ref Graphics g)
		{
			if (this._zoneBounds != null)
			{	
				Font font = new Font("Tahoma", 7, FontStyle.Bold);
				int selZone = this.ZoneNumber;

				// The near label sits at the zone's bottom edge and the far label at its top, each
				// raised 5 px.
				int nearLabelY = this._zoneBounds[selZone].Bottom - 5;
				int farLabelY = this._zoneBounds[selZone].Top - 5;

				string farLabel = "";
				string nearLabel = "";

				Color localTextColor = Color.White;
				Color localTextBorderColor = Color.Black;
               
				int range = 0;
				float measurement = 0F;
				int locationPadding = 0;

				SizeF size = new SizeF(0, 0);

				// With the beam pointing down, a negative stop-bar distance makes the offset
				// positive and any other value makes it negative. Other beam directions use
				// _sensorDistance unchanged.
				int distance = _sensorDistance;

				if (QUATEVODriver._sensorSetupInfo._beamDirection ==
					SensorSetupInfo.BeamDirection.down)
				{
					if (QUATEVODriver._sensorSetupInfo._distanceToStopBar < 0)
					{
						distance = Math.Abs(distance);
					}
					else
					{
						distance = distance * -1;
					}
				}


				if (_units == Units.metric)
				{
					// FarRange + 1 matches the top edge that SetupRoadway gives the zone. For
					// example, with far 29, near 10 and an offset of 50 ft (10 bins), the far
					// label is 40 bins and the near label 20 bins. Negative sums are shown as
					// positive.
					range = (this.CurrentZone.FarRange + 1);
                    
					range += FeetToBins(distance);
					if (range < 0)
					{
						range = 0 - range;
					}
					// In metric, 40 bins becomes 200 ft × 0.3048 = 60.96, which rounds to 61.0 and
					// prints as "61".
					measurement = BinsToMeters(range);
					farLabel = measurement.ToString();
					range = this.CurrentZone.NearRange;

					range += FeetToBins(distance);
					if (range < 0)
					{
						range = 0 - range;
					}
					measurement = BinsToMeters(range);
					nearLabel = measurement.ToString();
				}
				else
				{
					range = (this.CurrentZone.FarRange + 1);

					range += FeetToBins(distance);
					if (range < 0)
					{
						range = 0 - range;
					}
					// In feet the labels are whole multiples of 5; for example, 40 bins prints
					// "200".
					locationPadding = BinsToFeet(range);
					farLabel = locationPadding.ToString();
					range = this.CurrentZone.NearRange;

					range += FeetToBins(distance);
					if (range < 0)
					{
						range = 0 - range;
					}
					locationPadding = BinsToFeet(range);
					nearLabel = locationPadding.ToString();
				}

				// On the narrow road, the near label ends 3 px left of the zone and the far label
				// starts 2 px right of it. On the wide road, both are moved to sit on the zone's
				// edges.
				int xPos = _zoneBounds[selZone].Left - 3 -
					(int)g.MeasureString(nearLabel, font).Width;

				int xPos2 = _zoneBounds[selZone].Right + 2;
				if (UseWideRoadFormat)
				{
					xPos = _zoneBounds[selZone].Left - 7;
					xPos2 = _zoneBounds[selZone].Right - (int)g.MeasureString(farLabel, font).Width + 6;
				}

				size = g.MeasureString(nearLabel, font);
				BaseGlobals.FillRectangle(g, localTextColor, xPos, 
					nearLabelY, (int)size.Width + 2, (int)size.Height - 1, false);
				
				// Text is drawn one pixel left of its white box on the full framework and one
				// pixel right of it on Windows CE.
				int xpadding = -1;
				if (!this.FullFramework)
				{
					xpadding += 2;
				}

				BaseGlobals.DrawString(g, nearLabel, font, 
					localTextBorderColor, xPos + xpadding, nearLabelY, false);
				
				size = g.MeasureString(farLabel, font);
				BaseGlobals.FillRectangle(g, localTextColor, xPos2, 
					farLabelY, (int)size.Width + 1, (int)size.Height - 1, false);
				
				BaseGlobals.DrawString(g, farLabel, font, 
					localTextBorderColor, xPos2 + xpadding, farLabelY, false);
			}
		}

		private void DrawTrackers(ref Graphics g)
		{		
			// Returning when there are no trackers also guarantees that _trackerList exists for
			// GetQualifiedCountTrackerData below.
			if (this.TrackerBounds == null)
			{
				return;
			}

			Font font = new Font("Tahoma", 7, FontStyle.Bold);

			// Qualified counts come from each tracker's QualifiedCountString rather than from the
			// list's data arrays, whether qcount fills a tri-view column or the single view.
			if (this.CurrentTrackerDataType == TrackerDataType.multi)
			{
				if (this._triViewType1 == TrackerDataType.qcount)
				{
					this._trackerData1 = GetQualifiedCountTrackerData();
				}
				else
				{
					this._trackerData1 = this.GetTrackerData(true, 1);
				}

				if (this._triViewType2 == TrackerDataType.qcount)
				{
					this._trackerData2 = GetQualifiedCountTrackerData();
				}
				else
				{
					this._trackerData2 = this.GetTrackerData(true, 2);
				}

				if (this._triViewType3 == TrackerDataType.qcount)
				{
					this._trackerData3 = GetQualifiedCountTrackerData();
				}
				else
				{
					this._trackerData3 = this.GetTrackerData(true, 3);
				}
			}
			else if (this.CurrentTrackerDataType == TrackerDataType.qcount)
			{
				this._trackerData = this.GetQualifiedCountTrackerData();
			}
			else
			{
				this._trackerData = this.GetTrackerData(false, 0);
			}
		

			for(int i = 0; i < this.TrackerBounds.Length; i++)
			{
				// There are three paths. Multi draws three columns; a single type draws centred
				// text when a string exists for this index; otherwise, when data is disabled or
				// the selector is hidden, a plain box is drawn.
				bool trackerHandled = false;

				if (this.CurrentTrackerDataType != 
					TrackerDataType.disabled && this.ShowDataSelector)
				{
					if (this.CurrentTrackerDataType == TrackerDataType.multi)
					{
						int padding = 0;
						int padding2 = 0;
						int padding3 = 0;
						int padding4 = 0;
						int hrPadding = 0;

						string data1 = this._trackerData1[i];
						string data2 = this._trackerData2[i];
						string data3 = this._trackerData3[i];

						// Separator positions give the column showing ID the extra pixels. On a
						// 106 px wide box, the columns are 37/34/35 by default, 38/34/34 with ID
						// first, 34/38/34 with ID second and 34/34/38 with ID third.
						if (this._triViewType1 == TrackerDataType.id)
						{
							padding = this.TrackerBounds[i].X + 38;
							padding2 = this.TrackerBounds[i].X + 72;
						}
						else if (this._triViewType2 == TrackerDataType.id)
						{
							padding = this.TrackerBounds[i].X + 34;
							padding2 = this.TrackerBounds[i].X + 72;
						}
						else if (this._triViewType3 == TrackerDataType.id)
						{
							padding = this.TrackerBounds[i].X + 34;
							padding2 = this.TrackerBounds[i].X + 68;
						}
						else
						{
							padding = this.TrackerBounds[i].X + 37;
							padding2 = this.TrackerBounds[i].X + 71;
						}

						Color filler = this.TrackerColors[i, 0];
						Color filler2 = this.TrackerColors[i, 1];
						Color filler3 = this.TrackerColors[i, 2];
						Rectangle localRect = this.TrackerBounds[i];

						bool intersects = false;
						Rectangle intersectRect = new Rectangle(0, 0, 0, 0);
						Rectangle intersectOutRect = new Rectangle(0, 0, 0, 0);
						Rectangle rect = new Rectangle(
							localRect.X - 1, 
							localRect.Y - 1, 
							localRect.Width + 2, 
							localRect.Height + 2);

						Color averageColor = Color.White;
						Color averageColor2 = Color.White;
						Color averageColor3 = Color.White;

						// draw triviewtype1
			 				
						for(int j = 0; j < i; j++)
						{
							// Only earlier trackers are compared. When several overlap this one,
							// the last of them sets the overlap band and the blended colours used
							// below.
							if (this.TrackerBounds[i].IntersectsWith(this.TrackerBounds[j]))
							{
								intersects = true;
								intersectRect = new Rectangle(this.TrackerBounds[i].X, this.TrackerBounds[i].Y,
									this.TrackerBounds[i].Width, this.TrackerBounds[i].Height);
								intersectOutRect = new Rectangle(this.TrackerBounds[i].X - 1, this.TrackerBounds[i].Y - 1,
									this.TrackerBounds[i].Width + 1, this.TrackerBounds[i].Height + 1);
								intersectRect.Intersect(this.TrackerBounds[j]);
								averageColor = this.GetAverageColor(this.TrackerColors[i, 0], this.TrackerColors[j, 0]);
								averageColor2 = this.GetAverageColor(this.TrackerColors[i, 1], this.TrackerColors[j, 1]);
								averageColor3 = this.GetAverageColor(this.TrackerColors[i, 2], this.TrackerColors[j, 2]);
							}
						}

						BaseGlobals.FillRectangle(g, filler, localRect, false);
						if (intersects)
						{
							BaseGlobals.FillRectangle(g, averageColor, new Rectangle(localRect.X,intersectRect.Y, 
								localRect.Width, intersectRect.Height), false);
						}
						
						// Each later fill starts at the next separator and runs to the box's right
						// edge. With X 96 and width 106, the fills cover 96 to 202, 133 to 202 and
						// 167 to 202.
						localRect.Width = localRect.Width - (padding - localRect.X);
						localRect.X = padding;
						BaseGlobals.FillRectangle(g, filler2, localRect, false);
						
						if (intersects)
						{
							BaseGlobals.FillRectangle(g, averageColor2, new Rectangle(localRect.X,intersectRect.Y, 
								localRect.Width, intersectRect.Height), false);
						}
						
						localRect.Width = localRect.Width - (padding2 - localRect.X);
						localRect.X = padding2;
						BaseGlobals.FillRectangle(g, filler3, localRect, false);
						
						if (intersects)
						{
							BaseGlobals.FillRectangle(g, averageColor3, new Rectangle(localRect.X,intersectRect.Y, 
								localRect.Width, intersectRect.Height), false);
						}

						Color boldSepBorderColor = this.GetBorderColor(filler);

                        BaseGlobals.DrawRectangle(g, boldSepBorderColor, rect, false);   
						if (intersects)
						{
							BaseGlobals.DrawRectangle(g, Color.Black, intersectOutRect, false);   
						}
					
						// print 
						
						// draw outer border

						trackerHandled = true;

						int dir = 0;

						// A trailing '%' is swapped for two spaces, and a percent mark is drawn by
						// hand in that gap. dir records the column that gets it, and a later
						// column replaces an earlier one.
						if (data1.IndexOf('%') == (data1.Length - 1))
						{
							data1 = data1.Remove(data1.Length - 1, 1);
							data1 += "  ";
							dir = 1;
						}
						if (data2.IndexOf('%') == (data2.Length - 1))
						{
							data2 = data2.Remove(data2.Length - 1, 1);
							data2 += "  ";
							dir = 2;
						}
						if (data3.IndexOf('%') == (data3.Length - 1))
						{
							data3 = data3.Remove(data3.Length - 1, 1);
							data3 += "  ";
							dir = 3;
						}

						// Text is right-aligned 4 px inside each column's right edge, using the
						// width reported by MeasureTahoma7Bold.
						hrPadding = padding - 4 - data1.MeasureTahoma7Bold();
						padding3 = padding2 - 4 - data2.MeasureTahoma7Bold();
						padding4 = localRect.Right - 4 - data3.MeasureTahoma7Bold();
						Brush blackBrush = new SolidBrush(Color.Black);
						Pen blackPen = new Pen(Color.Black);
						// Text is vertically centred: 6 px above the box's middle row.
						int yPos = this.TrackerBounds[i].Y + this.TrackerBounds[i].Height/2 - 6;

						Color c1 = Color.Black;
						Color c2 = Color.Black;
						
						// Text turns white when the colour equals zone highlight entry 1 or 3, the
						// blue and the red, which are dark enough that black text would be hard to
						// read.
						if (TrackerColors[i, 0] == _zoneBorderHighlightColors[1] ||
							TrackerColors[i, 0] == _zoneBorderHighlightColors[3])
						{
							c1 = Color.White;
							c2 = Color.White;
						}
						
						BaseGlobals.DrawString(g, data1, font, c1, hrPadding, yPos, false);
					
						if (dir == 1)
						{
							// The percent mark is two 2×2 squares and a diagonal line, drawn just
							// left of the column's right separator.
							BaseGlobals.FillRectangle(g, c1, padding - 8, yPos + 2, 2, 2, false);
							BaseGlobals.FillRectangle(g, c1, padding - 5, yPos + 7, 2, 2, false);
							BaseGlobals.DrawLine(g, c2, padding - 8, yPos + 7, padding - 4, yPos + 3, false);
						}
						
						c1 = Color.Black;
						c2 = Color.Black;
						
						if (TrackerColors[i, 1] == _zoneBorderHighlightColors[1] ||
							TrackerColors[i, 0] == _zoneBorderHighlightColors[3])
						{
							c1 = Color.White;
							c2 = Color.White;
						}
				
						BaseGlobals.DrawString(g, data2, font, c1, padding3, yPos, false);

						if (dir == 2)
						{
							BaseGlobals.FillRectangle(g, c1, padding2 - 8, yPos + 2, 2, 2, false);
							BaseGlobals.FillRectangle(g, c1, padding2 - 5, yPos + 7, 2, 2, false);
							BaseGlobals.DrawLine(g, c2, padding2 - 8, yPos + 7, padding2 - 4, yPos + 3, false);
						}
						
						c1 = Color.Black;
						c2 = Color.Black;
						
						if (TrackerColors[i, 2] == _zoneBorderHighlightColors[1] ||
							TrackerColors[i, 0] == _zoneBorderHighlightColors[3])
						{
							c1 = Color.White;
							c2 = Color.White;
						}
				
						BaseGlobals.DrawString(g, data3, font, c1, padding4, yPos, false);

						if (dir == 3)
						{
							BaseGlobals.FillRectangle(g, c1, this.TrackerBounds[i].Right - 8, yPos + 2, 2, 2, false);
							BaseGlobals.FillRectangle(g, c1, this.TrackerBounds[i].Right - 5, yPos + 7, 2, 2, false);
							BaseGlobals.DrawLine(g, c2, this.TrackerBounds[i].Right - 8, yPos + 7, this.TrackerBounds[i].Right - 4, yPos + 3, false);
						}

						BaseGlobals.DrawLine(g, c2, padding, this.TrackerBounds[i].Y + 1, 
							padding, this.TrackerBounds[i].Y + this.TrackerBounds[i].Height - 2, false);
						BaseGlobals.DrawLine(g, c2, padding2, this.TrackerBounds[i].Y + 1, 
							padding2, this.TrackerBounds[i].Y + this.TrackerBounds[i].Height - 2, false);
					}
					else if (this._trackerData != null && this._trackerData.Length > i)
					{
						// single data view

						Color filler = this.TrackerColors[i, 0];
						Rectangle localRect = this.TrackerBounds[i];

						BaseGlobals.FillRectangle(g, filler, localRect, false);

						Color boldSepBorderColor = this.GetBorderColor(filler);

						Color averageColor = Color.White;
						Rectangle intersectRect = new Rectangle(0, 0, 0, 0);
						Rectangle intersectOutRect = new Rectangle(0, 0, 0, 0);
						
						for(int j = 0; j < i; j++)
						{
							if (this.TrackerBounds[i].IntersectsWith(this.TrackerBounds[j]))
							{
								intersectRect = new Rectangle(this.TrackerBounds[i].X, this.TrackerBounds[i].Y,
									this.TrackerBounds[i].Width, this.TrackerBounds[i].Height);
								intersectOutRect = new Rectangle(this.TrackerBounds[i].X - 1, this.TrackerBounds[i].Y - 1,
									this.TrackerBounds[i].Width + 1, this.TrackerBounds[i].Height + 1);
								intersectRect.Intersect(this.TrackerBounds[j]);
								averageColor = this.GetAverageColor(this.TrackerColors[i, 0], this.TrackerColors[j, 0]);
								BaseGlobals.FillRectangle(g, averageColor, intersectRect, false);
								BaseGlobals.DrawRectangle(g, Color.Black, intersectOutRect, false);
							}
						}
						
						// draw outer border

                        BaseGlobals.DrawRectangle(g, boldSepBorderColor,
                            new Rectangle(localRect.X, localRect.Y - 1, localRect.Width, localRect.Height + 2), false);

						trackerHandled = true;

						// print data normally
						string data = this._trackerData[i];
						// Centres the text. For example, with width 37 and text 17 px wide, xPos
						// is X − 1 + 10 = X + 9.
						if (data != null && data.Length > 0)
						{
							int localWidth = (int)g.MeasureString(data, font).Width;
							int xPos = this.TrackerBounds[i].X - 1 + (this.TrackerBounds[i].Width - localWidth)/2;
							Color localTextColor = Color.Black;
							if (TrackerColors[i, 0] == _zoneBorderHighlightColors[1] ||
								TrackerColors[i, 0] == _zoneBorderHighlightColors[3])
							{
								localTextColor = Color.White;
							}

							int yPos = this.TrackerBounds[i].Y + this.TrackerBounds[i].Height/2 - 6;
							BaseGlobals.DrawString(g, data, font, localTextColor, xPos, yPos, false);
						}
					}
				}
				
				if (!trackerHandled)
				{
					// Even without text, the box keeps its highlight colour, and overlaps with
					// earlier boxes are blended and outlined as in the other paths.
					Color filler = this.TrackerColors[i, 0];
					Rectangle localRect = this.TrackerBounds[i];
					BaseGlobals.FillRectangle(g, filler, localRect, false);

					Color sepBorderColor = this.GetBorderColor(filler);

					Color averageColor = Color.White;
					Rectangle intersectRect = new Rectangle(0, 0, 0, 0);
					Rectangle intersectOutRect = new Rectangle(0, 0, 0, 0);

					for(int j = 0; j < i; j++)
					{
						if (this.TrackerBounds[i].IntersectsWith(this.TrackerBounds[j]))
						{
							intersectRect = new Rectangle(this.TrackerBounds[i].X, this.TrackerBounds[i].Y,
								this.TrackerBounds[i].Width, this.TrackerBounds[i].Height);
							intersectOutRect = new Rectangle(this.TrackerBounds[i].X - 1, this.TrackerBounds[i].Y - 1,
								this.TrackerBounds[i].Width + 1, this.TrackerBounds[i].Height + 1);
							intersectRect.Intersect(this.TrackerBounds[j]);
							averageColor = this.GetAverageColor(this.TrackerColors[i, 0], this.TrackerColors[j, 0]);
							BaseGlobals.FillRectangle(g, averageColor, intersectRect, false);
							BaseGlobals.DrawRectangle(g, Color.Black, intersectOutRect, false);
						}
					}
						
					// draw outer border

                    BaseGlobals.DrawRectangle(g, sepBorderColor,
                        new Rectangle(localRect.X, localRect.Y - 1, localRect.Width, localRect.Height + 2), false);
				}
			}
		}
			
		private void SetupRoadway()
		{
			// The road area is 41 px wide, starting just inside the left edge, and runs from the
			// top to y 243.
			_roadwayRect = new Rectangle(_roadwayX + 2, 0, 41 , 243);

			// sensor y position
			if (_sensorDistance >= 0)
			{
				// The sensor line is set to 243 in every branch, so the distance has no effect on
				// it.
				if (_sensorDistance > 75)
				{
					_sensorY = 243;
				}
				else
				{
					_sensorY = 243;
				}
			}
			else
			{
				_sensorY = 243;
			}

			// Range limits lie 20 px (y 223) and 202 px (y 41) above the sensor line.
			_minRangeY = _sensorY - 20;
			_maxRangeY = _sensorY - 202;
			
			_zoneBounds = new Rectangle[4];
		
			if (_zonesArr != null)
			{
				for(int i = 0; i < _zonesArr.Length; i++)
				{
					if (_zonesArr[i] != null && _zonesArr[i].Enabled)
					{
						// The top edge is at the far bin + 1 and the bottom at the near bin. For
						// example, near 10, far 29 and _pixels 2 give y = 60, height = 20 and
						// height2 = 40, so the rectangle spans 183 to 223. Disabled or null zones
						// keep an empty rectangle.
						int y = (int)((_zonesArr[i].FarRange + 1) * _pixels);
						int height = (int)(_zonesArr[i].NearRange * _pixels);

						int height2 = y - height; 
						y = _sensorY - y;

						int x = _roadwayX + 5;
						int width = 41;
						if (_useWideRoadFormat)
						{
							width = 105;
						}
						_zoneBounds[i] = new Rectangle(x, y, width, height2);	
					}
				}
			}
		}

		private int GetZoneClicked(Point p)
		{
			// Scans the four slots in index order, so where rectangles overlap the lower index
			// wins. -1 means no hit.
			for(int i = 0; i < this._zoneBounds.Length; i++)
			{
				Rectangle localRect = this._zoneBounds[i].MultiAdjust(true, true, false);
				if (localRect.Contains(p))
				{
					return i;
				}

			}
			return -1;
		}
	
		public int BinsToFeet(int bins)
		{
			// One bin is 5 ft; for example, 12 bins give 60.
			return bins*5;
		}

		public float BinsToMeters(int bins)
		{
			// Rounds half away from zero to one decimal. For example, 12 bins is 60 ft × 0.3048 =
			// 18.288; ×10 + 0.5 = 183.38, truncated to 183, giving 18.3.
			float meters = (float)(bins * 5 * 0.3048);
            int ret = 0;

			if (meters < 0)
			{
				ret = (int)(meters * 10 - 0.5);
			}
			else
			{
				ret = (int)(meters * 10 + 0.5);
			}
            
			meters = ret/10F;
			return meters;
		}

		public int FeetToBins(int feet)
		{
			if (feet < 0)
			{
				// feet / 5 is integer division, so the result is already truncated before 0.5 is
				// added. For example, 12 ft gives 2, and −12 ft gives −2.
				return  (int)(feet/5 - 0.5);
			}

			return (int)(feet/5 + 0.5);
		}

		public int MetersToBins(float meters)
		{
			if (meters < 0)
			{
				// 1 m is taken as 3.2808399 ft. For example, 10 m is 32.81 ft, which is 6.56 bins;
				// + 0.5 = 7.06 truncates to 7.
				return  (int)(meters * 3.2808399 / 5 - 0.5);
			}

			return (int)(meters * 3.2808399 / 5 + 0.5);
		}

		public int MetersToFeet(float meters)
		{
			if (meters < 0)
			{
				// Rounds to the nearest foot, away from zero for halves. For example, 10 m gives
				// 32.81 + 0.5, truncated to 33.
				return  (int)(meters * 3.2808399 - 0.5);
			}
			return (int)(meters * 3.2808399 + 0.5);
		}

		public float FeetToMeters(float feet)
		{

			// Same one-decimal rounding as BinsToMeters. For example, 100 ft is 30.48 m, giving
			// 305 and then 30.5.
			float meters = (float)(feet * 0.3048);
            int ret = 0;

			if (meters < 0)
			{
				ret = (int)(meters * 10 - 0.5);
			}
			else
			{
				ret = (int)(meters * 10 + 0.5);
			}
            
			meters = ret/10F;
			return meters;
		}

		public int GetNearBins(int zone)
		{
			// These four return the zone chosen by ZoneNumber through CurrentZone; the zone
			// argument plays no part in the result.
			return this.CurrentZone.NearRange;
		}

		public int GetFarBins(int zone)
		{
			return this.CurrentZone.FarRange;
		}

		public int GetNearFeet(int zone)
		{
			return this.CurrentZone.NearRange * 5;
		}

		public int GetFarFeet(int zone)
		{
			return this.CurrentZone.FarRange * 5;
		}

		public float GetNearMeters(int zone)
		{
			// Repeats the BinsToMeters rounding inline. For example, near 12 gives 18.3.
			return (int)((float)(this.CurrentZone.NearRange * 5 * 0.3048) * 10 + 0.5)/10F;
		}

		public float GetFarMeters(int zone)
		{
			return (int)((float)(this.CurrentZone.FarRange * 5 * 0.3048) * 10 + 0.5)/10F;
		}

		public string GetNearFeetString(int zone, int pad)
		{
			// Pads with leading zeros to the requested width. For example, 60 with pad 4 gives
			// "0060".
			return this.GetNearFeet(zone).ToString().PadLeft(pad, '0');
		}
		
		public string GetFarFeetString(int zone, int pad)
		{
			return this.GetFarFeet(zone).ToString().PadLeft(pad, '0');
		}

		public string GetNearMetersString(int zone, int pad)
		{
			// The float's ToString follows the current culture's decimal separator, so 18.3 padded
			// to 5 is "018.3" in a culture that uses a period.
			return this.GetNearMeters(zone).ToString().PadLeft(pad, '0');
		}

		public string GetFarMetersString(int zone, int pad)
		{
			return this.GetFarMeters(zone).ToString().PadLeft(pad, '0');
		}

		private void DrawBeam(ref Graphics g)
		{
			// The beam icon follows the lane-centre offset. The wide road uses the full offset
			// from 48 px; the narrow road uses half of it (integer division) from 17 px. An offset
			// of 10 gives 58 or 22.
			int beamCenter = QUATEVODriver._sensorSetupInfo._distanceToLaneCenter;
			int padding = 17;
			if (_useWideRoadFormat)
			{
                padding = 48 + beamCenter;
			}
			else
			{
				beamCenter = ((beamCenter/2));

                padding += ((beamCenter));
			}

			// The icon is drawn 36 px above the sensor line.
			BaseGlobals.DrawIcon(g, this._beamIcon, 
				this._roadwayX + padding, this._sensorY - 36, false);
		}
		
		private void DrawSensor(ref Graphics g)
		{
			// The sensor uses the same offsets as the beam plus one pixel (18 and 49), so it sits
			// centred under the icon.
			int x = _roadwayX + 18;

			int beamCenter = QUATEVODriver._sensorSetupInfo._distanceToLaneCenter;
			if (_useWideRoadFormat)
			{
			    x = _roadwayX + 49 + beamCenter;
			}
			else
			{
				beamCenter = (beamCenter/2);
			
                x += beamCenter;
			}

			int y = _sensorY;
			int width = 17;
			int height = 5;	
			int distance = 0;
			string value = "";
			float data = 0;
			int localWidth = 0;

			Font localFont = new Font("Tahoma", 7, FontStyle.Bold);
		
			// black outline
			BaseGlobals.FillRectangle(g, Color.Black, x,y-1,width,height, false);
			
			// white bumper
			BaseGlobals.FillRectangle(g, Color.White, x+2,y,width-4,height-2, false);
			BaseGlobals.DrawLine(g, Color.White, x+1,y+1,x+width-2,y+1, false);
					
			// sensor distance
			if (_units == Units.metric)
			{
				// The distance is converted to bins and back, so the label shows the magnitude
				// rounded down to bins. For example, 63 ft gives 12 bins, printed as 60 in feet or
				// 18.3 in metres.
				distance = FeetToBins(_sensorDistance);
                if (distance < 0)
                {
					distance = 0 - distance;
                }
				data = BinsToMeters(distance);
				value = data.ToString();
			}
			else
			{	
				distance = FeetToBins(_sensorDistance);
				if (distance < 0)
				{
					distance = 0 - distance;
				}
				localWidth = BinsToFeet(distance);
				value = localWidth.ToString();
			}
					
			if (_showZoneDetail)
			{
				// The label sits right of the road by default. A distance within ±50 ft moves it
				// left of the road, and the lane-centre offset shifts it further.
				x = _roadwayX + 37;
				if (UseWideRoadFormat)
				{
					x = _roadwayX + 67;
				}

				if (_sensorDistance <= 50 && _sensorDistance >= -50)
				{
					x = _roadwayX - 4;
				}

                x += beamCenter;
				y = _sensorY - 3;
				SizeF size = g.MeasureString(value, localFont);
				// With a positive lane offset, the label is moved left by its own width plus 23 px
				// so that it stays clear of the sensor.
				if (beamCenter > 0)
				{
					x -= (int)size.Width + 23;
				}
				BaseGlobals.FillRectangle(g, Color.White, x, y, (int)size.Width + 3, (int)size.Height - 1, false);
				if (!this.FullFramework)
				{
					BaseGlobals.DrawString(g, value, localFont, Color.Black, x + 1, y, false);
				}
				else
				{
					BaseGlobals.DrawString(g, value, localFont, Color.Black, x, y, false);
				}
				_sensorRect = new Rectangle(x, y, 57, 11).MultiAdjust(true, true, false);
			}
		}

		private void DrawDataSelector(ref Graphics g)
		{
			if (!this.ShowDataSelector)
			{
				return;
			}

			// Button geometry is recomputed on each paint from the current type; the
			// CurrentTrackerDataType setter uses the same numbers for its interim rectangle.
			int x = _roadwayX - 9;
			if (_useWideRoadFormat)
			{
				x = _roadwayX + 22;
			}

			int y = _normalHeight - 17;
			int width = 70;
			int height = 14;

			// Multi and qcount need the 103 px button. Discovery range gets it only on the wide
			// road, because on the narrow road its caption is the short "Disc.".
			if (CurrentTrackerDataType == TrackerDataType.multi ||
				CurrentTrackerDataType == TrackerDataType.qcount)
			{
				x = _roadwayX - 26;

				if (_useWideRoadFormat)
				{
					x = _roadwayX + 6;
				}

				width = 103;
			}

			if (CurrentTrackerDataType == TrackerDataType.discoveryrange)
			{
				if (_useWideRoadFormat)
				{
					x = _roadwayX + 6;
					width = 103;
				}
			}

			_dataSelectorRect = new Rectangle(x, y, width, height);
			
			// When pressed, the face shifts 1 px down and right onto its own shadow, which draws
			// the button as pushed in.
			if (_dataSelectorPressed)
			{
				x++;
				y++;
			}
			
			Font font = new Font("Tahoma", 7, FontStyle.Bold);

			// The black shadow is offset 1 px, the pale-yellow face is drawn over it, and a grey
			// outline surrounds the face.
			BaseGlobals.FillRectangle(g, Color.Black, x + 1, y + 1, width + 1, height + 1, false);
			BaseGlobals.FillRectangle(g, Color.FromArgb(255, 255, 128), x, y, width, height, false);
			BaseGlobals.DrawRectangle(g, Color.FromArgb(128, 128, 128), x, y, width + 1, height + 1, false);

			string caption = this.DataSelectorCaption; 
			if (caption.Length > 0)
			{
				// Centres the caption on the unshifted rectangle. For example, a 103 px button
				// with a 60 px caption starts it 21 px in, shifted once more when pressed and
				// again on Windows CE.
				width = (int)g.MeasureString(caption, font).Width;
				x = _dataSelectorRect.X + (_dataSelectorRect.Width - width) / 2;
				y = _dataSelectorRect.Y + 2;

				if (_dataSelectorPressed)
				{
					x++;
					y++;
				}

				if (!this.FullFramework)
				{
					x++;
				}

				BaseGlobals.DrawString(g, caption, font, Color.Black, x, y, false);
			}
		}
		
		private void DrawStopbar(ref Graphics g)
		{
			Font font = new Font("Tahoma", 7, FontStyle.Bold);
			Color localWhite = Color.White;
			Color localBlackBorder = Color.Black;

			Color localBarColor = Color.Black;

			// The bar spans 50 px on the narrow road and 114 px on the wide road.
			int barWidth = 50;

			if (_useWideRoadFormat)
			{
				barWidth = 114;
			}

			// Above 75 ft, the bar moves 2 px per 5 ft from the sensor: up when the beam points
			// down, down otherwise. At most 75 ft, the bar is drawn directly at _stopbarY.
			if (_sensorDistance >= 0)
			{
				if (_sensorDistance > 75)
				{
					if (QUATEVODriver._sensorSetupInfo._beamDirection == 
						SensorSetupInfo.BeamDirection.down)
					{
						// The offset is distance / 2.5. For example, 100 ft with the beam down
						// puts the bar at 243 − 40 = 203, and 700 ft at −37.
						this._stopbarRect = new Rectangle(_roadwayX + 6, 
							_sensorY - (int)((_sensorDistance/2.5F)), barWidth - 9, 22);
					}
					else
					{
						this._stopbarRect = new Rectangle(_roadwayX + 6, 
							_sensorY + (int)((_sensorDistance/2.5F)), barWidth - 9, 22);
					}
						
					// Positions past y 273 or above y 20 fall outside the drawing area. In those
					// cases only a "Stop bar" label and an arrow pointing off the edge are drawn.
					if (this._stopbarRect.Y > 273)
					{
						// below beam
						BaseGlobals.DrawString(g, QUATEVOStrings.STR("Stop bar"), font, localWhite, _roadwayX + 6, 253, false);
						BaseGlobals.FillPolygon(g, localWhite, new Point[] {
																	   new Point(_roadwayX + 27, _sensorY + 31),
																	   new Point(_roadwayX + 22, _sensorY + 25),
																	   new Point(_roadwayX + 26, _sensorY + 25),
																	   new Point(_roadwayX + 26, _sensorY + 22),
																	   new Point(_roadwayX + 29, _sensorY + 22),
																	   new Point(_roadwayX + 29, _sensorY + 25),
																	   new Point(_roadwayX + 33, _sensorY + 25),
																	   new Point(_roadwayX + 27, _sensorY + 31)
																   }, false);
					}
					else if (this._stopbarRect.Y < 20)
					{
						//above sensor
						BaseGlobals.DrawString(g, QUATEVOStrings.STR("Stop bar"), font, localWhite, _roadwayX + 6, _sensorY - 216, false);
						BaseGlobals.FillPolygon(g, localWhite, new Point[] {
																	   new Point(_roadwayX + 27, _sensorY - 226),
																	   new Point(_roadwayX + 22, _sensorY - 220),
																	   new Point(_roadwayX + 26, _sensorY - 220),
																	   new Point(_roadwayX + 26, _sensorY - 217),
																	   new Point(_roadwayX + 29, _sensorY - 217),
																	   new Point(_roadwayX + 29, _sensorY - 220),
																	   new Point(_roadwayX + 33, _sensorY - 220),
																	   new Point(_roadwayX + 27, _sensorY - 226)
																   }, false);
					}
					else
					{
                        BaseGlobals.DrawRectangle(g, localBarColor, this._roadwayX, this._stopbarRect.Y-1, barWidth+2, 5, false);
						BaseGlobals.FillRectangle(g, localWhite, this._roadwayX+1,this._stopbarRect.Y, barWidth, 3, false);
					}
					
					// _stopbarY uses integer bins × 2, so 63 ft becomes 12 × 2 = 24 px from the
					// sensor.
					if (QUATEVODriver._sensorSetupInfo._beamDirection == 
						SensorSetupInfo.BeamDirection.down)
					{
						this._stopbarY = 243 - ((_sensorDistance/5)*2);
					}
					else
					{
						this._stopbarY = 243 + ((_sensorDistance/5)*2);
					}
				}
				else
				{
					if (QUATEVODriver._sensorSetupInfo._beamDirection == 
						SensorSetupInfo.BeamDirection.down)
					{
						this._stopbarY = 243 - ((_sensorDistance/5)*2);
					}
					else
					{
						this._stopbarY = 243 + ((_sensorDistance/5)*2);
					}
					BaseGlobals.DrawRectangle(g, localBarColor, this._roadwayX, this._stopbarY-1, barWidth+2, 5, false);
					BaseGlobals.FillRectangle(g, localWhite, this._roadwayX+1,this._stopbarY, barWidth, 3, false);
				}
			}
			else
			{
				if (_sensorDistance < -585)
				{
					// Below −585 ft, the stop bar is always shown as a label and an upward arrow
					// at the top, whatever the beam direction. The wide road moves both toward the
					// road's left edge.
					this._stopbarRect = new Rectangle(_roadwayX + 6, _sensorY - 226, 41, 22);
					if (UseWideRoadFormat)
					{
						BaseGlobals.DrawString(g, QUATEVOStrings.STR("Stop bar"), font, localWhite, _roadwayX + 6, _sensorY - 219, false);
						BaseGlobals.FillPolygon(g, localWhite, new Point[] {
																		new Point(_roadwayX + 14, _sensorY - 228),
																		new Point(_roadwayX + 9, _sensorY - 222),
																		new Point(_roadwayX + 13, _sensorY - 222),
																		new Point(_roadwayX + 13, _sensorY - 219),
																		new Point(_roadwayX + 16, _sensorY - 219),
																		new Point(_roadwayX + 16, _sensorY - 222),
																		new Point(_roadwayX + 20, _sensorY - 222),
																		new Point(_roadwayX + 14, _sensorY - 228)
																	}, false);
					}
					else
					{
						BaseGlobals.DrawString(g, QUATEVOStrings.STR("Stop bar"), font, localWhite, _roadwayX + 6, _sensorY - 215, false);
						BaseGlobals.FillPolygon(g, localWhite, new Point[] {
																		new Point(_roadwayX + 25, _sensorY - 230 + 6),
																		new Point(_roadwayX + 20, _sensorY - 224 + 6),
																		new Point(_roadwayX + 24, _sensorY - 224 + 6),
																		new Point(_roadwayX + 24, _sensorY - 221 + 6),
																		new Point(_roadwayX + 27, _sensorY - 221 + 6),
																		new Point(_roadwayX + 27, _sensorY - 224 + 6),
																		new Point(_roadwayX + 31, _sensorY - 224 + 6),
																		new Point(_roadwayX + 25, _sensorY - 230 + 6)
																	}, false);
					}
				}
				else
				{
					if (QUATEVODriver._sensorSetupInfo._beamDirection == 
						SensorSetupInfo.BeamDirection.down)
					{
						// The distance is negative here, so with the beam down the bar moves below
						// the sensor. For example, −100 ft at _pixels 2 gives 243 + 40 = 283,
						// which triggers the arrow below. With the beam up, it gives 203.
						this._stopbarY = 243 - (int)((_sensorDistance/5)*_pixels);
					}
					else
					{
						this._stopbarY = 243 + (int)((_sensorDistance/5)*_pixels);
					}

					if (this._stopbarY > 273)
					{
						// below beam
						BaseGlobals.DrawString(g, QUATEVOStrings.STR("Stop bar"), font, localWhite, _roadwayX + 6, 253, false);
						BaseGlobals.FillPolygon(g, localWhite, new Point[] {
																	   new Point(_roadwayX + 27, _sensorY + 31),
																	   new Point(_roadwayX + 22, _sensorY + 25),
																	   new Point(_roadwayX + 26, _sensorY + 25),
																	   new Point(_roadwayX + 26, _sensorY + 22),
																	   new Point(_roadwayX + 29, _sensorY + 22),
																	   new Point(_roadwayX + 29, _sensorY + 25),
																	   new Point(_roadwayX + 33, _sensorY + 25),
																	   new Point(_roadwayX + 27, _sensorY + 31)
																   }, false);

					}
					else
					{	
						BaseGlobals.DrawRectangle(g, localBarColor, this._roadwayX, this._stopbarY -1, barWidth+2, 5, false);
						BaseGlobals.FillRectangle(g, localWhite, this._roadwayX+1,this._stopbarY, barWidth, 3, false);
					}
				}
			}

			font.Dispose();
		}
		
		private void UpdateSelZone()
		{
			this._oldLocation = this._newLocation;
			// Records the selected zone grown by 42 px on each side and 24 px above and below. The
			// whole control is then invalidated, and Update paints it before the method returns.
			this._newLocation = new Rectangle(this._zoneBounds[this.ZoneNumber].X - 42,
				this._zoneBounds[this.ZoneNumber].Y - 24,
				this._zoneBounds[this.ZoneNumber].Width + 84,
				this._zoneBounds[this.ZoneNumber].Height + 48).MultiAdjust(true, true, false);

			this.Invalidate();
			this.Update();

			return;
		}
		
		private void DrawSelZoneRect(ref Graphics g)
		{			

			Font font = new Font("Tahoma", 7, FontStyle.Bold);
			Color localBlack = Color.Black;
			Color localLight = Color.FromArgb(98, 255, 255);
			if (this._zoneBounds != null)
			{
				int selZone = this.ZoneNumber;
				string caption = QUATEVOStrings.STR("Zone") + (selZone + 1).ToString();
				int x = _zoneBounds[selZone].X + 5;
				if (_useWideRoadFormat)
				{
					x = _zoneBounds[selZone].X + 35;
				}
				int y = _zoneBounds[selZone].Y + _zoneBounds[selZone].Height/2 - 5;

				BaseGlobals.DrawRectangle(g, localBlack, 
					_zoneBounds[selZone].X + 1, _zoneBounds[selZone].Y + 1, 
					_zoneBounds[selZone].Width, _zoneBounds[selZone].Height, false);
				BaseGlobals.DrawRectangle(g, localLight, _zoneBounds[selZone], false);
				
				
				int padding = 0;

				// detect too small zones and draw pointer
				if (_zoneBounds[selZone].Height < 12)
				{
					x = _zoneBounds[selZone].X - 6; 
					y = _zoneBounds[selZone].Y + _zoneBounds[selZone].Height/2 - 15;					
					SizeF size = g.MeasureString(caption, font);

					BaseGlobals.FillRectangle(g, localBlack, 
						new Rectangle(x, y, (int)size.Width, (int)size.Height), false);

					padding = _zoneBounds[selZone].X + _zoneBounds[selZone].Width/2;
					int padding2 = _zoneBounds[selZone].Y + _zoneBounds[selZone].Height/2;
									
					BaseGlobals.DrawLine(g, localLight, padding, 
						padding2, padding + 10, padding2 - 10, false);
					BaseGlobals.DrawLine(g, localBlack, padding + 1, 
						padding2, padding + 11, padding2 - 10, false);						
					BaseGlobals.DrawLine(g, localLight, padding + 10, 
						padding2 - 10, padding + 24, padding2 - 10, false);
					BaseGlobals.DrawLine(g, localBlack, padding + 11, 
						padding2 - 9, padding + 24, padding2 - 9, false);
					BaseGlobals.DrawLine(g, localLight, padding, padding2, padding, padding2 - 3, false);

					BaseGlobals.DrawLine(g, localLight, padding, padding2, padding + 3, padding2, false);
					BaseGlobals.DrawLine(g, localBlack, padding + 1, padding2 + 1, padding + 3, padding2 + 1, false);						
				}

				padding = 0;
				if (!this.FullFramework)
				{
					padding += 1;
				}

				BaseGlobals.DrawString(g, caption, font, localBlack, x + 1 + padding, y + 1, false);
				BaseGlobals.DrawString(g, caption, font, localLight, x + padding, y, false);
			}

			font.Dispose();
		}

		// new semaphore within each zone
		private void DrawZoneRect(ref Graphics g, int i)
		{	
			// Draws a zone at its index's colours. The caption is drawn only for the selected zone
			// while its detail is open.
			Font font = new Font("Tahoma", 7, FontStyle.Bold);
			Color localColor = _zoneBorderColors[i];
			Color localBorder = _zoneBorderColors[i];
			Color localWhite = Color.White;

			Color localFill = ZoneFillColors[i];
			
			// Highlighted zones swap in the per-zone highlight border and fill.
			if (ZonesHighlighted[i])
			{
				localBorder = this.ZoneBorderHighlightColors[i];
				localFill = this.ZoneFillHighlightColors[i];
			}
			
			int y = this._zoneBounds[i].Y + this._zoneBounds[i].Height / 2 - 5;
			int x = this._zoneBounds[i].X + 4;
			if (_useWideRoadFormat)
			{
				x = _zoneBounds[i].X + 35;
			}

			string caption = QUATEVOStrings.STR("Zone") + (i + 1).ToString();

			// Zones that do not cross the road area are skipped; that includes empty slots and
			// zones above the top or below the sensor line.
			if (this._zoneBounds[i].IntersectsWith(this._roadwayRect))
			{
                Color localFillColor = Color.Black;

				// The highlighted look is a black rectangle offset 2 px as a shadow plus two
				// nested borders, giving a 2 px coloured outline.
				if (ZonesHighlighted[i])
				{
					BaseGlobals.DrawRectangle(g, localFillColor, 
						this._zoneBounds[i].X + 2, this._zoneBounds[i].Y + 2, 
						this._zoneBounds[i].Width - 3, this._zoneBounds[i].Height, false);
					BaseGlobals.DrawRectangle(g, localBorder, 
						this._zoneBounds[i].X, this._zoneBounds[i].Y, 
						this._zoneBounds[i].Width + 1, this._zoneBounds[i].Height + 1, false);
					BaseGlobals.DrawRectangle(g, localBorder, this._zoneBounds[i].X + 1, 
						this._zoneBounds[i].Y + 1, this._zoneBounds[i].Width - 1, this._zoneBounds[i].Height - 1, false);
				}
				else
				{
					BaseGlobals.DrawRectangle(g, localBorder, this._zoneBounds[i], false);
				}
				
				// The caption is drawn twice, first in black 1 px down and right and then in
				// white, which gives it a bevelled look.
				if (i == this.ZoneNumber && this._showZoneDetail)
				{
					// draw text bevelled
					
					// detect too small zones and draw pointer
					if (this._zoneBounds[i].Height < 12)
					{
						// A zone under 12 px tall cannot hold its caption. The caption is instead
						// placed in a black box beside the zone, with a leader line back to it,
						// and the method returns once it is drawn.
						x = this._zoneBounds[i].X - (this._zoneBounds[i].Width + 5); 
						y = this._zoneBounds[i].Y + this._zoneBounds[i].Height/2 - 15;

						if (_useWideRoadFormat)
						{
							x = _zoneBounds[i].X - 6;
						}
						
						localBorder = Color.White;
						SizeF size = g.MeasureString(caption, font);

						BaseGlobals.FillRectangle(g, localFillColor, 
							new Rectangle(x, y, (int)size.Width, (int)size.Height - 1), false);
						int padding = this._zoneBounds[i].X + 28;
						int padding2 = y + 6;
										
						BaseGlobals.DrawLine(g, localBorder, padding, padding2, padding + 12, padding2, false);
						
						BaseGlobals.DrawLine(g, localFillColor, padding, padding2 + 1, padding + 12, padding2 + 1, false);
					
						BaseGlobals.DrawLine(g, localBorder, padding + 12, padding2, padding + 21, padding2 + 9, false);
						
						BaseGlobals.DrawLine(g, localFillColor, padding + 12, padding2 + 1, padding + 20, padding2 + 9, false);						
						
						BaseGlobals.DrawLine(g, localBorder, padding + 21, padding2 + 9, padding + 18, padding2 + 9, false);
						
						BaseGlobals.DrawLine(g, localBorder, padding + 21, padding2 + 9, padding + 21, padding2 + 6, false);
					
						BaseGlobals.DrawLine(g, localFillColor, padding + 21, padding2 + 10, padding + 18, padding2 + 10, false);
						
						BaseGlobals.DrawLine(g, localFillColor, padding + 22, padding2 + 10, padding + 22, padding2 + 6, false);
						
						padding = 0;
						if (!this.FullFramework)
						{
							padding += 1;
						}
						BaseGlobals.DrawString(g, caption, new Font("Tahoma", 7, FontStyle.Bold), 
							Color.Black, x + 1 + padding, y + 1, false);
						BaseGlobals.DrawString(g, caption, new Font("Tahoma", 7, FontStyle.Bold), 
							localWhite, x + padding, y, false);
						return;
					}
					
					// Windows CE shifts the caption one more pixel to the right.
					int captionPadding = 0;
					if (!this.FullFramework)
					{
						captionPadding += 1;
					}
					BaseGlobals.DrawString(g, caption, new Font("Tahoma", 7, FontStyle.Bold), 
						Color.Black, x + 1 + captionPadding, y + 1, false);
					BaseGlobals.DrawString(g, caption, new Font("Tahoma", 7, FontStyle.Bold), 
						Color.White, x + captionPadding, y, false);
				}
			}
		}
		
		private bool IsFullRange(Zone zone)
		{
			int range = 550;
			if (QUATEVODriver._sensorEdition == "Extended")
			{
				range = 850;
			}

			if (zone.FarRange - zone.NearRange >= range)
			{
				return true;
			}

			return false;
		}

		private bool IntersectsActiveZones(Rectangle rect, int index)
		{
			for(int i = 0; i < this._zoneBounds.Length; i++)
			{
				if (i == index)
				{
					continue;
				}

				if (rect.IntersectsWith(this._zoneBounds[i]) && 
					this._zoneBounds[i].IntersectsWith(this._roadwayRect))
				{
					return true;
				}
			}
			return false;
		}

		private bool ExceedsAllowableRangeLimits(Rectangle rect, int index)
		{
			if (rect.Bottom > this._minRangeY + 1 || rect.Top < this._maxRangeY - 1)
			{
				return true; 
			}

			if (rect.Bottom - 2 <= rect.Top)
			{
				return true;
			}
			return false;
		}

		public Tracker[] UpdateTrackers(Tracker[] newTrackers)
		{
			// Returns the trackers the list reports as lost, or on first use the list's initial
			// trackers. The old boxes are invalidated before any change and the new ones after, so
			// both old and new positions repaint.
			Tracker[] lostTrackers = null;

			Rectangle localRect = new Rectangle(0, 0, 0, 0);
			// INVALIDATE
			if (this.TrackerBounds != null)
			{
				// Grows each box by 2 px on every side to cover its border and overlap outline.
				for(int i = 0; i < this.TrackerBounds.Length; i++)
				{
					localRect.X = this.TrackerBounds[i].X - 2;
					localRect.Y = this.TrackerBounds[i].Y - 2;
					localRect.Width = this.TrackerBounds[i].Width + 4;
					localRect.Height = this.TrackerBounds[i].Height + 4;
					Invalidate(localRect.MultiAdjust(true, true, false));
				}
			}
			
			// check for valid array
			if (newTrackers == null || newTrackers.Length == 0)
			{
				// An empty or null array changes nothing beyond the invalidation above and returns
				// null.
				return null;
			}

			// check for instantiated tracker list
			if (_trackerList == null)
			{
				// The first list takes the current data type and the three column types, so any
				// choices made before trackers arrived carry over. Refresh then repaints at once.
				_trackerList = new TrackerList(newTrackers);
				_trackerList.CurrentDataType = _currentTrackerDataType;
				lostTrackers = _trackerList.Trackers;
				_trackerList.MultiDataType1 = _triViewType1;
				_trackerList.MultiDataType2 = _triViewType2;
				_trackerList.MultiDataType3 = _triViewType3;
				Refresh();
			}
			else
			{
				lostTrackers = _trackerList.UpdateTrackers(newTrackers);
			}
			
			// update - all received trackers are updated
			if (newTrackers != null && newTrackers.Length > 0)
			{
				// Only active, established trackers moving in the correct direction are applied.
				// ID −1 adds a new tracker; any other ID updates the matching one.
				for(int i = 0; i < newTrackers.Length; i++)
				{
					Tracker localTracker = newTrackers[i];
					if (localTracker != null &&
						localTracker.Active && 
						localTracker.CorrectDirection)
					{
						if (localTracker.Established)
						{
							if (localTracker.ID == -1)
							{
                                _trackerList.AddTracker(localTracker);
							}
							else
							{
								_trackerList.UpdateTracker(localTracker);
							}
						}
					}
				}
			}
			
			// INVALIDATE
			if (this.TrackerBounds != null)
			{
				for(int i = 0; i < this.TrackerBounds.Length; i++)
				{
					localRect.X = this.TrackerBounds[i].X - 2;
					localRect.Y = this.TrackerBounds[i].Y - 2;
					localRect.Width = this.TrackerBounds[i].Width + 4;
					localRect.Height = this.TrackerBounds[i].Height + 4;
					Invalidate(localRect.MultiAdjust(true, true, false));
				}
			}

			return lostTrackers;
		}

		private string GetTrackerDataTypeCaption(TrackerDataType type, bool multi)
		{
			// Types without a case, such as none and multi, keep the "(blank)" caption that
			// DataSelectorCaption turns into dashes.
			string caption = QUATEVOStrings.STR("(blank)");
			
			switch(type)
			{
				case TrackerDataType.eta:
					if (multi)
					{
						caption = QUATEVOStrings.STR("ETA");
					}
					else
					{
						caption = QUATEVOStrings.STR("ETA (s)");
					}
					break;
				case TrackerDataType.speed:
					if (multi)
					{
						caption = QUATEVOStrings.STR("Speed");
					}
					else
					{
						// Reads the driver's metric flag at call time rather than _units.
						if (QUATEVODriver.MetricUnits)
						{
							caption = QUATEVOStrings.STR("Speed (kph)");
						}
						else
						{
							caption = QUATEVOStrings.STR("Speed (mph)");
						}
					}
					break;
				case TrackerDataType.range:
					if (multi)
					{
						caption = QUATEVOStrings.STR("Range");
					}
					else
					{
						if (QUATEVODriver.MetricUnits)
						{
							caption = QUATEVOStrings.STR("Range (m)");
						}
						else
						{
							caption = QUATEVOStrings.STR("Range (ft)");
						}
					}
					break;
				case TrackerDataType.id:
					caption = QUATEVOStrings.STR("ID");
					break;
				case TrackerDataType.disabled:
					caption = QUATEVOStrings.STR("(disabled)");
					break;
				case TrackerDataType.qcount:
					if (multi)
					{
						caption = QUATEVOStrings.STR("Count");
					}
					else
					{
						caption = QUATEVOStrings.STR("Qualified Count");
					}
					break;
				case TrackerDataType.discoveryrange:
					// Only the wide single view uses the long caption; the narrow road's 70 px
					// button gets "Disc.".
					if (multi || !this._useWideRoadFormat)
					{
						caption = QUATEVOStrings.STR("Disc.");
					}
					else
					{
						caption = QUATEVOStrings.STR("Discovery Range");
					}
					break;
				case TrackerDataType.priority:
					if (multi)
					{
						caption = QUATEVOStrings.STR("Level");
					}
					else
					{
						caption = QUATEVOStrings.STR("Priority Level");
					}
					break;
			}
			return caption;
		}

		private void MouseDownTimerTick(object sender, EventArgs e)
		{
			// Draws the ring for the new tick. Tick 4 matches no case in DrawRings, so it draws
			// only a tiny red mark, which the invalidation below erases.
			this._timerTicks++;
			DrawRings(this._mouseDownX - 6.MultiAdjust(true, true), 
				this._mouseDownY - 6.MultiAdjust(true, true));
			
			if (_timerTicks > 3)
			{
				// After the third ring, the count is set to −2 and the 40×40 area around the press
				// is invalidated so the rings disappear.
				_timerTicks = -2;
				Invalidate(new Rectangle(this._mouseDownX - 20.MultiAdjust(true, true), 
					this._mouseDownY - 20.MultiAdjust(true, true), 
					40.MultiAdjust(true, true), 
					40.MultiAdjust(true, true)));
			}

			// A negative count means the hold lasted long enough. The timer stops, and
			// _skipMouseUp keeps the coming release from stepping the type.
			if (this._timerTicks < 0)
			{
				this._timerTicks = 0;
				// menu layout...
				this._skipMouseUp = true;
				// Multi opens the column editor with the list's column types, or with the cached
				// ones before any list exists. Any other type opens the data menu.
				this._mouseDownTimer.Enabled = false;

				if (CurrentTrackerDataType == TrackerDataType.multi)
				{
					if (this.OpenTriViewEditor != null)
					{
                        if (this._trackerList != null)
                        {
						    this.OpenTriViewEditor(this._trackerList.MultiDataType1,
							        this._trackerList.MultiDataType2,
							        this._trackerList.MultiDataType3);
                        }
                        else
                        {
                            this.OpenTriViewEditor(this.TriViewType1,
                                this.TriViewType2,
                                this.TriViewType3);
                        }
					}
				}
				else
				{
					if (this.OpenDataSelectorMenu != null)
					{
						this.OpenDataSelectorMenu(TrackerDataType.none, 
							TrackerDataType.none,
							TrackerDataType.none);
					}
				}
			}
			else
			{
				this._skipMouseUp = false;
			}

			return;

		}

		private void DrawRings(int x, int y)
		{
			// Divides the adjusted press point by ZoomFactor × DpiFactor before drawing on a
			// Graphics created for the control.
			x = (int)(x/(BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor));
			y = (int)(y/(BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor));
			Graphics g = this.CreateGraphics();
			int width = 0; 
			int height = 1;
			Color localBorder = Color.Red;
						
			// Tick 1 draws a red 14×12 outline, tick 2 a white 16×14 outline moved 1 px up and
			// left, and tick 3 a red 18×16 outline moved 2 px, so the rings grow around the press.
			switch(_timerTicks)
			{
				case 1:
					width = 13;
					height = 11;
					break;
				case 2:
					x -= 1;
					y -= 1;
					width = 15;
					height = 13;
					localBorder = Color.White;
					break;
				case 3:
					x -= 2;
					y -= 2;
					width = 17;
					height = 15;
					break;
			}

			BaseGlobals.DrawRectangle(g, localBorder, x, y, width + 1, height + 1, false);
			g.Dispose();
		}

		private void ResizeRoadway()
		{
			// The wide road is 116 px wide centred 58 px left of the middle; the narrow road is 53
			// px at 26 px left. For example, an unscaled width of 234 gives 59 or 91.
			if (_useWideRoadFormat)
			{
				_roadwayX = _normalWidth/2 - 58;
				_roadwayWidth = 116;
			}
			else
			{
				_roadwayX = _normalWidth/2 - 26;
				_roadwayWidth = 53;
			}
			SetupRoadway();		
			this.Refresh();
		}

		public void SetTriViewData(
            TrackerDataType type1,
			TrackerDataType type2, 
            TrackerDataType type3)
		{	
			// Each setter applies the priority and discovery filters and pushes the value into the
			// list if one exists. Refresh then repaints at once.
			this.TriViewType1 = type1;
			this.TriViewType2 = type2;
			this.TriViewType3 = type3;

			this.Refresh();
		}

		public string[] GetTrackerData(bool triView, int view)
		{
			if (_trackerList != null)
			{
				// Returns the list's single-view strings unless triView asks for column 1, 2 or 3.
				// Without a list it returns null.
				string[] data = _trackerList.CurrentData;
				if (triView)
				{
					switch(view)
					{
						case 1:
							data = _trackerList.CurrentMultiData1;
							break;
						case 2:
							data = _trackerList.CurrentMultiData2;
							break;
						case 3:
							data = _trackerList.CurrentMultiData3;
							break;
					}
				}

				return data;
			}
			
			return null;
		}

		public string[] GetQualifiedCountTrackerData()
		{
			// An empty string stands in for each null tracker slot, so the result has the same
			// length as the list's tracker array.
			Tracker[] trackers = this._trackerList.Trackers;
			string[] qData = new string[trackers.Length];
			for(int i = 0; i < trackers.Length; i++)
			{
				qData[i] = "";
				if (trackers[i] != null)
				{
					qData[i] = trackers[i].QualifiedCountString;
				}
			}

			return qData;
		}

		public Color[] GetTrackerColors(TrackerHLMode mode)
		{
			// Returns one colour per tri-view column; single views use entry 0. The default is
			// light grey on the wide road and cyan on the narrow one.
			Color greenHL = Color.FromArgb(210, 210, 210);
			if (!this._useWideRoadFormat)
			{
				greenHL = Color.Cyan;
			}

			// Cyan marks columns whose type matches the highlight mode, and the four fixed colours
			// mark violations.
			Color localEtaCountColor = Color.Cyan;
			Color violationColor = Color.FromArgb(0, 255, 64);
			Color etaViolationColor = Color.FromArgb(34, 145, 255);
			Color speedViolationColor = Color.FromArgb(255, 255, 0);
			Color wwColor = Color.FromArgb(255, 51, 51);

			Color tempColor1 = greenHL;
			Color tempColor2 = greenHL;
			Color tempColor3 = greenHL;

			// Violation and wrong-way modes colour all three columns, whatever the displayed
			// types.
			if (mode == TrackerHLMode.qualifyViolation)
			{
				Color tempViolationColor = violationColor;
				tempColor3 = tempViolationColor;
				tempColor2 = tempViolationColor;
				tempColor1 = tempViolationColor;
			}
			else if (mode == TrackerHLMode.etaViolation)
			{
				Color tempViolationColor = etaViolationColor;
				tempColor3 = tempViolationColor;
				tempColor2 = tempViolationColor;
				tempColor1 = tempViolationColor;
			}
			else if (mode == TrackerHLMode.speedViolation)
			{
				Color tempViolationColor = speedViolationColor;
				tempColor3 = tempViolationColor;
				tempColor2 = tempViolationColor;
				tempColor1 = tempViolationColor;
			}
			else if (mode == TrackerHLMode.wrongWayDown)
			{
				Color tempViolationColor = wwColor;
				tempColor3 = tempViolationColor;
				tempColor2 = tempViolationColor;
				tempColor1 = tempViolationColor;
			}
			else if (mode == TrackerHLMode.tp10 ||
				mode == TrackerHLMode.tp10Down ||
				mode == TrackerHLMode.tp10Up ||
				mode == TrackerHLMode.tp10till4)
			{
				// For the tp10 modes, cyan covers the whole box when eta or none is shown. In
				// multi, only the matching columns are coloured.
				if (this.CurrentTrackerDataType == TrackerDataType.eta ||
					this.CurrentTrackerDataType == TrackerDataType.none)
				{
					Color tempWWColor = localEtaCountColor;
					tempColor3 = tempWWColor;	
					tempColor2 = tempWWColor;
					tempColor1 = tempWWColor;
				}

				if (this.CurrentTrackerDataType == TrackerDataType.multi)
				{
					// Each else-if chain colours only the first column holding that type. Separate
					// chains can still colour different columns: in a tpV mode with columns eta,
					// speed and range, the first two turn cyan.
					if (this._triViewType1 == TrackerDataType.none)
					{
						tempColor1 = localEtaCountColor;
					}
					else if (this._triViewType2 == TrackerDataType.none)
					{
						tempColor2 = localEtaCountColor;
					}
					else if (this._triViewType3 == TrackerDataType.none)
					{
						tempColor3 = localEtaCountColor;
					}

					if (this._triViewType1 == TrackerDataType.eta)
					{
						tempColor1 = localEtaCountColor;
					}
					else if (this._triViewType2 == TrackerDataType.eta)
					{
						tempColor2 = localEtaCountColor;
					}
					else if (this._triViewType3 == TrackerDataType.eta)
					{
						tempColor3 = localEtaCountColor;
					}
				}
			}
			else if (mode == TrackerHLMode.tpV ||
				mode == TrackerHLMode.tpVDown ||
				mode == TrackerHLMode.tpVUp ||
				mode == TrackerHLMode.tpVtill4)
			{
				if (this.CurrentTrackerDataType == TrackerDataType.eta ||
					this.CurrentTrackerDataType == TrackerDataType.none ||
					this.CurrentTrackerDataType == TrackerDataType.speed)
				{
					Color tempWWColor = localEtaCountColor;
					tempColor3 = tempWWColor;	
					tempColor2 = tempWWColor;
					tempColor1 = tempWWColor;
				}

				if (this.CurrentTrackerDataType == TrackerDataType.multi)
				{
					if (this._triViewType1 == TrackerDataType.none)
					{
						tempColor1 = localEtaCountColor;
					}
					else if (this._triViewType2 == TrackerDataType.none)
					{
						tempColor2 = localEtaCountColor;
					}
					else if (this._triViewType3 == TrackerDataType.none)
					{
						tempColor3 = localEtaCountColor;
					}

					if (this._triViewType1 == TrackerDataType.eta)
					{
						tempColor1 = localEtaCountColor;
					}
					else if (this._triViewType2 == TrackerDataType.eta)
					{
						tempColor2 = localEtaCountColor;
					}
					else if (this._triViewType3 == TrackerDataType.eta)
					{
						tempColor3 = localEtaCountColor;
					}

					if (this._triViewType1 == TrackerDataType.speed)
					{
						tempColor1 = localEtaCountColor;
					}
					else if (this._triViewType2 == TrackerDataType.speed)
					{
						tempColor2 = localEtaCountColor;
					}
					else if (this._triViewType3 == TrackerDataType.speed)
					{
						tempColor3 = localEtaCountColor;
					}
				}
			}
			else if (mode == TrackerHLMode.tentpV10 ||
				mode == TrackerHLMode.tentpV10Down ||
				mode == TrackerHLMode.tentpV10Up ||
				mode == TrackerHLMode.tentpV10till4)
			{
				if (this.CurrentTrackerDataType == TrackerDataType.eta ||
					this.CurrentTrackerDataType == TrackerDataType.none ||
					this.CurrentTrackerDataType == TrackerDataType.discoveryrange ||
					this.CurrentTrackerDataType == TrackerDataType.priority)
				{
					Color tempWWColor = localEtaCountColor;
					tempColor3 = tempWWColor;	
					tempColor2 = tempWWColor;
					tempColor1 = tempWWColor;
				}

				if (this.CurrentTrackerDataType == TrackerDataType.multi)
				{
					if (this._triViewType1 == TrackerDataType.none)
					{
						tempColor1 = localEtaCountColor;
					}
					else if (this._triViewType2 == TrackerDataType.none)
					{
						tempColor2 = localEtaCountColor;
					}
					else if (this._triViewType3 == TrackerDataType.none)
					{
						tempColor3 = localEtaCountColor;
					}

					if (this._triViewType1 == TrackerDataType.eta)
					{
						tempColor1 = localEtaCountColor;
					}
					else if (this._triViewType2 == TrackerDataType.eta)
					{
						tempColor2 = localEtaCountColor;
					}
					else if (this._triViewType3 == TrackerDataType.eta)
					{
						tempColor3 = localEtaCountColor;
					}

					if (this._triViewType1 == TrackerDataType.discoveryrange)
					{
						tempColor1 = localEtaCountColor;
					}
					else if (this._triViewType2 == TrackerDataType.discoveryrange)
					{
						tempColor2 = localEtaCountColor;
					}
					else if (this._triViewType3 == TrackerDataType.discoveryrange)
					{
						tempColor3 = localEtaCountColor;
					}

					if (this._triViewType1 == TrackerDataType.priority)
					{
						tempColor1 = localEtaCountColor;
					}
					else if (this._triViewType2 == TrackerDataType.priority)
					{
						tempColor2 = localEtaCountColor;
					}
					else if (this._triViewType3 == TrackerDataType.priority)
					{
						tempColor3 = localEtaCountColor;
					}
				}
			}
			else if (mode == TrackerHLMode.tpS ||
				mode == TrackerHLMode.tpSDown ||
				mode == TrackerHLMode.tpSUp ||
				mode == TrackerHLMode.tpStill4)
			{
				if (this.CurrentTrackerDataType == TrackerDataType.speed ||
					this.CurrentTrackerDataType == TrackerDataType.none)
				{
					Color tempWWColor = localEtaCountColor;
					tempColor3 = tempWWColor;	
					tempColor2 = tempWWColor;
					tempColor1 = tempWWColor;
				}

				if (this.CurrentTrackerDataType == TrackerDataType.multi)
				{
					if (this._triViewType1 == TrackerDataType.none)
					{
						tempColor1 = localEtaCountColor;
					}
					else if (this._triViewType2 == TrackerDataType.none)
					{
						tempColor2 = localEtaCountColor;
					}
					else if (this._triViewType3 == TrackerDataType.none)
					{
						tempColor3 = localEtaCountColor;
					}

					if (this._triViewType1 == TrackerDataType.speed)
					{
						tempColor1 = localEtaCountColor;
					}
					else if (this._triViewType2 == TrackerDataType.speed)
					{
						tempColor2 = localEtaCountColor;
					}
					else if (this._triViewType3 == TrackerDataType.speed)
					{
						tempColor3 = localEtaCountColor;
					}
				}
			}
			else if (mode == TrackerHLMode.tentpVS ||
				mode == TrackerHLMode.tentpVSDown ||
				mode == TrackerHLMode.tentpVSUp ||
				mode == TrackerHLMode.tentpVStill4)
			{
				if (this.CurrentTrackerDataType == TrackerDataType.speed ||
					this.CurrentTrackerDataType == TrackerDataType.none ||
					this.CurrentTrackerDataType == TrackerDataType.discoveryrange ||
					this.CurrentTrackerDataType == TrackerDataType.priority)
				{
					Color tempWWColor = localEtaCountColor;
					tempColor3 = tempWWColor;	
					tempColor2 = tempWWColor;
					tempColor1 = tempWWColor;
				}

				if (this.CurrentTrackerDataType == TrackerDataType.multi)
				{
					if (this._triViewType1 == TrackerDataType.none)
					{
						tempColor1 = localEtaCountColor;
					}
					else if (this._triViewType2 == TrackerDataType.none)
					{
						tempColor2 = localEtaCountColor;
					}
					else if (this._triViewType3 == TrackerDataType.none)
					{
						tempColor3 = localEtaCountColor;
					}

					if (this._triViewType1 == TrackerDataType.discoveryrange)
					{
						tempColor1 = localEtaCountColor;
					}
					else if (this._triViewType2 == TrackerDataType.discoveryrange)
					{
						tempColor2 = localEtaCountColor;
					}
					else if (this._triViewType3 == TrackerDataType.discoveryrange)
					{
						tempColor3 = localEtaCountColor;
					}

					if (this._triViewType1 == TrackerDataType.priority)
					{
						tempColor1 = localEtaCountColor;
					}
					else if (this._triViewType2 == TrackerDataType.priority)
					{
						tempColor2 = localEtaCountColor;
					}
					else if (this._triViewType3 == TrackerDataType.priority)
					{
						tempColor3 = localEtaCountColor;
					}

					if (this._triViewType1 == TrackerDataType.speed)
					{
						tempColor1 = localEtaCountColor;
					}
					else if (this._triViewType2 == TrackerDataType.speed)
					{
						tempColor2 = localEtaCountColor;
					}
					else if (this._triViewType3 == TrackerDataType.speed)
					{
						tempColor3 = localEtaCountColor;
					}
				}
			}
			else if (mode == TrackerHLMode.t10 ||
				mode == TrackerHLMode.t10Down ||
				mode == TrackerHLMode.t10Up ||
				mode == TrackerHLMode.t10till4)
			{
				// For the t10 modes, only a none type is coloured.
				if (this.CurrentTrackerDataType == TrackerDataType.none)
				{
					Color tempWWColor = localEtaCountColor;
					tempColor3 = tempWWColor;	
					tempColor2 = tempWWColor;
					tempColor1 = tempWWColor;
				}
				else if (this.CurrentTrackerDataType == TrackerDataType.multi)
				{
					if (this._triViewType1 == TrackerDataType.none)
					{
						tempColor1 = localEtaCountColor;
					}
					else if (this._triViewType2 == TrackerDataType.none)
					{
						tempColor2 = localEtaCountColor;
					}
					else if (this._triViewType3 == TrackerDataType.none)
					{
						tempColor3 = localEtaCountColor;
					}
				}
			}
			else if (mode == TrackerHLMode.tentpV)
			{
				// For tentpV, cyan applies to priority or discovery range: the whole box in a
				// single view, or the first matching column in multi.
				if (this.CurrentTrackerDataType == TrackerDataType.priority || 
					this.CurrentTrackerDataType == TrackerDataType.discoveryrange)
				{
					Color tempWWColor = localEtaCountColor;
					tempColor3 = tempWWColor;	
					tempColor2 = tempWWColor;
					tempColor1 = tempWWColor;
				}
				else if (this.CurrentTrackerDataType == TrackerDataType.multi)
				{
					if (this._triViewType1 == TrackerDataType.discoveryrange)
					{
						tempColor1 = localEtaCountColor;
					}
					else if (this._triViewType2 == TrackerDataType.discoveryrange)
					{
						tempColor2 = localEtaCountColor;
					}
					else if (this._triViewType3 == TrackerDataType.discoveryrange)
					{
						tempColor3 = localEtaCountColor;
					}

					if (this._triViewType1 == TrackerDataType.priority)
					{
						tempColor1 = localEtaCountColor;
					}
					else if (this._triViewType2 == TrackerDataType.priority)
					{
						tempColor2 = localEtaCountColor;
					}
					else if (this._triViewType3 == TrackerDataType.priority)
					{
						tempColor3 = localEtaCountColor;
					}
				}
			}
			else if (mode == TrackerHLMode.tentpVSDir ||
				mode == TrackerHLMode.tentpVSDir2 ||
				mode == TrackerHLMode.tentpVSDir3 ||
				mode == TrackerHLMode.tentpVSDir4)
			{
				// The four direction variants colour none, discovery range and priority the same
				// way as the modes above.
				if (this.CurrentTrackerDataType == TrackerDataType.none ||
					this.CurrentTrackerDataType == TrackerDataType.discoveryrange ||
					this.CurrentTrackerDataType == TrackerDataType.priority)
				{
					Color tempWWColor = localEtaCountColor;
					tempColor3 = tempWWColor;	
					tempColor2 = tempWWColor;
					tempColor1 = tempWWColor;
				}
				else if (this.CurrentTrackerDataType == TrackerDataType.multi)
				{
					if (this._triViewType1 == TrackerDataType.none)
					{
						tempColor1 = localEtaCountColor;
					}
					else if (this._triViewType2 == TrackerDataType.none)
					{
						tempColor2 = localEtaCountColor;
					}
					else if (this._triViewType3 == TrackerDataType.none)
					{
						tempColor3 = localEtaCountColor;
					}

					if (this._triViewType1 == TrackerDataType.discoveryrange)
					{
						tempColor1 = localEtaCountColor;
					}
					else if (this._triViewType2 == TrackerDataType.discoveryrange)
					{
						tempColor2 = localEtaCountColor;
					}
					else if (this._triViewType3 == TrackerDataType.discoveryrange)
					{
						tempColor3 = localEtaCountColor;
					}

					if (this._triViewType1 == TrackerDataType.priority)
					{
						tempColor1 = localEtaCountColor;
					}
					else if (this._triViewType2 == TrackerDataType.priority)
					{
						tempColor2 = localEtaCountColor;
					}
					else if (this._triViewType3 == TrackerDataType.priority)
					{
						tempColor3 = localEtaCountColor;
					}
				}
			}
			else if (mode == TrackerHLMode.detection)
			{
				// Detection colours all three columns cyan, whatever type is shown.
				Color tempWWColor = localEtaCountColor;
				tempColor3 = tempWWColor;	
				tempColor2 = tempWWColor;
				tempColor1 = tempWWColor;
			}
			// The verify screen's matches: a tracker that meets every filter of a zone of the
			// selected alert takes that zone's highlight colour; one the sensor flags for the
			// selected channel takes the first.
			else if (mode == TrackerHLMode.a || (mode >= TrackerHLMode.allZone0 && mode <= TrackerHLMode.allZone3))
			{
				// allZone0 to allZone3 map to border highlight entries 0 to 3 by subtracting
				// allZone0; for example, allZone2 gives entry 2, (255,255,0).
				tempColor1 = tempColor2 = tempColor3 =
					_zoneBorderHighlightColors[mode == TrackerHLMode.a ? 0 : mode - TrackerHLMode.allZone0];
			}

			// Column order is 1, 2, 3, matching the [i, 0..2] layout that TrackerColors builds.
			Color[] localColors = new Color[3]{tempColor1, tempColor2, tempColor3};
			return localColors;
		}
		
		private Color GetAverageColor(Color c1, Color c2)
		{
		    int newR = c1.R;
		    int newG = c1.G;
		    int newB = c1.B;

            Color greenHL = Color.FromArgb(0, 255, 64);
	        Color yellowHL = Color.FromArgb(255, 255, 0);

            Color greenYellowHL = Color.FromArgb(0, 217, 136);
            Color yellowYellowHL = Color.FromArgb(220, 255, 193);

			// Overlap colour for two tracker boxes. Green with yellow gives (220,255,193), and
			// green with cyan gives (0,217,136), in either order.
			if ((c1 == greenHL && c2 == yellowHL) || (c2 == greenHL && c1 == yellowHL))
			{
				return yellowYellowHL;
			}
		
            
            if ((c1 == greenHL && c2 == Color.Cyan) || (c2 == greenHL && c1 == Color.Cyan))
            {
	            return greenYellowHL;
            }

            // Identical colours are darkened by 75 per channel, floored at 0, so the overlap still
            // shows; for example, cyan (0,255,255) becomes (0,180,180).
            if (c1 == c2)
            {
                int padding = 75;

                if (newR > padding)
                {
                    newR -= padding;
                }
                else
                {
                    newR = 0;
                }

                if (newG > padding)
                {
                    newG -= padding;
                }
                else
                {
                    newG = 0;
                }

                if (newB > padding)
                {
                    newB -= padding;
                }
                else
                {
                    newB = 0;
                }
            }
            else
            {
                // Other pairs take the channel average, rounded down; for example, (210,210,210)
                // with (255,255,0) gives (232,232,105).
                newR = (c1.R + c2.R) / 2;
                newG = (c1.G + c2.G) / 2;
                newB = (c1.B + c2.B) / 2;
            }

            return Color.FromArgb(newR, newG, newB);
        }

        private Color GetBorderColor(Color color)
        {
            int newR = color.R;
            int newG = color.G;
            int newB = color.B;

            // Darkens each channel by 100, floored at 0; for example, (210,210,210) gives
            // (110,110,110) and cyan gives (0,155,155).
            int padding = 100;

            if (newR > padding)
            {
                newR -= padding;
            }
            else
            {
                newR = 0;
            }

            if (newG > padding)
            {
                newG -= padding;
            }
            else
            {
                newG = 0;
            }

            if (newB > padding)
            {
                newB -= padding;
            }
            else
            {
                newB = 0;
            }

            return Color.FromArgb(newR, newG, newB);
        }

	}
}
