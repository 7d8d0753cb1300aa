/*
 * End-to-end tests run the SimpleRobot program against an Arena program started on a 10 by 10
 * field. They check what the robot prints, and also what the arena prints for taunts and viewer
 * shapes. One test checks Vec directly. Each test disposes its programs, which kills any that are
 * still running.
 */
using System;
using System.Linq;
using VecNet;
using Xunit;

namespace Tests
{
    public class SimpleRobotTests
    {
        private const String NewTarget = "New target position is ";

        private static Program StartArena()
        {
            // Waits for the listening line so that the robot never connects before the listeners
            // have started.
            Program arena = new Program("Arena", "10", "10");
            arena.WaitFor(lines => lines.Any(line => line.StartsWith("Arena listening")));
            return arena;
        }

        private static String Run(params String[] args)
        {
            using (Program robot = new Program("SimpleRobot", args))
                return robot.Output();
        }

        [Fact]
        public void BadOptionsAndNoServerPrintTheExceptionAndEnd()
        {
            // No arena runs in this test, so a robot started with no arguments fails to connect,
            // while bad options fail before any connection is tried.
            Assert.Equal("An exception occurred: Invalid argument /x", Run("/x", "1"));
            Assert.Equal("An exception occurred: Expected an even number of arguments", Run("/s"));
            Assert.StartsWith("An exception occurred: Connection refused", Run());
        }

        [Fact]
        public void VecSubtractsMeasuresAndGivesItsDirection()
        {
            Vec difference = new Vec(4, 7) - new Vec(1, 3);
            Assert.Equal(new[] { 3.0, 4.0, 5.0 }, new[] { difference.x, difference.y, difference.Length() });
            // Vectors along each axis give exactly 0, π/2, π and -π/2 from Atan2.
            Assert.Equal(new[] { 0, Math.PI / 2, Math.PI, -Math.PI / 2 },
                new[] { new Vec(2, 0).GetAngle(), new Vec(0, 2).GetAngle(), new Vec(-2, 0).GetAngle(), new Vec(0, -2).GetAngle() });
        }

        [Fact]
        public void RobotSetsUpThenWandersBetweenWaypointsInsideTheField()
        {
            using (Program arena = StartArena())
            using (Program robot = new Program("SimpleRobot"))
            {
                var lines = robot.WaitFor(printed => printed.Count(line => line.StartsWith(NewTarget)) >= 2);
                // Going from $1000 to $776 means the robot's purchases total 224.
                Assert.Equal(new[] { "Playing field size is 10m x 10m", "Robot ID is 1", "Robot has $1000 to spend on equipment",
                    "Robot has $776 remaining after purchasing equipment" }, lines.Take(4));
                foreach (String line in lines.Where(line => line.StartsWith(NewTarget)))
                    Assert.All(line.Substring(NewTarget.Length).Split(", "), figure => Assert.InRange(double.Parse(figure), -3, 3));
            }
        }

        [Fact]
        public void TwoRobotsFightUntilTheLoserTauntsItsKillerAndEnds()
        {
            using (Program arena = StartArena())
            using (Program first = new Program("SimpleRobot"))
            using (Program second = new Program("SimpleRobot"))
            {
                var lines = arena.WaitFor(printed => printed.Any(line => line.EndsWith(" says: Woohoo I killed somebody!"))
                    && printed.Any(line => line.EndsWith(" says: I don't like you Alex / Simple Robot C# !!")));
                // Taunt lines read Robot, then the id, then the rest, so the second
                // space-separated word is the id of the robot that spoke.
                String winner = lines.First(line => line.EndsWith("Woohoo I killed somebody!")).Split(' ')[1];
                String loser = lines.First(line => line.EndsWith("!!")).Split(' ')[1];
                Assert.NotEqual(winner, loser);
                (first.Lines.Contains("Robot ID is " + loser) ? first : second).Output();
            }
        }

        [Fact]
        public void RobotDrawsTheFieldItselfAndItsSearchTarget()
        {
            // Viewer lines are printed by the arena once a second; shape 1 must be a rectangle at
            // (0, 0), 10 by 10, orientation 0, line width 4 and colour 0, 0, 139, and shapes 2 and
            // 3 must appear as a rectangle and a circle.
            using (Program arena = StartArena())
            using (Program robot = new Program("SimpleRobot", "/d", "1"))
                arena.WaitFor(lines => lines.Contains("Viewer: SetToRectangle\t1\t0\t0\t10\t10\t0\t4\t0\t0\t139")
                    && lines.Any(line => line.StartsWith("Viewer: SetToRectangle\t2\t"))
                    && lines.Any(line => line.StartsWith("Viewer: SetToCircle\t3\t")));
        }
    }
}
