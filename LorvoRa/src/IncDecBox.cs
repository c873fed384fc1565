using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace LorvoRa
{
	/// <summary>
	/// IncDecBox allows the user to edit a compound set of numbers, including hours, minutes, degrees,
	/// seconds, decimal hours, and decimal degrees. It also allows editing of simple floating
	/// and integer numbers. The underlying NumericInput widget defines a format string that defines the output
	/// representation. Widgets are selected by clicking directly on them, or by using the tab key.
	/// The arrow keys or the spinner at the right side will modify the values. When using the keyboard,
	/// the user will not be able to enter nonsense: e.g. if they just type '4', it will not jump to '45' but
	/// rather become '04', assuming that the user realizes the effect and now types a '5'.
	/// The IncDecBox allows whitespace as an alternate to the format separator and ignores the zero precision
	/// point character.
	/// </summary>
	public class IncDecBox : Control
	{
		/// <summary>
		/// Handlers receive the selected field index, its integer value and its floating value.
		/// </summary>
		public delegate void IncDecBoxEvent(int field, int val, double fval);
		public delegate void IncDecTextEvent(string text);
		SpinCtrl _spinner = null;
		NumericInput _numInput = null;
		Timer _spinTimer = null;
		bool _spinUpPressed = false;
		bool _spinDownPressed = false;
		bool _readOnly = false;
		Rectangle _prevLayout;
		bool _displaySIP = false;
		bool _spinnerVisible = false;
		bool _adjust = false;
		bool _skipInit = false;
		private event IncDecBoxEvent _incDecBoxChanged = null;
		private event IncDecBoxEvent _incremented = null;
		private event IncDecBoxEvent _decremented = null;
		private event IncDecTextEvent _incDecTextChanged = null;
		public event IncDecBoxEvent IncDecBoxChanged
		{
			add
			{
				lock (this)
				{
					_incDecBoxChanged += value;
				}
			}
			remove
			{
				lock (this)
				{
					_incDecBoxChanged -= value;
				}
			}
		}

		
		public event IncDecBoxEvent Incremented
		{
			add
			{
				lock (this)
				{
					_incremented += value;
				}
			}
			remove
			{
				lock (this)
				{
					_incremented -= value;
				}
			}
		}

		
		public event IncDecBoxEvent Decremented
		{
			add
			{
				lock (this)
				{
					_decremented += value;
				}
			}
			remove
			{
				lock (this)
				{
					_decremented -= value;
				}
			}
		}

		
		public event IncDecTextEvent IncDecTextChanged
		{
			add
			{
				lock (this)
				{
					_incDecTextChanged += value;
				}
			}
			remove
			{
				lock (this)
				{
					_incDecTextChanged -= value;
				}
			}
		}

		/// <summary>
		/// Constructor, supply format string.
		/// The format string is a mandatory parameter. In most situations, the IncDecBox will
		/// adjust itself to the actual number of fields.
		/// Format strings:
		/// 1) the general string, terminated by an asterisk (or more than one) is interpreted as a freeform
		/// number, editable with the number of digits defined by the number following the S, with the number of decimals defining
		/// the number of decimals the user will be able to enter.:
		/// Example: "6S2*": the freeform number will be 6 digits long, and will allow the user to enter 4 decimals.
		/// If a + or - sign follows the last * in the format string, then the user will be able to toggle negative/positive sign.
		/// The + sign means that the current value is positive, but a leading plus sign will be displayed in the box.
		/// 2) DMS string
		/// "2D2M3S": Indicates separate editing sectiions for degrees, arc minutes, and arc seconds:
		/// "XX:XX:XXX" e.g. 39:45:54.453: Indicates separate editing sectiions for degrees, arc minutes, and arc seconds:
		/// NOTE: The field for DEG can be 3 digits long for a range of -180 to +180, while all other fields must be 2 digits long.
		/// Additionally, we introduce two new DMS formats that will show a leading '+' for positive values, or show a '-' 
		/// sign for all values (only the DEG field which is 3 characters wide can be negative, and it will be displayed with a leading '-' sign if so)
		/// "3D+2M2S" will show the following: e.g. +39:42:13
		/// "3D-2M2S" will show the following: e.g. -39:42:13 or 39:42:13 (the first is negative, the second is zero, or positive)
		/// 3) the HMS string:
		/// "2H2M3S" shows only HOURS, MINUTES, SECONDS fields. NOTE: Only HOURS field can be a 3-digit editor: range is between -180 and +180.
		/// "XX:XX:XXX": that format string will have the same effect.
		/// <param name="formatString">Format string, describes the format of the input: either "2H1M*" or "XX:XX:XX.XX".</param>
		/// </summary>
		public IncDecBox(string formatString)
		{
			// The SIP is hidden both before and after construction so the new control never leaves
			// the keyboard open.
			ShowSip(false); 
			// Spinner
			_spinner = new SpinCtrl();
			_prevLayout = this.Bounds;

			// Input
			this._readOnly = false;
			this._numInput = new NumericInput(formatString,this._readOnly);
			// The layout cache is reset to empty so the first AdjustLayout always sees a change
			// and sets the bounds.
			this._prevLayout = new Rectangle(0,0,0,0);

			// Internal Events
			_spinner.DownSpinPressed += new SpinCtrl.SpinEvent(SpinnerDownSpinPressed);
			_spinner.DownSpinReleased += new SpinCtrl.SpinEvent(SpinnerDownSpinReleased);
			_spinner.UpSpinPressed += new SpinCtrl.SpinEvent(SpinnerUpSpinPressed);
			_spinner.UpSpinReleased += new SpinCtrl.SpinEvent(SpinnerUpSpinReleased);
			this.EnabledChanged += new EventHandler(IncDecBoxEnabledChanged);

			_spinTimer = new Timer();
			// The first repeat waits 300 ms; SpinTimerTick then drops the interval to 100 ms, so
			// holding a spinner arrow accelerates.
			_spinTimer.Interval = 300;
			_spinTimer.Enabled = false;
			_spinTimer.Tick += new EventHandler(SpinTimerTick);
			_spinUpPressed = false;
			_spinDownPressed = false;

			// Controls
			this.Controls.Add(_spinner);
			this.Controls.Add(_numInput);
			this._spinner.TabStop = false;
			this._numInput.TabStop = false;
			// Child controls take no tab stops, so tabbing reaches this box as one unit and
			// OnGotFocus picks the first field.
			this.TabStop = true; // only the incdec tab stop will matter


			// Move layout
			this._numInput.Enabled = true;
			this._numInput.Visible = true;
			this._spinner.Enabled = true;
			this._spinner.Visible = true;

			// Events
			this._numInput.IncrementEvent += new NumericInput.InputCtrlEvent(InputBoxIncremented);
			this._numInput.DecrementEvent += new NumericInput.InputCtrlEvent(InputBoxDecremented);
			this._numInput.KeyInputEvent += new NumericInput.InputCtrlEvent(InputBoxChanged);
			this._numInput.MouseDown += new MouseEventHandler(NumInputMouseDown);
			this._numInput.TextChanged += new EventHandler(NumInputTextChanged);
			this.KeyPress += new KeyPressEventHandler(InputKeyPress);

			this.Visible = true;
			// With SpinnerVisible set to true, the spinner is counted in the width unless the
			// box is read-only.
			this.SpinnerVisible = true;
			this.ReadOnly = false;
			_skipInit = false;
			this.Font = BaseGlobals.MultiAdjust("Tahoma",8,FontStyle.Bold,true,true);
			// Magnify runs after the font is set so the input control sizes itself to the final
			// font before the layout is computed.
			Magnify();
			ShowSip(false);
		}
		
		private void InputKeyPress(object sender, KeyPressEventArgs e)
		{
			_numInput.InputKeyPress(e);
		}

		public bool Adjust
		{
			set { this._adjust = value; }
		}

		public bool ReadOnly
		{ 
			set 
			{ 
				bool prev = _readOnly;
				this._readOnly = value; 
				// The spinner is shown or hidden only on an actual change, but the layout is
				// recomputed every time.
				if (prev != this._readOnly)
				{
					this._numInput.ReadOnly = this._readOnly;
					if (_readOnly)
					{
						_spinner.Visible = false;
					}
					else
					{
						if (Visible)
							_spinner.Visible = true;
						else
							_spinner.Visible = false;
					}
				}
				AdjustLayout();
			}
			get
			{
				return _readOnly;
			}
		}
		public string FormatString
		{
			get { return _numInput.FormatString; }
			set
			{
				_numInput.FormatString = value;
				AdjustLayout();
			}
		}
		
		public string InputString
		{
			set
			{
				if (this._numInput.CurrentString != value)
					_numInput.CurrentString = value;
			}
			get
			{
				return _numInput.CurrentString;
			}
		}
		public string[] FieldStrings
		{
			get
			{
				return _numInput.FieldStrings;
			}
		}
		public int[] FieldValues
		{
			get { return _numInput.FieldValues; }
		}
		public double[] FieldFloatValues
		{
			get { return _numInput.FieldFloatValues; }
		}
		public double[] FieldMinValues
		{
			get { return _numInput.FieldMinimums;}
			set
			{
				_numInput.FieldMinimums = value;
				// Layout follows min and max changes only when Adjust is set, so callers can set
				// several limits and resize once.
				if (_adjust)
					AdjustLayout();
			}
		}
		public double[] FieldMaxValues
		{
			get { return _numInput.FieldMaximums;}
			set
			{
				_numInput.FieldMaximums = value;
				if (_adjust)
					AdjustLayout();
			}
		}
		public bool[] NegativeFields
		{
			get { return _numInput.NegativeFields;}
			set
			{
				_numInput.NegativeFields = value;
				AdjustLayout();
			}
		}
		public bool[] WrapFields
		{
			get { return _numInput.WrapFields;}
			set
			{
				_numInput.WrapFields = value;
			}
		}
		public int[] PrecisionFields
		{
			get { return _numInput.PrecisionFields; }
			set
			{
				_numInput.PrecisionFields = value;
				AdjustLayout();
			}
		}
		public override string Text
		{
			set { InputString = value; }
			get { return _numInput.CurrentString; }
		}
		public bool DisplaySIP
		{
			set { _displaySIP = value; }
			get { return _displaySIP; }
		}
		public bool SpinnerVisible
		{
			set 
			{
				bool prev = this._spinner.Visible;
				this._spinnerVisible = value;
				if (!value)
					this._spinner.Visible = false;

				if (value != prev)
					this.AdjustLayout();
			}
			get { return _spinnerVisible;}
		}
		public bool AllowKeyInput
		{
			set { _numInput.AllowKeyInput = value; }
			get { return _numInput.AllowKeyInput; }
		}
		/// <summary>
		/// Simulate incrementing as if the user had used the UP arrow key. Movement is subject to wrapping.
		/// </summary>
		private void SpinnerUpSpinPressed()
		{
			if (!this.Focused)
				this.Focus();

			this._numInput.SetInitialSelection();
			_spinUpPressed = true;
			// One step happens right away on press, so a short tap still changes the value before
			// the timer first fires.
			SpinTimerTick(null,null); // simulate a click
			_spinTimer.Interval = 300;
			_spinTimer.Enabled = true;
		}
		private void SpinnerUpSpinReleased()
		{
			this._numInput.SetInitialSelection();
			_spinUpPressed = false;
			_spinTimer.Enabled = false;
		}

		private void SpinnerDownSpinPressed()
		{
			if (!this.Focused)
				this.Focus();
			
			this._numInput.SetInitialSelection();
			_spinDownPressed = true;
			SpinTimerTick(null,null); // simulate a click
			_spinTimer.Interval = 300;
			_spinTimer.Enabled = true;
		}
		private void SpinnerDownSpinReleased()
		{
			_spinDownPressed = false;
			_spinTimer.Enabled = false;
		}
		private void SpinTimerTick(object sender, EventArgs e)
		{
			if (_spinTimer.Interval != 100)
				_spinTimer.Interval = 100;
			// Down takes priority when both flags are set; with neither set the timer stops
			// itself.
			if (_spinDownPressed)
			{
				_numInput.Decrement();
			}
			else if (_spinUpPressed)
			{
				_numInput.Increment();
			}
			else
				_spinTimer.Enabled = false;
		}

		/// <summary>
		/// Enabled mouse input and spinner input when the Box is enabled.
		/// </summary>
		private void IncDecBoxEnabledChanged(object sender, EventArgs e)
		{
			if (this.Enabled)
			{
				this._numInput.Enabled = true;
				this._spinner.Enabled = true;
			}
			else
			{
				this._numInput.Enabled = false;
				this._spinner.Enabled = false;
			}
			this.AdjustLayout();
			this._numInput.Invalidate();
			this._numInput.Update();
			this._spinner.Invalidate();
			this._spinner.Update();
		}
		
		private void InputBoxIncremented()
		{
			if (_incremented != null)
			{
				// A field index of -1 means nothing is selected, and no event is raised because
				// indexing the arrays would fail.
				if (_numInput.FieldSelected > -1)
				{
					_incremented(this._numInput.FieldSelected,this._numInput.FieldValues[_numInput.FieldSelected], _numInput.FieldFloatValues[_numInput.FieldSelected]);
				}
			}
			if (_incDecBoxChanged != null)
			{
				if (_numInput.FieldSelected > -1)
				{
					_incDecBoxChanged(this._numInput.FieldSelected,this._numInput.FieldValues[_numInput.FieldSelected],_numInput.FieldFloatValues[_numInput.FieldSelected]);
				}
			}
		}
		private void NumInputTextChanged(object sender, EventArgs e)
		{
			if (_incDecTextChanged != null)
			{
				_incDecTextChanged((string)this._numInput.Text);
			}
		}
		private void InputBoxDecremented()
		{
			if (_decremented != null)
			{
				if (_numInput.FieldSelected > -1)
				{
					_decremented(this._numInput.FieldSelected,this._numInput.FieldValues[_numInput.FieldSelected],_numInput.FieldFloatValues[_numInput.FieldSelected]);
				}
			}
			if (_incDecBoxChanged != null)
			{
				if (_numInput.FieldSelected > -1)
				{
					_incDecBoxChanged(this._numInput.FieldSelected,this._numInput.FieldValues[_numInput.FieldSelected],_numInput.FieldFloatValues[_numInput.FieldSelected]);
				}
			}
		}
		/// <summary>
		/// Unlike the increment path this does not check FieldSelected, so it relies on key input
		/// only arriving while a field is selected.
		/// </summary>
		private void InputBoxChanged()
		{
			if (_incDecBoxChanged != null)
			{
				_incDecBoxChanged(this._numInput.FieldSelected, this._numInput.FieldValues[_numInput.FieldSelected], _numInput.FieldFloatValues[_numInput.FieldSelected]);
			}
		}
		protected override void OnLostFocus(EventArgs e)
		{
			// Clear all selections
			this._numInput.ClearSelections(null,null);
			if (this.DisplaySIP)
				this.ShowSip(false);
		}
		/*
		 * Control got the focus (but not by mouse control)
		 */
		protected override void OnGotFocus(EventArgs e)
		{
			// Display the first field selection
			if (!_skipInit)
				this._numInput.SetInitialSelection();
			else
				_skipInit = false;
		}
		/*
		 * Mouse moved over input and got focus
		 */
		private void NumInputMouseDown(object sender, MouseEventArgs e)
		{
			// Set initial selection for mouse movement to the focused incdecbox.
			if (!this.Focused)
			{	
				// The flag makes the OnGotFocus from this Focus call keep the field chosen by the
				// click instead of resetting to the first field.
				_skipInit = true;
				this.Focus();
				if (this.DisplaySIP)
					this.ShowSip(true);
			}
		}
		/*
		 * Control Overrides
		 */
		public override Font Font
		{
			get
			{
				return base.Font;
			}
			set
			{
				base.Font = value;
				_numInput.Font = value;
				this.Height = _spinner.Height = _numInput.Height;
				this.BackColor = Color.White;
				// Outside the full framework the background is black and the spinner height is
				// reapplied after the white default.
				if (!BaseGlobals.FullFramework)
				{
					this.BackColor = Color.Black;
					this._spinner.Height = this._numInput.Height;
				}
			}
		}
		private void AdjustLayout()
		{
			int wid = 0;
			// The width counts the spinner only when it can be used; a read-only box is just as
			// wide as its input.
			if ((!ReadOnly)&&(this.SpinnerVisible))
			{
				wid = _numInput.Width + _spinner.Width ;
				if (!_spinner.Visible)
					_spinner.Show();
			}
			else
			{
				wid = _numInput.Width;
			}
			Rectangle r;
			Point pt = this.Location;
				r = new Rectangle(pt.X,this.Location.Y,wid,_numInput.Height);

			// Bounds are written only when the computed rectangle differs from the last one, which
			// avoids resize loops and repaints.
			if ((r.Width != this._prevLayout.Width)||
				(r.Height != this._prevLayout.Height)||
				(r.X != this._prevLayout.X)||
				(r.Y != this._prevLayout.Y))
			{
				// the actual size does NOT include the scroll buttons!!!
				// The input will always be the field count, times the field width (the recalculate will just adjust the count of fields without
				// changing the edit field control width).
				if (BaseGlobals.ZoomFactor == 1.0)
					this.Bounds = new Rectangle(this.Location.X,this.Location.Y,wid-2,_numInput.Height);
				else
					this.Bounds = new Rectangle(this.Location.X,this.Location.Y,wid-2,_numInput.Height);


				if (BaseGlobals.FullFramework)
				{
					// The spinner overlaps the input by 3 pixels, and together with the width
					// reduced by 2 the two parts share borders without a gap.
					this._spinner.Location = new Point(_numInput.Width-3,0);
					if (this._spinner.Height != this._numInput.Height)
						this._spinner.Height = this._numInput.Height;
				}
				else
				{
					this._spinner.Location = new Point(_numInput.Width-3,0);
				}
				_prevLayout = this.Bounds;
			}
		}

		/*
		 * Miscellaneous
		 */
		/// <summary>
		/// Switch SIP on or off.
		/// </summary>
		[DllImport("coredll.dll")]
		protected static extern bool SipShowIM(int dwFlag);
		public void ShowSip(bool show)
		{
			// Is the sip supported at all?
			if (Environment.OSVersion.Platform == PlatformID.WinCE)
			{
				// This box shows the keyboard even when read-only, unlike BrowseCtrl.
				if (show) // note: even when read-only, sip is wanted.
				{
					// Show the Soft Input Panel (SIP).
					SipShowIM(0x00000001);
				}
				else
				{
					// Hide the Soft Input Panel (SIP).
					SipShowIM(0x00000000);
				}
			}
		}
		public void Magnify()
		{
			this._numInput.ResizeInputCtrl();
			this.AdjustLayout();
			this.Refresh();
		}
	}
}
