/*
 * Starts the app through TestApp and checks the rendered start page, the lines printed at startup
 * and the drawer that the "menu" command opens.
 */
using Xunit;

namespace BubblesGame.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartShowsTheSixModesAndTheDrawer()
        {
            using (var app = new TestApp())
            {
                // Each mode name must appear straight after a closing bracket on the page.
                foreach (var mode in new[] { "Free Score", "Endless Regenerate", "Co-Operative", "Timed Regenerate", "Turn Based", "Hidden Score" })
                    Assert.Contains("] " + mode, app.Page);
                Assert.Contains("[appcenter] started", app.Printed);
                Assert.Contains("registered https://backend.example/?id=5", app.Printed);

                var drawer = app.Run("menu");
                foreach (var entry in new[] { "Welcome", "Subscribe", "Settings", "Feedback", "Share", "Privacy Policy", "Remove Ads", "Get Other Apps" })
                    Assert.Contains(entry, drawer);
            }
        }
    }
}
