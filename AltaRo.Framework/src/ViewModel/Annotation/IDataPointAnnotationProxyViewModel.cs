/*
 * An annotation that fronts an inner annotation and a set of base annotation view models. It adds
 * selection, an event for when that base set is replaced, coordinate format strings, a step that
 * attaches test info, and a validity check. The generic form adds typed Data and is covariant in
 * T.
 */
using System.Collections.Specialized;
using AltaRo.Common;
using AltaRo.Framework.Model;
using SciChart.Charting.Model.ChartSeries;

namespace AltaRo.Framework.ViewModel.Annotation {
    public interface IDataPointAnnotationProxyViewModel : IAnnotationModel {
        event System.EventHandler<NotifyCollectionChangedEventArgs> BaseAnnotationsReplaced;

        bool IsSelected { get; set; }

        bool IncludeInAllTest { get; }

        BaseAnnotationViewModel[] BaseAnnotationViewModels { get; }

        IAnnotationModel Annotation { get; }
        
        string XCoordinateStringFormat { get; }
        
        string YCoordinateStringFormat { get; }

        void AttachTestInfo(TestViewModel testViewModel);

        bool IsValid();
    }

    public interface IDataPointAnnotationProxyViewModel<out T> : IDataPointAnnotationProxyViewModel {
        T Data { get; }
    }
}
