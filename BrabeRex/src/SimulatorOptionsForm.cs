/*
 * Lets the user pick a tracker log file for one simulator and records that choice in the
 * simulator's settings file. The constructor reads that file and keeps every non-empty line except
 * the "Simulator.TrackerLogFile" entry, whose value goes into the file browser. On OK the chosen
 * log file must pass a header check. Only then is the settings file rewritten from the kept lines
 * plus a fresh entry. Cancel closes without writing, and read or write failures show a message
 * dialog instead of throwing.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using LorvoRa;
using QUATEVOLanguage;

namespace BrabeRex
{
	/// <summary>
	/// Options form for selecting the tracker log file used by a simulator.
	/// </summary>
	public class SimulatorOptionsForm : BaseGroupForm
	{
		private System.Windows.Forms.Button _okBtn;
		private System.Windows.Forms.Button _cancelBtn;
		private System.Windows.Forms.Label _textLabel;
		private LorvoRa.BrowseCtrl _fileBrowser;
		/// <summary>
		/// Path of the settings file, read once in the constructor and overwritten on save.
		/// </summary>
		private string _simulator;
		/// <summary>
		/// Non-empty settings lines other than the tracker entry, in file order, to be written back
		/// before the new entry. It is allocated before the file is opened, so after a failed read
		/// it is empty and a save writes only the tracker line.
		/// </summary>
		private ArrayList _fileData;

		public SimulatorOptionsForm(ref Form parent, Point pos, bool startIcon, 
                                    bool taskbar, bool sip, string simulatorName) 
                :base(ref parent, pos, startIcon, taskbar, sip)
		{
			Font f = BaseGlobals.MultiAdjust(new Font("Tahoma", 8, FontStyle.Bold), true,
				true); 
			Text = QUATEVOStrings.STR("Options") + "...";
			ShowTitleBar = true;
			GroupBoxes = new Rectangle[] {new Rectangle(7,12,220,100)};
			GroupHeadings =  new string[] {QUATEVOStrings.STR("Traffic")};

			_okBtn = new Button();
			_okBtn.Text = QUATEVOStrings.STR("OK");
			_okBtn.Font = f;
			_okBtn.Bounds = BaseGlobals.MultiAdjust(new Rectangle(50, 275, 64, 17), 
				true, true, true);
			_okBtn.BackColor = Color.LightGray;
			_okBtn.Click += new EventHandler(BtnClick);
			
			_cancelBtn = new Button();
			_cancelBtn.Text = QUATEVOStrings.STR("Cancel");
			_cancelBtn.Font = f;
			_cancelBtn.Bounds = BaseGlobals.MultiAdjust(new Rectangle(120, 275, 64, 17), 
				true, true, true);
			_cancelBtn.BackColor = Color.LightGray;
			_cancelBtn.Click += new EventHandler(BtnClick);

			_textLabel = new Label();
			_textLabel.Font = f;
			_textLabel.Text = QUATEVOStrings.STR("Select an Advance tracker log file to be used with this simulator to play back trackers.");
			_textLabel.TextAlign = ContentAlignment.TopLeft;
			_textLabel.BackColor = this.DefaultColor;
			_textLabel.ForeColor = Color.White;
			_textLabel.Bounds = LorvoRa.BaseGlobals.MultiAdjust(new Rectangle(20 , 25, 200, 50), 
				true, true, true);

			_fileBrowser = new LorvoRa.BrowseCtrl(false); 
			_fileBrowser.ReadOnly = true;
			_fileBrowser.SaveFile = true;
			_fileBrowser.Filter = QUATEVOStrings.STR("Advance Log Files (*.txt)|*.txt");
			_fileBrowser.Bounds = LorvoRa.BaseGlobals.MultiAdjust(new Rectangle(20 , 80, 197,
				19), true, true, true);
			_fileBrowser.Title = QUATEVOStrings.STR("Select Log File");
			_fileBrowser.Parent = this;
			_fileBrowser.Font = f;

			// The title shows only the file name, the text after the last separator, or Default
			// when no existing file was given.
			if ((simulatorName != null) && (simulatorName.Length > 0) && File.Exists(simulatorName))
				Text += " (" + simulatorName.Substring(simulatorName.LastIndexOf(Path.DirectorySeparatorChar) + 1) + ")";
			else
				Text += " (" + QUATEVOStrings.STR("Default") + ")"; 

			Controls.Add(_textLabel);
			Controls.Add(_fileBrowser);
			Controls.Add(_okBtn);
			Controls.Add(_cancelBtn);

			// Set after the browser exists, because GetSimulatorOptions writes the stored path
			// into it.
			_simulator = simulatorName;
			GetSimulatorOptions();
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose (disposing);
		}

		/// <summary>
		/// GetSimulatorOptions runs only from the constructor, so setting this later changes only
		/// where SaveSimulatorOptions writes, not which lines it writes.
		/// </summary>
		public string SimulatorName
		{
			set { _simulator = value; }
		}

		#region Window Events
		protected override void OnPaint(PaintEventArgs e) 
		{
			// Draws the base content into the off-screen bitmap, then copies the whole bitmap to
			// the screen. This relies on OnPaintBackground having created _bitmap first.
			Graphics g = Graphics.FromImage(_bitmap);
			PaintEventArgs newPe = new PaintEventArgs(g, e.ClipRectangle);
			base.OnPaint(newPe);
			Font f = new Font("Tahoma", 8, FontStyle.Bold);
			e.Graphics.DrawImage(_bitmap, 0, 0);
			g.Dispose(); 
		}

		protected override void OnPaintBackground(PaintEventArgs e) 
		{  
			// Created once at the form's size when first needed, and reused for every later paint.
			if (_bitmap == null) 
				_bitmap = new Bitmap(this.Width,this.Height);
			Graphics g = Graphics.FromImage(_bitmap);
			PaintEventArgs newPe = new PaintEventArgs(g, e.ClipRectangle);
			base.OnPaintBackground(newPe);
			g.Dispose();
		}

		#endregion
		#region Events

		private void CloseBtnClick(object sender, System.EventArgs e)
		{
			Close();
		}

		private void BtnClick(object sender, System.EventArgs e)
		{
			// Only OK validates and saves. A failed check returns and leaves the form open, while
			// any other sender falls through to Close.
			if (sender == _okBtn)
				if (ValidTrackerLogFile())
				SaveSimulatorOptions();
				else
					return;

			Close();
		}

		#endregion
		#region Business Logic

		private void GetSimulatorOptions()
		{
			try
			{
				_fileData = new ArrayList();
				StreamReader sm = new StreamReader(_simulator);
				string buffer = sm.ReadLine();

				while(buffer != null)
				{
					if (buffer != null)
						if (buffer.Length > 0)
						{
							// A line containing the key anywhere counts, and the text after the
							// first '=' up to any next '=' becomes the path. For example,
							// "Simulator.TrackerLogFile=\logs\a.txt" gives "\logs\a.txt". If
							// several lines match, the last one wins.
							if (buffer.IndexOf("Simulator.TrackerLogFile") > -1)
							{
								string [] words = buffer.Split(new char [] {'=' });
								_fileBrowser.FilePath = words[1];
							}
							else
								_fileData.Add(buffer);
						}
					buffer = sm.ReadLine();
				}

				sm.Close();
				_fileBrowser.ScrollToEnd(); 
			}
			catch
			{
				// Any exception while opening or reading lands here, including a missing file or a
				// null path.
				MessageDlg m = new MessageDlg(QUATEVOStrings.STR("Cannot open file due to access violation!"), 
					4, true, ActualBounds);
				m.Text = QUATEVOStrings.STR("Access violation...");
				m.Icon = IconCE;
				m.ShowDialog();
			}
		}

		private void SaveSimulatorOptions()
		{ 
			try
			{
				// Passing false replaces the file's contents rather than appending.
				StreamWriter sm = new StreamWriter(_simulator, false);

				for (int i=0; i < _fileData.Count; ++i)
					sm.WriteLine((string)_fileData[i]);
			 
				// The entry is always written last, so its position moves to the end of the file.
				sm.WriteLine("Simulator.TrackerLogFile=" + _fileBrowser.FilePath);
				sm.Close();
			}
			catch
			{
				MessageDlg m = new MessageDlg(QUATEVOStrings.STR("Cannot save file due to access violation!"), 
					4, true, ActualBounds);
				m.Text = QUATEVOStrings.STR("Access violation...");
				m.Icon = IconCE;
				m.ShowDialog();
			}
		}

		private bool ValidTrackerLogFile()
		{
			bool valid = false;

			// No path means invalid, with no message shown, so OK simply leaves the form open.
			if (_fileBrowser.FilePath == null || _fileBrowser.FilePath == "")
				return valid;

			StreamReader sm;

			try 
			{
				sm = new StreamReader(_fileBrowser.FilePath);
			}
			catch
			{
				MessageDlg m = new MessageDlg(QUATEVOStrings.STR("Cannot open file due to access violation!"), 
					4, true, ActualBounds);
				m.Text = QUATEVOStrings.STR("Access violation...");
				m.Icon = IconCE;
				m.ShowDialog(); 
				return false;
			}

			string buffer;

			while(true)
			{
				buffer = sm.ReadLine();

				// Reaching the end of the file without a matching header makes the file invalid.
				if (buffer == null)
				{
					MessageDlg m = new MessageDlg(QUATEVOStrings.STR("Invalid tracker file!"), 
						4, true, ActualBounds);
					m.Icon = IconCE;
					m.Text = QUATEVOStrings.STR("Invalid file...");
					m.ShowDialog();
					valid = false;
					break;
				}

				// The accepted header is a line with ten dashes, then one skipped line, then lines
				// containing Serial Number, Location and Description. After that come a skipped
				// line, a line with nine dashes, two skipped lines and another nine-dash line. If
				// any check fails, scanning resumes after the lines already consumed.
				if (buffer.IndexOf("----------") > -1)
				{
					sm.ReadLine();
					if (sm.ReadLine().IndexOf("Serial Number") > -1)
						if (sm.ReadLine().IndexOf("Location") > -1)
							if (sm.ReadLine().IndexOf("Description") > -1)
							{
								sm.ReadLine();
								if (sm.ReadLine().IndexOf("---------") > -1)
								{
									sm.ReadLine();
									sm.ReadLine();
									if (sm.ReadLine().IndexOf("---------") > -1)
									{
										valid = true;
										break;
									}
								}
							}
				}
			}

			return valid;
		}

		#endregion
	}
}
