using System.Collections.Specialized;
using System.Configuration;
using System.Configuration.Internal;
using System.Linq;
using System.Reflection;

namespace Tests
{
    /// <summary>
    /// The test host's configuration, with the program's ServiceUrl setting (device agent, update
    /// service) pointed at a stand-in; the test projects that start one compile this file.
    /// </summary>
    internal class ServiceSettings : IInternalConfigSystem
    {
        private static readonly FieldInfo Current = typeof(ConfigurationManager).GetFields(BindingFlags.NonPublic | BindingFlags.Static).Single(p => p.FieldType == typeof(IInternalConfigSystem));
        private readonly IInternalConfigSystem _host = (IInternalConfigSystem)Current.GetValue(null);
        private readonly NameValueCollection _appSettings = new NameValueCollection();

        public static void Use(string url)
        {
            _ = ConfigurationManager.AppSettings;
            var settings = Current.GetValue(null) as ServiceSettings ?? new ServiceSettings();
            settings._appSettings["ServiceUrl"] = url;
            Current.SetValue(null, settings);
        }

        public object GetSection(string configKey) => configKey == "appSettings" ? _appSettings : _host.GetSection(configKey);

        public void RefreshConfig(string sectionName) => _host.RefreshConfig(sectionName);

        public bool SupportsUserConfig => _host.SupportsUserConfig;
    }
}
