/*
 * Builds well-known data points on demand from DataSourceDescriptor arrays. Each getter creates a
 * fresh descriptor array and resolves it through DataSourceDataPoint.GetDataSourceDataPoints. The
 * single-point getters then return the first match, or null when the lookup gives null or an empty
 * result. Computed points pass a nested descriptor array naming the source they are derived from,
 * such as Load, Crosshead or Extensometer. Nothing is cached, so every property read builds new
 * descriptors and resolves again.
 */
using System.Linq;
using RALMEFEN.Test.Common;
using StandardUnits;

namespace RALMEFEN.ResultManager;

public class ResultDataPointHelper
{
	#region LOAD AND CROSSHEAD
	/// <summary>
	/// Resolves the Crosshead position and the Load force in a single call and returns the
	/// resulting array as is.
	/// </summary>
	public static DataSourceDataPoint [] LoadAndCrossheadDataPoints
	{
		get
		{
			var dataPoints = DataSourceDataPoint.GetDataSourceDataPoints( new []
			{
				new DataSourceDescriptor( "Crosshead", EDataSource.Derived ,
					EQuantity.POSITION ) ,
				new DataSourceDescriptor( "Load", EDataSource.Derived ,
					EQuantity.FORCE ) ,
			} );

			return dataPoints ;
		}
	}

	/// <summary>
	/// A Derived position source named Crosshead. The same descriptor appears as the child of the
	/// crosshead strain and height points.
	/// </summary>
	public static DataSourceDataPoint ? CrossheadDataPoint
	{
		get
		{
			var crossheadDsds = new[]
			{
				new DataSourceDescriptor( "Crosshead" , EDataSource.Derived ,
					EQuantity.POSITION ) ,
			} ;
			var crossheadDataPoints = DataSourceDataPoint.GetDataSourceDataPoints( crossheadDsds );
		  
			return crossheadDataPoints?.FirstOrDefault();
		}
	}

	/// <summary>
	/// A Derived force source named Load. The same descriptor appears as the child of the stress
	/// and strength points.
	/// </summary>
	public static DataSourceDataPoint ? LoadDataPoint
	{
		get
		{
			var loadDsds = new[]
			{
				new DataSourceDescriptor( "Load" , EDataSource.Derived ,
					EQuantity.FORCE ) ,
			} ;
			var loadDataPoint = DataSourceDataPoint.GetDataSourceDataPoints(loadDsds)?.FirstOrDefault();
			return loadDataPoint ;
		}
	}

	/// <summary>
	/// A Derived torque source. The auxiliary torque point further down uses the Auxiliary source
	/// kind instead.
	/// </summary>
	public static DataSourceDataPoint ? TorqueDataPoint
	{
		get
		{
			var torqueDsds = new[]
			{
				new DataSourceDescriptor( "Torque" , EDataSource.Derived ,
					EQuantity.TORQUE ) ,
			} ;
			var torqueDataPoints = DataSourceDataPoint.GetDataSourceDataPoints(torqueDsds);
			
			return torqueDataPoints?.FirstOrDefault();
		}
	}

	#endregion LOAD AND CROSSHEAD

	#region COMPUTED POINTS

	/// <summary>
	/// The name is the text of EQuantity.STRESS. The point is declared with the false flag and a
	/// single child descriptor for Load.
	/// </summary>
	public static DataSourceDataPoint ? StressDataPoint
	{
		get
		{
			var stressDsds = new[]
			{
				new DataSourceDescriptor( $"{EQuantity.STRESS}" , EDataSource.Derived , EQuantity.STRESS ,
					false,
					new[]
					{
						new DataSourceDescriptor( "Load" , EDataSource.Derived , EQuantity.FORCE ) ,
					} ) ,
			} ;
			var stressDataPoints = DataSourceDataPoint.GetDataSourceDataPoints(stressDsds);
			
			return stressDataPoints?.FirstOrDefault() ;
		}
	}

	/// <summary>
	/// Declared with the MASS quantity and the false flag, and derived from the Load descriptor.
	/// </summary>
	public static DataSourceDataPoint ? StrengthDataPoint
	{
		get
		{
			var strengthDsds = new[]
			{
				new DataSourceDescriptor( "Strength" , EDataSource.Derived , EQuantity.MASS , false , new []
				{
					new DataSourceDescriptor( "Load" , EDataSource.Derived , EQuantity.FORCE ) ,
				} ) ,
			} ;
			var strengthDataPoints = DataSourceDataPoint.GetDataSourceDataPoints(strengthDsds);
		  
			return strengthDataPoints?.FirstOrDefault() ;
		}
	}

