/*
 * Hosts one process-wide Chromium browser showing a local Blockly page and exposes static methods
 * through which other code drives that page with JavaScript. The browser, a Start text overlay and
 * its animation live in static fields created on the first Loaded. Each loaded page adds the
 * browser to its grid, and Unloaded removes it again without disposing it. FrameLoadEnd sets
 * _browserLoaded and closes the loading dialog; some static calls await that flag, while others
 * only check CanExecuteJavascriptInMainFrame and otherwise do nothing.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using CefSharp;
using CefSharp.Wpf;
using MaterialDesignThemes.Wpf;
using ZenbeDex.ViewModels;
using ZenbeDex.Views.Controls;
using System.IO.Compression;
using CyteVik.FileOperation;
using System.Threading.Tasks;
using CyteVik.LogUtil;

namespace ZenbeDex.Views
{
    /// <summary>
    /// WebPage.xaml 的交互逻辑
    /// </summary>
    public partial class WebPage : Page
    {
        /// <summary>
        /// Shared by all instances and null until the first Loaded; the static methods without a
        /// null check require a page to have loaded before they are called.
        /// </summary>
        private static ChromiumWebBrowser chromeBrowser = null;
        private static TextBlock _textStart;
        private static Storyboard _storyboard;
        private static DoubleAnimation _doubleAnimation;
        private static double _fontSizeFrom = 200;
        private static double _fontSizeTo = 400;
        /// <summary>
        /// Set once the first frame load ends and never reset; WaitForBrowserLoad polls it.
        /// </summary>
        private static bool _browserLoaded = false;


        public WebPage()
        {
            InitializeComponent();

            this.Loaded += WebPage_Loaded;
            this.Unloaded += WebPage_Unloaded;
        }

        private void InitChromium()
        {
            // Cef.Initialize may run only once per process, so initialization, browser creation
            // and the script binding all sit behind this null check.
            if (chromeBrowser == null)
            {
                // Shown without awaiting; it needs a DialogHost identified as RootDialog and stays
                // open until ChromeBrowser_FrameLoadEnd closes it.
                _ = DialogHost.Show(new LoadingDialog(), "RootDialog");

                var setting = new CefSettings();
                setting.CefCommandLineArgs.Add("disable-gpu", "1");
                setting.CefCommandLineArgs.Add("enable-media-stream", "1");
                setting.LogSeverity = LogSeverity.Disable;
                Cef.Initialize(setting);
                chromeBrowser = new ChromiumWebBrowser(AppDomain.CurrentDomain.BaseDirectory + "\\GoogleBlockly\\index.html")
                {
                    BrowserSettings =
                    { 
                        DefaultEncoding = "UTF-8",
                        WebGl = CefState.Disabled,
                    },
                };

                chromeBrowser.FrameLoadEnd += ChromeBrowser_FrameLoadEnd;
                CefSharpSettings.WcfEnabled = true;
                chromeBrowser.JavascriptObjectRepository.Settings.LegacyBindingEnabled = true;
                chromeBrowser.JavascriptObjectRepository.Settings.JavascriptBindingApiEnabled = true;
                // Page scripts reach a BlocklyFunctionsViewModel under the name CSharp; being
                // async, its methods return promises in JavaScript, and legacy binding makes it
                // available without a bind call from script.
                chromeBrowser.JavascriptObjectRepository.Register("CSharp", new BlocklyFunctionsViewModel(), isAsync: true, options: BindingOptions.DefaultBinder);
            }
        }

        private void ChromeBrowser_FrameLoadEnd(object sender, FrameLoadEndEventArgs e)
        {
            // FrameLoadEnd fires off the UI thread and for every frame load, so the flag and the
            // dialog are handled on the dispatcher, with IsDialogOpen guarding the close.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                _browserLoaded = true;
                if (DialogHost.IsDialogOpen("RootDialog"))
                {
                    DialogHost.Close("RootDialog");
                }
            }));
        }

        private void WebPage_Loaded(object sender, RoutedEventArgs e)
        {
            InitChromium();
            // An element can have only one parent, so Unloaded must remove the browser before
            // another page instance adds it.
            gridWeb.Children.Add(chromeBrowser);

            // Created once and added after the browser, so it draws on top of it, in the first
            // instance's grid only.
            if (_textStart == null)
            {
                _textStart = new TextBlock();
                _textStart.Background = new SolidColorBrush(Colors.Transparent);
                _textStart.FontSize = 100;
                _textStart.FontWeight = FontWeights.UltraBlack;
                _textStart.Foreground = new SolidColorBrush(Color.FromArgb(255, 255, 188, 33));
                _textStart.Text = "Start";
                _textStart.HorizontalAlignment = HorizontalAlignment.Center;
                _textStart.VerticalAlignment = VerticalAlignment.Center;

                gridWeb.Children.Add(_textStart);
            }

            if (_storyboard == null)
            {
                _storyboard = new Storyboard();

                _doubleAnimation = new DoubleAnimation(_fontSizeFrom, _fontSizeTo, new Duration(TimeSpan.FromSeconds(1)));
                Storyboard.SetTarget(_doubleAnimation, _textStart);
                Storyboard.SetTargetProperty(_doubleAnimation, new PropertyPath(TextBlock.FontSizeProperty));
                _storyboard.Children.Add(_doubleAnimation);

                // Fades the overlay from its amber foreground to transparent while the font grows,
                // animating the colour of the brush set above.
                var colorAnimation = new ColorAnimation(Color.FromArgb(255, 255, 188, 33), Colors.Transparent, new Duration(TimeSpan.FromSeconds(1)));
                _storyboard.Children.Add(colorAnimation);
                Storyboard.SetTarget(colorAnimation, _textStart);
                Storyboard.SetTargetProperty(colorAnimation, new PropertyPath("(TextBlock.Foreground).(SolidColorBrush.Color)"));

                _storyboard.Completed += _storyboard_Completed;
            }
            _textStart.Visibility = Visibility.Collapsed;

        }

        /// <summary>
        /// Returns at once when loaded; otherwise polls every 10 ms on a pool thread so the UI
        /// thread isn't blocked. If the page never loads, the returned task never completes.
        /// </summary>
        private static async Task WaitForBrowserLoad()
        {
            if (_browserLoaded)
                return;
            await Task.Factory.StartNew(() =>
            {
                while (!_browserLoaded)
                {
                    System.Threading.Thread.Sleep(10);
                }
            });
        }

        /// <summary>
        /// Doubles backslashes first so those added by the later replacements aren't doubled again:
        /// a'b\c becomes a\'b\\c. Line breaks and U+2028/U+2029 are escaped so the literal stays on
        /// one line; null or empty gives an empty string.
        /// </summary>
        private static string EscapeJsString(string value)
        {
            if (string.IsNullOrEmpty(value))
                return "";
            return value.Replace("\\", "\\\\")
                        .Replace("'", "\\'")
                        .Replace("\"", "\\\"")
                        .Replace("\r", "\\r")
                        .Replace("\n", "\\n")
                        .Replace("\u2028", "\\u2028")
                        .Replace("\u2029", "\\u2029");
        }

        private void _storyboard_Completed(object sender, EventArgs e)
        {
            _textStart.Visibility = Visibility.Collapsed;
        }

        private void WebPage_Unloaded(object sender, RoutedEventArgs e)
        {
            gridWeb.Children.Remove(chromeBrowser);
        }

        /// <summary>
        /// async void, so callers can't await it or observe its exceptions; the script runs only
        /// after the page has loaded.
        /// </summary>
        public async static void RemoveFlight(string flightName, string codename)
        {
            await WaitForBrowserLoad();
            if (chromeBrowser.CanExecuteJavascriptInMainFrame)
            {
                chromeBrowser.GetBrowser().MainFrame.ExecuteJavaScriptAsync(string.Format("removeFlight('{0}', '{1}')", EscapeJsString(flightName), EscapeJsString(codename)));
            }
        }

        public async static void SetTheme(string themeName)
        {
            await WaitForBrowserLoad();
            if (chromeBrowser.CanExecuteJavascriptInMainFrame)
            {
                // The name goes in unquoted and unescaped, so the page receives it as a script
                // expression: DarkTheme yields setTheme(DarkTheme).
                chromeBrowser.GetBrowser().MainFrame.ExecuteJavaScriptAsync(string.Format("setTheme({0})", themeName));
            }
        }

        public async static void AddFlight(string flightName, string codename)
        {
            await WaitForBrowserLoad();
            if (chromeBrowser.CanExecuteJavascriptInMainFrame)
            {
                chromeBrowser.GetBrowser().MainFrame.ExecuteJavaScriptAsync(string.Format("addFlight('{0}', '{1}')", EscapeJsString(flightName), EscapeJsString(codename)));
            }
        }

        public async static Task<string> BlocksToXml()
        {
            await WaitForBrowserLoad();
            if (chromeBrowser.CanExecuteJavascriptInMainFrame)
            {
                // A failed or undefined evaluation leaves Result null, so the caller gets null,
                // unlike the empty string returned when the frame can't run script.
                var result = await chromeBrowser.GetBrowser().MainFrame.EvaluateScriptAsync("blocksToXml()");
                return result.Result?.ToString();
            }
            else
                return "";
        }
        public async static void OpenBlocks(string xmlText)
        {
            await WaitForBrowserLoad();
            // Only the script call is guarded; an exception there is logged rather than escaping
            // the async void method.
            try
            {
                if (chromeBrowser.CanExecuteJavascriptInMainFrame)
                {
                    chromeBrowser.GetBrowser().MainFrame.ExecuteJavaScriptAsync(string.Format("openBlocks('{0}')", EscapeJsString(xmlText)));
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex.Message, ex);
            }
        }

        public static void BeginStoryboard()
        {
            // Queued on the application dispatcher, so any thread may call it; it requires the
            // static fields set by a page's Loaded.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Sizes scale with browser width over 1020: at 1530 pixels the font grows from 300
                // to 600.
                _doubleAnimation.From = _fontSizeFrom / 1020.0 * chromeBrowser.ActualWidth;
                _doubleAnimation.To = _fontSizeTo / 1020.0 * chromeBrowser.ActualWidth;
                _textStart.Visibility = Visibility.Visible;
                _textStart.BeginStoryboard(_storyboard);
            }));

        }

        /// <summary>
        /// This and the next three methods don't wait for loading and silently skip when the frame
        /// can't run script; highlightFlag is inserted as a number literal.
        /// </summary>
        public static void ExecuteBlocks(int highlightFlag = 1)
        {
            if (chromeBrowser.CanExecuteJavascriptInMainFrame)
            {
                chromeBrowser.GetBrowser().MainFrame.ExecuteJavaScriptAsync(string.Format("executeJavaScript({0})", highlightFlag));
            }
        }

        public static void StopBlocks()
        {
            if (chromeBrowser.CanExecuteJavascriptInMainFrame)
            {

                chromeBrowser.GetBrowser().MainFrame.ExecuteJavaScriptAsync("stopBlocks()");
            }
        }

        public static void UpdateToolbox()
        {

            if (chromeBrowser.CanExecuteJavascriptInMainFrame)
            {
                chromeBrowser.GetBrowser().MainFrame.ExecuteJavaScriptAsync("updateToolbox()");
            }
        }
        public static void ClearBlocks()
        {
            if (chromeBrowser.CanExecuteJavascriptInMainFrame)
            {
                chromeBrowser.GetBrowser().MainFrame.ExecuteJavaScriptAsync("clearBlocks()");
            }
        }


        /// <summary>
        /// Returns an empty string when the browser is absent or not ready, without waiting; a null
        /// Result gives null.
        /// </summary>
        public async static Task<string> BlocksToPython()
        {
            if (chromeBrowser == null || !chromeBrowser.CanExecuteJavascriptInMainFrame)
                return "";

            var result = await chromeBrowser.GetBrowser().MainFrame.EvaluateScriptAsync("workspaceToPythonCode()");
            return result.Result?.ToString();
        }

        public async static Task<string> BlocksToJsCode()
        {
            if (chromeBrowser == null || !chromeBrowser.CanExecuteJavascriptInMainFrame)
                return "";

            var result = await chromeBrowser.GetBrowser().MainFrame.EvaluateScriptAsync("workspaceToJsCode()");
            return result.Result?.ToString();
        }
    }
}
