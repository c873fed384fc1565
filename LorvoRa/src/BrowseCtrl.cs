using System;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using System.Runtime.InteropServices;

namespace LorvoRa
{
	/// <summary>
	/// Composite control holding an editable path box with a square browse button on its right; the
	/// chosen path is raised through BrowseDialogResults only when the dialog returns OK with a
	/// non-empty file name.
	/// </summary>
	public class BrowseCtrl : Control
	{
		TextBox _pathBox;
		IconButton _browseBtn;
		bool _saveFile = false;
		string _filter = null;
		Form _locationParent = null;
		bool _fileMustExist = false;
		string _path = "";
		bool _folderSelection = false;
		string _title = "";
		string _defaultText = null;

		Icon _openSaveIcon = null;
		Icon _openSaveIconCE = null;

		public delegate void BrowseCtrlEvent(DialogResult result, string curFilename);
		private event BrowseCtrlEvent _browseDialogResults = null;
		public event BrowseCtrlEvent BrowseDialogResults
		{
			add
			{
				// Subscription is locked on the control so adding and removing handlers from other
				// threads cannot lose a delegate.
				lock (this)
				{
					_browseDialogResults += value;
				}
			}
			remove
			{
				lock (this)
				{
					_browseDialogResults -= value;
				}
			}
		}

		
		/// <summary>
		/// <b>BrowseCtrl</b> Constructor. It will implement a custom version of a File / Folder Browser.
		/// You can specify whether the Editable TextBox should be ReadOnly or not. 
		/// The browse Button will always be visible and functional. 
		/// You can set the startup path, a title, an optional parent form for the classical File/Folder Browser.
		/// You can set the desired file extensions you want to see in the filter: e.g.: "tif,jpg,png" or any other extensions. Note: you can only enter file extensions separated by comma -- no other format will be possible.
		/// You can make sure only existing files are browsed when you are in OPEN mode.
		/// You can allow for folder selection.
		/// You can define if the FileDialog will be facilitate for an open or a save operation.
		/// <param name="readOnly">should the EditTextBox be ReadOnly or not?</param>
		/// </summary>
		public BrowseCtrl(bool readOnly)
		{
			_pathBox = new TextBox();
			_pathBox.ReadOnly = readOnly;
			_pathBox.GotFocus += new EventHandler(PathBoxGotFocus);
			_pathBox.LostFocus += new EventHandler(PathBoxLostFocus);
			Controls.Add(_pathBox);

			_path = "";
			
			_fileMustExist = false;
			Assembly myAssembly = Assembly.GetExecutingAssembly();

			Stream im1 = myAssembly.GetManifestResourceStream("LorvoRa.graphics.browse.ico");
			Icon[] imagestoggle = new Icon[1] { new Icon(im1) };
			_browseBtn = new IconButton(imagestoggle,null);
			_browseBtn.BackColor = System.Drawing.SystemColors.Control;
			_browseBtn.HighlightColor = System.Drawing.Color.Aquamarine;
			_browseBtn.Click += new EventHandler(BrowseBtnClick);
			_openSaveIcon = new Icon(myAssembly.GetManifestResourceStream("LorvoRa.graphics.ssmce.ico"));
			_openSaveIconCE = new Icon(myAssembly.GetManifestResourceStream("LorvoRa.graphics.ssmceT.ico"),16,16);
			Controls.Add(_browseBtn);

		}

		public string SetDefaultText
		{
			set
			{
				_pathBox.Text = value;
				// The default text is remembered so ShowDialog can tell a placeholder apart from a
				// real path and not hand it to the dialog.
				_defaultText = value;
			}
		}
		public Icon OpenSaveIcon
		{
			set
			{
				_openSaveIcon = value;
			}
			get
			{
				return _openSaveIcon;
			}
		}

		public Icon OpenSaveIconCE
		{
			set
			{
				_openSaveIconCE = value;
			}
			get
			{
				return _openSaveIconCE;
			}
		}
		public bool ReadOnly
		{
			set
			{
				_pathBox.ReadOnly = value;
			}
			get
			{
				return _pathBox.ReadOnly;
			}
		}
		public override Font Font
		{
			get
			{
				return base.Font;
			}
			set
			{
				base.Font = value;
				_pathBox.Font = value;
				// The control height follows the text box, whose height is set by the font, so the
				// browse button stays square.
				base.Height = _pathBox.Height;
			}
		}

		public string FilePath
		{
			get { return _pathBox.Text; }
			set 
			{ 
				// Check if path exists first!
				// If path doesn't exist, clear filepath. If folder doesn't exist, the FileDialog will be discarded unless we clear the textbox.
				string s = value;
				// Only a separator past index 0 is cut, so "C:\dir\file.txt" is checked as
				// "C:\dir", while a value with no separator is checked as given.
				if (s.LastIndexOf(Path.DirectorySeparatorChar) > 0)
				{
					s = s.Substring(0,s.LastIndexOf(Path.DirectorySeparatorChar));
				}
				try
				{
					// Directory.Exists returns false for a missing or malformed folder, and the
					// text is cleared so the dialog does not open on a path it would reject.
					if (Directory.Exists(s))
					{
						_pathBox.Text = value; 
					}
					else
					{
						_pathBox.Text = "";
					}
				}
				catch
				{
					_pathBox.Text = "";
				}
	
			}
		}
			 
