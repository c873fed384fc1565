/*
 * Implements a serial terminal window. Open opens the port named in the saved settings, starts a
 * background thread that polls it, and starts a 130 ms UI timer that moves received text into the
 * read-only terminal box and sends lines typed in the input box. The thread and the timer exchange
 * data through _rxData/_rxReady and _txData/_txReady under _transceiverMutex, while
 * _killThreadMutex guards the start and stop flags that KillTransceiver waits on. Received lines
 * get a "<-" marker. Settings are kept in the current user's registry, edited in a modal popup,
 * and shown as port and baud in a painted status box.
 */
using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.Reflection;
using WxCommunication;

using LorvoRa;
using static QUATEVOLanguage.QUATEVOStrings;
using QUATEVOProtocol;

namespace QUATEVOJobs
{
	/// <summary>
	/// A form holding the terminal box, the input box and the Open/Close and Settings buttons; its
	/// port, thread and timers live for the life of the form and are stopped in Dispose.
	/// </summary>
	public class TerminalForm : BaseForm
	{			
		/// <summary>
		/// Root key handle passed to WxRegistry for every read and write of the serial settings.
		/// </summary>
		private const uint HKEY_CURRENT_USER = 0x80000001;

		/// <summary>
		/// Builds the controls at base coordinates scaled by MultiAdjust, then loads the saved
		/// settings into the port; the port stays closed until Open is clicked.
		/// </summary>
		public TerminalForm(ref Form parent, Point pos, bool startIcon, bool taskbar, bool sip)
			: base(ref parent, pos, startIcon, taskbar, sip)
		{						
			this.Text = STR("Serial Terminal");
			ShowTitleBar = true;
			this.BackColor = SSMColors._FormBackground;
			
			// The same embedded icon is loaded twice, at 32x32 for the form and at 16x16 for
			// IconCE, which the error dialog reuses.
			Assembly asm = Assembly.GetExecutingAssembly();			
			Stream stream = asm.GetManifestResourceStream("QUATEVOJobs.ToolsJob.Graphics.tools.ico");
			Icon __icon = new Icon(stream, 32, 32);
			this.Icon = __icon;
			stream = asm.GetManifestResourceStream("QUATEVOJobs.ToolsJob.Graphics.tools.ico");
			this.IconCE = new Icon(stream, 16, 16);
						
			Font font = BaseGlobals.MultiAdjust(new Font("Tahoma",7,FontStyle.Bold),true,true);
			Font testFont = BaseGlobals.MultiAdjust(new Font("Tahoma",8,FontStyle.Bold),true,true);
			Color bcol = Color.FromArgb(208,208,200);

			_openCloseBtn = new Button();
			_openCloseBtn.BackColor = bcol;
			
			{
				_openCloseBtn.Font = font;
				_openCloseBtn.Bounds =
                LorvoRa.BaseGlobals.MultiAdjust(new Rectangle(5, 275, 44, 18), true, true, true);
				_openCloseBtn.Text = STR("Open");
				_openCloseBtn.Click += new System.EventHandler(this.OpenCloseBtnClick);
			}

			_settingsBtn = new Button();
			_settingsBtn.BackColor = bcol;
			
			{
				_settingsBtn.Font = font;
				_settingsBtn.Bounds =
					LorvoRa.BaseGlobals.MultiAdjust(
					new Rectangle(171, 275, 59, 18), true, true, true);
				_settingsBtn.Text = STR("Settings");
				_settingsBtn.Click += new System.EventHandler(this.SettingsButtonClick);
			}

			_terminal = new TextBox();

			{
				_terminal.Bounds =
					LorvoRa.BaseGlobals.MultiAdjust(
					new Rectangle(3,3,228,244), true, true, true);
				_terminal.WordWrap = false;
				_terminal.ScrollBars = ScrollBars.Both;
				_terminal.Multiline = true;
                _terminal.Font = testFont;

                // Read-only so text is entered only through the input box; keys typed here are
                // forwarded by TerminalKeyPress.
                _terminal.ReadOnly = true;
				_terminal.KeyPress += new KeyPressEventHandler(this.TerminalKeyPress);
			}

			_input = new CALDAVIOBaseTextBox();

			{
				_input.Bounds =
					LorvoRa.BaseGlobals.MultiAdjust(
					new Rectangle(3,247,228,18), true, true, true);
				_input.Font = testFont;
				_input.KeyPress += new KeyPressEventHandler(this.InputKeyPress);
				_input.Text = "";
				_input.ReadOnly = false;
				// Disabled until the port is open; OpenCloseBtnClick enables and disables it.
				_input.Enabled = false;
				_input.GotFocus += new EventHandler(this.InputGotFocus);
				_input.LostFocus += new EventHandler(this.InputLostFocus);
				_input.MouseDown += new MouseEventHandler(this.InputMouseDown);
			}

			_lastCommWasTx = false;
			_newlineMissing = false;

			// Starts true so KillTransceiver, called from Dispose, returns at once when no data
			// thread was ever started.
			_dataThreadKilled = true;
			_killThreadMutex = new Mutex();
			_transceiverMutex = new Mutex();

			_dataTimer = new System.Windows.Forms.Timer();
			
			{
				_dataTimer.Enabled = false;
				// DataTimerTick turns this timer off while it works and back on at the end, so
				// ticks never overlap.
				_dataTimer.Interval = 130;
				_dataTimer.Tick += new EventHandler(this.DataTimerTick);
			}

			_port = new WxCommPort();

			// Needs _port, created just above, because it writes the port defaults and the stored
			// settings into it.
			GetRegistrySerialSettings();

			this.Controls.Add(_openCloseBtn);
			this.Controls.Add(_settingsBtn);			
			this.Controls.Add(_input);
			this.Controls.Add(_terminal);

			// One-shot timer started after an OK from the settings popup; its tick closes the
			// popup.
			_timer = new System.Windows.Forms.Timer();
			_timer.Interval = 100;
			_timer.Enabled = false;
			_timer.Tick += new EventHandler(this.TimerTick);
		}		
		/// <summary>
		/// The popup is closed and the settings saved first, then the data thread is stopped before
		/// the port is disposed, so the thread never reads a disposed port.
		/// </summary>
		protected override void Dispose(bool disposing)
		{	
			HideSettingsPopup();

			UpdateSerialSettings();

			KillTransceiver();
			_port.Dispose();

			base.Dispose(disposing);
		}		
		/// <summary>
		/// Runs on the thread started by OpenCloseBtnClick. Each pass checks the stop flag, then,
		/// if the UI has consumed the last batch, reads the port and parks any text in _rxData with
		/// _rxReady set for DataTimerTick. A pending batch is never overwritten, because no read
		/// happens while _rxReady is true.
		/// </summary>
		private void DataThread()
		{
			// Reports the thread as running; KillTransceiver polls this flag.
			_killThreadMutex.WaitOne();
			_dataThreadKilled = false;
			_killThreadMutex.ReleaseMutex();
			
			while (true)
			{
				_killThreadMutex.WaitOne();
				if (_killDataThread)
				{
					_killThreadMutex.ReleaseMutex();
					break;
				}
				_killThreadMutex.ReleaseMutex();

				_transceiverMutex.WaitOne();
				String rxData = "";

				if (!_rxReady)
				{
					// Called while holding _transceiverMutex, so the UI tick waits for the read to
					// finish before it touches _rxData.
					rxData = ReceiveData(-1);
				}

				if (rxData.Length > 0)
				{
					_rxReady = true;
					_rxData = rxData;
				}
				
				// release right away instead of when
				// done (for speed)
				_transceiverMutex.ReleaseMutex();
				// Short pause so the loop does not spin and the UI thread gets a chance at the
				// mutex.
				Thread.Sleep(10);
			}

			_killThreadMutex.WaitOne();
			// Set only after the loop exits, so KillTransceiver's wait ends once the thread no
			// longer reads the port.
			_dataThreadKilled = true;
			_killThreadMutex.ReleaseMutex();
		}
		/// <summary>
		/// Moves received text into the terminal box, then sends any queued line. A batch that does
		/// not start a new line continues the previous one; each new line is marked "&lt;-".
		/// </summary>
		private void DataTimerTick(object sender, EventArgs e)
		{
			String displayText;
			int index;

			_dataTimer.Enabled = false;

			if (_rxReady)
			{
				_transceiverMutex.WaitOne();

				if (_rxData.Length > 0)
				{
					// Keeps the box bounded: once the text exceeds 2100 characters only the last
					// 2070 are kept.
					if (_terminal.Text.Length > 2100)
					{
						// decrease size by 30 characters to avoid
						// pixel space behavior of textbox
						int len = _terminal.Text.Length - 2070;
						String text = _terminal.Text.Substring(len, 2070);
						_terminal.Text = text;
					}
				
					displayText = _terminal.Text;

					if (displayText.Length > 0)
					{
						// A previous receive ended mid-line and a CRLF was added only for display;
						// removing it lets this batch continue that line. After a send the CRLF is
						// real and stays.
						if (!_lastCommWasTx && _newlineMissing)
						{
							displayText = displayText.Remove(
								displayText.Length - 2, 2);
						}
					}

					if (_lastCommWasTx)
					{
						_lastCommWasTx = false;
					}
					
					index = 0;

					// A marker goes in front only when the batch starts a fresh line: the box is
					// shorter than two characters or ends in CRLF, and the first character is not
					// CR, LF or '~'. Index then starts at 1 so the scan begins past the marker.
					if ((_rxData[0] != '\r') &&
						(_rxData[0] != '\n') &&
                        (_rxData[0] != '~') &&
						((displayText.Length < 2) ||
						((displayText[displayText.Length-2] == '\r') &&
						(displayText[displayText.Length-1] == '\n'))))
					{
						_rxData = _rxData.Insert(0, "<-");
						_lastCommWasTx = false;
						index = 1;
					}

					// Marks each line start inside the batch. Example: "<-OK\r\nGO" has CR at 4,
					// LF at 5 and 'G' at 6, so "<-" goes in at 6, giving "<-OK\r\n<-GO", and index
					// jumps past it. A CR or LF followed by CR gets no marker.
					while (index < _rxData.Length)
					{
						// The bounds checks keep index+1 and index+2 inside the string; a CRLF in
						// the last two places gets no marker here, and the next batch's
						// first-character test covers it.
						if ((index < _rxData.Length - 2) &&
							(_rxData[index] == '\r') &&
							(_rxData[index+1] == '\n') &&
							(_rxData[index+2] != '\r'))
						{
							_rxData = _rxData.Insert(index+2, "<-");
							index += 2;
						}
						else if ((index < _rxData.Length-1) &&
							(_rxData[index] == '\n') &&
							(_rxData[index+1] != '\r'))
						{
							_rxData = _rxData.Insert(index+1, "<-");
							index += 2;
						}

						index++;
					}

					displayText = displayText + _rxData;
					_rxData = "";

					// If the text does not end in CRLF, one is appended for display and
					// _newlineMissing is set so the next received batch strips it again.
					_newlineMissing = false;
					if ((displayText.Length < 2) ||
						(displayText[displayText.Length-2] != '\r') ||
						(displayText[displayText.Length-1] != '\n'))
					{
						if (displayText[displayText.Length-1] == '\r')
						{
							displayText = displayText + "\r\n";							
						}
						else
						{
							displayText = displayText + "\r\n";
						}
						_newlineMissing = true;
					}
					
					_terminal.Text = displayText;

					if (_terminal.Text.Length > 0)
					{
						// Moves the caret to the end and scrolls so the newest text is visible.
						_terminal.SelectionStart =
							_terminal.Text.Length;
						
						_terminal.ScrollToCaret();
						
						_terminal.SelectionLength = 0;
					}
				}

				// Cleared even when _rxData was empty, so DataThread reads again on its next pass.
				_rxReady = false;

				_transceiverMutex.ReleaseMutex();
			}

			// Set by InputKeyPress on Enter; sending runs under the same mutex as the receive
			// hand-off.
			if (_txReady)
			{
				_transceiverMutex.WaitOne();

				SendData();
				_txReady = false;

				_transceiverMutex.ReleaseMutex();
			}

			// Re-armed only after both steps, so a slow update delays the next tick instead of
			// overlapping it.
			_dataTimer.Enabled = true;
		}
		/// <summary>
		/// Sends _txData and echoes _input.Text with a "-&gt;" marker. Each character is sent as
		/// its low byte.
		/// </summary>
		private void SendData()
		{
			lock(this)
			{
				// Example: "AT\r" becomes bytes 0x41, 0x54, 0x0D; unchecked keeps only the low 8
				// bits of characters above 255.
				int len = _txData.Length;
				byte[] bytes = new byte[len];
				for (int i=0; i<len; ++i)
				{
					bytes[i] = unchecked((byte)_txData[i]);
				}

				_port.Send(bytes, len);

				// Tells the next DataTimerTick that the CRLF written below is real and must not be
				// stripped.
				_lastCommWasTx = true;

				String displayText;

				displayText = _terminal.Text;

				if (displayText.Length > 0)
				{
					// Starts the echo on its own line when received text ended mid-line.
					if ((displayText[displayText.Length-2] !=  '\r') || 
						(displayText[displayText.Length-1] != '\n'))
					{
						displayText = displayText + "\r\n";
					}
				}

				displayText = displayText + "->";
				displayText = displayText + _input.Text;
				displayText = displayText + "\r\n";

				_terminal.Text = displayText;

				if (_terminal.Text.Length > 0)
				{
					_terminal.Select(_terminal.Text.Length - 1, 1);
					_terminal.ScrollToCaret();
				}

				// Cleared only after the echo, which reads _input.Text.
				_input.Text = "";
			}
		}
		/// <summary>
		/// Toggles the port. Closing stops the data thread first and updates the controls only when
		/// ClosePort returns 1. Opening treats a nonzero OpenPort result as success, starts the
		/// thread and timer, and disables Settings while open.
		/// </summary>
		private void OpenCloseBtnClick(object sender, EventArgs e)
		{
			HideSettingsPopup();

			if (_port.PortStatus != PortState.CLOSED &&
				_port.PortStatus != PortState.UNINITIALIZED)
			{
				KillTransceiver();

				if (_port.ClosePort() == 1)
				{
					_dataTimer.Enabled = false;
					_openCloseBtn.Text = STR("Open");
					_settingsBtn.Enabled = true;
					_input.ReadOnly = true;
					_input.Enabled = false;
				}
			}
			else
			{
				_port.PortType = CommType.Serial;

				Cursor.Current = Cursors.WaitCursor;
				
				if (_port.OpenPort() != 0)
				{
					_dataThread = new Thread(new ThreadStart(this.DataThread));
					// Flags are set before Start so a KillTransceiver that runs right after sees a
					// live thread and waits for it.
					_dataThreadKilled = false;
					_killDataThread = false;
					_dataThread.Start();
					_dataTimer.Enabled = true;

					_openCloseBtn.Text = STR("Close");
					_settingsBtn.Enabled = false;
					_input.ReadOnly = false;
					_input.Enabled = true;
					_input.Focus();
					_input.Select(_input.Text.Length, 0);

					_input.Text = "";
					_terminal.Text = "";
                    Cursor.Current = Cursors.Default;
                }
				else // error opening port
				{
                    Cursor.Current = Cursors.Default;
                    // PortName carries a trailing ':' added in GetRegistrySerialSettings; it is
                    // trimmed for the message.
                    MessageDlg md = new MessageDlg(_port.PortName.Trim(new char[] {':'}) + 
						STR(" not available!"), 6,
						true, this.ActualBounds, 2500, 175, 65);

					md.Text = STR("Unavailable...");
					md.Icon = IconCE;
					md.ShowDialog();
				}
			}
		}
		/// <summary>
		/// Stops the timer, then asks the data thread to end and blocks the caller, polling every
		/// 100 ms, until DataThread reports it has left its loop. Returns at once if no thread is
		/// running.
		/// </summary>
		private void KillTransceiver()
		{
			_dataTimer.Enabled = false;
			_killThreadMutex.WaitOne();

			if (!_dataThreadKilled)
			{
				// The mutex is released before waiting so DataThread can take it to read the flag
				// and report back.
				_killDataThread = true;
				_killThreadMutex.ReleaseMutex();

				while (true)
				{
					_killThreadMutex.WaitOne();
					if (_dataThreadKilled)
					{
						_killThreadMutex.ReleaseMutex();
						break;
					}
					_killThreadMutex.ReleaseMutex();
					Thread.Sleep(100);
				}
			}
			else
			{
				_killThreadMutex.ReleaseMutex();
			}
		}
		private void SettingsButtonClick(object sender, EventArgs e)
		{			
			if (_settingsPopup == null)
			{
				ShowSettingsPopup();
			} 
			else
			{
				HideSettingsPopup();
			}
		}
		/// <summary>
		/// Reads from the port and returns the bytes as characters, each byte b becoming the char
		/// with code b. Any exception gives an empty string, which DataThread treats as no data.
		/// </summary>
		private String ReceiveData(int count)
		{
			try
			{
				uint bufSize = _port.RxBufSize;
				byte[] buffer = new byte[(int)bufSize];
				String rxData = "";

				// Receive hands back its own buffer through out; -1 means the count must come from
				// NumBytesRecvd.
				int numBytes = _port.Receive(out buffer, count);

				if (numBytes == -1)
				{
					numBytes = (int)_port.NumBytesRecvd;
				}

				for (int i=0; i<numBytes; ++i)
				{				
					rxData = rxData + Convert.ToChar(buffer[i]);
				}

				int len = rxData.Length;
				// Expands each CR to CR LF; i++ skips the inserted LF and len++ keeps the bound in
				// step. Example: "A\rB" becomes "A\r\nB".
				for (int i=0; i<len; ++i)
				{
					if (rxData[i] == '\r')
					{
						rxData = rxData.Remove(i,1);
						rxData = rxData.Insert(i,"\r\n");
						i++;
						len++;
					}
				}

				return rxData;
		
			}
			catch
			{
			}

			return "";
		}
		/// <summary>
		/// On Enter with a nonempty input, queues the text plus a CR in _txData and sets _txReady;
		/// the send happens on the next DataTimerTick. Enter on an empty input does nothing.
		/// </summary>
		private void InputKeyPress(object sender, KeyPressEventArgs e)
		{
			if (!_input.Enabled)
			{
				return;
			}

			if (e.KeyChar == '\r' && _input.Text.Length > 0)
			{
				_txData = _input.Text;
                _txData = _txData + "\r";
				e.Handled = true;

				// Resets the terminal selection to the start; DataTimerTick and SendData move the
				// caret to the end when they write.
				if (_terminal.SelectionStart != 0)
				{
					_terminal.Select(0, 0);
				}

				_txReady = true;
			}
		}
		/// <summary>
		/// While the port is open, keys typed into the read-only terminal are appended to the input
		/// box, with its caret at the end.
		/// </summary>
		private void TerminalKeyPress(object sender, KeyPressEventArgs e)
		{
			if (_input.Enabled)
			{
				_input.Focus();
				_input.Text = _input.Text + e.KeyChar;
				_input.SelectionStart = _input.Text.Length;
			}
		}
        
