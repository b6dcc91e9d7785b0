/*
 * Renders a multi-value picker for one item specific, collecting choices locally and passing them
 * to the parent only when "Done selecting" is clicked. OnInitialized runs once and builds the
 * label from MinValues and MaxValues, seeds SelectedValues with any existing selections, and
 * decides whether a first-character filter is needed. The filter works as in the single-value
 * picker: more than 100 available values show a digit and letter select first, and the value list
 * and button stay hidden until a character is chosen. The multi-select reads SelectedValues and
 * writes changes back to it, and AcceptSelectedValues hands the set to OnSelectedValuesChanged
 * unless it is empty.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using SharedUserInterface.Models;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace SharedUserInterface.Shared.ListingEditor
{
    public class SelectItemSpecificValues : ComponentBase
    {
        [Parameter]
        public ItemSpecific SelectedItemSpecific { get; set; }
        [Parameter]
        public EventCallback<HashSet<string>> OnSelectedValuesChanged { get; set; }
        /// <summary>
        /// Starts as an empty HashSet, which the casts in OnInitialized and AcceptSelectedValues
        /// expect. The SelectedValuesChanged handler replaces it with the sequence the multi-select
        /// supplies.
        /// </summary>
        public IEnumerable<string> SelectedValues { get; set; } = new HashSet<string>();

        private string labelText;
        private bool showAlphaSelector;
        private string selectedFirstChar;

        private bool isInitialized;

        /// <summary>
        /// OnInitialized runs once per component instance, so later parameter changes do not
        /// rebuild the label, the seeded selection or the filter flag.
        /// </summary>
        protected override void OnInitialized()
        {
            try
            {
                // For example, MinValues 1, MaxValues 3 and Name "Color" give "Select from 1 to 3
                // values for 'Color'".
                labelText = $"Select from {SelectedItemSpecific.MinValues} to {SelectedItemSpecific.MaxValues} values for '{SelectedItemSpecific.Name}'";
                // UnionWith drops duplicates, so existing selections of "Red", "Red" and "Blue"
                // seed a set of two entries.
                if (SelectedItemSpecific.SelectedValues != null && SelectedItemSpecific.SelectedValues.Count > 0)
                {
                    ((HashSet<string>)SelectedValues).UnionWith(SelectedItemSpecific.SelectedValues);
                }

                // The flag is only ever set to true here, so it keeps its default of false for 100
                // or fewer values.
                if (SelectedItemSpecific.AvailableValues != null && SelectedItemSpecific.AvailableValues.Count > 100)
                {
                    showAlphaSelector = true;
                }
            }
            finally
            {
                isInitialized = true;
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (!isInitialized)
            {
                return;
            }

            if (showAlphaSelector)
            {
                builder.OpenComponent<MudItem>(0);
                builder.AddComponentParameter(1, "xs", 12);
                builder.AddAttribute(2, "ChildContent", (RenderFragment)(itemBuilder =>
                {
                    itemBuilder.OpenComponent<MudSelect<string>>(3);
                    itemBuilder.AddComponentParameter(4, "Label", $"Show {SelectedItemSpecific.Name} values Starting with");
                    itemBuilder.AddComponentParameter(5, "Variant", Variant.Outlined);
                    itemBuilder.AddComponentParameter(6, "Margin", Margin.Dense);
                    itemBuilder.AddComponentParameter(7, "Strict", true);
                    itemBuilder.AddComponentParameter(8, "Value", selectedFirstChar);
                    itemBuilder.AddComponentParameter(9, "ValueChanged", EventCallback.Factory.Create<string>(this, OnFirstCharacterSelected));
                    itemBuilder.AddAttribute(10, "ChildContent", (RenderFragment)(selectBuilder =>
                    {
                        for (int digit = 0; digit < 10; digit++)
                        {
                            selectBuilder.OpenComponent<MudSelectItem<string>>(11);
                            selectBuilder.AddComponentParameter(12, "Value", $"{digit}");
                            selectBuilder.CloseComponent();
                        }
                        for (int offset = 0; offset < 26; offset++)
                        {
                            char letter = (char)('A' + offset);
                            selectBuilder.OpenComponent<MudSelectItem<string>>(13);
                            selectBuilder.AddComponentParameter(14, "Value", letter.ToString());
                            selectBuilder.CloseComponent();
                        }
                    }));
                    itemBuilder.CloseComponent();
                }));
                builder.CloseComponent();
            }

            // The value select and the Done button share this condition, so with the filter on,
            // neither appears until a character is picked.
            if (!showAlphaSelector || !string.IsNullOrWhiteSpace(selectedFirstChar))
            {
                builder.OpenComponent<MudItem>(15);
                builder.AddComponentParameter(16, "xs", 12);
                // The row is full width on small screens, and on medium screens and up it splits
                // 10 to 2 with the button on the same 12-column row.
                builder.AddComponentParameter(17, "md", 10);
                builder.AddAttribute(18, "ChildContent", (RenderFragment)(itemBuilder =>
                {
                    itemBuilder.OpenComponent<MudSelect<string>>(19);
                    itemBuilder.AddComponentParameter(20, "Label", labelText);
                    itemBuilder.AddComponentParameter(21, "Variant", Variant.Outlined);
                    itemBuilder.AddComponentParameter(22, "Margin", Margin.Dense);
                    itemBuilder.AddComponentParameter(23, "Strict", true);
                    // MultiSelection lets several values be checked, and SelectAll adds a single
                    // entry that checks every listed option.
                    itemBuilder.AddComponentParameter(24, "MultiSelection", true);
                    itemBuilder.AddComponentParameter(25, "SelectAll", true);
                    itemBuilder.AddComponentParameter(26, "AnchorOrigin", Origin.BottomLeft);
                    itemBuilder.AddComponentParameter(27, "TransformOrigin", Origin.TopLeft);
                    itemBuilder.AddComponentParameter(28, "SelectedValues", SelectedValues);
                    // The handler only stores the new sequence, and the parent hears nothing until
                    // AcceptSelectedValues runs. Because the callback is created with this
                    // component as its receiver, the component re-renders after each change.
                    itemBuilder.AddComponentParameter(29, "SelectedValuesChanged",
                        EventCallback.Factory.Create<IEnumerable<string>>(this, (IEnumerable<string> values) => SelectedValues = values));
                    itemBuilder.AddAttribute(30, "ChildContent", (RenderFragment)(selectBuilder =>
                    {
                        foreach (string value in SelectedItemSpecific.AvailableValues ?? Enumerable.Empty<string>())
                        {
                            if (!string.IsNullOrWhiteSpace(selectedFirstChar))
                            {
                                // The match ignores case, so the filter "A" lists "apple" as well
                                // as "Apple".
                                if (value.StartsWith(selectedFirstChar, StringComparison.OrdinalIgnoreCase))
                                {
                                    selectBuilder.OpenComponent<MudSelectItem<string>>(31);
                                    selectBuilder.AddComponentParameter(32, "Value", value);
                                    selectBuilder.CloseComponent();
                                }
                            }
                            else
                            {
                                selectBuilder.OpenComponent<MudSelectItem<string>>(33);
                                selectBuilder.AddComponentParameter(34, "Value", value);
                                selectBuilder.CloseComponent();
                            }
                        }
                    }));
                    itemBuilder.CloseComponent();
                }));
                builder.CloseComponent();

                // The button that sends the collected selection to the parent.
                builder.OpenComponent<MudItem>(36);
                builder.AddComponentParameter(37, "xs", 12);
                builder.AddComponentParameter(38, "md", 2);
                builder.AddAttribute(39, "ChildContent", (RenderFragment)(itemBuilder =>
                {
                    itemBuilder.OpenComponent<MudButton>(40);
                    itemBuilder.AddComponentParameter(41, "Color", Color.Primary);
                    itemBuilder.AddComponentParameter(42, "Variant", Variant.Filled);
                    itemBuilder.AddComponentParameter(43, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AcceptSelectedValues));
                    itemBuilder.AddAttribute(44, "ChildContent", (RenderFragment)(buttonBuilder =>
                    {
                        buttonBuilder.AddContent(45, "Done selecting");
                    }));
                    itemBuilder.CloseComponent();
                }));
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// An empty selection returns early, so OnSelectedValuesChanged is never raised with an
        /// empty set. The parent receives the component's own set instance.
        /// </summary>
        private async Task AcceptSelectedValues()
        {
            if (((HashSet<string>)SelectedValues).Count == 0)
            {
                return;
            }

            if (OnSelectedValuesChanged.HasDelegate)
            {
                await InvokeAsync(() => OnSelectedValuesChanged.InvokeAsync((HashSet<string>)SelectedValues)).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Stores the chosen character and swaps the label on the value select to say which filter
        /// is active. StateHasChanged re-renders so the value select and Done button appear with
        /// the filtered options.
        /// </summary>
        private async Task OnFirstCharacterSelected(string selectedChar)
        {
            selectedFirstChar = selectedChar;
            labelText = $"Showing {SelectedItemSpecific.Name} values Starting with {selectedFirstChar}";
            await InvokeAsync(StateHasChanged).ConfigureAwait(false);
        }
    }
}
