/*
 * Exception that requires a message and hands it straight to Exception.
 */
namespace DordaNix.Library.Exceptions;
public class SaveToDbException : Exception
{
    public SaveToDbException(string message) : base(message)
    {
    }
}
