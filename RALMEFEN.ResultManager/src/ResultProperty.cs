/*
 * Holds a named, typed value with optional Min and Max objects and a mandatory flag, and raises
 * PropertyChanged when Value is set. Validate checks that Min and Max have the same runtime type
 * as the value, and that a mandatory property has a value. Subclasses add their own checks after
 * the base check succeeds. Equality compares the content, while the hash uses only the name.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;

namespace RALMEFEN.ResultManager;

[Serializable]
public class ResultProperty : IResultProperty , INotifyPropertyChanged
{
    private string _name = string.Empty;
    private EPropertyType _type;
    private object? _min;
    private object? _max;
    private object? _value;
    private bool _isMandatory = true;

    public ResultProperty ( string name , EPropertyType type , object? defValue , object? min , object? max ,
        bool mandatory )
    {
        // A Custom-typed property needs a default that implements IResultCustomProperty; a null
        // default is always allowed.
        Trace.Assert(
            defValue == null || ( type != EPropertyType.Custom || defValue is IResultCustomProperty ) ,
            "Custom properties must implement IResultCustomProperty" );
        _name = name;
        _type = type;
        _min = min;
        _max = max;
        _value = defValue;
        _isMandatory = mandatory;
        // Starts unmodified. Only the Value setter sets this to true, and nothing in this class
        // clears it.
        IsModified = false;
    }

    public bool IsModified { get; set; }

    public object? Max => _max;

    public object? Min => _min;

    public string Name => _name;

    public EPropertyType Type => _type;

    public bool IsMandatory => _isMandatory;

    public virtual object? Value
    {
        get => _value;
        // Marks the property modified and raises the Value notification on every set, even when
        // the new value is the same as the old one.
        set
        {
            _value = value;
            IsModified = true;
            OnPropertyChanged( "Value" );
        }
    }

    /// <summary>
    /// Not serialized. The empty delegate avoids a null event on new instances, and the null check
    /// in OnPropertyChanged covers a deserialized instance, where the field is not restored.
    /// </summary>
    [field: NonSerialized]
    public event PropertyChangedEventHandler? PropertyChanged = delegate { } ;

    /// <summary>
    /// The type checks come before the mandatory check, and no range is tested here. For example, a
    /// Min of int 0 with a Value of double 1.5 returns UnexpectedDataType.
    /// </summary>
    public virtual EResultError Validate ()
    {
        if ( Value != null )
        {
            if ( Min != null && Min.GetType() != Value.GetType() )
                return EResultError.UnexpectedDataType;
            if ( Max != null && Max.GetType() != Value.GetType() )
                return EResultError.UnexpectedDataType;
        }

        //check if a mandatory item itemValue is null
        if ( Value == null && IsMandatory )
            return EResultError.PropertyIsMandatory;

        return EResultError.Success;
    }

    /// <summary>
    /// An empty hook that subclasses can override.
    /// </summary>
    internal virtual void OnDependencyChanged()
    {
    }

    public override bool Equals ( object? obj )
    {
        if ( obj == null )
            return false;

        var objAsPart = obj as ResultProperty;
        if ( objAsPart == null )
            return false;

        // Min and Max are compared with object.Equals, and Value with Comparer.ValueEqual.
        // IsModified is not compared.
        return _name == objAsPart._name
               && _type == objAsPart._type
               && Equals( _min , objAsPart._min )
               && Equals( _max , objAsPart._max )
               && Comparer.ValueEqual( Value , objAsPart.Value )
               && _isMandatory == objAsPart._isMandatory;
    }

    public bool Equals ( ResultProperty p )
    {
        if ( p == null )
            return false;

        return Equals( (object) p );
    }

    public override int GetHashCode ()
    {
        // Uses the name only, so properties that are equal always share a hash.
        return _name.GetHashCode();
    }

    #region NOTIFY INTERFACE IMPLEMENTATION

    public void OnPropertyChanged ( string property )
    {
        if ( PropertyChanged != null )
            PropertyChanged.Invoke( this , new PropertyChangedEventArgs( property ) );
    }

    #endregion NOTIFY INTERFACE IMPLEMENTATION
}
