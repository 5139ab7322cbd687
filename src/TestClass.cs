using System.IO;
using NUnit.Framework;

using ArtOfTest.WebAii.Core;
using ArtOfTest.WebAii.Silverlight;
using ArtOfTest.WebAii.Silverlight.UI;

using ArtOfTest.WebAii.Win32.Dialogs;

namespace Test
{
    [TestFixture]
    public class TestClass
    {
        /// <summary>
        /// The caller owns the returned manager and must dispose it.
        /// </summary>
        public Manager Initialize()
        {
            // Create the settings class to pass to the Manager object.
            // This is to specify special settings for this sample.
            Settings settings = new Settings();

            // Set Web settings
            settings.Web.DefaultBrowser = BrowserType.FireFox;
            // Without this the plug-in content is not exposed and no app is found on the page.
            settings.Web.EnableSilverlight = true;

            // Annotates actions that are performed on controls.
            settings.AnnotateExecution = true;

            // Instantiate the manager with the given settings
            // Manager class is the top-level object that can be used
            // to start, stop, and perform actions on all your browsers.
            Manager manager = new Manager(settings);

            try
            {
                // Start the manager.
                manager.Start();

                // Launch a new browser instance and navigate to Silverlight test harness
                manager.LaunchNewBrowser();
                manager.ActiveBrowser.NavigateTo("http://localhost:1326/SilverlightApplicationWithSaveDialogTestPage.aspx");

                // Leave unexpected dialogs unhandled.
                manager.Settings.UnexpectedDialogAction = UnexpectedDialogAction.DoNotHandle;
                // The dialog monitor must be running before the button is clicked, or the save dialog
                // it raises has nothing to handle it.
                manager.DialogMonitor.Start();
            }
            catch
            {
                // The caller never gets the manager, so close its browser here.
                manager.Dispose();
                throw;
            }

            return manager;
        }

        [Test]
        public void TheTest()
        {
            // Disposing the manager closes the browser it launched, even when the wait or a lookup
            // fails.
            using (Manager manager = Initialize())
            {
                // Takes the first plug-in app on the page; an empty result throws here, so the
                // page must host at least one app.
                SilverlightApp theApp = SilverlightAppFinder.SilverlightApps(manager.ActiveBrowser)[0];

                //-------------------------------------------------------------------------
                // Silverlight button:
                // The button must pop a save file dialog box.
                //-------------------------------------------------------------------------
                // Set the location of the file to 'Save' on the local machine.
                string file = Path.Combine(Path.GetTempPath(), "file.xlsx");

                // Prepare the dialog handler to press 'Save' when the dialog appears.
                DownloadDialogsHandler dialogHandler = new DownloadDialogsHandler(manager.ActiveBrowser,
                                                                                  DialogButton.SAVE,
                                                                                  file,
                                                                                  theApp.Desktop);

                // Click the button.
                Button submitButton = theApp.FindName<Button>("SubmitButton");
                // User.Click sends a real mouse click, which the plug-in needs before it may open
                // a save dialog.
                submitButton.User.Click();

                // Wait until dialog has been handled or 15 seconds whichever first
                dialogHandler.WaitUntilHandled(15000);
            }
        }
    }
}
