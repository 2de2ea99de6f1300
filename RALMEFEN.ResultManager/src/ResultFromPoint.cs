/*
 * Serves as the base for results that are computed relative to another point result. Property slot
 * 0 holds a "Calculate To" selector whose value is another IResult. That selected result is
 * calculated to obtain its reference point. Its short name is also formatted into this result's
 * calculation name. When nothing is selected, the name is the calculation's Name unchanged and no
 * reference point is produced.
 */
using System;
using TypedUnits;

namespace RALMEFEN.ResultManager;

[Serializable]
public abstract class ResultFromPoint : ResultBase
{
    #region PROPERTY ENUMS

    public enum EPropPoint
    {
        PointResult
    }

    #endregion PROPERTY ENUMS

    protected const int _basePointPropertyId = 1 ;

    /// <summary>
    /// Returns null when slot 0 is empty or its value is not an IResult.
    /// </summary>
    protected IResult? PointResultProperty => ( (ResultSelectorProperty?) Properties[0] )?.Value as IResult;
    
    protected virtual string GetCalculationFormat ( Guid calculationId )
    {
        // Finds the calculation with the matching Id and returns its Name, which GetUniqueName
        // uses as a format string.
        return Calculations.Find( x => x.Id == calculationId ).Name;
    }

    protected Amount? GetReferencePointOfPointResult( IResultData source , Amount limitStart , Amount limitEnd )
    {
        var resultToCalc = PointResultProperty;
        if ( resultToCalc != null )
        {
            var calcVal = new CalculationValues();
            // Calculates the selected result into a fresh CalculationValues and reads the
            // reference point of its first calculation. Any result other than Success falls
            // through to null.
            if ( resultToCalc.Calculate( source , limitStart , limitEnd , calcVal ) == EResultError.Success )
                return calcVal[resultToCalc.Calculations[0].Id].ReferencePoint;
        }

        return null ;
    }

    public ResultFromPoint ( Guid id , string name , string shortName , string desc , CategoryList catg ,
        ResultIdCollection dependencies , CalculationCollection calc , ITestParameterConstraints? constraints ,
        bool isPointResult , bool canShow = false, string ? []? eventNames = null ) : base( id , name , shortName , desc , catg , dependencies ,
        calc , constraints , isPointResult, canShow, eventNames )
    {
        // Replaces slot 0 with a selector that has no default and is not mandatory.
        Properties[0] = new ResultSelectorProperty( "Calculate To" , null , false );
    }

    /// <summary>
    /// Gives a one-element array holding the selected result's short name, or null when nothing is
    /// selected.
    /// </summary>
    public override object [] CalculationNameParams =>
        PointResultProperty is { } pointResult ? new object[] { pointResult.ShortName } : null!;

    /// <summary>
    /// For example, a calculation name "Strain at {0}" with a selected short name "Fmax" gives
    /// "Strain at Fmax".
    /// </summary>
    public override string GetUniqueName ( Guid calculationId )
    {
        if ( PointResultProperty != null)
            return String.Format( GetCalculationFormat( calculationId ) , CalculationNameParams );
      
        return GetCalculationFormat( calculationId );
    }
}
