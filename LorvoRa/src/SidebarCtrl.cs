/*
 * A narrow strip control that steps through numbered windows, starting collapsed at window 0,
 * where it draws only a small yellow arrow box. Once _currentWindow is above 0, OnPaint fills a
 * coloured bar in _bitmap and copies _contentBmp onto it. DrawSelectorBox then puts the window
 * number or its title below the bar. A left click on the box advances the window and raises
 * SideBarWindowChanged. Holding the button runs a 200 ms timer that draws growing rings and, on
 * the fourth tick, raises OpenSidebarMenu and swallows the next mouse up. DrawSideBar resets
 * out-of-range windows to 0 and sizes and places the control for either state.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using LorvoRa.Language;
using System.Runtime.CompilerServices;

namespace LorvoRa
{
	public class SideBarCtrl: Control
	{
		public delegate void SideBarEvent( object sender, int windowNum);
		protected bool		_leftSide;
		/// <summary>
		/// _sidebarWidth and _sidebarHeight are the scaled pixel size of the coloured bar; when
		/// expanded, the control is 18 scaled pixels taller to hold the selector.
		/// </summary>
		protected int		_numWindows,_sidebarHeight, _sidebarWidth;
		protected Color[]	_backColors;
		/// <summary>
		/// 0 means collapsed; any other value picks the bar colour, the title at index minus 1, or
		/// the number shown.
		/// </summary>
		protected int		_currentWindow;
		/// <summary>
		/// Drawn over the bar at (0,1) on the left side or at (2,1) on the right side.
		/// </summary>
		protected Bitmap	_contentBmp;
		private Bitmap	_bitmap;


	   /// <summary>
	   /// Top-left of the expanded bar; when collapsed, DrawSideBar places the control
	   /// SideBarHeight below it.
	   /// </summary>
	   protected Point	_sidebarLocation;

	    
		/// <summary>
		/// Set once a long press has opened the menu, so the mouse up ending that press does not
		/// also advance the window.
		/// </summary>
		protected bool		_skipMouseUp;
		/// <summary>
		/// Ticks counted during the current press; it returns to 0 between presses.
		/// </summary>
		protected int		_timerTicks;
		protected Timer		_mouseDownTimer;

		protected Icon		_leftArrowsIcon;
		protected Icon		_rightArrowsIcon;

		/// <summary>
		/// Titles for windows 1 onward; when null, the window number is drawn instead.
		/// </summary>
		protected string[]	_titlesArr;
		protected int		_titleWidth;		

		protected Rectangle	_parentActualBounds;

		private CALDAVIOBaseLabel _selectorLbl;


		/////event///
		public event SideBarEvent SideBarWindowChanged;

		public event SideBarEvent OpenSidebarMenu;


		/// <summary>
		/// Copies the titles and stores the width of the widest one, measured in bold Tahoma 8, in
		/// _titleWidth. SideBarWidth is set before SideBarHeight, so the bitmap is first made with
		/// a zero bar height. It is rebuilt and the control placed once the height is set.
		/// </summary>
		public SideBarCtrl(int numWindows, string[] titlesArr)
		{
			if(titlesArr!= null)
			{
				_titlesArr = new string[titlesArr.Length];
				titlesArr.CopyTo(_titlesArr,0);
		
				_titleWidth = 0;
				for(int i = 0; i < _titlesArr.Length; i++)
				{
					Graphics g = this.CreateGraphics();
					Font titleFont = new Font("Tahoma", 8,FontStyle.Bold);
					SizeF size = g.MeasureString(_titlesArr[i], titleFont);
					if(_titleWidth < (int) size.Width)
						_titleWidth = (int)size.Width;
				}
			}
			

			 
			_sidebarLocation = new Point(0,0);
			_numWindows = numWindows;
			_leftSide = true;
			SideBarWidth	   = BaseGlobals.MultiAdjust( 15,true,true);
			SideBarHeight  = BaseGlobals.MultiAdjust(50,true,true);
			// Colours by window index: blue, red, yellow, green and gray for the first five, black
			// for the rest. OnPaint only fills the bar when the window is above 0, so window 1
			// shows red.
			_backColors = new Color[numWindows];


			for(int i = 0; i < numWindows; i++)
			{
				Color newColor = Color.Black;
				switch(i)
				{
					case 0:
						newColor = Color.Blue;
						break;
					case 1:
						newColor = Color.Red;
						break;
					case 2:
						newColor = Color.Yellow;
						break;
					case 3:
						newColor = Color.Green;
						break;
					case 4:
						newColor = Color.Gray;
						break;
				}
				_backColors[i] = newColor;
			}
		
			_currentWindow = 0;

			this.MouseUp += new MouseEventHandler(SideBarCtrlClick);
			this.MouseDown += new MouseEventHandler(SideBarCtrlMouseDown);


			_skipMouseUp = false;
			// Ticks every 200 ms while a button is held; MouseDownTimerTick counts the ticks.
			_mouseDownTimer		= new Timer();
			_mouseDownTimer.Interval = 200;
			_mouseDownTimer.Tick += new System.EventHandler(this.MouseDownTimerTick);
			_mouseDownTimer.Enabled = false;
			_timerTicks = 0;

			// Both arrow icons are loaded at 12x10 from resources embedded in this assembly.
			Assembly ass = Assembly.GetExecutingAssembly();
			Stream defaultIconStream = ass.GetManifestResourceStream(
				"LorvoRa.graphics.leftSidebarArrows.ico");
			_leftArrowsIcon = new Icon(defaultIconStream, 12, 10);

			ass = Assembly.GetExecutingAssembly();
			defaultIconStream = ass.GetManifestResourceStream(
				"LorvoRa.graphics.rightSidebarArrows.ico");
			_rightArrowsIcon = new Icon(defaultIconStream, 12, 10);

			_selectorLbl = new CALDAVIOBaseLabel();
			_selectorLbl.TextColor = Color.Black;
			_selectorLbl.TextAlign = CALDAVIOBaseLabel.Alignment.CenterCenter;
			_selectorLbl.ShowDots = false;



		}//end constructor


		public int NumWindows
		{
			get{return _numWindows ;}
			set{ _numWindows = value;}
		}

		public bool LeftSide
		{
			get{ return _leftSide;}
			set{ _leftSide = value;}
		}

		/// <summary>
		/// Leaving window 0 for any other value enlarges the bounds at once to the full bar plus 18
		/// for the selector, at SideBarLocation; any change repaints.
		/// </summary>
		public int CurrentWindow
		{
			get{return _currentWindow;}
			set
			{
				int last = _currentWindow;
				_currentWindow = value;

				if(last != _currentWindow)
				{
					if(last == 0)
					{
						this.Bounds = new Rectangle(_sidebarLocation.X, 
							_sidebarLocation.Y,
							_sidebarWidth, _sidebarHeight + 18);
					}
					Invalidate();
				}
			}
		}

		public Rectangle ParentActualBounds
		{
			set{ _parentActualBounds = value;}
		}

		public Point SideBarLocation
		{
			get{return _sidebarLocation;}
			set{ _sidebarLocation = new Point (value.X,value.Y);}
		}

		/// <summary>
		/// Clamped to at least 15 scaled units; the bitmap is recreated one pixel wider than the
		/// bar and 18 scaled pixels taller.
		/// </summary>
		public int SideBarWidth
		{
			get{ return _sidebarWidth;}
			set
			{
				_sidebarWidth = value;
				if(_sidebarWidth  < BaseGlobals.MultiAdjust(15,true,true))
					_sidebarWidth = BaseGlobals.MultiAdjust(15,true,true);

				if(_bitmap != null)
					_bitmap.Dispose();
				_bitmap = new Bitmap(_sidebarWidth +1,
					_sidebarHeight + BaseGlobals.MultiAdjust(18,true,true));

			}
		}


		/// <summary>
		/// Clamped to at least 50 scaled units; rebuilds the bitmap and calls DrawSideBar, which
		/// sizes and places the control for the current window.
		/// </summary>
		public int SideBarHeight
		{
			get{ return _sidebarHeight;}
			set
			{
				_sidebarHeight = value;
				if(_sidebarHeight  < BaseGlobals.MultiAdjust(50,true,true))
					_sidebarHeight = BaseGlobals.MultiAdjust(50,true,true);

				if(_bitmap != null)
					_bitmap.Dispose();
				_bitmap = new Bitmap(_sidebarWidth, _sidebarHeight + BaseGlobals.MultiAdjust(18,true,true));
				DrawSideBar();
			}
		}

		public Color[] BackColors
		{
			get{return _backColors;}
			set{_backColors = value;}
		}

		/// <summary>
		/// Left empty so nothing is erased before OnPaint draws.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e) 
		{
		
		}


		protected override void OnPaint(PaintEventArgs pe) 
		{

			Color c1 = Color.Black;//Border
			Color c2 = Color.White;//Highlight
			Color c5 = Color.FromArgb(128, 128, 128);//Gray 128
			Color c6 = Color.FromArgb(255,255,128);//pale yellow

			Color c9 = BackColor;
			Color backColor = _backColors[_currentWindow];

			// Divides the scaled sizes by ZoomFactor*DpiFactor so they match the literal offsets
			// used in drawing, e.g. a 30-pixel width at zoom 1 and DPI factor 2 gives 15. sel_x
			// centres the 15-wide box, e.g. (25-15)/2 = 5 for a width of 25.
			int newWidth = (int)(((float)_sidebarWidth)/(BaseGlobals.ZoomFactor*BaseGlobals.DpiFactor));
			int newHeight = (int)(((float)_sidebarHeight)/(BaseGlobals.ZoomFactor*BaseGlobals.DpiFactor));

			int sel_x = (newWidth-15)/2;

			// Expanded state: clear the bitmap to BackColor, fill the bar with the window colour,
			// draw the content and borders, add the selector below, then copy the bitmap to the
			// screen in one call.
			if (_currentWindow > 0)
			{
				Graphics g = Graphics.FromImage(_bitmap);

				BaseGlobals.FillRectangle(g, c9, 0, 0, _bitmap.Width, _bitmap.Height,false);//clear

				BaseGlobals.FillRectangle(g, backColor, 0, 0, newWidth, newHeight,false);//draw the colors
				
				

				// On the left side the bar's right and bottom edges get a black line with a white
				// line one pixel inside; on the right side the lines go on the left and bottom
				// edges instead.
				if(_leftSide)
				{
					if(BaseGlobals.FullFramework)
						g.DrawImage(_contentBmp,0,1);
					else
						g.DrawImage(_contentBmp,0,1);
					//sidebar border
					//right
					BaseGlobals.DrawLine(g, c1, newWidth-1, 1, newWidth-1, newHeight,false);
					
					//bottom
					BaseGlobals.DrawLine(g, c1, 0, newHeight, newWidth-1, newHeight,false);
					
					BaseGlobals.DrawLine(g, c2, newWidth-2, 0, newWidth-2, newHeight-1,false);
					
					BaseGlobals.DrawLine(g, c2, 0, newHeight-1, newWidth-2, newHeight-1,false);
				}
				else
				{
					if(_contentBmp != null)
					{
						if(BaseGlobals.FullFramework)
							g.DrawImage(_contentBmp,2,1);
						else
							g.DrawImage(_contentBmp,2,1);
					}
		
					BaseGlobals.DrawLine(g, c1, 0, 1, 0, newHeight,false);
					
					//bottom
					BaseGlobals.DrawLine(g, c1, 0, newHeight, newWidth, newHeight,false);
					
					//left
					BaseGlobals.DrawLine(g, c2, 1, 0, 1, newHeight-1,false);
					
					BaseGlobals.DrawLine(g, c2, 1, newHeight-1, newWidth, newHeight-1,false);
				}

				DrawSelectorBox(g, _currentWindow, sel_x, newHeight+2);

				pe.Graphics.DrawImage(_bitmap, 0,0);
				g.Dispose();
			}
			else//just draw arrows
			{
				// Collapsed state: only the arrow box is drawn, straight onto the screen at y 2.
				DrawSelectorBox(pe.Graphics, _currentWindow, sel_x, 2);
			}
		}

		/// <summary>
		/// Draws the box at (x, y). For window 0 it clears the whole control and shows the arrow
		/// icon for the current side inside a gray frame, with a black frame two pixels down-right.
		/// For other windows it shows either the number or the title.
		/// </summary>
		protected virtual void DrawSelectorBox(Graphics g, int window, int x, int y)
		{
			Color c1 = Color.Black;//Border
			Color c5 = Color.FromArgb(128, 128, 128); //gray 128
			Color c6 = Color.FromArgb(255,255,128);//pale yellow
			Color c7 = Color.Black;//black

			Color c9 = BackColor;

			_selectorLbl.TextFont = this.Font;
			int newWidth = (int) (_sidebarWidth/(BaseGlobals.ZoomFactor*BaseGlobals.DpiFactor));
			int newHeight =(int) (_sidebarHeight/(BaseGlobals.ZoomFactor*BaseGlobals.DpiFactor));
			int parentWidth = (int) (Width/(BaseGlobals.ZoomFactor*BaseGlobals.DpiFactor));
			int parentHeight = (int) (Height/(BaseGlobals.ZoomFactor*BaseGlobals.DpiFactor));

			if(_currentWindow == 0)
			{
				//just draw bkgrnd
				BaseGlobals.FillRectangle(g,c9,0,0,parentWidth,parentHeight,false );//clear

				BaseGlobals.DrawRectangle(g, c1,x+2, y+2, 12,10  ,false);
				BaseGlobals.DrawRectangle(g,c5,x, y, 13,11  ,false);//gray
				

				BaseGlobals.FillRectangle(g,c6, x+1, y+1, 12,10  ,false);//yellow center
				if(_leftSide)//draw arrows
					BaseGlobals.DrawIcon(g,_leftArrowsIcon,x+1, y+1,false);
				else
					BaseGlobals.DrawIcon(g,_rightArrowsIcon,x+1, y+1,false);
			
			}
			else
			{
				string label = "";

				if(_titlesArr == null)
				{
					// Two-digit windows widen the box by 4 and, on the left side, shift it 3 left;
					// DrawRings widens its rings the same way so they stay around the box.
					int titleGap = 0;
					if(_currentWindow > 9)
					{
						titleGap = 4;
						if(_leftSide)
							x-=3;
					}

					// Clears only the strip below the bar, leaving the bar that OnPaint drew.
					BaseGlobals.FillRectangle(g,c9,0,newHeight+1,parentWidth,parentHeight - newHeight,false );//clear

					BaseGlobals.DrawRectangle(g, c1,x+2, y+2, 12+(titleGap),10  ,false);
					BaseGlobals.DrawRectangle(g,c5,x, y, 13+(titleGap),11  ,false);//gray
				

					BaseGlobals.FillRectangle(g,c6, x+1, y+1, 12+(titleGap),10  ,false);//yellow center

					if(!BaseGlobals.FullFramework) 
						x++;
			
					if(_currentWindow > 9)
						x-=2;
				
					BaseGlobals.DrawString(g,_currentWindow.ToString(), this.Font, c7, 
						x + 2,y - 1,false);
				}
				else//new way with titles
				{
					// Titles are indexed from window 1, so window 1 shows _titlesArr[0]; a window
					// past the last title draws nothing here.
					if(_currentWindow > 0 && _currentWindow <= _titlesArr.Length)
					{
						int roomLeft = parentWidth;
						int digitGap = 0;
						label = _titlesArr[_currentWindow-1];
						SizeF size = g.MeasureString(label, this.Font);

						x = (parentWidth-(int) size.Width)/2;
						if(_titleWidth < roomLeft)
						{
							digitGap = (roomLeft-_titleWidth)/2;
							roomLeft-=digitGap;


						}
						// The title strip spans the full control width at 14 high, with the text
						// centred by _selectorLbl.
						BaseGlobals.FillRectangle(g,c6, 0, y, parentWidth,14  ,false);//yellow center
						

						BaseGlobals.DrawRectangle(g, c5,0, y, parentWidth-1,13  ,false);//gray

						_selectorLbl.TextRect = new Rectangle(-1,y,parentWidth+1,14);
						_selectorLbl.Text = _titlesArr[_currentWindow-1];
						_selectorLbl.OnDraw(g, false);
						

					}
				}


			}

		}


		#region MOUSE HANDLING
		/// <summary>
		/// Starts the hold timer; the matching mouse up stops it.
		/// </summary>
		protected virtual void SideBarCtrlMouseDown(object sender, 
			System.Windows.Forms.MouseEventArgs e)
		{
			_mouseDownTimer.Enabled = true;
		}

		//user clicked in the sidebar
		protected virtual void SideBarCtrlClick(object sender, 
			System.Windows.Forms.MouseEventArgs e)
		{
			int newHeight = _sidebarHeight;
			int parentWidth  = Width;
			int parentHeight = Height;
			// Every mouse up ends the hold by resetting the ticks and stopping the timer,
			// including a press that already opened the menu.
			_timerTicks = 0;
			_mouseDownTimer.Enabled = false;

			if(_skipMouseUp)
			{
				_skipMouseUp = false;
				return;
			}
			if ( e.Button == MouseButtons.Left)
			{	
				//decide if we are on the arrows or the separator

				int offset = (_sidebarWidth-BaseGlobals.MultiAdjust(15,true,true))/2;

				// offset is the left edge of the centred 15-wide box in scaled pixels, e.g. (35 -
				// 15)/2 = 10 for a bar 35 wide; forward becomes true when the press lands on the
				// box.
				bool forward = false;

				// Collapsed state: the hit zones are the left corner (x 2 to 17), the right corner
				// (Width-17 to Width-4) or the centred box, each below y 2 in scaled units.
				if(_currentWindow <= 0)
				{
					//arrows are on the top left
					if (_leftSide && e.X >= BaseGlobals.MultiAdjust(2,true,true) && 
						e.X <= BaseGlobals.MultiAdjust(17,true,true) && e.Y > BaseGlobals.MultiAdjust(2,true,true))
					{
						forward = true;
					}
					else if (!_leftSide && e.X >= Width-BaseGlobals.MultiAdjust(17,true,true)
						&& e.X <= Width-BaseGlobals.MultiAdjust(4,true,true) && e.Y > BaseGlobals.MultiAdjust(2,true,true))
					{
						forward = true;
					}
					// OnPaint draws the arrow box centred in the bar, so a tap on it counts too.
					else if (e.X >= offset && e.X <= offset+BaseGlobals.MultiAdjust(15,true,true) &&
						e.Y > BaseGlobals.MultiAdjust(2,true,true))
					{
						forward = true;
					}
				}
				else  //detect below the title
				{
					// Expanded state: only the centred box below the bar counts.
					if(_currentWindow > 0 &&
						e.X >= offset && e.X <= offset+BaseGlobals.MultiAdjust(15,true,true) &&
						e.Y > newHeight+BaseGlobals.MultiAdjust(2,true,true)) 
					{
						forward = true;
					}
				}

				//its the section change section
				if(forward == true )
				{
					// The index goes up by one and the control is repainted at once through
					// OnPaint on a fresh Graphics; listeners then receive the new index.
					_currentWindow++;
					Graphics g = CreateGraphics();
					OnPaint(new PaintEventArgs(g,new Rectangle(0,0, parentWidth,parentHeight)));
					g.Dispose();

					if (this.SideBarWindowChanged != null)
						SideBarWindowChanged(this, _currentWindow);
				}
		
			}//end if button is left
		}//end ClickButton
		
		#endregion
		/// <summary>
		/// Windows from 1 to _numWindows - 1 are shown expanded at SideBarLocation, 18 scaled
		/// pixels taller than the bar. Any other value resets to 0 and collapses the control to 16
		/// scaled pixels high, placed SideBarHeight below SideBarLocation. Location is only
		/// assigned when it differs.
		/// </summary>
		protected virtual void DrawSideBar()
		{
			if(_currentWindow >= _numWindows || _currentWindow <= 0)
			{
				_currentWindow = 0;
				this.Height = BaseGlobals.MultiAdjust(16,true,true);
				this.Width = _sidebarWidth;
				if(Location.X != _sidebarLocation.X || 
					Location.Y != _sidebarLocation.Y + SideBarHeight)
					Location = new Point ( _sidebarLocation.X,
						_sidebarLocation.Y + SideBarHeight);
			}
			else
			{
				this.Height = _sidebarHeight + BaseGlobals.MultiAdjust(18,true,true);
				this.Width = _sidebarWidth;
				if(Location.X != _sidebarLocation.X || 
					Location.Y != _sidebarLocation.Y)
					Location = new Point ( _sidebarLocation.X,
						_sidebarLocation.Y);
			}
			
		}//end DrawSideBar

		#region rings timer
		/// <summary>
		/// Ticks 1 to 3 draw rings. On tick 4, about 800 ms into the hold, the count is set to -2
		/// and the control repainted to clear the rings. That negative count then triggers the
		/// second test: ticks return to 0, the next mouse up is skipped, the timer stops, and
		/// OpenSidebarMenu receives the current window.
		/// </summary>
		protected virtual void MouseDownTimerTick( object sender, System.EventArgs e )
		{
			_timerTicks++;
			DrawRings();
			if(_timerTicks > 3)
			{
				_timerTicks = -2;
				Invalidate();
			}
			if(_timerTicks < 0)
			{
				_timerTicks = 0;
				_skipMouseUp = true;
				
				_mouseDownTimer.Enabled = false;
				
				
				if (this.OpenSidebarMenu != null)
					OpenSidebarMenu(this, CurrentWindow);
			}
		}//end MouseDownTimerTick

		/// <summary>
		/// Draws one frame straight onto the screen around the selector box, at the same centred x
		/// as OnPaint. Tick 1 draws a red 13x11 frame, tick 2 a white 15x13 frame one pixel
		/// up-left, and tick 3 a red 17x15 frame two pixels up-left. y is 2 when collapsed,
		/// otherwise just below the bar.
		/// </summary>
		protected virtual void DrawRings()
		{
			int newHeight = (int)(((float)_sidebarHeight)/(BaseGlobals.ZoomFactor*BaseGlobals.DpiFactor));
			int newWidth = (int)(((float)_sidebarWidth)/(BaseGlobals.ZoomFactor*BaseGlobals.DpiFactor));
			
			Graphics g = this.CreateGraphics();
			int x = (newWidth-15)/2, y = newHeight + 2;
			
			int offsetW = 0, offsetH = 1;
			
			//nothing special above
			if( _currentWindow ==0 )
				y = 2;
	

			Color c3 = Color.Red;

			switch(_timerTicks)
			{
				case 1:
					offsetH = 11;
					offsetW = 13;
					break;
				case 2:
					x--;
					y--;
					offsetH = 13;
					offsetW = 15;
					c3 = Color.White;
					break;
				case 3:
					x-=2;
					y-=2;
					offsetH = 15;
					offsetW = 17;
					break;

			}

			// Matches the box that DrawSelectorBox widens for windows 10 and up.
			if(_currentWindow >= 10)
			{
				offsetW += 4;

				if(LeftSide)
					x-=3;

			}
			BaseGlobals.DrawRectangle(g,c3, x,y,offsetW,offsetH  ,false);
			g.Dispose();

		}//end DrawRings
		#endregion
	}//end class
}//end namespace
