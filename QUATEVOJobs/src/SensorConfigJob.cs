/*
 * Registers a home-page entry, with its title and its normal and disabled icons, that opens the
 * sensor configuration menu. It creates one SensorConfigForm on the first start and reuses it
 * later, and quitting closes that form and drops it.
 */
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Drawing;
using LorvoRa;
using QUATEVOLanguage;

namespace QUATEVOJobs
{
	/// <summary>
	/// Home page job that opens the sensor configuration screen.
	/// </summary>
	public class SensorConfigJob : BaseJob
	{
		private SensorConfigForm _sensorConfigForm;

		public SensorConfigJob(ref Form parent)
			: base (ref parent)
		{
			Assembly assembly = Assembly.GetExecutingAssembly();

			Stream icon = assembly.GetManifestResourceStream("QUATEVOJobs.graphics.configJob.ico");
			System.Drawing.Icon pageIcon = new Icon(icon,28,28);

            _homepageString = QUATEVOStrings.STR("Sensor Configuration");
			_homepageIcon = pageIcon;

			icon = assembly.GetManifestResourceStream("QUATEVOJobs.graphics.configJobDisabled.ico");
			_homepageIconDisabled = new Icon(icon, 28, 28);
		}

		public override int StartJob(Point pos)
		{
			// A second start only moves the existing form to the new position.
			if(_sensorConfigForm == null)
			{
                _sensorConfigForm = new SensorConfigForm(ref _parent, pos, false, false, false);
			}				
			else
				_sensorConfigForm.Location = pos;

			_sensorConfigForm.Show();
			_sensorConfigForm.BringToFront();

			return 1;
		}

		public override void QuitJob()
		{
			if(_sensorConfigForm != null)
			{
                // The reference is cleared, so the next StartJob builds a fresh form.
                _sensorConfigForm.Close();
                _sensorConfigForm = null;
			}
		}
	}
}
