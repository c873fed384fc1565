/*
 * Shows one settings form over the parent window, and supplies a homepage label and enabled and
 * disabled icons read from embedded resources. StartJob builds the form on first use or moves the
 * open one, and returns 1 when a form is shown or 0 when it failed to load. QuitJob closes the
 * form so that the next start builds a new one.
 */
using System.Reflection;
using System.Windows.Forms;
using System.Drawing;
using System.IO;

using LorvoRa;
using QUATEVOLanguage;
using QUATEVOProtocol;

namespace QUATEVOJobs {
    public class SettingsJob : LorvoRa.BaseJob {
        private SettingsForm _settingsForm;

        public SettingsJob(ref Form parent) : base(ref parent) {
            Assembly thisExe = System.Reflection.Assembly.GetExecutingAssembly();
            Stream iconFile = thisExe.GetManifestResourceStream("QUATEVOJobs.graphics.settingsJob.ico");
            // Both icons are read at 28 by 28 pixels.
            Icon iconFileIcon = new Icon(iconFile, 28, 28);

            this._homepageString = QUATEVOStrings.STR("Sensor Settings");
            this._homepageIcon = iconFileIcon;

            iconFile = thisExe.GetManifestResourceStream("QUATEVOJobs.graphics.settingsJobDisabled.ico");
            this._homepageIconDisabled = new Icon(iconFile, 28, 28);
        }

        public override int StartJob(Point pos) {
            if (_settingsForm == null) {
                _settingsForm = new SettingsForm(ref this._parent, pos, false, false, false);

                // A form that failed to load is disposed and dropped, so the next call tries
                // again.
                if (_settingsForm.LoadFailure) {
                    _settingsForm.Dispose();
                    _settingsForm = null;
                }
            } else {
                // The existing form is reused, and only its position changes.
                _settingsForm.Location = pos;
            }

            if ( _settingsForm != null ) {
                _settingsForm.Show();
                _settingsForm.BringToFront();

                return 1;
            }

            return 0;
        }

        public override void QuitJob() {
            if (_settingsForm != null) {
                _settingsForm.Close();
                // Clearing the field makes the next StartJob build a new form.
                _settingsForm = null;
            }
        }
    }
}