	/// <summary>
	/// A unitless Derived point whose child descriptor is the Crosshead position.
	/// </summary>
	public static DataSourceDataPoint ? CrossheadStrainDataPoint
	{
		get
		{
			var crossheadStrainDsds = new[]
			{
				new DataSourceDescriptor( "CrossheadStrain" , EDataSource.Derived ,
					EQuantity.UNITLESS , false , new []
					{
						new DataSourceDescriptor( "Crosshead" , EDataSource.Derived ,
							EQuantity.POSITION ) ,
					} ) ,
			} ;
			var crossheadStrainDataPoints = DataSourceDataPoint.GetDataSourceDataPoints(crossheadStrainDsds);
		  
			return crossheadStrainDataPoints?.FirstOrDefault();
		}
	}

	/// <summary>
	/// Same descriptor shape as the crosshead strain point; only the name differs.
	/// </summary>
	public static DataSourceDataPoint ? CrossheadPercentageStrainDataPoint
	{
		get
		{
			var crossheadPercentageStrainDsds = new[]
			{
				new DataSourceDescriptor( "CrossheadPercentageStrain" ,
					EDataSource.Derived , EQuantity.UNITLESS , false , new []
					{
						new DataSourceDescriptor( "Crosshead" , EDataSource.Derived ,
							EQuantity.POSITION ) ,
					} ) ,
			} ;
			var crossheadPercentageStrainDataPoints =
				DataSourceDataPoint.GetDataSourceDataPoints( crossheadPercentageStrainDsds );
		  
			return crossheadPercentageStrainDataPoints?.FirstOrDefault() ;
		}
	}

	/// <summary>
	/// A unitless point whose child is the Extensometer position, which is an Auxiliary source
	/// rather than a Derived one.
	/// </summary>
	public static DataSourceDataPoint ? ExtensometerStrainDataPoint
	{
		get
		{
			var extensometerStrainDsds = new[]
			{
				new DataSourceDescriptor( "ExtensometerStrain" , EDataSource.Derived ,
					EQuantity.UNITLESS , false , new []
					{
						new DataSourceDescriptor( "Extensometer" , EDataSource.Auxiliary ,
							EQuantity.POSITION ) ,
					} ) ,
			} ;
			var extensometerStrainDataPoints = DataSourceDataPoint.GetDataSourceDataPoints(extensometerStrainDsds);
		  
			return extensometerStrainDataPoints?.FirstOrDefault() ;
		}
	}
	/// <summary>
	/// Same shape as the extensometer strain point; only the name differs.
	/// </summary>
	public static DataSourceDataPoint ? ExtensometerPercentageStrainDataPoint
	{
		get
		{
			var extensometerPercentageStrainDsds = new[]
			{
				new DataSourceDescriptor( "ExtensometerPercentageStrain" ,
					EDataSource.Derived , EQuantity.UNITLESS , false , new []
					{
						new DataSourceDescriptor( "Extensometer" , EDataSource.Auxiliary ,
							EQuantity.POSITION ) ,
					} ) ,
			} ;
			var extensometerPercentageStrainDataPoints =
				DataSourceDataPoint.GetDataSourceDataPoints(extensometerPercentageStrainDsds);
		  
			return extensometerPercentageStrainDataPoints?.FirstOrDefault() ;
		}
	}
	#endregion COMPUTED POINTS
	
	#region SINGLE POINT PARAMETERS

	/// <summary>
	/// A torque source of the Auxiliary kind, named Auxiliary Torque.
	/// </summary>
	public static DataSourceDataPoint ? AuxiliaryTorqueDataPoint
	{
		get
		{
			var auxTorqueDsds = new[]
			{
				new DataSourceDescriptor( "Auxiliary Torque" , EDataSource.Auxiliary ,
					EQuantity.TORQUE ) ,
			} ;
			var auxTorqueDataPoint = DataSourceDataPoint.GetDataSourceDataPoints(auxTorqueDsds);
			
			return auxTorqueDataPoint?.FirstOrDefault() ;
		}
	}

	/// <summary>
	/// The raw Extensometer position, with the same descriptor used as the child of both
	/// extensometer strain points.
	/// </summary>
	public static DataSourceDataPoint ? ExtensometerExtensionDataPoint
	{
		get
		{
			var extensionDsds = new[]
			{
				new DataSourceDescriptor( "Extensometer" , EDataSource.Auxiliary ,
					EQuantity.POSITION ) ,
			};
			var extensionDataPoint =DataSourceDataPoint.GetDataSourceDataPoints(extensionDsds);

			return extensionDataPoint ? .FirstOrDefault() ;
		}
	}

	/// <summary>
	/// A Derived position point named Height whose child is the Crosshead position.
	/// </summary>
	public static DataSourceDataPoint ? HeightDataPoint
	{
		get
		{
			var heightDsds = new[]
			{
				new DataSourceDescriptor( "Height" , EDataSource.Derived , EQuantity.POSITION , false ,
					new []
					{
						new DataSourceDescriptor( "Crosshead" , EDataSource.Derived ,
							EQuantity.POSITION ) ,
					} ) ,
			} ;
			var heightDataPoints = DataSourceDataPoint.GetDataSourceDataPoints(heightDsds );
			
			return heightDataPoints?.FirstOrDefault() ;
		}
	}
	#endregion SINGLE POINT PARAMETERS
}
