/*
 * Each test opens a host session with the AutoAlign plug-in and draws rectangles. It answers the
 * prompts of AUTOALIGN in order and then reads back each entity's extents. The asserts show that
 * DrawAbc's rectangles span (0,0)-(10,5), (20,10)-(26,14) and (3,20)-(8,30). The tests fix how an
 * item is formed and measured: a group's members share one box, a locked entity stays put, a block
 * counts only its shown contents, and directions follow the current UCS.
 */
using Xunit;

namespace AutoAlign.Tests
{
    /// <summary>The rules that the AutoAlign plug-in's alignments rest on: items, layers, blocks, the UCS.</summary>
    public class AlignmentRulesTests
    {
        [Fact]
        public void AGroupMovesAsOneItemByTheBoxAroundItsMembers()
        {
            using var host = new HostSession(HostSession.AutoAlign);
            var (a, b, c) = host.DrawAbc();
            // Grouping a and b makes one item boxed (0,0)-(26,14). With c's top at 30, Top lifts
            // that whole box by 16, so a ends at 16-21 and b at 26-30.
            host.Id($"GROUP {a} {b}");
            host.Finish("AUTOALIGN", "Top", $"{a} {b} {c}", "Exit", "LIST");
            Assert.Equal("(0,16,0)-(10,21,0)", host.Extents(a));
            Assert.Equal("(20,26,0)-(26,30,0)", host.Extents(b));
            Assert.Equal("(3,20,0)-(8,30,0)", host.Extents(c));
        }

        [Fact]
        public void AnEntityOnALockedLayerStaysWhileTheRestOfItsItemMoves()
        {
            using var host = new HostSession(HostSession.AutoAlign);
            string a = host.Id("RECTANG 0,0 10,5");
            host.Do("LAYER L lock");
            string b = host.Id("RECTANG 20,10 26,14");
            host.Do("LAYER 0");
            string c = host.Id("RECTANG 3,20 8,30");
            host.Id($"GROUP {a} {b}");
            // Picking only a still brings in its group, whose box is lifted by 16 as above. b's
            // extents stay at 10-14 because its layer is locked.
            host.Finish("AUTOALIGN", "Top", $"{a} {c}", "Exit", "LIST");
            Assert.Equal("(0,16,0)-(10,21,0)", host.Extents(a));
            Assert.Equal("(20,10,0)-(26,14,0)", host.Extents(b));
        }

        [Fact]
        public void ABlockReferenceIsMeasuredByItsVisibleContents()
        {
            using var host = new HostSession(HostSession.AutoAlign);
            host.Do("LAYER Hidden off");
            string hidden = host.Id("RECTANG 0,0 20,20");
            host.Do("LAYER 0");
            string shown = host.Id("RECTANG 0,0 4,2");
            // The block holds a 20 by 20 rectangle on a layer that is turned off and a 4 by 2 one
            // on layer 0.
            host.Do($"BLOCK B {hidden} {shown}");
            string insert = host.Id("INSERT B 100,50");
            string r = host.Id("RECTANG 0,0 1,1");
            // Only the shown part counts, so the insert's right edge is 104 and r moves from 0-1
            // to 103-104. The insert's own listed extents still take in the hidden rectangle.
            host.Finish("AUTOALIGN", "Right", $"{insert} {r}", "Exit", "LIST");
            Assert.Equal("(100,50,0)-(120,70,0)", host.Extents(insert));
            Assert.Equal("(103,0,0)-(104,1,0)", host.Extents(r));
        }

        [Fact]
        public void InAUcsTurned90DegreesLeftLinesUpTheWorldBottoms()
        {
            using var host = new HostSession(HostSession.AutoAlign);
            var (a, b, c) = host.DrawAbc();
            // With the UCS x axis along world Y, Left means the smallest world y, so all three
            // bottoms go to 0.
            host.Do("UCS 90");
            host.Finish("AUTOALIGN", "Left", $"{a} {b} {c}", "Exit", "LIST");
            Assert.Equal("(0,0,0)-(10,5,0)", host.Extents(a));
            Assert.Equal("(20,0,0)-(26,4,0)", host.Extents(b));
            Assert.Equal("(3,0,0)-(8,10,0)", host.Extents(c));
        }

        [Fact]
        public void InAUcsTurned90DegreesTheReferenceStays()
        {
            using var host = new HostSession(HostSession.AutoAlign);
            var (a, b, c) = host.DrawAbc();
            host.Do("UCS 90");
            // In this UCS, Top lines up the world left edges. a is picked first as the reference
            // at x 0, so only b and c move.
            host.Finish("AUTOALIGN", "Top", a, $"{b} {c}", "Exit", "LIST");
            Assert.Equal("(0,0,0)-(10,5,0)", host.Extents(a));
            Assert.Equal("(0,10,0)-(6,14,0)", host.Extents(b));
            Assert.Equal("(0,20,0)-(5,30,0)", host.Extents(c));
        }

        [Fact]
        public void EqualSpacingOfOneObjectMovesNothing()
        {
            using var host = new HostSession(HostSession.AutoAlign);
            var (_, b, _) = host.DrawAbc();
            // Picked alone, b is the reference; picking it again leaves it the only item.
            host.Finish("AUTOALIGN", "equalV", b, b, "Exit", "LIST");
            Assert.Equal("(20,10,0)-(26,14,0)", host.Extents(b));
        }
    }
}
