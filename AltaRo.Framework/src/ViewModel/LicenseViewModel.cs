/*
 * Tracks the application's license state for the UI and drives activation. TrackLicense runs a
 * check that re-arms a one-shot timer, so the license is polled about three seconds after each
 * check ends. LicenseStatus holds the last status published to the view, and each check compares
 * against it to spot a new expiry. A newly expired license brings up an error prompt, and if the
 * license is still expired afterwards the application shuts down. The activation dialog is opened
 * through LicenseDialogService with this object as its view model, and OnActivate or OnCancel end
 * it by setting DialogResult.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Windows;
using AltaRo.Common;
using AltaRo.Framework.License;
using DevExpress.Mvvm;
using NLog;

namespace AltaRo.Framework.ViewModel
{
    public class LicenseViewModel : DialogHelperObservableObject
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Created disabled; only VerifyLicense arms it, and only as a single shot, so timer-driven
        /// checks never overlap one another.
        /// </summary>
        private Timer _timer;
        private bool? _dialogResult;

        public bool? DialogResult
        {
            get => _dialogResult;
            set => SetProperty(ref _dialogResult, value);
        }

        public ELicenseStatus LicenseStatus { get; private set; }

        public int ExpireDays { get; internal set; }

        public System.Windows.Input.ICommand ActivateLicenseCommand
        {
            get { return new DelegateCommand(OnActivateLicense); }
        }

        public System.Windows.Input.ICommand ActivateCommand
        {
            get { return new DelegateCommand<string>(OnActivate); }
        }

        public System.Windows.Input.ICommand CancelCommand
        {
            get { return new DelegateCommand(OnCancel); }
        }

        public AltaRo.Common.IDialogService LicenseDialogService { get; internal set; }

        private void OnCancel()
        {
            DialogResult = false;
        }

        /// <summary>
        /// Decides how the dialog ends: true after a valid code, false when the user answers No to
        /// the error prompt, and null when they answer Yes, which leaves DialogResult unchanged so
        /// the dialog stays open for another try.
        /// </summary>
        private void OnActivate(string code)
        {
            string detail;
            bool? dialogResult = null;
            try
            {
                if (LicenseManager.Instance.IsValidCode(code, out detail))
                {
                    detail =
                        LanguageManagerBase.GetLocalizedString("LOCLicense_Activated") + ". " +
                        LanguageManagerBase.GetLocalizedString("LOCLicense_UpgradeMessage");
                    dialogResult = true;
                }
                else
                {
                    // The raw reason goes only to the log; the user sees a generic localized
                    // message.
                    _logger.Info("Activation failed due to " + detail);
                    detail = LanguageManagerBase.GetLocalizedString("LOCLicense_VerificationErrorMessage");
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Error occured while license activation...");
                detail = LanguageManagerBase.GetLocalizedString("LOCLicense_ErrorMessage");
            }

            if (dialogResult == true)
            {
                MessageBoxService.ShowMessage(detail,
                    LanguageManagerBase.GetLocalizedString("LOCLicense_Header"),
                    MessageButton.OK, MessageIcon.Asterisk);
            }
            else
            {
                if (MessageBoxService.ShowMessage(detail,
                        LanguageManagerBase.GetLocalizedString("LOCLicense_Header"),
                        MessageButton.YesNo, MessageIcon.Error) == MessageResult.No)
                    dialogResult = false;
            }

            DialogResult = dialogResult;
        }

        private void OnActivateLicense()
        {
            var ds = LicenseDialogService;
            // The window closes when DialogResult changes, so it opens with none.
            DialogResult = null;
            // Status is re-read only when the dialog reports true; a null service or any other
            // result leaves it as is.
            if (ds?.ShowDialog(this) == true)
                UpdateLicenseStatus();
        }

        /// <summary>
        /// Stores the current status and days, with a null day count stored as 0, and raises change
        /// notifications for both so bound views refresh.
        /// </summary>
        private void UpdateLicenseStatus()
        {
            _logger.Debug("Initalizing licensing...");

            LicenseStatus = LicenseManager.Instance.Status(out var expDays);
            switch (LicenseStatus)
            {
                case ELicenseStatus.Expired:
                    _logger.Info("license is expired");
                    break;

                case ELicenseStatus.Trial:
                    _logger.Debug($"Trial License. Days left {expDays}");
                    break;

                case ELicenseStatus.Success:
                    _logger.Debug("license is activated");
                    break;
            }

            ExpireDays = expDays ?? 0;
            RaisePropertiesChanged(nameof(LicenseStatus));
            RaisePropertiesChanged(nameof(ExpireDays));
        }

        private void VerifyLicense()
        {
            // The status is read into a local first, so the comparison below can tell whether it
            // changed since LicenseStatus was last stored.
            var status = LicenseManager.Instance.Status(out int? expDays);
            switch (status)
            {
                case ELicenseStatus.Expired:
                    _logger.Debug("License is expired...");
                    break;

                case ELicenseStatus.Trial:
                    _logger.Debug($"Trial License. Days left {expDays}");
                    break;

                case ELicenseStatus.Success:
                    _logger.Debug("license is activated");
                    break;
            }

            ExpireDays = expDays ?? 0;

            // Prompts only on the transition into Expired; if the stored status was already
            // Expired, no message is shown and the check goes straight to the shutdown test below.
            if (status != LicenseStatus && status == ELicenseStatus.Expired)
            {
                string appName = Assembly.GetEntryAssembly()?.GetName().Name;

                var result = MessageResult.Cancel;
                var message = LanguageManagerBase.GetLocalizedString("LOCLicense_DongleLicenseError");

                // Repeats on the UI thread until the user picks Cancel, or picks OK after the
                // license is no longer expired; OK while it is still expired shows the prompt
                // again.
                do
                {
                    Application.Current.Dispatcher.Invoke((Action)(() =>
                    {
                        result = MessageBoxService.ShowMessage(message, appName, MessageButton.OKCancel, MessageIcon.Error);
                    }));
                }
                while (result != MessageResult.Cancel && (result != MessageResult.OK || LicenseManager.Instance.Status(out var _) == ELicenseStatus.Expired));
            }

            // Status is read afresh after the prompt: still expired shuts the application down on
            // the dispatcher, otherwise the new status is published.
            if (LicenseManager.Instance.Status(out expDays) == ELicenseStatus.Expired)
                Application.Current.Dispatcher.Invoke((Action)(() => Application.Current.Shutdown()));
            else
                UpdateLicenseStatus();

            // The next check starts 3000 ms after this one ends, including any time spent in the
            // prompt.
            _timer.Change(3000, Timeout.Infinite);
        }

        private void OnTimerTicked(object state)
        {
            VerifyLicense();
        }

        /// <summary>
        /// The first check runs on the caller's thread and later ones on timer threads, which is
        /// why the UI work in VerifyLicense goes through the dispatcher.
        /// </summary>
        public void TrackLicense()
        {
            VerifyLicense();
        }

        public LicenseViewModel()
        {
            _timer = new Timer(OnTimerTicked, null, Timeout.Infinite, Timeout.Infinite);
        }
    }
}