		public bool FolderSelection
		{
			set { _folderSelection = value; }
		}
		public string StartPath
		{
			set { _path = value; }
		}

		public bool SaveFile
		{
			get { return _saveFile; }
			set { _saveFile = value; }
		}
		public string Filter
		{
			get { return _filter; }
			set { _filter = value; }
		}
		public string Title
		{
			set { _title = value; }
		}
		public Form ParentForLocation
		{
			set { _locationParent = value; }
		}
		public bool FileMustExist
		{
			set { _fileMustExist = value; }
		}

		protected override void OnResize(EventArgs e)
		{
						
			// The text box takes the full width minus one box height, which leaves a square slot
			// for the button, e.g. width 200 and height 20 give a 180 wide box and a 20 by 20
			// button at X 180.
			_pathBox.Bounds = new Rectangle(0,0,Size.Width-_pathBox.Height,_pathBox.Height);
			_pathBox.Refresh();
			int myheight = _pathBox.Height;
			_browseBtn.Width = myheight;
			_browseBtn.Height = myheight;
			int mywidth = (int)((double)_pathBox.Width/(BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor));
			_browseBtn.ActualLocation = new Point(_pathBox.Width,0);
		}

		public DialogResult ShowDialog()
		{
			// Results Variable
			DialogResult res = DialogResult.No;
		
			// Find out which Form which call us
			Point p = this.Parent.Location;
			// The dialog is placed from the parent control's location unless a form was given;
			// with neither, Parent is null and this line throws.
			if (_locationParent != null)
				p = _locationParent.Location;

			// An empty title is replaced once and kept, so later calls reuse the localized text
			// even if FolderSelection changes afterwards.
			if (_title == "")
			{
				_title = Language.BaseStrings.STR("Choose File");
				if (_folderSelection)
					_title = Language.BaseStrings.STR("ChooseFolder");
			}
			if (_saveFile)
			{
				Form f = null;
				OpenSaveDialog openSaveDlg = new OpenSaveDialog(ref f, p, true, true, false, _filter);
				openSaveDlg.Title = _title;

				openSaveDlg.Text = _title;
				openSaveDlg.Icon = OpenSaveIcon;
				openSaveDlg.IconCE = OpenSaveIconCE;

				openSaveDlg.FileMustExist = _fileMustExist;
				openSaveDlg.FolderSelection = _folderSelection;
				// A typed path wins over StartPath, but text equal to the default text counts as
				// empty.
				if ((_pathBox.Text != "")&&(_pathBox.Text != _defaultText))
					openSaveDlg.FileName = _pathBox.Text;
				else
					openSaveDlg.FileName = _path;

				if (openSaveDlg.ShowDialog() == DialogResult.OK)
				{
					// An OK with an empty file name still returns No, leaving the box unchanged.
					if (openSaveDlg.FileName != "")
					{
						_pathBox.Text = openSaveDlg.FileName;
						res = DialogResult.OK;
					}
				}
			}
			else
			{
				Form f = null;
				OpenSaveDialog openDlg = new OpenSaveDialog(ref f, p, true, true,false, _filter);
				openDlg.Title = _title;
				if ((_pathBox.Text != "")&&(_pathBox.Text != _defaultText))
					openDlg.FileName = _pathBox.Text;
				else
					openDlg.FileName = _path;

				openDlg.FileMustExist = _fileMustExist;
				openDlg.FolderSelection = _folderSelection;

				if (openDlg.ShowDialog() == DialogResult.OK)
				{
					if (openDlg.FileName != "")
					{
						_pathBox.Text = openDlg.FileName;
						res = DialogResult.OK;
					}
				}
			}

			// Select the end of the path in the edit control
			this._pathBox.SelectionStart = this._pathBox.Text.Length;
            // Ensure that the end of the path is visible.
			this._pathBox.ScrollToCaret();

			return res;
		}

		public void ScrollToEnd()
		{
			// Select the end of the path in the edit control
			this._pathBox.SelectionStart = this._pathBox.Text.Length;
			// Ensure that the end of the path is visible.
			this._pathBox.ScrollToCaret();
		}

		private void BrowseBtnClick(object sender, EventArgs e)
		{
			// Subscribers hear only of successful selections; a cancel raises nothing.
			if (ShowDialog() == DialogResult.OK)
			{
				if (_browseDialogResults != null)
					_browseDialogResults(DialogResult.OK,this.FilePath);
			}
			_pathBox.Refresh();
			
		}
		private void PathBoxGotFocus(object sender, EventArgs e)
		{
			ShowSip(true);
		}
		private void PathBoxLostFocus(object sender, EventArgs e)
		{
			ShowSip(false);
		}
		[DllImport("coredll.dll")]
		protected static extern bool SipShowIM(int dwFlag);
		public void ShowSip(bool show)
		{
			// Is the sip supported at all?
			if (Environment.OSVersion.Platform == PlatformID.WinCE)
			{
				// On WinCE the keyboard is shown only for an editable box; any other case hides
				// it.
				if ((show)&&(!this.ReadOnly))
				{
					// Show the Soft Input Panel (SIP).
					SipShowIM(1);
				}
				else
				{
					// Hide the Soft Input Panel (SIP).
					SipShowIM(0);
				}
			}
		}
	}
}
