// Stand-in for DevExpress.Utils, DevExpress.Utils.Localization and DevExpress.Utils.IoC (DevExpress
// common library): the three-state boolean, the replaceable localizer of a control's strings, and
// the container the report wizards resolve their settings from (one shared instance per type,
// made on first request, so what one caller removes the next one sees).
using System.Collections.Generic;

namespace DevExpress.Utils
{
    public enum DefaultBoolean
    {
        True,
        False,
        Default
    }
}

namespace DevExpress.Utils.Localization
{
    public abstract class XtraLocalizer<T> where T : struct
    {
        public static XtraLocalizer<T> Active { get; set; }

        public abstract string GetLocalizedString(T id);
    }
}

namespace DevExpress.Utils.IoC
{
    public class IntegrityContainer
    {
        private readonly Dictionary<Type, object> _instances = new Dictionary<Type, object>();

        public T Resolve<T>()
        {
            if (!_instances.TryGetValue(typeof(T), out var instance))
                _instances[typeof(T)] = instance = Activator.CreateInstance(typeof(T));
            return (T)instance;
        }
    }

    public class ViewModelSourceIntegrityContainer : IntegrityContainer
    {
    }
}
