/*
 * Immutable message bundling an exception, a text and an arbitrary data object, all fixed at
 * construction.
 */
namespace DordaNix.Library.Messages;

public class ExceptionOccurredMessage
{
    public Exception Ex { get; }

    public string Message { get; }

    public object Data { get; }

    public ExceptionOccurredMessage(Exception ex, string message, object data)
    {
        Ex = ex;
        Message = message;
        Data = data;
    }
}
