/*
 * Builds the home screen: it loads the home bitmap, sets the title and registers five jobs, namely
 * the communication job passed in plus four it creates on the same parent.
 */
using System.Drawing;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using QUATEVOLanguage;
using QUATEVOJobs;
using QUATEVOProtocol;
using LorvoRa;
using BrabeRex;

namespace QUATEVO
{
    public class Homepage : BaseContent
    {
        #region Constructors

        public Homepage(ref Form parent, ref CommJob commJob) : base(ref parent)
        {
            SettingsJob settingsJob = new SettingsJob(ref parent);
            SensorConfigJob sensorConfigJob = new SensorConfigJob(ref parent);
            ChannelsAlertsZonesJob caZonesJob = new ChannelsAlertsZonesJob(ref parent);
            ToolsJob toolsJob = new ToolsJob(ref parent);
            Assembly executingAssembly = Assembly.GetExecutingAssembly();
            _backgroundImage = new Bitmap(executingAssembly.GetManifestResourceStream("QUATEVO.homepage.bmp"));
            base.Title = QUATEVOStrings.STR("SSM Advance v3.2.6");
            // The three arrays are parallel, so index i of _jobs, _jobStrings and _jobIcons
            // describes the same job. Index 0 is the communication job, and any reordering must be
            // made in all three.
            BaseJob[] jobs = new BaseJob[] { commJob, settingsJob, sensorConfigJob, caZonesJob, toolsJob };
            string[] jobStrings = new string[] { commJob.HomepageString, settingsJob.HomepageString, sensorConfigJob.HomepageString, caZonesJob.HomepageString, toolsJob.HomepageString };
            Icon[] jobIcons = new Icon[] { commJob.HomepageIcon, settingsJob.HomepageIcon, sensorConfigJob.HomepageIcon, caZonesJob.HomepageIcon, toolsJob.HomepageIcon };
            _jobs = jobs;
            _jobStrings = jobStrings;
            _jobIcons = jobIcons;
        }

        #endregion
    }
}
