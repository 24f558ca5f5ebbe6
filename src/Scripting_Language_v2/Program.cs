/*
 * Reads script file paths from info.txt, one per line, then builds a Script for each path, which
 * opens the file and starts running it on its own thread. A path that cannot be opened is reported
 * and skipped. Main then spins forever so it never returns.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Scripting_Language
{
    class Program
    {

        static List<string> scripts;
        static StreamReader sr;
        static List<Script> scriptList;

        static void Main(string[] args)
        {
            scripts = new List<string>();
            scriptList = new List<Script>();

            OpenScripts();
            ActivateScripts();

            // Empty infinite loop, so Main never returns after the scripts are started.
            while (true) { }
        }

        static void OpenScripts()
        {
            Console.WriteLine("Press a key to open 'info.txt' and start opening files.");
            Console.ReadKey();

            try
            {
                // Any exception while opening info.txt ends the process with exit code 0 after a
                // keypress.
                sr = new StreamReader("info.txt");
            }
            catch
            {
                Console.WriteLine("'info.txt' was not found. Please assure it was created.\nthis program will now close on a keypress.");
                Console.ReadKey();
                Environment.Exit(0);
            }

            string line = sr.ReadLine();

            while (line != null)
            {
                // Every line, blank ones included, becomes one entry and counts toward the total
                // printed below.
                scripts.Add(line);

                line = sr.ReadLine();
            }

            Console.WriteLine("\n" + scripts.Count + " scripts opened.");
        }

        static void ActivateScripts()
        {
            foreach (string s in scripts)
            {
                try
                {
                    // Any exception from the constructor, such as an unopenable path, is reported
                    // as the file not being found.
                    scriptList.Add(new Script(s));
                }
                catch
                {
                    Console.WriteLine("'" + s + "' was not found. Please assure it was created.");
                }
            }
        }
    }
}
