using AltaRo.Framework.Enums;
using AltaRo.Framework.Model;
using NLog;
using RALMEFEN.Jallatix.Devices.Enums;
using RALMEFEN.Jallatix.Devices.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using TypedUnits;
using AltaRo.Common;
using System.Windows.Threading;
using AltaRo.Framework.ViewModel;
using RALMEFEN.Devices;
using Amount = TypedUnits.Amount;
using AltaRo.Communication;

namespace AltaRo.Framework.ViewModel
{
#pragma warning disable 1591
  /// <summary>
  /// Receives IForceDeviceEvents and passes them on to registered observers
  /// 
  /// Designed to reduce the passing of IDevice into all observers, who shouldn't be controlling the devices.
  /// Provides hook for the View to accept device events, and automatically handles sending the correct 
  /// IDevice events to the associated observers
  /// </summary>
  public class ReadingSink : ExtendedViewModelBase, IObserver<IReadingPacket[]>, IForceMeasuringEvents
  {
    #region Fields
    private MainViewModel _mainViewModel;
    private ICommunicator _communicator;

    private List<IReceiver<IReadingPacket[]>> _readingsReceiver;
    private Logger _logger = LogManager.GetCurrentClassLogger();
    #endregion

    

    internal ReadingSink(MainViewModel viewModel)
    {
      _mainViewModel = viewModel;
      _communicator = viewModel.Communicator;
      _readingsReceiver = new List<IReceiver<IReadingPacket[]>>();
    }


    /// <summary>
    /// Called when new readings are available from the communicator
    /// </summary>
    /// <param name="readings"></param>
    public void OnReadingReceived(IReadingPacket[] readings)
    {
      try
      {
        if (readings != null)
        {
          // An index loop over the live list; an exception in one receiver is logged and skips the
          // receivers after it for that batch.
          for (int i = 0; i < _readingsReceiver.Count; i++)
          {
            _readingsReceiver[i].Update(readings);
          }
        }
      }
      catch (Exception ex)
      {
        _logger.Error(ex.Message);
      }
    }

    /// <summary>
    /// Duplicate registrations are ignored, so each receiver gets every batch only once.
    /// </summary>
    public void Register(IReceiver<IReadingPacket[]> readingsReceiver)
    {
      if (!_readingsReceiver.Contains(readingsReceiver))
      {
        _readingsReceiver.Add(readingsReceiver);
      }
    }

    public void Deregister(IReceiver<IReadingPacket[]> readingsReceiver)
    {
      var index = _readingsReceiver.IndexOf(readingsReceiver);
      if (index > -1)
      {
        _readingsReceiver.RemoveAt(index);
      }
    }

    #region Methods
    /// <summary>
    /// Handle if a limit was reached on a test.    
    /// </summary>
    /// <param name="value"></param>
    public void OnLimitReached(Amount value)
    {
      // Device events go only to the selected test view model and are dropped while none is
      // selected.
      if (_mainViewModel.SelectedTestViewModel != null)
      {
        _mainViewModel.SelectedTestViewModel.OnLimitReached(value);
      }
    }

    public void OnLimitReached(IReadingPacket limitValue, bool limitOnGauge)
    {
      if (_mainViewModel.SelectedTestViewModel != null)
      {
        _mainViewModel.SelectedTestViewModel.OnLimitReached(limitValue, limitOnGauge);
      }
    }

    /// <summary>
    /// Handle if a break was detected on a test
    /// </summary>
    /// <param name="direction">a direction the break took, beyond the peak reading of the test</param>
    /// <param name="breakValue">the value on the gauge when the break occurred</param>
    public void OnBreakDetected(EPeak direction, IReadingPacket breakValue, bool breakOnGauge)
    {
      if (_mainViewModel.SelectedTestViewModel != null)
      {
        _mainViewModel.SelectedTestViewModel.OnBreakDetected(direction, breakValue, breakOnGauge);
      }
    }

    /// <summary>
    /// Send an overload event to each DeviceEvent observer
    /// </summary>
    public void OnOverloaded()
    {

      if (_mainViewModel.SelectedTestViewModel != null)
      {
        _mainViewModel.SelectedTestViewModel.OnOverloaded();
      }
      //Update views to show the 0 that is being displayed on IMLC for overload
      _readingsReceiver.ForEach(p => p.Update(null));
    }

    /// <summary>
    /// Handle if a test was stopped because auto return was triggered
    /// </summary>
    public void OnTestAutoStopped()
    {
      if (_mainViewModel.SelectedTestViewModel != null)
      {
        _mainViewModel.SelectedTestViewModel.OnTestAutoStopped();
      }
    }

    /// <summary>
    /// Handle an error response from the device.  
    /// </summary>
    /// <param name="error"></param>
    public void OnError(RALMEFEN.Jallatix.Devices.Enums.EResponseError error)
    {
      if (_mainViewModel.SelectedTestViewModel != null)
      { 
        _mainViewModel.SelectedTestViewModel.OnError(error);
      }
    }
    #endregion
  }

}
