using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Microsoft.Win32;
using MideRel;
using Xunit;

namespace Tests
{
    public class MideRelTests
    {
        [Fact]
        public void StartInTheInstallFolderHooksAndArmsTheAlarmsThatAreSet()
        {
            RunWatcher(true, (watcher, sound) =>
            {
                // The lid line comes first. The pause lets later output arrive before the power
                // alarm is checked absent.
                Assert.True(watcher.WaitForOutput("SetLidAlertEnabled 1"));
                Thread.Sleep(500);
                Assert.Contains("HookAlert", watcher.Output);
                Assert.Contains("SetAlertFile " + sound, watcher.Output);
                Assert.DoesNotContain("SetPowerAlertEnabled", watcher.Output);
            });
        }

        [Fact]
        public void StartOutsideTheInstallFolderExitsArmingNothing()
        {
            RunWatcher(false, (watcher, sound) =>
            {
                // Without unins000.dat the watcher still hooks, but exits with -1 before arming
                // anything.
                Assert.Equal(-1, watcher.ExitCode);
                Assert.Contains("HookAlert", watcher.Output);
                Assert.DoesNotContain("SetAlertFile", watcher.Output);
                Assert.DoesNotContain("SetLidAlertEnabled", watcher.Output);
            });
        }

        [Fact]
        public void LockWithTheBackupFlagLeavesTheMarkerAndAnUnlockWipesIt()
        {
            // The handler is private and static, so it is invoked by reflection with a null
            // sender.
            MethodInfo handler = typeof(frmAlwaysProtect).GetMethod("SystemEvents_SessionSwitch", BindingFlags.NonPublic | BindingFlags.Static);
            // The user's folder under MSP uses the name without spaces.
            string user = Environment.UserName.Replace(" ", "");
            string marker = Path.Combine(MspFiles.Folder, user, "_ssfle");
            using (var msp = new MspFiles())
            {
                msp.Add(Path.Combine(user, "_wb"), "");

                handler.Invoke(null, new object[] { null, new SessionSwitchEventArgs(SessionSwitchReason.SessionLock) });
                // The lock leaves an empty marker file, and the unlock removes it.
                Assert.Equal(0, new FileInfo(marker).Length);

                handler.Invoke(null, new object[] { null, new SessionSwitchEventArgs(SessionSwitchReason.SessionUnlock) });
                Assert.False(File.Exists(marker));
            }
        }

        /// <summary>
        /// Runs MideRel.exe from a folder of its own, with the lid alarm on, the power alarm off and
        /// an existing alarm sound in the settings; installed lays down unins000.dat beside it.
        /// </summary>
        private static void RunWatcher(bool installed, Action<Child, string> check)
        {
            string folder = Programs.NewFolder("MideRel.exe", "SPCommon.dll", "libAlert.so");
            if (installed) File.WriteAllText(Path.Combine(folder, "unins000.dat"), "");
            string sound = Path.Combine(folder, "alarm.wav");
            File.WriteAllText(sound, "");
            using (RegistryKey antiTheft = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\AntiTheft\set"))
            using (RegistryKey mideRel = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\MideRel\set"))
            {
                // "al" 1 turns the lid alarm on and "pc" 0 turns the power alarm off.
                antiTheft.SetValue("al", 1);
                antiTheft.SetValue("pc", 0);
                mideRel.SetValue("lid", sound);
                // Flushed so the child process reads the values just set.
                antiTheft.Flush();
                mideRel.Flush();
                try
                {
                    using (Child watcher = Child.Mono(Path.Combine(folder, "MideRel.exe"), folder))
                        check(watcher, sound);
                }
                finally
                {
                    // Only the values are removed, and the keys stay.
                    antiTheft.DeleteValue("al");
                    antiTheft.DeleteValue("pc");
                    mideRel.DeleteValue("lid");
                    Directory.Delete(folder, true);
                }
            }
        }
    }
}
