/*
 * Renders a picker for one value of an item specific, building the MudBlazor components directly
 * in the render tree. Each parameter set runs Initialize, which fills the label, current selection
 * and filter fields that BuildRenderTree then reads. When there are more than 100 available
 * values, a first-character select of digits and letters comes first, and the value list stays
 * hidden until a character is picked. A chosen value is only forwarded through
 * SelectedValueChanged and is not stored here, so the shown selection changes only when a later
 * parameter set carries it in SelectedValues.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using SharedUserInterface.Models;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace SharedUserInterface.Shared.ListingEditor
{
    public class SelectItemSpecificValue : ComponentBase
    {
        [Parameter]
        public ItemSpecific SelectedItemSpecific { get; set; }

        [Parameter]
        public EventCallback<string> SelectedValueChanged { get; set; }


        /// <summary>
        /// Name seen at the last full rebuild. It is null until Initialize first runs, so the first
        /// parameter set always takes the full path.
        /// </summary>
        private string previousItemSpecificName;
        private string labelText;
        private string selectedValue;
        private bool showAlphaSelector;
        private string selectedFirstChar;

        /// <summary>
        /// BuildRenderTree emits nothing until this is true. It is set in a finally block, so it is
        /// true even if Initialize throws partway through.
        /// </summary>
        private bool isInitialized;

        protected override async Task OnParametersSetAsync()
        {
            Initialize();
            await base.OnParametersSetAsync().ConfigureAwait(false);
        }

        private void Initialize()
        {
            try
            {
                // Parameters arrive again on every parent render, so state is rebuilt only when
                // the item specific's name changes. This keeps the user's first-character filter
                // across unrelated parent renders, while the selected value follows the parent.
                if (previousItemSpecificName != null
                    && previousItemSpecificName.Equals(SelectedItemSpecific.Name))
                {
                    // The same-name path refreshes only the selection. The label, the filter flag
                    // and the chosen character stay as they were, including a "Showing ..." label
                    // set by OnFirstCharacterSelected.
                    selectedValue = SelectedItemSpecific.SelectedValues != null && SelectedItemSpecific.SelectedValues.Count > 0
                        ? SelectedItemSpecific.SelectedValues[0]
                        : null;
                    return;
                }
                
                previousItemSpecificName = SelectedItemSpecific.Name;
                labelText = $"Select a value for '{SelectedItemSpecific.Name}'";

                if (SelectedItemSpecific.SelectedValues != null && SelectedItemSpecific.SelectedValues.Count > 0)
                {
                    selectedValue = SelectedItemSpecific.SelectedValues[0];
                } else
                {
                    selectedValue = null;
                }

                // The threshold is strict: 101 available values turn the filter on, while exactly
                // 100 show one plain list.
                if (SelectedItemSpecific.AvailableValues != null
                && SelectedItemSpecific.AvailableValues.Count > 100)
                {
                    showAlphaSelector = true;
                } else
                {
                    showAlphaSelector = false;
                }

                // Clearing the character means a new item specific with the filter on starts with
                // its value select hidden.
                selectedFirstChar = null;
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
                // Sequence numbers are fixed per source position so the renderer can match frames
                // between renders. Loop bodies reuse the same numbers on every pass.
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
                        // This gives 36 options in order: "0" to "9", then "A" to "Z".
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

            // Without the filter the value select always renders. With it, the select renders only
            // after a character has been chosen; for example, picking "B" shows only values
            // beginning with b or B.
            if (!showAlphaSelector || !string.IsNullOrWhiteSpace(selectedFirstChar))
            {
                builder.OpenComponent<MudItem>(15);
                builder.AddComponentParameter(16, "xs", 12);
                builder.AddAttribute(17, "ChildContent", (RenderFragment)(itemBuilder =>
                {
                    itemBuilder.OpenComponent<MudSelect<string>>(18);
                    itemBuilder.AddComponentParameter(19, "Value", selectedValue);
                    itemBuilder.AddComponentParameter(20, "Label", labelText);
                    itemBuilder.AddComponentParameter(21, "Strict", true);
                    itemBuilder.AddComponentParameter(22, "Variant", Variant.Outlined);
                    itemBuilder.AddComponentParameter(23, "Margin", Margin.Dense);
                    itemBuilder.AddComponentParameter(24, "ValueChanged", EventCallback.Factory.Create<string>(this, OnValueChanged));
                    itemBuilder.AddAttribute(25, "ChildContent", (RenderFragment)(selectBuilder =>
                    {
                        // Null AvailableValues gives an empty option list instead of throwing.
                        foreach (string value in SelectedItemSpecific.AvailableValues ?? Enumerable.Empty<string>())
                        {
                            if (!string.IsNullOrWhiteSpace(selectedFirstChar))
                            {
                                // The comparison ignores case, so a value beginning with a
                                // lowercase letter matches the uppercase filter letter.
                                if (value.StartsWith(selectedFirstChar, StringComparison.OrdinalIgnoreCase))
                                {
                                    selectBuilder.OpenComponent<MudSelectItem<string>>(26);
                                    selectBuilder.AddComponentParameter(27, "Value", value);
                                    selectBuilder.CloseComponent();
                                }
                            }
                            else
                            {
                                selectBuilder.OpenComponent<MudSelectItem<string>>(28);
                                selectBuilder.AddComponentParameter(29, "Value", value);
                                selectBuilder.CloseComponent();
                            }
                        }
                    }));
                    itemBuilder.CloseComponent();
                }));
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// selectedValue is not assigned here. InvokeAsync runs the callback through the
        /// component's dispatcher.
        /// </summary>
        private async Task OnValueChanged(string value)
        {
            if (SelectedValueChanged.HasDelegate)
            {
                await InvokeAsync(() => SelectedValueChanged.InvokeAsync(value)).ConfigureAwait(false);
            }

        }

        /// <summary>
        /// The new label is the one on the value select, and it stays until a different item
        /// specific name triggers a rebuild. StateHasChanged re-renders so the value select appears
        /// with the filtered options.
        /// </summary>
        private async Task OnFirstCharacterSelected(string selectedChar)
        {
            selectedFirstChar = selectedChar;
            labelText = $"Showing {SelectedItemSpecific.Name} values Starting with {selectedFirstChar}";
            await InvokeAsync(StateHasChanged).ConfigureAwait(false);
        }
    }
}
