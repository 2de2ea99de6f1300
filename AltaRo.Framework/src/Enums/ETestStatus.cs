/*
 * Test status values, with None as the default zero value.
 */
namespace AltaRo.Framework.Enums
{
    public enum ETestStatus
    {
        None,
        Start,
        Pause,
        Resume,
        Stop,
        Ignore
    }
}
