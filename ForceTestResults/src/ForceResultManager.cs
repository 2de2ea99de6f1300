/*
 * Loads force-test results and hands them out, filtered per test. On first use, FilterResults
 * waits for the result manager to report Ready, reads Results.json from the application base
 * directory, and keeps each managed result that has an enabled constraint with a matching Id.
 * GetResults locks the cached list, loads it lazily, and drops results by category or by missing
 * data-source quantity types. CreateResult builds a fresh result from an existing one's metadata
 * and settings, bound to the given data sources.
 */
using RALMEFEN.GeneralPurposeResults;
using StandardUnits;
using RALMEFEN.ResultManager;
using System.Linq;
using Newtonsoft.Json;
using System.IO;
using System.Collections.Generic;
using RALMEFEN.Test.Common;

namespace ForceTestResults
{
    public class ForceResultManager
    {
        List<IForceResult> _resultSet = new List<IForceResult>();
        /// <summary>
        /// Keys are upper-case, which is why GetMappedGuid upper-cases its argument before the
        /// lookup; a hit returns the paired value in place of the given Id.
        /// </summary>
        static Dictionary<string, string> ResultIdMapper = new Dictionary<string, string>()
        {
            { "44F885AB-54E7-4DFC-993E-7D88F49AC534", "E1A2FC03-DEF5-4805-BDB0-5BE47876517B" },
            { "4A4B1E5F-E53B-42A5-B075-84CA17F3C7D5", "C62800D1-9968-4E5C-A9F1-31EDFDB4BDB9" },
        };

        public ForceResultManager()
        {
            // Combining a single path returns it unchanged, so the result manager is rooted at the
            // current working directory, while FilterResults reads Results.json from the base
            // directory; these two locations need not be the same.
            ResultManager = new ResultManager(Path.Combine([Environment.CurrentDirectory]));
        }

        public ResultManager ResultManager { get; }

        public string GetMappedGuid(string resultGuid)
        {
            // Lookup ignores the caller's casing because of ToUpper. An Id with no entry comes
            // back exactly as passed. A null argument throws at ToUpper.
            if (ResultIdMapper.TryGetValue(resultGuid.ToUpper(), out var newGuid))
                return newGuid;

            return resultGuid;
        }

        bool CanExclude(IForceResult result, DataSourceDescriptor[] dataSources, params string[] excludeGroups)
        {
            // A result is excluded if any of its categories equals an exclude group, or if it has
            // constraints and at least one constraint quantity is missing from every data source's
            // QuantityType. Example: constraints [Force] with only a Displacement source means
            // excluded.
            return (result.Categories.Any(r => excludeGroups.FirstOrDefault(s => s == r) != null)
                || (result.Constraints.Any() && result.Constraints.Any(p => dataSources.FirstOrDefault(d => d.QuantityType == p) == null)));
        }

        public IForceResult CreateResult(IForceResult result, DataSourceDescriptor[] dataSourceDescriptors)
        {
            // The new result takes its metadata from a result newly created by the result manager,
            // plus the unit, constraints, range constraints and annotation of the given result.
            var newResult = new ForceResult(ResultManager.CreateResult(result.Metadata), result.Unit, result.Constraints, result.RangeConstraints, result.Annotation);
            newResult.UpdateDataSource(dataSourceDescriptors);
            // Each call assigns a new random Id to the configuration, so two results created from
            // the same source have unequal configurations under ResultConfigBase.Equals.
            newResult.Configuration = new ResultValueConfig(newResult.Id.ToString(), newResult.Name, newResult.Unit.Symbol)
            {
                AnnotationType = result.Annotation,
                RangeCalculable = result.Rangeable,
                Id = Guid.NewGuid()
            };

            return newResult;
        }

        public IForceResult[] GetResults(string testType, DataSourceDescriptor[] dataSources, params string[] excludeGroups)
        {
            // The lock covers both the lazy load and the enumeration, so concurrent first calls
            // cannot fill the list twice.
            lock (_resultSet)
            {
                var results = new List<IForceResult>();
                // If loading yields no results, the list stays empty and the load is attempted
                // again on the next call.
                if (!_resultSet.Any())
                    FilterResults();

                // CanExclude runs only when exclude groups are given, so with none, the
                // data-source constraint check is skipped as well and every cached result is
                // returned.
                var excludeGroupEnabled = excludeGroups != null && excludeGroups.Any();

                _resultSet.ForEach(p =>
                {
                    if (!excludeGroupEnabled || !CanExclude(p, dataSources, excludeGroups))
                    {
                        results.Add(p);
                    }
                });

                return results.ToArray();
            }
        }

        private void FilterResults()
        {
            // Spins on the calling thread, holding the GetResults lock, until the manager status
            // becomes Ready.
            while (ResultManager.ReadyStatus != EResultStatus.Ready) { }

            string resultFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Results.json");
            var resultConstraints = JsonConvert.DeserializeObject<List<ResultConstraint>>(File.ReadAllText(resultFile));
            Array.ForEach(ResultManager.GetResults().ToArray(), p =>
            {
                // Pairs each managed result with the first enabled constraint whose Id equals the
                // result key. Results without one are left out.
                var constraint = resultConstraints.FirstOrDefault(q => q.IsEnabled && q.Id == p.Key);
                if (constraint != null)
                {
                    _resultSet.Add(new ForceResult(p.Value, constraint));
                }
            });
        }
    }
}
