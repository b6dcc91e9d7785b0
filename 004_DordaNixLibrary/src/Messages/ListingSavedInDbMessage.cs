/*
 * Message holding one Listing model, read-only after the constructor assigns it.
 */
using DordaNix.Library.DataAccess.Models;

namespace DordaNix.Library.Messages;

public class ListingSavedInDbMessage
{
    public Listing Listing { get; }

    public ListingSavedInDbMessage(Listing listing)
    {
        Listing = listing;
    }
}
