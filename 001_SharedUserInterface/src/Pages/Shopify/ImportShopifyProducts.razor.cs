/*
 * Imports Shopify products when the page initializes. It shows an info message first, awaits base
 * initialization, then calls ApiHelper.ImportShopifyProducts and reports the result.
 */
using Microsoft.AspNetCore.Components;
using SharedUserInterface.Shared;

namespace SharedUserInterface.Pages.Shopify;

[Route("/ImportShopifyProducts")]
public partial class ImportShopifyProducts : BasePage
{
    protected override async Task OnInitializedAsync()
    {
        DisplayInfo("Importing products from Shopify");
        
        await base.OnInitializedAsync().ConfigureAwait(false);

        var imported = await ApiHelper.ImportShopifyProducts().ConfigureAwait(false);

        // ProcessResponse decides the outcome; when it returns false, the response's own error
        // messages are shown.
        if (ProcessResponse(imported))
            DisplaySuccess("Shopify products successfully imported");
        else
            DisplayError(imported.GetErrorMessages());
    }

    public ImportShopifyProducts() : base(true) { }
}
