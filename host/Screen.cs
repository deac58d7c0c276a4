// The console screen: prints the page in view (its title, texts, tappable elements numbered, the game board as a
// grid of bubble states on its scene colour) and carries out the commands: tap N | tap TEXT | bubble X Y | back |
// menu | resume | link URL. A typed line first answers an open question.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Acr.UserDialogs;
using BubblesGame.Mobile.Core;
using BubblesGame.Mobile.Core.CustomControls;
using BubblesGame.Mobile.Core.Games;
using BubblesGame.Mobile.Core.Helpers;
using FFImageLoading.Forms;
using Lottie.Forms;
using Xamarin.Forms;

namespace BubblesGame.Host
{
    /// <summary>
    /// Keeps the tappable views from the most recent render, so the number a user types refers to
    /// the page as it was last printed. Every Render rebuilds that list, and Find renders once more
    /// before resolving a number.
    /// </summary>
    public class Screen
    {
        private readonly FormsApp _app;
        /// <summary>
        /// A view's index plus one is the number printed beside it. The list is replaced, not
        /// cleared, on each render.
        /// </summary>
        private List<View> _tappables = new List<View>();
        /// <summary>
        /// Web views that ShowWebView has already hooked up, so each gets its Navigated handler
        /// only once.
        /// </summary>
        private readonly HashSet<FastWebView> _webViews = new HashSet<FastWebView>();

        public Screen(FormsApp app)
        {
            _app = app;
        }

        public FormsApp App => _app;

        /// <summary>
        /// A line taken as the answer to an open question runs no command. Either way the page is
        /// settled and returned. Bad input that raises one of the four listed exception kinds is
        /// printed and the loop goes on; any other exception goes to the caller.
        /// </summary>
        public string Run(string line)
        {
            if (!UserDialogs.Answer(line))
            {
                try
                {
                    Execute(line.Trim());
                }
                catch (Exception ex) when (ex is ArgumentException || ex is InvalidOperationException || ex is FormatException || ex is IndexOutOfRangeException)
                {
                    Console.WriteLine("Can't do that: " + ex.Message);
                }
            }
            return Settle();
        }

        // Waits until the page has stopped changing for a moment (at most a few seconds), then gives it.
        public string Settle()
        {
            var watch = System.Diagnostics.Stopwatch.StartNew();
            var last = Render();
            var stableSince = 0L;
            // Waits for 200 ms without change, counted from the start or from the last change, and
            // gives up at 4 s. Example: renders that differ at 100 ms and 260 ms make it return
            // near 460 ms.
            while (watch.ElapsedMilliseconds - stableSince < 200 && watch.ElapsedMilliseconds < 4000)
            {
                Thread.Sleep(40);
                var now = Render();
                if (now != last)
                {
                    last = now;
                    stableSince = watch.ElapsedMilliseconds;
                }
            }
            return last;
        }

        private void Execute(string command)
        {
            // Splitting into at most two parts keeps spaces inside the argument, as in tap with a
            // multi-word text or link with a URL.
            var parts = command.Split(new[] { ' ' }, 2);
            var argument = parts.Length > 1 ? parts[1].Trim() : "";
            switch (parts[0])
            {
                // An empty line runs nothing, and Run still prints the settled page again.
                case "":
                    break;
                case "tap":
                    Tap(Find(argument));
                    break;
                case "bubble":
                    // The coordinates must be integers separated by single spaces. A missing one
                    // throws IndexOutOfRangeException and a doubled space or non-number throws
                    // FormatException, both printed by Run.
                    var xy = argument.Split(' ').Select(int.Parse).ToArray();
                    Tap(Bubbles().FirstOrDefault(b => b.XOnScene == xy[0] && b.YOnScene == xy[1]) ?? throw new ArgumentException("no bubble " + argument));
                    break;
                case "back":
                    // A false result means nothing on the current page handled back.
                    if (!_app.SendBackButtonPressed())
                        Console.WriteLine("(back on the first page: the app would close)");
                    break;
                case "menu":
                    // Toggles the drawer. While it is open and no modal covers it, RenderOnce
                    // shows its Master page with a Menu: title.
                    var drawer = (MasterDetailPage)_app.MainPage;
                    drawer.IsPresented = !drawer.IsPresented;
                    break;
                case "resume":
                    _app.SendResume();
                    break;
                case "link":
                    _app.SendOnAppLinkRequestReceived(new Uri(argument));
                    break;
                default:
                    Console.WriteLine("Unknown command: " + command);
                    break;
            }
        }

