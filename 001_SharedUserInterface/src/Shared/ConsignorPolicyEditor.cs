/*
 * A Blazor dialog, built with hand-written render-tree code, that edits a ConsignorPolicy: its
 * name, its per-listing charge and its list of slab rates. A new rate is typed into the pending
 * Rate object shown in a card. AddSlab validates it, appends it to Model.ConsignorPolicyRates and
 * replaces Rate with a fresh instance. That list feeds a MudTable whose rows can toggle two
 * checkboxes in place or delete a rate. All edits go straight into Model, so Save only checks the
 * name and closes the cascaded dialog with that same object, while Cancel closes with no result
 * and leaves those edits on Model.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Types;

namespace SharedUserInterface.Shared;

public class ConsignorPolicyEditor : BasePage
{
    /// <summary>
    /// Markup emitted ahead of the dialog on every render. It caps the dialog body height with
    /// clamp and scrolls overflow, and at 530px wide or less the dialog fills the whole screen with
    /// a shorter body limit.
    /// </summary>
    private const string DialogStyle = @"<style>
        .mud-dialog-content {
            min-height: 28rem;
            max-height: clamp(28rem, 90vh, 45rem);
            overflow: auto;
        }

        @media (max-width: 530px) {
            .mud-dialog {
                width: 100%;
                height: 100vh;
            }

            .mud-dialog-content {
                min-height: 28rem;
                max-height: clamp(28rem, 68vh, 37rem);
                overflow: auto;
            }
        }
    </style>";

    /// <summary>
    /// Table column titles in display order. BuildTableRow emits its cells in this same order with
    /// matching DataLabel strings, so adding or moving a column means changing both places.
    /// </summary>
    private static readonly string[] ColumnTitles =
    {
        "Slab rate type",
        "% or amount to charge",
        "Additional amount to charge",
        "Upto sale amount",
        "Sale amount includes buyer paid shipping?",
        "Exclude shipping incurred in expenses?",
        "Actions"
    };

    /// <summary>
    /// Pairs of enum value and display text for the slab type dropdown, shown in array order. Table
    /// rows render rate.PolicyType directly, so they show the enum's own text rather than these
    /// labels.
    /// </summary>
    private static readonly (PolicyTypeEnum Type, string Text)[] PolicyTypeOptions =
    {
        (PolicyTypeEnum.FixedAmount, "Fixed amount"),
        (PolicyTypeEnum.FixedAmountPlusExpenses, "Fixed amount plus expenses"),
        (PolicyTypeEnum.FixedPercentage, "Fixed %"),
        (PolicyTypeEnum.FixedPercentagePlusExpenses, "Fixed % plus expenses"),
        (PolicyTypeEnum.FixedPercentageOfTotalSaleValePlusExpenses, "Fixed % of total sale value plus expenses")
    };

    /// <summary>
    /// The policy being edited, supplied by the dialog's caller and mutated in place by every field
    /// binding.
    /// </summary>
    [Parameter]
    public ConsignorPolicy Model { get; set; } = null!;

    /// <summary>
    /// Stays false until OnInitializedAsync completes, and BuildRenderTree emits nothing while it
    /// is false.
    /// </summary>
    private bool isInitialized;
    /// <summary>
    /// Set by the reference capture on the MudTable and passed to BasePage.SetRowStyle for each
    /// row.
    /// </summary>
    private MudTable<ConsignorPolicyRate> table = null!;
    /// <summary>
    /// Written inside the card-content fragment and read by the card-action button fragment, so the
    /// button text depends on the content fragment having run.
    /// </summary>
    private string label = null!;
    /// <summary>
    /// When true, the slab card is shown even though rates already exist. ShowAddAnotherSlab sets
    /// it and AddSlab clears it.
    /// </summary>
    private bool showAnotherSlab;
    /// <summary>
    /// The pending rate bound to the card's fields. It is added to the list by reference and then
    /// replaced, so later typing in the card does not alter the row just added.
    /// </summary>
    private ConsignorPolicyRate Rate { get; set; } = new ();

    public ConsignorPolicyEditor () : base(true)
    {
    }

    protected override async Task OnInitializedAsync () 
    {
        await base.OnInitializedAsync().ConfigureAwait(false);
        isInitialized = true;
    }
    /// <summary>
    /// The only check is a non-blank policy name, so "   " fails, but an empty rate list still
    /// passes.
    /// </summary>
    private bool IsDataValid ()
    {
        bool isValid = true;

        if (string.IsNullOrWhiteSpace(Model.PolicyName))
        {
            isValid = false;
            DisplayError("Policy name must be entered");
        }

        return isValid;
    }

    /// <summary>
    /// Checks run in order and stop at the first failure, so only one error shows per click. A
    /// percent or amount of 0 is rejected, while the other two fields only reject negatives.
    /// </summary>
    private void AddSlab ()
    {
        if (Rate.PercentOrAmount <= 0) 
        {
            DisplayError("% or amount must be a postive number");
            return;
        }

        // If this value is null, the lifted comparison null < 0 is false, so an empty field
        // passes.
        if (Rate.AdditionalAmountToChargeForPercentBasedSlabRate < 0) 
        {
            DisplayError("Additional amount to charge can't be negative");
            return;
        }

        if (Rate.EndingSaleAmount < 0) 
        {
            DisplayError("Sale amount upto can't be negative");
            return;
        }

        // The same object that the card fields were bound to goes into the list, and the new
        // instance below detaches the form from it.
        Model.ConsignorPolicyRates.Add(Rate);
        Rate = new ();
        // With at least one rate now present, hiding the card brings back the "Add another slab"
        // link.
        showAnotherSlab = false;
    }

    /// <summary>
    /// Removes by reference, using the object captured by that row's delete button. If the list
    /// becomes empty, the slab card reappears because the count is zero.
    /// </summary>
    private void DeleteSlabRate (ConsignorPolicyRate rate)
    {
        Model.ConsignorPolicyRates.Remove(rate);
    }

    [CascadingParameter] private MudDialogInstance MudDialog { get; set; } = null!;
    private void OnCancelClicked () => MudDialog.Cancel();
    /// <summary>
    /// When validation fails, the dialog stays open with the error already displayed.
    /// </summary>
    private void OnSaveClicked () 
    {
        if (IsDataValid()) 
        {
            MudDialog.Close(DialogResult.Ok(Model));
        }
    }
    private void ShowAddAnotherSlab () => showAnotherSlab = true;

    /// <summary>
    /// Uses fixed literal sequence numbers so Blazor's diff can match frames between renders. The
    /// dialog's body and action bar are supplied as two fragments.
    /// </summary>
    protected override void BuildRenderTree (RenderTreeBuilder builder)
    {
        if (!isInitialized)
        {
            return;
        }

        builder.AddMarkupContent(0, DialogStyle);
        BasePage.ConsoleWriteLine("Rendering dialog");
        builder.OpenComponent<MudBlazor.MudDialog>(1);
        builder.AddAttribute(2, "DialogContent", (RenderFragment)BuildDialogContent);
        builder.AddAttribute(3, "DialogActions", (RenderFragment)BuildDialogActions);
        builder.CloseComponent();
    }

    /// <summary>
    /// The policy fields grid comes first, then the rate table. Items is the live list, so adds and
    /// deletes appear on the rerender that follows each event callback.
    /// </summary>
    private void BuildDialogContent (RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudGrid>(0);
        builder.AddComponentParameter(1, "Spacing", 1);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)BuildPolicyFields);
        builder.CloseComponent();

        builder.OpenComponent<MudTable<ConsignorPolicyRate>>(3);
        builder.AddComponentParameter(4, "Items", Model.ConsignorPolicyRates);
        builder.AddComponentParameter(5, "Dense", true);
        builder.AddComponentParameter(6, "Hover", true);
        builder.AddComponentParameter(7, "Bordered", true);
        builder.AddComponentParameter(8, "Striped", true);
        // Row styling is delegated to BasePage.SetRowStyle with the captured table reference, and
        // the row index is ignored.
        builder.AddComponentParameter(9, "RowStyleFunc", new Func<ConsignorPolicyRate, int, string>((rate, _) => BasePage.SetRowStyle(table, rate)));
        builder.AddComponentParameter(10, "Style", "max-height: 83.50vh; z-index: 1;");
        builder.AddComponentParameter(11, "Class", "mt-4");
        builder.AddAttribute(12, "HeaderContent", (RenderFragment)BuildTableHeader);
        builder.AddAttribute(13, "RowTemplate", (RenderFragment<ConsignorPolicyRate>)BuildTableRow);
        builder.AddComponentReferenceCapture(14, value => table = (MudTable<ConsignorPolicyRate>)value);
        builder.CloseComponent();
    }

    /// <summary>
    /// The link and the card use complementary conditions, so exactly one shows. With zero rates
    /// the card shows; with rates and showAnotherSlab false the link shows; clicking the link sets
    /// the flag and swaps the link for the card.
    /// </summary>
    private void BuildPolicyFields (RenderTreeBuilder builder)
    {
        AddGridItem(builder, 0, 6, item => AddTextField(item, 0, "Name", Model.PolicyName, value => Model.PolicyName = value));
        AddGridItem(builder, 1, 6, item => AddTextField(item, 0, "Amount to charge per listing", Model.AmountToChargeForEachListing, value => Model.AmountToChargeForEachListing = value));

        if (Model.ConsignorPolicyRates.Count > 0 && !showAnotherSlab)
        {
            AddGridItem(builder, 2, null, item =>
            {
                item.OpenComponent<MudLink>(0);
                item.AddComponentParameter(1, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowAddAnotherSlab));
                item.AddAttribute(2, "ChildContent", (RenderFragment)(link => link.AddContent(0, "Add another slab")));
                item.CloseComponent();
            });
        }

        if (Model.ConsignorPolicyRates.Count == 0 || showAnotherSlab)
        {
            builder.OpenComponent<MudCard>(3);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)BuildSlabCard);
            builder.CloseComponent();
        }
    }

    private void BuildSlabCard (RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudCardHeader>(0);
        builder.AddAttribute(1, "CardHeaderContent", (RenderFragment)(header =>
        {
            header.OpenComponent<MudText>(0);
            header.AddComponentParameter(1, "Typo", Typo.h6);
            header.AddAttribute(2, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Slab Rate Details")));
            header.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudCardContent>(2);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudGrid>(0);
            content.AddAttribute(1, "ChildContent", (RenderFragment)BuildSlabFields);
            content.CloseComponent();

            // The button reads "Add Slab" for the first rate and "Add another slab" after that.
            label = Model.ConsignorPolicyRates.Count > 0 ? "Add another slab" : "Add Slab";
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudCardActions>(4);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(0);
            actions.AddComponentParameter(1, "StartIcon", Icons.Material.Filled.AddCircle);
            actions.AddComponentParameter(2, "Color", Color.Secondary);
            actions.AddComponentParameter(3, "Variant", Variant.Outlined);
            actions.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AddSlab));
            actions.AddAttribute(5, "ChildContent", (RenderFragment)(text => text.AddContent(0, label)));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Every field reads from and writes back to the pending Rate, not to any row already in the
    /// table.
    /// </summary>
    private void BuildSlabFields (RenderTreeBuilder builder)
    {
        AddGridItem(builder, 0, 6, BuildPolicyTypeSelect);
        AddGridItem(builder, 1, 6, item => AddTextField(item, 0, "% or amount to charge", Rate.PercentOrAmount, value => Rate.PercentOrAmount = value));
        AddGridItem(builder, 2, 6, item => AddTextField(item, 0, "Additional amount to charge", Rate.AdditionalAmountToChargeForPercentBasedSlabRate, value => Rate.AdditionalAmountToChargeForPercentBasedSlabRate = value));
        AddGridItem(builder, 3, 6, item => AddTextField(item, 0, "Upto sale amount", Rate.EndingSaleAmount, value => Rate.EndingSaleAmount = value));
        AddGridItem(builder, 4, 6, item => AddCheckBox(item, 0, "Sale amount includes buyer paid shipping?", Rate.SaleAmountIncludesBuyerPaidShipping, value => Rate.SaleAmountIncludesBuyerPaidShipping = value));
        AddGridItem(builder, 5, 6, item => AddCheckBox(item, 0, "Exclude shipping incurred in expenses?", Rate.ExcludeShippingIncurredFromExpenses, value => Rate.ExcludeShippingIncurredFromExpenses = value));
    }

    /// <summary>
    /// The dropdown is required and Strict, and its ValueChanged writes the chosen enum straight
    /// into Rate.PolicyType.
    /// </summary>
    private void BuildPolicyTypeSelect (RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudSelect<PolicyTypeEnum>>(0);
        builder.AddComponentParameter(1, "Label", "Slab rate type");
        builder.AddComponentParameter(2, "Dense", true);
        builder.AddComponentParameter(3, "Required", true);
        builder.AddComponentParameter(4, "Variant", Variant.Outlined);
        builder.AddComponentParameter(5, "Strict", true);
        builder.AddComponentParameter(6, "Value", Rate.PolicyType);
        builder.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<PolicyTypeEnum>(this, value => Rate.PolicyType = value));
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(items =>
        {
            // Each option reuses sequence 0 inside the loop, which is how Blazor expects repeated
            // frames from a loop to be numbered.
            foreach ((PolicyTypeEnum type, string text) in PolicyTypeOptions)
            {
                items.OpenComponent<MudSelectItem<PolicyTypeEnum>>(0);
                items.AddComponentParameter(1, "Value", type);
                items.AddAttribute(2, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
                items.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Static because it only reads ColumnTitles, emitting one MudTh per title.
    /// </summary>
    private static void BuildTableHeader (RenderTreeBuilder builder)
    {
        foreach (string title in ColumnTitles)
        {
            builder.OpenComponent<MudTh>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(cell => cell.AddContent(0, title)));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Builds one row per rate. Numbers use "N2" in the current culture, so 1234.5 shows as
    /// "1,234.50" under en-US, and null optional amounts show empty text. The checkboxes write into
    /// the row's own rate object, changing Model at once.
    /// </summary>
    private RenderFragment BuildTableRow (ConsignorPolicyRate rate) => builder =>
    {
        AddCell(builder, 0, "Slab rate type", cell => cell.AddContent(0, rate.PolicyType));
        AddCell(builder, 1, "% or amount to charge", cell => AddText(cell, rate.PercentOrAmount.ToString("N2")));
        AddCell(builder, 2, "Additional amount to charge", cell => AddText(cell, rate.AdditionalAmountToChargeForPercentBasedSlabRate?.ToString("N2")));
        AddCell(builder, 3, "Upto sale amount", cell => AddText(cell, rate.EndingSaleAmount?.ToString("N2")));
        AddCell(builder, 4, "Sale amount includes buyer paid shipping?", cell => AddCheckBox(cell, 0, null, rate.SaleAmountIncludesBuyerPaidShipping, value => rate.SaleAmountIncludesBuyerPaidShipping = value));
        AddCell(builder, 5, "Exclude shipping incurred in expenses?", cell => AddCheckBox(cell, 0, null, rate.ExcludeShippingIncurredFromExpenses, value => rate.ExcludeShippingIncurredFromExpenses = value));
        AddCell(builder, 6, "Actions", cell =>
        {
            cell.OpenComponent<MudTooltip>(0);
            cell.AddComponentParameter(1, "Text", "Delete");
            cell.AddAttribute(2, "ChildContent", (RenderFragment)(tooltip =>
            {
                tooltip.OpenComponent<MudIconButton>(0);
                tooltip.AddComponentParameter(1, "Icon", Icons.Material.Filled.Delete);
                // The lambda captures this row's rate, so the delete removes exactly the object
                // shown here.
                tooltip.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteSlabRate(rate)));
                tooltip.CloseComponent();
            }));
            cell.CloseComponent();
        });
    };

    /// <summary>
    /// Buttons stack in a column on small screens and sit in a right-aligned row from the md
    /// breakpoint up.
    /// </summary>
    private void BuildDialogActions (RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex flex-column flex-md-row flex-lg-row justify-content-center justify-content-md-end justify-content-lg-end w-100");
        AddActionButton(builder, 2, Color.Primary, Variant.Filled, "mb-3", Icons.Material.Filled.Save, OnSaveClicked, "Save");
        AddActionButton(builder, 3, Color.Secondary, Variant.Outlined, "ml-0 ml-lg-3 ml-md-3 mb-3", Icons.Material.Filled.Cancel, OnCancelClicked, "Cancel");
        builder.CloseElement();
    }

    /// <summary>
    /// Wrapping the button in a region lets the caller's sequence number identify it, while the
    /// inner numbers restart at 0. Every helper below uses the same pattern so they can be called
    /// side by side.
    /// </summary>
    private void AddActionButton (RenderTreeBuilder builder, int sequence, Color color, Variant variant, string cssClass, string icon, Action onClick, string text)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "Color", color);
        builder.AddComponentParameter(2, "Variant", variant);
        builder.AddComponentParameter(3, "Class", cssClass);
        builder.AddComponentParameter(4, "StartIcon", icon);
        builder.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// MudTextField&lt;T&gt; converts typed text to T, and the typed callback passes the converted
    /// value to setValue.
    /// </summary>
    private void AddTextField<T> (RenderTreeBuilder builder, int sequence, string label, T value, Action<T> setValue)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudTextField<T>>(0);
        builder.AddComponentParameter(1, "Label", label);
        builder.AddComponentParameter(2, "Variant", Variant.Outlined);
        builder.AddComponentParameter(3, "Margin", Margin.Dense);
        builder.AddComponentParameter(4, "Value", value);
        builder.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<T>(this, setValue));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// A null label omits the Label parameter, which is how table cells get a bare checkbox.
    /// </summary>
    private void AddCheckBox (RenderTreeBuilder builder, int sequence, string? label, bool value, Action<bool> setValue)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudCheckBox<bool>>(0);
        if (label is not null)
        {
            builder.AddComponentParameter(1, "Label", label);
        }
        builder.AddComponentParameter(2, "Value", value);
        builder.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<bool>(this, setValue));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Items always span all 12 columns at xs. When md is null, no md width is set, so only the xs
    /// width applies.
    /// </summary>
    private static void AddGridItem (RenderTreeBuilder builder, int sequence, int? md, RenderFragment content)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudItem>(0);
        builder.AddComponentParameter(1, "xs", 12);
        if (md.HasValue)
        {
            builder.AddComponentParameter(2, "md", md.Value);
        }
        builder.AddAttribute(3, "ChildContent", content);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// DataLabel names the cell in MudTable's stacked small-screen layout, so it mirrors the
    /// matching ColumnTitles entry.
    /// </summary>
    private static void AddCell (RenderTreeBuilder builder, int sequence, string dataLabel, RenderFragment content)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudTd>(0);
        builder.AddComponentParameter(1, "DataLabel", dataLabel);
        builder.AddAttribute(2, "ChildContent", content);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// No region is opened here, so this must be the only content of the fragment it is called in.
    /// A null text renders an empty MudText.
    /// </summary>
    private static void AddText (RenderTreeBuilder builder, string? text)
    {
        builder.OpenComponent<MudText>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
        builder.CloseComponent();
    }
}
