// Stand-in for StandardUnits.EQuantity of the TypedUnits units library (not served by any
// registry). The program stores both the numbers and the names of this enum. Numbers: None is 0,
// channel quantities stay below 24, and Force - Length = 7, Torque - Force = 11 (the steps between
// the single-channel EAutoZero options that AutoZero computes from the quantity). Names: 'Time',
// 'Force', 'Torque', 'Length' are matched in SQL views and name the reading columns.
// Where the program uses a second name for the same quantity (QFORCE, Load, FORCE for Force;
// Distance, Extension, POSITION for Length ...), that name is an alias with the same number.
// Enum.ToString picks among equal values by a binary search over the names sorted by value, so
// the names are declared in value order and each stored name stands where that search lands
// (checked by a test).
namespace StandardUnits
{
    public enum EQuantity
    {
        NONE = None,
        NULL_VALUE = None,
        None = 0,
        NoValue = None,
        Unknown = None,
        Time = 1,
        QTIME = Time,
        Speed = 2,
        Distance = Length,
        Displacement = Length,
        Extension = Length,
        Travel = Length,
        Length = 3,
        POSITION = Length,
        QDISTANCE = Length,
        Unitless = Strain,
        UNITLESS = Strain,
        Dimensionless = Strain,
        Strain = 4,
        StrainRate = 5,
        STRESS = Stress,
        Stress = 6,
        StressRate = 7,
        SpringRate = Stiffness,
        LinearForceDensity = Stiffness,
        Stiffness = 8,
        LoadPerUnitWidth = Stiffness,
        LoadRate = 9,
        Load = Force,
        FORCE = Force,
        QFORCE = Force,
        Force = 10,
        PullMasterForce = Force,
        PullSpecimenForce = Force,
        Frequency = 11,
        Voltage = Electric,
        Electric = 12,
        Current = 13,
        Energy = 14,
        Power = 15,
        MASS = Mass,
        Mass = 16,
        Area = 17,
        Volume = 18,
        Temperature = 19,
        Substance = 20,
        TORQUE = Torque,
        QTORQUE = Torque,
        Torque = 21,
        LuminousIntensity = 22,
        Absolute = 23,
        TestParameterValue = 24,
    }
}
