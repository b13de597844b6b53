using System.IO;
using Xunit;

namespace Tests
{
    public class MideRelServiceTests
    {
        [Fact]
        public void ServiceRunsUnderMonoServiceUntilSigterm()
        {
            string folder = Programs.NewFolder();
            string lockFile = Path.Combine(folder, "MideRel.lock");
            try
            {
                // The starter returns once the service is detached. The pid reaches the lock file
                // later, hence the wait.
                using (var starter = new Child("mono-service", "-l:" + lockFile + " \"" + Path.Combine(Programs.Folder, "MideRelService.exe") + "\"", folder))
                    Assert.Equal(0, starter.ExitCode);
                Assert.True(Programs.WaitFor(() => File.Exists(lockFile) && File.ReadAllText(lockFile).Trim() != ""));
                string pid = File.ReadAllText(lockFile).Trim();
                Assert.True(Alive(pid));

                using (var kill = new Child("kill", "-TERM " + pid, folder))
                    Assert.Equal(0, kill.ExitCode);
                Assert.True(Programs.WaitFor(() => !Alive(pid)));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        /// <summary>A process that has ended but is not yet reaped counts as ended.</summary>
        private static bool Alive(string pid)
        {
            string stat = "/proc/" + pid + "/stat";
            // The state field follows the parenthesised command name, and Z marks a zombie.
            return File.Exists(stat) && !File.ReadAllText(stat).Contains(") Z ");
        }
    }
}
