/*
 * None and Home both equal 0; TestOption follows as 1, and Export is 7.
 */
namespace AltaRo.Framework.Enums
{
    public enum EDialogOption
    {
        None,
        Home = 0,
        TestOption,
        Communication,
        Preferences,
        Chart,
        TestSetup,
        Result,
        Export
    }
}
