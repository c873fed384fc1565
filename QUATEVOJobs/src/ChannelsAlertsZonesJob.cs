/*
 * Registers a home-page entry with normal and disabled icons that opens the channels form.
 * StartJob creates the form on first use and returns 0 if it failed to load. Otherwise it moves an
 * existing form to the requested position and shows it, returning 1. QuitJob closes the form and
 * forgets it, so the next start builds a fresh one.
 */
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using QUATEVOLanguage;
using LorvoRa;

namespace QUATEVOJobs
{
	public class ChannelsAlertsZonesJob : BaseJob
	{
		private ChannelsAlertsZonesForm _channelsAlertsZonesForm;

		public ChannelsAlertsZonesJob(ref Form parent)
			: base(ref parent)
		{
			Assembly executingAssembly = Assembly.GetExecutingAssembly();
			Stream manifestResourceStream = executingAssembly.GetManifestResourceStream("QUATEVOJobs.graphics.channelsJob.ico");
			Icon homepageIcon = new Icon(manifestResourceStream, 28, 28);
			_homepageString = QUATEVOStrings.STR("Channels-Alerts-Zones");
			_homepageIcon = homepageIcon;
			manifestResourceStream = executingAssembly.GetManifestResourceStream("QUATEVOJobs.graphics.channelsJobDisabled.ico");
			_homepageIconDisabled = new Icon(manifestResourceStream, 28, 28);
		}

		public override int StartJob(Point pos)
		{
			int result;
			if (_channelsAlertsZonesForm == null)
			{
				_channelsAlertsZonesForm = new ChannelsAlertsZonesForm(ref _parent, pos, false, false, false);
				// A form whose configuration could not be loaded is disposed and not kept, so
				// every later StartJob retries the load.
				if (_channelsAlertsZonesForm.LoadFailure)
				{
					_channelsAlertsZonesForm.Dispose();
					_channelsAlertsZonesForm = null;
				}
			}
			else
			{
				_channelsAlertsZonesForm.Location = pos;
			}
			if (_channelsAlertsZonesForm != null)
			{
				_channelsAlertsZonesForm.Show();
				_channelsAlertsZonesForm.BringToFront();
				result = 1;
			}
			else
			{
				result = 0;
			}
			return result;
		}

		public override void QuitJob()
		{
			if (_channelsAlertsZonesForm != null)
			{
				_channelsAlertsZonesForm.Close();
				_channelsAlertsZonesForm = null;
			}
		}
	}
}
