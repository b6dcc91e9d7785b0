/*
 * Code-behind that only receives the listing as a parameter and holds no logic of its own.
 */
using Microsoft.AspNetCore.Components;
using DordaNix.Library.Api.Responses;

namespace SharedUserInterface.Shared.SimpleEditor;
public partial class SimpleEditorStoreCategories : BasePage
{
    [Parameter]
    public ListingResponse Listing { get; set; } = null!;

    public SimpleEditorStoreCategories() : base(false)
    {
    }
}
