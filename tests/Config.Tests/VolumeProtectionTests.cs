/*
 * Drives the primary-storage and protection configuration pages end to end against controllers
 * described by JSON files in a temporary folder. The constructor writes one controller folder per
 * address and points DATAONTAP_STANDIN at that folder before it builds the ServiceConfiguration,
 * so every wizard login in the tests reads those files. Each view subclass swaps its modal dialogs
 * for fields the test sets (the Wizard delegates and ConfirmDelete flags) and exposes its
 * presenter as P, so a test either calls presenter methods or clicks named buttons. Wizards are
 * opened with Show and advanced with P.Next. Results are checked on screen and by rereading the
 * settings file with a fresh ServiceConfiguration.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GaldaLor.RecoveryManager.Config.Controls;
using GaldaLor.RecoveryManager.Config.View.Protection;
using GaldaLor.RecoveryManager.Config.View.Volume;
using GaldaLor.RecoveryManager.Data.Config;
using Xunit;

namespace GaldaLor.RecoveryManager.Config.Tests
{
    /// <summary>
    /// The primary storage and protection pages on a C-mode controller at 127.0.0.1 (a mirror and
    /// a vault relationship) and one at 127.0.0.3 without relationships. Dialogs are answered by
    /// the test views below; the wizards are shown modeless and driven through their fields.
    /// </summary>
    public class VolumeProtectionTests : IDisposable
    {
        private const string Cluster = @"{'mode':'cmode','login':{'username':'admin','password':'pw'},
 'ndmpLogins':[{'username':'ndmpuser','password':'np'}],'version':'Release 8.3','ontapiVersion':'1.30',
 'system':{'name':'cluster1','model':'Model 1','serialNumber':'S1','systemId':'ID1','boardType':'B1','machineType':'M1'},
 'vservers':[{'name':'svm1','ndmpPreferredInterfaceRole':'data'}],'nodes':[{'name':'n1','ndmpUserId':'ndmpuser'}],
 'aggregates':[{'name':'aggr1','node':'n1'}],'ndmpNodeScopeMode':true,
 'interfaces':[{'address':'ADDRESS','vserver':'cluster1','node':'n1','role':'node_mgmt','status':'up'}],
 'volumes':[{'name':'home','vserver':'svm1','state':'online','type':'rw','aggregate':'aggr1'},
  {'name':'home_mirror','vserver':'svm1','state':'online','type':'dp','aggregate':'aggr1'},
  {'name':'home_vault','vserver':'svm1','state':'online','type':'dp','aggregate':'aggr1'}],
 'relationships':[RELATIONSHIPS]}";

        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own random folder,
        /// which Dispose removes.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly ServiceConfiguration _config;

        public VolumeProtectionTests()
        {
            // The relationship entries are inserted into the template as they stand:
            // data_protection makes home_mirror a SnapMirror destination and vault makes
            // home_vault a SnapVault destination.
            AddController("127.0.0.1", "{'type':'data_protection','destination':'svm1:home_mirror'},{'type':'vault','destination':'svm1:home_vault'}");
            AddController("127.0.0.3", "");
            // The variable is set after the controller files exist and before the configuration is
            // built. Environment variables are process-wide, so the last value set applies to
            // every test in the process.
            Environment.SetEnvironmentVariable("DATAONTAP_STANDIN", _root);
            // settings.json does not exist yet, so ServiceConfiguration creates it with defaults.
            _config = new ServiceConfiguration(Path.Combine(_root, "settings.json"));
        }

        private void AddController(string address, string relationships)
        {
            Directory.CreateDirectory(Path.Combine(_root, address));
            // The relationship strings also use single quotes, so the one character Replace turns
            // the template and the inserted entries into JSON together.
            var json = Cluster.Replace("ADDRESS", address).Replace("RELATIONSHIPS", relationships).Replace('\'', '"');
            File.WriteAllText(Path.Combine(_root, address, "controller.json"), json);
        }

        public void Dispose()
        {
            // The recursive delete removes the controller folders and settings.json in one call.
            Directory.Delete(_root, true);
        }

        /// <summary>
        /// Routes ShowVolumeWizard to the Wizard delegate, so a test can drive a real wizard or
        /// return null to act as a cancel. AskUserToConfirmDelete answers with ConfirmDelete.
        /// </summary>
        private class TestVolumeView : VolumeView
        {
            public Func<VolumeConfig, VolumeConfig> Wizard;
            public bool ConfirmDelete;
            public VolumePresenter P { get { return Presenter; } }
            /// <summary>
            /// Calling a null delegate throws, so each test must assign Wizard before calling Edit.
            /// </summary>
            public override VolumeConfig ShowVolumeWizard(VolumeConfig volumeConfig) { return Wizard(volumeConfig); }
            /// <summary>
            /// ConfirmDelete starts false, so a Delete made before the flag is set takes the
            /// declined path.
            /// </summary>
            public override bool AskUserToConfirmDelete() { return ConfirmDelete; }
        }

        /// <summary>
        /// Records error codes in Errors instead of showing a message box and answers every save
        /// prompt with Yes, so no dialog blocks the test thread.
        /// </summary>
        private class TestVolumeWizard : VolumeWizard
        {
            public readonly List<int> Errors = new List<int>();
            public TestVolumeWizard(VolumeConfig volumeConfig) : base(volumeConfig) { }
            public VolumeWizardPresenter P { get { return Presenter; } }
            public override void ShowUserError(int errorCode, string message) { Errors.Add(errorCode); }
            public override DialogResult AskToSaveChanges() { return DialogResult.Yes; }
        }

        /// <summary>
        /// Works like TestVolumeView and also collects the codes the protection page reports, such
        /// as the duplicate refusals checked in
        /// ProtectionRefusesDuplicatesAndKeepsListWhenCancelled.
        /// </summary>
        private class TestProtectionView : ProtectionView
        {
            public readonly List<int> Errors = new List<int>();
            public Func<SnapConfig, SnapConfig> Wizard;
            public bool ConfirmDelete;
            public ProtectionPresenter P { get { return Presenter; } }
            public override SnapConfig ShowProtectionWizard(SnapConfig snapConfig) { return Wizard(snapConfig); }
            public override void ShowUserError(int errorCode, string message) { Errors.Add(errorCode); }
            public override bool AskUserToConfirmDelete() { return ConfirmDelete; }
        }

        private class TestProtectionWizard : ProtectionWizard
        {
            public readonly List<int> Errors = new List<int>();
            public TestProtectionWizard(SnapConfig snapConfig) : base(snapConfig) { }
            public ProtectionWizardPresenter P { get { return Presenter; } }
            public override void ShowUserError(int errorCode, string message) { Errors.Add(errorCode); }
            public override DialogResult AskToSaveChanges() { return DialogResult.Yes; }
        }

        /// <summary>
        /// Yields every descendant depth first, each control before its own children, but not root
        /// itself. Wizard fields sit inside tab pages and panels, so searching only the top-level
        /// Controls would miss them.
        /// </summary>
        private static IEnumerable<Control> All(Control root)
        {
            return root.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
        }

        private static T Find<T>(Control root, string name) where T : Control
        {
            // First throws InvalidOperationException when no control of type T has that Name, so a
            // renamed field fails the test at the lookup.
            return All(root).OfType<T>().First(c => c.Name == name);
        }

        private static void Login(Form wizard, string host, string password)
        {
            // The user name is always admin, which matches the template's login, so tests vary
            // only the host and the password.
            Find<TextBox>(wizard, "hostTextBox").Text = host;
            Find<TextBox>(wizard, "usernameTextBox").Text = "admin";
            Find<TextBox>(wizard, "passwordTextBox").Text = password;
        }

        private static void Click(Control view, string button)
        {
            // PerformClick raises Click only when the button can be selected, which needs it
            // enabled and its form shown. This is why the list test hosts the view in a shown
            // Form.
            Find<Button>(view, button).PerformClick();
        }

        private static string[] Column(ListView list, int column)
        {
            // Reads the text of the given sub-item for every row, in list order.
            return list.Items.Cast<ListViewItem>().Select(i => i.SubItems[column].Text).ToArray();
        }

        /// <summary>
        /// Login, pick the first listed relationship, NDMP; the result of Finish.
        /// </summary>
        private static SnapConfig RunProtectionWizard(SnapConfig snapConfig)
        {
            using (var wizard = new TestProtectionWizard(snapConfig))
            {
                // Show returns at once, unlike ShowDialog, so the test can fill fields and call
                // Next itself.
                wizard.Show();
                Login(wizard, "127.0.0.1", "pw");
                wizard.P.Next();
                // The wizard lists only relationships of the type in snapConfig, so the first row
                // is home_mirror for a SnapMirror and home_vault for a SnapVault.
                Find<ListViewEx>(wizard, "snapConfigListView").Items[0].Selected = true;
                wizard.P.Next();
                Find<TextBox>(wizard, "ndmpPasswordTextBox").Text = "np";
                wizard.P.Next();
                Assert.Empty(wizard.Errors);
                // Behaves like a modal wizard: the edited SnapConfig only on OK, and null
                // otherwise, which the presenter treats as a cancel.
                return wizard.DialogResult == DialogResult.OK ? wizard.SnapConfig : null;
            }
        }

        [Fact]
        public void PrimaryStorageIsEditedThroughWizardAndDeleted()
        {
            // The view is never shown; Find still reaches its labels, and presenter calls need no
            // window.
            var view = new TestVolumeView { Config = _config };
            view.Wizard = volumeConfig =>
            {
                using (var wizard = new TestVolumeWizard(volumeConfig))
                {
                    wizard.Show();
                    Login(wizard, "127.0.0.1", "pw");
                    // The first Next logs in and fills the volume list; only home is offered
                    // because the two dp volumes are left out.
                    wizard.P.Next();
                    var volumes = Find<ListViewEx>(wizard, "volumeListView");
                    Assert.Equal(new[] { "home" }, Column(volumes, 0));
                    // Next with no row selected keeps the wizard on the Volume tab and records no
                    // code, as the later Assert.Empty confirms.
                    wizard.P.Next();
                    Assert.Equal(VolumeWizardTabs.Volume, wizard.GetCurrentTab());
                    volumes.Items[0].Selected = true;
                    wizard.P.Next();
                    Assert.Equal("127.0.0.1", Find<ComboBox>(wizard, "ndmpAddressComboBox").Text);
                    Assert.Equal("ndmpuser", Find<ComboBox>(wizard, "ndmpUserComboBox").Text);
                    Find<TextBox>(wizard, "ndmpPasswordTextBox").Text = "np";
                    // Next on the NDMP tab finishes; np matches the template's ndmpLogins, so the
                    // wizard closes with OK.
                    wizard.P.Next();
                    Assert.Empty(wizard.Errors);
                    Assert.Equal(DialogResult.OK, wizard.DialogResult);
                    return wizard.VolumeConfig;
                }
            };
            // Edit runs the Wizard delegate and, on a non-null result, saves the settings and
            // refreshes the labels. The file is read through a fresh ServiceConfiguration, so only
            // what was written counts.
            view.P.Edit();

            var saved = new ServiceConfiguration(_config.Filename).VolumeConfig;
            Assert.Equal("home", saved.Volume);
            Assert.Equal("svm1", saved.VfilerOrVserver);
            Assert.Equal("127.0.0.1", saved.Connection.Hostname);
            Assert.Equal("np", saved.NdmpCredential.Password);
            Assert.Equal("home", Find<Label>(view, "volumeValueLabel").Text);
            Assert.Equal("ndmpuser", Find<Label>(view, "ndmpUserValueLabel").Text);

            // ConfirmDelete is still false, so this Delete is declined and the volume stays.
            view.P.Delete();
            Assert.Equal("home", _config.VolumeConfig.Volume);
            view.ConfirmDelete = true;
            // Once confirmed, the delete clears the volume in the saved file and blanks the page's
            // labels.
            view.P.Delete();
            Assert.Equal("", new ServiceConfiguration(_config.Filename).VolumeConfig.Volume);
            Assert.Equal("", Find<Label>(view, "hostValueLabel").Text);
        }

        [Fact]
        public void VolumeWizardStopsOnFailedLoginsAndCancelKeepsSettings()
        {
            _config.VolumeConfig.Connection.Hostname = "127.0.0.3";
            _config.Save();
            using (var wizard = new TestVolumeWizard(_config.VolumeConfig))
            {
                wizard.Show();
                // The stored settings hold only a host, and this Next records no error code.
                wizard.P.Next();
                Assert.Empty(wizard.Errors);
                // Cancel stays reachable while a field is in error.
                Find<TextBox>(wizard, "usernameTextBox").Select();
                Find<Button>(wizard, "cancelButton").Select();
                Assert.Equal("cancelButton", wizard.ActiveControl.Name);
                Login(wizard, "127.0.0.9", "pw");
                wizard.P.Next();
                Login(wizard, "127.0.0.1", "wrong");
                wizard.P.Next();
                Assert.Equal(new[] { 1002, 1001 }, wizard.Errors);
                Assert.Equal(VolumeWizardTabs.Login, wizard.GetCurrentTab());

                Login(wizard, "127.0.0.1", "pw");
                wizard.P.Next();
                Find<ListViewEx>(wizard, "volumeListView").Items[0].Selected = true;
                wizard.P.Next();
                // With the right login and volume the wizard reaches the NDMP tab, where a wrong
                // NDMP password adds 1012 and neither advances nor closes with OK.
                Find<TextBox>(wizard, "ndmpPasswordTextBox").Text = "wrong";
                wizard.P.Next();
                Assert.Equal(new[] { 1002, 1001, 1012 }, wizard.Errors);
                Assert.Equal(VolumeWizardTabs.NDMP, wizard.GetCurrentTab());
                Assert.NotEqual(DialogResult.OK, wizard.DialogResult);
            }

            // A null result acts as a cancelled wizard, and Edit must then leave the saved host at
            // 127.0.0.3.
            var view = new TestVolumeView { Config = _config, Wizard = volumeConfig => null };
            view.P.Edit();
            Assert.Equal("127.0.0.3", new ServiceConfiguration(_config.Filename).VolumeConfig.Connection.Hostname);
        }

        [Fact]
        public void ProtectionListIsAddedEditedMovedAndDeleted()
        {
            // A shown Form is needed because Click relies on PerformClick, which ignores buttons
            // that cannot be selected.
            using (var form = new Form())
            {
                var view = new TestProtectionView { Wizard = RunProtectionWizard };
                form.Controls.Add(view);
                form.Show();
                view.Config = _config;
                var list = Find<ListViewEx>(view, "snapConfigListView");

                // Each add runs RunProtectionWizard for a new entry of that type, so the rows
                // appear in add order.
                Click(view, "addSnapMirrorButton");
                Click(view, "addSnapVaultButton");
                // The columns are type, destination volume, and the relationship's vserver:volume
                // destination.
                Assert.Equal(new[] { "SnapMirror", "SnapVault" }, Column(list, 0));
                Assert.Equal(new[] { "home_mirror", "home_vault" }, Column(list, 1));
                Assert.Equal(new[] { "svm1:home_mirror", "svm1:home_vault" }, Column(list, 2));

                list.SelectedIndex = 0;
                // Moving row 0 down swaps it with row 1, keeps it selected at its new index and
                // saves at once, so the file already holds SnapMirror at index 1.
                Click(view, "moveDownButton");
                Assert.Equal(new[] { "SnapVault", "SnapMirror" }, Column(list, 0));
                Assert.Equal(1, list.SelectedIndex);
                Assert.Equal(SnapConfigType.SnapMirror, new ServiceConfiguration(_config.Filename).SnapConfigs[1].Type);
                Click(view, "moveUpButton");
                Assert.Equal(new[] { "SnapMirror", "SnapVault" }, Column(list, 0));
                Assert.Equal(0, list.SelectedIndex);

                // This Wizard has no UI: it returns a changed clone, so the entry passed in stays
                // untouched until the presenter accepts the result.
                view.Wizard = snapConfig =>
                {
                    var edited = snapConfig.Clone();
                    edited.NdmpCredential.Password = "changed";
                    return edited;
                };
                // Edit works on the selected row, index 0 after the move up, and saves what the
                // Wizard returns.
                Click(view, "editButton");
                Assert.Equal("changed", new ServiceConfiguration(_config.Filename).SnapConfigs[0].NdmpCredential.Password);

                list.SelectedIndex = 1;
                // The first click is declined because ConfirmDelete is false; the second removes
                // row 1, the vault, and saves one entry.
                Click(view, "deleteButton");
                Assert.Equal(2, list.Items.Count);
                view.ConfirmDelete = true;
                Click(view, "deleteButton");
                Assert.Equal(new[] { "SnapMirror" }, Column(list, 0));
                Assert.Single(new ServiceConfiguration(_config.Filename).SnapConfigs);
                Assert.Empty(view.Errors);
            }
        }

        [Fact]
        public void ProtectionRefusesDuplicatesAndKeepsListWhenCancelled()
        {
            // Presenter methods are called directly, so this view needs no form.
            var view = new TestProtectionView { Config = _config, Wizard = RunProtectionWizard };
            var presenter = view.P;
            presenter.AddSnapMirror();
            presenter.AddSnapVault();
            // The third add runs the real wizard again, which picks home_mirror once more; the
            // presenter refuses it with 1020 and keeps two entries.
            presenter.AddSnapMirror();
            Assert.Equal(new[] { 1020 }, view.Errors);

            // Editing row 1, the vault, into a copy of row 0 would duplicate the mirror and is
            // refused with 1021.
            view.Wizard = snapConfig => _config.SnapConfigs[0].Clone();
            presenter.Edit(1);
            // With a null result, the add and the edit that follow change nothing and report
            // nothing, as the error list and the saved types show.
            view.Wizard = snapConfig => null;
            presenter.AddSnapVault();
            presenter.Edit(0);
            Assert.Equal(new[] { 1020, 1021 }, view.Errors);
            var saved = new ServiceConfiguration(_config.Filename).SnapConfigs;
            Assert.Equal(new[] { SnapConfigType.SnapMirror, SnapConfigType.SnapVault }, saved.Select(s => s.Type));

            using (var wizard = new TestProtectionWizard(new SnapConfig { Type = SnapConfigType.SnapMirror }))
            {
                wizard.Show();
                Login(wizard, "127.0.0.3", "pw");
                wizard.P.Next();
                Assert.Equal(new[] { 1010 }, wizard.Errors);
                Assert.Equal(ProtectionWizardTabs.Login, wizard.GetCurrentTab());
            }
        }
    }
}
