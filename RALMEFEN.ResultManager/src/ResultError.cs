/*
 * Carries an error code, an optional payload and a message. The code is taken from a calculation
 * exception, given explicitly, or set to Failed when only a message is given.
 */
namespace RALMEFEN.ResultManager;

public class ResultError
{
    public ResultError ()
    {
        Code = EResultError.Success;
        Data = null;
        Message = string.Empty;
    }

    /// <summary>
    /// When ex is null, Code keeps the enum's default value. Message is not assigned in this
    /// constructor.
    /// </summary>
    public ResultError ( ResultCalculationException? ex , object ? data)
    {
        if ( ex != null )
        {
            Code = ex.Code;
        }
        Exception = ex;
        Data = data;
    }
    
    public ResultError ( EResultError code , object? data )
    {
        Code = code;
        Data = data;
        Message= string.Empty;
    }
    
    public ResultError ( string message , object ? data )
    {
        Code = EResultError.Failed;
        Data = data;
        Message = message;
    }

    public EResultError Code { get; set; }
    public object? Data { get; set; }
    public string Message { get;  set; }

    public ResultCalculationException ? Exception { get; set; }
}
