/*
 * Supplies a homepage's title, colors, background bitmap and a fixed table of nine job slots, of
 * which only slot 0 holds a job. Four parallel arrays share indexes, so slot i's job, caption,
 * icon and disabled icon all sit at index i. Callers start and quit jobs by slot index.
 * UpdateContent copies each job's current caption and icons back into the arrays, so readers of
 * those arrays see fresh values only after calling it.
 */
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace LorvoRa 
{
	/// <summary>
	/// Homepage content with its colors, background image and jobs.
	/// </summary>
	public class BaseContent : ContentInterface
	{
		#region Content Variables
		protected string _title;
		protected Image _backgroundImage;
		protected Color _backColor;
		protected Color _textColor;
		protected Color _linkColor;
		protected Color _dividerColor;

		/// <summary>
		/// Parallel to _jobs: index i holds the caption for slot i, and an empty string for an
		/// unused slot.
		/// </summary>
		protected string[] _jobStrings;
		protected Icon[] _jobIcons;
		protected Icon[] _jobIconsDisabled;

		protected BaseJob[] _jobs;
		#endregion

		/// <summary>
		/// Create the SSMCE homepage.  Add the standard SSMCE jobs to the list of jobs
		/// the user sees on their tasklisttray.
		/// </summary>
		public BaseContent(ref Form parent)
		{
			//Setting content titles
			//General Content
			_title = "SmartSensor Manager HD v1.2";
			_backColor = Color.FromArgb(1, 48, 154);
			_textColor = Color.White;
			_linkColor = Color.SpringGreen;
			_dividerColor = Color.FromArgb(0, 255, 155);
			
			Assembly a = Assembly.GetExecutingAssembly();
			// Loads the bitmap from a resource embedded in this assembly; if the name matches no
			// resource, GetManifestResourceStream returns null and the Bitmap constructor throws.
			_backgroundImage = new Bitmap(a.GetManifestResourceStream("LorvoRa.graphics.homepagev1.2.bmp"));

			System.IO.Stream stream = a.GetManifestResourceStream("LorvoRa.graphics.ssmce.ico");
			new Icon(stream, 16, 16);

			
			//Standard sensor manager jobs
			BaseJob baseJob = new BaseJob(ref parent);
			
			// Nine slots in all; only slot 0 holds a job and the other eight stay null, which
			// StartJob, QuitJob and UpdateContent all skip.
			_jobs		= new BaseJob[] {baseJob, null, null, null, null, null, null, null, null};
			_jobIcons	= new Icon[] {baseJob.HomepageIcon, null, null, null, null, null, null, null, null};
			// Slot 0 starts with the enabled icon here; UpdateContent later replaces it with the
			// job's disabled icon.
			_jobIconsDisabled = new Icon[] {baseJob.HomepageIcon, null, null, null, null, null, null, null, null};
			_jobStrings = new string[] {baseJob.HomepageString, "", "", "", "", "", "", "", ""};
		}//Constructor
		
		#region Properties
		public Image BackgroundImage
		{
			get
			{
				return _backgroundImage;
			}
		}
		public string Title
		{
			get
			{
				return _title;
			}
			set
			{
				_title = value;
			}
		}
		public Color BackColor
		{
			get
			{
				return _backColor;
			}
		}
		public Color TextColor
		{
			get
			{
				return _textColor;
			}
			set
			{
				_textColor = value;
			}
		}
		public Color LinkColor
		{
			get
			{
				return _linkColor;
			}
			set
			{
				_linkColor = value;
			}
		}
		public Color DividerColor
		{
			get
			{
				return _dividerColor;
			}
			set
			{
				_dividerColor = value;
			}
		}
		public string[] JobStrings
		{
			get
			{
				return _jobStrings;
			}
		}
		public Icon[] JobIcons
		{
			get
			{
				return _jobIcons;
			}
		}
		public Icon[] JobIconsDisabled
		{
			get
			{
				return _jobIconsDisabled;
			}
		}
		public BaseJob[] Jobs
		{
			get
			{
				return _jobs;
			}
		}
		#endregion

		#region JobMethods
		/// <summary>
		/// Start the job for the content
		/// </summary>
		public int StartJob(int job, Point pos)
		{
			// An empty slot returns 0 without starting anything; an index outside 0 to 8 throws
			// IndexOutOfRangeException.
			if(_jobs[job] != null)
				return _jobs[job].StartJob(pos);
			else return 0;
		}
		public void QuitJob(int job)
		{
			if(_jobs[job] != null)
				_jobs[job].QuitJob();
		}

        #endregion
        
        /// <summary>
        /// Refreshes captions and icons for occupied slots only, so empty slots keep their null
        /// icons and empty captions.
        /// </summary>
        public void UpdateContent()
        {
            for (int i = 0; i < _jobs.Length; i++)
            {
                if (_jobs[i] == null)
                    continue;
                _jobStrings[i] = _jobs[i].HomepageString;
                _jobIcons[i] = _jobs[i].HomepageIcon;
                _jobIconsDisabled[i] = _jobs[i].HomepageIconDisabled;
            }
        }//UpdateContent
    }//BaseContent
}