        private View Find(string argument)
        {
            Render();
            // Numbers are 1-based, as printed; 0 or anything above the count is rejected.
            if (int.TryParse(argument, out var number))
                return number >= 1 && number <= _tappables.Count ? _tappables[number - 1] : throw new ArgumentException("no element " + number);
            // An exact, case-insensitive match comes first, so a view whose text is exactly the
            // argument wins over an earlier one that merely contains it.
            return _tappables.FirstOrDefault(v => string.Equals(Describe(v), argument, StringComparison.OrdinalIgnoreCase))
                ?? _tappables.FirstOrDefault(v => Describe(v).IndexOf(argument, StringComparison.OrdinalIgnoreCase) >= 0)
                ?? throw new ArgumentException("nothing to tap named " + argument);
        }

        private static void Tap(View view)
        {
            switch (view)
            {
                case Button button:
                    button.SendClicked();
                    break;
                case Switch toggle:
                    toggle.IsToggled = !toggle.IsToggled;
                    break;
                case AnimationView animation:
                    animation.Click();
                    break;
                default:
                    // ToList takes a snapshot, so a handler that changes the recognizers cannot
                    // disturb the loop.
                    foreach (var recognizer in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                        recognizer.SendTapped(view);
                    break;
            }
        }

        public Page PageInView()
        {
            // The top modal page wins over both the drawer and the main page.
            var modal = _app.ModalPages.LastOrDefault();
            if (modal != null)
                return Inner(modal);
            if (_app.MainPage is MasterDetailPage drawer)
                return Inner(drawer.IsPresented ? drawer.Master : drawer.Detail);
            return Inner(_app.MainPage);
        }

        /// <summary>
        /// Recurses so that navigation pages nested inside one another unwrap to the innermost
        /// current page.
        /// </summary>
        private static Page Inner(Page page) => page is NavigationPage navigation ? Inner(navigation.CurrentPage) : page;

        public string Render()
        {
            // Tries up to five failures with a 10 ms pause between them, since the page tree can
            // change while it is read. A sixth InvalidOperationException is not caught and goes to
            // the caller.
            for (var attempt = 0; ; attempt++)
            {
                try
                {
                    return RenderOnce();
                }
                catch (InvalidOperationException) when (attempt < 5)
                {
                    Thread.Sleep(10);
                }
            }
        }

        private string RenderOnce()
        {
            var page = PageInView();
            var text = new StringBuilder();
            // A new list each render makes the numbering restart at 1 for the page now in view.
            _tappables = new List<View>();
            if (page == null)
                return "(starting)";
            // The Menu prefix appears only when the drawer is open and no modal page covers it.
            var drawerOpen = _app.MainPage is MasterDetailPage drawer && drawer.IsPresented && _app.ModalPages.Count == 0;
            text.AppendLine($"==== {(drawerOpen ? "Menu: " : "")}{page.Title} ====");
            // The title view is printed first under its own rule and then left out of the children
            // loop, so it is not printed twice.
            var titleView = NavigationPage.GetTitleView(page);
            if (titleView != null)
            {
                Walk(titleView, text);
                text.AppendLine("----");
            }
            foreach (var child in page.LogicalChildren.Where(c => c != titleView))
                Walk(child, text);
            foreach (var web in Descendants(page).OfType<FastWebView>().ToList())
                ShowWebView(web);
            return text.ToString();
        }

        // Plays the platform's web-view renderer, which tells a FastWebView the URL of each page it has loaded.
        private void ShowWebView(FastWebView web)
        {
            if (!_webViews.Add(web))
                return;
            web.Navigated += (sender, e) => web.SendUrlChanged(e.Url);
            // Sends the current URL at once, since Navigated reports only later loads. A source
            // that is not a URL sends null.
            web.SendUrlChanged((web.Source as UrlWebViewSource)?.Url);
        }

        private void Walk(Element element, StringBuilder text)
        {
            // An invisible element hides its whole subtree.
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            if (element is PlayScene scene)
            {
                RenderBoard(scene, text);
                return;
            }
            // A tappable view covers its subtree. Its children's text appears in its Describe
            // line, not as separate lines.
            if (element is View view && IsTappable(view))
            {
                _tappables.Add(view);
                text.AppendLine($"[{_tappables.Count}] {Describe(view)}");
                return;
            }
            var line = TextOf(element);
            if (!string.IsNullOrWhiteSpace(line))
                text.AppendLine(line);
            foreach (var child in element.LogicalChildren)
                Walk(child, text);
        }

        /// <summary>
        /// An AnimationView counts only when it has a ClickedCommand; any view with a tap
        /// recognizer counts, whatever its type.
        /// </summary>
        private static bool IsTappable(View view) =>
            view is Button || view is Switch || (view is AnimationView animation && animation.ClickedCommand != null)
            || view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

        private static string TextOf(Element element)
        {
            switch (element)
            {
                case Label label:
                    // Formatted text, when present, wins over Text.
                    return label.FormattedText?.ToString() ?? label.Text;
                case Button button:
                    return button.Text;
                case ActivityIndicator indicator:
                    return indicator.IsRunning ? "(busy)" : null;
                case WebView web:
                    return "(web page) " + (web.Source as UrlWebViewSource)?.Url;
                default:
                    return null;
            }
        }

        private static string Describe(View view)
        {
            switch (view)
            {
                case Switch toggle:
                    return toggle.IsToggled ? "(on)" : "(off)";
                case AnimationView animation:
                    return "(" + animation.Animation + ")";
            }
            // Each descendant is checked only on its own IsVisible. The texts are joined with
            // spaces, and newlines are flattened so the entry stays on one line.
            var texts = Descendants(view).Where(e => !(e is VisualElement v) || v.IsVisible).Select(TextOf).Where(t => !string.IsNullOrWhiteSpace(t)).ToList();
            if (texts.Count > 0)
                return string.Join(" ", texts).Replace("\n", " ");
            var image = Descendants(view).OfType<CachedImage>().Select(i => i.Source?.ToString()).FirstOrDefault(s => s != null);
            // The dot search starts five characters from the end, which skips the extension's dot.
            // Example: res.icon.png (length 12) searches back from index 7, finds the dot at 3 and
            // shows icon.png. With no dot, the whole source is shown.
            return "(" + (image == null ? view.GetType().Name : image.Substring(image.LastIndexOf('.', image.Length - 5) + 1)) + ")";
        }

        /// <summary>
        /// Pre-order and lazy, and the element itself comes first.
        /// </summary>
        private static IEnumerable<Element> Descendants(Element element) =>
            new[] { element }.Concat(element.LogicalChildren.SelectMany(Descendants));

        private IEnumerable<BubbleView> Bubbles() => Descendants(PageInView()).OfType<BubbleView>();

        // One cell a bubble: its state, then its background's initial when it has one.
        private static void RenderBoard(PlayScene scene, StringBuilder text)
        {
            var bubbles = scene.Children.OfType<BubbleView>().ToList();
            if (bubbles.Count == 0)
            {
                text.AppendLine("(board: no bubbles yet)");
                return;
            }
            // The size comes from the largest coordinates. Example: bubbles at x 0 to 2 and y 0 to
            // 1 print board 3x2.
            var width = bubbles.Max(b => b.XOnScene) + 1;
            var height = bubbles.Max(b => b.YOnScene) + 1;
            text.AppendLine($"board {width}x{height} on {SceneOf(scene)} (o bubble, * burst, R/r red, B/b blue, . none; second letter: background)");
            for (var y = 0; y < height; y++)
            {
                var row = new StringBuilder();
                for (var x = 0; x < width; x++)
                {
                    var bubble = bubbles.First(b => b.XOnScene == x && b.YOnScene == y);
                    // Each cell is the state symbol and then the background initial or a blank,
                    // followed by a space that TrimEnd removes at the row's end.
                    row.Append(Symbol(bubble)).Append(BackgroundOf(bubble)).Append(' ');
                }
                text.AppendLine(row.ToString().TrimEnd());
            }
        }

        private static char Symbol(BubbleView bubble)
        {
            // The bubble's first CachedImage child carries its state; no source prints '.'.
            var source = bubble.LogicalChildren.OfType<CachedImage>().First().Source?.ToString();
            if (source == null)
                return '.';
            // Drops the first seven and the last four characters of the source text, and the rest
            // must be a PlayPointStates name.
            var state = (PlayPointStates)Enum.Parse(typeof(PlayPointStates), source.Substring(7, source.Length - 11));
            switch (state)
            {
                case PlayPointStates.New: return 'o';
                case PlayPointStates.RedNew: return 'R';
                case PlayPointStates.BlueNew: return 'B';
                case PlayPointStates.RedBursted:
                case PlayPointStates.RedBursted2: return 'r';
                case PlayPointStates.BlueBursted:
                case PlayPointStates.BlueBursted2: return 'b';
                // Every state not listed above prints '*'.
                default: return '*';
            }
        }

        private static char BackgroundOf(BubbleView bubble)
        {
            var background = Named(bubble.BackgroundColor);
            // Backgrounds whose names share a first letter print the same letter.
            return background == Background.None ? ' ' : background.ToString()[0];
        }

        // The scene colour: the background of the page that the board is on.
        private static Background SceneOf(Element element) =>
            element == null ? Background.None : element is Page page ? Named(page.BackgroundColor) : SceneOf(element.Parent);

        /// <summary>
        /// Skips None and Transparent, and the first background whose colour equals the given one
        /// wins. No match gives the enum's default value.
        /// </summary>
        private static Background Named(Color color) => Enum.GetValues(typeof(Background)).Cast<Background>()
            .FirstOrDefault(b => b != Background.None && b != Background.Transparent && b.ToColor() == color);
    }
}
