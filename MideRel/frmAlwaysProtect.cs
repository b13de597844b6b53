/*
 * Runs a hidden, borderless form that calls HookAlert in Alert.dll when it is built and
 * UnHookAlert when it closes. The constructor reads the AntiTheft settings and exits the whole
 * process if neither unins000.exe nor unins000.dat is in the start folder. Otherwise it sets the
 * sound file and turns on the lid and power alerts whose settings equal 1. A static session-switch
 * handler keeps a per-user marker file under the shared MSP folder: a lock while the backup flag
 * exists creates the marker, and any other switch hands it to Wipe.WipeFile and exits the
 * application.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.IO;
using Microsoft.Win32;

using SPCommon;


namespace MideRel
{
    /// <summary>
    /// Summary description for frmAlwaysProtect.
    /// </summary>
    public class frmAlwaysProtect : Form
    {
        // Private members
        private System.ComponentModel.IContainer components;

        // Our MSPDirectoryPath must be below to set the windows folder permissions.
        // Don't changes the msp folder name.
        public static string MSPDirectoryPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\MSP";
        private static ClientInfo _clientInfo = new ClientInfo();
        /// <summary>
        /// Static initializers run in textual order, so MSPDirectoryPath and _clientInfo must stay
        /// above this line; the user name is read once, when the class is first used.
        /// </summary>
        private static string UserDirectoryPath = MSPDirectoryPath + "\\" + _clientInfo.UserName;

        [DllImport("Alert.dll")]
        static extern void SetPowerAlertEnabled(bool Set);

        [DllImport("Alert.dll")]
        static extern void SetLidAlertEnabled(bool Set);

        [DllImport("Alert.dll")]
        static extern void HookAlert();

        [DllImport("Alert.dll")]
        static extern void UnHookAlert();

        [DllImport("Alert.dll")]
        static extern void SetAlertFile(String SoundFile);

        public frmAlwaysProtect()
        {
            // Required for Windows Form Designer support.
            InitializeComponent();
            //
            // Form needs to be instantiated for us to get messages.
            //            
            this.Hide();
            // The matching UnHookAlert call runs in the FormClosing handler.
            HookAlert();

            // Registering to system lock, unlock, logon, logoff event.
            SystemEvents.SessionSwitch += new SessionSwitchEventHandler(SystemEvents_SessionSwitch);

            // Read the current setting
            int iIsLid = Utility.GetSettingInt("AntiTheft", "set", "al", 0);
            int iIsPwr = Utility.GetSettingInt("AntiTheft", "set", "pc", 0);
            string sAlrt = Utility.GetSettingString("AntiTheft", "set", "ap", ""); 

            string appPath = Utility.GetAppStartFolderPath() + "\\unins000.exe";
            string appDatPath = Utility.GetAppStartFolderPath() + "\\unins000.dat";
            // The process exits only when both files are missing; either one alone lets startup
            // continue.
            if ((!File.Exists(appPath)) && (!File.Exists(appDatPath)))
            {
                this.Close();
                Application.Exit();
                // To exit the application gracefully
                // http://www.codeproject.com/dotnet/quitnet.asp
                Environment.Exit(-1);
            }

            try
            {
                // Check the setting
                string sPath = Utility.GetSettingString("MideRel", "set", "lid", "");
                // A missing or empty path leaves the alert file unset, because File.Exists returns
                // false for both.
                if (File.Exists(sPath))
                {
                    // Load the wav
                    SetAlertFile(sPath);
                }

                // Only the exact value 1 turns an alert on; the default 0 or any other number
                // makes no call at all.
                if (iIsLid == 1)
                {
                    SetLidAlertEnabled(true);
                }

                if (iIsPwr == 1)
                {
                    SetPowerAlertEnabled(true);
                }
            }
            catch (Exception ex)
            {
                // The error is logged and not rethrown, so the form stays alive with whatever
                // alerts were set before the exception.
                Logger.Log(Logger.Level.Normal, "Something is wrong! " + ex.Message);
            }
        }

        ~frmAlwaysProtect()
        {
        }

        private static void SystemEvents_SessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            // To check for the backup flag file, the watchdog sets this flag when launching the user backup.
            string backupFlagFile = UserDirectoryPath + "\\_wb";

            try
            {
                ClientInfo clientInfo = new ClientInfo();
                // This path uses a new ClientInfo on each event, while the backup flag path uses
                // the user name cached at class load.
                string sFile = MSPDirectoryPath + "\\" + clientInfo.UserName + "\\_ssfle";

                // Example: a lock with _wb present writes an empty marker; an unlock, a logoff, or
                // a lock without _wb takes the else branch.
                if (e.Reason.ToString() == "SessionLock" && File.Exists(backupFlagFile))
                {
                    if (Directory.Exists(MSPDirectoryPath + "\\" + clientInfo.UserName) == true)
                    {
                        if (File.Exists(sFile) == false)
                        {
                            // The marker is created only when the user folder exists and the
                            // marker is absent, so repeated locks leave one empty file.
                            StreamWriter sw = File.CreateText(sFile);
                            sw.Close();
                        }
                    }
                }
                else
                {
                    Wipe objWipe = new Wipe();
                    objWipe.WipeFile(sFile, 1);
                    // Any exception above skips this exit and is silently ignored.
                    Application.Exit();
                }
            }
            catch
            {
            }
        }

        private void frmAlwaysProtect_Closing(object sender, FormClosingEventArgs e)
        {
            try
            {
                // Errors from the native call are swallowed so that closing is never blocked.
                UnHookAlert();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// The minimized 10x10 window, with no border and no taskbar entry, keeps the form out of
        /// sight while it still receives messages.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // frmAlwaysProtect
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.ClientSize = new System.Drawing.Size(10, 10);
            this.ControlBox = false;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmAlwaysProtect";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmAlwaysProtect_Closing);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
