/*
 * Tracks sign-in and download state for a cloud sync view through notifying properties that only
 * its commands change. Logging in needs nothing but a non-empty UserName. Logging out clears the
 * name and sets LogonRequired again, which the constructor also sets. The download command runs a
 * background task and updates IsDownloading and IsDownloadCompleted when it finishes.
 * AvailableTests reads the stored tests of the main view model.
 */
using AltaRo.Common;
using DevExpress.Mvvm.POCO;
using RALMEFEN.WPF.Common;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace AltaRo.Framework.ViewModel
{
    /// <summary>
    ///     Represents the view model for handling cloud synchronization operations.
    ///     Provides functionalities related to authentication, downloads, and commands for cloud synchronization.
    /// </summary>
    public class CloudSyncViewModel : ExtendedViewModelBase
    {
        private readonly MainViewModel _mainViewModel;
        private bool _hasLoggedIn;
        private string _username;
        private bool _logonRequired;
        private bool _isDownloading;
        private bool _isDownloadCompleted;

        public bool IsDownloadCompleted
        {
            get => _isDownloadCompleted;
            set
            {
                _isDownloadCompleted = value;
                RaisePropertiesChanged(nameof(IsDownloadCompleted));
            }
        }

        public bool IsDownloading
        {
            get => _isDownloading;
            set
            {
                _isDownloading = value;
                RaisePropertiesChanged(nameof(IsDownloading));
            }
        }

        /// <summary>
        /// Builds a new array on every read and is null when the main view model has no StoredTest
        /// collection.
        /// </summary>
        public TestViewModel[] AvailableTests => _mainViewModel.StoredTest?.ToArray();


        public bool LogonRequired
        {
            get => _logonRequired;
            set
            {
                _logonRequired = value;
                RaisePropertiesChanged(nameof(LogonRequired));
            }
        }

        public string UserName
        {
            get => _username;
            set
            {
                _username = value;
                RaisePropertiesChanged(nameof(UserName));
            }
        }

        public bool HasLoggedIn
        {
            get => _hasLoggedIn;
            set
            {
                _hasLoggedIn = value;
                RaisePropertiesChanged(nameof(HasLoggedIn));
            }
        }

        /// <summary>
        /// Each read of a command property creates a new RelayCommand. Sign-in is offered only
        /// while HasLoggedIn is false, and OnShowSignIn sets that flag directly.
        /// </summary>
        public ICommand ShowSignInCommand => new RelayCommand(OnShowSignIn, o => !HasLoggedIn);

        public ICommand LoginCommand => new RelayCommand(o =>
        {
            HasLoggedIn = true;
            LogonRequired = false;
        }, o => !string.IsNullOrEmpty(UserName));

        public ICommand LogoutCommand => new RelayCommand(o =>
        {
            HasLoggedIn = false;
            UserName = string.Empty;
            LogonRequired = true;
        }, o => HasLoggedIn);

        /// <summary>
        /// Sets IsDownloading at once, then a task waits five seconds. The continuation runs
        /// however the task ended, clearing IsDownloading and setting IsDownloadCompleted.
        /// </summary>
        public ICommand DownloadCommand => new RelayCommand(o =>
        {
            IsDownloading = true;
            var task = Task.Factory.StartNew(() =>
            {
                Thread.Sleep(5000);
            });

            task.ContinueWith((p) =>
            {
                IsDownloading = false;
                IsDownloadCompleted = true;
            });
        });
    

     

        private void OnShowSignIn(object obj)
        {
            HasLoggedIn = true;
        }

        /// <summary>
        /// LogonRequired starts true, and only LoginCommand clears it.
        /// </summary>
        public CloudSyncViewModel(MainViewModel mainViewModel)
        {
            _mainViewModel = mainViewModel;
            LogonRequired = true;
        }
    }

}
