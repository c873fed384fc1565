/*
 * Shows a dialog for editing a slice of an integer threshold array, listing one row per array
 * index from first to last in reverse order, with a distance label and the current value. The user
 * selects rows, picks an edit mode with three radio buttons (add or subtract, percent, or absolute
 * value), and presses Enter to change the listed values. Undo reloads the values from the stored
 * array, and OK writes the edited values back into that same array before raising PopupClosed. The
 * list rows and the array are linked only by position: row 0 holds index last and the final row
 * holds index first, and every read-back loop depends on that order.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using QUATEVOLanguage;
using LorvoRa;
using QUATEVOProtocol;

namespace QUATEVOJobs   
{
	/// <summary>
	/// Callers read UpdatedSensitivity, PopupChanged and _okClicked after PopupClosed fires to
	/// learn whether the edits were kept.
	/// </summary>
	public class SensitivityPopup : BaseDlgBox
	{	
		public delegate void SensitivityPopupEvent();

		private Button _okBtn;
		private Button _cancelBtn;
		private Button _undoBtn;
		private Button _enterBtn;
		private Button _selectBtn;
		private IncDecBox  _plusminusBox;
		private IncDecBox  _percentBox;
		private IncDecBox  _valueBox;
		private CALDAVIOBaseRadioButton _plusminusRdo;
		private CALDAVIOBaseRadioButton _percentRdo;
		private CALDAVIOBaseRadioButton _valueRdo;
		private SensitivityList _listBox;
		/// <summary>
		/// Holds the caller's array itself, not a copy, so OK's writes into it are visible to the
		/// caller; Undo also reads its original values from here.
		/// </summary>
		private int[] _origData;
		/// <summary>
		/// Set by Enter when at least one row is selected, and cleared by Undo and Cancel; OK
		/// writes back only while it is true.
		/// </summary>
		private bool _popupChanged;
		/// <summary>
		/// Bounds of the edited index range; _last keeps the caller's value even when FillList
		/// clamps it, and the write-back loops stop on the row count instead.
		/// </summary>
		private int _first;
		private int _last;
		public bool _okClicked;
		private CALDAVIOBaseLabel _helpLbl;
		public bool _metric;
		
		public SensitivityPopup( int first, int last, int[] data ,bool metric)
		{
			this.Width	= BaseGlobals.MultiAdjust( 192 , true , true );
			this.Height	= BaseGlobals.MultiAdjust( 255 , true , true );

			this.Title = QUATEVOStrings.STR("Edit Sensitivity Thresholds" );
			this.ShowTitleBar = true;
			
			Font font = BaseGlobals.MultiAdjust( new Font("Tahoma", 8 , System.Drawing.FontStyle.Bold) , true , true );
			_origData = data;
			_first = first;
			_last = last;
                        _metric = metric;

			_listBox = new SensitivityList();
			_listBox.Font = font;
			_listBox.Bounds = BaseGlobals.MultiAdjust( new Rectangle( 8, 33, 110, 180 ) , true , true , false );
			_listBox.Columns.Add(BaseGlobals.MultiAdjust(40, true, true));
			_listBox.Columns.Add(BaseGlobals.MultiAdjust(50, true, true));

			Font tmpFont = new Font("Tahoma", 8 , System.Drawing.FontStyle.Bold);
			// The argument differs for each radio button; +/- starts checked, so Enter adds or
			// subtracts until another mode is chosen.
			_plusminusRdo  = new CALDAVIOBaseRadioButton(1);
			_plusminusRdo.Font = tmpFont;
			_plusminusRdo.Text = "+/-";
			_plusminusRdo.Bounds = BaseGlobals.MultiAdjust( new Rectangle( 128 , 55 , 50 , 18 ) , true , true , false );
			_plusminusRdo.TextBounds = new Rectangle( 128 , 55 , 50 , 18 );
			_plusminusRdo.Checked = true;
			_plusminusRdo.Click += new System.EventHandler( RadioClick );
			
			_percentRdo  = new CALDAVIOBaseRadioButton(2);
			_percentRdo.Font = tmpFont;
			_percentRdo.Text = "%";
			_percentRdo.Bounds = BaseGlobals.MultiAdjust( new Rectangle( 128 , 72 , 50 , 18 ) , true , true , false );
			_percentRdo.TextBounds = new Rectangle( 128 , 72 , 50 , 18 );
			_percentRdo.Click += new System.EventHandler( RadioClick );
			
			_valueRdo  = new CALDAVIOBaseRadioButton(3);
			_valueRdo.Font = tmpFont;
			_valueRdo.Text = QUATEVOStrings.STR("Value" );
			_valueRdo.Bounds = BaseGlobals.MultiAdjust( new Rectangle( 128 , 89 , 55 , 18 ) , true , true , false );
			_valueRdo.TextBounds = new Rectangle( 128 , 89 , 55 , 18 );
			_valueRdo.Click += new System.EventHandler( RadioClick );
			
			// The three input boxes sit at almost the same spot and only one is visible at a time;
			// this one alone allows negative input, from -65535 to 65535, so it can lower values.
			_plusminusBox = new IncDecBox("65535");
			_plusminusBox.ReadOnly = false;
                        _plusminusBox.Location = BaseGlobals.MultiAdjust(new Point(121, 110), true, true, false);
			_plusminusBox.NegativeFields = new bool[]{true};
			_plusminusBox.FieldMinValues[0] = -65535;
			_plusminusBox.FieldMaxValues[0] = 65535;
			_plusminusBox.InputString = "00000";
			_plusminusBox.BackColor = Color.White;
			_plusminusBox.WrapFields[0] = true;
			_plusminusBox.DisplaySIP = true;
			
			_plusminusBox.Font = font;
			
			// Percent input is limited to 0–1000, so Enter can scale a value by at most ten times.
			_percentBox = new IncDecBox("1999%");
			_percentBox.ReadOnly = false;
			_percentBox.Location = BaseGlobals.MultiAdjust ( new Point ( 120 , 110 ) , true , true , false  );
			_percentBox.InputString = "0100";
			_percentBox.BackColor = Color.White;
			_percentBox.FieldMinValues[0] = 0;
			_percentBox.FieldMaxValues[0] = 1000;
			_percentBox.WrapFields[0] = true;
			_percentBox.DisplaySIP = true;
			
			_percentBox.Font = font;
			
			_percentBox.Visible = false;
			
			_valueBox = new IncDecBox("65535");
			_valueBox.ReadOnly = false;
                        _valueBox.Location = BaseGlobals.MultiAdjust(new Point(125, 110), true, true, false);
			_valueBox.InputString = "00000";
			_valueBox.BackColor = Color.White;
			_valueBox.FieldMinValues[0] = 0;
			_valueBox.FieldMaxValues[0] = 65535;
			_valueBox.WrapFields[0] = true;
			_valueBox.DisplaySIP = true;
			
			_valueBox.Font = font;
			
			_valueBox.Visible = false;
			
			_selectBtn = new Button();
			_selectBtn.Text = QUATEVOStrings.STR("Select All" );
			_selectBtn.Font = font;
			_selectBtn.Bounds = BaseGlobals.MultiAdjust( new Rectangle( 121, 30, 64 , 17 ) , true , true , false );
			_selectBtn.BackColor = Color.LightGray;
			_selectBtn.Click += new System.EventHandler( SelectBtnClick );

			_okBtn = new Button();
			_okBtn.Text = QUATEVOStrings.STR("OK" );
			_okBtn.Font = font;
			_okBtn.Bounds = BaseGlobals.MultiAdjust( new Rectangle( 128, 178, 54 , 17 ) , true , true , false );
			_okBtn.BackColor = Color.LightGray;
			_okBtn.Click += new System.EventHandler( OkBtnClick );
			
			_undoBtn = new Button();
			_undoBtn.Text = QUATEVOStrings.STR("Undo" );
			_undoBtn.Font = font;
			_undoBtn.Bounds = BaseGlobals.MultiAdjust( new Rectangle( 128, 159, 54 , 17 ) , true , true , false );
			_undoBtn.BackColor = Color.LightGray;
			_undoBtn.Click += new System.EventHandler( UndoBtnClick );
			// Stays disabled until Enter has changed at least one row.
			_undoBtn.Enabled = false;
			
			_enterBtn = new Button();
			_enterBtn.Text = QUATEVOStrings.STR("Enter" );
			_enterBtn.Font = font;
			_enterBtn.Bounds = BaseGlobals.MultiAdjust( new Rectangle( 128, 132, 54 , 17 ) , true , true , false );
			_enterBtn.BackColor = Color.LightGray;
			_enterBtn.Click += new System.EventHandler( EnterBtnClick );
			
			_cancelBtn = new Button();
			_cancelBtn.Text = QUATEVOStrings.STR("Cancel" );
			_cancelBtn.Font = font;
			_cancelBtn.Bounds = BaseGlobals.MultiAdjust( new Rectangle( 128, 197, 54 , 17 ) , true , true , false );
			_cancelBtn.BackColor = Color.LightGray;
			_cancelBtn.Click += new System.EventHandler(CancelBtnClick);
			
			_helpLbl = new CALDAVIOBaseLabel( new Rectangle(6, 220, 180, 30) , false );
			_helpLbl.TextFont = tmpFont;
			_helpLbl.TextColor = Color.Black;
			_helpLbl.Text =  QUATEVOStrings.STR("Higher threshold values decrease detection sensitivity." );
			_helpLbl.TextAlign = CALDAVIOBaseLabel.Alignment.MiddleCenter;
			_helpLbl.TextWrap = true;
			
			AddLabel(_helpLbl);
			
			Controls.Add( _listBox );
			Controls.Add( _selectBtn );
			Controls.Add( _plusminusRdo );
			Controls.Add( _percentRdo );
			Controls.Add( _valueRdo );
			Controls.Add( _plusminusBox );
			Controls.Add( _percentBox );
			Controls.Add( _valueBox );
			Controls.Add( _enterBtn );
			Controls.Add( _undoBtn );
			Controls.Add( _okBtn );
			Controls.Add( _cancelBtn );
			
			FillList( first , last , data ,metric);
		}
		
		public event SensitivityPopupEvent PopupClosed;

		public bool PopupChanged
		{
			get
			{
				return _popupChanged;
			}
			set
			{
				_popupChanged = value;
			}
		}
		
		public int[] UpdatedSensitivity
		{
			get
			{
				return _origData;
			}
		}
		
		/// <summary>
		/// Hides all three input boxes, unchecks the two radio buttons that were not clicked so
		/// only one mode is active, and shows the box for the clicked mode.
		/// </summary>
		private void RadioClick( object sender , EventArgs e )
		{
			
			_plusminusBox.Visible = false;
			_valueBox.Visible = false;
			_percentBox.Visible = false;
			
			if ( sender == _plusminusRdo )
			{
				_percentRdo.Checked = false;
				_valueRdo.Checked = false;		
				_plusminusBox.Visible = true;	
			}
			
			if ( sender == _percentRdo )
			{
				_plusminusRdo.Checked = false;
				_valueRdo.Checked = false;		
				_percentBox.Visible = true;	
			}
			
			if ( sender == _valueRdo )
			{
				_percentRdo.Checked = false;
				_plusminusRdo.Checked = false;		
				_valueBox.Visible = true;	
			}
		}
		
		/// <summary>
		/// Shows the input box for whichever radio button is checked, testing +/- first, then
		/// Value, then percent, and stops at the first match.
		/// </summary>
		private void CheckedChanged( MouseEventArgs e, int uid )
		{
			_plusminusBox.Visible = false;
			_valueBox.Visible = false;
			_percentBox.Visible = false;
			
			if ( _plusminusRdo.Checked )
			{
				_plusminusBox.Visible = true;
				return;
			}
			
			if ( _valueRdo.Checked )
			{
				_valueBox.Visible = true;	
				return;
			}
			
			if ( _percentRdo.Checked )
			{
				_percentBox.Visible = true;
			}
		}
		
		/// <summary>
		/// Distance per bin is 5 ft, or 7.5 ft on the Extended edition; the metric sizes are these
		/// times 0.3048, and the stop bar distance is scaled by the same factor.
		/// </summary>
		private void FillList(  int first , int last , int[] data ,bool metric)
		{
			float binsize=5.0f;
			//metric
			float binsizem=1.524f;
			if(QUATEVODriver._sensorEdition == "Extended")
			{
				binsize  = 7.5f;
				binsizem = 2.286f;
			}

			// Clamps last so that data[i] stays inside the array; first is not checked.
			if ( last >= data.Length )
			{
				last = data.Length - 1;
			}
			// Rows are added from last down to first, which sets the reverse row order used by
			// Undo and OK. For example, with first=2 and last=4, rows 0, 1 and 2 hold indexes 4, 3
			// and 2.
			for ( int i = last; i >= first; i-- )
			{
				string str = "";
				// When the beam points downwards the label is |i*bin − stopBar|, otherwise |i*bin
				// + stopBar|. With i=3, a 5 ft bin and a stop bar at 10 this gives 5 downwards and
				// 25 otherwise. The Extended and metric cases replace the string with one-decimal
				// text.
				if(QUATEVODriver._sensorSetupInfo._beamDirection == SensorSetupInfo.BeamDirection.Downwards)
				{
					//make the bin
					str += (Math.Abs((i * binsize) - QUATEVODriver._sensorSetupInfo._distanceToStopBar)).ToString();
					//in case of extended sensor
					if(QUATEVODriver._sensorEdition == "Extended") str = String.Format(@"{0:0.0}",(Math.Abs((i * binsize) - QUATEVODriver._sensorSetupInfo._distanceToStopBar)));

					if(metric)
                                                str = String.Format(@"{0:0.0}",(Math.Abs(((i * binsizem) - (QUATEVODriver._sensorSetupInfo._distanceToStopBar*(0.3048))))));
				} 
				else
				{
					//make the bin
					str += (Math.Abs((i * binsize) + QUATEVODriver._sensorSetupInfo._distanceToStopBar)).ToString();
					//in case of extended sensor
					if(QUATEVODriver._sensorEdition == "Extended") str = String.Format(@"{0:0.0}",(Math.Abs((i * binsize) + QUATEVODriver._sensorSetupInfo._distanceToStopBar)));

					if(metric)
                                                str = String.Format(@"{0:0.0}",(Math.Abs(((i * binsizem) + (QUATEVODriver._sensorSetupInfo._distanceToStopBar*(0.3048))))));
				}

				_listBox.Items.Add(new System.Windows.Forms.ListViewItem(new string[] {
				str, 
				data[i].ToString()}));
			}
			// Selects the top row both in the ListView and in ItemsSelectedArr, because Enter acts
			// on ItemsSelectedArr only. The array is read, changed and assigned back.
			if ( _listBox.Items.Count > 0 )
			{
				_listBox.Items[0].Selected = true;
				bool[] selected = _listBox.ItemsSelectedArr;
				selected[0] = true;
				_listBox.ItemsSelectedArr = selected;
			}
		}
		
		/// <summary>
		/// Sets the fixed dialog size again on every background paint.
		/// </summary>
		protected override void OnPaintBackground( PaintEventArgs e )
		{
			this.Width	= BaseGlobals.MultiAdjust( 192 , true , true );
			this.Height	= BaseGlobals.MultiAdjust( 255 , true , true );
			base.OnPaintBackground( e );
		}
		
		protected override void OnPaint( PaintEventArgs e )
		{
			// Draws the column header that matches the unit, and the help label, onto _bitmap
			// before base.OnPaint runs.
			Graphics g = Graphics.FromImage( _bitmap);
			Font font1 = new Font("Tahoma", 8 , System.Drawing.FontStyle.Bold);
			Color textColor1 = Color.Black;
			if ( _metric )
				BaseGlobals.DrawString( g, QUATEVOStrings.STR("Bin(m)  Value" ) , font1, textColor1, 11, 19, false );
			else
				BaseGlobals.DrawString( g, QUATEVOStrings.STR("Bin(ft)  Value" ) , font1, textColor1, 11, 19, false );
			_helpLbl.OnDraw( g , false );
			base.OnPaint( e );
			g.Dispose();
		}
		
		protected override void OnMouseDown( MouseEventArgs e )
		{
			// A press inside the scaled box x 174–189, y 3–16 while edits are pending asks for
			// confirmation. No returns without passing the press to the base class; Yes passes it
			// on and then discards the edits through CancelBtnClick. Without pending edits every
			// press goes straight to the base class.
			if ( PopupChanged && 	 e.X >=  BaseGlobals.MultiAdjust( 174 , true , true ) && e.X <=  BaseGlobals.MultiAdjust( 189 , true , true ) &&
							 e.Y >=  BaseGlobals.MultiAdjust( 3 , true , true ) && e.Y <=  BaseGlobals.MultiAdjust( 16 , true , true ) )
			{			
				MessageDlg msg = new MessageDlg(QUATEVOStrings.STR( "Close without saving changes?" ) , MessageDlgButtons.YesNo , true , Parent.Bounds);
				msg.Text = QUATEVOStrings.STR("Close?" );
				msg.ShowDialog();
				if ( !msg.Result)
					return;
				
				base.OnMouseDown( e );
				CancelBtnClick( this , null );
			}
			else
			{
				base.OnMouseDown( e );
			}
		}
		
		protected override void OnMouseUp( MouseEventArgs e )
		{
			base.OnMouseUp( e );
		}
		
		protected override void OnKeyDown( KeyEventArgs e )
		{
			// While the list has focus, key presses go to the list's own handler and not to the
			// base dialog.
			if ( _listBox.Focused )
			{
				_listBox.KeyPressed( e );
			}
			else
			{
				base.OnKeyDown( e );
			}
		}
		
		protected override void OnKeyPress( KeyPressEventArgs e )
		{
			base.OnKeyPress( e );
		}

		private void UndoBtnClick( object sender , EventArgs e )
		{
			// Walks rows from the last one upward while indexes rise from _first, restoring each
			// row from _origData and clearing the changed state.
			int j = _listBox.Items.Count - 1;
			for ( int i = _first; i <= _last && j >= 0; i++ , j--)
			{
				_listBox.Items[j].SubItems[1].Text = _origData[i].ToString();
			}
			_popupChanged = false;
			_undoBtn.Enabled = false;
			_listBox.Invalidate();
		}
		
		private void EnterBtnClick( object sender, System.EventArgs e)
		{
			// Applies the chosen mode to each selected row, starting from the value shown in the
			// list, so repeated Enter presses build on each other.
			for ( int i = 0; i < _listBox.Items.Count; i++ )
			{
				if (_listBox.ItemsSelectedArr[i])
				{
					
					_popupChanged = true;
					_undoBtn.Enabled = true;
					
					int val = 0;
					
					if (_plusminusRdo.Checked)
					{
						val = _plusminusBox.FieldValues[0];
					}
					else if (_percentRdo.Checked)
					{
						val = _percentBox.FieldValues[0];
					}
					else if (_valueRdo.Checked)
					{
						val = _valueBox.FieldValues[0];
					}
						
						
					// The list text is always produced by int.ToString, so it parses back to an
					// integer.
					int curval = int.Parse( _listBox.Items[i].SubItems[1].Text );
					   
					if (_plusminusRdo.Checked)
					{
						curval += val;
					}
					else if ( _percentRdo.Checked)
					{
						// Percent scales and truncates toward zero: 200 at 150% gives 300, and 7
						// at 50% gives 3.
						curval = (int)(curval * (val/100f) );
					}
					else if ( _valueRdo.Checked )
					{
						curval = val;
					}
					 
					// Clamps to 0–65535 in all modes; for example, 200 with -300 gives 0 and not
					// -100.
					if ( curval < 0 ) curval = 0;
					 if ( curval > 65535 ) curval = 65535;
						
					_listBox.Items[i].SubItems[1].Text = curval.ToString();
						
				}
			}
			_listBox.Invalidate();
		}
		
		
		
		/// <summary>
		/// Sets _okClicked even when nothing changed; the array is written only when _popupChanged
		/// is true.
		/// </summary>
		private void OkBtnClick( object sender, EventArgs e )
		{
			Cursor.Current = Cursors.WaitCursor;
			_okClicked = true;
			if ( _popupChanged )
			{
				int j = _listBox.Items.Count - 1;
				// Uses the same reverse row-to-index mapping as UndoBtnClick, with the last row
				// going to _first.
				for ( int i = _first; j >= 0 && i <= _last; i++ , j-- )
				{
					int curval =  int.Parse( _listBox.Items[j].SubItems[1].Text );
						
					_origData[i]  = curval;
				}
			}

			if ( PopupClosed != null ) PopupClosed();
		}
		
		/// <summary>
		/// Leaves _origData untouched and clears _popupChanged, so the caller sees no change, and
		/// then notifies listeners.
		/// </summary>
		private void CancelBtnClick(  object sender ,	EventArgs e )
		{
			_popupChanged = false;
			if ( PopupClosed != null ) PopupClosed();
		}
		
		/// <summary>
		/// Marks each entry of ItemsSelectedArr, which Enter reads, and then redraws the list.
		/// </summary>
		private void SelectBtnClick( object sender , EventArgs e )
		{
			for ( int i = 0; i < _listBox.ItemsSelectedArr.Length ; i++ )
			{
				_listBox.ItemsSelectedArr[i] = true;
			}
			_listBox.Refresh();
		}
	}
}
