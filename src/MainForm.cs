/*
 * Window that lets the user swap the WebDev server files for the UWS interactive host or put them
 * back, with all file work delegated to WebDevMgr. On load it first hides the 64-bit button on a
 * 32-bit OS, then enables buttons from the state of the backup folders. Each button click runs the
 * matching WebDevMgr call under a wait cursor and shows any exception in a message box. It then
 * always re-reads that state in the finally block, so the buttons follow what is on disk rather
 * than what the last click meant to do.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using ObnoRel.Framework.Windows;
using UWS.Configuration;
using UWS.Framework;

namespace WebDevReplacer
{
    public partial class MainForm : Form
    {
        public MainForm()
        {
            InitializeComponent();
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            Update32bitOsControls();
            UpdateControls();
        }

        private void Update32bitOsControls()
        {
            // On a 64-bit OS all three buttons keep their designer layout.
            if (SystemUtilites.Is64BitOperatingSystem)
            {
                return;
            }

            replaceWebDev64bit.Visible = false;
            replaceWebDev32bit.Text =
                Properties.Resources.ReplaceButtonTextFor32BitOS;
            
            // Half of one button height plus the gap to the hidden button: at designer size (43 +
            // (145 - 139)) / 2 = 24, so the 32-bit button moves from 96 to 120 and restore from
            // 194 to 170, centring two buttons in the space of three.
            int verticalShift = (replaceWebDev32bit.Height + 
                replaceWebDev64bit.Top - replaceWebDev32bit.Bottom) / 2;
            replaceWebDev32bit.Top += verticalShift;
            restoreWebDev.Top -= verticalShift;
        }

        private void UpdateControls()
        {
            DirectoryInfo[] webDevDirs = WebDevMgr.GetWebDevFolders();
            // Start disabled, since the form may close below before any state is read.
            replaceWebDev32bit.Enabled = false;
            replaceWebDev64bit.Enabled = false;
            restoreWebDev.Enabled = false;

            // A null result (no DevServer folder) and an empty folder both count as no WebDev;
            // this also runs after every click, so the form closes if the folders vanish.
            if (!WebDevMgr.DoesWebDevExist(webDevDirs))
            {
                MessageBox.Show(this, Properties.Resources.NoWebDevMsg,
                    Properties.Resources.MessageBoxHeader,
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                this.Close();
                return;
            }

            List<DirectoryInfo> backupDirs = WebDevMgr.GetBackupDirs(webDevDirs);

            // Both replace buttons share one state; with some folders backed up and some not,
            // replace and restore are enabled together.
            replaceWebDev32bit.Enabled =
                replaceWebDev64bit.Enabled =
                WebDevMgr.CanReplace(backupDirs);
            restoreWebDev.Enabled = WebDevMgr.CanRestore(backupDirs);
        }

        private void replaceWebDev32bit_Click(object sender, EventArgs e)
        {
            ReplaceMsWebDev(true);
        }

        private void replaceWebDev64bit_Click(object sender, EventArgs e)
        {
            ReplaceMsWebDev(false);
        }

        /// <summary>
        /// x86 comes from which button was clicked and is passed on as the 32-bit flag; true also
        /// asks WebDevMgr to record the choice in the global settings.
        /// </summary>
        private void ReplaceMsWebDev(bool x86)
        {
            try
            {
                using (new WaitCursor())
                {
                    WebDevMgr.ReplaceMsWebDevWithUWS(x86, true);
                }
            }
            catch (Exception ex)
            {
                // The whole exception, not just its message, fills the resource format string.
                string msg = String.Format(Properties.Resources.WebDevReplacementFailureMsg,
                    ex);
                MessageBox.Show(this, msg,
                    Properties.Resources.MessageBoxHeader,
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            finally
            {
                UpdateControls();
            }
        }

        private void restoreWebDev_Click(object sender, EventArgs e)
        {
            RestoreMsWebDev();
        }

        private void RestoreMsWebDev()
        {
            try
            {
                using (new WaitCursor())
                {
                    WebDevMgr.Restore(true);
                }
            }
            catch (Exception ex)
            {
                string msg = String.Format(Properties.Resources.WebDevRestoreFailureMsg,
                    ex);
                MessageBox.Show(this, msg,
                    Properties.Resources.MessageBoxHeader,
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            finally
            {
                UpdateControls();
            }
        }
    } // end of class MainForm
} // end of namespace WebDevReplacer