		private CALDAVIOBaseTextBox _input;
		private TextBox _terminal;
		private System.Windows.Forms.Timer _dataTimer;
		private Button _openCloseBtn;
		private Button _settingsBtn;
		/// <summary>
		/// Static, so one port object is shared by every TerminalForm instance.
		/// </summary>
		public static WxCommPort _port;
        Point _referencePt;

		/// <summary>
		/// Line queued by InputKeyPress; read by SendData under _transceiverMutex.
		/// </summary>
		private String _txData;
		private bool _txReady;
		/// <summary>
		/// Batch written by DataThread and consumed by DataTimerTick; _rxReady says one is waiting.
		/// </summary>
		private String _rxData;
		private bool _rxReady;

		private Thread _dataThread;
		/// <summary>
		/// True while no data thread runs; written by DataThread and OpenCloseBtnClick, read by
		/// KillTransceiver, under _killThreadMutex.
		/// </summary>
		private bool _dataThreadKilled; 
		/// <summary>
		/// Stop request set by KillTransceiver, checked by DataThread on each pass.
		/// </summary>
		private bool _killDataThread;
		private Mutex _killThreadMutex; // to avoid race condition
		private Mutex _transceiverMutex;

		private bool _lastCommWasTx;
		/// <summary>
		/// True when DataTimerTick appended a display-only CRLF that the next received batch must
		/// remove.
		/// </summary>
		private bool _newlineMissing;

