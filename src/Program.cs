/*
 * Replaces an installed tool in the executable's folder with a freshly downloaded build. Main runs
 * one fixed sequence: it kills running tool processes, clears leftovers of an earlier run, and
 * deletes loose files in the base folder. It then fetches a text whose body is the archive
 * address, downloads and extracts the archive, and copies its QuickTool folder over the base
 * folder. Finally it removes that folder and offers to launch the tool.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
namespace QuickUpdater
{
    class Program
    {
        static void Main(string[] args)
        {
            // Every later relative path resolves against the executable's folder because of this
            // call, not against the folder it was launched from.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            Process[] processlist = Process.GetProcesses();

            foreach (Process process in processlist)
            {
                // Names are matched by substring. Waiting for exit means the process is gone
                // before its files are deleted below.
                if (process.ProcessName.Contains("Quick Tool"))
                {
                    process.Kill();
                    process.WaitForExit();
                    Console.WriteLine("Tool seems to still be opened, killed the process!");
                }
            }
            // Removes leftovers so that extraction below does not collide with an existing archive
            // or folder.
            if (File.Exists("QuickTool.zip"))
            {
                File.Delete("QuickTool.zip");
            }
            if (Directory.Exists("QuickTool"))
            {
                string[] files = Directory.GetFiles("./QuickTool");
                for (int i = 0; i < files.Length; i++)
                {
                    try
                    {
                        File.Delete(files[i]);
                    }
                    catch (Exception)
                    {
                    }
                }
                Directory.Delete("QuickTool", true);
            }

            // A first command-line argument, if present, replaces the default address.
            string UpdateURL = args.Length > 0 ? args[0] : "https://updates.example/raw/latest";

            WebClient client = new WebClient();

            Console.WriteLine("QuickUpdater Started!");
            Console.WriteLine("Deleting Old Files");

            string[] files2 = Directory.GetFiles("./");

            for (int i = 0; i < files2.Length; i++)
            {
                // Matches against the full path, so the updater and every .ini or .txt file are
                // kept. Only top-level files are touched, and any delete failure is ignored.
                if (!files2[i].Contains("QuickUpdater") && !files2[i].Contains(".ini") && !files2[i].Contains(".txt"))
                {
                    try
                    {
                        File.Delete(files2[i]);
                    }
                    catch (Exception)
                    { }
                }
            }

            Console.WriteLine("Finished Deleting Old Files!");
            Console.WriteLine("Downloading New Update");

            // The response body is used as-is as the archive's download address.
            string Url = client.DownloadString(UpdateURL);

            client.DownloadFile(Url, "QuickTool.zip");

            Console.WriteLine("Finished Downloading Update!");
            Console.WriteLine("Extracting Update!");

            // The copy step below reads ./QuickTool, so the archive must contain that folder.
            ZipFile.ExtractToDirectory("QuickTool.zip", "./");

            Console.WriteLine("Extracted Update!");
            Console.WriteLine("Setting Up New Files!");

            try
            {
                // Overwrites existing files. Any failure is swallowed and the run goes on to
                // cleanup.
                Microsoft.VisualBasic.FileIO.FileSystem.CopyDirectory("./QuickTool", "./", true);
            }
            catch (Exception)
            {
            }

            Console.WriteLine("Finished Setting Up New Files");
            Console.WriteLine("Cleaning Up...");

            File.Delete("QuickTool.zip");

            // Directory.Delete without the recursive flag removes only empty folders. Files are
            // therefore cleared deepest-first before each folder is deleted.
            string[] files3 = Directory.GetFiles("./QuickTool");
            foreach (string file in files3)
            {
                File.Delete(file);
            }

            string[] files4 = Directory.GetFiles("./QuickTool\\Serenity");
            foreach (string file in files4)
            {
                File.Delete(file);
            }

            string[] files5 = Directory.GetFiles("./QuickTool\\Sound");
            foreach (string file in files5)
            {
                File.Delete(file);
            }

            string[] directories = Directory.GetDirectories("./QuickTool\\COD4Menus");
            foreach (string directory in directories)
            {
                string[] files6 = Directory.GetFiles(directory);
                foreach (string file in files6)
                {
                    File.Delete(file);
                }
                Directory.Delete(directory);
            }

            string[] directories2 = Directory.GetDirectories("./QuickTool\\WAWMenus");
            foreach (string directory in directories2)
            {
                string[] files6 = Directory.GetFiles(directory);
                foreach (string file in files6)
                {
                    File.Delete(file);
                }
                Directory.Delete(directory);
            }

            string[] directories3 = Directory.GetDirectories("./QuickTool");
            foreach (string directory in directories3)
            {
                Directory.Delete(directory);
            }

            Directory.Delete("./QuickTool");

            Console.WriteLine("Finished!");
            Console.WriteLine("Do you want to launch the tool? y/n");

            string line = Console.ReadLine();
            // Only an exact lowercase y launches the tool. Any other input, including null at end
            // of input, just exits.
            if (line == "y")
            {
                Process.Start("./Quick Tool.exe");
                Environment.Exit(0);
            }
            else
            {
                Environment.Exit(0);
            }
        }
    }
}
