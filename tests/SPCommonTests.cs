using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Microsoft.Win32;
using SPCommon;
using Xunit;

namespace Tests
{
    public class SPCommonTests
    {
        [Fact]
        public void WipeOverwritesEverySectorOnEachPassThenDeletesTheFile()
        {
            string path = Path.GetTempFileName();
            // 3 × 512 + 100 = 1636 bytes make four sectors, the last holding 100 bytes.
            File.WriteAllBytes(path, new byte[3 * 512 + 100]);
            // A second name for the file keeps what the wipe left in it after the delete.
            string link = path + ".link";
            using (var ln = new Child("ln", path + " " + link, Path.GetTempPath()))
                Assert.Equal(0, ln.ExitCode);
            var passes = new List<string>();
            var sectors = new List<string>();
            var wipe = new Wipe();
            wipe.PassInfoEvent += (sender, e) => passes.Add(e.CurrentPass + "/" + e.TotalPasses);
            wipe.SectorInfoEvent += (sender, e) => sectors.Add(e.CurrentSector + "/" + e.TotalSectors);
            // Throwing from the error handler makes any wipe error fail the test.
            wipe.WipeErrorEvent += (sender, e) => { throw e.WipeError; };

            wipe.WipeFile(path, 2);

            Assert.False(File.Exists(path));
            Assert.Equal(new[] { "1/2", "2/2" }, passes);
            // The sector count starts again at 1 on every pass.
            Assert.Equal(new[] { "1/4", "2/4", "3/4", "4/4", "1/4", "2/4", "3/4", "4/4" }, sectors);
            byte[] left = File.ReadAllBytes(link);
            File.Delete(link);
            Assert.Equal(3 * 512 + 100, left.Length);
            // The file was all zeros, so a nonzero byte in every sector, the partial one included,
            // shows each was overwritten.
            Assert.True(Enumerable.Range(0, 4).All(sector => left.Skip(sector * 512).Take(512).Any(b => b != 0)));
        }

        [Fact]
        public void WipeOfAMissingFileRaisesAndThrowsNothing()
        {
            var events = new List<EventArgs>();
            var wipe = new Wipe();
            wipe.PassInfoEvent += (sender, e) => events.Add(e);
            wipe.SectorInfoEvent += (sender, e) => events.Add(e);
            wipe.WipeErrorEvent += (sender, e) => events.Add(e);

            // A missing file raises no event and throws nothing.
            wipe.WipeFile(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()), 1);

            Assert.Empty(events);
        }

        [Fact]
        public void SettingsComeFromTheRegistryOrTheDefault()
        {
            using (RegistryKey user = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\MideRelTests\set"))
                user.SetValue("s1", "from user");
            using (RegistryKey machine = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\MideRelTests\set"))
                machine.SetValue("Port", 8443);
            try
            {
                Assert.Equal("from user", Utility.GetSettingString("MideRelTests", "set", "s1", ""));
                // Port is set under LocalMachine only, so it is found only by the LM reader.
                Assert.Equal(8443, Utility.GetLMSettingInt("MideRelTests", "set", "Port", 443));
                Assert.Equal(7, Utility.GetSettingInt("MideRelTests", "set", "missing", 7));
                // A missing section falls back to the default just as a missing value does.
                Assert.Equal("none", Utility.GetSettingString("MideRelTests", "missing", "s1", "none"));
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\MideRelTests");
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\MideRelTests");
            }
        }

        [Fact]
        public void ClientInfoReadsSerialAndInstallDateFromTheLicenseFile()
        {
            using (var msp = new MspFiles())
            {
                // The license file holds the serial and the install date separated by '|'.
                msp.Add("_lsf", "ABCD-EFGH-IJKL-MNOP|20261201");
                var info = new ClientInfo();
                Assert.Equal("ABCD-EFGH-IJKL-MNOP", info.License);
                Assert.Equal("20261201", info.InstallDate);
            }
        }

        [Fact]
        public void SessionExchangesTextWithATrustedServerOnly()
        {
            string folder = Programs.NewFolder();
            string store = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono");
            // A snapshot of the store, so that only files added by cert-sync are deleted
            // afterwards.
            string[] storeBefore = StoreFiles(store);
            try
            {
                // Two self-signed certificates for localhost, of which only "trusted" is added to
                // the user store.
                foreach (string name in new[] { "trusted", "untrusted" })
                    using (var req = new Child("openssl", "req -x509 -newkey rsa:2048 -nodes -days 1 -subj /CN=localhost -addext subjectAltName=DNS:localhost -keyout " + name + ".key -out " + name + ".pem", folder))
                        Assert.Equal(0, req.ExitCode);
                using (var sync = new Child("cert-sync", "--user trusted.pem", folder))
                    Assert.Equal(0, sync.ExitCode);

                int port;
                using (Child server = StartServer(folder, "trusted", out port))
                {
                    var session = new SSLSession("localhost", port);
                    Assert.True(session.Connect());
                    // An empty message is refused.
                    Assert.False(session.Write(""));
                    Assert.True(session.Write("hello server\n"));
                    Assert.True(server.WaitForOutput("hello server"));
                    server.Input.WriteLine("reply<EOF>");
                    server.Input.Flush();
                    string reply;
                    Assert.True(session.Read(out reply));
                    // Read may return more than the line written, so only the start is compared.
                    Assert.StartsWith("reply<EOF>", reply);
                    session.Disconnect();
                }
                using (StartServer(folder, "untrusted", out port))
                    Assert.False(new SSLSession("localhost", port).Connect());
            }
            finally
            {
                foreach (string file in StoreFiles(store).Except(storeBefore)) File.Delete(file);
                Directory.Delete(folder, true);
            }
        }

        private static string[] StoreFiles(string store)
        {
            return Directory.Exists(store) ? Directory.GetFiles(store, "*", SearchOption.AllDirectories) : new string[0];
        }

        private static Child StartServer(string folder, string certificate, out int port)
        {
            // Port 0 lets the system pick a free port. The listener is stopped so that openssl can
            // bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var server = new Child("openssl", "s_server -accept 127.0.0.1:" + port + " -cert " + certificate + ".pem -key " + certificate + ".key", folder);
            // s_server prints ACCEPT once it is listening.
            Assert.True(server.WaitForOutput("ACCEPT"));
            return server;
        }
    }
}
