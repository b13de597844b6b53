using System;
using System.IO;
using Microsoft.Win32;

namespace SPCommon
{
	/// <summary>
	/// Gathers machine, user and license details once, at construction.
	/// </summary>
	class ClientInfo
	{
		private const string VAR_COMPNAME = "COMPUTERNAME";
		private const string VAR_USERNAME = "USERNAME";
        private const string LICENSE_REGISTRY_KEY = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\MideRel_is1";
        private const string LICENSE_REGISTRY_NAME = "Inno Setup: User Info: Serial";
        private const string LICENSE_DEBUG = "LICENSE_KEY_PLACEHOLDER";
        

		private string _computer_name;
		private string _user_name;
        private string _license;
        private string _pc_type;
        private string _install_date;

		public ClientInfo()
		{
            initData();
		}

        private void initData()
        {
            string dataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\MSP";
            string license_file = dataPath + "\\_lsf";
            // Spaces are stripped from the machine and user names.
            _computer_name = Environment.MachineName.Replace(" ", "");
            _user_name = Environment.UserName.Replace(" ", "");

            if (File.Exists(license_file)) // If license file is presented, read the serial number in there.
            {
                try
                {
                    StreamReader sr = new StreamReader(File.Open(license_file, FileMode.Open, FileAccess.Read));
                    String line;
                    line = sr.ReadLine();
                    // The first line must hold serial|date. A missing part throws, which is logged
                    // and leaves license and install date unset.
                    String[] l = line.Split('|');

                    _license = l[0];
                    _install_date = l[1];
                    sr.Close();
                }
                catch (Exception ex)
                {
                    Logger.Log(Logger.Level.Dbg, "Can't update the registery " + ex.Message);
                }
            }
            else
            {
                // Without the license file, the serial comes from the installer's uninstall
                // registry entry.
                RegistryKey regKey = Registry.LocalMachine.OpenSubKey(LICENSE_REGISTRY_KEY);
                // If this key is absent, license and install date stay null.
                if (regKey != null)
                {
                    Object o = regKey.GetValue(LICENSE_REGISTRY_NAME);
                    if (o != null)
                      _license = o.ToString();
                    else
                    {
                        // A registry entry without the serial ends the whole process with exit
                        // code -1.
                        Environment.Exit(-1);
                    }

                    if (regKey != null && !File.Exists(license_file)) // First time running, we need to get install date
                    {
                        DateTime dt = DateTime.Now;
                        // Install date is the current local date as eight digits: year, month,
                        // day.
                        _install_date = String.Format("{0:yyyyMMdd}", dt);
                        return;
                    }
                    try
                    {
                        StreamReader sr = new StreamReader(File.Open(license_file, FileMode.Open, FileAccess.Read));
                        String line;
                        line = sr.ReadLine();
                        String[] l = line.Split('|');

                        _license = l[0];
                        _install_date = l[1];
                        sr.Close();
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(Logger.Level.Dbg, "Can't update the registery " + ex.Message);
                    }
                }
                
            }
         }
		#region Properties

		public string ComputerName
		{
			get { return _computer_name; }
		}

		public string UserName
		{
			get { return _user_name; }
		}

        public string License
        {
            get { return _license; }
        }

        public string PcType
        {
            get { return _pc_type; }
        }

        public string InstallDate
        {
            get { return _install_date; }
        }
		#endregion
	} // End of class
} // End of namespace
