/*
 * Message carrying one listing response, set once by the constructor and read-only afterwards.
 */
using DordaNix.Library.Api.Responses;

namespace DordaNix.Library.Messages;

public class CloseSimpleEditorMessage
{
    public ListingResponse Listing { get; }

    public CloseSimpleEditorMessage(ListingResponse listing)
    {
        Listing = listing;
    }
}
