/*
 * Code-behind whose menu handlers refresh statistics and change their decimal places, acting only
 * when an element's DataContext is a StatisticsViewModel and the control's is a TestViewModel.
 */
using System;
using System.Windows.Controls;
using System.Windows;

using AltaRo.Framework.ViewModel;

namespace AltaRo.Framework.Views
{
using System.Windows;
using System.Windows.Controls;

/// <summary>
/// Interaction logic for StatisticsView.xaml
/// </summary>
public partial class StatisticsView : UserControl
{
public StatisticsView()
{
this.InitializeComponent();
}

private void OnRefresh(object sender, RoutedEventArgs e)
{
       var context = (sender as FrameworkElement).DataContext as StatisticsViewModel;

if (context != null && this.DataContext is TestViewModel)
{
// Statistics are recomputed from the control's own TestViewModel.
context.UpdateStatistics(this.DataContext as TestViewModel);
}
}

private void OnDecimalPlaceChanged(object sender, RoutedEventArgs e)
{
var sendingMenuItem = sender as MenuItem;

if (sendingMenuItem != null)
{
var context = this.DockPanelMain.DataContext as StatisticsViewModel;

if (context != null && this.DataContext is TestViewModel)
{
// The menu Header gives the digit count, e.g. "2" sets DecimalPoints to 2.
context.DecimalPoints = Convert.ToInt32(sendingMenuItem.Header);
}
}
}
}
}
