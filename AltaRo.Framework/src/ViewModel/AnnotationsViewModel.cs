/*
 * Manages a test's user-defined chart annotations: it creates them from a chosen type and point,
 * edits a copy through an optional dialog, removes them, and saves them to the test's data source.
 * Annotations is the test view model's own TestSpecificAnnotations collection, so adding or
 * removing here changes that collection too. Add and edit both clear DialogResult, build or clone
 * SelectedEditableAnnotation, refresh the assignable TestRecords, and then show
 * AnnotationInfoService; SaveCommand and CancelCommand set DialogResult to true or false. Range
 * annotations are also limited by CanAddAnnotation and push their bounds into test tolerance
 * limits through UpdateTestToleranceLimit.
 */
using AltaRo.Common;

using AltaRo.Framework.Enums;
using AltaRo.Framework.Model;
using AltaRo.Framework.ViewModel.Annotation;

using ForceTestResults;

using NLog;

using SciChart.Charting.Model.ChartSeries;
using SciChart.Core.Extensions;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

using RALMEFEN.WPF.Common;

namespace AltaRo.Framework.ViewModel
{
	public class AnnotationsViewModel : ExtendedViewModelBase
	{
		private readonly TestViewModel _testViewModel;
        /// <summary>
        /// Scale factor for the second point of new line and range annotations: from point (10, 20)
        /// the end becomes (11, 22). At the default point (0, 0) both ends coincide.
        /// </summary>
        private static readonly float Incrementer = 1.1f;
		private static Logger _logger = LogManager.GetCurrentClassLogger();

		private IDataPointAnnotationProxyViewModel _selectedAnnotation;

		/// <summary>
		/// Decides which kind CreateAnnotation builds, the prefix of GetUniqueName and the result
		/// of IsRangeAnnotation.
		/// </summary>
		public EAnnotation SelectedAnnotationType
		{
			get { return _selectedAnnotationType; }
			set
			{
				_selectedAnnotationType = value;
				RaisePropertiesChanged(nameof(SelectedAnnotationType));
			}
		}

		public Dictionary<EAnnotation, String> AvailableAnnotations { get; private set; }
		/// <summary>
		/// Setting this also points SelectedEditableAnnotation at the same instance, so edit must
		/// assign its clone afterwards or the dialog would change the original directly.
		/// </summary>
		public IDataPointAnnotationProxyViewModel SelectedAnnotation
		{
			get { return _selectedAnnotation; }
			set
			{
				_selectedAnnotation = value;
				RaisePropertiesChanged(nameof(SelectedAnnotation));
				SelectedEditableAnnotation = value;
			}
		}

		private IDataPointAnnotationProxyViewModel _selectedEditableAnnotation;
		/// <summary>
		/// The instance the dialog works on: the new annotation when adding, or a copy when
		/// editing.
		/// </summary>
		public IDataPointAnnotationProxyViewModel SelectedEditableAnnotation
		{
			get
			{
				return _selectedEditableAnnotation;
			}
			set
			{
				_selectedEditableAnnotation = value;
				RaisePropertiesChanged(nameof(SelectedEditableAnnotation));
				RaisePropertiesChanged(nameof(IsLineAnnotation));
			}
		}

		private EAnnotation _selectedAnnotationType;
		private bool? _dialogResult;
		/// <summary>
		/// Null while a dialog is pending (ResetDialogResult), true after a successful SaveCommand,
		/// false after CancelCommand.
		/// </summary>
		public bool? DialogResult
		{
			get { return _dialogResult; }
			set
			{
				_dialogResult = value;
				RaisePropertiesChanged(nameof(DialogResult));
			}
		}

		public ObservableCollection<IDataPointAnnotationProxyViewModel> Annotations { get; private set; }

		#region Commands

