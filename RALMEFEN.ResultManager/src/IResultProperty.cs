/*
 * An editable, typed result property with Min and Max bounds, a mandatory flag, and Validate
 * returning an EResultError.
 */
namespace RALMEFEN.ResultManager
{
    public interface IResultProperty
    {
        bool IsModified { get; set; }

        object Max { get; }

        object Min { get; }

        string Name { get; }

        EPropertyType Type { get; }

        bool IsMandatory { get; }

        object Value { get; set; }

        EResultError Validate();
    }
}
