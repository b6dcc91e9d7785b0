/*
 * Renders a page that lists consignor policies in a MudBlazor table and lets the user add, edit or
 * delete them from toolbar buttons. On initialization the policies are fetched from the API and a
 * fixed column list is built. The header and each row are produced by looping over that same
 * column list, and cell values are read by reflection over the ConsignorPolicy properties. Add and
 * Edit open the ConsignorPolicyEditor dialog on a model, then turn it into a request and save it,
 * while Delete asks for confirmation first. Every successful save or delete reloads the whole list
 * from the API before the page re-renders.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using SharedUserInterface.Shared;
using System.Reflection;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Types;

namespace SharedUserInterface.Pages;

[Route("/ConsignorPolicies")]
public class ConsignorPolicies : BasePage
{
    /// <summary>
    /// Raw SVG markup passed as the Icon parameter of the toolbar buttons in BuildToolBar.
    /// </summary>
    private const string AddIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M18 13h-5v5c0 .55-.45 1-1 1s-1-.45-1-1v-5H6c-.55 0-1-.45-1-1s.45-1 1-1h5V6c0-.55.45-1 1-1s1 .45 1 1v5h5c.55 0 1 .45 1 1s-.45 1-1 1z\"/>";
    private const string EditIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M3 17.46v3.04c0 .28.22.5.5.5h3.04c.13 0 .26-.05.35-.15L17.81 9.94l-3.75-3.75L3.15 17.1c-.1.1-.15.22-.15.36zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>";
    private const string DeleteIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V9c0-1.1-.9-2-2-2H8c-1.1 0-2 .9-2 2v10zM18 4h-2.5l-.71-.71c-.18-.18-.44-.29-.7-.29H9.91c-.26 0-.52.11-.7.29L8.5 4H6c-.55 0-1 .45-1 1s.45 1 1 1h12c.55 0 1-.45 1-1s-.45-1-1-1z\"/>";

    /// <summary>
    /// Filled once in the constructor and reused for every cell, so the reflection lookup is not
    /// repeated on each render; BuildRow hands it to GetValue together with the column's
    /// PropertyName.
    /// </summary>
    private readonly PropertyInfo[] props;
    /// <summary>
    /// Stays false until initialization finishes, and while it is false BuildPageContent renders
    /// only the loading component.
    /// </summary>
    private bool isInitialized;
    /// <summary>
    /// Assigned by the component reference capture in BuildPageContent, so it is null until the
    /// table has rendered once.
    /// </summary>
    private MudTable<ConsignorPolicy> table;
    /// <summary>
    /// Null until the first successful Load, and left as it was when a load fails.
    /// </summary>
    private List<ConsignorPolicy> AvailableModels { get; set; }

    private List<ColumnProperty> AvailableColumns { get; set; } = [];

    public ConsignorPolicies() : base(true)
    {
        var myType = typeof(ConsignorPolicy);
        props = myType.GetProperties();
    }

    protected override async Task OnInitializedAsync()
    {
        // The ConfigureAwait(false) calls mean later continuations may run off the renderer's
        // context, which is why the handlers below wrap StateHasChanged in InvokeAsync.
        await base.OnInitializedAsync().ConfigureAwait(false);
        try
        {
            // A failed API response does not throw here, because Load only shows an error and
            // returns, so the columns are still built and the table header appears even when no
            // data arrived.
            await Load().ConfigureAwait(false);
            BuildListOfColumns();
        }
        finally
        {
            // Set in finally so an exception from Load or BuildListOfColumns cannot leave the page
            // stuck on the loading indicator.
            isInitialized = true;
        }
    }

    private async Task Load()
    {
        var response = await ApiHelper.GetConsignorPolicies().ConfigureAwait(false);
        if (!ProcessResponse(response))
        {
            DisplayError(response.GetErrorMessages());
            return;
        }

        // Replaces the list with a fresh one on every successful call, so after a save or delete
        // the table shows new instances rather than the edited ones.
        AvailableModels = Helpers.JTokenToDotNetObject.Convert<List<ConsignorPolicy>>(response);
    }

    /// <summary>
    /// The order of the Add calls sets the column order in both the header and the rows. The list
    /// is appended to and never cleared, so a second call would duplicate every column.
    /// </summary>
    private void BuildListOfColumns()
    {
        var id = new ColumnProperty
        {
            PropertyName = nameof(ConsignorPolicy.ConsignorPolicyId),
            ColumnTitle = Localizer["Consignor Policy Id"],
            DataType = DataTypeEnum.Number
        };
        AvailableColumns.Add(id);

        var policyName = new ColumnProperty
        {
            PropertyName = nameof(ConsignorPolicy.PolicyName),
            ColumnTitle = Localizer["Policy Name"],
            DataType = DataTypeEnum.String
        };
        AvailableColumns.Add(policyName);

        var amountToCharge = new ColumnProperty
        {
            PropertyName = nameof(ConsignorPolicy.AmountToChargeForEachListing),
            ColumnTitle = Localizer["Amount per listing"],
            DataType = DataTypeEnum.Amount
        };

        // PropertyName must match a real ConsignorPolicy property name because GetValue resolves
        // it against the reflected props array; nameof keeps the names in step with the model.
        AvailableColumns.Add(amountToCharge);
    }

    /// <summary>
    /// Copies only the editable fields into a new request; the policy id is not part of the request
    /// and travels separately in Save. ConsignorPolicyRates must be non-null, since a foreach over
    /// null throws a NullReferenceException.
    /// </summary>
    private static ConsignorPolicyRequest CreateRequestObject(ConsignorPolicy consignor)
    {
        var request = new ConsignorPolicyRequest
        {
            PolicyName = consignor.PolicyName,
            AmountToChargeForEachListing = consignor.AmountToChargeForEachListing,
            ConsignorPolicyRates = []
        };

        foreach (var rate in consignor.ConsignorPolicyRates)
        {
            var r = new ConsignorPolicyRateRequest
            {
                PolicyType = rate.PolicyType,
                PercentOrAmount = rate.PercentOrAmount,
                EndingSaleAmount = rate.EndingSaleAmount,
                SaleAmountIncludesBuyerPaidShipping = rate.SaleAmountIncludesBuyerPaidShipping,
                ExcludeShippingIncurredFromExpenses = rate.ExcludeShippingIncurredFromExpenses,
                AdditionalAmountToChargeForPercentBasedSlabRate = rate.AdditionalAmountToChargeForPercentBasedSlabRate
            };

            request.ConsignorPolicyRates.Add(r);
        }

        return request;
    }

    private async Task Save(ConsignorPolicy consignorPolicy)
    {
        var request = CreateRequestObject(consignorPolicy);
        // A new policy from Add carries the model's default ConsignorPolicyId, while an edited one
        // carries its existing id.
        var response = await ApiHelper.SaveConsignorPolicy(request, consignorPolicy.ConsignorPolicyId).ConfigureAwait(false);
        if (!ProcessResponse(response))
        {
            DisplayError(response.GetErrorMessages());
            return;
        }

        DisplaySuccess("Consignor Policy successfully saved");
        await Load().ConfigureAwait(false);
    }

    private async Task Delete(ConsignorPolicy consignorPolicy)
    {
        var response = await ApiHelper.DeleteConsignorPolicy(consignorPolicy.ConsignorPolicyId).ConfigureAwait(false);
        if (!ProcessResponse(response))
        {
            DisplayError(response.GetErrorMessages());
            return;
        }

        DisplaySuccess("Consignor Policy successfully deleted");
        await Load().ConfigureAwait(false);
    }

    /// <summary>
    /// The dialog edits the same model instance that is passed in, so after a non-cancelled result
    /// that object already holds the user's input and can be saved directly.
    /// </summary>
    private async Task Add()
    {
        var model = new ConsignorPolicy();
        var parameters = new DialogParameters
        {
            { "Model", model }
        };

        var result = await ShowDialogAndGetResult<Shared.ConsignorPolicyEditor>("Add Consignor Policy", parameters);
        if (result.Canceled)
            return;

        await Save(model).ConfigureAwait(false);
        await InvokeAsync(StateHasChanged).ConfigureAwait(false);
    }

    private async Task Edit()
    {
        if (table.SelectedItem is null)
        {
            DisplayError("Please select a consignor policy");
            return;
        }

        // The selected row object itself is passed to the editor rather than a copy.
        var model = table.SelectedItem;

        var parameters = new DialogParameters
        {
            { "Model", model }
        };

        var result = await ShowDialogAndGetResult<Shared.ConsignorPolicyEditor>("Edit Consignor Policy", parameters);
        if (result.Canceled)
            return;

        await Save(model).ConfigureAwait(false);
        await InvokeAsync(StateHasChanged).ConfigureAwait(false);
    }

    /// <summary>
    /// This overload has no parameters and serves the toolbar button; it confirms with the user and
    /// then calls the overload that takes the policy.
    /// </summary>
    private async Task Delete()
    {
        if (table.SelectedItem is null)
        {
            DisplayError("Please select a consignor policy");
            return;
        }

        var model = table.SelectedItem;

        var options = new MessageBoxOptions
        {
            Title = $"Delete Consignor Policy?",
            Message = $"Are you sure you want to delete consignor policy'{model.PolicyName}'",
            YesText = $"Yes, I'm sure'",
            NoText = $"Never mind"
        };

        var result = await ShowDialogMessageBox(options);
        // A null result, such as a dismissed message box, is treated as "no", so only an explicit
        // yes deletes.
        if (result ?? false)
        {
            await Delete(model).ConfigureAwait(false);
            // InvokeAsync brings the re-render back onto the renderer's context, because the
            // preceding awaits use ConfigureAwait(false).
            await InvokeAsync(StateHasChanged).ConfigureAwait(false);
        }
    }

    private void OnRowClick()
    {
        //Intentionally left blank
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudContainer>(0);
        builder.AddComponentParameter(1, "class", "px-0 px-lg-3 px-md-3 mx-auto bg-f py-3 my-3");
        // Sequence numbers 0 to 65 are spread across this and the helper methods. Each number must
        // stay tied to one code location so the Blazor diff can match frames between renders.
        builder.AddAttribute(2, "ChildContent", (RenderFragment)BuildPageContent);
        builder.CloseComponent();
    }

    private void BuildPageContent(RenderTreeBuilder builder)
    {
        if (!isInitialized)
        {
            builder.OpenComponent<Shared.Loading>(3);
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<MudGrid>(4);
        builder.AddComponentParameter(5, "Spacing", 1);
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(gridBuilder =>
        {
            gridBuilder.OpenComponent<MudItem>(7);
            gridBuilder.AddComponentParameter(8, "xs", 12);
            gridBuilder.AddAttribute(9, "ChildContent", (RenderFragment)(itemBuilder =>
            {
                itemBuilder.OpenComponent<MudToolBar>(10);
                itemBuilder.AddAttribute(11, "ChildContent", (RenderFragment)BuildToolBar);
                itemBuilder.CloseComponent();
            }));
            gridBuilder.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudTable<ConsignorPolicy>>(46);
        builder.AddComponentParameter(47, "Items", AvailableModels);
        builder.AddComponentParameter(48, "OnRowClick", EventCallback.Factory.Create<TableRowClickEventArgs<ConsignorPolicy>>(this, OnRowClick));
        builder.AddComponentParameter(49, "Dense", true);
        builder.AddComponentParameter(50, "Hover", true);
        builder.AddComponentParameter(51, "Bordered", true);
        builder.AddComponentParameter(52, "Striped", true);
        builder.AddComponentParameter(53, "Height", "70vh");
        // The lambda reads the table field each time it is called, not when the tree is built, so
        // it sees the reference captured after the first render.
        builder.AddComponentParameter(54, "RowStyleFunc", new Func<ConsignorPolicy, int, string>((policy, _) => SetRowStyle(table, policy)));
        builder.AddComponentParameter(55, "Style", "border:none;border-top:1px solid var(--a-clr);");
        builder.AddAttribute(56, "HeaderContent", (RenderFragment)BuildHeader);
        builder.AddAttribute(60, "RowTemplate", (RenderFragment<ConsignorPolicy>)(policy => rowBuilder => BuildRow(rowBuilder, policy)));
        // Runs after the table component is created and stores it so that Edit and Delete can read
        // SelectedItem.
        builder.AddComponentReferenceCapture(65, reference => table = (MudTable<ConsignorPolicy>)reference);
        builder.CloseComponent();
    }

    private void BuildToolBar(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudSpacer>(12);
        builder.CloseComponent();

        // Each button uses sequence through sequence + 9. Bases 14, 25 and 36 therefore reserve
        // 14–23, 25–34 and 36–45, which do not overlap and fit between the spacer at 12 and the
        // table at 46.
        BuildToolBarButton(builder, 14, "Add", AddIcon, Add);
        BuildToolBarButton(builder, 25, "Edit", EditIcon, Edit);
        BuildToolBarButton(builder, 36, "Delete", DeleteIcon, Delete);
    }

    /// <summary>
    /// Wraps a MudIconButton in a MudTooltip showing the given text. The onClick delegate becomes
    /// an EventCallback bound to this component, so the page re-renders after the handler
    /// completes.
    /// </summary>
    private void BuildToolBarButton(RenderTreeBuilder builder, int sequence, string text, string icon, Func<Task> onClick)
    {
        builder.OpenComponent<MudTooltip>(sequence);
        builder.AddComponentParameter(sequence + 1, "Text", text);
        builder.AddComponentParameter(sequence + 2, "Placement", Placement.Start);
        builder.AddAttribute(sequence + 3, "ChildContent", (RenderFragment)(tooltipBuilder =>
        {
            tooltipBuilder.OpenComponent<MudIconButton>(sequence + 4);
            tooltipBuilder.AddComponentParameter(sequence + 5, "Icon", icon);
            tooltipBuilder.AddComponentParameter(sequence + 6, "Color", Color.Primary);
            tooltipBuilder.AddComponentParameter(sequence + 7, "Size", Size.Medium);
            tooltipBuilder.AddComponentParameter(sequence + 8, "Class", "mx-2");
            tooltipBuilder.AddComponentParameter(sequence + 9, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            tooltipBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildHeader(RenderTreeBuilder builder)
    {
        foreach (var column in AvailableColumns)
        {
            // Sequence 57 repeats on every loop pass, which is allowed because it always comes
            // from this same code location.
            builder.OpenComponent<MudTh>(57);
            builder.AddAttribute(58, "ChildContent", (RenderFragment)(headerBuilder => headerBuilder.AddContent(59, column.ColumnTitle)));
            builder.CloseComponent();
        }
    }

    private void BuildRow(RenderTreeBuilder builder, ConsignorPolicy policy)
    {
        foreach (var column in AvailableColumns)
        {
            builder.OpenComponent<MudTd>(61);
            builder.AddComponentParameter(62, "DataLabel", column.ColumnTitle);
            // The lambda captures the loop variable column; a C# foreach gives each iteration its
            // own variable, so every cell reads its own column's property.
            builder.AddAttribute(63, "ChildContent", (RenderFragment)(cellBuilder => cellBuilder.AddContent(64, GetValue(policy, column.PropertyName, props))));
            builder.CloseComponent();
        }
    }
}
