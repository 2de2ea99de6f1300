// Stand-in for DevExpress.Mvvm.UI.ServiceBase (DevExpress MVVM framework): a service declared in a
// view's Interaction.Behaviors registers itself, under its ServiceKey, in the service container of
// the view's DataContext, and moves along when the DataContext changes. The view models find it
// there or through their parent view models.
using System.Windows;
using DevExpress.Mvvm.UI.Interactivity;

namespace DevExpress.Mvvm.UI
{
    public abstract class ServiceBase : Behavior
    {
        private ISupportServices _registeredIn;

        public string ServiceKey { get; set; }

        /// <summary>
        /// The window of the element the service is declared on, the owner of what it shows.
        /// </summary>
        protected Window OwnerWindow => AssociatedObject == null ? null : Window.GetWindow(AssociatedObject);

        protected override void OnAttached()
        {
            if (AssociatedObject is FrameworkElement element)
            {
                element.DataContextChanged += OnDataContextChanged;
                Register(element.DataContext);
            }
        }

        protected override void OnDetaching()
        {
            if (AssociatedObject is FrameworkElement element)
                element.DataContextChanged -= OnDataContextChanged;
            Register(null);
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Register(e.NewValue);
        }

        private void Register(object dataContext)
        {
            _registeredIn?.ServiceContainer.UnregisterService(this);
            _registeredIn = dataContext as ISupportServices;
            _registeredIn?.ServiceContainer.RegisterService(ServiceKey, this);
        }
    }
}
