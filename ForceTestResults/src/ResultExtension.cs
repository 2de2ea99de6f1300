/*
 * Builds localization keys from result metadata: spaces in the name are removed and a prefix is
 * added. For example, "Peak Force" gives "LOCResult_PeakForce", and the description key adds
 * "Description".
 */
using RALMEFEN.ResultManager;

namespace ForceTestResults
{
    public static class ResultExtension
    {
        public static string GetLocalizedName(this IResultMetadata result)
        {
            return "LOCResult_" + result.Name.Replace(" ", string.Empty);
        }

        public static string GetLocalizedDescription(this IResultMetadata result)
        {
            return "LOCResult_" + result.Name.Replace(" ", string.Empty) + "Description";
        }

        /// <summary>
        /// Produces the same key as GetLocalizedName.
        /// </summary>
        public static string GetLocalizedShortName(this IResultMetadata result)
        {
            return "LOCResult_" + result.Name.Replace(" ", string.Empty);
        }
    }
}
