/*
 * Prepares an aliased result by storing a new X, the point result, in its first property and
 * selecting its first calculation.
 */
using RALMEFEN.ResultManager;

namespace RALMEFEN.GeneralPurposeResults.Aliases
{
    public class NonProportionalAlias<X> where X : new()
    {
        public static void Initialize(IResult aliasOf)
        {
            X prop = new X();
            aliasOf.Properties[0].Value = prop;
            aliasOf.Calculations[0].IsSelected = true;
        }
    }
}
