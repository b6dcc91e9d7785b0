/*
 * Lets the user pick one or more sites and start a categories-and-features refresh for each of
 * them. The SelectSite child reports choices through OnSitesSelected, which stores them in
 * SelectedSites. The button handler checks that array, disables the button and calls
 * InitiateRefreshAsync. That method sends one API request per site concurrently, waits for all of
 * them, and then shows either the joined error messages or one success message.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using SharedUserInterface.Shared;
using DordaNix.Library.Api.Responses;

namespace SharedUserInterface.Pages;

[Route("/RefreshCategoriesAndFeatures")]
public class RefreshCategoriesAndFeatures : BasePage
{
    public RefreshCategoriesAndFeatures() : base(true)
    {
    }

    /// <summary>
    /// Null until SelectSite first reports a choice; each change replaces the whole array.
    /// </summary>
    public string[]? SelectedSites { get; private set; }
    /// <summary>
    /// Feeds the button's Disabled parameter so repeat clicks are blocked while requests run.
    /// </summary>
    public bool IsStartImportButtonDisabled { get; private set; }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync().ConfigureAwait(false);
    }

    private async Task OnStartImportClickedAsync()
    {
        IsStartImportButtonDisabled = true;

        try
        {
            // Covers both the never-selected case and a selection cleared back to empty.
            if (SelectedSites == null || SelectedSites.Length == 0)
            {
                DisplayError($"At least one site must be selected");
                return;
            }

            await InitiateRefreshAsync().ConfigureAwait(false);
        }
        finally
        {
            // Runs after the early return and after any exception from the requests, so the button
            // is re-enabled either way.
            IsStartImportButtonDisabled = false;
        }
    }
    private async Task InitiateRefreshAsync()
    {
        DisplayInfo($"Initiating background task to Refresh eBay Categories & Features");

        List<Task<ApiResponse>> tasks = [];

        // The null-forgiving operator relies on the caller having already checked SelectedSites.
        foreach (string site in SelectedSites!)
        {
            tasks.Add(ApiHelper.RefreshCategories(site));
        }

        // If any request throws, WhenAll rethrows and no messages are collected.
        await Task.WhenAll(tasks).ConfigureAwait(false);

        string errorMessage = string.Empty;

        foreach (Task<ApiResponse> task in tasks)
        {
            ApiResponse response = await task.ConfigureAwait(false);

            if (!response.IsSuccessful)
            {
                // Each message ends with a newline; failures with messages x and y give x,
                // newline, y, newline.
                errorMessage += response.GetErrorMessages() + Environment.NewLine;
            }
        }

        if (!string.IsNullOrWhiteSpace(errorMessage))
        {
            DisplayError(errorMessage);
        }
        else
        {
            DisplaySuccess($"Successfully initiated background task to Refresh eBay Categories & Features");
        }
    }

    /// <summary>
    /// Sequence numbers are fixed literals so the renderer can diff frames between renders;
    /// Disabled is reread on each render.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "Typo", Typo.h6);
        builder.AddComponentParameter(2, "GutterBottom", true);
        builder.AddComponentParameter(3, "Class", "mt-sm-2 mt-md-3 mt-lg-4");
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(content => content.AddContent(5, "Refresh eBay Categories")));
        builder.CloseComponent();
        builder.AddMarkupContent(6, "\r\n\r\n");
        builder.OpenComponent<SelectSite>(7);
        builder.AddComponentParameter(8, "AllowMultiple", true);
        builder.AddComponentParameter(9, "OnMultiChange", EventCallback.Factory.Create<HashSet<string>>(this, OnSitesSelected));
        builder.CloseComponent();
        builder.AddMarkupContent(10, "\r\n\r\n");
        builder.OpenComponent<MudButton>(11);
        builder.AddComponentParameter(12, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnStartImportClickedAsync));
        builder.AddComponentParameter(13, "Color", Color.Primary);
        builder.AddComponentParameter(14, "Variant", Variant.Filled);
        builder.AddComponentParameter(15, "FullWidth", true);
        builder.AddComponentParameter(16, "Class", "mt-sm-2 mt-md-3 mt-lg-4");
        builder.AddComponentParameter(17, "Disabled", IsStartImportButtonDisabled);
        builder.AddAttribute(18, "ChildContent", (RenderFragment)(content => content.AddContent(19, "Start Refresh")));
        builder.CloseComponent();
    }

    private void OnSitesSelected(HashSet<string> selectedSites)
    {
        // Copies the set into a new array, in the set's enumeration order.
        SelectedSites = [.. selectedSites];
    }
}
