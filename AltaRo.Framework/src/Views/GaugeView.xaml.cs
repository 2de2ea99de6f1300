/*
 * A Metro dialog for picking a gauge capacity. Each radio button carries a GaugeCapacity in its
 * Tag, and checking it records that capacity. On OK, if nothing was recorded, the first capacity
 * already flagged selected in the view model's gauge list is used. That capacity then becomes the
 * only selected one, its gauge becomes the view model's selected gauge, and the dialog closes with
 * a true result.
 */
using AltaRo.Framework.Model;
using AltaRo.Framework.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace AltaRo.Framework.Views
{
    /// <summary>
    /// Interaction logic for GaugeView.xaml
    /// </summary>
    public partial class GaugeView : MahApps.Metro.Controls.MetroWindow
    {
        private GaugeCapacity _gaugeCapacity = null;

        public GaugeView()
        {
            InitializeComponent();
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            var vm = this.DataContext as ConfigurationViewModel;
            if (vm != null)
            {
                if (_gaugeCapacity == null)
                {
                    if (vm.GaugeList != null)
                    {
                        // find selected gauge...
                        foreach (Gauge g in vm.GaugeList)
                        {
                            var value = g.Capacities.Find(c =>  c.IsSelected == true );
                            if( value != null )
                            {
                                _gaugeCapacity = value;
                                break;
                            }
                        }
                    }

                }
                if (_gaugeCapacity != null)
                {
                    // Clearing every flag first leaves exactly one capacity selected across all
                    // gauges.
                    vm.GaugeList.ForEach(p => p.Capacities.ForEach(q => q.IsSelected = false));
                    _gaugeCapacity.IsSelected = true;
                    vm.SelectedGauge = _gaugeCapacity.Gauge;
                }
            }
            // The result is true even when no capacity was found or the data context is not a
            // ConfigurationViewModel.
            this.DialogResult = true;
        }

        private void OnGaugeIsChecked(object sender, RoutedEventArgs e)
        {
            var rb = sender as RadioButton;
            if (rb != null)
            {
                var gc = rb.Tag as GaugeCapacity;
                if (gc != null)
                {
                    _gaugeCapacity = gc;
                }

            }
        }
    }
}
