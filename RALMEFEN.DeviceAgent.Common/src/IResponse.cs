/*
 * Layered response contracts: success and error first, then user and change time, then the request
 * payload echoed back.
 */
namespace RALMEFEN.DeviceAgent.Common
{
    public interface IResponseStatus
    {
        bool IsSuccess { get; }
        string Error { get; }
    }

    public interface IResponse : IResponseStatus
    {
        string UserId { get; }
        long ChangedOn { get; }
    }

    public interface IResponse<T> : IResponse
    {
        T Request { get; }
    }
}
