/*
 * Drives the whole app through TestApp: Run sends commands such as "menu" or "tap Settings" and
 * returns the page, WaitFor waits until a predicate on the page holds and returns it, and Printed
 * holds everything printed so far, tagged like [alert], [store] or [analytics]. Tests that need
 * state across launches capture the preferences folder from the first TestApp's beforeStart and
 * pass it to Restart. Fakes are installed through Mvx.IoCProvider and CrossInAppBilling.Current,
 * so each helper installs its fake before the command that uses it.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BubblesGame.Mobile.Core.CustomControls;
using BubblesGame.Mobile.Core.Services.Interfaces;
using BubblesGame.Mobile.Core.Services.Interfaces.Ads;
using BubblesGame.Mobile.Core.ViewModels;
using BubblesGame.Mobile.Core.ViewModels.Navigation.ViewModelNavigation;
using MvvmCross;
using MvvmCross.Navigation;
using Plugin.InAppBilling;
using Plugin.InAppBilling.Abstractions;
using Xamarin.Forms;
using Xunit;

namespace BubblesGame.Tests
{
    // The drawer's screens, the in-app browser, deep links and resume, each run on the console screen.
    public class DrawerTests
    {
        /// <summary>
        /// Heading of the games list; a page that starts with it means the app is back on the list.
        /// </summary>
        private const string List = "==== The Game! ====";

        // Counts the interstitials asked for after it is registered (a game left running elsewhere keeps its own).
        private sealed class Interstitials : IFullScreenAdManager
        {
            /// <summary>
            /// Started when the counter is built, which Resume does just before registering it and
            /// sending "resume".
            /// </summary>
            private readonly Stopwatch _watch = Stopwatch.StartNew();

            public TimeSpan? ShownAfter { get; private set; }

            /// <summary>
            /// Rewarded requests finish at once with 0 and are not counted.
            /// </summary>
            public Task<int> ShowAdRewardedAsync() => Task.FromResult(0);

            public Task ShowAdInterstitialAsync()
            {
                // The ?? keeps the first request's time, so later interstitials never move it.
                ShownAfter = ShownAfter ?? _watch.Elapsed;
                return Task.CompletedTask;
            }
        }

        /// <summary>
        /// The variable is set in beforeStart, so the new app starts on the saved preferences in
        /// that folder; it stays set for the rest of the process.
        /// </summary>
        private static TestApp Restart(string folder, Uri appLink = null) =>
            new TestApp(beforeStart: _ => Environment.SetEnvironmentVariable("BUBBLES_PREFERENCES_DIR", folder), appLink: appLink);

        /// <summary>
        /// mark is an earlier Printed.Length, so this yields only what was printed after it; this
        /// relies on Printed only growing.
        /// </summary>
        private static string PrintedSince(TestApp app, int mark) => app.Printed.Substring(mark);

        /// <summary>
        /// Resolved on every read, so it reflects the settings of the app now running.
        /// </summary>
        private static bool AdsOn => Mvx.IoCProvider.Resolve<IAppSettings>().IsShowAds;

        /// <summary>
        /// Valid only while the browser page is in view: on any other page one of the casts throws.
        /// </summary>
        private static FastWebView WebView(TestApp app) => (FastWebView)((ContentPage)app.Screen.PageInView()).Content;

        private static InAppBillingImplementation OpenRemoveAds(TestApp app)
        {
            // Installed before the tap, so this fake is the store in place while the screen opens
            // and loads.
            var store = new InAppBillingImplementation();
            CrossInAppBilling.Current = store;
            app.Run("menu", "tap Remove Ads");
            // Waits for the heading and also for the busy marker to clear, so the screen's loading
            // has finished.
            app.WaitFor(p => p.Contains("==== Remove Ads ====") && !p.Contains("(busy)"));
            return store;
        }

        private static Interstitials Resume(TestApp app)
        {
            // A fresh counter per call, so only interstitials asked for after this resume are
            // seen.
            var ads = new Interstitials();
            Mvx.IoCProvider.RegisterSingleton<IFullScreenAdManager>(ads);
            app.Run("resume");
            return ads;
        }

        [Fact]
        public void HomeClosesTheOpenScreenAndTheDrawer()
        {
            using (var app = new TestApp())
            {
                // Opens Settings, then picks Welcome from the drawer, which must bring back the
                // list with its first mode.
                Assert.Contains("==== Settings ====", app.Run("menu", "tap Settings"));
                var page = app.Run("menu", "tap Welcome");
                Assert.StartsWith(List, page);
                Assert.Contains("] Free Score", page);
            }
        }

        [Fact]
        public void SubscribeAsksPermissionTogglesTheSubscriptionAndThanksOnce()
        {
            using (var app = new TestApp())
            {
                var settings = Mvx.IoCProvider.Resolve<IAppSettings>();
                app.Run("menu", "tap Subscribe");
                // The thanks alert may come later than Run returns, hence the wait.
                app.WaitFor(p => p.Contains("[alert] You were successfully subscribed!"));
                Assert.Contains("[notifications] permission granted", app.Printed);
                Assert.True(settings.IsSubscribed);

                // From here on only the second tap's output is checked: permission is asked again,
                // but unsubscribing shows no alert.
                var mark = app.Printed.Length;
                app.Run("tap Subscribe");
                Assert.Contains("[notifications] permission granted", PrintedSince(app, mark));
                Assert.DoesNotContain("[alert]", PrintedSince(app, mark));
                Assert.False(settings.IsSubscribed);
            }
        }

        [Fact]
        public void SettingsAreKeptAcrossARestartAndTheGameFollowsThem()
        {
            string folder = null;
            using (var app = new TestApp(beforeStart: f => folder = f))
            {
                // Each of the four numbered taps turns one setting off before anything is saved.
                app.Run("menu", "tap Settings", "tap 1", "tap 2", "tap 3", "tap 4");
                // Split gives one more piece than there are markers: four "] (off)" give five
                // pieces, minus one is 4.
                Assert.Equal(4, app.Page.Split("] (off)").Length - 1);
                Assert.StartsWith(List, app.Run("tap Ok"));
            }
            using (var app = Restart(folder))
            {
                // After the restart the same four settings must still read off.
                Assert.Equal(4, app.Run("menu", "tap Settings").Split("] (off)").Length - 1);
                app.Run("tap Ok", "tap Free Score");
                // Waits for the 5x10 board and a score of 0 in the title bar, so the game has
                // started.
                app.WaitFor(p => p.Contains("board 5x10") && p.Contains("[2] 0\n"));
                var mark = app.Printed.Length;
                app.Run("bubble 0 0");
                // The burst bubble prints as '*' at the row's start while the rest are still plain
                // 'o'.
                app.WaitFor(p => p.Contains("*  o  o  o  o"));
                // Gives the game time to play any effect of the burst; with sound and vibration
                // off, nothing tagged [sound] or [vibrate] may show.
                Thread.Sleep(300);
                Assert.DoesNotContain("[sound]", PrintedSince(app, mark));
                Assert.DoesNotContain("[vibrate]", PrintedSince(app, mark));
                app.Run("back");
            }
        }

        [Fact]
        public void FeedbackYesOpensTheStoreReviewAndNoSavesWhatWasWrong()
        {
            using (var app = new TestApp())
            {
                app.Run("menu", "tap Feedback");
                Assert.Contains("[confirm] Did you really like this recipe? (Yes/No)", app.Printed);
                // Yes leads to the store's review page.
                app.Run("yes");
                Assert.Contains("[store] review page of Tap Battle", app.Printed);

                // No asks what was wrong, and the answer is sent as the next command.
                app.Run("tap Feedback", "no");
                Assert.Contains("[prompt] What you didn't like?.", app.Printed);
                app.Run("too many red bubbles");
                Assert.Contains("[alert] Thank you very much! Your feedback is very important to us!", app.Printed);
                // The analytics line may be printed later, so it is waited for.
                app.WaitFor(p => p.Contains("[analytics] Feedback {feedback=too many red bubbles}"));
            }
        }

        [Fact]
        public void ShareAndGetOtherAppsHandTheAppToThePhone()
        {
            using (var app = new TestApp())
            {
                // Both items are tapped in one Run; the drawer must still be open after Share.
                app.Run("menu", "tap Share", "tap Get Other Apps");
                Assert.Contains("[share] Tap Battle - Action & Reaction Bubbles Game! | \nPlay Tap Battle app with your friends.", app.Printed);
                // Carriage returns are stripped so the expected "\n" matches whatever line endings
                // were printed.
                Assert.Contains("| https://backend.example\n[analytics] Share app", app.Printed.Replace("\r", ""));
                Assert.Contains("[store] other apps of the developer", app.Printed);
            }
        }

        [Fact]
        public void PrivacyPolicyOpensInTheInAppBrowserAndBackClosesIt()
        {
            using (var app = new TestApp())
            {
                var page = app.Run("menu", "tap Privacy Policy");
                Assert.StartsWith("==== Privacy Policy ====", page);
                // The browser page shows the policy URL under the backend address, and reading it
                // is logged.
                Assert.Contains("(web page) https://backend.example/en/privacy_policy.html", page);
                Assert.Contains("[analytics] Read privacy policy", app.Printed);
                // Back closes the browser and returns to the list.
                Assert.StartsWith(List, app.Run("back"));
            }
        }

        [Fact]
        public void TheBrowserKeepsInAppLinksAndOpensOthersOutsideClosingThePage()
        {
            using (var app = new TestApp())
            {
                app.Run("menu", "tap Privacy Policy");
                // A link on the backend keeps the browser open; Run("") is used only to read the
                // page afterwards.
                WebView(app).SendNavigation("https://backend.example/en/terms.html");
                Assert.StartsWith("==== Privacy Policy ====", app.Run(""));

                // A link to another host leaves the in-app browser: the page closes and the
                // phone's browser opens the URL.
                WebView(app).SendNavigation("https://elsewhere.example/news");
                Assert.StartsWith(List, app.Run(""));
                Assert.Contains("[browser] https://elsewhere.example/news", app.Printed);
            }
        }

        [Fact]
        public void TheBrowserClosesWithTheValuesOfTheFirstInAppSegmentMatched()
        {
            using (var app = new TestApp())
            {
                // Opened straight through the navigation service with a shop URL and a segment
                // list whose first entry is null.
                Mvx.IoCProvider.Resolve<IMvxNavigationService>().Navigate<WebBrowserViewModel, WebBrowserViewModelParams>(new WebBrowserViewModelParams
                {
                    Url = "https://backend.example/shop",
                    Title = "Shop",
                    InAppUrlSegments = new[] { null, WebBrowserViewModel.WebViewInAppProductIdIdInt }.ToList()
                });
                Assert.StartsWith("==== Shop ====", app.Run(""));
                var browser = (WebBrowserViewModel)app.Screen.PageInView().BindingContext;
                var closed = new TaskCompletionSource<object>();
                // The test supplies its own completion source so it can read the result the
                // browser closes with.
                browser.CloseCompletionSource = closed;

                // The query carries the product id segment, so the browser closes and completes
                // the source with id 42.
                WebView(app).SendNavigation("https://backend.example/shop?inapp:productid=42");
                Assert.StartsWith(List, app.Run(""));
                Assert.True(closed.Task.IsCompleted);
                Assert.Equal("42", ((WebBrowserViewModelResult)closed.Task.Result).Values["id"]);
            }
        }

        [Fact]
        public void RemoveAdsShowsTheDefaultPriceAndTheUnpaidStoresAnswers()
        {
            using (var app = new TestApp())
            {
                OpenRemoveAds(app);
                Assert.Contains("Remove Ads $0.99", app.Page);
                // On the unpaid store a purchase fails with BillingUnavailable and a restore finds
                // no purchases, each with its own alert.
                app.Run("tap Support Dev", "tap Restore Purchases");
                app.WaitFor(p => p.Contains("[alert] Error: No purchases found"));
                Assert.Contains("[store] purchase baremoveads: BillingUnavailable\n[alert] Error: Cannot connect to billing service. Try again later.", app.Printed.Replace("\r", ""));
                // Neither failure may turn the ads off.
                Assert.True(AdsOn);
            }
        }

        [Fact]
        public void EachStoreErrorShowsItsAlertAndACancelSaysNothing()
        {
            using (var app = new TestApp())
            {
                var store = OpenRemoveAds(app);
                // Each case sets the error the fake store gives on its next call, taps the button
                // and expects that alert text, where null means no alert at all.
                var cases = new (PurchaseError Error, string Button, string Alert)[]
                {
                    (PurchaseError.AppStoreUnavailable, "Support Dev", "Store Unavailble. Please try again later."),
                    (PurchaseError.PaymentInvalid, "Support Dev", "An error occurred while processing the payment. Please try again later."),
                    (PurchaseError.PaymentNotAllowed, "Support Dev", "Purchases not allowed on this device."),
                    (PurchaseError.UserCancelled, "Support Dev", null),
                    (PurchaseError.ItemUnavailable, "Support Dev", null),
                    (PurchaseError.RestoreFailed, "Restore Purchases", "Failed to restore purchases"),
                    (PurchaseError.UserCancelled, "Restore Purchases", null),
                };
                foreach (var c in cases)
                {
                    // Marked per case, so output of earlier cases does not count.
                    var mark = app.Printed.Length;
                    store.NextPurchaseError = c.Error;
                    app.Run("tap " + c.Button);
                    // The predicate ignores its page and reads both Printed and a fresh render
                    // itself: the error's name must have been printed and the busy marker gone.
                    app.WaitFor(_ => PrintedSince(app, mark).Contains(c.Error.ToString()) && !app.Screen.Render().Contains("(busy)"));
                    var printed = PrintedSince(app, mark);
                    if (c.Alert == null)
                        Assert.DoesNotContain("[alert]", printed);
                    else
                        Assert.Contains("[alert] Error: " + c.Alert, printed);
                }
                Assert.True(AdsOn);
            }
        }

        [Fact]
        public void RestoreFindsThePurchaseAndTheAdsStayOffAfterARestart()
        {
            string folder = null;
            using (var app = new TestApp(beforeStart: f => folder = f))
            {
                var store = OpenRemoveAds(app);
                // Records the remove-ads product in the fake store so a restore finds it.
                store.RecordPurchase(RemoveAdsViewModel.IAPProductRemoveAds);
                app.Run("tap Restore Purchases");
                app.WaitFor(p => p.Contains("[alert] Well done!"));
                // CrossInAppBilling.Current is static, so without this the store holding the
                // purchase would stay in place for later tests.
                CrossInAppBilling.Current = new InAppBillingImplementation();
            }
            using (var app = Restart(folder))
            {
                // The restored purchase must have been saved, as a restart on the same folder
                // starts with ads off.
                Assert.False(AdsOn);
                // With ads off the drawer no longer lists Remove Ads.
                Assert.DoesNotContain("Remove Ads", app.Run("menu"));
                var ads = Resume(app);
                // Six seconds is past the five after which a resume shows an interstitial while
                // ads are on; none may come.
                Thread.Sleep(6000);
                Assert.Null(ads.ShownAfter);
            }
        }

        [Fact]
        public void TheHeartsFifteenthTapAsksForTheCodeAndAWrongCodeKeepsTheAds()
        {
            using (var app = new TestApp())
            {
                OpenRemoveAds(app);
                // Fourteen taps must not yet ask for the code; the fifteenth does.
                for (var i = 0; i < 14; i++)
                    app.Run("tap heart");
                Assert.DoesNotContain("[prompt]", app.Printed);
                app.Run("tap heart");
                Assert.Contains("[prompt] Magic code", app.Printed);
                app.Run("not the code");
                // A wrong code logs nothing and leaves the ads on.
                Assert.DoesNotContain("[analytics] Magic code", app.Printed);
                Assert.True(AdsOn);
            }
        }

        [Fact]
        public void TheNinthLaunchAsksForAReview()
        {
            string folder = null;
            // The first launch only records the folder; no review is asked.
            using (var first = new TestApp(beforeStart: f => folder = f))
                Assert.DoesNotContain("[confirm]", first.Printed);
            // Launches 2 to 8 reuse the folder and must not ask either.
            for (var launch = 2; launch < 9; launch++)
            {
                using (var app = Restart(folder))
                    Assert.DoesNotContain("[confirm]", app.Printed);
            }
            // The ninth launch asks, and choosing Feedback opens the review page and marks the app
            // reviewed.
            using (var app = Restart(folder))
            {
                Assert.Contains("[confirm] Did you really like this recipe? (Feedback/Cancel)", app.Printed);
                app.Run("Feedback");
                Assert.Contains("[store] review page of Tap Battle", app.Printed);
                Assert.True(Mvx.IoCProvider.Resolve<IAppSettings>().IsAppReviewed);
            }
        }

        [Fact]
        public void ALinkOpensItsGameWhetherTheListHadLoadedOrNot()
        {
            using (var app = new TestApp())
            {
                // The link is sent while the app is running with the list already loaded.
                app.Run("link https://backend.example?id=3");
                // The game page has an empty heading and its first title-bar item names the mode:
                // id 3 opens Timed Regenerate here, id 4 Turn Based below.
                app.WaitFor(p => p.StartsWith("====  ====\n[1] Timed Regenerate") && p.Contains("board 5x10"));
                Assert.StartsWith(List, app.Run("back"));
            }
            // Here the link is given at start-up.
            using (var app = new TestApp(appLink: new Uri("https://backend.example?id=4")))
            {
                app.WaitFor(p => p.StartsWith("====  ====\n[1] Turn Based") && p.Contains("board 5x10"));
                // A game opened by link is logged as such.
                Assert.Contains("[analytics] Navigated by DeepLink", app.Printed);
                Assert.StartsWith(List, app.Run("back"));
                // Once used, the stored link is cleared, so it cannot open the game again.
                Assert.Null(Mvx.IoCProvider.Resolve<IAppSettings>().LastDeepLink);
            }
        }

        [Fact]
        public void ALinkNoRouteTakesOpensTheBrowserAndAnUnknownGameStaysOnTheList()
        {
            using (var app = new TestApp())
            {
                // A link to another host opens the phone's browser and the app stays on the list.
                Assert.StartsWith(List, app.Run("link https://other.example/news?id=3"));
                Assert.Contains("[browser] https://other.example/news?id=3", app.Printed);
                // An id with no game leaves the list in view and stores no link.
                Assert.StartsWith(List, app.Run("link https://backend.example?id=99"));
                Assert.Null(Mvx.IoCProvider.Resolve<IAppSettings>().LastDeepLink);
            }
        }

        [Fact]
        public void ResumeShowsAnInterstitialAfterFiveSecondsWhileAdsAreOn()
        {
            using (var app = new TestApp())
            {
                var ads = Resume(app);
                // Waits longer than for other conditions, as the interstitial comes only after
                // five seconds.
                app.WaitFor(_ => ads.ShownAfter != null, 12);
                // ShownAfter counts from just before the resume, so 4.9 allows for timing while 9
                // bounds the delay.
                Assert.InRange(ads.ShownAfter.Value.TotalSeconds, 4.9, 9);
            }
        }
    }
}
