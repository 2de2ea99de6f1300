/*
 * Keeps the annotations shown on a graph in step with several attached collections of data-point
 * proxies, each of which carries its own base annotations. Attach subscribes to a proxy
 * collection's changes, and every added, removed or replaced proxy has its base annotations added
 * to or removed from this collection. Proxies bound to test records are shown only while one of
 * those records is active, and a change of ActiveRecords swaps the records' calculated-result
 * collections in and out. Axis unit changes are pushed to every attached proxy. User-defined
 * proxies are mirrored into the current test's list of user-defined annotations.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using AltaRo.Common;
using AltaRo.Framework.Model;
using AltaRo.Framework.ViewModel.Annotation;
using SciChart.Charting.Common.Collections;
using SciChart.Charting.Model.ChartSeries;

namespace AltaRo.Framework.ViewModel
{
    /// <summary>
    /// Items hold only base annotations; the proxies themselves never become items and are reached
    /// through the attached collections.
    /// </summary>
    public class ObservableGraphAnnotations : ObservableCollection<IAnnotationViewModel>
    {
        /// <summary>
        /// Every collection passed to Attach and not yet released. It is searched for proxies by
        /// record, receives axis unit changes, and decides which items survive a Reset.
        /// </summary>
        private readonly List<ObservableCollection<IDataPointAnnotationProxyViewModel>> _dataAnnotationsList;
        private TestRecordViewModel[] _activeRecords;
        private GraphParamsViewModel _graphViewModel;

        public GraphParamsViewModel GraphParamsViewModel
        {
            get { return _graphViewModel; }
            set
            {
                var lastValue = _graphViewModel;
                _graphViewModel = value;
                // The setter always forwards; the equality check is done inside
                // OnGraphViewModelChanged.
                OnGraphViewModelChanged(lastValue, value);
            }
        }

        public TestRecordViewModel[] ActiveRecords
        {
            get { return _activeRecords; }
            set
            {
                var lastValue = _activeRecords;
                // The field is set before the callback so that CanAddAnnotation, called while
                // proxies are added, already sees the new records.
                _activeRecords = value;
                if (lastValue != value)
                {
                    OnActiveRecordsChanged(lastValue, value);
                }
            }
        }

        private void OnGraphViewModelChanged(GraphParamsViewModel oldValue, GraphParamsViewModel newValue)
        {
            if (oldValue != newValue)
            {
                // Moving the handler keeps only the current graph parameters subscribed: going
                // from A to B unhooks A and hooks B, and going to null just unhooks A.
                if (oldValue != null)
                    oldValue.GraphParameters.UnitChanged -= OnAxisUnitChanged;
                if (newValue != null)
                    newValue.GraphParameters.UnitChanged += OnAxisUnitChanged;
            }
        }

        private void OnAxisUnitChanged(object sender, GraphUnitChangedEventArgs e)
        {
            foreach (ObservableCollection<IDataPointAnnotationProxyViewModel> dataAnnotationList in _dataAnnotationsList)
            {
                // Any axis other than PrimaryX is treated as the Y axis, and the value comes from
                // the current graph view model, not from the sender.
                if(e.Axis == EAxis.PrimaryX)
                    dataAnnotationList.ForEach(p => p.XQuantityInfo = _graphViewModel.PrimaryXAxis.QuantityInfo);
                else
                    dataAnnotationList.ForEach(p => p.YQuantityInfo = _graphViewModel.PrimaryYAxis.QuantityInfo);
            }
        }

        private IDataPointAnnotationProxyViewModel[] GetRecordSpecificDataAnnotations(TestRecordViewModel[] testRecords)
        {
            // A null argument selects only the proxies bound to no record.
            if (testRecords == null)
                return _dataAnnotationsList.SelectMany(p => p.Where(q => q.TestRecords==null)).ToArray();

            // A proxy is selected when its TestRecords contains the TestRecord of any given view
            // model; for example, a proxy bound to {R1, R3} is selected for active records [R2,
            // R3].
            return _dataAnnotationsList.SelectMany(p => p.Where(q => testRecords.FirstOrDefault(vm => q.TestRecords!=null && q.TestRecords.Contains(vm.TestRecord)) != null)).ToArray();
        }

        private void OnActiveRecordsChanged(TestRecordViewModel[] lastActiveRecords, TestRecordViewModel[] currentActiveRecords)
        {
            if (lastActiveRecords != null && lastActiveRecords.Any())
            {
                // Old records are released before new ones are attached, so base annotations that
                // both sets share are first removed and then queued again.
                lastActiveRecords.ForEach(p => Release(p.CalculatedResultAnnotations));

                // Released collections are already gone from the attached list, so this finds only
                // record-bound proxies in other collections; RemoveFromGraph hides them but leaves
                // the test's user-defined list untouched.
                var dataAnnotations = GetRecordSpecificDataAnnotations(lastActiveRecords);
                if(dataAnnotations != null && dataAnnotations.Any())
                    RemoveFromGraph(dataAnnotations);
            }

            if (currentActiveRecords != null && currentActiveRecords.Any())
            {
                // Each Attach also re-offers proxies bound to no record; the Contains check in
                // AddBaseAnnotations keeps the ones already shown from being added twice.
                currentActiveRecords.ForEach(p => Attach(p.CalculatedResultAnnotations));

                // Record-bound proxies are not shown by Attach, so they are added here once the
                // new records are active.
                var dataAnnotations = GetRecordSpecificDataAnnotations(currentActiveRecords);
                if (dataAnnotations != null && dataAnnotations.Any())
                    OnAnnotationAdded(dataAnnotations);
            }
        }

        private bool CanAddAnnotation(IDataPointAnnotationProxyViewModel annotationViewModel)
        {
            // A proxy bound to records is shown only if an active record is among them: bound to
            // {R1} with active [R2] gives false, and no active records at all also gives false.
            if (annotationViewModel.TestRecords != null)
                return _activeRecords?.FirstOrDefault(p => annotationViewModel.TestRecords.Contains(p.TestRecord)) != null;
            else

                return true;
        }

        public ObservableGraphAnnotations(GraphParamsViewModel graphParamsExtendedViewModel)
        {
            _dataAnnotationsList = new List<ObservableCollection<IDataPointAnnotationProxyViewModel>>();
            // Set through the property so that the unit-change subscription is made.
            GraphParamsViewModel = graphParamsExtendedViewModel;
        }

        /// <summary>
        /// Attach annotationcollection to the series owner
        /// </summary>
        /// <param name="annotationCollection"></param>
        public void Attach(ObservableCollection<IDataPointAnnotationProxyViewModel> annotationCollection)
        {
            _dataAnnotationsList.Add(annotationCollection);
            // Removing before adding keeps a single handler even when the same collection is
            // attached again.
            annotationCollection.CollectionChanged -= OnCollectionChanged;
            annotationCollection.CollectionChanged += OnCollectionChanged;

            // Only proxies bound to no record, taken from every attached collection, are shown
            // here.
            var dataAnnotations = GetRecordSpecificDataAnnotations(null);
            OnAnnotationAdded(dataAnnotations);
        }

        public void Release(ObservableCollection<IDataPointAnnotationProxyViewModel> annotationCollection)
        {
            if (annotationCollection != null)
            {
                _dataAnnotationsList.Remove(annotationCollection);
                annotationCollection.CollectionChanged -= OnCollectionChanged;

                // Every proxy of the released collection loses its base annotations, and its
                // user-defined entries are dropped from the test.
                OnAnnotationRemoved(annotationCollection.ToArray());
            }
        }

        private void OnBaseAnnotationReplaced(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Old base annotations are removed before the new ones are added; the replacement does
            // not re-check CanAddAnnotation.
            RemoveBaseAnnotations(e.OldItems?.Cast<IAnnotationViewModel>());
            AddBaseAnnotations(e.NewItems?.Cast<IAnnotationViewModel>());
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    OnAnnotationAdded(e.NewItems);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    OnAnnotationRemoved(e.OldItems);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    OnAnnotationReplaced(e.OldItems, e.NewItems);
                    break;
                case NotifyCollectionChangedAction.Move:
                    OnAnnotationMoved(e.OldItems, e.NewItems);
                    break;
                // For a Reset, OldItems is null, so shown base annotations that no attached
                // collection still holds are removed instead.
                case NotifyCollectionChangedAction.Reset:
                    OnAnnotationRemoved(e.OldItems);
                    // The list is built with ToArray before any removal starts, because removing
                    // changes Items.
                    RemoveBaseAnnotations(Items.Except(_dataAnnotationsList.SelectMany(p => p).SelectMany(p => p.BaseAnnotationViewModels ?? Enumerable.Empty<IAnnotationViewModel>())).ToArray());
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void OnAnnotationMoved(IList eOldItems, IList eNewItems)
        {
            // A move changes only the order, the shown annotations stay the same
        }

        private void OnAnnotationReplaced(IList eOldItems, IList eNewItems)
        {
            OnAnnotationRemoved(eOldItems);
            OnAnnotationAdded(eNewItems);
        }

        /// <summary>
        /// Each add is sent to the UI dispatcher and awaited one after another, so callers return
        /// before the adds finish. The Contains check makes repeated adds harmless.
        /// </summary>
        private async void AddBaseAnnotations(IEnumerable<IAnnotationViewModel> baseAnnotations)
        {
            if (baseAnnotations != null)
            {
                foreach (var baseAnnotation in baseAnnotations)
                {
                    await Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        if (!Items.Contains(baseAnnotation))
                            Add(baseAnnotation);
                    });
                }
            }
        }

        private async void RemoveBaseAnnotations(IEnumerable<IAnnotationViewModel> baseAnnotations)
        {
            if (baseAnnotations != null)
            {
                foreach (var baseAnnotation in baseAnnotations)
                {
                    // Deselection runs on the calling thread before the removal is queued on the
                    // dispatcher.
                    baseAnnotation.IsSelected = false;
                    await Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        if (Items.Contains(baseAnnotation))
                            Remove(baseAnnotation);
                    });
                }
            }
        }

        private void OnAnnotationRemoved(IList annotations)
        {
            if (annotations != null)
            {
                // Hides the base annotations and stops listening for replacements.
                RemoveFromGraph(annotations);

                //Update the TEst model when annotation is removed
                UpdateUserDefinedAnnotation(annotations, false);
            }
        }

        private void RemoveFromGraph(IList annotations)
        {
            foreach (IDataPointAnnotationProxyViewModel annotation in annotations)
            {
                // The handler is unhooked so that a later replacement on a removed proxy cannot
                // bring its annotations back.
                RemoveBaseAnnotations(annotation.BaseAnnotationViewModels);
                annotation.BaseAnnotationsReplaced -= OnBaseAnnotationReplaced;
            }
        }

        private void OnAnnotationAdded(IList annotations)
        {
            if (annotations != null)
            {
                foreach (IDataPointAnnotationProxyViewModel annotation in annotations)
                {
                    if (GraphParamsViewModel != null)
                    {
                        // Each proxy takes on the graph's current axis quantities before it is
                        // shown. The values are assigned only when they differ.
                        if (annotation.XQuantityInfo != GraphParamsViewModel.PrimaryXAxis.QuantityInfo)
                            annotation.XQuantityInfo = GraphParamsViewModel.PrimaryXAxis.QuantityInfo;
                        if (annotation.YQuantityInfo != GraphParamsViewModel.PrimaryYAxis.QuantityInfo)
                            annotation.YQuantityInfo = GraphParamsViewModel.PrimaryYAxis.QuantityInfo;
                    }

                    // A proxy bound to an inactive record is subscribed but not shown;
                    // OnActiveRecordsChanged shows it later.
                    if (CanAddAnnotation(annotation))
                        AddBaseAnnotations(annotation.BaseAnnotationViewModels);

                    annotation.BaseAnnotationsReplaced += OnBaseAnnotationReplaced;
                }

                //Update the TEst model when annotation is added
                UpdateUserDefinedAnnotation(annotations, true);
            }
        }

        private void UpdateUserDefinedAnnotation(IList annotations, bool add)
        {
            // Without a test in the graph view model, nothing is mirrored.
            var test = GraphParamsViewModel?.TestViewModel?.Test;
            if (test != null)
            {
                foreach (IDataPointAnnotationProxyViewModel annotation in annotations)
                {
                    // Only user-defined proxies are mirrored; the Contains checks keep the test's
                    // list free of duplicates and make removing an absent entry a no-op.
                    if (annotation.IsUserDefined)
                    {
                        var contains = test.UserDefinedAnnotations.Contains(annotation.Annotation);

                        if (add)
                        {
                            //Add annotation only if it's not already present
                            if(!contains)
                                test.UserDefinedAnnotations.Add(annotation.Annotation);
                        }
                        else
                        {
                            //Remove
                            if(contains)
                                test.UserDefinedAnnotations.Remove(annotation.Annotation);
                        }
                    }
                }
            }
        }

        protected override void ClearItems()
        {
            // The attached collections are forgotten, so later unit changes and record lookups
            // reach only collections attached after the clear.
            base.ClearItems();
            _dataAnnotationsList.Clear();
        }
    }
}
