/*
 * Loads each plug-in into its own host process through HostSession and checks what it prints:
 * listed rectangle extents for one, a self-removal command for the other.
 */
using Xunit;

namespace AutoAlign.Tests
{
    public class HostTests
    {
        [Fact]
        public void AutoAlignPluginLoadsAndListsTheDrawing()
        {
            using var host = new HostSession(HostSession.AutoAlign);
            string a = host.Id("RECTANG 0,0 10,5");
            string b = host.Id("RECTANG 20,10 26,14");
            // Finish closes the input and reads to the end, so Extents searches the whole output,
            // including the LIST lines.
            string output = host.Finish("LIST");
            Assert.Contains("Express AutoAlign Apps loading...", output);
            Assert.Equal("(0,0,0)-(10,5,0)", host.Extents(a));
            Assert.Equal("(20,10,0)-(26,14,0)", host.Extents(b));
        }

        [Fact]
        public void CalleVikPluginLoadsAndRemovesItself()
        {
            using var host = new HostSession(HostSession.CalleVik);
            string output = host.Finish("REMAAG");
            Assert.Contains("Loading BIM Setup Utility...AutoAlign.", output);
            Assert.Contains("AutoAlign Removed.", output);
        }
    }
}
