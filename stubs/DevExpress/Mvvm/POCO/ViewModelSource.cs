// Stand-in for DevExpress.Mvvm.POCO (DevExpress MVVM framework). ViewModelSource.Create builds the
// view model the expression names, protected constructor included; no POCO type is generated (the
// tree relies on no generated property or command). GetRequiredService throws when no service of
// the type is found through the view model's service containers.
using System.Linq;
using System.Linq.Expressions;

namespace DevExpress.Mvvm.POCO
{
    public static class ViewModelSource
    {
        public static T Create<T>(Expression<Func<T>> constructorExpression) where T : class
        {
            if (constructorExpression.Body is NewExpression newExpression)
            {
                var arguments = newExpression.Arguments.Select(a => Expression.Lambda(a).Compile().DynamicInvoke()).ToArray();
                return (T)newExpression.Constructor.Invoke(arguments);
            }
            return constructorExpression.Compile()();
        }
    }

    public static class POCOViewModelExtensions
    {
        public static T GetRequiredService<T>(this object viewModel) where T : class
        {
            var container = (viewModel as ISupportServices)?.ServiceContainer
                ?? throw new ArgumentException("The object does not support services.", nameof(viewModel));
            return container.GetService<T>()
                ?? throw new ServiceNotFoundException($"Service {typeof(T).Name} is not found.");
        }
    }
}
