/*
 * Common base for result limits, holding the enabled, show-on-graph and can-show-on-graph flags
 * with change notifications. Subclasses supply equality, cloning, copying, unit change and
 * data-row loading. Copy is built on Clone, and Reset clears both flags.
 */
using RALMEFEN.GeneralPurposeResults;
using RALMEFEN.ResultManager;
using System.Data;
using NLog;
using StandardUnits;
using TypedUnits;
using AltaRo.Common;

namespace ForceTestResults
{
    public abstract class ResultLimitBase : ExtendedViewModelBase, IResultLimit, ICloneable, ICopyable<IResultLimit>
    {
        bool _isEnabled;
        bool _showOnGraph;
        bool _canShowOnGraph = true;

        protected ResultLimitBase()
        {
            this._isEnabled = false;
            this._showOnGraph = false;
        }

        /// <summary>
        /// OnIsEnableChanged runs on every assignment, after SetProperty, even when the value is
        /// unchanged. Subclasses can use it to tie other flags to IsEnabled.
        /// </summary>
        public bool IsEnabled { get => _isEnabled; set { SetProperty(ref _isEnabled, value); OnIsEnableChanged(); } }
        public bool CanShowOnGraph { get => _canShowOnGraph; set => SetProperty(ref _canShowOnGraph, value); }
        public bool ShowOnGraph { get => _showOnGraph; set => SetProperty(ref _showOnGraph, value); }
        protected virtual void OnIsEnableChanged()
        {
        }

        public abstract bool AreEqual(IResultLimit limit);
        public abstract void ChangeTo(Unit unit);
        public abstract object Clone();
        public IResultLimit Copy()
        {
            // Returns null if a subclass's Clone gives an object that is not an IResultLimit.
            return Clone() as IResultLimit;
        }
        public abstract void CopyFrom(IResultLimit obj);
        public abstract void Load(DataRow dRow);
        public virtual void Reset()
        {
            this.IsEnabled = false;
            this.ShowOnGraph = false;
        }
    }
}
