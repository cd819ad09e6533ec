/*
 * Registers an add-in for all users by writing machine-wide registry values derived from one
 * command-line path. Main first checks the argument count, then that the given file, its sibling
 * ".manifest" and a ".vsto" with the same base name all exist, and stops with a console message at
 * the first missing one. It then writes the add-in values under an Addins subkey named after the
 * base name and sets a flag under a Common\General key. On 64-bit systems it repeats both writes
 * under Wow6432Node.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Microsoft.VisualBasic.CompilerServices;
namespace RegExcelVSTOAddin
{
    [StandardModule()]
    internal sealed class Module1
    {
        [STAThread()]
        public static void Main()
        {
            string directory, vstoName, registryName, manifest;
            RegistryKey software;
            // Index 0 holds the executable path, so one user argument gives a length of 2.
            string[] arguments = Environment.GetCommandLineArgs();
            if (arguments.Length != 2)
            {
                Console.WriteLine("Registers VSTO MS Excel Addin");
                Console.WriteLine();
                Console.WriteLine("RegExcelVSTOAddin AddIn.dll");
                return;
            }
            vstoName = arguments[1];
            if (!File.Exists(vstoName))
            {
                Console.WriteLine("File \"{0}\" does not exist", vstoName);
                return;
            }
            // The full path keeps the stored manifest value absolute whatever the working
            // directory.
            vstoName = new FileInfo(vstoName).FullName;
            registryName = Path.GetFileNameWithoutExtension(vstoName);
            directory = Path.GetDirectoryName(vstoName);
            // For "AddIn.dll" the base name is "AddIn" and this manifest is "AddIn.dll.manifest"
            // in the same folder.
            manifest = Path.Combine(directory, Path.GetFileName(vstoName) + ".manifest");
            if (!File.Exists(manifest))
            {
                Console.WriteLine("File \"{0}\" does not exist", manifest);
                return;
            }
            // vstoName now holds "AddIn.vsto", the path that is registered below.
            vstoName = Path.Combine(directory, registryName + ".vsto");
            if (!File.Exists(vstoName))
            {
                Console.WriteLine("File \"{0}\" does not exist", vstoName);
                return;
            }
            // CreateSubKey opens an existing key too, so running again overwrites these values.
            software = Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\Office\Excel\Addins\" + registryName);
            if (software == null)
            {
                Console.WriteLine("Error while creating the registry key.");
                return;
            }
            software.SetValue("Description", registryName, RegistryValueKind.String);
            software.SetValue("FriendlyName", registryName, RegistryValueKind.String);
            software.SetValue("LoadBehavior", 3, RegistryValueKind.DWord);
            software.SetValue("Manifest", vstoName + "|vstolocal", RegistryValueKind.String);
            software.Close();
            // Unlike the Addins key, a null result here is skipped without stopping.
            software = Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\Office\12.0\Common\General");
            if (software != null)
            {
                software.SetValue("EnableLocalMachineVSTO", 1, RegistryValueKind.DWord);
                software.Close();
            }
            if (Environment.Is64BitOperatingSystem)
            {
                // Wow6432Node is the registry view that 32-bit processes read on a 64-bit system.
                software = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Wow6432Node\Microsoft\Office\Excel\Addins\" + registryName);
                if (software == null)
                {
                    Console.WriteLine("Error while creating the registry key.");
                    // Returning here leaves the entries already written in the native view in
                    // place.
                    return;
                }
                software.SetValue("Description", registryName, RegistryValueKind.String);
                software.SetValue("FriendlyName", registryName, RegistryValueKind.String);
                software.SetValue("LoadBehavior", 3, RegistryValueKind.DWord);
                software.SetValue("Manifest", vstoName + "|vstolocal", RegistryValueKind.String);
                software.Close();
                software = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Wow6432Node\Microsoft\Office\12.0\Common\General");
                if (software != null)
                {
                    software.SetValue("EnableLocalMachineVSTO", 1, RegistryValueKind.DWord);
                    software.Close();
                }
            }
            Console.WriteLine("Addin successfully registered", vstoName);
        }
    }
}
