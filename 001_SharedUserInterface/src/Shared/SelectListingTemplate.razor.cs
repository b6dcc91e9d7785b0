/*
 * Provides a listing-template picker that binds two-way through SelectedListingTemplate and its
 * Changed callback. When the parent passes no titles, it fetches the templates, takes each one's
 * "title" field and sorts them; a failed fetch shows the errors. A selection stores the value,
 * raises the bind callback and then OnChange if one is attached.
 */
using Microsoft.AspNetCore.Components;
using Newtonsoft.Json.Linq;
using SharedUserInterface.Helpers;
using DordaNix.Library;
using DordaNix.Library.Api.Responses;

namespace SharedUserInterface.Shared;

[Route("/SelectListingTemplate")]
public partial class SelectListingTemplate : BasePage
{
    public SelectListingTemplate() : base(true)
    { }

    [Parameter] public string SelectedListingTemplate { get; set; }
    [Parameter] public EventCallback<string> SelectedListingTemplateChanged { get; set; }

    [Parameter] public EventCallback<string> OnChange { get; set; }

    [Parameter] public List<string> AvailableListingTemplates { get; set; } = new List<string>();

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync().ConfigureAwait(false);

        // A non-empty list from the parent is used as given, without fetching or sorting.
        if (AvailableListingTemplates == null || AvailableListingTemplates.Count == 0)
        {
            var response = await ApiHelper.GetListingTemplates().ConfigureAwait(false);

            if (ProcessResponse(response))
            {
                var listingTemplates = JTokenToDotNetObject.Convert<List<JObject>>(response);

                // A fresh list replaces the default or parent one, so fetched titles are not
                // appended to it.
                AvailableListingTemplates = new List<string>();

                foreach (var listingTemplate in listingTemplates)
                {
                    // A template without a "title" field adds null, which Sort places first.
                    AvailableListingTemplates.Add((string)listingTemplate["title"]);
                }

                AvailableListingTemplates.Sort();

                ConsoleWriteLine($"# of available listing templates: {AvailableListingTemplates.Count}");
            }
            else
                DisplayError(response.GetErrorMessages());
        }
    }
    async Task OnSelectedTemplateChangedAsync(string template)
    {
        SelectedListingTemplate = template;

        // The bind callback runs before OnChange, so the parent's bound value is already updated
        // when OnChange fires; an unset EventCallback does nothing when invoked, so this call
        // needs no check.
        await InvokeAsync(() => SelectedListingTemplateChanged.InvokeAsync(SelectedListingTemplate)).ConfigureAwait(false);

        if (OnChange.HasDelegate)
            await InvokeAsync(() => OnChange.InvokeAsync(SelectedListingTemplate)).ConfigureAwait(false);
    }
}
