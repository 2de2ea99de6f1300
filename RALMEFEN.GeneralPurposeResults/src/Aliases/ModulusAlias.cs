/*
 * Gives a modulus alias a new default ModulusConfig as its Configuration property at index 0. MOE,
 * ModulusStiffness and YoungsModulus copy it to AliasOf.
 */
using RALMEFEN.ResultManager;

namespace RALMEFEN.GeneralPurposeResults.Aliases
{
    internal class ModulusAlias
    {
        public static void Initialize(IResult alias)
        {
            var config = new ModulusConfig();
            alias.Properties[0] = new ResultProperty("Configuration",  EPropertyType.ModulusConfiguration, config, null, null, true);
        }
    }
}