		/// <summary>
		/// Each getter returns a new RelayCommand on every read.
		/// </summary>
		public ICommand AddCommand { get { return new RelayCommand(OnAddAnnotation); } }
		public ICommand EditCommand { get { return new RelayCommand(OnEditCommand); } }
		public ICommand RemoveCommand { get { return new RelayCommand(OnRemoveAnnotation); } }
		public ICommand SaveCommand { get { return new RelayCommand(OnSaveAnnotation); } }
		public ICommand CancelCommand { get { return new RelayCommand(OnCancelAnnotationInfoSetup); } }

		/// <summary>
		/// When null, add puts the annotation in the collection without a dialog and without
		/// saving, and edit does nothing after making its clone.
		/// </summary>
		public IDialogService AnnotationInfoService { get; set; }
		#endregion Commands
		#region Properties

		public bool IsLineAnnotation
		{
			get
			{
				return SelectedEditableAnnotation is ILineAnnotationModel;
			}
		}

		public bool IsTextResultAnnotation
		{
			get
			{
				return SelectedEditableAnnotation?.Annotation is LabelAnnotationModel;
			}
		}

		public bool IsRangeAnnotation
		{
			get
			{
				// Reads the chosen type rather than the editable annotation, so it follows
				// whatever SelectedAnnotationType was last set to.
				return SelectedAnnotationType == EAnnotation.VerticalRangeLine || SelectedAnnotationType == EAnnotation.HorizontalRangeLine;
			}
		}

		/// <summary>
		/// Records the editable annotation may be assigned to, filled by
		/// UpdateConfigurableTestRecords; it stays null until that runs, and CanAddAnnotation()
		/// reads it.
		/// </summary>
		public TestRecord[] TestRecords { get; private set; }

		public bool HasTestRun
		{
			get { return _testViewModel.TestRecords.Any(); }
		}

		public bool CanConfigureToAll { get; private set; }

		#endregion
		public AnnotationsViewModel(TestViewModel testViewModel)
		{
			_testViewModel = testViewModel;
			Annotations = testViewModel.TestSpecificAnnotations;
			AvailableAnnotations = new Dictionary<EAnnotation, string>();
			foreach (EAnnotation annotation in Enum.GetValues(typeof(EAnnotation)))
			{
				switch (annotation)
				{
					case EAnnotation.None:
					case EAnnotation.Marker:
						break;

					default:
						AvailableAnnotations.Add(annotation, GetAnnotationDescription(annotation));
						break;
				}
			}

			// None and Marker are kept out of AvailableAnnotations, so they are never offered
			// for creation.
			_selectedAnnotationType = EAnnotation.HorizontalRangeLine;
		}

		/// <summary>
		/// Line, VLine and HLine share one builder and both range types share another; Text gets a
		/// result annotation whose two points are equal. Any other type throws
		/// NotSupportedException, which the add handler catches. Every result is editable, visible
		/// and grey, and takes its units from the primary axes.
		/// </summary>
		private IDataPointAnnotationProxyViewModel CreateAnnotation(String name, Point point)
		{
            IDataPointAnnotationProxyViewModel annotationViewModel;

            switch (SelectedAnnotationType)
            {
                case EAnnotation.Line:
                    annotationViewModel = GetLineDataPointAnnotation(name, point);
                    break;
                case EAnnotation.VLine:
                    annotationViewModel = GetLineDataPointAnnotation(name, point);
                    break;
                case EAnnotation.HLine:
                    annotationViewModel = GetLineDataPointAnnotation(name, point);
                    break;
                case EAnnotation.VerticalRangeLine:
                    annotationViewModel = GetRangeLineDataPointAnnotation(name, point);
                    break;
                case EAnnotation.HorizontalRangeLine:
                    annotationViewModel = GetRangeLineDataPointAnnotation(name, point);
                    break;
                case EAnnotation.Text:
                    annotationViewModel = new ResultAnnotationViewModel(null, _selectedAnnotationType, name, GetAnnotationDescription(_selectedAnnotationType), point.X, point.Y, point.X, point.Y, true, true);
                    break;
                default:
                    throw new NotSupportedException("Annotation not supported");
            }

            annotationViewModel.Background = Colors.Gray;
            annotationViewModel.IsVisible = true;
            annotationViewModel.IsEditable = true;

            annotationViewModel.XQuantityInfo = _testViewModel.GraphParamsViewModel.PrimaryXAxis.QuantityInfo;
            annotationViewModel.YQuantityInfo = _testViewModel.GraphParamsViewModel.PrimaryYAxis.QuantityInfo;

            return annotationViewModel;
        }

