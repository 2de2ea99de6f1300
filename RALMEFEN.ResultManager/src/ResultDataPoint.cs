/*
 * Builds a map from data points to Amounts, taken from the first row of a DataTable. Columns are
 * matched to data points by name through the field mapper. The value in the column of the mapper's
 * first ordered data point is also kept as the reference value. That reference value is saved and
 * restored with serialization, alongside the dictionary entries.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Permissions;
using TypedUnits;

namespace RALMEFEN.ResultManager;

[Serializable]
public class ResultDataPoint : Dictionary<DataSourceDataPoint , Amount>
{
	private readonly DataPointFieldMapper _fieldMapper;

	private readonly double _referencePointValue;

	/// <summary>
	/// Restores the dictionary entries through the base constructor and reads back the reference
	/// value that GetObjectData wrote.
	/// </summary>
	protected ResultDataPoint ( SerializationInfo info , StreamingContext context ) : base( info , context )
	{
		_referencePointValue = info.GetDouble( "ReferencePointValue" );
	}

	public ResultDataPoint ( DataPointFieldMapper mapper ) : this( null , mapper ) { }

	public static Unit GetUnitOf ( DataSourceDataPoint dp )
	{
		return dp.Unit;
	}

	/// <summary>
	/// Reads only row 0, so a non-null table needs at least one row. When the table is null the
	/// dictionary stays empty and the reference value stays 0.
	/// </summary>
	public ResultDataPoint ( DataTable? data , DataPointFieldMapper mapper )
	{
		_fieldMapper = mapper;
		if ( data != null )
		{
			// The reference source is the first mapper entry with IsOrdered set. If there is no
			// such entry, or its column is missing or null in row 0, the reference value stays 0.
			var refDataPoint = mapper.Values.FirstOrDefault( p => p.IsOrdered );
			var referenceSourceName = refDataPoint?.DataSource.Name;
			if ( ! string.IsNullOrWhiteSpace( referenceSourceName )
			    && data.Columns.Contains( referenceSourceName )
			    && ! data.Rows[0].IsNull( referenceSourceName ) )
				_referencePointValue = (double) Convert.ToDecimal( data.Rows[0][referenceSourceName] );

			// Columns without a mapper entry, and null cells, are skipped, so they add no key.
			foreach ( DataColumn c in data.Columns )
			{
				var dataSourceName = c.ToString();
				if ( _fieldMapper.TryGetValue( dataSourceName , out var dataPoint )
				    && ! data.Rows[0].IsNull( dataSourceName ) )
				{
					// The magnitude comes from the cell and the unit from the data point. A key
					// appearing twice would keep the later value.
					this[dataPoint] = new Amount( Convert.ToDouble( data.Rows[0][dataSourceName ] !) , GetUnitOf( dataPoint ) );
				}
			}
		}
	}

	public double ReferencePointValue => _referencePointValue ;

	/// <summary>
	/// The reference value is written beside the dictionary entries and read back by the
	/// serialization constructor.
	/// </summary>
	[SecurityPermission ( SecurityAction.Demand , SerializationFormatter = true )]
	public override void GetObjectData ( SerializationInfo info , StreamingContext context )
	{
		base.GetObjectData( info , context );
		info.AddValue( "ReferencePointValue" , _referencePointValue );
	}
}
