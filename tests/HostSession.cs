using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace AutoAlign.Tests
{
    /// <summary>
    /// The stand-in host running one plug-in in its own process, driven through its command line
    /// as a user types at it.
    /// </summary>
    internal sealed class HostSession : IDisposable
    {
        public const string AutoAlign = "AutoAlign.dll";
        public const string CalleVik = "CalleVik.dll";

        private readonly Process process;
        private readonly StringBuilder output = new StringBuilder();

        public HostSession(string plugin, string module = null, string patternFile = null)
        {
            var start = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
                WorkingDirectory = AppContext.BaseDirectory,
            };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "AutoCAD.dll"));
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, plugin));
            if (module != null)
                start.ArgumentList.Add(module);
            if (patternFile != null)
                start.Environment["IDWGBLOCK_RESULT"] = patternFile;
            process = Process.Start(start);
            ReadToPrompt(0);
        }

        /// <summary>Everything the host printed so far.</summary>
        public string Output => output.ToString();

        /// <summary>Runs one command line and returns what it printed, up to the next prompt.</summary>
        public string Do(string command)
        {
            int from = output.Length;
            process.StandardInput.WriteLine(command);
            ReadToPrompt(from);
            return output.ToString(from, output.Length - from);
        }

        /// <summary>Runs a command that prints an id (RECTANG, INSERT, GROUP) and returns that id.</summary>
        public string Id(string command) => Regex.Matches(Do(command), @"^\d+$", RegexOptions.Multiline).Last().Value;

        /// <summary>Draws the three rectangles that the jobs' examples use: a, b and c.</summary>
        public (string A, string B, string C) DrawAbc()
            => (Id("RECTANG 0,0 10,5"), Id("RECTANG 20,10 26,14"), Id("RECTANG 3,20 8,30"));

        /// <summary>Types the lines, ends the input and returns all that the host printed.</summary>
        public string Finish(params string[] lines)
        {
            foreach (string line in lines)
                process.StandardInput.WriteLine(line);
            process.StandardInput.Close();
            output.Append(process.StandardOutput.ReadToEnd());
            process.WaitForExit();
            return Output;
        }

        /// <summary>The world extents that the last LIST printed for the entity.</summary>
        public string Extents(string id)
            => Regex.Matches(Output, "^" + id + @" \w+ layer \S+ (.*)$", RegexOptions.Multiline).Last().Groups[1].Value;

        private void ReadToPrompt(int from)
        {
            while (output.Length == from || !Output.EndsWith("Command: "))
            {
                int c = process.StandardOutput.Read();
                if (c < 0)
                    throw new InvalidOperationException("The host ended:\n" + Output);
                output.Append((char)c);
            }
        }

        public void Dispose()
        {
            if (!process.HasExited)
                process.Kill();
            process.Dispose();
        }
    }
}
