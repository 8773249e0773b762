/*
 * The Pattern option reads a result file in which each line lists entity ids separated by
 * semicolons. Each line becomes one item for the next option. The host session is given the module
 * name, or null for none, and the path of the result file.
 */
using System;
using System.IO;
using Xunit;

namespace AutoAlign.Tests
{
    /// <summary>The AutoAlign plug-in's AUTOALIGN option Pattern: groups from the pattern-finder module's result file.</summary>
    public sealed class PatternTests : IDisposable
    {
        private const string Module = "IDWGBLOCK2025X.ARX";
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own empty temporary file,
        /// which Dispose removes.
        /// </summary>
        private readonly string resultFile = Path.GetTempFileName();

        public void Dispose() => File.Delete(resultFile);

        [Fact]
        public void EachLineOfTheResultIsAnItemForTheNextOption()
        {
            using var host = new HostSession(HostSession.AutoAlign, Module, resultFile);
            var (a, b, c) = host.DrawAbc();
            // The file is written after drawing because only then are the ids known. a and b on
            // one line share a box, which Top lifts by 16 as it would a group.
            File.WriteAllLines(resultFile, new[] { $"{a};{b}", c });
            host.Finish("AUTOALIGN", "Pattern", "Top", "Exit", "LIST");
            Assert.Equal("(0,16,0)-(10,21,0)", host.Extents(a));
            Assert.Equal("(20,26,0)-(26,30,0)", host.Extents(b));
            Assert.Equal("(3,20,0)-(8,30,0)", host.Extents(c));
        }

        [Fact]
        public void WithoutTheModulePatternAsksForItsInstallAndEndsTheCommand()
        {
            using var host = new HostSession(HostSession.AutoAlign, null, resultFile);
            var (a, b, c) = host.DrawAbc();
            File.WriteAllLines(resultFile, new[] { $"{a};{b}", c });
            // Without the module the command ends at once, so Top reaches the command line as an
            // unknown command and a stays.
            string output = host.Finish("AUTOALIGN", "Pattern", "Top", "LIST");
            Assert.Contains("You need to install the 'Express Pattern Find/Replace' app", output);
            Assert.Contains("Unknown command \"TOP\".", output);
            Assert.Equal("(0,0,0)-(10,5,0)", host.Extents(a));
        }

        [Fact]
        public void AnIdNotInTheDrawingIsSkipped()
        {
            using var host = new HostSession(HostSession.AutoAlign, Module, resultFile);
            var (_, b, c) = host.DrawAbc();
            // The missing id is passed over. b becomes an item on its own and its top goes to 30,
            // level with c's.
            File.WriteAllLines(resultFile, new[] { $"99999;{b}", c });
            host.Finish("AUTOALIGN", "Pattern", "Top", "Exit", "LIST");
            Assert.Equal("(20,26,0)-(26,30,0)", host.Extents(b));
        }

        [Fact]
        public void AFieldThatIsNotANumberEndsTheCommandWithItsError()
        {
            using var host = new HostSession(HostSession.AutoAlign, Module, resultFile);
            var (a, b, _) = host.DrawAbc();
            File.WriteAllLines(resultFile, new[] { $"{a};x", b });
            // A field that does not parse stops the command with the parse error. Top then reaches
            // the command line, and b stays where it was drawn.
            string output = host.Finish("AUTOALIGN", "Pattern", "Top", "LIST");
            Assert.Contains("Error : The input string 'x' was not in a correct format.", output);
            Assert.Contains("Unknown command \"TOP\".", output);
            Assert.Equal("(20,10,0)-(26,14,0)", host.Extents(b));
        }
    }
}
