using AltaRo.Common;
using AltaRo.Framework.Enums;
using DevExpress.Mvvm;
using RALMEFEN.WPF.Common;
using System.Collections.Generic;
using System.Windows.Input;

namespace AltaRo.Framework.ViewModel
{
    /// <summary>
    ///     Abstract base class for handling commands and status updates within the context of test communication.
    ///     Provides functionality for command invocation and registration of event receivers.
    /// </summary>
    /// <remarks>
    ///     This class extends <see cref="DialogHelperObservableObject" /> and implements the observer
    ///     interface
    ///     for working with <see cref="ETestStatus" />.
    ///     It defines common commands such as Start, Stop, Pause, and Resume and manages a collection of receivers
    ///     to handle events related to status updates.
    /// </remarks>
    public abstract class TestCommunicationCommand : DialogHelperObservableObject, IObserver<ETestStatus>
    {
        public ICommand StartCommand { get; private set; }

        public ICommand StopCommand { get; private set; }

        public ICommand PauseCommand { get; private set; }

        public ICommand ResumeCommand { get; private set; }

        /// <summary>
        /// Subclasses deliver ETestStatus updates to these receivers; Register and Deregister keep
        /// each receiver in the list at most once.
        /// </summary>
        protected List<IReceiver<ETestStatus>> _testStatusEventReceivers;

        /// <summary>
        /// Start and Stop take a nullable bool parameter and the third argument turns on the
        /// DevExpress command manager, so their CanExecute is re-queried automatically; Pause and
        /// Resume are plain RelayCommands.
        /// </summary>
        public TestCommunicationCommand()
        {
            StartCommand = new DelegateCommand<bool?>(OnStart, CanStart, true);
            StopCommand = new DelegateCommand<bool?>(OnStop, CanStop, true);
            PauseCommand = new RelayCommand(OnPause, CanPause);
            ResumeCommand = new RelayCommand(OnResume, CanResume);
            _testStatusEventReceivers = new List<IReceiver<ETestStatus>>();
        }

        protected virtual bool CanResume(object obj)
        {
            return true;
        }

        protected virtual void OnResume(object obj)
        {
        }

        protected virtual bool CanPause(object obj)
        {
            return true;
        }

        protected virtual void OnPause(object obj)
        {
        }

        /// <summary>
        /// The defaults allow every command; subclasses override the Can and On hooks to add their
        /// own rules.
        /// </summary>
        protected virtual bool CanStart(bool? obj)
        {
            return true;
        }

        protected virtual void OnStart(bool? start)
        {
        }

        protected virtual bool CanStop(bool? obj)
        {
            return true;
        }

        protected virtual void OnStop(bool? stop)
        {
        }

        public void Register(IReceiver<ETestStatus> receiver)
        {
            // Duplicate registrations are ignored, so one Deregister call always removes a
            // receiver completely.
            if (!_testStatusEventReceivers.Contains(receiver)) _testStatusEventReceivers.Add(receiver);
        }

        public void Deregister(IReceiver<ETestStatus> receiver)
        {
            if (_testStatusEventReceivers.Contains(receiver)) _testStatusEventReceivers.Remove(receiver);
        }
    }
}
