/*
 * Renders the main-details section of the listing editor as a hand-built render tree. Every field
 * two-way binds to the listing held by the cascaded SinglePageEditor, so edits go straight into
 * that shared object. Optional fields are shown or hidden by the editor flags in UserPreferences.
 * Nothing renders until OnInitializedAsync has finished awaiting the base initialization, after
 * which BuildRenderTree emits two wrapping divs containing the inputs and selectors.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Types;

namespace SharedUserInterface.Shared.ListingEditor;

public partial class MainDetails : BasePage
{
    /// <summary>
    /// Supplied by an ancestor SinglePageEditor; this component both reads the listing from it and
    /// writes edits back into it.
    /// </summary>
    [CascadingParameter]
    public SinglePageEditor SinglePageEditor { get; set; }

    /// <summary>
    /// Evaluated on every access rather than cached, so each ValueChanged lambda writes into
    /// whatever listing the editor currently holds.
    /// </summary>
    private ListingResponse Listing => SinglePageEditor.Listing;
    /// <summary>
    /// Gates BuildRenderTree so the form is not built before base initialization has completed.
    /// </summary>
    private bool IsInitialized { get; set; } = false;

    public MainDetails() : base(false)
    {

    }

    protected override async Task OnInitializedAsync()
    {
        ConsoleWriteLine("Started MainDetails->OnInitializedAsync()");

        // Cleared before the await so that any render happening while the base initialization is
        // still pending produces an empty tree.
        IsInitialized = false;
        await base.OnInitializedAsync().ConfigureAwait(false);

        IsInitialized = true;

        ConsoleWriteLine("Completed MainDetails->OnInitializedAsync()");
    }

    protected override Task OnAfterRenderAsync(bool firstRender)
    {
        // Logs re-renders only; the first render after initialization is not logged.
        if (firstRender == false)
        {
            ConsoleWriteLine("MainDetails->OnAfterRenderAsync()");
        }

        return base.OnAfterRenderAsync(firstRender);

    }

    /// <summary>
    /// Each field passes a Value and a ValueChanged pair, which gives two-way binding against
    /// Listing. The sequence numbers are fixed literals that only increase, which lets Blazor's
    /// diffing match frames between renders even when a conditional block is skipped.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Before initialization the component contributes no markup at all.
        if (!IsInitialized)
        {
            return;
        }

        // An outer full-width div wraps an inner row div. Both are closed by the two CloseElement
        // calls at the end of the method.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "col-12 pt-4 pb-4");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "row");
        builder.AddAttribute(4, "style", "width: unset;");

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "col-12 col-lg-6 col-md-6 mb-1");
        // Immediate makes the field push its value on each keystroke rather than on blur.
        // MaxLength limits input and Counter displays the same limit, both taken from the user's
        // editor preferences.
        builder.OpenComponent<MudTextField<string>>(7);
        builder.AddComponentParameter(8, "Label", "Enter Product Title");
        builder.AddComponentParameter(9, "Variant", Variant.Outlined);
        builder.AddComponentParameter(10, "Margin", Margin.Dense);
        builder.AddComponentParameter(11, "MaxLength", UserPreferences.Editor.MaxCharsForTitle);
        builder.AddComponentParameter(12, "Counter", (int?)UserPreferences.Editor.MaxCharsForTitle);
        builder.AddComponentParameter(13, "Immediate", true);
        builder.AddComponentParameter(14, "Class", "mb-6");
        builder.AddComponentParameter(15, "Value", Listing.Title);
        // Because the callback is created with this as receiver, the component re-renders after
        // every change, and the new title is immediately visible to anything else reading the
        // editor's listing.
        builder.AddComponentParameter(16, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Listing.Title = value));
        builder.CloseComponent();
        builder.CloseElement();

        // When a Hide flag is set the whole block, including its wrapper div, is skipped. Later
        // blocks keep their own sequence numbers, so the tree stays diffable.
        if (!UserPreferences.Editor.HideSubTitle)
        {
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "col-12 col-lg-6 col-md-6 mb-1");
            builder.OpenComponent<MudTextField<string>>(19);
            builder.AddComponentParameter(20, "Label", "Enter Product Sub Title");
            builder.AddComponentParameter(21, "Variant", Variant.Outlined);
            builder.AddComponentParameter(22, "Margin", Margin.Dense);
            builder.AddComponentParameter(23, "MaxLength", UserPreferences.Editor.MaxCharsForSubTitle);
            builder.AddComponentParameter(24, "Counter", (int?)UserPreferences.Editor.MaxCharsForSubTitle);
            builder.AddComponentParameter(25, "Immediate", true);
            builder.AddComponentParameter(26, "Class", "mb-6");
            builder.AddComponentParameter(27, "Value", Listing.SubTitle);
            builder.AddComponentParameter(28, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Listing.SubTitle = value));
            builder.CloseComponent();
            builder.CloseElement();
        }

        if (!UserPreferences.Editor.HideConditionDescription)
        {
            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "col-12 col-lg-6 col-md-6 mb-1");
            builder.OpenComponent<MudTextField<string>>(31);
            // Lines is set to 1, so the condition description renders as a single-line field.
            builder.AddComponentParameter(32, "Lines", 1);
            builder.AddComponentParameter(33, "Label", "Condition Description");
            builder.AddComponentParameter(34, "Variant", Variant.Outlined);
            builder.AddComponentParameter(35, "Margin", Margin.Dense);
            builder.AddComponentParameter(36, "Class", "mb-6");
            builder.AddComponentParameter(37, "Value", Listing.ConditionDescription);
            builder.AddComponentParameter(38, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Listing.ConditionDescription = value));
            builder.CloseComponent();
            builder.CloseElement();
        }

        if (!UserPreferences.Editor.HideDescriptionTemplate)
        {
            builder.OpenElement(39, "div");
            builder.AddAttribute(40, "class", "col-12 col-lg-6 col-md-6 mb-1");
            // The template choices come from the listing's EditorSupport data, and the chosen id
            // is stored as a nullable long in AdTemplateId.
            builder.OpenComponent<SelectDescriptionTemplate>(41);
            builder.AddComponentParameter(42, "AvailableDescriptionTemplates", Listing.EditorSupport.AvailableDescriptionTemplates);
            builder.AddComponentParameter(43, "SelectedDescriptionTemplateId", Listing.AdTemplateId);
            builder.AddComponentParameter(44, "SelectedDescriptionTemplateIdChanged", EventCallback.Factory.Create<long?>(this, value => Listing.AdTemplateId = value));
            builder.CloseComponent();
            builder.CloseElement();
        }

        // The description block is always rendered and is not controlled by any Hide preference.
        builder.OpenElement(45, "div");
        builder.AddAttribute(46, "class", "col-12 mb-7");
        builder.OpenComponent<MudText>(47);
        // The label is supplied as a ChildContent fragment with its own sequence number inside
        // that fragment.
        builder.AddAttribute(48, "ChildContent", (RenderFragment)(content => content.AddContent(49, "Description")));
        builder.CloseComponent();
        builder.OpenComponent<MudPaper>(50);
        // The rich text editor is nested inside the paper component through a RenderFragment. Its
        // builder is separate from the outer one, which is why its sequence numbers continue
        // independently.
        builder.AddAttribute(51, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<RichTextEditor>(52);
            content.AddComponentParameter(53, "Value", Listing.Description);
            // Each edit in the rich text editor replaces Listing.Description with the HTML string
            // it reports.
            content.AddComponentParameter(54, "ValueChanged", EventCallback.Factory.Create<string>(this, v => Listing.Description = v));
            content.AddComponentParameter(55, "PlaceholderText", "Listing description HTML");
            content.AddComponentParameter(56, "MaxHeight", "600px");
            content.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();

        if (!UserPreferences.Editor.HideSku)
        {
            builder.OpenElement(57, "div");
            builder.AddAttribute(58, "class", "col-12 col-lg-4 col-md-6 mb-1");
            builder.OpenComponent<MudTextField<string>>(59);
            builder.AddComponentParameter(60, "Label", "SKU");
            builder.AddComponentParameter(61, "Variant", Variant.Outlined);
            builder.AddComponentParameter(62, "Margin", Margin.Dense);
            builder.AddComponentParameter(63, "Class", "mb-6");
            builder.AddComponentParameter(64, "Value", Listing.Sku);
            builder.AddComponentParameter(65, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Listing.Sku = value));
            builder.CloseComponent();
            builder.CloseElement();
        }

        if (!UserPreferences.Editor.HideLotSize)
        {
            builder.OpenElement(66, "div");
            builder.AddAttribute(67, "class", "col-12 col-lg-4 col-md-6 mb-1");
            // A nullable int lets the lot size be left empty. Min 0 and Step 1 keep the value a
            // whole number that is zero or more.
            builder.OpenComponent<MudNumericField<int?>>(68);
            builder.AddComponentParameter(69, "Min", (int?)0);
            builder.AddComponentParameter(70, "Step", (int?)1);
            builder.AddComponentParameter(71, "Label", "Lot Size");
            builder.AddComponentParameter(72, "Variant", Variant.Outlined);
            builder.AddComponentParameter(73, "Margin", Margin.Dense);
            builder.AddComponentParameter(74, "Class", "mb-6");
            builder.AddComponentParameter(75, "Value", Listing.LotSize);
            builder.AddComponentParameter(76, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => Listing.LotSize = value));
            builder.CloseComponent();
            builder.CloseElement();
        }

        if (!UserPreferences.Editor.HideAvgUnitCost)
        {
            builder.OpenElement(77, "div");
            builder.AddAttribute(78, "class", "col-12 col-lg-4 col-md-6 mb-1");
            // Non-nullable decimal with format N2, so a cost of 12.5 is displayed as 12.50 and the
            // minimum is 0.
            builder.OpenComponent<MudNumericField<decimal>>(79);
            builder.AddComponentParameter(80, "Min", 0.0m);
            builder.AddComponentParameter(81, "Format", "N2");
            builder.AddComponentParameter(82, "Label", "Avg Unit Cost");
            builder.AddComponentParameter(83, "Variant", Variant.Outlined);
            builder.AddComponentParameter(84, "Margin", Margin.Dense);
            builder.AddComponentParameter(85, "Class", "mb-6");
            builder.AddComponentParameter(86, "Value", Listing.AverageUnitCost);
            builder.AddComponentParameter(87, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => Listing.AverageUnitCost = value));
            builder.CloseComponent();
            builder.CloseElement();
        }

        // The folder selector is always shown and is scoped to ListingView folders. The selected
        // id is written to FolderId.
        builder.OpenElement(88, "div");
        builder.AddAttribute(89, "class", "col-12 mb-6");
        builder.OpenComponent<SelectUserManagedFolder>(90);
        builder.AddComponentParameter(91, "AvailableUserManagedFolders", Listing.EditorSupport.AvailableUserManagedFolders);
        builder.AddComponentParameter(92, "ForViewType", ViewTypeEnum.ListingView);
        builder.AddComponentParameter(93, "SelectedUserManagedFolderId", Listing.FolderId);
        builder.AddComponentParameter(94, "SelectedUserManagedFolderIdChanged", EventCallback.Factory.Create<long?>(this, value => Listing.FolderId = value));
        builder.CloseComponent();
        builder.CloseElement();

        // One flag controls both the consignor selector and the consignor policy selector, so they
        // are always shown or hidden together.
        if (!UserPreferences.Editor.HideConsignor)
        {
            builder.OpenElement(95, "div");
            builder.AddAttribute(96, "class", "col-12 col-lg-6 col-md-6 mb-6");
            builder.OpenComponent<SelectConsignor>(97);
            builder.AddComponentParameter(98, "AvailableConsignors", Listing.EditorSupport.AvailableConsignors);
            builder.AddComponentParameter(99, "SelectedConsignorId", Listing.ConsignorId);
            builder.AddComponentParameter(100, "SelectedConsignorIdChanged", EventCallback.Factory.Create<long?>(this, value => Listing.ConsignorId = value));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(101, "div");
            builder.AddAttribute(102, "class", "col-12 col-lg-6 col-md-6 mb-6");
            builder.OpenComponent<SelectConsignorPolicy>(103);
            builder.AddComponentParameter(104, "AvailableConsignorPolicies", Listing.EditorSupport.AvailableConsignorPolicies);
            builder.AddComponentParameter(105, "SelectedConsignorPolicyId", Listing.ConsignorPolicyId);
            builder.AddComponentParameter(106, "SelectedConsignorPolicyIdChanged", EventCallback.Factory.Create<long?>(this, value => Listing.ConsignorPolicyId = value));
            builder.CloseComponent();
            builder.CloseElement();
        }

        // Closes the row div and then the outer div that were opened at the start of the method.
        builder.CloseElement();
        builder.CloseElement();
    }
}
