using System.Net;
using System.Net.Sockets;
using System.Threading;
using AltaRo.Framework.ViewModel;
using DevExpress.Mvvm;
using DeviceAgent;
using GarvoNia.Updates.Objects;
using Xunit;

namespace DradeLix.Tests
{
    /// <summary>
    /// These tests change the process-wide service URL, so they run in the same non-parallel
    /// collection as the configuration tests.
    /// </summary>
    [Collection("Program settings")]
    public class AboutLicenseCloudTests
    {
        /// <summary>
        /// A Yes answer leaves DialogResult null so the user can try again; a No answer sets it to
        /// false.
        /// </summary>
        [Theory]
        [InlineData(MessageResult.Yes, null)]
        [InlineData(MessageResult.No, false)]
        public void Activation_WithNoDongle_IsRefused_AndOffersToTryAgain(MessageResult answer, bool? dialogResult)
        {
            ProgramHost.Start();
            var box = new MessageBox(answer);
            var license = new LicenseViewModel().With(box);

            license.ActivateCommand.Execute("0123456789ABCDEF");

            // Exactly one box is shown, and its text is the resource ID because the language
            // manager returns IDs unchanged.
            Assert.Equal(("LOCLicense_VerificationErrorMessage", MessageButton.YesNo, MessageIcon.Error), box.Shown.Single());
            Assert.Equal(dialogResult, license.DialogResult);

            // Opened again, the window closes on Cancel: DialogCloser closes it when DialogResult changes.
            var window = new ActivationWindow();
            // Set reaches the property by reflection, including non-public ones.
            ProgramHost.Set(license, nameof(LicenseViewModel.LicenseDialogService), window);
            license.ActivateLicenseCommand.Execute(null);
            Assert.True(window.Closed);
        }

        /// <summary>
        /// Cancels the dialog as soon as it is shown and records whether a DialogResult change was
        /// announced; the |= keeps Closed true once it is set, whatever property changes later.
        /// </summary>
        private class ActivationWindow : AltaRo.Common.IDialogService
        {
            public bool Closed;

            public bool? ShowDialog(object viewModel, params object[] args)
            {
                var license = (LicenseViewModel)viewModel;
                // The handler must be attached before CancelCommand runs, or the notification it
                // raises would pass unseen.
                license.PropertyChanged += (s, e) => Closed |= e.PropertyName == nameof(LicenseViewModel.DialogResult);
                license.CancelCommand.Execute(null);
                return license.DialogResult;
            }

            public bool IsVisible => false;

            public bool Close(int id) => false;
        }

        [Fact]
        public void About_ShowsTheProgramsVersion_AndTheUpdateServicesNewerRelease()
        {
            // MainViewModel's AboutCommand passes itself, which the About view model does not read.
            var about = new AboutUsViewModel(null);
            // The version is read from MainViewModel's assembly, the same assembly whose name the
            // update entry below uses.
            Assert.Equal(typeof(MainViewModel).Assembly.GetName().Version, about.Version);

            using (var agent = new AgentHost())
            {
                // An update for this product one major version above the running one must count as
                // newer.
                agent.ProductUpdates.Add(new ProductUpdateDetail { Product = typeof(MainViewModel).Assembly.GetName().Name, MajorVersion = about.Version.Major + 1 });
                ProgramHost.UseServiceAt(agent.Url);
                Assert.True(AboutUsViewModel.TryScanSoftwareUpdate(about.Version, out var newer));
                Assert.Equal(about.Version.Major + 1, newer.MajorVersion);
            }

            // With no update service there is no update.
            var unused = new TcpListener(IPAddress.Loopback, 0);
            // Binding to port 0 and then stopping leaves a free port with no listener on it, so
            // the update request fails.
            unused.Start();
            ProgramHost.UseServiceAt($"http://127.0.0.1:{((IPEndPoint)unused.LocalEndpoint).Port}/");
            unused.Stop();
            // A failed scan returns false and leaves the out value null.
            Assert.False(AboutUsViewModel.TryScanSoftwareUpdate(about.Version, out var update));
            Assert.Null(update);
        }

        [Fact]
        public void CloudSync_LogsInWithAName_OutAgain_AndDownloads()
        {
            // Before any user name is given, logon is required and Login cannot run.
            var cloud = new CloudSyncViewModel(null);
            Assert.True(cloud.LogonRequired);
            Assert.False(cloud.LoginCommand.CanExecute(null));

            cloud.UserName = "ana";
            cloud.LoginCommand.Execute(null);
            // Logging in clears LogonRequired and disables ShowSignInCommand.
            Assert.Equal((true, false), (cloud.HasLoggedIn, cloud.LogonRequired));
            Assert.False(cloud.ShowSignInCommand.CanExecute(null));

            cloud.LogoutCommand.Execute(null);
            // Logout empties UserName, so Login is disabled again until a name is typed.
            Assert.Equal((false, "", true), (cloud.HasLoggedIn, cloud.UserName, cloud.LogonRequired));
            Assert.False(cloud.LoginCommand.CanExecute(null));

            cloud.DownloadCommand.Execute(null);
            // Execute returns while the download is still running. The test then waits up to 10 s
            // for it to complete and expects IsDownloading to be cleared.
            Assert.True(cloud.IsDownloading);
            Assert.True(SpinWait.SpinUntil(() => cloud.IsDownloadCompleted, 10000));
            Assert.False(cloud.IsDownloading);
        }
    }
}
