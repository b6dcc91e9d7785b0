/*
 * Edits a listing's item condition and its condition descriptors inside the single-page editor,
 * writing each choice straight onto the shared Listing taken from the cascading SinglePageEditor.
 * The category's condition policy supplies the selectable conditions. Picking a condition rebuilds
 * the list of descriptors offered for it, and each descriptor is shown either as a dropdown of
 * predefined values or, when it has no values, as a free-text field. Choices are stored in
 * Listing.ConditionDescriptors as entries keyed by descriptor id, with value ids in Value and
 * typed text in AdditionalInfo; typed text is also kept in a local dictionary that feeds the text
 * fields. Initialization must rebuild the descriptors before reading typed text back from the
 * listing, and nothing renders until it finishes.
 */
using System.Text.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using DordaNix.Library;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;

namespace SharedUserInterface.Shared.ListingEditor
{
    public class ListingOptions : BasePage
    {
        /// <summary>
        /// Supplies the listing being edited; every read of Listing goes through it, so the
        /// component expects to sit inside a SinglePageEditor.
        /// </summary>
        [CascadingParameter]
        public SinglePageEditor SinglePageEditor { get; set; }
        
        ListingResponse Listing => SinglePageEditor.Listing;
        /// <summary>
        /// True only when the category details and their condition policy both exist and the policy
        /// marks a condition as required; it sets Required on the condition dropdown and, inverted,
        /// Clearable.
        /// </summary>
        bool IsConditionRequired =>
            Listing.EditorSupport.PrimaryCategoryDetails != null && Listing.EditorSupport.PrimaryCategoryDetails.ItemConditionPolicy != null && Listing.EditorSupport.PrimaryCategoryDetails.ItemConditionPolicy.ItemConditionRequired;

        /// <summary>
        /// Backing list for AvailableConditions, overwritten on each read of that property.
        /// </summary>
        private List<NameAndValue>? _availableConditions;

        /// <summary>
        /// Rebuilt on every read. When a condition policy exists, each of its item conditions
        /// becomes a name/value pair of description and condition id. Without a policy it falls
        /// back to the category's own Conditions list, or null when there are no category details.
        /// The render method reads it several times per pass and gets a fresh list each time.
        /// </summary>
        private List<NameAndValue>? AvailableConditions
        {
            get
            {
                if(Listing.EditorSupport.PrimaryCategoryDetails != null && Listing.EditorSupport.PrimaryCategoryDetails.ItemConditionPolicy != null)
                {
                    _availableConditions = new List<NameAndValue>();

                    foreach(var c in Listing.EditorSupport.PrimaryCategoryDetails.ItemConditionPolicy.ItemConditions)
                    {
                        var nameValue = new NameAndValue()
                        {
                            Name = c.ConditionDescription,
                            Value = c.ConditionId
                        };
                        _availableConditions.Add(nameValue);
                    }

                    return _availableConditions;
                }

                return Listing.EditorSupport.PrimaryCategoryDetails?.Conditions;
            }

        }

        /// <summary>
        /// Descriptors of the currently selected condition. The list is replaced as a whole
        /// whenever the condition changes, and it is read by position in the render loop and in the
        /// two constraint helpers.
        /// </summary>
        List<WLItemConditionDescriptor> AvailableItemConditionDescriptors = new List<WLItemConditionDescriptor>();

        /// <summary>
        /// Free-text descriptor values keyed by descriptor id, shown in the text fields; an entry
        /// can remain after the listing's matching descriptor entry is removed, as when the text is
        /// cleared.
        /// </summary>
        Dictionary<string, string> userEnteredConditionDescriptorValues = new Dictionary<string, string>();

        public ListingOptions() : base(false)
        {
        }

        /// <summary>
        /// Gates BuildRenderTree so that no markup is produced until the descriptor list and typed
        /// values have been rebuilt from the listing.
        /// </summary>
        private bool IsInitialized = false;

