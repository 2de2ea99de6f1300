using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using TypedUnits;
using AltaRo.Common;
using AltaRo.Framework.Model;

namespace AltaRo.Framework.ViewModel
{
#pragma warning disable 1591
  /// <summary>
  /// Describes the view model that contains all progress logic
  /// The idea here is the progress notification lives in a different thread than
  /// that where the task is being executed.
  /// </summary>
  public class ProgressViewModel : ExtendedViewModelBase, IProgress
  {
    #region Fields
    private string _title;
    private string _progressString;
    private double _progressPercent;
    private bool _isIndeterminateProgress;

    private IDialogService _dialogService;
    private Dispatcher _dispatcher;
    private ICommand _cancelCommand;

    private bool _hasCancelRequested;
    #endregion

    #region Events
    // Event raised when progress has been completed.
    public event EventHandler ProgressCompleted;
    #endregion

    #region Properties
    public string Title
    {
      get
      {
        return _title;
      }
      private set
      {
        _title = value;
        RaisePropertiesChanged("Title");
      }
    }

    /// <summary>
    /// Completion is signalled before the change notification, and once for every set at or above
    /// 100, not only on the first crossing.
    /// </summary>
    public double ProgressPercent
    {
      get
      {
        return _progressPercent;
      }
      private set
      {
        _progressPercent = value;
        if(_progressPercent >= 100)
        {
          OnProgressCompleted();
        }
        RaisePropertiesChanged("ProgressPercent");
      }
    }

    public string ProgressString
    {
      get
      {
        return _progressString;
      }
      private set
      {
        _progressString = value;
        RaisePropertiesChanged("ProgressString");
      }
    }

    public string CancellationText { get; set; }

    public bool HasCancelRequested
    {
      get
      {
        return _hasCancelRequested;
      }
      set
      {
        _hasCancelRequested = value;
        RaisePropertiesChanged("HasCancelRequested");
        // Re-posts the current values so the text switches between the normal progress text and
        // CancellationText as the flag changes.
        Update(ProgressPercent, ProgressString);
      }
    }

    public ICommand CancelCommand
    {
      get
      {
        return _cancelCommand;
      }
    }

    public bool CanCancel
    {
      get
      {
        return _cancelCommand != null ? _cancelCommand.CanExecute(null) : false;
      }
    }

    /// <summary>
    /// Gets whether or not a dialog service is currently operating on the view associated with this ViewModel
    /// </summary>
    public bool IsVisible
    {
      get
      {
        return _dialogService.IsVisible;
      }
    }

    /// <summary>
    /// Gets or sets whether the progress bar will be indeterminate.  
    /// If true, then the progress bar goes back and forth without indicating percent complete.  
    /// If false, the progress bar will increment in the usual manner indicating percent complete.
    /// </summary>
    public bool IsIndeterminateProgress
    {
      get
      {
        return _isIndeterminateProgress;
      }
      set
      {
        _isIndeterminateProgress = value;
        RaisePropertiesChanged("IsIndeterminateProgress");
      }
    }
    #endregion


    // Designer only
    public ProgressViewModel()
      : this(string.Empty, Application.Current.Dispatcher, null, null)
    {

    }

    /// <summary>
    /// Creates a progress view model
    /// </summary>
    public ProgressViewModel(string title, Dispatcher dispatcher, IDialogService dialogService, ICommand cancelCommand)
    {
      _title = title;
      _dispatcher = dispatcher;
      _dialogService = dialogService;
      _cancelCommand = cancelCommand;

      _isIndeterminateProgress = false;
      // Set through the property so the initial state is posted to the dispatcher; this requires
      // _dispatcher to be set first.
      HasCancelRequested = false;

      CancellationText = LanguageManagerBase.GetLocalizedString("LOCTest_RevertingBack");
    }

    public void UpdateProgressText(string text)
    {
      Update(ProgressPercent, text);
    }

    /// <summary>
    /// Can be called from a worker thread; the values are applied on the dispatcher thread later,
    /// so several quick calls end with the last one posted.
    /// </summary>
    public void Update(double percentage, string text)
    {
      RaisePropertiesChanged("CanCancel");

      // Since this has been called in the notification thread, we need to raise the associated events
      // in the thread associated with the target dispatcher.
      _dispatcher.BeginInvoke(new Action(() =>
      {
        ProgressPercent = percentage;
        ProgressString = !HasCancelRequested ? text : CancellationText;
      }));
    }

    public void ShowDialog()
    {
      if (_dialogService != null)
      {
        _dispatcher.BeginInvoke(new Action(() =>
        {
          _dialogService.ShowDialog(this);
        }));
      }
    }

    public void CloseDialog()
    {
      // Reset writes the fields directly and raises no change notification, so the dialog is not
      // redrawn with the cleared values.
      Reset();
      if (_dialogService != null)
      {
        _dispatcher.BeginInvoke(new Action(() =>
        {
          _dialogService.Close(0);
        }));
      }
    }

    public void Reset()
    {
      _hasCancelRequested = false;
      _progressPercent = 0;
      _progressString = string.Empty;
    }

    private void OnProgressCompleted()
    {
      // If there's anything listening on the ProgressCompleted event, let it know to do it's 
      // graceful thing.
      if (ProgressCompleted != null)
      {
        ProgressCompleted(this, EventArgs.Empty);
      }
    }
  }
}
