/*
 * Blazor component code-behind holding a nullable listing that its parent component sets.
 */
using Microsoft.AspNetCore.Components;
using DordaNix.Library.Api.Responses;

namespace SharedUserInterface.Shared.SimpleEditor;

public partial class SimpleEditorIdentifiers : BasePage
{
    [Parameter]
    public ListingResponse? Listing { get; set; }

    public SimpleEditorIdentifiers() : base(false)
    {

    }
}
