// Stand-in for DevExpress.Mvvm.UI.EventToCommand (DevExpress MVVM framework): runs Command each
// time the named event of the element it is declared on is raised; with a DispatcherPriority
// below Send, the command runs after the event, queued at that priority.
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using DevExpress.Mvvm.UI.Interactivity;

namespace DevExpress.Mvvm.UI
{
    public class EventToCommand : Behavior
    {
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register(nameof(Command), typeof(ICommand), typeof(EventToCommand), new PropertyMetadata(null));

        private EventInfo _event;
        private Delegate _handler;

        public string EventName { get; set; } = "Loaded";

        public DispatcherPriority DispatcherPriority { get; set; } = DispatcherPriority.Send;

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        protected override void OnAttached()
        {
            _event = AssociatedObject.GetType().GetEvent(EventName)
                ?? throw new ArgumentException($"{AssociatedObject.GetType().Name} has no event {EventName}.");
            var method = typeof(EventToCommand).GetMethod(nameof(OnEvent), BindingFlags.Instance | BindingFlags.NonPublic);
            _handler = Delegate.CreateDelegate(_event.EventHandlerType, this, method);
            _event.AddEventHandler(AssociatedObject, _handler);
        }

        protected override void OnDetaching()
        {
            _event?.RemoveEventHandler(AssociatedObject, _handler);
        }

        private void OnEvent(object sender, EventArgs e)
        {
            if (DispatcherPriority == DispatcherPriority.Send)
                Execute();
            else
                Dispatcher.BeginInvoke(DispatcherPriority, new Action(Execute));
        }

        private void Execute()
        {
            var command = Command;
            if (command != null && command.CanExecute(null))
                command.Execute(null);
        }
    }
}
