/*
 * Loads one Shopify product and renders an editor for it as expandable panels, built directly with
 * RenderTreeBuilder instead of Razor markup. OnInitializedAsync splits the comma-separated route
 * value into ids, fills the weight-unit list, then awaits Show, which fetches the product through
 * ApiHelper and converts the response into ShopifyProduct. Rendering waits until IsInitialized is
 * set and a product exists. Each input's callback writes its new value straight into
 * ShopifyProduct or its single variant. Options and variants are handed to OptionsEditor and
 * VariantsEditor, which receive the same product instance, so their changes land on the object
 * this page renders.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using SharedUserInterface.Helpers;
using SharedUserInterface.Models;
using SharedUserInterface.Shared;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;

namespace SharedUserInterface.Pages.Shopify;

/// <summary>
/// The route needs a SelectedProductIds segment, read as a comma-separated list of product ids.
/// </summary>
[Route("/ShopifyEditor/{SelectedProductIds}")]
public class ShopifyEditor : BasePage
{
    /// <summary>
    /// Filled in OnInitializedAsync; Id indexes into it, so Id must not be read before
    /// initialization.
    /// </summary>
    private string[]? ids;

    /// <summary>
    /// The constructor does not assign this readonly field, so it keeps its default of 0 and Id is
    /// the first id in the list.
    /// </summary>
    private readonly int _listingIdx;
    [Parameter]
    public string? SelectedProductIds { get; set; }

    /// <summary>
    /// For a route value "a,b" this returns "a". For "," the split drops the empty entries, leaves
    /// an empty array, and the indexer throws.
    /// </summary>
    public string? Id
    {
        get
        {
            return ids![_listingIdx];
        }
    }

    /// <summary>
    /// Stays null until Show converts a successful response, and stays null if the first fetch
    /// fails.
    /// </summary>
    public ShopifyProduct? ShopifyProduct { get; private set; }

    /// <summary>
    /// Gates BuildRenderTree so only the heading is drawn while a fetch is in progress.
    /// </summary>
    private bool IsInitialized;

    private List<string> AvailableWeightUnits = null!;

    /// <summary>
    /// Yields the variant only when the product has exactly one, so the Pricing, Inventory and
    /// Shipping panels edit that variant directly. With NumVariants 3 it returns null and those
    /// panels are not added. When NumVariants is 1, it assumes Variants holds at least one element.
    /// </summary>
    private ShopifyProductVariant? spv
    {
        get
        {
            if (ShopifyProduct!.NumVariants != 1)
            {
                return null;
            }

            return ShopifyProduct.Variants![0];
        }
    }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync().ConfigureAwait(false);
        // RemoveEmptyEntries turns "12,,34" into ["12","34"], so stray commas do not yield empty
        // ids.
        ids = SelectedProductIds!.Split(",", StringSplitOptions.RemoveEmptyEntries);
        AvailableWeightUnits = new(4)
        {
            "lb",
            "oz",
            "kg",
            "g"
        };
        // Runs last, because Show reads Id, which depends on ids being set first.
        await Show().ConfigureAwait(false);
    }

    private async Task Show()
    {
        // Reset first so a repeated call hides the panels until the new data is ready.
        IsInitialized = false;
        try
        {
            var response = await ApiHelper!.GetShopifyProductByProductId(Id!).ConfigureAwait(false);
            // On failure the errors are shown and ShopifyProduct is left unchanged. On first load
            // it is still null, so no panels render.
            if (!ProcessResponse(response))
            {
                DisplayError(response.GetErrorMessages());
                return;
            }
            ShopifyProduct = JTokenToDotNetObject.Convert<ShopifyProduct>(response);
        }
        finally
        {
            // Runs on success, on the early return and on an exception, so the page never stays in
            // its loading state.
            IsInitialized = true;
        }
    }

    /// <summary>
    /// Removes only the first image whose Src equals url, so a duplicated URL needs one click per
    /// copy. If nothing matches, the list is left as it is.
    /// </summary>
    private void RemovePicture(string url)
    {
        if (ShopifyProduct!.Images is not null)
        {
            ShopifyProductImage? imageToRemove = null;
            foreach (var image in ShopifyProduct.Images)
            {
                if (image.Src == url)
                {
                    imageToRemove = image;
                    break;
                }
            }
            if (imageToRemove is not null)
            {
                _ = ShopifyProduct.Images.Remove(imageToRemove);
            }
        }
   }

    private IDialogReference UploadPicturesRef = null!;

    private async Task OpenUploadPicturesDialog()
    {
        // ConfigureAwait(true) resumes on the captured context, so the following code runs back on
        // the component's context.
        var result = await this.ShowDialogAndGetResult<UploadPictures>().ConfigureAwait(true);
        if (result.Data is not null)
        {
            // The dialog's data is cast to a dictionary of upload results. Any other non-null type
            // throws InvalidCastException here.
            var pictureUrls = (Dictionary<string, UploadImageResult>)result.Data;
            OnUploaded(pictureUrls);

            // Forces a re-render so the new images appear in the Pictures panel.
            await InvokeAsync(StateHasChanged).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// The keys are dropped; only the upload results are passed on, in the dictionary's enumeration
    /// order.
    /// </summary>
    private void OnUploaded(Dictionary<string, UploadImageResult> mapOfUploadedUrlsByName)
    {
        OnPicturesUploaded(mapOfUploadedUrlsByName.Values.ToList());
    }


    /// <summary>
    /// Creates the Images list on first upload, then appends one image per result with only Src
    /// set, after any existing images.
    /// </summary>
    private void OnPicturesUploaded(List<UploadImageResult> uploadedImageResults)
    {
        if (ShopifyProduct!.Images is null)
        {
            ShopifyProduct.Images = new();
        }
        foreach(var uir in uploadedImageResults)
        {
            ShopifyProductImage spi = new() 
            {
                Src = uir.ImageUrl
            };
            ShopifyProduct.Images.Add(spi);
        }
    }

    /// <summary>
    /// Assigned by the reference capture in BuildVariants on each render.
    /// </summary>
    private VariantsEditor variantsEditorRef = null!;

    /// <summary>
    /// Re-renders this page after OptionsEditor reports a reorder, so every panel reading the
    /// shared product is rebuilt.
    /// </summary>
    private async Task OnOptionsRearranged()
    {
        await InvokeAsync(StateHasChanged).ConfigureAwait(false);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<h3>Shopify Editor</h3>");
        // Both conditions are needed: IsInitialized is also true after a failed fetch, when
        // ShopifyProduct may still be null.
        if (IsInitialized && ShopifyProduct is not null)
        {
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "col-12 px-0 px-lg-3 px-md-3 mx-auto bg-f py-3 my-3");
            builder.OpenComponent<MudExpansionPanels>(3);
            builder.AddComponentParameter(4, "MultiExpansion", true);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)BuildPanels);
            builder.CloseComponent();
            builder.CloseElement();
        }
    }

    /// <summary>
    /// Each panel keeps a fixed sequence number even when panels 2 to 4 are skipped, so the diff
    /// matches Options and Variants to the same frames whether or not the single-variant panels
    /// exist.
    /// </summary>
    private void BuildPanels(RenderTreeBuilder builder)
    {
        AddPanel(builder, 0, "Main details", BuildMainDetails);
        AddPanel(builder, 1, "Pictures", BuildPictures);
        if (spv is not null)
        {
            AddPanel(builder, 2, "Pricing", BuildPricing);
            AddPanel(builder, 3, "Inventory", BuildInventory);
            AddPanel(builder, 4, "Shipping", BuildShipping);
        }
        AddPanel(builder, 5, "Options", BuildOptions);
        AddPanel(builder, 6, "Variants", BuildVariants);
    }

    /// <summary>
    /// OpenRegion gives each panel its own sequence space, so the inner numbers 0 to 2 can repeat
    /// across panels without clashing.
    /// </summary>
    private static void AddPanel(RenderTreeBuilder builder, int sequence, string title, RenderFragment content)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudExpansionPanel>(0);
        builder.AddAttribute(1, "TitleContent", PanelTitle(title));
        builder.AddAttribute(2, "ChildContent", content);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Returns a fragment that captures title, so each panel header renders its own text.
    /// </summary>
    private static RenderFragment PanelTitle(string title) => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex");
        builder.OpenComponent<MudText>(2);
        builder.AddComponentParameter(3, "Typo", Typo.h6);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(text => text.AddContent(0, title)));
        builder.CloseComponent();
        builder.CloseElement();
    };

    private static void AddGrid(RenderTreeBuilder builder, RenderFragment items)
    {
        builder.OpenComponent<MudGrid>(0);
        builder.AddComponentParameter(1, "Spacing", 1);
        builder.AddAttribute(2, "ChildContent", items);
        builder.CloseComponent();
    }

    /// <summary>
    /// Every item is full width at xs (12 columns). A breakpoint such as "md" with size 6 adds a
    /// parameter named md set to 6, so the item takes half the row from that breakpoint up.
    /// Sequence 2 is simply skipped when no breakpoint is given.
    /// </summary>
    private static void AddItem(RenderTreeBuilder builder, int sequence, RenderFragment content, string? breakpoint = null, int size = 0)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudItem>(0);
        builder.AddComponentParameter(1, "xs", 12);
        if (breakpoint is not null)
        {
            builder.AddComponentParameter(2, breakpoint, size);
        }
        builder.AddAttribute(3, "ChildContent", content);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// value is captured when the fragment is built. Edits flow back only through setValue, wrapped
    /// in an EventCallback bound to this page so the page re-renders after each change.
    /// </summary>
    private RenderFragment TextField<T>(string label, T value, Action<T> setValue) => builder =>
    {
        builder.OpenComponent<MudTextField<T>>(0);
        builder.AddComponentParameter(1, "Label", label);
        builder.AddComponentParameter(2, "Variant", Variant.Outlined);
        builder.AddComponentParameter(3, "Margin", Margin.Dense);
        builder.AddComponentParameter(4, "Class", "mb-6");
        builder.AddComponentParameter(5, "Value", value);
        builder.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<T>(this, setValue));
        builder.CloseComponent();
    };

    /// <summary>
    /// Same capture-and-callback pattern as TextField, but with a switch for values such as bool.
    /// </summary>
    private RenderFragment Switch<T>(string label, T value, Action<T> setValue) => builder =>
    {
        builder.OpenComponent<MudSwitch<T>>(0);
        builder.AddComponentParameter(1, "Class", "mb-6");
        builder.AddComponentParameter(2, "Color", Color.Primary);
        builder.AddComponentParameter(3, "Label", label);
        builder.AddComponentParameter(4, "Value", value);
        builder.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<T>(this, setValue));
        builder.CloseComponent();
    };

    private void BuildMainDetails(RenderTreeBuilder builder)
    {
        AddGrid(builder, items =>
        {
            // The setter lambda writes into the shared product object, so the new title is what
            // later renders read.
            AddItem(items, 0, TextField<string>("Enter Product Title", ShopifyProduct!.Title, value => ShopifyProduct!.Title = value));
            items.OpenElement(1, "div");
            items.AddAttribute(2, "class", "col-12 mb-7");
            items.OpenComponent<MudText>(3);
            items.AddAttribute(4, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Description")));
            items.CloseComponent();
            items.OpenComponent<MudPaper>(5);
            // BodyHtml is edited as raw HTML; each change from the rich text editor overwrites it.
            items.AddAttribute(6, "ChildContent", (RenderFragment)(paper =>
            {
                paper.OpenComponent<RichTextEditor>(0);
                paper.AddComponentParameter(1, "Value", ShopifyProduct!.BodyHtml);
                paper.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) =>
                {
                    ShopifyProduct!.BodyHtml = value;
                }));
                paper.AddComponentParameter(3, "PlaceholderText", "Product description HTML");
                paper.AddComponentParameter(4, "MaxHeight", "400px");
                paper.CloseComponent();
            }));
            items.CloseComponent();
            items.CloseElement();
        });
    }

    private void BuildPictures(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "col-12 pt-4 pb-4");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "row flex-nowrap overflow-auto align-items-center");
        if (ShopifyProduct!.Images is not null)
        {
            // The loop reuses sequence numbers 4 to 16 for every image; Blazor matches the
            // repeated frames by position.
            foreach (var image in ShopifyProduct.Images)
            {
                // Copied into a local so each Remove button's lambda captures the Src of its own
                // image.
                var url = image.Src;
                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "class", "col-12 col-lg-3 col-md-4");
                builder.OpenComponent<MudButton>(6);
                builder.AddComponentParameter(7, "Class", "mb-2");
                builder.AddComponentParameter(8, "Color", Color.Secondary);
                builder.AddComponentParameter(9, "Variant", Variant.Outlined);
                builder.AddComponentParameter(10, "Margin", "Margin.Dense");
                builder.AddComponentParameter(11, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs _) => RemovePicture(url)));
                builder.AddAttribute(12, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Remove")));
                builder.CloseComponent();
                builder.OpenElement(13, "img");
                builder.AddAttribute(14, "src", url);
                builder.AddAttribute(15, "style", "height:250px;");
                builder.AddAttribute(16, "class", "w-100");
                builder.CloseElement();
                builder.CloseElement();
            }
        }
        builder.CloseElement();
        builder.CloseElement();
        // Sits outside the scrolling row, so the Add Pictures button stays below the images
        // however many there are.
        builder.OpenComponent<MudButton>(17);
        builder.AddComponentParameter(18, "Color", Color.Primary);
        builder.AddComponentParameter(19, "Variant", Variant.Filled);
        builder.AddComponentParameter(20, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenUploadPicturesDialog));
        builder.AddAttribute(21, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Add Pictures")));
        builder.CloseComponent();
    }

    /// <summary>
    /// spv is non-null here only because BuildPanels adds this panel when there is exactly one
    /// variant. Each lambda re-reads spv when it runs.
    /// </summary>
    private void BuildPricing(RenderTreeBuilder builder)
    {
        AddGrid(builder, items =>
        {
            AddItem(items, 0, TextField<decimal?>("Price", spv!.Price, value => spv!.Price = value), "md", 6);
            AddItem(items, 1, TextField<decimal?>("Compare at price", spv!.CompareAtPrice, value => spv!.CompareAtPrice = value), "md", 6);
            AddItem(items, 2, Switch<bool>("Charge tax on this product", spv!.Taxable, value => spv!.Taxable = value), "md", 6);
        });
    }

    private void BuildInventory(RenderTreeBuilder builder)
    {
        AddGrid(builder, items =>
        {
            AddItem(items, 0, TextField<string>("SKU (Stock Keeping Unit)", spv!.Sku, value => spv!.Sku = value), "md", 6);
            AddItem(items, 1, TextField<string>("Barcode (ISBN, UPC, GTIN, etc.)", spv!.Barcode, value => spv!.Barcode = value), "md", 6);
            AddItem(items, 2, Switch<bool>("Track quantity?", spv!.TrackQuantity, value => spv!.TrackQuantity = value), "md", 6);
            AddItem(items, 3, Switch<bool>("Continue selling when out of stock?", spv!.ContinueSellingWhenOutofStock, value => spv!.ContinueSellingWhenOutofStock = value), "md", 6);
        });
    }

    /// <summary>
    /// At sm and wider, the shipping items share one row in 3, 2 and 2 of the 12 columns.
    /// </summary>
    private void BuildShipping(RenderTreeBuilder builder)
    {
        AddGrid(builder, items =>
        {
            AddItem(items, 0, Switch<bool>("This is a physical product?", spv!.RequiresShipping, value => spv!.RequiresShipping = value), "sm", 3);
            AddItem(items, 1, TextField<decimal?>("Weight", spv!.Weight, value => spv!.Weight = value), "sm", 2);
            AddItem(items, 2, BuildWeightUnitSelect, "sm", 2);
        });
    }

    /// <summary>
    /// The shown value is the variant's current WeightUnit; choosing an item writes it back through
    /// the callback.
    /// </summary>
    private void BuildWeightUnitSelect(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudSelect<string>>(0);
        builder.AddComponentParameter(1, "Label", "Select Unit");
        builder.AddComponentParameter(2, "MultiSelection", false);
        builder.AddComponentParameter(3, "Variant", Variant.Outlined);
        builder.AddComponentParameter(4, "Margin", Margin.Dense);
        builder.AddComponentParameter(5, "Strict", true);
        builder.AddComponentParameter(6, "Clearable", true);
        builder.AddComponentParameter(7, "OffsetY", true);
        builder.AddComponentParameter(8, "Value", spv!.WeightUnit);
        builder.AddComponentParameter(9, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) =>
        {
            spv!.WeightUnit = value;
        }));
        builder.AddAttribute(10, "ChildContent", (RenderFragment)(options =>
        {
            // Guards rendering if the options list is built before OnInitializedAsync has filled
            // the units.
            if (AvailableWeightUnits is not null)
            {
                foreach (var unit in AvailableWeightUnits)
                {
                    options.OpenComponent<MudSelectItem<string>>(0);
                    options.AddComponentParameter(1, "Value", unit);
                    options.CloseComponent();
                }
            }
        }));
        builder.CloseComponent();
    }

    private void BuildOptions(RenderTreeBuilder builder)
    {
        // Receives the same ShopifyProduct instance, so option edits made there change the object
        // this page renders.
        builder.OpenComponent<OptionsEditor>(0);
        builder.AddComponentParameter(1, "Product", ShopifyProduct);
        builder.AddComponentParameter(2, "OptionsRearranged", EventCallback.Factory.Create(this, OnOptionsRearranged));
        builder.CloseComponent();
    }

    private void BuildVariants(RenderTreeBuilder builder)
    {
        // Also shares the product instance; the captured component is stored in variantsEditorRef.
        builder.OpenComponent<VariantsEditor>(0);
        builder.AddComponentParameter(1, "Product", ShopifyProduct);
        builder.AddComponentReferenceCapture(2, value => variantsEditorRef = (VariantsEditor)value);
        builder.CloseComponent();
    }

    public ShopifyEditor() : base(true)
    {
    }
}
