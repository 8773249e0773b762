/*
 * Each AUTOALIGN option runs on DrawAbc's three rectangles, and the extents are asserted
 * afterwards; the Theory rows carry the expected boxes for each direction. The tests also show
 * three behaviours. Options repeat on the same selection until Exit. A single first pick becomes
 * the reference. AUTOALIGN1 runs one option and remembers it for the next run.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace AutoAlign.Tests
{
    /// <summary>The AutoAlign plug-in's AUTOALIGN and AUTOALIGN1: each option moves the selection as its name says.</summary>
    public class AutoAlignTests
    {
        [Fact]
        public void LeftLinesUpTheLeftEdges()
        {
            using var host = new HostSession(HostSession.AutoAlign);
            var (a, b, c) = host.DrawAbc();
            host.Finish("AUTOALIGN", "Left", $"{a} {b} {c}", "Exit", "LIST");
            Assert.Equal("(0,0,0)-(10,5,0)", host.Extents(a));
            Assert.Equal("(0,10,0)-(6,14,0)", host.Extents(b));
            Assert.Equal("(0,20,0)-(5,30,0)", host.Extents(c));
        }

        /// <summary>
        /// Targets come from the box around all picked items, (0,0)-(26,30). Center puts each
        /// center at x 13, so c, 5 wide, spans 10.5-15.5. Middle puts each center at y 15, so a
        /// spans 12.5-17.5.
        /// </summary>
        [Theory]
        [InlineData("Center", "(8,0,0)-(18,5,0)", "(10,10,0)-(16,14,0)", "(10.5,20,0)-(15.5,30,0)")]
        [InlineData("Right", "(16,0,0)-(26,5,0)", "(20,10,0)-(26,14,0)", "(21,20,0)-(26,30,0)")]
        [InlineData("Top", "(0,25,0)-(10,30,0)", "(20,26,0)-(26,30,0)", "(3,20,0)-(8,30,0)")]
        [InlineData("Middle", "(0,12.5,0)-(10,17.5,0)", "(20,13,0)-(26,17,0)", "(3,10,0)-(8,20,0)")]
        [InlineData("Bottom", "(0,0,0)-(10,5,0)", "(20,0,0)-(26,4,0)", "(3,0,0)-(8,10,0)")]
        public void EachOptionAlignsTheSelection(string option, string a2, string b2, string c2)
        {
            using var host = new HostSession(HostSession.AutoAlign);
            var (a, b, c) = host.DrawAbc();
            host.Finish("AUTOALIGN", option, $"{a} {b} {c}", "Exit", "LIST");
            Assert.Equal(new[] { a2, b2, c2 }, new[] { host.Extents(a), host.Extents(b), host.Extents(c) });
        }

        [Fact]
        public void OneObjectPickedFirstIsTheReference()
        {
            using var host = new HostSession(HostSession.AutoAlign);
            var (a, b, c) = host.DrawAbc();
            // With a picked alone first, its right edge at 10 is the target. b and c end there and
            // a stays.
            string output = host.Finish("AUTOALIGN", "Right", a, $"{b} {c}", "Exit", "LIST");
            Assert.Contains("Select the remaining entities:", output);
            Assert.Equal("(0,0,0)-(10,5,0)", host.Extents(a));
            Assert.Equal("(4,10,0)-(10,14,0)", host.Extents(b));
            Assert.Equal("(5,20,0)-(10,30,0)", host.Extents(c));
        }

        /// <summary>
        /// The outer items keep their places and the free space is shared evenly. The span 100-110,
        /// less heights of 2+2+2, leaves 4, so each gap is 2 and the middle item moves from 103-105
        /// to 104-106.
        /// </summary>
        [Theory]
        [InlineData("equalV", "0,100 4,102", "0,103 4,105", "0,108 4,110", "(0,100,0)-(4,102,0)", "(0,104,0)-(4,106,0)", "(0,108,0)-(4,110,0)")]
        [InlineData("equalH", "100,0 102,4", "103,0 105,4", "108,0 110,4", "(100,0,0)-(102,4,0)", "(104,0,0)-(106,4,0)", "(108,0,0)-(110,4,0)")]
        public void EqualSpacingLeavesTheOuterItemsAndEvensTheGaps(string option, string first, string middle, string last,
            string a2, string b2, string c2)
        {
            using var host = new HostSession(HostSession.AutoAlign);
            string a = host.Id("RECTANG " + first), b = host.Id("RECTANG " + middle), c = host.Id("RECTANG " + last);
            host.Finish("AUTOALIGN", option, $"{a} {b} {c}", "Exit", "LIST");
            Assert.Equal(new[] { a2, b2, c2 }, new[] { host.Extents(a), host.Extents(b), host.Extents(c) });
        }

        [Fact]
        public void NextOptionActsOnTheSameObjectsUntilExit()
        {
            using var host = new HostSession(HostSession.AutoAlign);
            var (a, b, _) = host.DrawAbc();
            // Bottom after Left reuses a and b without a second selection prompt, so b gets both
            // moves and ends at the origin.
            string output = host.Finish("AUTOALIGN", "Left", $"{a} {b}", "Bottom", "Exit", "LIST");
            Assert.Single(Regex.Matches(output, "Select objects:"));
            Assert.Equal("(0,0,0)-(10,5,0)", host.Extents(a));
            Assert.Equal("(0,0,0)-(6,4,0)", host.Extents(b));
        }

        [Fact]
        public void AutoAlign1EndsAfterOneOptionAndAnEmptyLineTakesTheLastOption()
        {
            using var host = new HostSession(HostSession.AutoAlign);
            var (_, b, c) = host.DrawAbc();
            // UNDO runs as a command only once AUTOALIGN1 has ended; the second run takes Bottom again.
            host.Finish("AUTOALIGN1", "Bottom", $"{b} {c}", "UNDO", "LIST", "AUTOALIGN1", "", "LIST");
            // The listing printed after UNDO shows c back at its drawn place, taken before the
            // second run moves it again.
            Assert.Contains($"{c} Polyline layer 0 (3,20,0)-(8,30,0)", host.Output);
            Assert.Equal("(3,10,0)-(8,20,0)", host.Extents(c));
            Assert.Equal("(20,10,0)-(26,14,0)", host.Extents(b));
        }
    }
}
