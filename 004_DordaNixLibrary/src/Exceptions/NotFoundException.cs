/*
 * Exception whose single constructor takes a required message, passed unchanged to Exception.
 */
namespace DordaNix.Library.Exceptions;
public class NotFoundException : Exception
{
    public NotFoundException(string message)
        : base(message)
    { }
}
