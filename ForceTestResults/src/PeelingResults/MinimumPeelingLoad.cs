/*
 * Exposes the general ResultsAtMin result under the name Minimum Peeling Load in the Peel
 * category, passing one Guid for both identifier arguments; the calculation itself is inherited
 * through ResultSimpleAlias.
 */
using System;
using RALMEFEN.ResultManager;
using RALMEFEN.ResultManager.Force;
using RALMEFEN.GeneralPurposeResults;
using TypedUnits;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ForceTestResults.PeelingResults
{
    public class MinimumPeelingLoad : ResultSimpleAlias<ResultsAtMin>
    {
        internal static readonly Guid MinPeelingLoadResultId = new Guid("298266CA-171A-4CC1-A2FA-55F3B8509EE0");

        public MinimumPeelingLoad()
            : base("Minimum Peeling Load", new CategoryList { "Peel" }, "Smallest load over the range", MinPeelingLoadResultId, MinPeelingLoadResultId, true)
        {
        }
    }
}
