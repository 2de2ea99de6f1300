/*
 * Wraps any object with an enabled flag that raises both PropertyChanged and IsEnabledChanged. An
 * optional dependency links two such objects one way: when the dependency is disabled, this one is
 * disabled too, but re-enabling the dependency does not re-enable it. A language change
 * re-announces Object so bindings reread any localized text.
 */
using AltaRo.Communication;
using System;
using System.ComponentModel;

namespace AltaRo.Common
{
    public class SelectableObject<T> : ExtendedViewModelBase, ISelectable
    {
        private bool _isEnabled;


        public event EventHandler<EventArgs<bool>> IsEnabledChanged;
        public bool IsEnabled 
        {
            get { return _isEnabled; }
            set
            {
                _isEnabled = value;
                RaisePropertiesChanged("IsEnabled");
                IsEnabledChanged?.Invoke(this, new EventArgs<bool>(value));
            }
        }

        /// <summary>
        /// Gets the Source data object
        /// </summary>
        public T Object { get; private set; }

        public SelectableObject<T> DependencyObject { get; private set; }

        public SelectableObject(T o, bool isSelected = false)
            :this(o, null, isSelected)
        {
        }

        /// <summary>
        /// Creates a selectable object that can optionally be dependent on another
        /// </summary>
        /// <param name="o"></param>
        /// <param name="dependencyObject"></param>
        /// <param name="isSelected"></param>
        public SelectableObject(T o, SelectableObject<T> dependencyObject,bool isSelected = false)
        {
            Object = o;
            // Set before the dependency is attached, so construction does not check the
            // dependency's state; an object created enabled under a disabled dependency stays
            // enabled.
            IsEnabled = isSelected;
            DependencyObject = dependencyObject;
            if (DependencyObject != null)
                DependencyObject.PropertyChanged += DependencyObject_PropertyChanged;

            // Requires LanguageManagerBase.Instance to exist when the object is created.
            LanguageManagerBase.Instance.LanguageChangedEvent += OnLanguageChanged;
        }

        void OnLanguageChanged(object sender, LanguageChangedEventArgs e)
        {
            RaisePropertiesChanged("Object");
        }
        void DependencyObject_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Reacts only to the dependency turning off while this object is on, and copies its
            // false value.
            if (e.PropertyName == "IsEnabled" && !DependencyObject.IsEnabled && IsEnabled)
                IsEnabled = DependencyObject.IsEnabled;
        }
    }
}
