using System.Reflection;
using AltaRo.Communication;
using AltaRo.Framework.Model;
using AltaRo.Framework.Properties;
using AltaRo.Framework.ViewModel;
using Xunit;

namespace DradeLix.Tests
{
    /// <summary>
    /// MainWindow.OnClosing's steps on the main view model (safe exit, the database closed, the
    /// configuration saved), and what the next start reads back. App, MainWindow and TestViewModel don't
    /// load under Mono, so no test is running; the view model gets the parts its constructor makes after
    /// the point where it stops under Mono, made the same way.
    /// </summary>
    [Collection("Program settings")]
    public class StartCloseTests
    {
        private static void Give(MainViewModel main, string field, object value) =>
            typeof(MainViewModel).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(main, value);

        [Fact]
        public void Closing_ClosesTheDatabase_AndSavesTheSettingsTheNextStartReads()
        {
            var main = ProgramHost.Main();
            var dataSource = new ForceTestDataSource();
            dataSource.SetConnection(false);
            var configuration = new ConfigurationViewModel(main.Communicator);
            var live = new LiveReadingViewModel(main.Communicator, dataSource, main.Sink());
            live.Load(Settings.Default);
            bool visible = !live.IsEnabled;
            int decimals = configuration.GeneralSettings.StatisticsDecimalCounts + 1;
            try
            {
                ProgramHost.Set(main, nameof(MainViewModel.LiveReadingViewModel), live);
                Give(main, "_forceTestDataSource", dataSource);
                Give(main, "_configurationViewModel", configuration);
                Give(main, "_statisticViewModel", new StatisticsViewModel(configuration.DefaultExportDirectory) { DecimalPoints = decimals });
                live.IsEnabled = visible;

                main.SafeExit();
                main.ForceTestDataSource.CloseConnection();
                main.SaveConfiguration();

                Assert.False(dataSource.IsOpen);
                Settings.Default.Reload();
                var next = new LiveReadingViewModel(main.Communicator, dataSource, main.Sink());
                next.Load(Settings.Default);
                Assert.Equal(visible, next.IsEnabled);
                Assert.Equal(decimals, new ConfigurationViewModel(new JallatixGaugeCommunication(null)).GeneralSettings.StatisticsDecimalCounts);
            }
            finally
            {
                Settings.Default.Reset();
                Settings.Default.Reload();
            }
        }
    }
}
