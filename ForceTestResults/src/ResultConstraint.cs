/*
 * Shape of one Results.json entry read by ForceResultManager. Entries are matched to managed
 * results by Id, and only enabled ones count. Enum values, including each array item, are read and
 * written by name rather than by number.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using StandardUnits;

namespace ForceTestResults
{
    [Serializable]
    public class ResultConstraint
    {
        public Guid Id { get; set; }
        public bool IsEnabled { get; set; }
        public string Name { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public EQuantity Type { get; set; }

        [JsonProperty("Constraints", ItemConverterType = typeof(StringEnumConverter))]
        public EQuantity[] Constraints { get; set; }

        [JsonProperty("RangeConstraints", ItemConverterType = typeof(StringEnumConverter))]
        public EQuantity[] RangeConstraints { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public EAnnotation Annotation { get; set; }
    }
}
