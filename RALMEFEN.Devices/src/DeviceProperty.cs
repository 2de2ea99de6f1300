/*
 * Mutable IProperty. The parameterless constructor leaves every member at its default. The other
 * constructor sets name and value, and CanConfigure and IsConstant default to false.
 */
namespace RALMEFEN.Devices
{
    public class DeviceProperty : IProperty
    {
        public DeviceProperty() { }

        public DeviceProperty(string name, string value, bool canConfigure = false, bool isConstant = false)
        {
            Name = name;
            Value = value;
            CanConfigure = canConfigure;
            IsConstant = isConstant;
        }

        public string Name { get; set; }
        public object Value { get; set; }
        public bool CanConfigure { get; set; }
        public bool IsConstant { get; set; }
    }
}
