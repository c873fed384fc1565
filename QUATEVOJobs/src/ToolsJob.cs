/*
 * Registers a "Tools" entry with localized text and enabled/disabled icons for the home page, and
 * opens or re-shows a single ToolsForm on demand. StartJob reuses the existing form and only moves
 * it, while QuitJob closes, disposes and clears it so the next start builds a new one.
 */
using System.IO;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using LorvoRa;

namespace QUATEVOJobs
{
	public class ToolsJob : BaseJob
	{
		private ToolsForm _toolsForm;

		public ToolsJob(ref Form parent)
			: base(ref parent)
		{
			Assembly a = Assembly.GetExecutingAssembly();
			Stream s = a.GetManifestResourceStream("QUATEVOJobs.graphics.ToolsJob.ico");
			Icon icon = new Icon(s, 28, 28);

			_homepageString = QUATEVOLanguage.QUATEVOStrings.STR("Tools");
			_homepageIcon = icon;
			s = a.GetManifestResourceStream("QUATEVOJobs.graphics.ToolsJobDisabled.ico");
			_homepageIconDisabled = new Icon(s, 28, 28); 

			// set reference to null
			_toolsForm = null;
		}

		#region LorvoRa.BaseJob Members

		public override int StartJob(Point pos)
		{
			// start the form
			if (_toolsForm == null)
				_toolsForm = new ToolsForm(ref _parent, pos, false, false, false);
			// or update the position
			else
				_toolsForm.Location = pos;

			_toolsForm.Show();
			_toolsForm.BringToFront();

			// The job always reports 1 after showing the form.
			return 1;  // on
		}

		public override void QuitJob()
		{
			// see if the ToolsForm is open
			if (_toolsForm != null)
			{
				// close the window
				_toolsForm.Close();
				// The reference is cleared after disposal so that StartJob creates a new form the
				// next time.
				_toolsForm.Dispose();
				_toolsForm = null;
			}
		}

		#endregion

	}
}
