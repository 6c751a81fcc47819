using System.Linq;
using Xunit;

namespace EasyRootScript.Tests
{
    public class RunTests
    {
        /// <summary>
        /// Only lines ending in device count, so one offline and one online device still runs.
        /// Blank output means none is connected.
        /// </summary>
        [Theory]
        [InlineData(" ", "■android端末を接続してください")]
        [InlineData("a\tdevice\nb\tdevice", "a\tdevice|b\tdevice|■android端末は1台だけ接続してください")]
        [InlineData("a\toffline\nb\tdevice", "a\toffline|b\tdevice|ran")]
        public void RunsOnlyWithExactlyOneOnlineDevice(string devices, string log)
        {
            using (var w = new Window().Write("s.adb", "ECHO,ran"))
            {
                w.Devices = devices;
                // No Skip here: the device rows are part of what is checked.
                Assert.Equal(log.Split('|'), w.Run("s"));
            }
        }

        [Fact]
        public void DisablesTheButtonsWhileTheScriptRuns()
        {
            using (var w = new Window().Write("s.adb", "SLEEP,1").Write("t.adb", "ECHO,t"))
            {
                w.Buttons.First().PerformClick();
                // Checked straight after the click, before messages are pumped, while SLEEP,1
                // still runs.
                Assert.All(w.Buttons, b => Assert.False(b.Enabled));
                Window.Pump(() => w.Ended);
                Assert.All(w.Buttons, b => Assert.True(b.Enabled));
            }
        }
    }
}