        protected async override Task OnInitializedAsync()
        {
            ConsoleWriteLine("Started ListingOptions->OnInitializedAsync()");
            await base.OnInitializedAsync().ConfigureAwait(false);

            // Replays the listing's stored condition through the change handler so the descriptor
            // list matches it. The list is reassigned before that handler's first await, so it is
            // filled by the time the next step runs. An empty stored condition also clears
            // ConditionDescriptors here.
            OnItemConditionValueChanged(Listing.ConditionId);

            // Must come after the line above, because it copies text only for descriptors found in
            // AvailableItemConditionDescriptors.
            BuildUserEnteredValuesFromListing();

            IsInitialized = true;

            ConsoleWriteLine("Completed ListingOptions->OnInitializedAsync()");
        }
        
        
        /// <summary>
        /// Serves both the initial load and user picks from the condition dropdown; the descriptor
        /// rebuild runs synchronously up to its re-render request.
        /// </summary>
        private void OnItemConditionValueChanged(string? selectedConditionId)
        {
            Listing.ConditionId = selectedConditionId;

            // Build the Condition Descriptors but keep any values that have been manually entiered
            BuildAvailableItemConditionDescriptors();

            // Clear out selections if the base Condition value has been cleared
            if (string.IsNullOrWhiteSpace(selectedConditionId))
            {
                // Clearing the condition drops all descriptor entries; switching to a different
                // non-empty condition leaves existing entries in place.
                Listing.ConditionDescriptors = null;
            }

        }


        /// <summary>
        /// Maps the value ids stored on the listing's entry for one descriptor back to the matching
        /// value objects of the available descriptor, so the dropdown can show them as selected.
        /// Example: an entry whose Value is ["a","c"], checked against available values a, b and c,
        /// yields a and c. Returns an empty list when the listing has no entry for the descriptor.
        /// </summary>
        private IEnumerable<WLItemConditionDescriptorValue> GetSelectedValues(string conditionDescriptorId)
        {
            List<WLItemConditionDescriptorValue> lst = new List<WLItemConditionDescriptorValue>();

            if(Listing.ConditionDescriptors != null && Listing.ConditionDescriptors.Length > 0)
            {
                foreach(var conditionDescriptor in Listing.ConditionDescriptors)
                {
                    if(conditionDescriptor.Name == conditionDescriptorId)
                    {
                        foreach (var ac in AvailableItemConditionDescriptors)
                        {
                            if (ac.ConditionDescriptorId == conditionDescriptorId)
                            {
                                if (ac.ConditionDescriptorValues != null)
                                {
                                    foreach (var cdv in ac.ConditionDescriptorValues)
                                    {
                                        if (conditionDescriptor.Value.Contains(cdv.ConditionDescriptorValueId))
                                        {
                                            lst.Add(cdv);
                                        }
                                    }

                                    // Moves on to the next available descriptor; the text
                                    // recording below is reached only when the descriptor's value
                                    // list is null.
                                    continue;
                                }

                                // For a descriptor without values, the entry's AdditionalInfo is
                                // copied into the typed-text dictionary, overwriting any earlier
                                // text.
                                if (userEnteredConditionDescriptorValues.ContainsKey(conditionDescriptorId))
                                {
                                    userEnteredConditionDescriptorValues[conditionDescriptorId] = conditionDescriptor.AdditionalInfo;
                                }
                                else
                                {
                                    userEnteredConditionDescriptorValues.Add(conditionDescriptorId, conditionDescriptor.AdditionalInfo);
                                }


                            }
                        }

                    }
                }
            }

            return lst;
        }

