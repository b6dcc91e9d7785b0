/*
 * Lets the user choose which ship-to locations a fulfillment policy excludes, using three
 * multi-select tree views: Worldwide, Domestic Location and Additional Locations. On
 * initialization it loads the excludable locations for the model's site and places each group's
 * list under one synthetic root node. It then seeds each tree's selection from the regions the
 * policy already excludes. Each tree reports changes through its own handler, which stores that
 * tree's set and rewrites the policy's RegionExcluded list from the sets of all three trees.
 * Nothing renders until loading has succeeded.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using SharedUserInterface.Helpers;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.eBayApi.AccountApi;

namespace SharedUserInterface.Shared
{
    public class SelectExcludeShipToLocations : BasePage
    {
        /// <summary>
        /// Filled in OnInitializedAsync; each set holds at most one synthetic root whose
        /// ContainsLocations is the group's list from the response.
        /// </summary>
        private HashSet<Location> availableExcludedLocationsWorldWide = null!;
        private HashSet<Location> availableExcludedLocationsDomestic = null!;
        private HashSet<Location> availableExcludedLocationsAdditional = null!;
        /// <summary>
        /// Current selection of each tree; SetLocationsChanged turns these three sets into the
        /// policy's excluded regions.
        /// </summary>
        private HashSet<Location> selectedExcludedLocationsWorldWide = new ();
        private HashSet<Location> selectedExcludedLocationsDomestic = new ();
        private HashSet<Location> selectedExcludedLocationsAdditional = new ();
        /// <summary>
        /// Keyed by Name; Dictionary.Add throws on a repeated key, which the three distinct root
        /// names avoid.
        /// </summary>
        private readonly Dictionary<string, Location> mapOfLocationByName = new ();
        /// <summary>
        /// Set only at the end of a successful load, so after a failed request the component stays
        /// blank.
        /// </summary>
        private bool isInitialized = false;

        public SelectExcludeShipToLocations() : base(true)
        {
        }

        [Parameter]
        public WLFulfillmentPolicy Model { get; set; } = null!;
        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
            ApiResponse response = await ApiHelper.GetAllLocationsToExclude(Model.SiteId).ConfigureAwait(false);
            // On failure the error is shown and the method returns before isInitialized is set.
            if (!ProcessResponse(response))
            {
                DisplayError(response.GetErrorMessages() ?? "");
                return;
            }

            // The response must hold an "excludeShipToLocations" entry that maps group names to
            // location lists; the dictionary indexer throws KeyNotFoundException if that entry is
            // absent.
            var excludedLocations = JTokenToDotNetObject.Convert<Dictionary<string, Dictionary<string, List<Location>>>>(response)["excludeShipToLocations"];

            availableExcludedLocationsWorldWide = new HashSet<Location>();
            availableExcludedLocationsDomestic = new HashSet<Location>();
            availableExcludedLocationsAdditional = new HashSet<Location>();

            // Each group is optional: a missing key leaves its set empty, and its column renders a
            // tree with no items.
            if (excludedLocations.ContainsKey("Worldwide"))
            {
                List<Location> locationsForWorldwide = excludedLocations["Worldwide"];
                // The root's Name is the group key, so a policy region with exactly that name
                // marks the root itself as selected.
                Location cont = new Location()
                {
                    Name = "Worldwide",
                    Description = "Worldwide",
                    ContainsLocations = locationsForWorldwide
                };
                availableExcludedLocationsWorldWide.Add(cont);
            }

            if (excludedLocations.ContainsKey("Domestic Location"))
            {
                List<Location> locationsForDomestic = excludedLocations["Domestic Location"];
                Location cont = new Location()
                {
                    Name = "Domestic Location",
                    Description = "Domestic Location",
                    ContainsLocations = locationsForDomestic
                };
                availableExcludedLocationsDomestic.Add(cont);
            }

            if (excludedLocations.ContainsKey("Additional Locations"))
            {
                List<Location> locationsForAdditional = excludedLocations["Additional Locations"];
                Location cont = new Location()
                {
                    Name = "Additional Locations",
                    Description = "Additional Locations",
                    ContainsLocations = locationsForAdditional
                };
                availableExcludedLocationsAdditional.Add(cont);
            }

            // Only the root nodes are mapped here, not their descendants.
            availableExcludedLocationsWorldWide.AsEnumerable().ToList().ForEach((location) =>
            {
                mapOfLocationByName.Add(location.Name, location);
            });
            availableExcludedLocationsDomestic.AsEnumerable().ToList().ForEach((location) =>
            {
                mapOfLocationByName.Add(location.Name, location);
            });
            availableExcludedLocationsAdditional.AsEnumerable().ToList().ForEach((location) =>
            {
                mapOfLocationByName.Add(location.Name, location);
            });

            // The policy's saved exclusions start as each tree's selection, so a change in one
            // tree keeps those of the other two.
            selectedExcludedLocationsWorldWide = SavedExclusions(availableExcludedLocationsWorldWide);
            selectedExcludedLocationsDomestic = SavedExclusions(availableExcludedLocationsDomestic);
            selectedExcludedLocationsAdditional = SavedExclusions(availableExcludedLocationsAdditional);

            isInitialized = true;
        }

        /// <summary>
        /// The locations, at any depth of the given trees, that the policy already excludes.
        /// </summary>
        private HashSet<Location> SavedExclusions(IEnumerable<Location> locations)
        {
            // Example: if the policy excludes a region named like a child of the Worldwide root,
            // the root itself does not match, but the recursion into ContainsLocations finds the
            // child, so the result holds only that child.
            return locations.Where(IsLocationSelected).Concat(locations.SelectMany(location => SavedExclusions(location.ContainsLocations))).ToHashSet();
        }

        [Parameter]
        public bool IsEnabled { get; set; } = true;
        

        private bool IsLocationSelected(Location location)
        {
            // Matching uses ordinal, case-sensitive string equality on Name; a null
            // ShipToLocations or RegionExcluded yields false.
            Region? selectedRegion = Model.Policy.ShipToLocations?.RegionExcluded?.FirstOrDefault(r => r.RegionName == location.Name);
            return selectedRegion != null;
        }

        /// <summary>
        /// The tree reports its full current selection, so the stored set is replaced rather than
        /// merged.
        /// </summary>
        private void OnSelectedWorldWideLocationsChanged(HashSet<Location> selectedLocations)
        {
            selectedExcludedLocationsWorldWide = selectedLocations;
            SetLocationsChanged();
        }

        private void OnSelectedDomesticLocationsChanged(HashSet<Location> selectedLocations)
        {
            selectedExcludedLocationsDomestic = selectedLocations;
            SetLocationsChanged();
        }

        private void OnSelectedAdditionalLocationsChanged(HashSet<Location> selectedLocations)
        {
            selectedExcludedLocationsAdditional = selectedLocations;
            SetLocationsChanged();
        }

        private void SetLocationsChanged()
        {
            // Missing containers are created so that the first selection also works on a policy
            // that has no ship-to data yet.
            if (Model.Policy.ShipToLocations == null)
            {
                Model.Policy.ShipToLocations = new();
            }

            if (Model.Policy.ShipToLocations.RegionExcluded == null)
            {
                Model.Policy.ShipToLocations.RegionExcluded = new List<Region>();
            }

            // The exclusion list is rebuilt from all three groups on every change, so a change in
            // one tree never drops the choices made in the other two. Any region already in the
            // policy that matches no location in the trees is removed by this clear.
            Model.Policy.ShipToLocations.RegionExcluded.Clear();

            // Each selected location becomes one Region carrying only its Name, taken from the
            // Worldwide, Domestic and Additional sets in that order.
            if (selectedExcludedLocationsWorldWide != null)
            {
                foreach (Location location in selectedExcludedLocationsWorldWide)
                {
                    Model.Policy.ShipToLocations.RegionExcluded.Add(new Region()
                    {
                        RegionName = location.Name
                    });
                }
            }

            if (selectedExcludedLocationsDomestic != null)
            {
                foreach (Location location in selectedExcludedLocationsDomestic)
                {
                    Model.Policy.ShipToLocations.RegionExcluded.Add(new Region()
                    {
                        RegionName = location.Name
                    });
                }
            }

            if (selectedExcludedLocationsAdditional != null)
            {
                foreach (Location location in selectedExcludedLocationsAdditional)
                {
                    Model.Policy.ShipToLocations.RegionExcluded.Add(new Region()
                    {
                        RegionName = location.Name
                    });
                }
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Returning before opening any component leaves the render output empty while loading
            // or after a failed load.
            if (!isInitialized)
            {
                return;
            }

            // Sequence numbers are constant literals so Blazor's diffing can match the same frames
            // across renders.
            builder.OpenComponent<MudGrid>(0);
            builder.AddComponentParameter(1, "Spacing", 1);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<MudItem>(3);
                grid.AddComponentParameter(4, "xs", 12);
                grid.AddAttribute(5, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudText>(6);
                    item.AddComponentParameter(7, "Typo", Typo.h6);
                    item.AddAttribute(8, "ChildContent", (RenderFragment)(text => text.AddContent(9, "Specify Locations to exclude, if any")));
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                // Each column receives a distinct outer sequence number; AddLocationColumn opens a
                // region under it.
                AddLocationColumn(grid, 10, availableExcludedLocationsWorldWide, OnSelectedWorldWideLocationsChanged);
                AddLocationColumn(grid, 11, availableExcludedLocationsDomestic, OnSelectedDomesticLocationsChanged);
                AddLocationColumn(grid, 12, availableExcludedLocationsAdditional, OnSelectedAdditionalLocationsChanged);
            }));
            builder.CloseComponent();
        }

        private void AddLocationColumn(RenderTreeBuilder builder, int sequence, HashSet<Location> items, Action<HashSet<Location>> onSelectedChanged)
        {
            // Inside a region, sequence numbers restart at 0, so the three calls can reuse the
            // same inner numbers without clashing with each other or with the outer frames.
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudItem>(0);
            builder.AddComponentParameter(1, "xs", 12);
            // In MudBlazor's 12-column grid a column is full width on extra-small screens, a third
            // at md and a quarter at lg.
            builder.AddComponentParameter(2, "md", 4);
            builder.AddComponentParameter(3, "lg", 3);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(column =>
            {
                column.OpenComponent<MudTreeView<Location>>(5);
                column.AddComponentParameter(6, "Items", items.ToTreeItems());
                column.AddComponentParameter(7, "ReadOnly", !IsEnabled);
                column.AddComponentParameter(8, "SelectionMode", SelectionMode.MultiSelection);
                // The reported values are copied into a new HashSet for the handler; creating the
                // callback with this as receiver makes the component re-render after the handler
                // runs.
                column.AddComponentParameter(9, "SelectedValuesChanged", EventCallback.Factory.Create<IReadOnlyCollection<Location>>(this, values => onSelectedChanged(values.ToHashSet())));
                column.AddComponentParameter(10, "Dense", true);
                column.AddAttribute(11, "ItemTemplate", (RenderFragment<TreeItemData<Location>>)(item => node =>
                {
                    // Each node's template builds its own MudTreeViewItem, so child nodes are
                    // rendered through this same template, level by level.
                    var context = item.Value!;
                    node.OpenComponent<MudTreeViewItem<Location>>(12);
                    // Child nodes come from ContainsLocations, an empty list for a location
                    // without sub-locations.
                    node.AddComponentParameter(13, "Items", new HashSet<Location>(context.ContainsLocations).ToTreeItems());
                    node.AddComponentParameter(14, "Text", context.Description);
                    node.AddComponentParameter(15, "Value", context);
                    // Selection is recomputed from the policy on every render, so after a change
                    // each node reflects the rebuilt RegionExcluded list rather than the tree's
                    // internal state.
                    node.AddComponentParameter(16, "Selected", IsLocationSelected(context));
                    node.CloseComponent();
                }));
                column.CloseComponent();
            }));
            builder.CloseComponent();
            // The region must close after the MudItem component so the builder's open frames stay
            // balanced.
            builder.CloseRegion();
        }
    }
}
