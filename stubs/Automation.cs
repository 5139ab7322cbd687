// Stand-in for the browser-automation library of src/TestClass.cs: pages are fetched over HTTP, a plug-in
// app is the page's inline XAML; no real browser, mouse or keyboard.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;

using ArtOfTest.WebAii.Core;
using ArtOfTest.WebAii.Win32.Dialogs;

namespace ArtOfTest.WebAii.Core
{
    public enum BrowserType
    {
        FireFox
    }

    public enum UnexpectedDialogAction
    {
        DoNotHandle
    }

    public class WebSettings
    {
        public BrowserType DefaultBrowser;
        public bool EnableSilverlight;
    }

    public class Settings
    {
        public WebSettings Web = new();
        public bool AnnotateExecution;
        public UnexpectedDialogAction UnexpectedDialogAction;
    }

    // The real mouse and keyboard.
    public class Desktop
    {
    }

    public class Manager : IDisposable
    {
        public Settings Settings;
        public Browser ActiveBrowser;
        public DialogMonitor DialogMonitor = new();
        internal HttpClient Http;

        public Manager(Settings settings)
        {
            Settings = settings;
        }

        public void Start()
        {
            Http = new HttpClient();
        }

        public void LaunchNewBrowser()
        {
            ActiveBrowser = new Browser { Manager = this };
        }

        public void Dispose()
        {
            // Dispose only drops the browser reference and disposes the HTTP client, while the
            // real Manager closes the browsers it launched.
            ActiveBrowser = null;
            Http.Dispose();
        }
    }

    public class Browser
    {
        internal Manager Manager;
        internal Uri Url;
        internal string Content;

        public void NavigateTo(string url)
        {
            Url = new Uri(url);
            // The page arrives as raw text, blocking on Result, so unlike a real browser no script
            // runs and nothing is rendered.
            Content = Manager.Http.GetStringAsync(Url).Result;
        }
    }
}

namespace ArtOfTest.WebAii.Silverlight
{
    public class FrameworkElement
    {
        internal Browser Browser;
        internal XElement Xaml;
    }

    public class SilverlightApp : FrameworkElement
    {
        public Desktop Desktop = new();

        public T FindName<T>(string name) where T : FrameworkElement, new()
        {
            XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";
            XElement found = Xaml.DescendantsAndSelf().FirstOrDefault(
                e => e.Name.LocalName == typeof(T).Name && (string)e.Attribute(x + "Name") == name);
            return found == null ? null : new T { Browser = Browser, Xaml = found };
        }
    }

    public static class SilverlightAppFinder
    {
        public static List<SilverlightApp> SilverlightApps(Browser browser)
        {
            List<SilverlightApp> apps = new();
            string page = browser.Manager.Settings.Web.EnableSilverlight ? browser.Content : "";
            foreach (Match plugin in Regex.Matches(page, "(?s)<object[^>]*\"application/x-silverlight-2\".*?</object>"))
            {
                Match source = Regex.Match(plugin.Value, "<param name=\"source\" value=\"#(.*?)\"");
                Match xaml = Regex.Match(page, "(?s)<script type=\"text/xaml\" id=\"" + source.Groups[1].Value + "\">(.*?)</script>");
                if (source.Success && xaml.Success)
                {
                    apps.Add(new SilverlightApp { Browser = browser, Xaml = XElement.Parse(xaml.Groups[1].Value) });
                }
            }
            return apps;
        }
    }
}

namespace ArtOfTest.WebAii.Silverlight.UI
{
    public class Button : FrameworkElement
    {
        // The real mouse acting on this button.
        public Button User => this;

        // A button whose Tag names a file of the site makes the app open a save dialog for that file.
        public void Click()
        {
            string tag = (string)Xaml.Attribute("Tag");
            if (tag != null)
            {
                Browser.Manager.DialogMonitor.Open(Browser, new Uri(Browser.Url, tag));
            }
        }
    }
}

namespace ArtOfTest.WebAii.Win32.Dialogs
{
    public enum DialogButton
    {
        SAVE
    }

    public class DialogMonitor
    {
        internal Dictionary<Browser, DownloadDialogsHandler> Handlers = new();
        bool running;

        public void Start()
        {
            running = true;
        }

        internal void Open(Browser browser, Uri file)
        {
            if (running && Handlers.TryGetValue(browser, out DownloadDialogsHandler handler))
            {
                handler.Handle(file);
            }
        }
    }

    public class DownloadDialogsHandler
    {
        Browser browser;
        DialogButton button;
        string file;
        ManualResetEventSlim handled = new();

        public DownloadDialogsHandler(Browser browser, DialogButton button, string file, Desktop desktop)
        {
            this.browser = browser;
            this.button = button;
            this.file = file;
            browser.Manager.DialogMonitor.Handlers[browser] = this;
        }

        internal void Handle(Uri source)
        {
            if (button == DialogButton.SAVE)
            {
                // The stub fetches the file itself through the manager's HttpClient and writes it
                // to the path given at construction, instead of pressing a button in a browser's
                // save dialog.
                File.WriteAllBytes(file, browser.Manager.Http.GetByteArrayAsync(source).Result);
            }
            handled.Set();
        }

        public void WaitUntilHandled(int timeout)
        {
            if (!handled.Wait(timeout))
            {
                throw new TimeoutException();
            }
        }
    }
}
