// Stand-in for DevExpress.Mvvm.ServiceContainer and its kin (DevExpress MVVM framework): services
// are registered with or without a key and found in the owner's container first, then through the
// owner's parent view models. A keyed request finds only a service with that key; an unkeyed
// request prefers an unkeyed service.
using System.Collections.Generic;
using System.Linq;

namespace DevExpress.Mvvm
{
    public interface IServiceContainer
    {
        void RegisterService(object service);
        void RegisterService(string key, object service);
        void UnregisterService(object service);
        T GetService<T>() where T : class;
        T GetService<T>(string key) where T : class;
    }

    public class ServiceContainer : IServiceContainer
    {
        private readonly object _owner;
        private readonly List<KeyValuePair<string, object>> _services = new List<KeyValuePair<string, object>>();

        public ServiceContainer(object owner)
        {
            _owner = owner;
        }

        public void RegisterService(object service)
        {
            RegisterService(null, service);
        }

        public void RegisterService(string key, object service)
        {
            UnregisterService(service);
            _services.Add(new KeyValuePair<string, object>(key, service));
        }

        public void UnregisterService(object service)
        {
            _services.RemoveAll(p => p.Value == service);
        }

        public T GetService<T>() where T : class
        {
            return GetService<T>(null);
        }

        public T GetService<T>(string key) where T : class
        {
            var found = FindLocal<T>(key);
            if (found != null)
                return found;
            var parent = (_owner as ISupportParentViewModel)?.ParentViewModel as ISupportServices;
            return parent?.ServiceContainer.GetService<T>(key);
        }

        private T FindLocal<T>(string key) where T : class
        {
            var candidates = _services.Where(p => p.Value is T).ToList();
            if (!string.IsNullOrEmpty(key))
                return candidates.FirstOrDefault(p => p.Key == key).Value as T;
            return (candidates.FirstOrDefault(p => string.IsNullOrEmpty(p.Key)).Value
                    ?? candidates.FirstOrDefault().Value) as T;
        }
    }

    public class ServiceNotFoundException : Exception
    {
        public ServiceNotFoundException(string message) : base(message)
        {
        }
    }
}
