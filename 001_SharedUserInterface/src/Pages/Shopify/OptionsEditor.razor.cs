/*
 * Shows a product's options as a list of rows, each with its name, up and down buttons and its
 * values as chips, and lets the user reorder them. A move swaps the option with its neighbour in
 * Product.Options and swaps the matching Option1/Option2/Option3 fields on every variant, so each
 * variant's values stay with their option. It then renumbers Position from 1 in list order.
 * Finally it re-renders and raises OptionsRearranged. All edits are made in place on the Product
 * instance passed in as a parameter.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using SharedUserInterface.Shared;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;

namespace SharedUserInterface.Pages.Shopify;

public partial class OptionsEditor : BasePage
{
    private const string MoveUpIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/><path d=\"M12,20c-4.41,0-8-3.59-8-8s3.59-8,8-8s8,3.59,8,8S16.41,20,12,20 M12,22c5.52,0,10-4.48,10-10c0-5.52-4.48-10-10-10 C6.48,2,2,6.48,2,12C2,17.52,6.48,22,12,22L12,22z M11,12l0,4h2l0-4h3l-4-4l-4,4H11z\"/></g>";

    private const string MoveDownIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/><path d=\"M12,4c4.41,0,8,3.59,8,8s-3.59,8-8,8s-8-3.59-8-8S7.59,4,12,4 M12,2C6.48,2,2,6.48,2,12c0,5.52,4.48,10,10,10 c5.52,0,10-4.48,10-10C22,6.48,17.52,2,12,2L12,2z M13,12l0-4h-2l0,4H8l4,4l4-4H13z\"/></g>";

    [Parameter]
    public ShopifyProduct Product { get; set; } = null!;

    [Parameter]
    public EventCallback OptionsRearranged { get; set; }

    public OptionsEditor() : base(true)
    {
    }

    protected override Task OnInitializedAsync()
    {
        return base.OnInitializedAsync();
    }

    private async Task MoveDown(ShopifyProductOption optionToMove)
    {
        // Finds the index of the first option whose Name equals the clicked one's, so the name
        // serves as the option's identity here.
        var i = 0;
        foreach (var o in Product.Options)
        {
            if (o.Name == optionToMove.Name)
                break;

            i++;
        }

        var tempMovedOption = Product.Options[i];
        // The down button is only rendered for options that are not last, so i+1 stays inside the
        // list.
        var tempNextOption = Product.Options[i+1];

        Product.Options[i] = tempNextOption;
        Product.Options[i+1] = tempMovedOption;

        // Variants hold their values by position in Option1..Option3, so swapping options at
        // indexes 0 and 1 needs Option1 and Option2 swapped on every variant. For example, moving
        // Size below Color turns variant (S, Red) into (Red, S).
        if (i == 0)
        {
            InterchangeOptionValues1And2();
        }
        else if(i == 1)
        {
            InterchangeOptionValues2And3();
        }

        // Positions are 1-based and follow list order: after the swap, [Color, Size, Material] get
        // Position 1, 2 and 3.
        i = 0;
        foreach(var m in Product.Options)
        {
            m.Position = i + 1;
            i++;
        }

        await InvokeAsync(StateHasChanged).ConfigureAwait(false);
        // The parent is told about the new order only after positions have been renumbered, so it
        // sees a consistent product.
        await InvokeAsync(() => OptionsRearranged.InvokeAsync().ConfigureAwait(false)).ConfigureAwait(false);
    }

    private async Task MoveUp(ShopifyProductOption optionToMove)
    {
        var i = 0;
        foreach (var o in Product.Options)
        {
            if (o.Name == optionToMove.Name)
                break;

            i++;
        }

        var tempMovedOption = Product.Options[i];
        // The up button is hidden on the first option, so i-1 is never negative.
        var tempNextOption = Product.Options[i - 1];

        Product.Options[i] = tempNextOption;
        Product.Options[i - 1] = tempMovedOption;

        // Here i is the option's index before the move, so i == 1 means the options at indexes 0
        // and 1 were swapped. That needs the same variant swap as MoveDown with i == 0.
        if (i == 1)
        {
            InterchangeOptionValues1And2();
        }
        else if (i == 2)
        {
            InterchangeOptionValues2And3();
        }

        i = 0;
        foreach (var m in Product.Options)
        {
            m.Position = i + 1;
            i++;
        }

        await InvokeAsync(StateHasChanged).ConfigureAwait(false);
        await InvokeAsync(() => OptionsRearranged.InvokeAsync().ConfigureAwait(false)).ConfigureAwait(false);
    }

    private void InterchangeOptionValues1And2()
    {
        foreach (var v in Product.Variants)
        {
            var tempOption1 = v.Option1;
            var tempOption2 = v.Option2;

            v.Option1 = tempOption2;
            v.Option2 = tempOption1;
        }
    }

    private void InterchangeOptionValues2And3()
    {
        foreach (var v in Product.Variants)
        {
            var tempOption2 = v.Option2;
            var tempOption3 = v.Option3;

            v.Option2 = tempOption3;
            v.Option3 = tempOption2;
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Nothing is rendered until both the product and its option list are set.
        if (Product == null || Product.Options == null)
            return;

        foreach (var option in Product.Options)
        {
            // Each option gets its own grid row holding one full-width item.
            builder.OpenComponent<MudGrid>(0);
            builder.AddComponentParameter(1, nameof(MudGrid.Spacing), 1);
            builder.AddAttribute(2, nameof(MudGrid.ChildContent), (RenderFragment)(gridBuilder =>
            {
                gridBuilder.OpenComponent<MudItem>(3);
                gridBuilder.AddComponentParameter(4, nameof(MudItem.xs), 12);
                gridBuilder.AddAttribute(5, nameof(MudItem.ChildContent), (RenderFragment)(itemBuilder => RenderOption(itemBuilder, option)));
                gridBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }

    private void RenderOption(RenderTreeBuilder builder, ShopifyProductOption option)
    {
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "d-flex align-items-center");

        builder.OpenElement(8, "div");
        builder.AddContent(9, option.Name);
        builder.CloseElement();

        // The check is by Name, so the first option gets no up button and the last gets no down
        // button. A product with a single option shows neither button.
        if (option.Name != Product.Options[0].Name)
        {
            builder.OpenComponent<MudIconButton>(10);
            builder.AddComponentParameter(11, nameof(MudIconButton.Icon), MoveUpIcon);
            builder.AddComponentParameter(12, nameof(MudIconButton.OnClick), EventCallback.Factory.Create<MouseEventArgs>(this, () => MoveUp(option)));
            builder.CloseComponent();
        }

        if (option.Name != Product.Options[Product.Options.Count - 1].Name)
        {
            builder.OpenComponent<MudIconButton>(13);
            builder.AddComponentParameter(14, nameof(MudIconButton.Icon), MoveDownIcon);
            builder.AddComponentParameter(15, nameof(MudIconButton.OnClick), EventCallback.Factory.Create<MouseEventArgs>(this, () => MoveDown(option)));
            builder.CloseComponent();
        }

        builder.CloseElement();

        foreach (var optionValue in option.Values)
        {
            // Values are shown as disabled chips, so they are read-only in this editor.
            builder.OpenComponent<MudChip<string>>(16);
            builder.AddComponentParameter(17, nameof(MudChip<string>.Color), Color.Dark);
            builder.AddComponentParameter(18, nameof(MudChip<string>.Disabled), true);
            builder.AddAttribute(19, nameof(MudChip<string>.ChildContent), (RenderFragment)(chipBuilder => chipBuilder.AddContent(20, optionValue)));
            builder.CloseComponent();
        }
    }
}
