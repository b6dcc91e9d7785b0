/*
 * Exception whose message falls back to a fixed no-response text when omitted.
 */
namespace DordaNix.Library.Exceptions;

public class NullResposeFromeBay : Exception
{
    public NullResposeFromeBay(string message = "There was no response from eBay")
        : base(message)
    {
    }
}
