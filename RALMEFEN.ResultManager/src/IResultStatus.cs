/*
 * Gives a calculation's status code and errors, and lets the caller request cancellation.
 */
namespace RALMEFEN.ResultManager
{
    public interface IResultStatus
    {
        bool Cancel();
        ResultErrorsCollection Errors { get; }
        EResultStatus Code { get; }
    }
}
