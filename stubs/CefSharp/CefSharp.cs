// Plain stand-in for the CefSharp Chromium renderer (not served here): only the members WebPage uses.
// It renders nothing and runs no script: CanExecuteJavascriptInMainFrame stays false.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace CefSharp
{
    public enum LogSeverity { Disable }

    public enum CefState { Disabled }

    public class BindingOptions
    {
        public static BindingOptions DefaultBinder { get; } = new BindingOptions();
    }

    public class CefSettings
    {
        public Dictionary<string, string> CefCommandLineArgs { get; } = new Dictionary<string, string>();
        public LogSeverity LogSeverity { get; set; }
    }

    public static class Cef
    {
        /// <summary>
        /// Returns true without starting any browser process, unlike CefSharp's Initialize, which
        /// starts CEF and reports whether that worked.
        /// </summary>
        public static bool Initialize(CefSettings settings) => true;
    }

    public static class CefSharpSettings
    {
        public static bool WcfEnabled { get; set; }
    }

    public class BrowserSettings
    {
        public string DefaultEncoding { get; set; }
        public CefState WebGl { get; set; }
    }

    public class JavascriptBindingSettings
    {
        public bool LegacyBindingEnabled { get; set; }
        public bool JavascriptBindingApiEnabled { get; set; }
    }

    public class JavascriptObjectRepository
    {
        public JavascriptBindingSettings Settings { get; } = new JavascriptBindingSettings();
        public Dictionary<string, object> Objects { get; } = new Dictionary<string, object>();

        public void Register(string name, object objectToBind, bool isAsync = false, BindingOptions options = null)
        {
            Objects.Add(name, objectToBind);
        }
    }

    public class JavascriptResponse
    {
        public object Result { get; set; }
    }

    public interface IFrame
    {
        void ExecuteJavaScriptAsync(string code);
        Task<JavascriptResponse> EvaluateScriptAsync(string script);
    }

    public interface IBrowser
    {
        IFrame MainFrame { get; }
    }

    public class FrameLoadEndEventArgs : EventArgs
    {
    }
}

namespace CefSharp.Wpf
{
    /// <summary>
    /// An empty control: raises FrameLoadEnd once loaded, has no frame that runs script.
    /// </summary>
    public class ChromiumWebBrowser : ContentControl
    {
        /// <summary>
        /// The address is ignored and nothing loads; FrameLoadEnd fires on WPF's Loaded event,
        /// unlike CefSharp, which raises it after a page frame finishes loading.
        /// </summary>
        public ChromiumWebBrowser(string address)
        {
            Loaded += (s, e) => FrameLoadEnd?.Invoke(this, new FrameLoadEndEventArgs());
        }

        public BrowserSettings BrowserSettings { get; } = new BrowserSettings();
        public JavascriptObjectRepository JavascriptObjectRepository { get; } = new JavascriptObjectRepository();
        public bool CanExecuteJavascriptInMainFrame => false;
        public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;

        public IBrowser GetBrowser() => throw new InvalidOperationException("The CefSharp stand-in has no browser.");
    }
}