		private IDataPointAnnotationProxyViewModel GetLineDataPointAnnotation(string name, Point point)
		{
			return new LineResultAnnotationViewModel(null, SelectedAnnotationType, name, GetAnnotationDescription(SelectedAnnotationType), point.X, point.Y, point.X * Incrementer, point.Y * Incrementer, true, true);
		}

		private IDataPointAnnotationProxyViewModel GetRangeLineDataPointAnnotation(string name, Point point)
		{
			
			// Anything other than HorizontalRangeLine becomes a vertical (X) range; only HorizontalRangeLine gives a
			// horizontal (Y) range.
			if (SelectedAnnotationType != EAnnotation.HorizontalRangeLine)
			{
				// Only X1 and X2 are set, from point.X to point.X times 1.1.
				return new BindableRangeAnnotationViewModel(new VerticalResultRangeAnnotationModel(name) { Text = GetAnnotationDescription(SelectedAnnotationType), IsUserDefined = true, X1 = point.X, X2 = point.X * Incrementer });
			}

			return new BindableRangeAnnotationViewModel(new HorizontalResultRangeAnnotationModel(name) { Text = GetAnnotationDescription(SelectedAnnotationType), IsUserDefined = true, Y1 = point.Y, Y2 = point.Y * Incrementer });
		}

		/// <summary>
		/// Refuses only when the test has run records but the filtered TestRecords is empty, for
		/// example a new range annotation when every record already has a tolerance limit.
		/// </summary>
		private bool CanAddAnnotation()
		{
			if (HasTestRun && !TestRecords.Any())
			{
				_testViewModel.DisplayAnnotationErrorMessage(LanguageManagerBase.GetLocalizedString("LOCMain_NoMoreRangeAnnotationErrorMessage"));
				return false;
			}
			return true;
		}

		/// <summary>
		/// Range check against the user-defined range annotations already in the collection. A lone
		/// existing range with the candidate's own name (an edit) passes. Otherwise the first range
		/// that covers all records (null TestRecords) or uses the same array reference decides: it
		/// passes only if the names match. With no such range, the candidate passes only if it
		/// targets specific records. Example: range A with null records exists, so a new range B is
		/// refused and the error message is shown.
		/// </summary>
		private bool CanAddAnnotation(IDataPointAnnotationProxyViewModel annotationViewModel)
		{
			bool canAddAnnotation = true;

            if (annotationViewModel is RangeAnnotationViewModel)
            {
                var items = Annotations.Where(p => p.IsUserDefined && p is RangeAnnotationViewModel).ToArray();
                if (items.Any())
                {
                    if (items.Count() != 1 || !(items.ElementAt(0).Name == annotationViewModel.Name))
                    {
                        var itemIfSame = items.FirstOrDefault(p => p.TestRecords == null || p.TestRecords == annotationViewModel.TestRecords);
                        if (itemIfSame != null)
                        {
                            canAddAnnotation = itemIfSame.Name == annotationViewModel.Name;
                        }
                        else
                        {
                            canAddAnnotation = annotationViewModel.TestRecords != null;
                        }
                    }

                    if(!canAddAnnotation)
                    {
                        _testViewModel.DisplayAnnotationErrorMessage(LanguageManagerBase.GetLocalizedString("LOCMain_NoMoreRangeAnnotationErrorMessage"));
                    }
                }
			}

			_logger.Debug($"Verification completed and can add {annotationViewModel?.Name}?: {canAddAnnotation}");
			return canAddAnnotation;
		}