		private WxRegistry _registry;
		private SettingsPopup _settingsPopup;

		// serial port settings
		private String _comport;
		private String _baud;
		private String _parity;
		private String _stopBits;
		private String _flow;
		private String _dataBits;
		private System.Windows.Forms.Timer _timer;
		/// <summary>
		/// Paints into the off-screen _bitmap, then copies the clip area to the screen. It also
		/// lays out the terminal and input boxes around the SIP and draws the status box with port
		/// name and baud.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
            Graphics canvas = Graphics.FromImage(_bitmap);
            PaintEventArgs childEvent = new PaintEventArgs(canvas, e.ClipRectangle);

            canvas.Clear(this.BackColor);
            base.OnPaintBackground(childEvent);
            base.OnPaint(childEvent);

            // With the SIP up, the terminal shrinks to 166 high and the input moves to 171 so both
            // stay above it; the terminal is scrolled back to its end.
            if (IsSIPVisible())
            {
                _terminal.Bounds =
                  LorvoRa.BaseGlobals.MultiAdjust(
                  new Rectangle(3, 3, 228, 166), true, true, true);
                _input.Bounds =
                  LorvoRa.BaseGlobals.MultiAdjust(
                  new Rectangle(3, 171, 228, 18), true, true, true);
                if (_terminal.Text.Length > 0)
                {
                    _terminal.Select(_terminal.Text.Length - 1, 1);
                    _terminal.ScrollToCaret();
                }


            }
            else
            {
                if (!BaseGlobals.FullFramework)
                {
                    _terminal.Bounds =
                        LorvoRa.BaseGlobals.MultiAdjust(
                        new Rectangle(3, 3, 228, 244), true, true, true);
                    _input.Bounds =
                        LorvoRa.BaseGlobals.MultiAdjust(
                        new Rectangle(3, 246, 228, 18), true, true, true);
                    // With the SIP down, focus moves from the input to the terminal so the
                    // full-height layout holds.
                    if (_input.Focused)
                    {
                        _terminal.Focus();
                    }
                }
            }
            BaseGlobals.FillRectangle(canvas, Color.FromArgb(208, 208, 200), 53, 275, 113, 14, true);
            BaseGlobals.DrawRectangle(canvas, Color.FromArgb(128, 128, 128), 53, 275, 114, 15, true);

