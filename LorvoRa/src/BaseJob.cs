using System.Drawing;
using System.Windows.Forms;

namespace LorvoRa
{
	/// <summary>
	/// One job of the homepage: its row text and icons, whether the row can be picked, and the
	/// form it opens. Each job overrides StartJob and QuitJob; the plain job has no form to open.
	/// </summary>
	public class BaseJob
	{
		/// <summary>
		/// The form that started the job. The job's form keeps it and shows it again on closing.
		/// </summary>
		protected Form _parent;
		protected string _homepageString = "";
		protected Icon _homepageIcon;
		protected Icon _homepageIconDisabled;
		protected bool _active;

		public BaseJob(ref Form parent)
		{
			_parent = parent;
		}//Constructor

		/// <summary>
		/// Shows the job's form at pos. Returns 1 when it is shown, 0 when nothing was started.
		/// </summary>
		public virtual int StartJob(Point pos)
		{
			return 0;
		}
		public virtual void QuitJob()
		{
		}

		public bool Active
		{
			get { return _active; }
			set { _active = value; }
		}
		public string HomepageString
		{
			get { return _homepageString; }
		}
		public Icon HomepageIcon
		{
			get { return _homepageIcon; }
		}
		/// <summary>
		/// The greyed icon, or the normal one for a job that has none.
		/// </summary>
		public Icon HomepageIconDisabled
		{
			get { return _homepageIconDisabled != null ? _homepageIconDisabled : _homepageIcon; }
		}
	}//BaseJob
}