		/// <summary>
		/// Null counts as valid; an exception from IsValid is shown as an error message and gives
		/// false.
		/// </summary>
		private bool IsValidAnnotation(IDataPointAnnotationProxyViewModel annotationViewModel)
		{
			try
			{
				return annotationViewModel == null ? true : annotationViewModel.IsValid();
			}
			catch (Exception ex)
			{
				_testViewModel.DisplayAnnotationErrorMessage(ex.Message);
			}
			return false;
		}

		/// <summary>
		/// obj may be an EAnnotation (point stays 0, 0) or a (type, x, y) tuple; any other value
		/// keeps the current type. Every exception is logged and swallowed, so a failed add leaves
		/// the collection as it was before the Add call.
		/// </summary>
		private void OnAddAnnotation(object obj)
		{
			try
			{
				ResetDialogResult();

				_logger.Info("Begin add annotation");
                Point relativePoint = new Point(0, 0);

				if (obj is EAnnotation)
				{
					EAnnotation annotation = (EAnnotation)obj;
					SelectedAnnotationType = annotation;
				}
                else if (obj is Tuple<EAnnotation, float, float> projection)
                {
                    SelectedAnnotationType = projection.Item1;
                    relativePoint.X = projection.Item2;
                    relativePoint.Y = projection.Item3;
                }

				_logger.Info($"Creating {_selectedAnnotationType}...");
				SelectedEditableAnnotation = CreateAnnotation(GetUniqueName(), relativePoint);

				// Must run before CanAddAnnotation(), which reads TestRecords.
				UpdateConfigurableTestRecords(addNew: true);

				if (CanAddAnnotation())
				{
					bool hasAnnotationInfoService = AnnotationInfoService != null;
					_logger.Info($"Has AnnotationInfoService attached?: {hasAnnotationInfoService}");
					// The range check runs again after the dialog because the user may have
					// changed the assigned records there.
					if ((AnnotationInfoService == null || AnnotationInfoService.ShowDialog(this).GetValueOrDefault())
						&& CanAddAnnotation(_selectedEditableAnnotation))
					{
						Annotations.Add(_selectedEditableAnnotation);
						SelectedAnnotation = _selectedEditableAnnotation;

						if (IsRangeAnnotation)
						{
							_testViewModel.UpdateTestToleranceLimit(_selectedAnnotation as BindableRangeAnnotationViewModel);
							_logger.Info("Updating the Test Tolerance Limit is completed...");
						}

						if (hasAnnotationInfoService)
						{
							Save(_selectedAnnotation);
                            _logger.Info($"{_selectedAnnotationType} saved instantly...");
						}
					}
				}
			}
			catch (Exception ex)
			{
				_logger.Info(ex, $"Error occured while adding {_selectedAnnotationType}");
			}
		}

		/// <summary>
		/// The start number joins the TestID digits to the annotation count: TestID 12 with 3 saved
		/// plus 2 listed gives 125, so "HLine#125", and it counts up until no name in Annotations
		/// matches. A joined number beyond Int32 range makes Convert.ToInt32 throw, and the add
		/// handler's catch logs it.
		/// </summary>
		private String GetUniqueName()
		{
			String name;
			var uniqueNumber = Convert.ToInt32($"{_testViewModel.Test.TestID}{_testViewModel.Test.UserDefinedAnnotations.Count + Annotations.Count}");
			do
			{
				name = $"{SelectedAnnotationType}#{uniqueNumber}";
				uniqueNumber++;

			} while (Annotations.FirstOrDefault(p => p.Name == name) != null);

			_logger.Debug($"{name} is assigned for {_selectedAnnotationType}");
			return name;
		}

