/*
 * Wraps one Calculation of a force result for binding; IsEnabled mirrors the calculation's
 * IsSelected flag, and CanDisplay stays false until UpdateFormattedName produces a non-empty name.
 */
using AltaRo.Common;
using ForceTestResults;
using RALMEFEN.ResultManager;


namespace AltaRo.Framework.ViewModel
{
    public class CalculationViewModel : ExtendedViewModelBase
    {
        public IForceResult ForceResult { get; }

        public Calculation Calculation { get; }

        public string Name => Calculation.Name;

        public string FormattedName { get; private set; }

        public bool CanDisplay => !string.IsNullOrEmpty(FormattedName);

        /// <summary>
        /// Uses Name as a format string filled from the result's CalculationNameParams, or from an
        /// empty array when those are null, so Name "Peak {0}" with ["5 N"] gives "Peak 5 N".
        /// </summary>
        public void UpdateFormattedName()
        {
            FormattedName = string.Format(Calculation.Name, ForceResult.Result.CalculationNameParams ?? []);
            RaisePropertiesChanged("FormattedName");
            RaisePropertiesChanged("CanDisplay");
        }

        public bool IsEnabled
        {
            get => Calculation.IsSelected;
            set
            {
                Calculation.IsSelected = value;
                RaisePropertiesChanged("IsEnabled");
            }
        }

        public CalculationViewModel(IForceResult forceResult, Calculation calculation)
        {
            ForceResult = forceResult;
            Calculation = calculation;
        }
    }
}
