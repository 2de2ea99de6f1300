/*
 * Exposes the generic at-max result as a peel result with its own name, "Peel" category,
 * description and fixed result ID.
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
    [Serializable]
    public class MaximumPeelingLoad : ResultSimpleAlias<ResultsAtMax>
    {
        /// <summary>
        /// A fixed GUID literal, so this result has the same ID on every run.
        /// </summary>
        internal static readonly Guid MaxPeelingLoadResultId = new Guid("03F1DE6F-D226-44A4-BCC1-5AB8DFD4FCA1");

        public MaximumPeelingLoad()
            : base("Maximum Peeling Load", new CategoryList { "Peel" }, "Largest load over the range", MaxPeelingLoadResultId, MaxPeelingLoadResultId, true)
        {
        }
    }
}
