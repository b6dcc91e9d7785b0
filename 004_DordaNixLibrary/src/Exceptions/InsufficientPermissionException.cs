/*
 * Exception whose only constructor requires a message and passes it to Exception.
 */
namespace DordaNix.Library.Exceptions;
public class InsufficientPermissionException : Exception
{
    public InsufficientPermissionException(string message) 
        : base(message)
    { }
}
