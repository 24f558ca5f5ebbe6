/*
 * Tests the scripting program in two ways: Run feeds script lines and typed input through a real
 * Script in this process and captures the console, while StartProgram launches the built program
 * in a pseudo-terminal and WaitFor polls its output for expected text. Each Run writes the same
 * temp file and swaps the global Console streams, so runs must not overlap.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using Xunit;

namespace Scripting_Language
{
    // One class, so that no two tests set the process-wide Console at once
    public class ScriptTests
    {
        /// <summary>
        /// One shared file serves every Run, which relies on tests within a single xUnit class
        /// running one at a time.
        /// </summary>
        static readonly string scriptPath = Path.Combine(Path.GetTempPath(), "ScriptTests.txt");

        // Runs the lines through a real Script, with the input typed, and waits for the script's own thread to end
        static string Run(string lines, string input = "")
        {
            File.WriteAllText(scriptPath, lines);
            StringWriter output = new StringWriter();
            // Console is redirected before the Script is built, since its thread may print or read
            // as soon as it exists.
            Console.SetOut(output);
            Console.SetIn(new StringReader(input));
            Script script = new Script(scriptPath);
            ((Thread)typeof(Script).GetField("scriptThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(script)).Join(30000);
            return output.ToString();
        }

        // Starts the built program in a terminal, in the folder, and gathers what it prints
        static Process StartProgram(string folder, StringBuilder output)
        {
            // The script utility gives the program a pseudo-terminal so single key presses reach
            // it; -q keeps its banner out of the output, -e passes on the child's exit code, and
            // /dev/null discards the typescript.
            ProcessStartInfo start = new ProcessStartInfo("script", "-qec \"dotnet " + typeof(Script).Assembly.Location + "\" /dev/null");
            start.WorkingDirectory = folder;
            start.RedirectStandardInput = true;
            start.RedirectStandardOutput = true;
            Process program = Process.Start(start);
            program.StandardInput.AutoFlush = true;
            // Lines arrive on another thread, so every access to output takes the same lock; at
            // end of stream Data is null and only adds an empty line.
            program.OutputDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
            program.BeginOutputReadLine();
            return program;
        }

        static void WaitFor(StringBuilder output, string text)
        {
            // 300 tries at 100 ms give about 30 seconds before giving up.
            for (int tries = 0; tries < 300; tries++)
            {
                lock (output) if (output.ToString().Contains(text)) return;
                Thread.Sleep(100);
            }
            // The final check fails with the captured output shown, instead of timing out
            // silently.
            lock (output) Assert.Contains(text, output.ToString());
        }

        [Fact]
        public void StartRunsEveryScriptThatInfoTxtNames()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            // missing.txt still counts among the 3 scripts opened and is then reported as not
            // found.
            File.WriteAllText(Path.Combine(folder, "info.txt"), "one.txt\nmissing.txt\ntwo.txt\n");
            File.WriteAllText(Path.Combine(folder, "one.txt"), "show alpha");
            File.WriteAllText(Path.Combine(folder, "two.txt"), "show beta");
            StringBuilder output = new StringBuilder();
            using Process program = StartProgram(folder, output);
            try
            {
                WaitFor(output, "Press a key to open 'info.txt' and start opening files.");
                program.StandardInput.Write("x");
                WaitFor(output, "3 scripts opened.");
                WaitFor(output, "'missing.txt' was not found.");
                WaitFor(output, "alpha");
                WaitFor(output, "beta");
            }
            finally
            {
                // Killing the whole tree also stops the dotnet child under the terminal wrapper.
                program.Kill(true);
            }
        }

        [Fact]
        public void StartWithoutInfoTxtClosesOnAKeypress()
        {
            StringBuilder output = new StringBuilder();
            using Process program = StartProgram(Directory.CreateTempSubdirectory().FullName, output);
            try
            {
                WaitFor(output, "Press a key");
                program.StandardInput.Write("x");
                WaitFor(output, "'info.txt' was not found.");
                // A second key press is expected to close the program, so it must exit within 30
                // seconds.
                program.StandardInput.Write("x");
                Assert.True(program.WaitForExit(30000));
            }
            finally
            {
                program.Kill(true);
            }
        }

        [Fact]
        public void EmptyScriptSaysSo()
        {
            Assert.Equal("Script " + scriptPath + " is empty\n", Run(""));
        }

        [Fact]
        public void VariablesHoldTheirValueOrZero()
        {
            // Values print with no separator: x=5, the undeclared y=0, and z=7 give 507.
            Assert.Equal("507\n", Run("var x 5\n$ y\nvariable z 7\nshow x y z"));
            Assert.Equal("2\n", Run("var x 1\nvar x 2\nshow x"));
        }

        [Fact]
        public void ShowPrintsWordsValuesAndElementsEachLineOnItsOwn()
        {
            Assert.Equal("hi 5\n4\n", Run("var x 5\nlist nums\nread a nums\nprint hi x\nwrite a nums 0", "4\n"));
            // With nums empty, the element reference is echoed as words, each followed by a space.
            Assert.Equal("a nums 0 \n", Run("list nums\nshow a nums 0"));
        }

        [Fact]
        public void ReadFillsArraysAndNewVariables()
        {
            Assert.Equal("4Bob\n", Run("array nums\nread arr nums\nread name\nshow a nums 0 name", "4\nBob\n"));
            // Redeclaring nums empties it, so Al lands at index 0, and the second read of name
            // replaces Jo with Bob.
            Assert.Equal("AlBob\n", Run("list nums\nread a nums\nlist nums\nread a nums\nread name\nread name\nshow a nums 0 name", "4\nAl\nJo\nBob\n"));
        }

        [Fact]
        public void LoopsRunTheirBodyNTimes()
        {
            Assert.Equal("up \nup \ndown \ndown \n", Run("for cu 2\nshow up\nend\nfor cd 2\nshow down\nend"));
            Assert.Equal("in \nout \nin \nout \nafter \n", Run("for cu 2\nfor cd 1\nshow in\nend\nshow out\nend\nshow after"));
            // A loop with no end repeats to the end of the script.
            Assert.Equal("up \nup \n", Run("for cu 2\nshow up"));
        }

        [Fact]
        public void AddSumsVariablesAndNumbers()
        {
            Assert.Equal("10\n", Run("var x 5\nadd x 2 3"));
        }

        [Fact]
        public void SubTakesTheRestFromTheFirstOperand()
        {
            // 10-3=7, 5-1-1=3, and 100-5-4=91.
            Assert.Equal("7\n3\n91\n", Run("var x 5\nlist nums\nread a nums\nsub 10 3\nminus x 1 1\nsubtract 100 x a nums 0", "4\n"));
        }

        [Fact]
        public void AnElementThatCantBeReadIsReportedAndTheTotalStillPrints()
        {
            Assert.Equal("Failed to add numbers together. Number at place 2 may be invalid.\n0\n", Run("list nums\nadd 1 a nums 0"));
        }

        [Fact]
        public void AnElementOfTheFirstOfTwoArraysIsFoundOnce()
        {
            // Only nums is searched for the element, so 1+4 gives 5, not 1+9.
            Assert.Equal("5\n", Run("list nums\nlist more\nread a nums\nread a more\nadd 1 a nums 0", "4\n9\n"));
        }
    }
}