        /// <summary>
        /// Seeds the typed-text dictionary from the listing. Only descriptors whose available
        /// definition has a null or empty value list count as free text, and their AdditionalInfo
        /// is copied under the descriptor id. Entries naming a descriptor that the selected
        /// condition doesn't offer are ignored.
        /// </summary>
        private void BuildUserEnteredValuesFromListing()
        {
            if (Listing.ConditionDescriptors != null && Listing.ConditionDescriptors.Length > 0)
            {
                foreach (var conditionDescriptor in Listing.ConditionDescriptors)
                {
                    var conditionDescriptorId = conditionDescriptor.Name;

                    foreach (var ac in AvailableItemConditionDescriptors)
                    {
                        if (ac.ConditionDescriptorId == conditionDescriptorId)
                        {
                            // See if it is for a user entered instead of selected value here
                            if (ac.ConditionDescriptorValues == null || ac.ConditionDescriptorValues.Count == 0)
                            {
                                if(userEnteredConditionDescriptorValues.ContainsKey(conditionDescriptorId))
                                {
                                    userEnteredConditionDescriptorValues[conditionDescriptorId] = conditionDescriptor.AdditionalInfo;
                                }
                                else
                                {
                                    userEnteredConditionDescriptorValues.Add(conditionDescriptorId, conditionDescriptor.AdditionalInfo);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when nothing has been typed or loaded for the descriptor, which leaves the
        /// text field empty.
        /// </summary>
        private string GetUserEnteredValue(string conditionDescriptorId)
        {
            if (userEnteredConditionDescriptorValues.ContainsKey(conditionDescriptorId))
            {
                return userEnteredConditionDescriptorValues[conditionDescriptorId]!;
            }

            return null;
        }

        /// <summary>
        /// Keeps the listing's descriptor entries in step with a text field, and always records the
        /// text in the dictionary, even when blank. With an existing array, blank text removes the
        /// matching entry, non-blank text overwrites its AdditionalInfo, and unmatched non-blank
        /// text appends a new entry with no Value. Example: entries [X, Y] with Y's text cleared
        /// give [X]; clearing the only entry leaves an empty list, which is stored as null.
        /// </summary>
        private void OnConditionValueEntered(string conditionDescriptorId, string valueEntered)
        {
            userEnteredConditionDescriptorValues[conditionDescriptorId] = valueEntered;

            if(Listing.ConditionDescriptors != null)
            {
                // Works on a list copy so entries can be removed or added before a new array is
                // written back.
                var lst = Listing.ConditionDescriptors.ToList();
                
                ConditionDescriptorType? remove = null;

                var found = false;

                foreach (var existing in lst)
                {
                    if (existing.Name == conditionDescriptorId)
                    {
                        found = true;

                        if (string.IsNullOrWhiteSpace(valueEntered))
                        {
                            remove = existing;
                            // Only the first entry with this id is touched, and the removal waits
                            // until after the loop so the list isn't changed while it is being
                            // enumerated.
                            break;
                        }

                        existing.AdditionalInfo = valueEntered;
                        break;
                    }
                }
                if(remove != null)
                {
                    lst.Remove(remove);
                }
                else if(!found && !string.IsNullOrWhiteSpace(valueEntered))
                {
                    var cd = new ConditionDescriptorType()
                    {
                        Name = conditionDescriptorId,
                        AdditionalInfo = valueEntered

                    };
                    lst.Add(cd);
                }

                // An empty result is stored as null, the same value used when no condition is
                // selected.
                if (lst.Count > 0)
                {
                    Listing.ConditionDescriptors = lst.ToArray();
                }
                else
                {
                    Listing.ConditionDescriptors = null;
                }   
            }
            else if(!string.IsNullOrWhiteSpace(valueEntered))
            {
                // With no array yet there is nothing to remove, so only non-blank text creates a
                // one-entry array.
                var newLst = new List<ConditionDescriptorType>();
                var newDescriptor = new ConditionDescriptorType()
                {
                    Name = conditionDescriptorId,
                    AdditionalInfo = valueEntered
                };

                newLst.Add(newDescriptor);

                Listing.ConditionDescriptors = newLst.ToArray();
            }

        }

        /// <summary>
        /// Follows the same add, update and remove pattern as OnConditionValueEntered, but for
        /// dropdown picks. A null selection removes the descriptor's entry; any other selection
        /// sets Value to a one-element array holding its value id, with a null id stored as an
        /// empty string. Each call replaces the previous Value instead of adding to it, and the
        /// AdditionalInfo of an existing entry is left as it was.
        /// </summary>
        private void OnItemConditionDescriptorChanged(string conditionDescriptorId, WLItemConditionDescriptorValue wlItemConditionDescriptorValue)
        {
            if (Listing.ConditionDescriptors != null)
            {
                var lst = Listing.ConditionDescriptors.ToList();

                ConditionDescriptorType? remove = null;

                var found = false;

                foreach (var existing in lst)
                {
                    if (existing.Name == conditionDescriptorId)
                    {
                        found = true;
                        if (wlItemConditionDescriptorValue == null)
                        {
                            remove = existing;
                            break;
                        }

                        existing.Value = new[] { wlItemConditionDescriptorValue.ConditionDescriptorValueId ?? "" };
                        break;
                    }
                }
                if (remove != null)
                {
                    lst.Remove(remove);
                }
                else if (!found && wlItemConditionDescriptorValue != null)
                {
                    var cd = new ConditionDescriptorType()
                    {
                        Name = conditionDescriptorId,
                        Value = new[] { wlItemConditionDescriptorValue.ConditionDescriptorValueId ?? "" }
                    };
                    lst.Add(cd);
                }

                if (lst.Count > 0)
                {
                    Listing.ConditionDescriptors = lst.ToArray();
                }
                else
                {
                    Listing.ConditionDescriptors = null;
                }
            }
            else if (wlItemConditionDescriptorValue != null)
            {
                // No array yet but a real selection: a one-entry array is created directly.
                Listing.ConditionDescriptors = new ConditionDescriptorType[1];
                Listing.ConditionDescriptors[0] = new ConditionDescriptorType()
                {
                    Name = conditionDescriptorId,
                    Value = new[] { wlItemConditionDescriptorValue.ConditionDescriptorValueId ?? "" }

                };
            }
        }


        /// <summary>
        /// Resets the descriptor list. Then, when a condition policy exists and a condition is
        /// selected, it copies the descriptors of the item condition whose id matches, and the last
        /// match wins if there are several. With no match or no selection the list stays empty. It
        /// ends by asking the component to re-render so the descriptor fields follow the new
        /// condition.
        /// </summary>
        private async Task BuildAvailableItemConditionDescriptors()
        {
            AvailableItemConditionDescriptors = new List<WLItemConditionDescriptor>();

            if (Listing.EditorSupport.PrimaryCategoryDetails != null && Listing.EditorSupport.PrimaryCategoryDetails.ItemConditionPolicy != null
                && !string.IsNullOrWhiteSpace(Listing.ConditionId))
            {
                foreach (var c in Listing.EditorSupport.PrimaryCategoryDetails.ItemConditionPolicy.ItemConditions)
                {
                    if (c.ConditionId == Listing.ConditionId)
                    {
                        AvailableItemConditionDescriptors = new List<WLItemConditionDescriptor>(c.ConditionDescriptors);
                    }
                }
            }

            await InvokeAsync(StateHasChanged).ConfigureAwait(false);
        }

        /// <summary>
        /// Compares the descriptor's usage constraint with "REQUIRED", and a missing constraint
        /// counts as optional; idx must be a valid position in AvailableItemConditionDescriptors.
        /// </summary>
        private bool IsConditionDescriptorRequired(int idx)
        {
            return AvailableItemConditionDescriptors[idx].ConditionDescriptorConstraint?.Usage == "REQUIRED";
        }

        /// <summary>
        /// A missing constraint, or any cardinality other than "MULTI", gives single selection.
        /// </summary>
        private bool IsMultiSelectionAllowed(int idx)
        {
            return AvailableItemConditionDescriptors[idx].ConditionDescriptorConstraint?.Cardinality == "MULTI";
        }

        /// <summary>
        /// Builds the markup by hand with fixed sequence numbers, so Blazor's diff matches the same
        /// element across renders, including items produced inside loops. The layout is a padded
        /// column and a row holding the SelectListingOptions child, then the condition dropdown and
        /// one field per descriptor.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (IsInitialized)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "col-12 pt-4 pb-4");
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "row");

                builder.OpenComponent<SelectListingOptions>(4);
                builder.AddComponentParameter(5, "Listing", Listing);
                builder.AddComponentParameter(6, "PrimaryCategoryDetails", Listing.EditorSupport.PrimaryCategoryDetails);
                builder.CloseComponent();

                // The descriptor fields are nested inside this check, so they don't appear when no
                // conditions are available.
                if (AvailableConditions != null && AvailableConditions.Count > 0)
                {
                    builder.OpenElement(7, "div");
                    builder.AddAttribute(8, "class", "col-12 col-lg-4 col-md-6 mb-1");
                    builder.OpenComponent<MudSelect<string>>(9);
                    builder.AddComponentParameter(10, "Value", Listing.ConditionId);
                    builder.AddComponentParameter(11, "Strict", true);
                    builder.AddComponentParameter(12, "Required", IsConditionRequired);
                    builder.AddComponentParameter(13, "Clearable", !IsConditionRequired);
                    builder.AddComponentParameter(14, "Margin", Margin.Dense);
                    builder.AddComponentParameter(15, "Label", "Select Condition");
                    builder.AddComponentParameter(16, "Variant", Variant.Outlined);
                    // A pick runs the change handler, which stores the condition id on the listing
                    // and rebuilds the descriptor list.
                    builder.AddComponentParameter(17, "ValueChanged", EventCallback.Factory.Create<string>(this, (string args) => OnItemConditionValueChanged(args)));
                    builder.AddComponentParameter(18, "ChildContent", (RenderFragment)(selectBuilder =>
                    {
                        foreach (var item in AvailableConditions)
                        {
                            selectBuilder.OpenComponent<MudSelectItem<string>>(19);
                            selectBuilder.AddComponentParameter(20, "Value", item.Value);
                            selectBuilder.AddComponentParameter(21, "ChildContent", (RenderFragment)(itemBuilder =>
                            {
                                // Each option shows its name followed by its id in brackets; for
                                // example, a condition named Used with id 3 reads "Used [3]".
                                itemBuilder.AddContent(22, item.Name + " [" + item.Value + "]");
                            }));
                            selectBuilder.CloseComponent();
                        }
                    }));
                    builder.CloseComponent();
                    builder.CloseElement();

                    if (AvailableItemConditionDescriptors != null && AvailableItemConditionDescriptors.Count > 0)
                    {
                        // idx follows the loop position so the index-based constraint helpers read
                        // the same descriptor as the current iteration.
                        var idx = -1;
                        foreach (var descriptor in AvailableItemConditionDescriptors)
                        {
                            idx++;
                            // Declared inside the loop, so each callback below captures its own
                            // descriptor id.
                            var conditionDescriptorId = AvailableItemConditionDescriptors[idx].ConditionDescriptorId;
                            var conditionDescriptorValues = AvailableItemConditionDescriptors[idx].ConditionDescriptorValues;

                            // Descriptors with predefined values become a dropdown, and those
                            // without any become a free-text field.
                            if (conditionDescriptorValues != null && conditionDescriptorValues.Count > 0)
                            {
                                builder.OpenElement(23, "div");
                                builder.AddAttribute(24, "class", "col-12 col-lg-4 col-md-6 mb-1");
                                builder.OpenComponent<MudSelect<WLItemConditionDescriptorValue>>(25);
                                builder.AddComponentParameter(26, "Strict", true);
                                builder.AddComponentParameter(27, "id", AvailableItemConditionDescriptors[idx].ConditionDescriptorId);
                                builder.AddComponentParameter(28, "MultiSelection", IsMultiSelectionAllowed(idx));
                                builder.AddComponentParameter(29, "Required", IsConditionDescriptorRequired(idx));
                                builder.AddComponentParameter(30, "Clearable", !IsConditionDescriptorRequired(idx));
                                builder.AddComponentParameter(31, "Margin", Margin.Dense);
                                builder.AddComponentParameter(32, "Label", AvailableItemConditionDescriptors[idx].ConditionDescriptorHelpText);
                                // Pre-selects the values already stored on the listing for this
                                // descriptor.
                                builder.AddComponentParameter(33, "SelectedValues", GetSelectedValues(conditionDescriptorId));
                                builder.AddComponentParameter(34, "Variant", Variant.Outlined);
                                // A pick or a clear updates only this descriptor's entry on the
                                // listing.
                                builder.AddComponentParameter(35, "ValueChanged", EventCallback.Factory.Create<WLItemConditionDescriptorValue>(this,
                                    (WLItemConditionDescriptorValue conditionDescriptorValue) => OnItemConditionDescriptorChanged(conditionDescriptorId, conditionDescriptorValue)));
                                builder.AddComponentParameter(36, "ChildContent", (RenderFragment)(selectBuilder =>
                                {
                                    foreach (var conditionDescriptorValue in conditionDescriptorValues)
                                    {
                                        selectBuilder.OpenComponent<MudSelectItem<WLItemConditionDescriptorValue>>(37);
                                        selectBuilder.AddComponentParameter(38, "Value", conditionDescriptorValue);
                                        selectBuilder.AddComponentParameter(39, "ChildContent", (RenderFragment)(itemBuilder =>
                                        {
                                            itemBuilder.AddContent(40, conditionDescriptorValue.ConditionDescriptorValueName + " [" + conditionDescriptorValue.ConditionDescriptorValueId + "]");
                                        }));
                                        selectBuilder.CloseComponent();
                                    }
                                }));
                                builder.CloseComponent();
                                builder.CloseElement();
                            }
                            else
                            {
                                builder.OpenElement(41, "div");
                                builder.AddAttribute(42, "class", "col-12 col-lg-4 col-md-6 mb-1");
                                builder.OpenComponent<MudTextField<string>>(43);
                                builder.AddComponentParameter(44, "InputType", InputType.Text);
                                builder.AddComponentParameter(45, "Label", AvailableItemConditionDescriptors[idx].ConditionDescriptorHelpText);
                                builder.AddComponentParameter(46, "Variant", Variant.Outlined);
                                builder.AddComponentParameter(47, "Margin", Margin.Dense);
                                builder.AddComponentParameter(48, "Class", "mb-6");
                                builder.AddComponentParameter(49, "Required", IsConditionDescriptorRequired(idx));
                                builder.AddComponentParameter(50, "Clearable", !IsConditionDescriptorRequired(idx));
                                // Shows text from the typed-text dictionary, which was seeded from
                                // the listing during initialization.
                                builder.AddComponentParameter(51, "Value", GetUserEnteredValue(conditionDescriptorId));
                                // Each change updates both the dictionary and the listing's entry
                                // for this descriptor.
                                builder.AddComponentParameter(52, "ValueChanged", EventCallback.Factory.Create<string>(this,
                                    (string value) => OnConditionValueEntered(conditionDescriptorId, value)));
                                builder.CloseComponent();
                                builder.CloseElement();
                            }
                        }
                    }
                }

                // Closes the row and then the outer column opened at the top.
                builder.CloseElement();
                builder.CloseElement();
            }
        }

    }
}
