/*
 * Holds the outcome for one property name and value pair, plus a named collection of such outcomes
 * that also carries the shared response fields. The collection forwards every list operation to
 * its Properties list. It can nest further collections for attached data sources, the same way
 * DeviceInfo nests attached devices.
 */
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;

namespace RALMEFEN.DeviceAgent.Common
{
    public class PropertyResponse : IResponseStatus
    {
        public KeyValuePair<string, string> Property { get; set; }
        public bool IsSuccess { get; set; }
        public string Error { get; set; }
    }

    /// <summary>
    /// JsonObject makes Newtonsoft serialize this list type as an object with its properties
    /// instead of a JSON array. Count and IsReadOnly are ignored, so only data members are written.
    /// </summary>
    [JsonObject]
    public class PropertyResponseCollection : IList<PropertyResponse>, IResponse
    {
        public List<PropertyResponse> Properties { get; set; }
        public string Name { get; set; }
        public string UserId { get; set; }
        public long ChangedOn { get; set; }
        public bool IsSuccess { get; set; }
        public string Error { get; set; }

        public PropertyResponseCollection[] AttachedDataSourceProperties { get; set; }

        public PropertyResponseCollection()
        {
            Properties = new List<PropertyResponse>();
        }

        public PropertyResponseCollection(IEnumerable<PropertyResponse> items)
        {
            // Copies the given items into a new list, and a null sequence throws.
            Properties = new List<PropertyResponse>(items);
        }

        public IEnumerator<PropertyResponse> GetEnumerator()
        {
            return Properties.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Add(PropertyResponse item)
        {
            Properties.Add(item);
        }

        public void Clear()
        {
            Properties.Clear();
        }

        public bool Contains(PropertyResponse item)
        {
            return Properties.Contains(item);
        }

        public void CopyTo(PropertyResponse[] array, int arrayIndex)
        {
             Properties.CopyTo(array, arrayIndex);
        }

        public bool Remove(PropertyResponse item)
        {
             return Properties.Remove(item);
        }

        [JsonIgnore]
        public int Count => Properties.Count;

        [JsonIgnore]
        public bool IsReadOnly => ((IList)Properties).IsReadOnly;

        public int IndexOf(PropertyResponse item)
        {
            return Properties.IndexOf(item);
        }

        public void Insert(int index, PropertyResponse item)
        {
            Properties.Insert(index, item);
        }

        public void RemoveAt(int index)
        {
           Properties.RemoveAt(index);
        }

        /// <summary>
        /// An index outside 0 to Count-1 throws, as it does on the underlying list.
        /// </summary>
        public PropertyResponse this[int index]
        {
            get => Properties[index];
            set => Properties[index] = value;
        }

        public void AddRange(IEnumerable<PropertyResponse> responses)
        {
            Properties.AddRange(responses);
        }

        public void ForEach(System.Action<PropertyResponse> action)
        {
            Properties.ForEach(action);
        }
    }
}
