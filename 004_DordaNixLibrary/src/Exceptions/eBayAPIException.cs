/*
 * Exception creatable with or without a message; it adds no state.
 */
using System;

namespace DordaNix.Library.Exceptions;
public class eBayAPIException : Exception
{
    public eBayAPIException()
    {
    }

    public eBayAPIException(string msg)
        : base(msg)
    {
    }
}
