/*
 * Exposes the general AverageResult result under the name Peeling Load in the Peel category, with
 * one Guid for both identifier arguments; all calculation comes from ResultSimpleAlias and
 * AverageResult.
 */
using System;
using RALMEFEN.ResultManager;
using RALMEFEN.GeneralPurposeResults;
using TypedUnits;
using RALMEFEN.ResultManager.Force;
using AltaRo.Common;
using StandardUnits;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ForceTestResults.PeelingResults
{
    public class PeelingLoad : ResultSimpleAlias<AverageResult>
    {
        internal static readonly Guid PeelingLoadResultId = new Guid("66A6F3EF-2A6B-4EAD-84C8-4EB0FBEC9420");

        public PeelingLoad()
            : base("Peeling Load", new CategoryList { "Peel" }, "Average load over the range", PeelingLoadResultId, PeelingLoadResultId, false)
        {
        }
    }
}
