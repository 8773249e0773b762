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

        /// <summary>Runs a command that prints an id (RECTANG, INSERT, GROUP) and returns that id.</summary>
        public string Id(string command)
        {
            int from = output.Length;
            process.StandardInput.WriteLine(command);
            ReadToPrompt(from);
            return Regex.Matches(output.ToString(from, output.Length - from), @"^\d+$", RegexOptions.Multiline).Last().Value;
        }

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