            BaseGlobals.DrawLine(canvas, Color.White, 53, 289, 166, 289, true);
            BaseGlobals.DrawLine(canvas, Color.White, 166, 276, 166, 289, true);

            Font ts_font = new Font("Tahoma", 7f, FontStyle.Regular);

                String baudText = _comport + " - " + _baud;
                SizeF b1_s = canvas.MeasureString(baudText, ts_font);
                int b1_w = (int)b1_s.Width;
                // Centres the text across the form width, shifted 11 pixels left.
                int b1_x = this.Width / 2 - b1_w / 2-11;
                BaseGlobals.DrawString(canvas,
                    baudText, ts_font, Color.Black, b1_x, 277, true);

            e.Graphics.DrawImage(this._bitmap, e.ClipRectangle.X, e.ClipRectangle.Y,
                e.ClipRectangle, GraphicsUnit.Pixel);

            canvas.Dispose();
		}
        /// <summary>
        /// Creates _bitmap only when null, at the form's size at that moment, and paints the
        /// background into it rather than onto the screen.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            if (_bitmap == null)
            {
                _bitmap = new Bitmap(this.Width, this.Height);
            }

            Graphics canvas = Graphics.FromImage(_bitmap);
            PaintEventArgs childEvent = new PaintEventArgs(canvas, e.ClipRectangle);

