/*
 * Tests that drive the configuration screens through their presenters and controls: the main
 * window, the dashboard, the service page with its wizard, and the logs page. Each test gets a
 * fresh temporary folder. That folder holds a controller description, the JSON file behind a
 * StorageCenterServer on a free local port, and a saved settings file. Subclasses of the views
 * replace each dialog with a scripted answer and record what would have been shown, so a test can
 * assert the exact order of messages. Pump runs the message loop until work loaded in the
 * background reaches the controls. Reloading the settings file shows what was persisted. Tests run
 * one at a time because they share process-wide state: the DATAONTAP_STANDIN environment variable
 * and the service log directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using GaldaLor.RecoveryManager.Config.Controls;
using GaldaLor.RecoveryManager.Config.View.Config;
using GaldaLor.RecoveryManager.Config.View.Logs;
using GaldaLor.RecoveryManager.Config.View.Service;
using GaldaLor.RecoveryManager.Config.View.Summary;
using GaldaLor.RecoveryManager.Data.Config;
using GaldaLor.RecoveryManager.Service;
using Ionic.Zip;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GaldaLor.RecoveryManager.Config.Tests
{
    /// <summary>
    /// Each test has its own settings file, a StorageCenter stand-in on a free local port and a
    /// 7-Mode controller at 127.0.0.2. Dialogs are answered by the test views below.
    /// </summary>
    public class ConfigViewTests : IDisposable
    {
        /// <summary>
        /// The JSON is written with single quotes so it fits in a verbatim string. The constructor
        /// turns every ' into ", so 'name':'filer2' becomes "name":"filer2", and no value here may
        /// contain an apostrophe. The dashboard test expects the system name filer2 from this text.
        /// The login and NDMP passwords match the ones the constructor puts in the settings.
        /// </summary>
        private const string Filer = @"{'mode':'7mode','login':{'username':'root','password':'pw'},
 'ndmpLogins':[{'username':'root','password':'np'}],'version':'8.1 7-Mode','ontapiVersion':'1.17',
 'system':{'name':'filer2','model':'Model 2','serialNumber':'S2','systemId':'ID2','boardType':'B2','machineType':'M2'},
 'volumes':[{'name':'vol1'}]}";

        /// <summary>
        /// xUnit builds a new instance of the class for every test, so each test gets its own
        /// random folder, and Dispose deletes the whole folder afterwards.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly StorageCenter.StorageCenterServer _storageCenter;
        private readonly ServiceConfiguration _config;

        public ConfigViewTests()
        {
            Directory.CreateDirectory(Path.Combine(_root, "127.0.0.2"));
            File.WriteAllText(Path.Combine(_root, "127.0.0.2", "controller.json"), Filer.Replace('\'', '"'));
            Environment.SetEnvironmentVariable("DATAONTAP_STANDIN", _root);

            // Binding to port 0 lets the system choose an unused port. The listener is stopped
            // right away so the server's HttpListener can take that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // The queue file starts with an empty Queues array, so no recovery queue exists until
            // a test creates one.
            File.WriteAllText(Path.Combine(_root, "queue.json"), "{\"Queues\":[]}");
            _storageCenter = new StorageCenter.StorageCenterServer(String.Format("http://localhost:{0}/", port), Path.Combine(_root, "queue.json"));
            _storageCenter.Start();

            _config = new ServiceConfiguration(Path.Combine(_root, "settings.json"));
            // The HttpListener prefix above needs a trailing slash, while this URL is stored
            // without one.
            _config.StorageCenterUrl = String.Format("http://localhost:{0}", port);
            _config.VolumeConfig.Volume = "vol1";
            _config.VolumeConfig.VfilerOrVserver = "vfiler0";
            _config.VolumeConfig.Connection.Hostname = "127.0.0.2";
            _config.VolumeConfig.Connection.Username = "root";
            _config.VolumeConfig.Connection.Password = "pw";
            _config.VolumeConfig.NdmpCredential.Hostname = "127.0.0.2";
            _config.VolumeConfig.NdmpCredential.Username = "root";
            _config.VolumeConfig.NdmpCredential.Password = "np";
            // No destination: the dashboard shows this entry as invalid.
            _config.SnapConfigs.Add(new SnapConfig { Type = SnapConfigType.SnapVault, Volume = "vault" });
            // Saving writes settings.json, which the tests later reopen through new
            // ServiceConfiguration(_config.Filename) to check what an action persisted.
            _config.Save();
        }

        public void Dispose()
        {
            // Closing the listener makes the server's pending GetContext throw, which ends its
            // thread. Only then is the folder deleted, together with the queue file.
            _storageCenter.Dispose();
            Directory.Delete(_root, true);
        }

        /// <summary>
        /// Each dialog is replaced by a recorded entry in Shown. User errors are reduced to "Error
        /// " plus the code, so a test can assert a specific code such as 1005. WizardResult stands
        /// in for what the wizard returns; null when it is never set. ConfirmDelete answers the
        /// delete question and is false unless a test sets it.
        /// </summary>
        private class TestServiceView : ServiceView
        {
            public readonly List<string> Shown = new List<string>();
            public ServiceConfiguration WizardResult;
            public bool ConfirmDelete;
            public ServicePresenter P { get { return Presenter; } }
            public override ServiceConfiguration ShowServiceWizard(ServiceConfiguration config) { return WizardResult; }
            public override void ShowUserMessage(string message, string title) { Shown.Add(message); }
            public override void ShowUserError(int errorCode, string message) { Shown.Add("Error " + errorCode); }
            public override bool AskUserToConfirmDelete() { Shown.Add("Delete?"); return ConfirmDelete; }
        }

        /// <summary>
        /// Answer is what the wizard gets when it asks whether to save changes on closing. Its
        /// default is DialogResult.None.
        /// </summary>
        private class TestServiceWizard : ServiceWizard
        {
            public DialogResult Answer;
            public TestServiceWizard(ServiceConfiguration config) : base(config) { }
            public ServiceWizardPresenter P { get { return Presenter; } }
            public override DialogResult AskToSaveChanges() { return Answer; }
        }

        /// <summary>
        /// A null ZipPath acts as a save dialog that the user cancelled.
        /// </summary>
        private class TestLogsView : LogsView
        {
            public string ZipPath;
            public LogsPresenter P { get { return Presenter; } }
            public override string AskUserForZipSavePath() { return ZipPath; }
        }

        /// <summary>
        /// Returns every control below root, each parent before its own children, at any depth.
        /// </summary>
        private static IEnumerable<Control> All(Control root)
        {
            return root.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
        }

        /// <summary>
        /// First throws InvalidOperationException when no control of type T has that name, so a
        /// renamed control fails the test here.
        /// </summary>
        private static T Find<T>(Control root, string name) where T : Control
        {
            return All(root).OfType<T>().First(c => c.Name == name);
        }

        /// <summary>
        /// Runs at most 500 rounds of message processing with a 20 ms pause each, about 10 seconds
        /// in all. When done never becomes true it returns without failing, and the assertions that
        /// follow report the failure.
        /// </summary>
        private static void Pump(Func<bool> done)
        {
            for (int i = 0; i < 500; i++)
            {
                Application.DoEvents();
                try
                {
                    if (done()) return;
                }
                catch (InvalidOperationException)
                {
                    // the rows were changing while being read
                }
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// A new StorageCenterQueue asks the server directly, so the answer reflects the queue file
        /// rather than anything a view has cached.
        /// </summary>
        private bool QueueExists()
        {
            return new StorageCenterQueue(_config).DetectRecoveryQueue();
        }

        [Fact]
        public void StartShowsFivePagesWithDashboardFirstAndExitSaves()
        {
            using (var view = new ConfigView(_config))
            {
                view.Show();
                // Only the navigation labels carry their page as a Control in Tag, which separates
                // them from any other IconLabel in the window.
                var labels = All(view).OfType<IconLabel>().Where(l => l.Tag is Control).ToList();
                Assert.Equal(new[] { "Dashboard", "Service", "Primary Storage", "Protection", "Logs" }, labels.Select(l => l.Text));
                Assert.True(labels[0].IsSelected);

                // The value is changed on the shared configuration after the window is open.
                // Finding 7 in the reloaded file proves that Exit saves that same object.
                _config.WorkerThreadCount = 7;
                var file = (ToolStripMenuItem)view.MainMenuStrip.Items[0];
                file.DropDownItems.Cast<ToolStripItem>().Single(i => i.Text == "E&xit").PerformClick();
                // Either outcome is accepted: Exit may dispose the window or only hide it.
                Assert.True(view.IsDisposed || !view.Visible);
            }
            Assert.Equal(7, new ServiceConfiguration(_config.Filename).WorkerThreadCount);
        }

        [Fact]
        public void DashboardShowsQueueStorageAndControllers()
        {
            // The queue is created before the view is shown, so the first row reads Detected.
            new StorageCenterQueue(_config).CreateRecoveryQueue();
            var view = new SummaryView { Config = _config };
            var clicked = false;
            view.SwitchToProtectionTab += (s, e) => clicked = true;
            view.ShowView();
            // The view fills in its rows in the background. The wait ends once the controller
            // panel exists and all five labels have left their Loading text.
            Pump(() => All(view).OfType<SummaryInfoView>().Any() && All(view).OfType<IconLabel>().Count(l => !l.Text.StartsWith("Loading")) == 5);

            // Besides the four configuration rows, the controller without an address has a row.
            Assert.Equal(5, All(view).OfType<IconLabel>().Count());
            // The configuration rows are found as the siblings of the Recovery Queue label. This
            // keeps the controller label out of the list.
            var rows = All(view).OfType<IconLabel>().First(l => l.Text.StartsWith("Recovery Queue")).Parent.Controls.OfType<IconLabel>().ToList();
            Assert.Equal(new[] { "Recovery Queue: Detected", "Recovery Service: Not Detected", "Primary Storage: vol1", "Secondary Storage SnapVault: vault" }, rows.Select(r => r.Text));
            // The primary volume is fully configured, so it gets no tooltip. The SnapVault entry
            // added without a destination gets a tooltip that names the missing Destination.
            Assert.Null(rows[2].ToolTipText);
            Assert.Contains("Destination", rows[3].ToolTipText);
            var info = All(view).OfType<SummaryInfoView>().Single();
            Assert.Equal("Primary Storage: vol1", info.Text);
            Assert.Equal("filer2", info.ControllerInfo.SystemName);

            // OnClick is protected, so it is called through reflection to raise Click without a
            // mouse. Clicking the secondary storage row must raise SwitchToProtectionTab.
            typeof(Control).GetMethod("OnClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(rows[3], new object[] { EventArgs.Empty });
            Assert.True(clicked);
        }

        [Fact]
        public void ServicePageEditsThroughWizardAndCreatesAndDeletesQueue()
        {
            var view = new TestServiceView { Config = _config };
            using (var wizard = new TestServiceWizard(_config))
            {
                wizard.Show();
                var tabs = All(wizard).OfType<HiddenTabControl>().Single();
                // The wizard works on its own copy in wizard.Config. An out-of-range entry keeps
                // Next on the first tab (index 0), and the rejected text never reaches the copy.
                Find<TextBox>(wizard, "WorkerThreadCount").Text = "50";
                wizard.P.Next();
                Assert.Equal(0, tabs.SelectedIndex);
                Find<TextBox>(wizard, "WorkerThreadCount").Text = "4";
                // The number 99999999999 is larger than Int32.MaxValue (2147483647). The page must
                // stay on the first tab, and the copy must keep the default poll time.
                Find<TextBox>(wizard, "ServicePollTime").Text = "99999999999";
                wizard.P.Next();
                Assert.Equal(0, tabs.SelectedIndex);
                Assert.Equal(ServiceConfiguration.DEFAULT_SERVICE_POLL_TIME, wizard.Config.ServicePollTime);
                // Cancel stays reachable while a field is in error.
                Find<TextBox>(wizard, "ServicePollTime").Select();
                Find<Button>(wizard, "cancelButton").Select();
                Assert.Equal("cancelButton", wizard.ActiveControl.Name);
                Find<TextBox>(wizard, "ServicePollTime").Text = "2";
                // Once both fields on the first tab are valid, Next moves to the second tab. There
                // an NDMP timeout of 0 keeps it in place.
                wizard.P.Next();
                Find<TextBox>(wizard, "NdmpTimeout").Text = "0";
                wizard.P.Next();
                Assert.Equal(1, tabs.SelectedIndex);
                Find<TextBox>(wizard, "NdmpTimeout").Text = "45";
                wizard.P.Next();
                Assert.Equal(2, tabs.SelectedIndex);
                // The shared configuration still holds the value it started with. Changes reach it
                // only when the view's Edit applies the wizard result.
                Assert.Equal(2, _config.WorkerThreadCount);
                view.WizardResult = wizard.Config;
            }
            view.P.Edit();
            Assert.Equal(4, _config.WorkerThreadCount);
            Assert.Equal("4", Find<Label>(view, "workerThreadValue").Text);
            // Edit copies the result into the shared configuration, refreshes the label and saves.
            // The reloaded file shows that the text 45 is stored as 45 minutes.
            Assert.Equal(TimeSpan.FromMinutes(45), new ServiceConfiguration(_config.Filename).NdmpTimeout);

            view.P.CreateQueue();
            Assert.True(QueueExists());
            view.ConfirmDelete = true;
            view.P.DeleteQueue();
            Assert.False(QueueExists());
            // Shown records every message in order. It shows that delete was confirmed before the
            // queue was removed, and that each step reported success.
            Assert.Equal(new[] { "Recovery queue created successfully.", "Delete?", "Recovery queue deleted successfully." }, view.Shown);
        }

        [Fact]
        public void ServicePageKeepsSettingsAndQueueWhenCancelledOrRefused()
        {
            var view = new TestServiceView { Config = _config };
            // With WizardResult left null, Edit acts as a cancelled wizard and must not change the
            // settings.
            view.P.Edit();
            view.P.CreateQueue();
            // The second create finds the queue already there and reports error 1005. The server's
            // create op fails whenever the queue id exists.
            view.P.CreateQueue();
            // ConfirmDelete is false here, so the delete is refused after the question and the
            // queue stays.
            view.P.DeleteQueue();
            Assert.True(QueueExists());
            Assert.Equal(new[] { "Recovery queue created successfully.", "Error 1005", "Delete?" }, view.Shown);

            using (var wizard = new TestServiceWizard(_config))
            {
                wizard.Show();
                // A wizard with no edits closes at once, without asking to save.
                wizard.Close();
                Assert.True(wizard.IsDisposed);
            }
            using (var wizard = new TestServiceWizard(_config) { Answer = DialogResult.No })
            {
                wizard.Show();
                // After an edit, closing asks whether to save. An answer of No keeps the wizard
                // open, while Yes closes it with DialogResult.Yes.
                Find<TextBox>(wizard, "ServicePollTime").Text = "9";
                wizard.Close();
                Assert.True(wizard.Visible);
                wizard.Answer = DialogResult.Yes;
                wizard.Close();
                Assert.Equal(DialogResult.Yes, wizard.DialogResult);
            }
            // Answering Yes only sets the wizard's DialogResult. The settings file keeps the
            // default poll time because nothing here goes through Edit.
            Assert.Equal(ServiceConfiguration.DEFAULT_SERVICE_POLL_TIME, new ServiceConfiguration(_config.Filename).ServicePollTime);
        }

        [Fact]
        public void LogsPageFollowsServiceLogAndSavesZip()
        {
            // The service log file is shared and not under the test folder. The random marker
            // tells this run's lines apart from anything already in it.
            string marker = Guid.NewGuid().ToString();
            Directory.CreateDirectory(ServiceConfiguration.LOG_DIRECTORY);
            File.AppendAllText(ServiceConfiguration.SERVICE_LOG_FILE, marker + " first" + Environment.NewLine);
            var view = new TestLogsView { Config = _config, ZipPath = Path.Combine(_root, "logs.zip") };
            var text = All(view).OfType<TextBox>().Single();

            view.ShowView();
            // ShowView must load the existing log text at once, since no pumping happens before
            // this check.
            Assert.Contains(marker + " first", text.Text);
            File.AppendAllText(ServiceConfiguration.SERVICE_LOG_FILE, marker + " second" + Environment.NewLine);
            // A line added while the page is shown must appear without any further call, so the
            // view follows the file until HideView.
            Pump(() => text.Text.Contains(marker + " second"));
            view.HideView();
            Assert.Contains(marker + " second", text.Text);

            view.P.SaveLogsZip();
            using (var zip = ZipFile.Read(view.ZipPath))
            {
                var names = zip.Entries.Select(e => e.FileName).ToList();
                Assert.Contains("RecoveryManager.Service.log", names);
                Assert.Contains("hostInfo.json", names);
                Assert.Contains("controllerInfo-primary.json", names);
            }

            // With no path chosen, SaveLogsZip must write nothing. Deleting the earlier zip first
            // makes the final check prove that.
            view.ZipPath = null;
            File.Delete(Path.Combine(_root, "logs.zip"));
            view.P.SaveLogsZip();
            Assert.False(File.Exists(Path.Combine(_root, "logs.zip")));
        }
    }
}
