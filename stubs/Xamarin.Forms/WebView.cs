// Stand-in for Xamarin.Forms (not served here): WebView; an HTML source's inline scripts run in Jint, with no DOM.
using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Jint;
using Jint.Native;
using Jint.Native.Json;

namespace Xamarin.Forms
{
    public class WebView : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(WebViewSource), typeof(WebView), null,
            propertyChanged: (bindable, oldValue, newValue) => ((WebView)bindable).Load(newValue as WebViewSource));

        static readonly Regex ScriptTag = new Regex(@"<script\b([^>]*)>(.*?)</script\s*>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        static readonly Regex SrcAttribute = new Regex(@"\bsrc\s*=", RegexOptions.IgnoreCase);
        const string Prelude = "var window = this; var console = { log: __log, info: __log, warn: __log, error: __log, debug: __log };";

        readonly object engineLock = new object();
        Engine engine;

        public WebViewSource Source
        {
            get => (WebViewSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public event EventHandler<WebNavigatingEventArgs> Navigating;

        public event EventHandler<WebNavigatedEventArgs> Navigated;

        // JS strings come back unquoted, objects as JSON; undefined, null and script errors (e.g. a missing function) as null.
        public Task<string> EvaluateJavaScriptAsync(string script)
        {
            string result = null;
            lock (engineLock)
            {
                if (engine != null)
                {
                    try
                    {
                        var value = engine.Evaluate(script);
                        if (value.IsObject())
                            value = new JsonSerializer(engine).Serialize(value);
                        if (!value.IsNull() && !value.IsUndefined())
                            result = value.IsString() ? value.AsString() : value.ToString();
                    }
                    catch (Exception e)
                    {
                        Debug.WriteLine("WebView: " + e.Message);
                    }
                }
            }
            return Task.FromResult(result);
        }

        /// <summary>
        /// Only an HtmlWebViewSource is handled; any other source leaves the earlier engine and its
        /// script state in place. Unlike Xamarin.Forms, Navigating and Navigated fire synchronously
        /// while Source changes, and Navigated always reports Success, even when a script threw.
        /// </summary>
        void Load(WebViewSource source)
        {
            if (!(source is HtmlWebViewSource html))
                return;
            var url = html.BaseUrl ?? "about:blank";
            var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, source, url);
            Navigating?.Invoke(this, navigating);
            if (navigating.Cancel)
                return;
            lock (engineLock)
            {
                engine = new Engine();
                engine.SetValue("__log", new Action<object>(message => Debug.WriteLine("WebView console: " + message)));
                engine.Execute(Prelude);
                foreach (Match script in ScriptTag.Matches(html.Html ?? ""))
                {
                    if (SrcAttribute.IsMatch(script.Groups[1].Value))
                        continue; // nothing can be fetched
                    try
                    {
                        engine.Execute(script.Groups[2].Value);
                    }
                    catch (Exception e)
                    {
                        Debug.WriteLine("WebView script error: " + e.Message);
                    }
                }
            }
            Navigated?.Invoke(this, new WebNavigatedEventArgs(WebNavigationEvent.NewPage, source, url, WebNavigationResult.Success));
        }
    }

    public abstract class WebViewSource
    {
    }

    public class HtmlWebViewSource : WebViewSource
    {
        public string Html { get; set; }

        public string BaseUrl { get; set; }
    }

    public enum WebNavigationEvent
    {
        Back = 1,
        Forward = 2,
        NewPage = 3,
        Refresh = 4
    }

    public enum WebNavigationResult
    {
        Success = 1,
        Cancel = 2,
        Timeout = 3,
        Failure = 4
    }

    public class WebNavigationEventArgs : EventArgs
    {
        protected WebNavigationEventArgs(WebNavigationEvent navigationEvent, WebViewSource source, string url)
        {
            NavigationEvent = navigationEvent;
            Source = source;
            Url = url;
        }

        public WebNavigationEvent NavigationEvent { get; }

        public WebViewSource Source { get; }

        public string Url { get; }
    }

    public class WebNavigatingEventArgs : WebNavigationEventArgs
    {
        public WebNavigatingEventArgs(WebNavigationEvent navigationEvent, WebViewSource source, string url) : base(navigationEvent, source, url)
        {
        }

        public bool Cancel { get; set; }
    }

    public class WebNavigatedEventArgs : WebNavigationEventArgs
    {
        public WebNavigatedEventArgs(WebNavigationEvent navigationEvent, WebViewSource source, string url, WebNavigationResult result) : base(navigationEvent, source, url)
        {
            Result = result;
        }

        public WebNavigationResult Result { get; }
    }
}
