/*
 * Renders a static revision history page: a heading above a MudBlazor table with one row per entry
 * in Revisions. BuildRenderTree wraps the table in a centred div and passes RenderTable as its
 * child content. RenderTable writes a fixed header and then one three-cell row for each tuple, in
 * array order. All cell values go through AddContent, so they render as encoded text.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace SharedUserInterface.Pages;

[Route("/RevisionHistory")]
public class RevisionHistory : ComponentBase
{
    /// <summary>
    /// Each tuple holds the date, change and usage text for one row. Rows appear exactly in array
    /// order because dates are plain strings that are never parsed or sorted, so a new entry must
    /// be placed where it should show.
    /// </summary>
    private static readonly (string Date, string Change, string Usage)[] Revisions =
    {
        ("2024-01-14", "Added Simple Editor",
            "Clicking on a listing will open Simple Editor just below the listing row that was clicked. Simple Editor allows you to edit most commonly edited " +
            "fields. Simple Editor can be disabled using the menu option \"Settings\" -> \"Preferences\" -> Turn 'on' the option 'Disable Simple Editor'."),
        ("2024-01-12", "Added Folder Counts",
            "Added folder 'Waiting to Upload' to system folders in Listing and Listing Template views. Selected items can be added to / removed from this folder. " +
            "When the item is scheduled / submitted, that item will be automatically removed from this folder."),
        ("2023-12-16", "Added Folder Counts",
            "Show folder counts in Listings, Listing Templates and Sales views."),
        ("2023-11-19", "Ability to delete pictures in bulk",
            "Added the ability to delete all existing pictures for selected listings using Bulk Edit operation."),
    };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "col-12 col-lg-8 col-md-8 mx-auto pa-6");
        // The heading and trailing whitespace are emitted as one raw markup block.
        builder.AddMarkupContent(2, "<h3>Revision history</h3>\r\n    ");
        builder.OpenComponent<MudSimpleTable>(3);
        builder.AddComponentParameter(4, "Hover", true);
        builder.AddComponentParameter(5, "Dense", true);
        builder.AddComponentParameter(6, "Striped", true);
        // Lets the table scroll sideways in its container on narrow screens instead of overflowing
        // the page.
        builder.AddComponentParameter(7, "Style", "overflow-x:auto;");
        builder.AddAttribute(8, "ChildContent", (RenderFragment)RenderTable);
        builder.CloseComponent();
        builder.CloseElement();
    }

    private static void RenderTable(RenderTreeBuilder builder)
    {
        // The header is written as a single markup block, and its column order must match the
        // order of the cells written below.
        builder.AddMarkupContent(0, "<thead><tr><th>Date</th>\r\n                <th>Change description</th>\r\n                <th>Usage</th></tr></thead>\r\n        ");
        builder.OpenElement(1, "tbody");
        // Sequence numbers 2 to 9 repeat on each pass and no keys are set, so rows are diffed by
        // position.
        foreach (var revision in Revisions)
        {
            builder.OpenElement(2, "tr");

            builder.OpenElement(3, "td");
            // Keeps each date on one line while the wider text columns wrap.
            builder.AddAttribute(4, "style", "white-space: nowrap;");
            builder.AddContent(5, revision.Date);
            builder.CloseElement();

            builder.OpenElement(6, "td");
            builder.AddContent(7, revision.Change);
            builder.CloseElement();

            builder.OpenElement(8, "td");
            builder.AddContent(9, revision.Usage);
            builder.CloseElement();

            builder.CloseElement();
        }
        builder.CloseElement();
    }
}
