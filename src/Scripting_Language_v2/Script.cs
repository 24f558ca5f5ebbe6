/*
 * Runs a line-based script on a dedicated thread that the constructor starts. Each line is split
 * on single spaces and checked against every keyword block in turn: show, for, add, sub, var, read
 * and arr. Variables and arrays live in per-instance dictionaries of strings, and text becomes a
 * number only when a command uses it. A for loop reads its body from the shared reader sr, then
 * swaps sr for an in-memory reader on each pass, so nested loops read their bodies from that copy.
 * It restores the file reader afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.IO;
using System.Text;

namespace Scripting_Language
{
    class Script
    {
        Dictionary<string, string> variables;
        Dictionary<string, List<string>> arrays;

        Thread scriptThread;
        /// <summary>
        /// Current source of lines; a for loop swaps it temporarily.
        /// </summary>
        StreamReader sr;
        StreamWriter sw;

        string[] tokens;

        /// <summary>
        /// The StreamReader throws if the file cannot be opened, and the caller catches that. The
        /// thread starts at once, so several scripts run at the same time and share the console.
        /// </summary>
        public Script(string scriptName)
        {
            variables = new Dictionary<string, string>();
            arrays = new Dictionary<string, List<string>>();

            sr = new StreamReader(scriptName);

            scriptThread = new Thread(new ThreadStart(ReadScript));
            scriptThread.Start();
        }

        void ReadScript()
        {
            // A for block reads lines from sr itself, so this loop resumes after that block's
            // closing end.
            string command = sr.ReadLine();

            if (command == null) Console.WriteLine($"Script {((FileStream)sr.BaseStream).Name} is empty");

            while (command != null)
            {
                InterpretCommand(command);
                command = sr.ReadLine();
            }
        }

        void InterpretCommand(string command)
        {
            // Consecutive spaces yield empty tokens, and an empty line yields a single empty token
            // that matches no keyword. The blocks are not chained with else, so each one is
            // tested.
            string[] tokens = command.Split(' ');

            //show
            if (tokens[0] == "show" || tokens[0] == "print" || tokens[0] == "write")
            {
                // A variable name prints its value with no trailing space, "a name idx" prints an
                // array element, and anything else prints literally with a trailing space.
                // Example: with x = 5, "show x is x" prints "5is 5".
                for (int i = 1; i < tokens.Length; i++)
                {
                    bool found = false;

                    //Attempt to print an array
                    if (tokens[i] == "a" || tokens[i] == "arr" || tokens[i] == "list")
                    {
                        foreach (string arrayName in arrays.Keys)
                        {
                            // The index must parse and be in range. An unparsable index becomes -1
                            // and fails the check, and then the "a" token itself is printed as
                            // text.
                            if (i + 2 < tokens.Length && tokens[i + 1] == arrayName && StringToNumber(tokens[i + 2]) >= 0 && StringToNumber(tokens[i + 2]) < arrays[arrayName].Count)
                            {
                                Console.Write(arrays[tokens[i + 1]][StringToNumber(tokens[i + 2])]);
                                found = true;

                                // Skips the array name and the index tokens.
                                i += 2;
                                break;
                            }
                        }
                    }
                    else
                    {
                        foreach (string varName in variables.Keys)
                        {
                            if (tokens[i] == varName)//If found in variables storage
                            {
                                Console.Write(variables[tokens[i]]);
                                found = true;
                            }
                        }
                    }
                    if (!found) Console.Write(tokens[i] + " ");
                }
                Console.WriteLine();
            }

            //for (CU/CD) {int} ... end
            if (tokens[0] == "for")
            {
                if (tokens[1] == "cu")
                {
                    // The file reader is kept so it can be put back after the body replays.
                    StreamReader file = sr;
                    try
                    {
                        List<string> cmdList = new List<string>();
                        bool done = false;
                        int depth = 0;

                        // Collects lines up to the matching end. Each nested for raises depth, and
                        // each end lowers it only after the comparison. Example: for, for, end,
                        // end stops at the second end. At end of stream "end" is substituted, so
                        // the loop always terminates. The closing end is kept in the body but
                        // matches no command.
                        while (!done)
                        {
                            cmdList.Add(sr.ReadLine() ?? "end");
                            if (cmdList[cmdList.Count - 1].Split(' ')[0] == "for") depth++;

                            if (cmdList[cmdList.Count - 1] == "end" && depth-- == 0)
                            {
                                done = true;
                            }
                        }

                        // The body is encoded once, and a fresh reader is made on each pass so
                        // every pass starts from its first line.
                        byte[] body = Encoding.UTF8.GetBytes(string.Join("\n", cmdList));
                        // An unparsable count becomes -1, so the body runs zero times but its
                        // lines are already consumed.
                        int max = StringToNumber(tokens[2]);
                        for (int i = 0; i < max; i++)
                        {
                            sr = new StreamReader(new MemoryStream(body));
                            for (string cmd = sr.ReadLine(); cmd != null; cmd = sr.ReadLine())
                            {
                                InterpretCommand(cmd);
                            }
                        }
                    }
                    catch
                    {

                    }
                    // Runs whether the loop finished or threw, returning sr to the enclosing
                    // reader.
                    sr = file;
                }

                #region CD

                if (tokens[1] == "cd")
                {
                    StreamReader file = sr;
                    try
                    {
                        List<string> cmdList = new List<string>();
                        bool done = false;
                        int depth = 0;

                        while (!done)
                        {
                            cmdList.Add(sr.ReadLine() ?? "end");
                            if (cmdList[cmdList.Count - 1].Split(' ')[0] == "for") depth++;

                            if (cmdList[cmdList.Count - 1] == "end" && depth-- == 0)
                            {
                                done = true;
                            }
                        }

                        byte[] body = Encoding.UTF8.GetBytes(string.Join("\n", cmdList));
                        // Counts down from N to 1 for N passes. The counter is not visible to the
                        // script, so this runs the same as cu.
                        int i = StringToNumber(tokens[2]);
                        for (; i > 0; i--)
                        {
                            sr = new StreamReader(new MemoryStream(body));
                            for (string cmd = sr.ReadLine(); cmd != null; cmd = sr.ReadLine())
                            {
                                InterpretCommand(cmd);
                            }
                        }
                    }
                    catch
                    {

                    }
                    sr = file;
                }

                #endregion
            }

            //Add nums
            if (tokens[0] == "add")
            {
                // Sums variables, array elements and literals, with unparsable text counting as
                // -1. Example: with x = 3, "add 2 x foo" gives 2 + 3 - 1 = 4.
                int total = 0;

                for (int i = 1; i < tokens.Length; i++)
                {
                    try
                    {
                        bool found = false;

                        // Only "a" and "arr" mark an array here. If no array name matches, "a" is
                        // parsed as -1.
                        if (tokens[i] == "a" || tokens[i] == "arr")
                        {
                            foreach (string arrayName in arrays.Keys)
                            {
                                if (tokens[i + 1] == arrayName)
                                {
                                    // A missing name or index token, or an out-of-range index,
                                    // throws and is reported by the catch below.
                                    total += StringToNumber(arrays[tokens[i + 1]][StringToNumber(tokens[i + 2])]);
                                    found = true;

                                    i += 2;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            foreach (string varName in variables.Keys)
                            {
                                if (tokens[i] == varName)//If found in variables storage
                                {
                                    total += StringToNumber(variables[tokens[i]]);
                                    found = true;
                                }
                            }
                        }

                        if (!found)
                        {
                            total += StringToNumber(tokens[i]);
                        }
                    }
                    catch
                    {
                        // One message is printed per failing token, and the running total is still
                        // printed.
                        Console.WriteLine("Failed to add numbers together. Number at place " + i + " may be invalid.");
                    }

                }
                Console.WriteLine(total);
            }

            //Subtract nums
            if (tokens[0] == "minus" || tokens[0] == "sub" || tokens[0] == "subtract")
            {
                // The first operand is a variable value or a literal. Example: with x = 3, "sub 10
                // x" prints 7.
                int total = StringToNumber(variables.ContainsKey(tokens[1]) ? variables[tokens[1]] : tokens[1]);

                for (int i = 2; i < tokens.Length; i++)
                {
                    try
                    {
                        bool found = false;
                        if (tokens[i] == "a" || tokens[i] == "arr")
                        {
                            foreach (string arrayName in arrays.Keys)
                            {
                                if (tokens[i + 1] == arrayName)
                                {
                                    total -= StringToNumber(arrays[tokens[i + 1]][StringToNumber(tokens[i + 2])]);
                                    found = true;

                                    i += 2;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            foreach (string varName in variables.Keys)
                            {
                                if (tokens[i] == varName)//If found in variables storage
                                {
                                    total -= StringToNumber(variables[tokens[i]]);
                                    found = true;
                                }
                            }
                        }

                        if (!found)
                        {
                            total -= StringToNumber(tokens[i]);
                        }
                    }
                    catch
                    {
                        Console.WriteLine("Failed to add numbers together. Number at place " + i + " may be invalid.");
                    }
                }
                Console.WriteLine(total);
            }

            //Variable declaration
            if (tokens[0] == "var" || tokens[0] == "$" || tokens[0] == "variable")
            {
                // Redeclaring resets the variable to "0". Only the third token becomes the value,
                // so values cannot contain spaces.
                variables[tokens[1]] = "0"; //Initialize value
                if (tokens.Length > 2) variables[tokens[1]] = tokens[2]; //Set value if defined in start
            }

            //Read from console
            if (tokens[0] == "read")
            {
                // One console line is read before the target is checked.
                string read = Console.ReadLine();

                if (tokens[1] == "arr" || tokens[1] == "array" || tokens[1] == "a" || tokens[1] == "list")
                {
                    // The array must already exist through arr, because the indexer needs the key.
                    // The input is appended.
                    arrays[tokens[2]].Add(read);
                }
                else
                {
                    // Creates or overwrites the variable.
                    variables[tokens[1]] = read;
                }

            }

            //Arrays init
            if (tokens[0] == "array" || tokens[0] == "arr" || tokens[0] == "list")
            {
                // Replaces any existing array of that name with an empty list.
                arrays[tokens[1]] = new List<string>();
            }
        }

        /// <summary>
        /// Returns -1 on parse failure, so invalid text and a literal -1 give the same value.
        /// </summary>
        int StringToNumber(string input)
        {
            int output = 0;
            if (!Int32.TryParse(input, out output)) output = -1;
            return output;
        }
    }
}
