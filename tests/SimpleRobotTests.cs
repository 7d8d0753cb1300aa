using System;
using VecNet;
using Xunit;

namespace Tests
{
    public class SimpleRobotTests
    {
        private static String Run(params String[] args)
        {
            using (Program robot = new Program("SimpleRobot", args))
                return String.Join("\n", robot.Output());
        }

        [Fact]
        public void BadOptionsAndNoServerPrintTheExceptionAndEnd()
        {
            Assert.Equal("An exception occurred: Invalid argument /x", Run("/x", "1"));
            Assert.Equal("An exception occurred: Expected an even number of arguments", Run("/s"));
            Assert.StartsWith("An exception occurred: Connection refused", Run());
        }

        [Fact]
        public void VecSubtractsMeasuresAndGivesItsDirection()
        {
            Vec difference = new Vec(4, 7) - new Vec(1, 3);
            Assert.Equal(3, difference.x);
            Assert.Equal(4, difference.y);
            Assert.Equal(5, difference.Length());
            Assert.Equal(0, new Vec(2, 0).GetAngle());
            Assert.Equal(Math.PI / 2, new Vec(0, 2).GetAngle());
            Assert.Equal(Math.PI, new Vec(-2, 0).GetAngle());
            Assert.Equal(-Math.PI / 2, new Vec(0, -2).GetAngle());
        }
    }
}
