/*
 * Exposes one property of a result's dependency as a custom-typed property of the result itself,
 * reading and writing straight through to the dependency's property at a fixed index.
 */
using System;

namespace RALMEFEN.ResultManager
{
    /// <summary>
    /// Result Property Using Dependency Object.
    /// </summary>
    [Serializable]
    public class DependencyResultConfigProperty<T> : ResultProperty where T : class
    {
        private IResult _result;
        private int _id;

        public DependencyResultConfigProperty(IResult result, string name, int id, bool mandatory)
            : base(name, EPropertyType.Custom, null, null, null, mandatory)
        {
            _result = result;
            _id = id;
        }

        public override object Value
        {
            get
            {
                // Returns null when no dependency is set or when the stored value is not a T.
                return _result.Dependency == null ? null : _result.Dependency.Properties[_id].Value as T;
            }

            set
            {
                // With no dependency the assignment is dropped and no change is raised.
                if (_result.Dependency != null)
                {
                    // On object operands != compares references, so an equal but distinct instance
                    // still counts as a change.
                    bool changed = _result.Dependency.Properties[_id].Value != value;
                    _result.Dependency.Properties[_id].Value = value;

                    if (changed)
                    {
                        OnDependencyChanged();
                    }

                    IsModified = true;
                    OnPropertyChanged("Value");
                }
            }
        }

        internal override void OnDependencyChanged()
        {
            T result = Value as T;
            System.Diagnostics.Trace.Assert(result == null || result is IResultCustomProperty, "Custom properties must implement IResultCustomProperty");
        }
    }
}
