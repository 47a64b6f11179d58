/*
 * Shows the splash screen alone and checks it is still on top after 60 frames, then that by 130
 * frames only the background and controller-detect screens remain.
 */
using System.Linq;
using Xunit;

namespace Afterdeath.Tests
{
    [Collection("game")]
    public class StartTests
    {
        readonly GameHost host;

        public StartTests(GameHost host)
        {
            this.host = host;
        }

        [Fact]
        public void SplashGivesWayToPressStartAfterTwoSeconds()
        {
            host.Show(new SplashScreen());
            host.Frames(60);
            Assert.IsType<SplashScreen>(host.Top);
            // The splash must be gone by now and replaced by exactly these two screens, in this
            // order.
            host.Frames(70);
            Assert.Equal(new[] { "BackgroundScreen", "ControllerDetectScreen" },
                         host.Screens.GetScreens().Select(s => s.GetType().Name));
        }
    }
}
