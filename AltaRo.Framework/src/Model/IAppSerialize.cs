/*
 * Saves and loads state through application settings; the interface is internal to this assembly.
 */
using System.Configuration;

namespace AltaRo.Framework.Model;

interface IAppSerialize
{
    void Save(ApplicationSettingsBase settings);
    
    void Load(ApplicationSettingsBase settings);
}
