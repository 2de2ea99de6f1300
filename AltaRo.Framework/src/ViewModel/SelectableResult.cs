/*
 * Wraps an IForceResult for a selection list, keeping Object (the instance the view edits) beside
 * ActualResult (the original). When both are the same instance, the result counts as new.
 * CommitChanges copies edits from Object back onto ActualResult, and UpdateDbDependency stores a
 * changed dependency. Save writes the config, then either inserts or updates the properties
 * depending on _propertiesModified.
 */
using AltaRo.Common;
using AltaRo.Communication;
using ForceTestResults;
using RALMEFEN.ResultManager;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AltaRo.Framework.ViewModel
{
	public class SelectableResult : SelectableObject<IForceResult>
	{
		#region Members

		private List<IResult> _pointResults;
		private List<IForceResult> _dependencyResults;
		/// <summary>
		/// Tri-state: null means the properties were never stored, so Save inserts them. False
		/// means they are stored and unchanged, and true means they are stored and edited.
		/// </summary>
		private bool? _propertiesModified = null;
		private IForceResult _actualResult;
		#endregion

		#region Properties
		/// <summary>
		/// Convert.ToInt32 turns a null tag into 0, so tag 0 and a missing tag both show 1.
		/// </summary>
		public int SNo => Convert.ToInt32(Result.Tag) + 1;
		public object Tag
		{
			get => Result.Tag;
			set 
			{ 
				Result.Tag = value;
				// SNo is derived from the tag, so its binding is notified as well.
				RaisePropertiesChanged(nameof(SNo));
			}
		}
		public IResultMetadata Metadata => Object.Metadata;

		public List<IResult> PointResults
		{
			get => _pointResults;
			set => SetProperty(ref _pointResults, value);
		}
		public List<IForceResult> DependencyResults
		{
			get => _dependencyResults;
			set
			{
				SetProperty(ref _dependencyResults, value);
				OnDependencyResultsChanged();
			}
		}

		/// <summary>
		/// Gets the configuration stored in Object, this pertains to display purpose.
		/// </summary>
		public ResultConfigBase SelectedResultConfigBase => Object.Configuration;

		/// <summary>
		/// Gets the result stored in Object, this pertains to display purpose.
		/// </summary>
		public IResult Result => Object.Result;

		public IForceResult? Dependency
		{
			get => Object.Dependency;
			set
			{
				Object.Dependency = value;
				RaisePropertyChanged(nameof(Dependency));
			}
		}
		public CalculationViewModel[] Calculations { get;private set; }

		/// <summary>
		/// Gets the actual result of the Object before modification from viewmodel.
		/// </summary>
		public IForceResult ActualResult
		{
			get => _actualResult;
			internal set
			{
				_actualResult = value;
				// Pointing ActualResult at an instance other than Object marks its properties as
				// stored and unchanged.
				if(Object != _actualResult)
				{
					_propertiesModified = false;
				}
			}
		}

		/// <summary>
		/// Indicates whether this result is new or selected result of selection tab of properties view model
		/// </summary>
		public bool IsNew => Object == ActualResult;

		/// <summary>
		/// Indicates whether dependency is changed by the user in properties windows
		///  or in result tab of selection properties view model 
		/// </summary>
		public bool HasDependencyChanged =>
			Object.HasDependency && Dependency.DbReferenceId != ActualResult.Dependency?.DbReferenceId;
		#endregion

		#region Constructor
		public SelectableResult(IForceResult result, bool isSelected = true) : base(result, isSelected)
		{
			ActualResult = result;
			result.ResultPropertyChanged += OnResultPropertyChanged;

			// Items that are not a Calculation are passed as null.
			Calculations = Result.Calculations.Select(p => new CalculationViewModel(result, p as Calculation))
				.ToArray();
		} 
		#endregion

		#region Methods
		/// <summary>
		/// Keeps the current dependency if it is still offered; otherwise the first offered one is
		/// chosen. An empty list leaves it unchanged.
		/// </summary>
		private void OnDependencyResultsChanged()
		{
			if (_dependencyResults.Any())
			{
				if (Dependency is null || _dependencyResults.FirstOrDefault(p => p == Dependency) is null)
				{
					Dependency = _dependencyResults.FirstOrDefault();
					RaisePropertyChanged(nameof(Dependency));
				}
			}
		}

		private void OnResultPropertyChanged(object sender, EventArgs<ResultProperty> e)
		{
			// Only a stored result becomes modified; a new one stays null, so Save inserts instead
			// of updating.
			if(_propertiesModified.HasValue)
			{
				_propertiesModified = true;
			}
			Calculations.ForEach(p => p.UpdateFormattedName());
		}

		/// <summary>
		/// New results are skipped, since Object and ActualResult are the same instance. The edited
		/// dependency is mapped to the original of the matching entry in currentResults, or to null
		/// if none matches.
		/// </summary>
		public void CommitChanges(IEnumerable<SelectableResult> currentResults)
		{
			if(!IsNew)
			{
				ActualResult.Configuration.CopyFrom(Object.Configuration);
				if(HasDependencyChanged)
				{
					ActualResult.Dependency = currentResults.FirstOrDefault(p => p.Object == Dependency)?.ActualResult;
				}
				if(ActualResult.Properties is not null)
				{
					foreach (var prop in Object.Properties)
					{
						ActualResult.Properties[prop.Key].CopyFrom(prop.Value);
					}
				}
			}
		}

		public bool HasAssigned(IForceResult result)
		{
			// With no match, FirstOrDefault yields the default pair (key 0, null value), so a
			// nonzero key or a non-null value signals a match.
			var refProp = Object.Result.Properties.FirstOrDefault(p => p.Value.Type == EPropertyType.ResultReference && object.Equals(p.Value.Value, result));
			return refProp.Key != 0 || refProp.Value != null;
		}

		public void Save(ForceTestDataSource dataSource, int resultId)
		{
			// A new result's config is inserted under its metadata id, while an existing one is
			// updated.
			if (IsNew)
			{
				dataSource.SaveResultConfig(ActualResult.Configuration as ResultValueConfig, Metadata.Id.ToString(), resultId);
			}
			else
			{
				dataSource.UpdateResultConfig(ActualResult.Configuration as ResultValueConfig);
			}

			if (!_propertiesModified.HasValue)
			{
				dataSource.SaveResultProperties(Result, resultId);
			}
			else if (_propertiesModified.GetValueOrDefault())
			{
				Result.Properties.ForEach(p => dataSource.UpdateResultProperties(p.Value, p.Key, resultId));
			}
			// Later saves write properties again only after an edit flips this flag to true.
			_propertiesModified = false;
		}

		public bool UpdateDbDependency(ForceTestDataSource forceTestDataSource)
		{
			bool modified = false;
			// Applies only to edited copies whose dependency differs from the original's. The
			// original is updated and the link persisted, and the return value reports whether
			// that happened.
			if (Object.HasDependency && Object != ActualResult && Object.Dependency.DbReferenceId != ActualResult.Dependency?.DbReferenceId)
			{
				ActualResult.Dependency = Object.Dependency;
				forceTestDataSource.UpdateSelectedResult(ActualResult.DbReferenceId, ActualResult.Dependency.DbReferenceId);
				modified = true;
			}
			return modified;
		}

		public void UpdateProperties(DataSourceDataPoint[] selectedDataSourceDataPoints)
		{
			Object.UpdateProperties(selectedDataSourceDataPoints);
		}
		#endregion
	}
}