		/// <summary>
		/// Falls back to the annotation that owns a selected chart annotation, and only
		/// user-defined ones are edited. The dialog edits a Copy, and the original takes its values
		/// through CopyFrom only when the dialog returns true, so Cancel leaves it untouched.
		/// </summary>
		private void OnEditCommand(object obj)
		{
			var annotationViewModel = obj as IDataPointAnnotationProxyViewModel;

			if (annotationViewModel == null)
			{
				annotationViewModel = Annotations.FirstOrDefault(p => p.BaseAnnotationViewModels.FirstOrDefault(q => q.IsSelected) != null);
			}

			if (annotationViewModel != null && annotationViewModel.IsUserDefined)
			{
				try
				{
					ResetDialogResult();
					_logger.Info($"Has AnnotationInfoService attached before edit?: {AnnotationInfoService != null}");
					SelectedAnnotation = annotationViewModel;
					SelectedEditableAnnotation = annotationViewModel.Copy() as IDataPointAnnotationProxyViewModel;
					_logger.Info($"Successfully created Annotation clone...");

					UpdateConfigurableTestRecords(false);

                    if (AnnotationInfoService != null)
					{
						if(AnnotationInfoService.ShowDialog(this).GetValueOrDefault())
						{
							_logger.Debug("User edited the annotation from modal dialog. Begin setting it to actual annotation...");

							// Compared before CopyFrom overwrites the original's records; the
							// check is by reference.
							bool isTestRecordChanged = SelectedEditableAnnotation.TestRecords != annotationViewModel.TestRecords;
							annotationViewModel.CopyFrom(_selectedEditableAnnotation);

							if (isTestRecordChanged)
							{
								// Removing and re-adding moves the item to the end and raises
								// collection change notifications for listeners.
								Annotations.Remove(annotationViewModel);
								Annotations.Add(annotationViewModel);
								SelectedAnnotation = annotationViewModel;
							}

							if (SelectedEditableAnnotation is RangeAnnotationViewModel)
							{
								_testViewModel.UpdateTestToleranceLimit(_selectedAnnotation as BindableRangeAnnotationViewModel);
								_logger.Debug("Updated the tolerance after editing the range annotation");
							}

							Save(_selectedAnnotation);
							_logger.Info($"Successfully saved edited annotation");
						}
					}
				}
				catch (Exception ex)
				{
					_logger.Info(ex, "Error occured while editing " + annotationViewModel?.Name);
				}
			}
		}

		/// <summary>
		/// obj is an annotation, or null to use the chart's selected annotation; any other value
		/// removes nothing. A range annotation first has its tolerance limit updated with the
		/// removal flag, then leaves both the collection and the data source, and selection falls
		/// to the first remaining item or null.
		/// </summary>
		private void OnRemoveAnnotation(object obj)
        {
            _logger.Info("Begin annotation remove...");
            IDataPointAnnotationProxyViewModel annotationToRemove = null;

            if (obj is IDataPointAnnotationProxyViewModel annotationViewModel)
            {
                annotationToRemove = annotationViewModel;
            }
            else if (obj == null)
			{
				var sciChartAnnotationViewModel = _testViewModel.GraphAnnotationCollection.FirstOrDefault(p => p.IsSelected);
				if (sciChartAnnotationViewModel != null)
				{
					annotationToRemove = Annotations.FirstOrDefault(p => p.BaseAnnotationViewModels.Contains(sciChartAnnotationViewModel));
				}
			}

			if (annotationToRemove != null)
			{
				try
				{
					_logger.Info("Removing of annotation: " + annotationToRemove.Name);

					if (annotationToRemove is BindableRangeAnnotationViewModel rangeAnnotationViewModel)
					{
						_testViewModel.UpdateTestToleranceLimit(rangeAnnotationViewModel, true);
					}

					Annotations.Remove(annotationToRemove);
					_testViewModel.ForceTestDataSource.RemoveAnnotation(annotationToRemove);

					if (annotationToRemove == _selectedAnnotation)
					{
						SelectedAnnotation = Annotations.FirstOrDefault();
					}
				}
				catch (Exception ex)
				{
					_logger.Info(ex, "Error occured while removing annotation " + annotationToRemove.Name);
				}
			}

			_logger.Info("End of annotation remove...");
		}

