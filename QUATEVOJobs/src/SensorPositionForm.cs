/*
 * Edits a roadside sensor's installation details. On construction the form queries the device for
 * sensor height, stop-bar distance, lateral offset and traffic direction, and maps them onto a
 * small drawn roadway. The user changes them by dragging, by holding auto-repeating arrow buttons,
 * or through the height box. Every movement changes only pixel coordinates; LocateStopbar and
 * LocateSensor then rebuild the rectangles, the labels and the _distance and _offset values from
 * those coordinates, and the callers repaint the old and new areas. Painting goes through an
 * off-screen bitmap. OK writes the values back with a set message built from the query's response
 * payload, Cancel and Undo rebuild the layout from the values last read, and closing the window
 * goes through the Cancel path.
 */
using LorvoRa;
using QUATEVOProtocol;
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace QUATEVOJobs
{
	public class SensorPositionForm : BaseForm
	{

		private OKUndoCancel _buttons;

		private IncDecBox _heightBox;

		/// <summary>
		/// Set when the initial device query fails and exposed through LoadFailure; in that case
		/// the constructor stops early, so positions, rectangles and both timers stay unset.
		/// </summary>
		private bool _loadFailure;


		/// <summary>
		/// icon for the bar at the bottom of the form
		/// </summary>
		private Icon _barIcon;

		/// <summary>
		/// icon for the "up" move button
		/// </summary>
		private Icon _upIcon;

		/// <summary>
		/// icon for the "up" move button when pressed
		/// </summary>
		private Icon _upPressedIcon;

		/// <summary>
		/// icon for the "down" move button
		/// </summary>
		private Icon _downIcon;

		/// <summary>
		/// icon for the "down" move button when pressed
		/// </summary>
		private Icon _downPressedIcon;

		/// <summary>
		/// icon for the "left" bumper
		/// </summary>
		private Icon _leftIcon;

		/// <summary>
		/// icon for the "left" bumper when pressed
		/// </summary>
		private Icon _leftPressedIcon;

		/// <summary>
		/// icon for the "right" bumper
		/// </summary>
		private Icon _rightIcon;

		/// <summary>
		/// icon for the "right" bumper when pressed
		/// </summary>
		private Icon _rightPressedIcon;

		/// <summary>
		/// icon for the traffic direction "up" button
		/// </summary>
		private Icon _trafficUpIcon;

		/// <summary>
		/// icon for the traffic direction "up" button when pressed
		/// </summary>
		private Icon _trafficUpPressedIcon;

		/// <summary>
		/// icon for the traffic direction "down" button
		/// </summary>
		private Icon _trafficDownIcon;

		/// <summary>
		/// icon for the traffic direction "down" button when pressed
		/// </summary>
		private Icon _trafficDownPressedIcon;

		/// <summary>
		/// icon for the left sensor handle
		/// </summary>
		private Icon _leftHandle;

		/// <summary>
		/// icon for the red left sensor handle
		/// </summary>
		private Icon _leftHandleRed;

		/// <summary>
		/// icon for the right sensor handle
		/// </summary>
		private Icon _rightHandle;

		/// <summary>
		/// icon for the red right sensor handle
		/// </summary>
		private Icon _rightHandleRed;

		/// <summary>
		/// icon for the handle next to the stop bar
		/// </summary>
		private Icon _stopbarHandleIcon;

		/// <summary>
		/// icon for the beam
		/// </summary>
		private Icon _beamIcon;

		/// <summary>
		/// icon for the moving upward traffic icon
		/// </summary>
		private Icon _travelUpIcon;

		/// <summary>
		/// icon for the moving downward traffic icon
		/// </summary>
		private Icon _travelDownIcon;


		/// <summary>
		/// Pressed-state flags for the six arrow buttons. OnMouseDown sets at most one of them,
		/// TimerTick repeats the move for each one set, and DrawBumpers picks the pressed or normal
		/// icon from them.
		/// </summary>
		private bool _moveStopbarUp;

		private bool _moveStopbarDown;

		private bool _moveSensorUp;

		private bool _moveSensorDown;

		private bool _moveSensorLeft;

		private bool _moveSensorRight;
	
		/// <summary>
		/// True between a mouse-down on the traffic button and the release, which is when OnMouseUp
		/// flips the direction.
		/// </summary>
		private bool _trafficButtonPressed;

		/// <summary>
		/// Mirrors _trafficDirection: true for direction 2, false for any other value.
		/// </summary>
		private bool _trafficMovingUpward;

		/// <summary>
		/// Chooses in LocateStopbar whether the stop-bar handle and its label sit right or left of
		/// the roadway.
		/// </summary>
		private bool _reverseStopbarHandle;

		/// <summary>
		/// Drag mode chosen in OnMouseDown and ended in OnMouseUp; when both could match, the
		/// sensor wins because it is tested first.
		/// </summary>
		private bool _dragStopbar;

		private bool _dragSensor;


		/// <summary>
		/// Hit and draw rectangles of the arrow buttons in unscaled layout coordinates, placed
		/// where DrawBumpers draws the icons.
		/// </summary>
		private Rectangle _stopbarUpRect;

		private Rectangle _stopbarDownRect;

		private Rectangle _sensorUpRect;

		private Rectangle _sensorDownRect;

		private Rectangle _sensorLeftRect;

		private Rectangle _sensorRightRect;

		/// <summary>
		/// Area repainted when the stop bar moves, covering its handle, label and the bar across
		/// the roadway.
		/// </summary>
		private Rectangle _stopbarRefreshRect;

		/// <summary>
		/// Area repainted when the sensor moves, from the top-left of the beam to the bottom-right
		/// of the label, recomputed by LocateSensor.
		/// </summary>
		private Rectangle _sensorRefreshRect;

		private Rectangle _beamRect;

		private Rectangle _trafficBtnRect;

		private Rectangle _trafficRect;

		private Rectangle _stopbarHandleRect;

		private Rectangle _stopbarLabelRect;

		private Rectangle _sensorHandleRect;

		private Rectangle _sensorLabelRect;

		/// <summary>
		/// The sensor label rectangle from before the latest LocateSensor call, grown by 2 so its
		/// border is erased as well when a stop-bar move changes the label.
		/// </summary>
		private Rectangle _prevSensorLabelRect;

		private Rectangle _roadwayRect;


		/// <summary>
		/// Layout positions in pixels. _stopbarX is only ever set to 69, so the sensor offset is
		/// _sensorX − 69, and each pixel of vertical separation between stop bar and sensor counts
		/// as 5 distance units.
		/// </summary>
		private int _stopbarX;

		private int _stopbarY;

		private int _sensorX;

		private int _sensorY;

		private int _trafficY;

		/// <summary>
		/// Vertical range 40..240, used for both stop bar and sensor, so the separation is at most
		/// 200 pixels or 1000 units, matching the ±1000 check on loaded distances.
		/// </summary>
		private int _minStopbarY;

		private int _maxStopbarY;

		/// <summary>
		/// Horizontal sensor range 19..119, giving offsets −50..50 around x 69, matching the ±50
		/// check on loaded offsets.
		/// </summary>
		private int _minSensorX;

		private int _maxSensorX;

		/// <summary>
		/// Vertical bounds 3..25 of the animated traffic icon, set in the constructor.
		/// </summary>
		private int _minTrafficY;

		private int _maxTrafficY;


		/// <summary>
		/// Drag anchor in scaled mouse coordinates; it advances only while the dragged value stays
		/// inside its range.
		/// </summary>
		private Point _clickPoint;


		/// <summary>
		/// Query message whose response payload seeds the set message sent on OK; set to null when
		/// the query fails.
		/// </summary>
		private SN0_GetADAlgorithmParametersMsg _sn0ParametersMsg;

		/// <summary>
		/// Set just before Close() from the OK or Cancel path so that OnClosing lets the close go
		/// ahead.
		/// </summary>
		private bool _closeMe;

		/// <summary>
		/// Label strings with absolute values, in whole feet or in meters with one decimal;
		/// _coordStr joins offset and distance on two lines.
		/// </summary>
		private string _sensorDistance;

		private string _sensorOffset;

		private string _coordStr;


		/// <summary>
		/// Values being edited: _height in feet, _distance and _offset recomputed from pixel
		/// positions by LocateSensor.
		/// </summary>
		private float _height;

		private float _prevHeight;

		private int _distance;

		private int _offset;

		private int _trafficDirection;

		private int _beamDirection;


		/// <summary>
		/// Values read from the device, used by ChangesMade and restored by UndoChanges; they start
		/// at −1 and are filled only by a successful query.
		/// </summary>
		private int _prevDistance;

		private int _prevOffset;

		private int _prevTrafficDirection;

		private int _prevBeamDirection;


		/// <summary>
		/// _timer drives auto-repeat, first firing after 400 ms and then every 100 ms while an
		/// arrow is held; _trafficTimer animates the traffic icon.
		/// </summary>
		private Timer _timer;

		private Timer _trafficTimer;


		public SensorPositionForm(ref Form parent, Point pos, bool startIcon, bool taskbar, bool sip) : base(ref parent, pos, startIcon, taskbar, sip)
		{
			// Every graphic is read from embedded resources; the requested sizes match the
			// rectangles later used for drawing and hit tests.
			Assembly assembly = Assembly.GetExecutingAssembly();
			Stream stream = assembly.GetManifestResourceStream("QUATEVOJobs.SensorConfigJob.Graphics.config.ico");
			Icon icon = new Icon(stream, 32, 32);
			base.Icon = icon;
			stream = assembly.GetManifestResourceStream("QUATEVOJobs.SensorConfigJob.Graphics.config.ico");
			base.IconCE = new Icon(stream, 16, 16);

			stream = assembly.GetManifestResourceStream("QUATEVOJobs.SensorConfigJob.Graphics.newBar.ico");
			_barIcon = new Icon(stream, 234, 27);

			stream = assembly.GetManifestResourceStream("QUATEVOJobs.ChannelsAlertsZonesJob.Graphics.up.ico");
			_upIcon = new Icon(stream, 17, 17);

			stream = assembly.GetManifestResourceStream("QUATEVOJobs.ChannelsAlertsZonesJob.Graphics.upPress.ico");
			_upPressedIcon = new Icon(stream, 17, 17);

			stream = assembly.GetManifestResourceStream("QUATEVOJobs.ChannelsAlertsZonesJob.Graphics.down.ico");
			_downIcon = new Icon(stream, 17, 17);

			stream = assembly.GetManifestResourceStream("QUATEVOJobs.ChannelsAlertsZonesJob.Graphics.downPress.ico");
			_downPressedIcon = new Icon(stream, 17, 17);

			stream = assembly.GetManifestResourceStream("QUATEVOJobs.ChannelsAlertsZonesJob.Graphics.left.ico");
			_leftIcon = new Icon(stream, 17, 17);

			stream = assembly.GetManifestResourceStream("QUATEVOJobs.ChannelsAlertsZonesJob.Graphics.leftPress.ico");
			_leftPressedIcon = new Icon(stream, 17, 17);

			stream = assembly.GetManifestResourceStream("QUATEVOJobs.ChannelsAlertsZonesJob.Graphics.right.ico");
			_rightIcon = new Icon(stream, 17, 17);

			stream = assembly.GetManifestResourceStream("QUATEVOJobs.ChannelsAlertsZonesJob.Graphics.rightPress.ico");
			_rightPressedIcon = new Icon(stream, 17, 17);

			stream = assembly.GetManifestResourceStream("QUATEVOJobs.SensorConfigJob.Graphics.trafficUpBtn.ico");
			_trafficUpIcon = new Icon(stream, 36, 24);

			stream = assembly.GetManifestResourceStream("QUATEVOJobs.SensorConfigJob.Graphics.trafficUpBtnPress.ico");
			_trafficUpPressedIcon = new Icon(stream, 36, 24);

			stream = assembly.GetManifestResourceStream("QUATEVOJobs.SensorConfigJob.Graphics.trafficDownBtn.ico");
			_trafficDownIcon = new Icon(stream, 36, 24);

			stream = assembly.GetManifestResourceStream("QUATEVOJobs.SensorConfigJob.Graphics.trafficDownBtnPress.ico");
			_trafficDownPressedIcon = new Icon(stream, 36, 24);

			stream = assembly.GetManifestResourceStream("QUATEVOJobs.ChannelsAlertsZonesJob.Graphics.leftHandle.ico");
			_leftHandle = new Icon(stream, 10, 17);

			stream = assembly.GetManifestResourceStream("QUATEVOJobs.ChannelsAlertsZonesJob.Graphics.leftHandleRed.ico");
			_leftHandleRed = new Icon(stream, 10, 17);

			stream = assembly.GetManifestResourceStream("QUATEVOJobs.ChannelsAlertsZonesJob.Graphics.rightHandle.ico");
			_rightHandle = new Icon(stream, 10, 17);

			stream = assembly.GetManifestResourceStream("QUATEVOJobs.ChannelsAlertsZonesJob.Graphics.rightHandleRed.ico");
			_rightHandleRed = new Icon(stream, 10, 17);

			stream = assembly.GetManifestResourceStream("QUATEVOJobs.ChannelsAlertsZonesJob.Graphics.beam.ico");
			_beamIcon = new Icon(stream, 20, 34);

			stream = assembly.GetManifestResourceStream("QUATEVOJobs.SensorConfigJob.Graphics.trafficUp.ico");
			_travelUpIcon = new Icon(stream, 17, 15);

			stream = assembly.GetManifestResourceStream("QUATEVOJobs.SensorConfigJob.Graphics.trafficDown.ico");
			_travelDownIcon = new Icon(stream, 17, 15);


			Text = QUATEVOLanguage.QUATEVOStrings.STR("1. Installation Details");
			ShowTitleBar = true;

			Font font = BaseGlobals.MultiAdjust(new Font("Tahoma", 8f, FontStyle.Bold), true, true);
			// The height box must exist before FetchConfigSettings runs, because that method
			// writes the loaded height into it.
			_heightBox = new IncDecBox("99");
			if(QUATEVODriver.MetricUnits){
				_heightBox = new IncDecBox("99");
			}
			_heightBox.ReadOnly = false;
			_heightBox.Font = font;
			_heightBox.BackColor = Color.White;
			// Imperial range 17..40 feet, the same bounds applied to the loaded height.
			_heightBox.FieldMinValues[0] = 17;
			_heightBox.FieldMaxValues[0] = 40;
			// Metric mode shows one decimal and snaps each step to a whole foot through
			// HeightIncremented and HeightDecremented; 5.2 and 12.2 meters are close to 17 and 40
			// feet.
			if(QUATEVODriver.MetricUnits){
				int[] numArray1 = new int[1] {1};
				_heightBox.PrecisionFields = numArray1;
				_heightBox.InputString = "00.0";
				_heightBox.FieldMaxValues[0] = 12.2;
				_heightBox.FieldMinValues[0] = 5.2;
				_heightBox.Location = BaseGlobals.MultiAdjust(new Point(182, 220), true, true, true);
				_heightBox.Incremented += new IncDecBox.IncDecBoxEvent(HeightIncremented);
				_heightBox.Decremented += new IncDecBox.IncDecBoxEvent(HeightDecremented);
			}else{
				_heightBox.InputString = "00";
				_heightBox.Location = BaseGlobals.MultiAdjust(new Point(187, 220), true, true, true);
			}
			_heightBox.WrapFields[0] = true;
			_heightBox.DisplaySIP = true;
			// Every edit is converted back to feet in _height by HeightChanged.
			_heightBox.IncDecBoxChanged +=new IncDecBox.IncDecBoxEvent(HeightChanged);
			_buttons = new OKUndoCancel(new Point(24, 275), this);

			_buttons.OKUndoCancelClick +=new OKUndoCancel.OKUndoCancelEvent(OKUndoCancelClick);
			Controls.Add(_heightBox);
			BackColor = Color.FromArgb(213, 196, 98);
			// Fixed layout in unscaled coordinates; scaling is applied through MultiAdjust at
			// hit-test and invalidate time.
			_stopbarUpRect = new Rectangle(197, 78, 17, 17);
			_stopbarDownRect = new Rectangle(197, 98, 17, 17);
			_sensorUpRect = new Rectangle(197, 147, 17, 17);
			_sensorDownRect = new Rectangle(197, 173, 17, 17);
			_sensorLeftRect = new Rectangle(184, 160, 17, 17);
			_sensorRightRect = new Rectangle(210, 160, 17, 17);
			_roadwayRect = new Rectangle(36, 1, 65, 268);
			_trafficBtnRect = new Rectangle(188, 23, 36, 24);
			_trafficButtonPressed = false;
			_trafficMovingUpward = false;
			_reverseStopbarHandle = false;
			_loadFailure = false;
			Cursor.Current = Cursors.WaitCursor;
			// On failure the constructor returns here, leaving the rectangles and timers unset;
			// only LoadFailure is meaningful then.
			if (!FetchConfigSettings())
			{
				_loadFailure = true;
				Cursor.Current = Cursors.Default;
				return;
			}
			Cursor.Current = Cursors.Default;
			_reverseStopbarHandle = false;
			// Runs after the query so the rectangles and labels reflect the loaded positions; it
			// also calls LocateSensor.
			LocateStopbar();
			_trafficY = _minTrafficY = 3;
			_maxTrafficY = 25;
			_trafficRect = new Rectangle(59, _trafficY, 17, 15);
			// Starts disabled and is enabled only by a press on an arrow button.
			_timer = new Timer();
			_timer.Interval = 400;
			_timer.Enabled = false;
			_timer.Tick +=new EventHandler(TimerTick);

			// The traffic animation starts at once and runs for the life of the form.
			_trafficTimer = new Timer();
			_trafficTimer.Interval = 110;
			_trafficTimer.Enabled = true;
			_trafficTimer.Tick +=new EventHandler(TrafficTimerTick);

		}

		protected override void Dispose(bool disposing)
		{
			// Both timers are null after a failed load, hence the checks; they are stopped before
			// disposal so no further Tick reaches the form.
			if (disposing)
			{
				if (_timer != null)
				{
					_timer.Enabled = false;
					_timer.Dispose();
				}
				if (_trafficTimer != null)
				{
					_trafficTimer.Enabled = false;
					_trafficTimer.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Properties
		/// <summary>
		/// if there was a load failure 
		/// </summary>
		public bool LoadFailure
		{
			get
			{
				return _loadFailure;
			}
		}


		/// <summary>
		/// if any changes have been made
		/// </summary>
		public bool ChangesMade
		{
			get
			{
				// A difference in any one of the five pairs counts as a change; when all match, OK
				// sends nothing and Cancel closes without asking.
				if (_prevHeight != _height)
				{
					return true;
				}
				if (_prevDistance != _distance)
				{
					return true;
				}
				if (_prevOffset != _offset)
				{
					return true;
				}
				if (_prevTrafficDirection != _trafficDirection)
				{
					return true;
				}
				if (_prevBeamDirection != _beamDirection)
				{
					return true;
				}
				return false;
			}
		}
		#endregion

		#region Methods
		private void DrawBumpers(ref Graphics g)
		{
			Color backColor = Color.FromArgb(255, 255, 170);
			// Draws light panels behind the stop-bar pair, the vertical sensor pair and the
			// horizontal sensor pair, then each arrow in its pressed or normal icon.
			BaseGlobals.FillRectangle(g, backColor, 196, 76, 19, 41, true);
			BaseGlobals.FillRectangle(g, backColor, 196, 146, 19, 45, true);
			BaseGlobals.FillRectangle(g, backColor, 183, 159, 45, 19, true);
			if (_moveStopbarUp)
			{
				BaseGlobals.DrawIcon(g, _upPressedIcon, 197, 78, true);
			}
			else
			{
				BaseGlobals.DrawIcon(g, _upIcon, 197, 78, true);
			}
			if (_moveStopbarDown)
			{
				BaseGlobals.DrawIcon(g, _downPressedIcon, 197, 98, true);
			}
			else
			{
				BaseGlobals.DrawIcon(g, _downIcon, 197, 98, true);
			}
			if (_moveSensorUp)
			{
				BaseGlobals.DrawIcon(g, _upPressedIcon, 197, 147, true);
			}
			else
			{
				BaseGlobals.DrawIcon(g, _upIcon, 197, 147, true);
			}
			if (_moveSensorDown)
			{
				BaseGlobals.DrawIcon(g, _downPressedIcon, 197, 173, true);
			}
			else
			{
				BaseGlobals.DrawIcon(g, _downIcon, 197, 173, true);
			}
			if (_moveSensorLeft)
			{
				BaseGlobals.DrawIcon(g, _leftPressedIcon, 184, 160, true);
			}
			else
			{
				BaseGlobals.DrawIcon(g, _leftIcon, 184, 160, true);
			}
			if (_moveSensorRight)
			{
				BaseGlobals.DrawIcon(g, _rightPressedIcon, 210, 160, true);
				return;
			}
			BaseGlobals.DrawIcon(g, _rightIcon, 210, 160, true);

		}

		private void DrawSensorLabel(ref Graphics g)
		{
			BaseGlobals.FillRectangle(g, Color.White, _sensorLabelRect.X, _sensorLabelRect.Y, _sensorLabelRect.Width, _sensorLabelRect.Height, true);
			BaseGlobals.DrawRectangle(g, Color.Black, _sensorLabelRect.X, _sensorLabelRect.Y, _sensorLabelRect.Width + 1, _sensorLabelRect.Height + 1, true);
			int num = 0;
			// Text is shifted 2 pixels further right when not running on the full framework.
			if (!BaseGlobals.FullFramework)
			{
				num = 2;
			}
			// Draws the two-line _coordStr built by LocateSensor, with the offset on top and the
			// distance below.
			BaseGlobals.DrawString(g, _coordStr, new Font("Tahoma", 7f, FontStyle.Bold), Color.Black, _sensorLabelRect.X + 2 + num, _sensorLabelRect.Y + 1, true);
		}

		private void DrawRoadway(ref Graphics g)
		{
			// Black road with two 2-pixel white edge lines, each inset 2 pixels from its side.
			BaseGlobals.FillRectangle(g, Color.Black, _roadwayRect.X, _roadwayRect.Y, _roadwayRect.Width, _roadwayRect.Height, true);
			BaseGlobals.FillRectangle(g, Color.White, _roadwayRect.X + 2, _roadwayRect.Y, 2, _roadwayRect.Height, true);
			BaseGlobals.FillRectangle(g, Color.White, _roadwayRect.X + _roadwayRect.Width - 4, _roadwayRect.Y, 2, _roadwayRect.Height, true);
		}

		private void DrawSensor(ref Graphics g)
		{
			// Builds a small shape centered on (_sensorX, _sensorY), first with a black outline
			// and then a white fill over it; the beam, handle and label follow so they sit on top.
			BaseGlobals.DrawLine(g, Color.Black, _sensorX - 6, _sensorY - 2, _sensorX + 5, _sensorY - 2, true);
			BaseGlobals.FillRectangle(g, Color.Black, _sensorX - 7, _sensorY - 1, 14, 3, true);
			BaseGlobals.DrawLine(g, Color.Black, _sensorX - 8, _sensorY, _sensorX + 7, _sensorY, true);
			BaseGlobals.DrawLine(g, Color.Black, _sensorX - 6, _sensorY + 2, _sensorX + 5, _sensorY + 2, true);
			BaseGlobals.FillRectangle(g, Color.White, _sensorX - 6, _sensorY - 1, 12, 3, true);
			BaseGlobals.DrawLine(g, Color.White, _sensorX - 7, _sensorY, _sensorX + 6, _sensorY, true);
			BaseGlobals.DrawIcon(g, _beamIcon, _beamRect.X, _beamRect.Y, true);
			BaseGlobals.DrawIcon(g, _rightHandle, _sensorHandleRect.X, _sensorHandleRect.Y, true);
			DrawSensorLabel(ref g);

		}

		private void DrawStopbar(ref Graphics g)
		{
			// A 5-pixel black band across the full roadway width, with a 3-pixel white core
			// centered on _stopbarY.
			BaseGlobals.FillRectangle(g, Color.Black, _roadwayRect.X, _stopbarY - 2, _roadwayRect.Width, 5, true);
			BaseGlobals.FillRectangle(g, Color.White, _roadwayRect.X + 1, _stopbarY - 1, _roadwayRect.Width - 2, 3, true);
			BaseGlobals.DrawIcon(g, _stopbarHandleIcon, _stopbarHandleRect.X, _stopbarHandleRect.Y, true);
			BaseGlobals.FillRectangle(g, Color.White, _stopbarLabelRect.X, _stopbarLabelRect.Y, _stopbarLabelRect.Width, _stopbarLabelRect.Height, true);
			BaseGlobals.DrawRectangle(g, Color.Black, _stopbarLabelRect.X, _stopbarLabelRect.Y, _stopbarLabelRect.Width + 1, _stopbarLabelRect.Height + 1, true);
			int num = 0;
			if (!BaseGlobals.FullFramework)
			{
				num = 2;
			}
			// The stop bar is labelled 0 because the sensor distance is measured from it.
			BaseGlobals.DrawString(g, "0", new Font("Tahoma", 7f, FontStyle.Bold), Color.Black, _stopbarLabelRect.X + 4 + num, _stopbarLabelRect.Y + 1, true);
		}

		private void DrawTraffic(ref Graphics g)
		{
			// The moving icon points up when traffic runs upward and down otherwise, at the
			// position set by TrafficTimerTick.
			if (_trafficMovingUpward)
			{
				BaseGlobals.DrawIcon(g, _travelUpIcon, _trafficRect.X, _trafficRect.Y, true);
				return;
			}
			BaseGlobals.DrawIcon(g, _travelDownIcon, _trafficRect.X, _trafficRect.Y, true);

		}

		private void DrawTrafficButton(ref Graphics g)
		{
			int x = _trafficBtnRect.X;
			int y = _trafficBtnRect.Y;
			// While traffic moves upward the button shows the down icon, otherwise the up icon;
			// the pressed variant shows between mouse-down and release.
			if (_trafficButtonPressed)
			{
				if (_trafficMovingUpward)
				{
					BaseGlobals.DrawIcon(g, _trafficDownPressedIcon, x, y, true);
					return;
				}
				BaseGlobals.DrawIcon(g, _trafficUpPressedIcon, x, y, true);
				return;
			}
			else
			{
				if (_trafficMovingUpward)
				{
					BaseGlobals.DrawIcon(g, _trafficDownIcon, x, y, true);
					return;
				}
				BaseGlobals.DrawIcon(g, _trafficUpIcon, x, y, true);
				return;
			}

		}

		private bool FetchConfigSettings()
		{
			// Defaults put both stop bar and sensor at (69, 140); these stay in effect if the
			// query fails.
			_stopbarX = 69;
			_stopbarY = 140;
			_sensorY = 140;
			_sensorX = 69;
			_sn0ParametersMsg = new SN0_GetADAlgorithmParametersMsg();
			// The query is allowed two retries before Communicate reports failure.
			_sn0ParametersMsg.RequestPacket.Retries = 2;
			_height = 17f;
			_distance = 0;
			_offset = 0;
			_trafficDirection = 1;
			_beamDirection = 1;
			// The −1 markers mean no device values; they are replaced only on success.
			_prevHeight = -1f;
			_prevDistance = -1;
			_prevOffset = -1;
			_prevTrafficDirection = -1;
			_prevBeamDirection = -1;
			if (_sn0ParametersMsg.Communicate())
			{
				_height = _sn0ParametersMsg.SensorHeight;
				// Heights outside 17..40 feet fall back to 17.
				if (_height < 17f || _height > 40f)
				{
					_height = 17f;
				}

				if(QUATEVODriver.MetricUnits){
					// Metric display: 17 ft × 0.3048 = 5.18 m, formatted as "05.2".
					float e = _height * 0.3048f;
					string s = string.Format("{0:00.0}", Math.Abs(e));
					_heightBox.InputString = s;
				}else{
					_heightBox.InputString = string.Format("{0:00}", Math.Abs(_height));
				}

				_distance = _sn0ParametersMsg.StopbarRange;
				if (_distance > 1000 || _distance < -1000)
				{
					_distance = 0;
				}
				// Splits the distance around y 140. For 100 units, num = 20, the stop bar moves to
				// 150 and the sensor to 130, so LocateSensor gets (150 − 130) × 5 = 100 back; for
				// −50 the sensor ends up 10 pixels below the stop bar. Integer division drops any
				// remainder under 5 units.
				int num = _distance / 5;
				_stopbarY += num / 2;
				_sensorY = _stopbarY - num;
				_offset = _sn0ParametersMsg.SensorOffset;
				if (_offset > 50 || _offset < -50)
				{
					_offset = 0;
				}
				// Shifts the sensor sideways from x 69; an offset of 12 gives x 81.
				_sensorX += _offset;
				_trafficDirection = _sn0ParametersMsg.TrafficDirection;
				// Only 2 means upward; any other value keeps the downward animation.
				if (_trafficDirection == 2)
				{
					_trafficMovingUpward = true;
				}
				// The snapshot is taken after clamping, so ChangesMade compares against the values
				// the form actually uses.
				_prevHeight = _height;
				_prevDistance = _distance;
				_prevOffset = _offset;
				_prevTrafficDirection = _trafficDirection;
				_prevBeamDirection = _beamDirection;
				return true;
			}
			// On failure the user is told, the message is dropped and false makes the constructor
			// set LoadFailure.
			MessageDlg messageDlg = new MessageDlg(QUATEVOLanguage.QUATEVOStrings.STR("Failed to retrieve current installation details!"), MessageDlg.Button.Close, true, ActualBounds, 0, 175, 100);
			messageDlg.Text = QUATEVOLanguage.QUATEVOStrings.STR("Query failed...");
			messageDlg.Icon = IconCE;
			Cursor.Current = Cursors.Default;
			messageDlg.ShowDialog();
			_sn0ParametersMsg = null;
			return false;
		}
		
		private void HeightChanged(int field, int val, double fval){
			// Metric entries become whole feet rounded to nearest: 5.5 m × 3.281 = 18.05, +0.5 →
			// 18 ft. Imperial entries are taken as whole feet directly.
			if (QUATEVODriver.MetricUnits)
			{
				this._height = (int)(((IncDecBox)this._heightBox).FieldFloatValues[0] * 3.2809998989105225 + 0.5);
				return;
			}
			this._height = ((IncDecBox)this._heightBox).FieldValues[0];
		}
		
		private void HeightIncremented(int field, int val, double fval){
			// Snaps a raised metric value up to the next whole foot: from 5.2 to 5.3, 5.3 × 3.2808
			// + 0.5 = 17.89 → 17 ft; 17 ft = 5.18 m is below 5.3, so 18 ft is used and shown as
			// "05.5".
			int num = (int)(fval * 3.2808001041412354 + 0.5);
			if ((float)num * 0.3048f < fval)
			{
				num++;
			}
			((IncDecBox)_heightBox).InputString = string.Format("{0:00.0}", (float)num * 0.3048f);
		}
		
		private void HeightDecremented(int field, int val, double fval){
			// Mirror of the increment: from 5.5 to 5.4, 5.4 × 3.2808 + 0.5 = 18.21 → 18 ft = 5.49
			// m, which is above 5.4, so 17 ft is used and "05.2" shown.
			int num = (int)(fval * 3.2808001041412354 + 0.5);
			if ((float)num * 0.3048f > fval)
			{
				num--;
			}
			((IncDecBox)_heightBox).InputString = string.Format("{0:00.0}", (float)num * 0.3048f);
		}

		private void LocateSensor()
		{
			_minSensorX = 19;
			_maxSensorX = 119;
			// Puts the beam above the sensor point and the handle to its right; both, with the
			// label, are drag targets in OnMouseDown.
			_beamRect = new Rectangle(_sensorX - 10, _sensorY - 37, 20, 42);
			_sensorHandleRect = new Rectangle(_sensorX + 10, _sensorY - 8, 10, 17);
			// Overwrites _distance from pixels, positive when the sensor is above the stop bar
			// (smaller y), in steps of 5.
			_distance = _stopbarY - _sensorY;
			_distance *= 5;
			int num = _distance;
			if (num < 0)
			{
				num = 0 - num;
			}
			if(QUATEVODriver.MetricUnits){
				// Meters to one decimal: 100 ft / 3.281 = 30.48, ×10 + 0.5 = 305.3 → 305 → 30.5. A
				// whole result such as 0 prints as "0", hence the appended ".0".
				float num2 = (int)((float)(num / 3.281f) * 10f + 0.5f) / 10f;
				_sensorDistance = num2.ToString();
				if (_sensorDistance.IndexOf('.') < 0)
				{
					_sensorDistance += ".0";
				}
			}else{
				_sensorDistance = num.ToString();				
			}
			// Also overwrites _offset as signed pixels from x 69; the label shows only its
			// magnitude.
			int num3 = _offset = _sensorX - _stopbarX;
			if (num3 < 0)
			{
				num3 = 0 - num3;
			}
			if(QUATEVODriver.MetricUnits){
				float num4 = (int)((float)(num3 / 3.281f) * 10f + 0.5f) / 10f;
				_sensorOffset = num4.ToString();
				if (_sensorOffset.IndexOf('.') < 0)
				{
					_sensorOffset += ".0";
				}
			}else{				
				_sensorOffset = num3.ToString();
			}
			_coordStr = _sensorOffset + "\n" + _sensorDistance;
			// The label is as wide as the wider of its two lines plus 7 pixels of padding.
			int num5 = LorvoRa.Strings.StringMethods.MeasureTahoma7Bold(_sensorDistance) + 7;
			int num6 = LorvoRa.Strings.StringMethods.MeasureTahoma7Bold(_sensorOffset) + 7;
			int width = num5;
			if (num6 > num5)
			{
				width = num6;
			}
			// Captured before the label moves so callers can erase its old spot.
			_prevSensorLabelRect = new Rectangle(_sensorLabelRect.X, _sensorLabelRect.Y, _sensorLabelRect.Width + 2, _sensorLabelRect.Height + 2);
			_sensorLabelRect = new Rectangle(_sensorHandleRect.X + _sensorHandleRect.Width - 2, _sensorHandleRect.Y - 4, width, 24);
			// Spans from the beam's top-left to the label's bottom-right, inclusive.
			_sensorRefreshRect = new Rectangle(_beamRect.X, _beamRect.Y, _sensorLabelRect.Right - _beamRect.Left + 1, _sensorLabelRect.Bottom - _beamRect.Top + 1);
		}

		private void LocateStopbar()
		{
			_minStopbarY = 40;
			_maxStopbarY = 240;
			// Superseded by both branches below, which place the label beside the handle.
			_stopbarLabelRect = new Rectangle(_roadwayRect.X, _stopbarY - 2, _roadwayRect.Width, 5);
			// The handle and label go right of the roadway at x 103 and 111, or left of it at x 23
			// and 6, with matching refresh areas.
			if (_reverseStopbarHandle)
			{
				_stopbarHandleRect = new Rectangle(103, _stopbarY - 8, 10, 17);
				_stopbarHandleIcon = _rightHandleRed;
				_stopbarLabelRect = new Rectangle(111, _stopbarY - 6, 18, 12);
				_stopbarRefreshRect = new Rectangle(_roadwayRect.X + 1, _stopbarY - 8, 100, 17);
			}
			else
			{
				_stopbarHandleRect = new Rectangle(23, _stopbarY - 8, 10, 17);
				_stopbarHandleIcon = _leftHandleRed;
				_stopbarLabelRect = new Rectangle(6, _stopbarY - 6, 18, 12);
				_stopbarRefreshRect = new Rectangle(6, _stopbarY - 8, 100, 17);
			}
			// Needed because the distance, the sensor label and its refresh area all depend on
			// _stopbarY.
			LocateSensor();
		}

		private void MoveStopbarUp()
		{
			// Moves one pixel (5 units) upward, stopping at y 40. The old refresh area is saved
			// before LocateStopbar replaces it, so both the old and new bar positions are
			// repainted, along with the old and new sensor labels whose distance text changed.
			if (_stopbarY > _minStopbarY)
			{
				_stopbarY--;
				Rectangle refreshRect = _stopbarRefreshRect;
				LocateStopbar();
				Invalidate(BaseGlobals.MultiAdjust(refreshRect, true, true, true));
				Invalidate(BaseGlobals.MultiAdjust(_stopbarRefreshRect, true, true, true));
				Invalidate(BaseGlobals.MultiAdjust(_prevSensorLabelRect, true, true, true));
				Invalidate(BaseGlobals.MultiAdjust(_sensorLabelRect, true, true, true));
				Update();
			}
		}

		private void MoveStopbarDown()
		{
			// Same as MoveStopbarUp but downward, stopping at y 240.
			if (_stopbarY < _maxStopbarY)
			{
				_stopbarY++;
				Rectangle refreshRect = _stopbarRefreshRect;
				LocateStopbar();
				Invalidate(BaseGlobals.MultiAdjust(refreshRect, true, true, true));
				Invalidate(BaseGlobals.MultiAdjust(_stopbarRefreshRect, true, true, true));
				Invalidate(BaseGlobals.MultiAdjust(_prevSensorLabelRect, true, true, true));
				Invalidate(BaseGlobals.MultiAdjust(_sensorLabelRect, true, true, true));
				Update();
			}
		}

		private void MoveSensorUp()
		{
			// The sensor shares the stop bar's vertical range 40..240; only its own refresh area
			// changes.
			if (_sensorY > _minStopbarY)
			{
				_sensorY--;
				Rectangle refreshRect = _sensorRefreshRect;
				LocateSensor();
				Invalidate(BaseGlobals.MultiAdjust(refreshRect, true, true, true));
				Invalidate(BaseGlobals.MultiAdjust(_sensorRefreshRect, true, true, true));
				Update();
			}
		}

		private void MoveSensorDown()
		{
			// Lower limit of the same shared range, y 240.
			if (_sensorY < _maxStopbarY)
			{
				_sensorY++;
				Rectangle refreshRect = _sensorRefreshRect;
				LocateSensor();
				Invalidate(BaseGlobals.MultiAdjust(refreshRect, true, true, true));
				Invalidate(BaseGlobals.MultiAdjust(_sensorRefreshRect, true, true, true));
				Update();
			}
		}

		private void MoveSensorLeft()
		{
			// Horizontal moves stop at x 19, an offset of −50.
			if (_sensorX > _minSensorX)
			{
				_sensorX--;
				Rectangle refreshRect = _sensorRefreshRect;
				LocateSensor();
				Invalidate(BaseGlobals.MultiAdjust(refreshRect, true, true, true));
				Invalidate(BaseGlobals.MultiAdjust(_sensorRefreshRect, true, true, true));
				Update();
			}
		}

		private void MoveSensorRight()
		{
			// Horizontal moves stop at x 119, an offset of +50.
			if (_sensorX < _maxSensorX)
			{
				_sensorX++;
				Rectangle refreshRect = _sensorRefreshRect;
				LocateSensor();
				Invalidate(BaseGlobals.MultiAdjust(refreshRect, true, true, true));
				Invalidate(BaseGlobals.MultiAdjust(_sensorRefreshRect, true, true, true));
				Update();
			}
		}

		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
            // ask for confirmation when closing without saving (same as pressing Cancel button)
			if (!this._closeMe)
			{
				this.OKUndoCancelClick(OKUndoCancel.OKUndoCancelResult.Cancel);
			}
			// _closeMe is true only if the Cancel path went ahead; otherwise the close is vetoed.
			if (this._closeMe)
			{
				base.OnClosing(e);
				return;
			}
			e.Cancel = true;
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			// Each press first clears all drag and pressed states and restores the 400 ms delay
			// before the first repeat.
			_dragStopbar = _dragSensor = false;
			_trafficButtonPressed = false;
			_moveStopbarUp = _moveStopbarDown = _moveSensorUp = _moveSensorDown = _moveSensorLeft = _moveSensorRight = false;
			_timer.Interval = 400;
			if (e.Button == MouseButtons.Left)
			{
				// The stop bar's hit band spans y − 3 to y + 2, one pixel taller than the drawn
				// bar.
				Rectangle rectangle = BaseGlobals.MultiAdjust(new Rectangle(_roadwayRect.X, _stopbarY - 3, _roadwayRect.Width, 6), true, true, true);
				// Sensor parts are tested first, so where they overlap the stop bar the sensor is
				// dragged.
				if (BaseGlobals.MultiAdjust(_sensorHandleRect, true, true, true).Contains(e.X, e.Y) || BaseGlobals.MultiAdjust(_sensorLabelRect, true, true, true).Contains(e.X, e.Y) || BaseGlobals.MultiAdjust(_beamRect, true, true, true).Contains(e.X, e.Y))
				{
					_dragSensor = true;
					_clickPoint = new Point(e.X, e.Y);	
				}
				else if (rectangle.Contains(e.X, e.Y) || BaseGlobals.MultiAdjust(_stopbarHandleRect, true, true, true).Contains(e.X, e.Y) || BaseGlobals.MultiAdjust(_stopbarLabelRect, true, true, true).Contains(e.X, e.Y))
				{
					_dragStopbar = true;
					_clickPoint = new Point(e.X, e.Y);
				}
				// These checks are separate from the drag checks; a hit moves once right away,
				// then the timer repeats the move until release.
				if (BaseGlobals.MultiAdjust(_stopbarUpRect, true, true, true).Contains(e.X, e.Y))
				{
					_moveStopbarUp = true;
					MoveStopbarUp();
					_timer.Enabled = true;
					Invalidate(BaseGlobals.MultiAdjust(_stopbarUpRect, true, true, true));
					Update();
				}
				else if (BaseGlobals.MultiAdjust(_stopbarDownRect, true, true, true).Contains(e.X, e.Y))
				{
					_moveStopbarDown = true;
					MoveStopbarDown();
					_timer.Enabled = true;
					Invalidate(BaseGlobals.MultiAdjust(_stopbarDownRect, true, true, true));
					Update();
				}
				else if (BaseGlobals.MultiAdjust(_sensorUpRect, true, true, true).Contains(e.X, e.Y))
				{
					_moveSensorUp = true;
					MoveSensorUp();
					_timer.Enabled = true;
					Invalidate(BaseGlobals.MultiAdjust(_sensorUpRect, true, true, true));
					Update();
				}
				else if (BaseGlobals.MultiAdjust(_sensorDownRect, true, true, true).Contains(e.X, e.Y))
				{
					_moveSensorDown = true;
					MoveSensorDown();
					_timer.Enabled = true;
					Invalidate(BaseGlobals.MultiAdjust(_sensorDownRect, true, true, true));
					Update();
				}
				else if (BaseGlobals.MultiAdjust(_sensorLeftRect, true, true, true).Contains(e.X, e.Y))
				{
					_moveSensorLeft = true;
					MoveSensorLeft();
					_timer.Enabled = true;
					Invalidate(BaseGlobals.MultiAdjust(_sensorLeftRect, true, true, true));
					Update();
				}
				else if (BaseGlobals.MultiAdjust(_sensorRightRect, true, true, true).Contains(e.X, e.Y))
				{
					_moveSensorRight = true;
					MoveSensorRight();
					_timer.Enabled = true;
					Invalidate(BaseGlobals.MultiAdjust(_sensorRightRect, true, true, true));
					Update();
				}
				else if (BaseGlobals.MultiAdjust(_trafficBtnRect, true, true, true).Contains(e.X, e.Y))
				{
					// Only the pressed look is shown here; the direction flips on release.
					_trafficButtonPressed = true;
					Invalidate(BaseGlobals.MultiAdjust(_trafficBtnRect, true, true, true));
					Update();
				}
			}
			base.OnMouseDown(e);
		}

	    protected override void OnMouseMove(MouseEventArgs e)
	    {
	        Rectangle refreshRect = _stopbarRefreshRect;
	        if (_dragStopbar)
	        {
	            // Mouse deltas are in scaled screen pixels; dividing by ZoomFactor × DpiFactor and
	            // rounding away from zero gives layout pixels, so a 5-pixel move at a factor of 2
	            // becomes 3.
	            int num = e.Y - _clickPoint.Y;
	            num = num < 0 ? (int)((double) num/(BaseGlobals.ZoomFactor*BaseGlobals.DpiFactor) - 0.5) : (int) ((double) num/(BaseGlobals.ZoomFactor*BaseGlobals.DpiFactor) + 0.5);
	            _stopbarY += num;
	            if (_stopbarY < _minStopbarY)
	            {
	                _stopbarY = _minStopbarY;
	            }
	            else if (_stopbarY > _maxStopbarY)
	            {
	                _stopbarY = _maxStopbarY;
	            }
	            else
	            {
	                // The anchor moves only when the new y is inside the range; when clamped it
	                // stays, so the next move is measured from it again.
	                _clickPoint.Y = e.Y;
	            }
	            LocateStopbar();
	            Invalidate(BaseGlobals.MultiAdjust(refreshRect, true, true, true));
	            Invalidate(BaseGlobals.MultiAdjust(_stopbarRefreshRect, true, true, true));
	            Invalidate(BaseGlobals.MultiAdjust(_prevSensorLabelRect, true, true, true));
	            Invalidate(BaseGlobals.MultiAdjust(_sensorLabelRect, true, true, true));
	            Update();
	        }
	        else if (_dragSensor)
	        {
	            refreshRect = _sensorRefreshRect;
	            int num2 = e.Y - _clickPoint.Y;
	            num2 = num2 < 0 ? (int) ((double) num2/(BaseGlobals.ZoomFactor*BaseGlobals.DpiFactor) - 0.5) : (int) ((double) num2/(BaseGlobals.ZoomFactor*BaseGlobals.DpiFactor) + 0.5);
	            _sensorY += num2;
	            if (_sensorY < _minStopbarY)
	            {
	                _sensorY = _minStopbarY;
	            }
	            else if (_sensorY > _maxStopbarY)
	            {
	                _sensorY = _maxStopbarY;
	            }
	            else
	            {
	                _clickPoint.Y = e.Y;
	            }
	            // The horizontal axis uses the same scaling, clamped to x 19..119.
	            int num3 = e.X - _clickPoint.X;
                num3 = num3 < 0 ? (int) ((double) num3/(BaseGlobals.ZoomFactor*BaseGlobals.DpiFactor) - 0.5) : (int) ((double) num3/(BaseGlobals.ZoomFactor*BaseGlobals.DpiFactor) + 0.5);
                _sensorX += num3;
	            if (_sensorX < _minSensorX)
	            {
	                _sensorX = _minSensorX;
	            }
	            else if (_sensorX > _maxSensorX)
	            {
	                _sensorX = _maxSensorX;
	            }
	            else
	            {
	                _clickPoint.X = e.X;
	            }
	            LocateSensor();
	            Invalidate(BaseGlobals.MultiAdjust(refreshRect, true, true, true));
	            Invalidate(BaseGlobals.MultiAdjust(_sensorRefreshRect, true, true, true));
	            Update();
	        }
	        base.OnMouseMove(e);
	    }

		protected override void OnMouseUp(MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				// Any left release ends auto-repeat.
				_timer.Enabled = false;
				// Only the first set flag is cleared and its button redrawn; OnMouseDown sets at
				// most one.
				if (_moveStopbarUp)
				{
					_moveStopbarUp = false;
					Invalidate(BaseGlobals.MultiAdjust(_stopbarUpRect, true, true, true));
					Update();
				}
				else if (_moveStopbarDown)
				{
					_moveStopbarDown = false;
					Invalidate(BaseGlobals.MultiAdjust(_stopbarDownRect, true, true, true));
					Update();
				}
				else if (_moveSensorUp)
				{
					_moveSensorUp = false;
					Invalidate(BaseGlobals.MultiAdjust(_sensorUpRect, true, true, true));
					Update();
				}
				else if (_moveSensorDown)
				{
					_moveSensorDown = false;
					Invalidate(BaseGlobals.MultiAdjust(_sensorDownRect, true, true, true));
					Update();
				}
				else if (_moveSensorLeft)
				{
					_moveSensorLeft = false;
					Invalidate(BaseGlobals.MultiAdjust(_sensorLeftRect, true, true, true));
					Update();
				}
				else if (_moveSensorRight)
				{
					_moveSensorRight = false;
					Invalidate(BaseGlobals.MultiAdjust(_sensorRightRect, true, true, true));
					Update();
				}
				else if (_trafficButtonPressed)
				{
					// Releasing the traffic button toggles between direction 1 (down) and 2 (up).
					_trafficButtonPressed = false;
					if (_trafficMovingUpward)
					{
						_trafficMovingUpward = false;
						_trafficDirection = 1;
					}
					else
					{
						_trafficMovingUpward = true;
						_trafficDirection = 2;
					}
					Invalidate(BaseGlobals.MultiAdjust(_trafficBtnRect, true, true, true));
				}
				// A full repaint after a drag clears any leftovers from the incremental
				// invalidations.
				if (_dragStopbar || _dragSensor)
				{
					_dragStopbar = _dragSensor = false;
                    Refresh();
				}
			}
			base.OnMouseUp(e);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
            // Graphics for the memory bitmap
            Graphics gb = Graphics.FromImage(_bitmap);
            // Create a new event arg using the memory bitmap
            PaintEventArgs pe = new PaintEventArgs(gb, e.ClipRectangle);
            // clear the background
            BaseGlobals.FillRectangle(gb, BackColor, 0, 1, 237 - BaseGlobals.ReferencePt.X, 290 - BaseGlobals.ReferencePt.Y, true);
			// The base class paints into the off-screen bitmap through the substituted event args.
			base.OnPaint(pe);

         
			Font regFont = new Font("Tahoma", 8f, FontStyle.Bold);
			Font smlFont = new Font("Tahoma", 7f, FontStyle.Bold);
			Color color = Color.Black;
			int num = 0;
			// Captions move one pixel right when not running on the full framework.
			if (!BaseGlobals.FullFramework)
			{
				num++;
			}
            BaseGlobals.DrawString(gb, QUATEVOLanguage.QUATEVOStrings.STR("Traffic"), regFont, color, 186 + num, 8, true);
            BaseGlobals.DrawString(gb, QUATEVOLanguage.QUATEVOStrings.STR("Stop bar"), regFont, color, 183 + num, 61, true);
            BaseGlobals.DrawString(gb, QUATEVOLanguage.QUATEVOStrings.STR("Sensor"), regFont, color, 185 + num, 131, true);
            BaseGlobals.DrawString(gb, QUATEVOLanguage.QUATEVOStrings.STR("Height"), regFont, color, 186 + num, 205, true);
			// Order matters: the road is drawn before the stop bar, traffic and sensor so they
			// overlay it.
			DrawBumpers(ref gb);
			DrawTrafficButton(ref gb);
			DrawRoadway(ref gb);
			DrawStopbar(ref gb);
			DrawTraffic(ref gb);
			DrawSensor(ref gb);
			if(QUATEVODriver.MetricUnits){
				BaseGlobals.DrawString(gb, QUATEVOLanguage.QUATEVOStrings.STR("units = meters"), smlFont, color, 158 + num, 256, true);
			}else{				
				BaseGlobals.DrawString(gb, QUATEVOLanguage.QUATEVOStrings.STR("units = feet"), smlFont, color, 173 + num, 256, true);
			}
			// The finished frame is copied to the screen in one draw, then the bitmap graphics are
			// released.
			e.Graphics.DrawImage(_bitmap, 0, 0);
            gb.Dispose();
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
            // if the bitmap doesn't exist, create it
            if (_bitmap == null)
            {
                // The bitmap is created once, at the form's size, on the first background paint;
                // OnPaint draws into it.
                _bitmap = new Bitmap(Width, Height);
            }
            // Graphics for the memory bitmap
            Graphics gb = Graphics.FromImage(_bitmap);
            // Create a new event arg using the memory bitmap
            PaintEventArgs pe = new PaintEventArgs(gb, e.ClipRectangle);

            base.OnPaintBackground(pe);
			// Draws the bottom bar graphic into the bitmap after the base background.
			BaseGlobals.DrawIcon(gb, _barIcon, 0, 268, true);
            gb.Dispose();


        }

		/// <summary>
		/// OK is the save action. Cancel restores the values last read from the device and closes
		/// without sending anything.
		/// </summary>
		private void OKUndoCancelClick(OKUndoCancel.OKUndoCancelResult result)
		{
            // Cancel asks for confirmation only when something changed; answering no keeps the
            // form open.
            if (result == OKUndoCancel.OKUndoCancelResult.Cancel)
            {
                if (ChangesMade)
                {
                    MessageDlg messageDlg = new MessageDlg(QUATEVOLanguage.QUATEVOStrings.STR("Close without saving changes?"), 
                                                                MessageDlg.Button.YesNo, true, ActualBounds);
                    messageDlg.Text = QUATEVOLanguage.QUATEVOStrings.STR("Close?");
                    messageDlg.Icon = IconCE;
                    messageDlg.ShowDialog();
                    if (!messageDlg.Result)
                    {
                        return;
                    }
                }
                // Passing true skips the repaint because the form is about to close.
                UndoChanges(true);
                _closeMe = true;
                Close();
            }
            else if (result == OKUndoCancel.OKUndoCancelResult.OK)
			{
				if (ChangesMade)
				{
					// Built from the query's response payload, so fields not set here keep the
					// device's values; this needs the successful query from construction.
					SM0_SetADAlgorithmParametersMsg sM0_SetADAlgorithmParametersMsg = new SM0_SetADAlgorithmParametersMsg(_sn0ParametersMsg.ResponsePacket.Payload);
					// Height is sent truncated to whole feet.
					sM0_SetADAlgorithmParametersMsg.SensorHeight = (int)_height;
					sM0_SetADAlgorithmParametersMsg.StopbarRange = _distance;
					sM0_SetADAlgorithmParametersMsg.SensorOffset = _offset;
					sM0_SetADAlgorithmParametersMsg.TrafficDirection = _trafficDirection;
					sM0_SetADAlgorithmParametersMsg.BeamDirection = SensorSetupInfo.BeamDirection.Upstream;
					// Retries until the send succeeds or the user declines Retry; declining
					// returns without closing, so the edits stay on screen.
					while (true)
					{
						Cursor.Current = Cursors.WaitCursor;
                        Refresh();
						if (sM0_SetADAlgorithmParametersMsg.Communicate())
						{
							break;
						}
						Cursor.Current = Cursors.Default;
						MessageDlg messageDlg2 = new MessageDlg(QUATEVOLanguage.QUATEVOStrings.STR("Failed to save changes!"), MessageDlg.Button.Retry, true, ActualBounds);

                        messageDlg2.Icon = IconCE;
						messageDlg2.Text = QUATEVOLanguage.QUATEVOStrings.STR("Save failed...");
						messageDlg2.ShowDialog();
						if (!messageDlg2.Result)
						{
							return;
						}
					}
					Cursor.Current = Cursors.Default;
					// After a successful send, the shared setup info is replaced with a new object
					// holding the values just sent.
					QUATEVODriver._sensorSetupInfo = new SensorSetupInfo();
					QUATEVODriver._sensorSetupInfo._trafficDirection = (SensorSetupInfo.TrafficDirection)((byte)sM0_SetADAlgorithmParametersMsg.TrafficDirection);
					QUATEVODriver._sensorSetupInfo._beamDirection = sM0_SetADAlgorithmParametersMsg.BeamDirection;
					QUATEVODriver._sensorSetupInfo._distanceToStopBar = sM0_SetADAlgorithmParametersMsg.StopbarRange;
					QUATEVODriver._sensorSetupInfo._distanceToLaneCenter = sM0_SetADAlgorithmParametersMsg.SensorOffset;
					QUATEVODriver._sensorSetupInfo._distanceAboveRoad = sM0_SetADAlgorithmParametersMsg.SensorHeight;
					QUATEVODriver._sensorSetupInfo._virtualLength = sM0_SetADAlgorithmParametersMsg.VirtualLength;
				}
				// The distance warning is shown whenever the distance differs from the value read.
				if (_prevDistance != _distance)
				{
					MessageDlg messageDlg3 = new MessageDlg(QUATEVOLanguage.QUATEVOStrings.STR("New sensor location may affect channel configuration."), MessageDlg.Button.OK, true, ActualBounds, 3000, 200, 80);
					messageDlg3.Icon = IconCE;
					messageDlg3.Text = QUATEVOLanguage.QUATEVOStrings.STR("Warning...");
					messageDlg3.ShowDialog();
				}
				_closeMe = true;
				Close();
				return;				
			}
			else if (result == OKUndoCancel.OKUndoCancelResult.Undo)
			{
				// Undo restores the read values but keeps the form open and repaints.
				UndoChanges(false);
				return;
			}
		}

		private void TimerTick(object sender, EventArgs e)
		{
			// After the first 400 ms tick, later ticks come every 100 ms; each set flag moves its
			// item one pixel.
			_timer.Interval = 100;
			if (_moveStopbarUp)
			{
				MoveStopbarUp();
			}
			if (_moveStopbarDown)
			{
				MoveStopbarDown();
			}
			if (_moveSensorUp)
			{
				MoveSensorUp();
			}
			if (_moveSensorDown)
			{
				MoveSensorDown();
			}
			if (_moveSensorLeft)
			{
				MoveSensorLeft();
			}
			if (_moveSensorRight)
			{
				MoveSensorRight();
			}			
		}

		private void UndoChanges(bool skipUpdate)
		{
			// Starts from the same defaults as FetchConfigSettings and replays the stored values
			// through the same placement math.
			this._stopbarX = 69;
			this._stopbarY = 140;
			this._sensorY = 140;
			this._sensorX = 69;
			this._height = this._prevHeight;
			if (QUATEVODriver.MetricUnits)
			{
				float num = this._height * 0.3048f;
				// The metric display falls back to 5.2 m when the stored height converts to a
				// value outside 5.2..12.2 m.
				if (num < 5.2f || num > 12.2f)
				{
					num = 5.2f;
				}
				this._heightBox.InputString = string.Format("{0:00.0}", (object)System.Math.Abs(num));
			}
			else
			{


				// The imperial height falls back to 17 feet outside 17..40.
				if (this._height < 17f || this._height > 40f)
				{
					this._height = 17f;
				}
				this._heightBox.InputString = string.Format("{0:00}", (object)System.Math.Abs(this._height));
			}
			this._distance = this._prevDistance;
			if (this._distance > 1000 || this._distance < -1000)
			{
				this._distance = 0;
			}
			int num2 = this._distance / 5;
			this._stopbarY += num2 / 2;
			this._sensorY = this._stopbarY - num2;
			this._offset = this._prevOffset;
			if (this._offset > 50 || this._offset < -50)
			{
				this._offset = 0;
			}
			this._sensorX += this._offset;
			this._trafficDirection = this._prevTrafficDirection;
			if (this._trafficDirection == 2)
			{
				this._trafficMovingUpward = true;
			}
			else
			{
				this._trafficMovingUpward = false;
			}
			this.Invalidate(BaseGlobals.MultiAdjust(this._trafficBtnRect, true, true, false));
			// Rebuilds the rectangles and overwrites _distance and _offset from the restored pixel
			// positions.
			this.LocateStopbar();
			if (!skipUpdate)
			{
				this.Refresh();
			}			
		}
		#endregion

		private void TrafficTimerTick(object sender, EventArgs e)
		{
			// The current icon area is kept so it can be erased after the move.
			Rectangle rectangle = _trafficRect;
			// The interval is reset on each tick; only a wrap sets the longer pause.
			_trafficTimer.Interval = 110;
			bool redraw = true;
			if (_trafficMovingUpward)
			{
				_trafficY--;
				// On a wrap the icon jumps to the other end, the next tick waits 510 ms and the
				// new spot is not invalidated, so the icon vanishes during the pause and reappears
				// on the next step.
				if (_trafficY < _minTrafficY)
				{
					_trafficY = _maxTrafficY;
					_trafficTimer.Interval = 510;
					redraw = false;
				}
				_trafficRect.Y = _trafficY;
			}
			else
			{
				_trafficY++;
				if (_trafficY > _maxTrafficY)
				{
					_trafficY = _minTrafficY;
					_trafficTimer.Interval = 510;
					redraw = false;
				}
				_trafficRect.Y = _trafficY;
			}
			if (redraw)
			{
				Invalidate(BaseGlobals.MultiAdjust(_trafficRect, true, true, true));
				Update();
			}
			// The old position is invalidated on every tick to erase the previous icon.
			Invalidate(BaseGlobals.MultiAdjust(rectangle, true, true, true));
			Update();
		}
	}
}
