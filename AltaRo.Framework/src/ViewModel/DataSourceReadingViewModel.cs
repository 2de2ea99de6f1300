/*
 * Presents one attached data source for live display. It turns incoming readings into DisplayValue
 * using the ReadingFormat built in the constructor, and offers zero and return-to-zero commands.
 * When ReadingFormat's IsReadingSource or IsEnabled changes, both are relayed as events, and
 * IsReadingSource is also copied onto the descriptor's IsEnabled.
 */
using AltaRo.Common;
using AltaRo.Communication;
using AltaRo.Framework.Model;
using DevExpress.Mvvm;
using RALMEFEN.Jallatix.Devices;
using System;
using System.Windows.Input;
using TypedUnits;

namespace AltaRo.Framework.ViewModel
{
    public class DataSourceReadingViewModel : ExtendedViewModelBase
    {
        public event EventHandler<bool> IsReadingSourceChanged;

        public event EventHandler<bool> IsEnabledChanged;

        public string Name
        {
            get
            {
                return AttachedDataSource.Name;
            }
        }

        public StandardUnits.EQuantity QuantityType
        {
            get
            {
                return AttachedDataSource.DataSource.QuantityType;
            }
        }

        public AttachedDataSourceDescriptor AttachedDataSource { get; }

        public ReadingFormat ReadingFormat { get; }

        public string DisplayValue { get; private set; }

        public string GroupName
        {
            get
            {
                return AttachedDataSource.GroupName;
            }
        }

        /// <summary>
        /// Both command properties build a new DelegateCommand on each read.
        /// </summary>
        public ICommand ZeroCommand
        {
            get
            {
                return new DelegateCommand(OnZero);
            }
        }

        public ICommand ReturnToZeroCommand
        {
            get
            {
                return new DelegateCommand(OnRTZ);
            }
        }

        /// <summary>
        /// Only TCMDevice sources support return-to-zero; for any other attached source the command
        /// does nothing.
        /// </summary>
        private void OnRTZ()
        {
            if (AttachedDataSource.AttachedDataSource is TCMDevice tmc)
            {
                tmc.ReturnToZero();
            }
        }

        private void OnZero()
        {
            AttachedDataSource.Reset();
        }

        public DataSourceReadingViewModel(AttachedDataSourceDescriptor dataSource)
        {
            this.AttachedDataSource = dataSource;
            ReadingFormat = new ReadingFormat(dataSource.DataSource, true, 5);
            // Called before the handler is attached, so the descriptor's IsEnabled starts in step
            // with ReadingFormat. Nothing can be subscribed to the event yet at this point.
            OnIsReadingSourceChanged(ReadingFormat.IsReadingSource);
            ReadingFormat.PropertyChanged += OnReadingFormatPropertyChanged;
        }

        /// <summary>
        /// Only these two property names are relayed; other ReadingFormat changes are ignored.
        /// </summary>
        private void OnReadingFormatPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsReadingSource")
            {
                OnIsReadingSourceChanged(ReadingFormat.IsReadingSource);
            }
            else if (e.PropertyName == "IsEnabled")
            {
                OnIsEnabledChanged(ReadingFormat.IsEnabled);
            }
        }

        /// <summary>
        /// IsReadingSource on the format is what drives IsEnabled on the descriptor.
        /// </summary>
        private void OnIsReadingSourceChanged(bool enabled)
        {
            this.AttachedDataSource.IsEnabled = enabled;
            this.IsReadingSourceChanged?.Invoke(this, enabled);
        }

        private void OnIsEnabledChanged(bool e)
        {
            IsEnabledChanged?.Invoke(this, e);
        }

        /// <summary>
        /// A null reading clears the display. Otherwise the value is converted to
        /// ReadingFormat.Unit when one is set, multiplied by the polarity factor, and formatted.
        /// For example, 2.5 with factor -1 and format "0.00" gives "-2.50", with the decimal mark
        /// from NumberFormat. DisplayValue is raised in every case.
        /// </summary>
        public void UpdateReading(Amount reading)
        {
            if (reading != null)
            {
                if (ReadingFormat.Unit != null)
                {
                    DisplayValue = (reading.ConvertedTo(ReadingFormat.Unit).Value * ReadingFormat.PolarityMultiplicationFactor).ToString(ReadingFormat.Format, ReadingFormat.NumberFormat);
                }
                else
                {
                    DisplayValue = (reading.Value * ReadingFormat.PolarityMultiplicationFactor).ToString(ReadingFormat.Format, ReadingFormat.NumberFormat);
                }
            }
            else
            {
                DisplayValue = string.Empty;
            }

            RaisePropertiesChanged("DisplayValue");
        }
    }
}
