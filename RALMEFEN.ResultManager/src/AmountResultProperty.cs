/*
 * Holds an Amount as a result property and adds unit and range checks on top of the base
 * validation. It exposes the magnitude and the unit as two separately settable parts. Setting
 * either part builds a new Amount from the new part and the current other part, then raises a
 * change notification.
 */
using System;
using TypedUnits;

namespace RALMEFEN.ResultManager;

[Serializable]
public class AmountResultProperty : ResultProperty
{
    public AmountResultProperty ( string name , Amount defValue , Amount? min , Amount? max , bool mandatory )
        : base( name , EPropertyType.Amount , defValue , min , max , mandatory )
    {
    }

    /// <summary>
    /// The unit and range checks run only after the base checks return Success. The value's unit
    /// type must match the unit type of Min and of Max. The max bound is tested before the min
    /// bound.
    /// </summary>
    public override EResultError Validate ()
    {
        var e2 = base.Validate();
        
        if ( e2 == EResultError.Success )
        {
            if ( Value != null )
            {
                var val = Value as Amount;
                var valUt = val?.Unit?.UnitType;
                var minA = Min as Amount;
                var maxA = Max as Amount;

                if ( Min != null && minA.Unit != null && valUt != minA.Unit.UnitType )
                    return EResultError.UnexpectedUnitType;
                if ( Max != null && maxA.Unit != null && valUt != ( (Amount) Max ).Unit.UnitType )
                    return EResultError.UnexpectedUnitType;
                // For example, with Max 10 mm and Value 12 mm this returns GreaterThanMax.
                if ( Max != null && (Amount) Value > (Amount) Max )
                    return EResultError.GreaterThanMax;
                if ( Min != null && (Amount) Value < (Amount) Min )
                    return EResultError.LessThanMin;
            }
        }

        return e2;
    }

    private Amount AmountValue
    {
        set => Value = value;
        get => Value as Amount;
    }

    /// <summary>
    /// Simple access to the magnitude without converting to the base unit.
    /// </summary>
    public double ValueMagnitude
    {
        set
        {
            // Keeps the current unit. With a value of 5 N, setting the magnitude to 7 stores 7 N.
            AmountValue = new Amount( value , ValueUnit );
            OnPropertyChanged( "ValueMagnitude" );
        }
        get => AmountValue.Value;
    }

    public Unit ValueUnit
    {
        set
        {
            // Reuses the current magnitude with the new unit. With a value of 5 N, setting the
            // unit to kN stores 5 kN.
            AmountValue = new Amount( AmountValue.Value , value );
            OnPropertyChanged( "ValueUnit" );
        }
        get => AmountValue.Unit;
    }
}