		/// <summary>
		/// Sets DialogResult only when valid and allowed; otherwise it stays null and the dialog
		/// gets no result.
		/// </summary>
		private void OnSaveAnnotation(object obj)
		{
			if (IsValidAnnotation(_selectedEditableAnnotation) && CanAddAnnotation(_selectedEditableAnnotation))
			{
				DialogResult = true;
			}
		}

		private void OnCancelAnnotationInfoSetup(object obj)
		{
			DialogResult = false;
		}

		private void ResetDialogResult()
		{
			DialogResult = null;
		}

		/// <summary>
		/// Annotations that are not user-defined are skipped; test info is attached before the data
		/// source save.
		/// </summary>
		private void Save(IDataPointAnnotationProxyViewModel annotationViewModel)
		{
			if (annotationViewModel.IsUserDefined)
			{
				annotationViewModel.AttachTestInfo(_testViewModel);
				annotationViewModel.Save(_testViewModel.ForceTestDataSource);
				_logger.Debug("Annotation " + annotationViewModel.Name + " saved successfully");
			}
		}

		private String GetAnnotationDescription(EAnnotation annotation)
		{
			// Null when the enum value has no DescriptionAttribute.
			return EnumHelper.GetAttributeOfType<DescriptionAttribute>(annotation)?.Description;
		}

		/// <summary>
		/// Removes the deleted records from each user-defined annotation bound to specific records:
		/// [r1, r2] minus r1 leaves [r2]. An annotation left with none is dropped from the
		/// collection. Annotations that cover all records (null) are untouched. ToArray makes it
		/// safe to remove items inside the loop.
		/// </summary>
		internal void OnTestRecordRemoved(TestRecord[] testRecords)
        {
            var userDefinedItems = Annotations.Where(p => p.IsUserDefined && p.TestRecords != null).ToArray();

            if (userDefinedItems.Any())
            {
                try
                {
                    foreach (var item in userDefinedItems)
                    {
                        var list = item.TestRecords.ToList();
                        list.RemoveWhere(p => testRecords.Contains(p));

                        if (!list.Any())
                        {
                            Annotations.Remove(item);
                        }
                        else
                        {
                            item.TestRecords = list.ToArray();
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Error occured while removing the annotions asscoiated with the remove of test records");
                }
            }

        }

        /// <summary>
        /// Non-range annotations may use every record. A new range may use only records without a
        /// tolerance limit. An edited range not set to all tests may use free records plus its own.
        /// Example: 3 records, one with a limit, adding a range gives 2, so CanConfigureToAll is
        /// false and IncludeInAllTest is cleared.
        /// </summary>
        public void UpdateConfigurableTestRecords(bool addNew)
        {
			TestRecords = _testViewModel.Test.TestRecords.ToArray();

            if (SelectedEditableAnnotation is RangeAnnotationViewModel)
			{
				if (addNew)
				{
					TestRecords = _testViewModel.Test.TestRecords.Where(p => p.ToleranceLimit == null).ToArray();
				}
				else
				{
					if (!SelectedEditableAnnotation.IncludeInAllTest)
					{
						TestRecords = _testViewModel.Test.TestRecords.Where(p => p.ToleranceLimit == null || SelectedEditableAnnotation.TestRecords.Contains(p)).ToArray();
					}
				}
			}

			// The "apply to all" option is offered only when no record was filtered out; otherwise
			// the annotation takes records chosen from the list.
			CanConfigureToAll = TestRecords.Count() == _testViewModel.Test.TestRecords.Count();
			if (!CanConfigureToAll && SelectedEditableAnnotation is DataPointAnnotationViewModel annotation)
				annotation.IncludeInAllTest = false;
		}

		/// <summary>
		/// Saves each user-defined annotation in the collection.
		/// </summary>
		public void Save()
		{
			foreach (var annotation in Annotations)
			{
				Save(annotation);
			}
		}
	}
}
