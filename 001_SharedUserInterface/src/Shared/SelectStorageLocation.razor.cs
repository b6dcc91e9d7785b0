/*
 * Storage-location picker that uses the list the parent passes in, or fetches the list from the
 * API when none is given. On each selection it stores the new id and reports it to the parent,
 * first through the two-way binding callback and then through OnChange.
 */
using DordaNix.Library.Api.Responses;
using DordaNix.Library.DataAccess.Models;
using Microsoft.AspNetCore.Components;
using SharedUserInterface.Helpers;

namespace SharedUserInterface.Shared
{
    public partial class SelectStorageLocation : BasePage
    {
        [Parameter] public List<StorageLocation> AvailableStorageLocations { get; set; } = null!;
        
        [Parameter] public long? SelectedStorageLocationId { get; set; }
        [Parameter] public EventCallback<long?> SelectedStorageLocationIdChanged { get; set; }
        [Parameter] public EventCallback<long?> OnChange { get; set; }

        public SelectStorageLocation() : base(false)
        {
        }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync().ConfigureAwait(false);

            // An id of 0 is turned into null so it counts as no selection.
            if (SelectedStorageLocationId == 0)
                SelectedStorageLocationId = null;

            // A null or empty list from the parent triggers the API call; if that call fails, the
            // list is left as the parent passed it.
            if (AvailableStorageLocations is null || AvailableStorageLocations.Count == 0)
            {
                var response = await ApiHelper.GetStorageLocations().ConfigureAwait(false);

                if (!ProcessResponse(response))
                    return;

                AvailableStorageLocations = response.Convert<List<StorageLocation>>();
                ConsoleWriteLine($"# of available storage locations: {AvailableStorageLocations.Count}");
            }
        }

        private async Task OnSelectedValueChangedAsync(long? args)
        {
            SelectedStorageLocationId = args!.Value;
            // InvokeAsync runs the callback on the component's dispatcher, but the callback's own
            // task is discarded, so only the dispatch is awaited and not the parent's handler.
            await InvokeAsync(() => { _ = SelectedStorageLocationIdChanged.InvokeAsync(SelectedStorageLocationId).ConfigureAwait(false); }).ConfigureAwait(false);

            // OnChange fires only when the parent has attached a handler, and it gets the same id
            // as the binding callback.
            if (OnChange.HasDelegate)
                await InvokeAsync(() => { _ = OnChange.InvokeAsync(SelectedStorageLocationId).ConfigureAwait(false); }).ConfigureAwait(false);
        }
    }
}
