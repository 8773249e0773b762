/*
 * The CalleVik plug-in's AUTOALIGN handles one selection per run with no Exit step, and its
 * Standard option lines up the tops. When a move fails part-way, the moves already made are
 * reversed.
 */
using Xunit;

namespace AutoAlign.Tests
{
    /// <summary>The CalleVik plug-in's AUTOALIGN (REMAAG is in HostTests).</summary>
    public class CalleVikTests
    {
        [Fact]
        public void StandardAlignsTheTopsAndQueuesTheGroupName()
        {
            using var host = new HostSession(HostSession.CalleVik);
            var (a, b, c) = host.DrawAbc();
            string output = host.Finish("AUTOALIGN", "Standard", $"{a} {b} {c}", "LIST");
            // The queued name reaches the host's command line, which does not know it and says so.
            Assert.Contains("Unknown command \"IDWGTOOLS_PLUGINS\".", output);
            Assert.Equal("(0,25,0)-(10,30,0)", host.Extents(a));
            Assert.Equal("(20,26,0)-(26,30,0)", host.Extents(b));
            Assert.Equal("(3,20,0)-(8,30,0)", host.Extents(c));
        }

        [Fact]
        public void OneObjectPickedFirstIsTheReference()
        {
            using var host = new HostSession(HostSession.CalleVik);
            var (a, b, c) = host.DrawAbc();
            // S is answered for Standard. c is the reference, so a and b take its top at 30.
            string output = host.Finish("AUTOALIGN", "S", c, $"{a} {b}", "LIST");
            // The text must match the prompt exactly as the plug-in prints it.
            Assert.Contains("Select objects to align with the above piked object", output);
            Assert.Equal("(0,25,0)-(10,30,0)", host.Extents(a));
            Assert.Equal("(20,26,0)-(26,30,0)", host.Extents(b));
        }

        [Theory]
        [InlineData("Quit", true)]
        [InlineData("Standard", false)]
        public void QuitOrAnEmptySelectionMovesNothing(string option, bool typeIds)
        {
            using var host = new HostSession(HostSession.CalleVik);
            var (a, b, _) = host.DrawAbc();
            // After Quit the ids reach the command line, not a selection prompt.
            host.Finish("AUTOALIGN", option, typeIds ? $"{a} {b}" : "", "LIST");
            Assert.Equal("(0,0,0)-(10,5,0)", host.Extents(a));
            Assert.Equal("(20,10,0)-(26,14,0)", host.Extents(b));
        }

        [Fact]
        public void AFailurePartWayAbortsAndPutsBackWhatMoved()
        {
            using var host = new HostSession(HostSession.CalleVik);
            string a = host.Id("RECTANG 0,0 10,5");
            string b = host.Id("RECTANG 20,10 26,14");
            host.Do("LAYER L lock");
            string c = host.Id("RECTANG 3,20 8,30");
            // c sits on a locked layer, since the layer set there stays current. Once moving c
            // fails, a and b are asserted back at their drawn places.
            string output = host.Finish("AUTOALIGN", "Standard", $"{a} {b} {c}", "LIST");
            Assert.Contains("AutoAlign to this block failed=[eOnLockedLayer]", output);
            Assert.Equal("(0,0,0)-(10,5,0)", host.Extents(a));
            Assert.Equal("(20,10,0)-(26,14,0)", host.Extents(b));
        }
    }
}
