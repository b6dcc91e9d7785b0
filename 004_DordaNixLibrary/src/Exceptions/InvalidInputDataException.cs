/*
 * Exception built from an optional message, or from a list of errors joined into one
 * comma-separated message.
 */
namespace DordaNix.Library.Exceptions;

public class InvalidInputDataException : Exception
{
    public InvalidInputDataException(string? message = null)
        : base(message)
    { }

    public InvalidInputDataException(List<string> errorMessages)
        : base(string.Join(",", errorMessages))
    {
    }
}
