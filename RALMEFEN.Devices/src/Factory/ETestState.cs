/*
 * Stages of a factory test, carried in TestEventArgs.Status.
 */
namespace RALMEFEN.Devices.Factory
{
    public enum ETestState
    {
        Started,
        Running,
        Completed
    }
}
