using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using System.IO;

namespace LorvoRa
{
	/// <summary>
	/// Square lock control that shows one of two 9x9 icons and flips state on every mouse press.
	/// </summary>
	public class OnOffLock:Control	
	{
		bool _lockOn;
		Icon _onIcon;
		Icon _offIcon;

		event LockEvent _lockOnEvent;
		public delegate void LockEvent();
		public event LockEvent LockOn { add{_lockOnEvent+=value;} remove {_lockOnEvent-=value;}}

		event LockEvent _lockOffEvent;
		public event LockEvent LockOff { add{_lockOffEvent+=value;} remove {_lockOffEvent-=value;}}

		/// <summary>
		/// Creates the icons for display and adds an event for mouse click so the icons can respond
		/// to the click events.
		/// </summary>	
		public OnOffLock(bool on)
		{
			// Initialize variables
			_lockOn = on;
			
			// Set up the Control
			Visible = true;
			
			// Set up the icons
			Assembly asm = Assembly.GetExecutingAssembly();
			Stream iconStream;
			iconStream = asm.GetManifestResourceStream("LorvoRa.graphics.lockOn.ico");
			// Both icons are built at 9x9 from their embedded streams, matching the control Size
			// set below.
			_onIcon = new Icon(iconStream, 9, 9);
			iconStream = asm.GetManifestResourceStream("LorvoRa.graphics.lockOff.ico");
			_offIcon = new Icon(iconStream, 9, 9);
			
			Size = new Size(9, 9);
			// Add a mouse click event to the icons to detect when they've been toggled
			MouseDown += new MouseEventHandler(LockMouseDown);       
		}
		
	public bool LockState
		{ 
			get{return _lockOn;}
			// Setting this changes the state and repaints; it does not raise LockOn or
			// LockOff.
			set{if (value == true) _lockOn = true; else _lockOn = false; Invalidate();}

		}

		/// <summary>
		/// Draws the icon that matches the current lock state.
		/// </summary>	
		protected override void OnPaint(PaintEventArgs e)
		{
			if (_lockOn == true)
				e.Graphics.DrawIcon (_onIcon, 0, 0);
			else
				e.Graphics.DrawIcon (_offIcon, 0, 0);
		}

		/// <summary>
		/// Dispatches a click event for the icons applying changes to the local lock setting and
		/// any external objects with an attached click event delegate.
		/// </summary>	
		private void LockMouseDown(object sender, MouseEventArgs e)
		{
			// State is changed and repainted before the handler runs, so LockState already reads
			// the new value inside LockOn or LockOff.
			if (_lockOn == true)
			{
				_lockOn = false;
				Refresh();
				if (_lockOffEvent != null)
					_lockOffEvent();
			}
			else
			{
				_lockOn = true;
				Refresh();
				if (_lockOnEvent != null)
					_lockOnEvent();
			}
		}
	
		
	}
}
