/*
 * Describes a configurable device property: its kind, its allowed values or bounds, its default
 * and its associated command. Bounds and defaults are kept as strings whatever the PropertyType
 * is.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace RALMEFEN.DeviceAgent.Common
{
    public class Range
    {
        public string Minimum { get; set; }
        public string Maximum { get; set; }
    }

    public enum EPropertyType
    {
        None,
        Boolean,
        Numeric,
        String,
        Quantity
    }

    public class DeviceProperty
    {
        public string Name { get; set; }
        public List<string> ValueSet { get; set; }
        public EPropertyType PropertyType { get; set; }
        public Range Range { get; set; }
        public string DefaultValue { get; set; }
        public string Description { get; set; }
        public string QuantityType { get; set; }
        public string Command { get; set; }
    }
}
