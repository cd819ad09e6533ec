/*
 * Runs RegExcelVSTOAddin.exe as a separate mono process against a temp registry folder, then
 * checks its console output and the keys it wrote. AddIn builds a fresh folder of empty add-in
 * files, and Run starts the tool there and returns its standard output. Failure tests give each
 * run a registry folder that never exists and assert it still doesn't. The success test uses the
 * shared RegistryFolder so this process can read the keys back through Registry.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;

namespace RegExcelVSTOAddin.Tests
{
    // Runs RegExcelVSTOAddin.exe under Mono, whose registry lives in MONO_REGISTRY_PATH;
    // this process reads that variable once, so it is set before any registry use.
    public class Module1Tests
    {
        static readonly string RegistryFolder = NewFolder();

        static Module1Tests() => Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", RegistryFolder);

        static string NewFolder() => Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        static string AddIn(string name, params string[] extensions)
        {
            // The "N" format gives 32 hex digits without hyphens, so each call gets a new, unique
            // folder.
            string directory = Directory.CreateDirectory(NewFolder()).FullName;
            foreach (string extension in extensions)
                File.WriteAllText(Path.Combine(directory, name + extension), "");
            return directory;
        }

        static string Run(string registry, string directory, string arguments)
        {
            var start = new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RegExcelVSTOAddin.exe") + " " + arguments)
                { WorkingDirectory = directory, UseShellExecute = false, RedirectStandardOutput = true };
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry;
            using (Process process = Process.Start(start))
                return process.StandardOutput.ReadToEnd();
        }

        [Fact]
        public void WrongArgumentCountPrintsUsageAndWritesNothing()
        {
            string registry = NewFolder();
            Assert.Equal("Registers VSTO MS Excel Addin\n\nRegExcelVSTOAddin AddIn.dll\n", Run(registry, Path.GetTempPath(), "One.dll Two.dll"));
            Assert.False(Directory.Exists(registry));
        }

        [Theory]
        [InlineData(".dll")]
        [InlineData(".dll.manifest")]
        [InlineData(".vsto")]
        public void MissingFileIsNamedAndNothingIsWritten(string missing)
        {
            string registry = NewFolder();
            // For example, a missing ".vsto" leaves only AddIn.dll and AddIn.dll.manifest in the
            // folder.
            string directory = AddIn("AddIn", new[] { ".dll", ".dll.manifest", ".vsto" }.Where(e => e != missing).ToArray());
            string output = Run(registry, directory, Path.Combine(directory, "AddIn.dll"));
            Assert.Equal("File \"" + Path.Combine(directory, "AddIn" + missing) + "\" does not exist\n", output);
            Assert.False(Directory.Exists(registry));
        }

        [Fact]
        public void RegistersEachAddInUnderItsOwnKey()
        {
            string first = AddIn("AddIn", ".dll", ".dll.manifest", ".vsto"), second = AddIn("Second", ".dll", ".dll.manifest", ".vsto");
            Assert.Equal("Addin successfully registered\n", Run(RegistryFolder, first, "AddIn.dll"));
            Assert.Equal("Addin successfully registered\n", Run(RegistryFolder, first, Path.Combine(second, "Second.dll")));
            // On a 64-bit OS both the native and the Wow6432Node registry views must hold the same
            // keys.
            foreach (string software in Environment.Is64BitOperatingSystem ? new[] { "Software", @"SOFTWARE\Wow6432Node" } : new[] { "Software" })
            {
                RegistryKey key = Registry.LocalMachine.OpenSubKey(software + @"\Microsoft\Office\Excel\Addins\AddIn");
                // LoadBehavior is read back as the integer 3, and Manifest carries the
                // "|vstolocal" suffix.
                Assert.Equal(new object[] { "AddIn", "AddIn", 3, Path.Combine(first, "AddIn.vsto") + "|vstolocal" },
                    new[] { "Description", "FriendlyName", "LoadBehavior", "Manifest" }.Select(name => key.GetValue(name)));
                key = Registry.LocalMachine.OpenSubKey(software + @"\Microsoft\Office\Excel\Addins\Second");
                Assert.Equal(Path.Combine(second, "Second.vsto") + "|vstolocal", key.GetValue("Manifest"));
                key = Registry.LocalMachine.OpenSubKey(software + @"\Microsoft\Office\12.0\Common\General");
                Assert.Equal(1, key.GetValue("EnableLocalMachineVSTO"));
            }
        }
    }
}
