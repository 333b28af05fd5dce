/*
 * Checks that the commands registered at start can run: CreateEmptyPart executed twice adds two
 * parts to the fresh station, and the two get different names.
 */
using System.Linq;
using ABB.Robotics.RobotStudio.Stations;
using Xunit;

namespace GraphicCommands.Tests
{
    public class MainTests
    {
        [Fact]
        public void StartRegistersCommandsThatRun()
        {
            Station station = TestHost.NewStation();
            TestHost.Execute("CreateEmptyPart");
            TestHost.Execute("CreateEmptyPart");
            var parts = station.GraphicComponents.OfType<Part>().Select(p => p.Name).ToList();
            Assert.Equal(2, parts.Count);
            Assert.NotEqual(parts[0], parts[1]);
        }
    }
}
