using RoomCalibration;
using Xunit;

namespace RoomCalibration.Tests
{
    // The room calibration window closes its connection to the runtime when it closes,
    // also when Connect failed and there is no pipe.
    public class CommunicationTests
    {
        [Fact]
        public void CloseCommWithoutAConnectionDoesNotThrow()
        {
            // Connect is never called here, so CloseComm runs with no pipe.
            Communication.CloseComm();
        }
    }
}