            base.OnPaintBackground(childEvent);
            canvas.Dispose();
        }
		/// <summary>
		/// Closing the popup here saves its settings. When FullFramework is false the layout is
		/// shrunk in advance for the SIP.
		/// </summary>
		private void InputGotFocus(object sender, EventArgs e)
		{
			HideSettingsPopup();

			if (!BaseGlobals.FullFramework)
			{
				if (_input.Enabled && !IsSIPVisible())
				{
					_terminal.Bounds =
						LorvoRa.BaseGlobals.MultiAdjust(
						new Rectangle(3,3,228,166), true, true, true);
					_input.Bounds =
						LorvoRa.BaseGlobals.MultiAdjust(
						new Rectangle(3,171,228,18), true, true, true);
				}
			}

		}
		/// <summary>
		/// Restores the full-height layout when the input loses focus, unless FullFramework is
		/// true.
		/// </summary>
		private void InputLostFocus(object sender, EventArgs e)
		{
			if (!BaseGlobals.FullFramework)
			{
				_terminal.Bounds =
					LorvoRa.BaseGlobals.MultiAdjust(
					new Rectangle(3,3,228,244), true, true, true);
				_input.Bounds =
					LorvoRa.BaseGlobals.MultiAdjust(
					new Rectangle(3,246,228,18), true, true, true);
			}
		}
		private void InputMouseDown(object sender, MouseEventArgs e)
		{
			if (_input.Enabled && !IsSIPVisible())
			{
				ShowSIP(true);
			}
		}
		/// <summary>
		/// Opens the settings popup modally, filled with the current strings, and closes it when
		/// the dialog returns. DisposeOnClose is false so its values can still be read after the
		/// dialog ends.
		/// </summary>
		private void ShowSettingsPopup()
		{
			_settingsPopup = new SettingsPopup(_comport,_baud,_flow,_parity,
				_dataBits,_stopBits);
			_settingsPopup.DlgBoxEventNotice +=
				new LorvoRa.BaseDlgBox.DlgBoxEvent(SettingsPopupEventNotice);

			_settingsPopup.Width = LorvoRa.BaseGlobals.MultiAdjust(190,true,true);
			_settingsPopup.Height = LorvoRa.BaseGlobals.MultiAdjust(206,true,true);
            _settingsPopup.Location =
				LorvoRa.BaseGlobals.MultiAdjust(new Point(22, 20),
				true, true, true);
			_settingsPopup.DisposeOnClose = false;

			PopupForm popup = new PopupForm(_settingsPopup, this);
			popup.Icon = this.Icon;
			popup.Text = STR("Serial Settings");
			popup.ShowDialog();
			// The popup has no OK button: closing it keeps what was picked, as Open does.
			HideSettingsPopup();
        }
		/// <summary>
		/// Copies settings out of an open popup and disposes it; with no popup it does nothing, so
		/// Dispose, the buttons, focus and the timer can all call it.
		/// </summary>
		private void HideSettingsPopup()
		{
			if (_settingsPopup != null)
			{
                UpdateSerialSettings();
                _settingsPopup.Dispose();
                _settingsPopup = null;

            }
        }
        /// <summary>
        /// Sets fixed port defaults, then reads each setting from the registry and maps it to the
        /// port; a string that matches no case gives a default, e.g. "9600" or "" for baud gives
        /// bps9600. It creates _registry, which SetRegistrySerialSettings uses, so this must run
        /// first.
        /// </summary>
        public void GetRegistrySerialSettings()
		{
			// set up port defaults
			_port.PortType = CommType.Serial;
			_port.RxBufSize = (uint) 1024;
			_port.RxEscapeChar = (byte) 0;
			_port.RxTerminator = (byte) 0;
			_port.RxTimeout = 300;  // 300 ms timeout on receives

			// get saved defaults
			_registry = new WxRegistry();

			_comport = "";
			_baud = "";
			_parity = "";
			_stopBits = "";
			_flow = "";
			
			_comport = _registry.GetString(
				HKEY_CURRENT_USER,
				"Software\\OBDELIN\\SS200\\Serial",
				"Port");
			_baud = _registry.GetString(
				HKEY_CURRENT_USER,
				"Software\\OBDELIN\\SS200\\Serial",
				"Baud");
			_flow = _registry.GetString(
				HKEY_CURRENT_USER,
				"Software\\OBDELIN\\SS200\\Serial",
				"Flow");
			_parity = _registry.GetString(
				HKEY_CURRENT_USER,
				"Software\\OBDELIN\\SS200\\Serial",
				"Parity");
			_dataBits = _registry.GetString(
				HKEY_CURRENT_USER,
				"Software\\OBDELIN\\SS200\\Serial",
				"DataBits");
			_stopBits = _registry.GetString(
				HKEY_CURRENT_USER,
				"Software\\OBDELIN\\SS200\\Serial",
				"StopBits");

			// Trailing NUL characters are trimmed from each stored string so it compares equal to
			// the case labels.
			char[] trimChars = new char[1];
			trimChars[0] = (char) 0;

			if (_comport == "")
			{
				_comport = "COM1";
			}
			_comport = _comport.TrimEnd(trimChars);
			// The name is stored with a trailing ':', which OpenCloseBtnClick strips for its error
			// message.
			_port.PortName = _comport + ":";
			  
			_baud = _baud.TrimEnd(trimChars);
			switch (_baud)
			{
				case "9600 bps":
					_port.PortBaud = SerialComm.Baud.bps9600;
					break;
				case "19200 bps":
					_port.PortBaud = SerialComm.Baud.bps19200;
					break;
				case "38400 bps":
					_port.PortBaud = SerialComm.Baud.bps38400;
					break;
				case "57600 bps":
					_port.PortBaud = SerialComm.Baud.bps57600;
					break;
				case "115200 bps":
					_port.PortBaud = SerialComm.Baud.bps115200;
					break;
				default:
					_port.PortBaud = SerialComm.Baud.bps9600;
					break;
			}

			_flow = _flow.TrimEnd(trimChars);
			switch (_flow)
			{
		
				case "Hardware":
					_port.PortFlow = SerialComm.Handshake.RequestToSend;
					break;
				case "None":
					_port.PortFlow = SerialComm.Handshake.None;
					break;
				default:
					_port.PortFlow = SerialComm.Handshake.None;
					break;
			}

			_parity = _parity.TrimEnd(trimChars);
			switch (_parity)
			{
				case "None":
					_port.PortParity = SerialComm.Parity.None;
					break;
				case "Even":
					_port.PortParity = SerialComm.Parity.Even;
					break;
				case "Odd":
					_port.PortParity = SerialComm.Parity.Odd;
					break;
				case "Mark":
					_port.PortParity = SerialComm.Parity.Mark;
					break;
				case "Space":
					_port.PortParity = SerialComm.Parity.Space;
					break;
				default:
					_port.PortParity = SerialComm.Parity.None;
					break;
			}

			_dataBits = _dataBits.TrimEnd(trimChars);
			switch (_dataBits)
			{
				case "8":
					_port.PortByteSize = 8;
					break;
				case "7":
					_port.PortByteSize = 7;
					break;
				case "6":
					_port.PortByteSize = 6;
					break;
				case "5":
					_port.PortByteSize = 5;
					break;
				default:
					_port.PortByteSize = 8;
					break;
			}

			_stopBits = _stopBits.TrimEnd(trimChars);
			switch (_stopBits)
			{
				case "1":
					_port.PortStopBits = SerialComm.StopBits.One;
					break;
				case "1.5":
					_port.PortStopBits = SerialComm.StopBits.One;
					break;
				case "2":
					_port.PortStopBits = SerialComm.StopBits.Two;
					break;
				default:
					_port.PortStopBits = SerialComm.StopBits.One;
					break;
			}
		}
		/// <summary>
		/// Fills each empty setting with a default and writes all six values back under the same
		/// key.
		/// </summary>
		public void SetRegistrySerialSettings()
		{		
			if (_comport == "")
			{
				_comport = "COM1";
			}
			_registry.SetString(HKEY_CURRENT_USER,
				"Software\\OBDELIN\\SS200\\Serial",
				"Port", _comport);

			if (_baud == "")
			{
				_baud = "9600";
				_registry.SetString(HKEY_CURRENT_USER,
					"Software\\OBDELIN\\SS200\\Serial",
					"Baud", _baud);
			}
			_registry.SetString(HKEY_CURRENT_USER,
				"Software\\OBDELIN\\SS200\\Serial",
				"Baud", _baud);

			if (_parity == "")
			{
				_parity = "None";
			}		
			_registry.SetString(HKEY_CURRENT_USER,
				"Software\\OBDELIN\\SS200\\Serial",
				"Parity", _parity);

			if (_stopBits == "")
			{
				_stopBits = "1";
			}
			_registry.SetString(HKEY_CURRENT_USER,
				"Software\\OBDELIN\\SS200\\Serial",
				"StopBits", _stopBits);

			if (_dataBits == "")
			{
				_dataBits = "8";
			}
			_registry.SetString(HKEY_CURRENT_USER,
				"Software\\OBDELIN\\SS200\\Serial",
				"DataBits", _dataBits);

			if (_flow == "")
			{
				_flow = "None";
			}
			_registry.SetString(HKEY_CURRENT_USER,
				"Software\\OBDELIN\\SS200\\Serial",
				"Flow", _flow);			
		}
		/// <summary>
		/// On OK the chosen settings are saved and applied, and _timer closes the popup about 100
		/// ms later rather than inside this handler.
		/// </summary>
		private void SettingsPopupEventNotice(object sender, LorvoRa.BaseDlgBox.DlgBoxResult result)
		{

			if (result == LorvoRa.BaseDlgBox.DlgBoxResult.OK)
			{
				UpdateSerialSettings();
				_timer.Enabled = true;
			}
		}
		/// <summary>
		/// Takes values from the popup if open, writes them, then reads them back so the port gets
		/// them; reading first would replace popup values with the old stored ones. The status box
		/// area is then repainted at once.
		/// </summary>
		private void UpdateSerialSettings()
		{
			if (_settingsPopup != null)
			{
				_comport = _settingsPopup.COMPortStr;
				_baud = _settingsPopup.SpeedStr;
				_flow = _settingsPopup.FlowStr;
				_parity = _settingsPopup.ParityStr;
				_stopBits = _settingsPopup.StopBitsStr;
				_dataBits = _settingsPopup.DataBitsStr;
			}

			SetRegistrySerialSettings();
			GetRegistrySerialSettings();

			Invalidate(LorvoRa.BaseGlobals.MultiAdjust(new Rectangle(52, 275, 113, 14),
				true, true, true));
			Update();
		}
		/// <summary>
		/// One-shot: turns itself off, then closes the popup.
		/// </summary>
		private void TimerTick(object sender, EventArgs e)
		{
			_timer.Enabled = false;
			HideSettingsPopup();
		}
    }
}
