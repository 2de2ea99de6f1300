/*
 * Pairs a DataSourceDescriptor with a connected flag and a model string so a view can bind to
 * them. IsConnected and Model raise change notifications through SetProperty, and Model can be set
 * only inside this assembly. Connection is fixed at construction, and QuantityType reads straight
 * from it.
 */
using AltaRo.Common;
using RALMEFEN.Test.Common;

using StandardUnits;

namespace AltaRo.Framework.Model
{
    public class DataSourceDescriptorState : ExtendedViewModelBase, IConnectionState<DataSourceDescriptor>
    {
        #region Fields
        private bool _isConnected;
        private string _model;
        #endregion Fields
        #region Properties
        public DataSourceDescriptor Connection { get; }

        public string Model
        {
            get => _model;
            internal set => SetProperty(ref _model, value);
        }

        public EQuantity QuantityType => Connection.QuantityType;

        public bool IsConnected
        {
            get => _isConnected;
            set => SetProperty(ref _isConnected, value);
        }
        #endregion Properties
        #region Constructors
        public DataSourceDescriptorState(DataSourceDescriptor ds, bool connected)
        {
            Connection = ds;
            IsConnected = connected;
        }
        #endregion
    }
}
