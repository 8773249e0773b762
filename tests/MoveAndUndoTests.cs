/*
 * The mOve and Undo options run inside AUTOALIGN. mOve takes an object from the current selection
 * and two points, and Undo steps back one change. The undo history outlasts a single run. An error
 * in the middle of a move puts back the moves already made.
 */
using Xunit;

namespace AutoAlign.Tests
{
    /// <summary>The AutoAlign plug-in's AUTOALIGN options mOve and Undo, and what a transaction left without Commit leaves.</summary>
    public class MoveAndUndoTests
    {
        [Fact]
        public void MoveShiftsTheChosenItemsByTheTwoPoints()
        {
            using var host = new HostSession(HostSession.AutoAlign);
            var (a, b, _) = host.DrawAbc();
            // After Left, b spans x 0-6. The move by (5,2) takes it to x 5-11 and y 12-16, while a
            // stays.
            host.Finish("AUTOALIGN", "Left", $"{a} {b}", "mOve", b, "0,0", "5,2", "Exit", "LIST");
            Assert.Equal("(5,12,0)-(11,16,0)", host.Extents(b));
            Assert.Equal("(0,0,0)-(10,5,0)", host.Extents(a));
        }

        [Fact]
        public void UndoTakesBackTheMoveThenTheAlignment()
        {
            using var host = new HostSession(HostSession.AutoAlign);
            var (a, b, _) = host.DrawAbc();
            // The first Undo takes back only the move, so the listing shows b after Left. The
            // second run's Undo then returns b to its drawn place.
            host.Finish("AUTOALIGN", "Left", $"{a} {b}", "mOve", b, "0,0", "5,2", "Undo", "Exit", "LIST",
                "AUTOALIGN", "Undo", "Exit", "LIST");
            Assert.Contains($"{b} Polyline layer 0 (0,10,0)-(6,14,0)", host.Output);
            Assert.Equal("(20,10,0)-(26,14,0)", host.Extents(b));
        }

        [Fact]
        public void MoveRefusesAnObjectOutsideTheWorkingSet()
        {
            using var host = new HostSession(HostSession.AutoAlign);
            var (a, b, c) = host.DrawAbc();
            // c was not in the selection, so mOve refuses it before asking for a base point.
            string output = host.Finish("AUTOALIGN", "Left", $"{a} {b}", "mOve", c, "Exit", "LIST");
            Assert.Contains("Please select from among the objects selected just before.", output);
            Assert.DoesNotContain("Specify base point", output);
            Assert.Equal("(3,20,0)-(8,30,0)", host.Extents(c));
        }

        [Fact]
        public void InAUcsTurned90DegreesAMoveAlongXGoesAlongWorldY()
        {
            using var host = new HostSession(HostSession.AutoAlign);
            var (a, b, _) = host.DrawAbc();
            host.Do("UCS 90");
            // In the turned UCS, 5 along x is 5 along world Y, so a's y range goes from 0-5 to
            // 5-10.
            host.Finish("AUTOALIGN", "Left", $"{a} {b}", "mOve", a, "0,0", "5,0", "Exit", "LIST");
            Assert.Equal("(0,5,0)-(10,10,0)", host.Extents(a));
        }

        [Fact]
        public void AnErrorPartWayPutsBackWhatTheTransactionMoved()
        {
            using var host = new HostSession(HostSession.AutoAlign);
            string a = host.Id("RECTANG 0,0 10,5");
            host.Do("LAYER L lock");
            string b = host.Id("RECTANG 20,10 26,14");
            host.Do("LAYER 0");
            host.Id($"GROUP {a} {b}");
            // a moves first; opening b, on the locked layer, for write then fails.
            string output = host.Finish("AUTOALIGN", "Left", $"{a} {b}", "mOve", a, "0,0", "5,2", "LIST");
            // Alignment leaves a locked entity in place, but mOve on a grouped item ends the
            // command with this error. That is why LIST follows without an Exit.
            Assert.Contains("Error : eOnLockedLayer", output);
            Assert.Equal("(0,0,0)-(10,5,0)", host.Extents(a));
        }
    }
}
