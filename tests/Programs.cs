using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

// The tests share the MSP data folder, the registry and the trust store: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    static class Programs
    {
        /// <summary>The test's output folder, where the build copies the solution's programs.</summary>
        public static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;

        public static string NewFolder(params string[] filesToCopy)
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            foreach (string file in filesToCopy)
                File.Copy(Path.Combine(Folder, file), Path.Combine(folder, file));
            return folder;
        }

        public static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 300 && !condition(); i++) Thread.Sleep(100);
            return condition();
        }
    }

    /// <summary>A command run with its input open and its output collected.</summary>
    sealed class Child : IDisposable
    {
        private readonly Process _process;
        private readonly StringBuilder _output = new StringBuilder();

        public Child(string command, string arguments, string workingDirectory)
        {
            _process = new Process { StartInfo = new ProcessStartInfo(command, arguments) { WorkingDirectory = workingDirectory, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true } };
            _process.OutputDataReceived += (sender, e) => { lock (_output) _output.AppendLine(e.Data); };
            _process.Start();
            _process.BeginOutputReadLine();
        }

        /// <summary>Runs a program of the solution, from its path, under mono.</summary>
        public static Child Mono(string exe, string workingDirectory)
        {
            return new Child("mono", "\"" + exe + "\"", workingDirectory);
        }

        public StreamWriter Input { get { return _process.StandardInput; } }

        public string Output { get { lock (_output) return _output.ToString(); } }

        public bool WaitForOutput(string text)
        {
            return Programs.WaitFor(() => Output.Contains(text));
        }

        /// <summary>Waits for the end and gives the exit code as the program returned it.</summary>
        public int ExitCode
        {
            get
            {
                Assert.True(_process.WaitForExit(30000));
                _process.WaitForExit();
                return (sbyte)_process.ExitCode;
            }
        }

        public void Dispose()
        {
            if (!_process.HasExited) _process.Kill();
            _process.WaitForExit();
            _process.Dispose();
        }
    }

    /// <summary>
    /// Files laid down in the MSP data folder as the installer would, removed afterwards with the
    /// folders that were not there before.
    /// </summary>
    sealed class MspFiles : IDisposable
    {
        public static readonly string Folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "MSP");
        private readonly List<string> _made = new List<string>();

        public void Add(string relativePath, string text)
        {
            string path = Path.Combine(Folder, relativePath);
            for (string dir = Path.GetDirectoryName(path); !Directory.Exists(dir); dir = Path.GetDirectoryName(dir))
                _made.Add(dir);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            _made.Add(path);
        }

        public void Dispose()
        {
            foreach (string path in _made)
            {
                if (File.Exists(path)) File.Delete(path);
                else if (Directory.Exists(path)) Directory.Delete(path, true);
            }
        }
    }
}
