/*
 * Callback that answers a prompt message with a result, or reports cancellation.
 */
namespace RALMEFEN.Devices.Factory
{
    public interface IUserPromptRequest<in T, out TResult>
    {
        TResult OnUserInputRequest(T message);

        bool OnCancel();
    }
}
