/*
 * Collects the machine name, user name, a license string and an install date once, in the
 * constructor, and exposes them through read-only properties. License and date are read first from
 * a pipe-separated text file under the common application data folder; only when that file is
 * absent does the code fall back to a machine-wide registry key and then a per-user key. Some
 * missing registry values end the whole process with exit code -1 instead of leaving a field
 * empty. Every other exception is swallowed, so callers can receive null from any property except
 * ComputerName and UserName.
 */
using System;
using System.IO;
using Microsoft.Win32;

namespace MideRel
{
    class ClientInfo
    {
        const String VAR_COMPNAME = "COMPUTERNAME";
        const String VAR_USERNAME = "USERNAME";
        /// <summary>
        /// Machine-wide key, opened under LocalMachine; its serial value supplies the license.
        /// </summary>
        private const string LICENSE_REGISTRY_KEY = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\MideRel_is1";
        /// <summary>
        /// Per-user key, opened under CurrentUser, holding the license in the value named by
        /// CU_LICENSE_REGISTRY_NAME.
        /// </summary>
        private const string CU_LICENSE_REGISTRY_KEY = @"SOFTWARE\MideRel\set";
        private const string LICENSE_REGISTRY_NAME = "Inno Setup: User Info: Serial";
        private const string INSTALLDATE_REGISTRY_NAME = "InstallDate";
        private const string CU_LICENSE_REGISTRY_NAME = "ls";
        private String _computer_name;
        private String _user_name;
        private String _license;
        private String _pc_type;
        private String _install_date;

		private const string LICENSE_DEBUG = "DEBUG_LICENSE_PLACEHOLDER";

        public ClientInfo()
        {
            initData();
        }

        /// <summary>
        /// Spaces are stripped from the machine and user names, so "MY PC" becomes "MYPC".
        /// </summary>
        private void initData()
        {
            string commonApplicationData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\MSP";
            string lsfOutputFileName = commonApplicationData + "\\_lsf";
            _computer_name = Environment.MachineName.Replace(" ", "");
            _user_name = Environment.UserName.Replace(" ", "");
            try
            {
                // The file's first line takes priority over both registry keys. "x|y" gives
                // license "x" and date "y". A line without '|' sets the license, then the index 1
                // lookup throws and the method returns with the date still null. An empty file
                // makes ReadLine return null, Split throws, and both fields stay null.
                if (File.Exists(lsfOutputFileName))
                {
                    try
                    {
                        StreamReader reader = new StreamReader(File.Open(lsfOutputFileName, FileMode.Open, FileAccess.Read));
                        string line = reader.ReadLine();
                        String[] splitter = line.Split('|');

                        _license = splitter[0];
                        _install_date = splitter[1];
                        reader.Close();
                        return;
                    }
                    catch (System.Exception)
                    {
                        return;
                    }
                }
                RegistryKey regeditKey = Registry.LocalMachine.OpenSubKey(LICENSE_REGISTRY_KEY);
                RegistryKey cuRegeditKey = Registry.CurrentUser.OpenSubKey(CU_LICENSE_REGISTRY_KEY);

                // When neither key exists, all file-derived fields stay null and the process keeps
                // running.
                if ((regeditKey != null) || (cuRegeditKey != null))
                {
                    if (regeditKey != null)
                    {
                        // A present serial ends initialization at once without reading a date. A
                        // missing serial terminates the process with exit code -1.
                        object value = regeditKey.GetValue(LICENSE_REGISTRY_NAME);

                        if (value != null)
                        {
                            _license = value.ToString();
                            return;
                        }
                        else
                            System.Environment.Exit(-1);
                    }

                    if (regeditKey != null)
                    {
                        object dvalue = regeditKey.GetValue(INSTALLDATE_REGISTRY_NAME);
                        if (dvalue != null)
                        {
                            _install_date = dvalue.ToString();
                            return;
                        }
                        else
                        {
                            DateTime currentDate = DateTime.Now;
                            // The yyyyMMdd format gives eight digits: year, then month, then day.
                            _install_date = String.Format("{0:yyyyMMdd}", currentDate);
                        }
                    }

                    if (cuRegeditKey != null)
                    {
                        // A missing per-user value also terminates the process with exit code -1.
                        object cuValue = cuRegeditKey.GetValue(CU_LICENSE_REGISTRY_NAME);
                        if (cuValue != null)
                            _license = cuValue.ToString();
                        else
                            System.Environment.Exit(-1);

                        // With no date and no file, today's date is used. Otherwise the file is
                        // read again, and its values replace the license just taken from the
                        // registry.
                        if ((_install_date == null) && (!File.Exists(lsfOutputFileName)))
                        {
                            DateTime currentDate = DateTime.Now;
                            _install_date = String.Format("{0:yyyyMMdd}", currentDate);
                        }
                        else
                        {
                            try
                            {
                                StreamReader reader = new StreamReader(File.Open(lsfOutputFileName, FileMode.Open, FileAccess.Read));
                                string line = reader.ReadLine();
                                String[] splitter = line.Split('|');

                                _license = splitter[0];
                                _install_date = splitter[1];
                                reader.Close();
                            }
                            catch (System.Exception)
                            {
                            }
                        }

                    }
                }
            }
            catch (System.Exception)
            {
            }
        }

        public String ComputerName
        {
            get { return _computer_name; }
        }

        public String UserName
        {
            get { return _user_name; }
        }

        public String License
        {
            get { return _license; }
        }

        public String PcType
        {
            get { return _pc_type; }
        }

        public String InstallDate
        {
            get { return _install_date; }
        }
    }
}
