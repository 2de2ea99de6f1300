/*
 * Describes a result: its Id, names, description, categories, dependency Ids, test constraints,
 * point-result flag, event names and the path of the DLL that provides it. All values come from
 * the constructor; only Path can change afterwards. Path is left out of serialization and of
 * equality. Equality compares the content field by field, while the hash uses only the Id. Clone
 * copies the lists and the array and clones the constraints, so the copy shares no collections
 * with the original.
 */
using System;

namespace RALMEFEN.ResultManager;

[Serializable]
public class ResultMetadata : IResultMetadata , ICloneable
{
	private CategoryList _catg = new CategoryList();

	private ITestParameterConstraints? _constraints;

	private ResultIdCollection _dependencies = new ResultIdCollection();

	private string _description = string.Empty;

	private Guid _id = Guid.Empty;

	private bool _isPointResult;

	private string _name = string.Empty;
		
	private string? []? _eventNames;

	/// <summary>
	/// Not written by serialization, so a deserialized instance does not carry the DLL path.
	/// </summary>
	[ NonSerialized ]
	private string _path = string.Empty;

	private string _shortName = string.Empty;

	internal ResultMetadata () { }

	internal ResultMetadata ( Guid id , string path , string name , string shortName , string desc ,
		CategoryList catg , ResultIdCollection dependencies,
		ITestParameterConstraints? constraints , bool isPointResult , string? []? eventNames)
	{
		_id = id;
		_path = path;
		_name = name;
		_shortName = shortName;
		_description = desc;
		_catg = catg;
		_dependencies = dependencies;
		_constraints = constraints;
		_isPointResult = isPointResult;
		_eventNames = eventNames;
	}


	public CategoryList Categories => _catg;
		
	public ResultIdCollection Dependencies => _dependencies;

	public string Description => _description;
		
	public Guid Id => _id;

	public string Name => _name;
		
	public string ShortName => _shortName;

	public ITestParameterConstraints? TestConstraints => _constraints;
		
	public bool IsPointResult => _isPointResult;
		
	public string []? EventNames => _eventNames;

	public string Path
	{
		get => _path;
		set => _path = value;
	}

	/// <summary>
	/// Compares every field except Path, using Comparer.SequenceEqual for the collections and
	/// Comparer.ValueEqual for the constraints.
	/// </summary>
	public override bool Equals ( object? obj )
	{
		if ( obj == null )
			return false;

		var objAsPart = obj as ResultMetadata;
		if ( objAsPart == null )
			return false;

		return Comparer.SequenceEqual( _catg , objAsPart._catg )
		       && Comparer.SequenceEqual( _dependencies , objAsPart._dependencies )
		       && _description == objAsPart._description
		       && _id == objAsPart._id
		       && _name == objAsPart._name
		       && _shortName == objAsPart._shortName
		       && Comparer.SequenceEqual( _eventNames , objAsPart._eventNames )
		       && Comparer.ValueEqual( _constraints , objAsPart._constraints )
		       && _isPointResult == objAsPart._isPointResult;
	}

	public bool Equals ( ResultMetadata p )
	{
		if ( p == null )
			return false;

		return Equals( (object) p );
	}

	/// <summary>
	/// Uses the Id alone; this stays consistent because equal instances must have equal Ids.
	/// </summary>
	public override int GetHashCode ()
	{
		return _id.GetHashCode();
	}

	/// <summary>
	/// Copies Categories and Dependencies into new lists. A null or empty EventNames becomes null
	/// in the copy; otherwise the array is copied element by element.
	/// </summary>
	public object Clone ()
	{
		var catg = new CategoryList();
		if ( Categories != null )
			catg.AddRange( Categories );
			
		var dependencies = new ResultIdCollection();
		if ( Dependencies != null )
			dependencies.AddRange( Dependencies );
			
		string? []? eventNames = null;
		if ( EventNames != null && EventNames.Length != 0)
		{
			eventNames = new string? [EventNames.Length];
			EventNames.CopyTo(eventNames, 0);
		}

		return new ResultMetadata( Id , Path , Name , ShortName , Description , catg , dependencies ,
			TestConstraints?.Clone() as ITestParameterConstraints , IsPointResult,
			eventNames );
	}

	/// <summary>
	/// Typed wrapper over Clone, used by the scan to cache its own copy of each result's metadata.
	/// </summary>
	public ResultMetadata DeepClone ()
	{
		return (ResultMetadata) Clone();
	}
}
