/*
 * Bundles the communication and general settings into one configuration object that can be copied
 * and persisted. Save and Load hand the same settings store to each part in turn, communication
 * first and then general.
 */
using System;
using System.Configuration;

namespace AltaRo.Framework.Model
{
    public class AppConfiguration : ICloneable, IAppSerialize
    {
        public CommunicationSettings CommunicationSettings { get; private set; }

        public GeneralSettings GeneralSettings { get; private set; }

        public object Clone()
        {
            // Each non-null part is replaced by the result of its own Clone, cast back to its
            // type. A null part stays null.
            return new AppConfiguration()
            {
                CommunicationSettings = CommunicationSettings != null ? CommunicationSettings.Clone() as CommunicationSettings : null,
                GeneralSettings = GeneralSettings != null ? GeneralSettings.Clone() as GeneralSettings : null
            };
        }

        public AppConfiguration()
        {
            CommunicationSettings = new CommunicationSettings();
            GeneralSettings = new GeneralSettings();
        }

        public void Save(ApplicationSettingsBase settings)
        {
            CommunicationSettings.Save(settings);
            GeneralSettings.Save(settings);
        }

        public void Load(ApplicationSettingsBase settings)
        {
            CommunicationSettings.Load(settings);
            GeneralSettings.Load(settings);
        }
    }
}
