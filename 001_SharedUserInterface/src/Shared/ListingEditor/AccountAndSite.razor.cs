/*
 * Lets the user pick the account and site for the listing, then search the eBay catalog and copy a
 * chosen product's data into the listing. BuildRenderTree draws the pickers and links. The search
 * link opens a dialog for the search criteria, and the criteria go to the FindProducts API. The
 * API's products are listed in a second dialog, and the chosen product is merged into the shared
 * Listing held by SinglePageEditor. Account and site changes are written straight into Listing and
 * also broadcast through WeakReferenceMessenger, tagged with the ListingId, so other editor
 * sections can react.
 */
using CommunityToolkit.Mvvm.Messaging;
using eBayApisNetCoreSDK.ShoppingApi;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using SharedUserInterface.Messages;
using System;
using System.Collections.Generic;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using DordaNix.Library;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.DataAccess.Models;

namespace SharedUserInterface.Shared.ListingEditor
{
    public class AccountAndSite : BasePage
    {
        /// <summary>
        /// Supplies the shared listing. Every render and handler goes through Listing, so this must
        /// be set before the component renders.
        /// </summary>
        [CascadingParameter]
        public SinglePageEditor SinglePageEditor { get; set; }
        private ListingResponse Listing => SinglePageEditor.Listing;

        public AccountAndSite() : base(false) { }

        /// <summary>
        /// Set when the user confirms the product dialog and cleared by Remove Product. Values
        /// already copied into Listing (title, ids, item specifics) stay there after it is cleared.
        /// </summary>
        private SharedUserInterface.Models.Product selectedCatalogProduct = null;
        /// <summary>
        /// Blazor can render before an awaited OnInitializedAsync finishes, so BuildRenderTree
        /// draws nothing until this is set.
        /// </summary>
        private bool IsInitialized = false;

        protected override async System.Threading.Tasks.Task OnInitializedAsync()
        {
            ConsoleWriteLine("Started AccountAndSite->OnInitializedAsync()");
            await base.OnInitializedAsync().ConfigureAwait(false);
            IsInitialized = true;
            ConsoleWriteLine("Completed AccountAndSite->OnInitializedAsync()");
        }
        protected override Task OnAfterRenderAsync(bool firstRender)
        {
            // Logs only re-renders; the first render is not logged.
            if (firstRender == false)
            {
                ConsoleWriteLine("AccountAndSite->OnAfterRenderAsync()");
            }
            return base.OnAfterRenderAsync(firstRender);
        }

        /// <summary>
        /// Pickers are disabled only when ListingStatus is exactly "Active". Any other value,
        /// including null, leaves them enabled.
        /// </summary>
        private bool IsAccountAndSiteSelectionEnabled => Listing.ListingStatus == "Active" ? false : true;

        /// <summary>
        /// Builds the grid by hand: account and site pickers side by side, then the optional search
        /// link and selected-product panel. Sequence numbers are fixed per call site so the diff
        /// can match frames across renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (IsInitialized == false)
            {
                return;
            }

            builder.OpenComponent<MudGrid>(0);
            builder.AddComponentParameter(1, "Spacing", 1);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(gridBuilder =>
            {
                gridBuilder.OpenComponent<MudItem>(3);
                gridBuilder.AddComponentParameter(4, "xs", 12);
                gridBuilder.AddComponentParameter(5, "md", 6);
                gridBuilder.AddAttribute(6, "ChildContent", (RenderFragment)(itemBuilder =>
                {
                    itemBuilder.OpenComponent<SelectAccount>(7);
                    itemBuilder.AddComponentParameter(8, "IsAccountSelectionEnabled", IsAccountAndSiteSelectionEnabled);
                    // OnChange broadcasts the new account to other sections.
                    // SelectedAccountChanged is the two-way binding that stores it on Listing.
                    itemBuilder.AddComponentParameter(9, "OnChange", EventCallback.Factory.Create<string>(this, BroadcasteBayUserIdChanged));
                    itemBuilder.AddComponentParameter(10, "SelectedAccount", Listing.eBayUserId);
                    itemBuilder.AddComponentParameter(11, "SelectedAccountChanged", EventCallback.Factory.Create<string>(this, value => Listing.eBayUserId = value));
                    itemBuilder.CloseComponent();
                }));
                gridBuilder.CloseComponent();

                gridBuilder.OpenComponent<MudItem>(13);
                gridBuilder.AddComponentParameter(14, "xs", 12);
                gridBuilder.AddComponentParameter(15, "md", 6);
                gridBuilder.AddAttribute(16, "ChildContent", (RenderFragment)(itemBuilder =>
                {
                    itemBuilder.OpenComponent<SelectSite>(17);
                    itemBuilder.AddComponentParameter(18, "IsSiteSelectionEnabled", IsAccountAndSiteSelectionEnabled);
                    // Same pattern as the account picker: broadcast on change, and bind the value
                    // back into Listing.Site.
                    itemBuilder.AddComponentParameter(19, "OnChange", EventCallback.Factory.Create<string>(this, BroadcastSiteChanged));
                    itemBuilder.AddComponentParameter(20, "SelectedSite", Listing.Site);
                    itemBuilder.AddComponentParameter(21, "SelectedSiteChanged", EventCallback.Factory.Create<string>(this, value => Listing.Site = value));
                    itemBuilder.CloseComponent();
                }));
                gridBuilder.CloseComponent();

                // The search request sends Listing.eBayUserId and Listing.Site, so the link
                // appears only when both are filled.
                if (!string.IsNullOrWhiteSpace(Listing.eBayUserId) && !string.IsNullOrWhiteSpace(Listing.Site))
                {
                    gridBuilder.OpenComponent<MudItem>(22);
                    gridBuilder.AddComponentParameter(23, "xs", 12);
                    gridBuilder.AddComponentParameter(24, "md", 6);
                    gridBuilder.AddAttribute(25, "ChildContent", (RenderFragment)(itemBuilder =>
                    {
                        itemBuilder.OpenComponent<MudLink>(26);
                        itemBuilder.AddComponentParameter(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SearcheBayCatalogAsync));
                        itemBuilder.AddAttribute(28, "ChildContent", (RenderFragment)(linkBuilder =>
                        {
                            linkBuilder.AddContent(29, "Search eBay Catalog");
                        }));
                        itemBuilder.CloseComponent();
                    }));
                    gridBuilder.CloseComponent();
                }

                // Shown after a catalog product has been picked in the dialog, until Remove
                // Product clears it.
                if (selectedCatalogProduct != null)
                {
                    gridBuilder.OpenComponent<MudItem>(30);
                    gridBuilder.AddComponentParameter(31, "xs", 12);
                    gridBuilder.AddComponentParameter(32, "md", 6);
                    gridBuilder.AddComponentParameter(33, "Style", "display:flex;flex-direction:column");
                    gridBuilder.AddAttribute(34, "ChildContent", (RenderFragment)(itemBuilder =>
                    {
                        itemBuilder.OpenComponent<MudText>(35);
                        itemBuilder.AddComponentParameter(36, "Typo", Typo.subtitle2);
                        itemBuilder.AddAttribute(37, "ChildContent", (RenderFragment)(textBuilder =>
                        {
                            textBuilder.AddContent(38, "Selected catalog product:");
                        }));
                        itemBuilder.CloseComponent();

                        itemBuilder.OpenComponent<MudText>(40);
                        itemBuilder.AddComponentParameter(41, "Typo", Typo.body1);
                        itemBuilder.AddAttribute(42, "ChildContent", (RenderFragment)(textBuilder =>
                        {
                            textBuilder.AddContent(43, selectedCatalogProduct.Title);
                        }));
                        itemBuilder.CloseComponent();

                        itemBuilder.OpenComponent<MudLink>(45);
                        itemBuilder.AddComponentParameter(46, "Href", selectedCatalogProduct.DetailsURL);
                        itemBuilder.AddComponentParameter(47, "Target", "_blank");
                        itemBuilder.AddAttribute(48, "ChildContent", (RenderFragment)(linkBuilder =>
                        {
                            linkBuilder.AddContent(49, "See details");
                        }));
                        itemBuilder.CloseComponent();

                        itemBuilder.OpenComponent<MudLink>(51);
                        // Removing only hides the panel; the listing keeps the fields already
                        // merged from the product.
                        itemBuilder.AddComponentParameter(52, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnRemoveProduct));
                        itemBuilder.AddAttribute(53, "ChildContent", (RenderFragment)(linkBuilder =>
                        {
                            linkBuilder.AddContent(54, "Remove Product");
                        }));
                        itemBuilder.CloseComponent();
                    }));
                    gridBuilder.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Opens the FindProducts dialog with the listing. On confirm, the dialog's data is read as
        /// a list whose entry 0 is the search type and entry 1 the search text, e.g. ["UPC",
        /// "&lt;code&gt;"] or ["Keywords", "red shoes"].
        /// </summary>
        private async Task SearcheBayCatalogAsync()
        {
            var parameters = new DialogParameters
            {
                ["Listing"] = Listing
            };
            var result = await ShowDialogAndGetResult<FindProducts>("Search eBay Catalog", parameters);
            if (result.Canceled == false)
            {
                // The cast and the two indexes require the dialog to return a List<string> with at
                // least two entries.
                var searchCriteria = (List<string>)result.Data;
                string searchBy = searchCriteria[0];
                string searchValue = searchCriteria[1];
                await DoSearcheBayCatalogAsync(searchBy, searchValue).ConfigureAwait(false);
            }
        }

        private void OnRemoveProduct()
        {
            selectedCatalogProduct = null;
        }

        /// <summary>
        /// Sends one FindProducts request for the current account, site and environment. If
        /// products come back, the selection dialog opens; otherwise an error is shown and nothing
        /// changes.
        /// </summary>
        private async Task DoSearcheBayCatalogAsync(string searchBy, string searchValue)
        {
            FindProductsRequest request = new()
            {
                RunTimeEnvironment = RunTimeEnvironment.ToString(),
                eBayUserId = Listing.eBayUserId,
                eBaySiteId = Listing.Site,
                pageNumber = 1,
                queryKeywords = searchValue
            };
            // "Keywords" leaves productIDType unset, so the text is a keyword search. Any other
            // type, e.g. "ISBN", is sent as productIDType, and queryKeywords then carries the id
            // value.
            if (searchBy != "Keywords")
            {
                request.productIDType = searchBy;
            }
            ApiResponse response = await ApiHelper.FindProducts(request);
            // When ProcessResponse rejects the response, its error messages are shown and no
            // product dialog opens.
            if (ProcessResponse(response) == false)
            {
                DisplayError(response.GetErrorMessages());
                return;
            }
            // Turns the API payload into eBay's FindProductsResponseType. A null result is
            // reported as no response from eBay.
            FindProductsResponseType findProductsResponse = SharedUserInterface.Helpers.JTokenToDotNetObject.Convert<FindProductsResponseType>(response);
            if (findProductsResponse == null)
            {
                DisplayError("No response from eBay, Please try again after some time");
                return;
            }
            if (findProductsResponse.Product == null || findProductsResponse.Product.Length == 0)
            {
                DisplayError("No Products found based on your search criterion");
                return;
            }

            await ShowSelectCatalogProductDialog(findProductsResponse.Product).ConfigureAwait(false);
        }
        private async Task ShowSelectCatalogProductDialog(CatalogProductType[] products)
        {
            var parameters = new DialogParameters
            {
                // The dialog lists the products as the screens' own Product model.
                ["Products"] = Newtonsoft.Json.Linq.JToken.FromObject(products).ToObject<List<Models.Product>>()
            };
            // Cancelling leaves both selectedCatalogProduct and the listing unchanged.
            var result = await ShowDialogAndGetResult<SelectCatalogProduct>("Select a product", parameters);
            if (result.Canceled == false)
            {
                // The "as" cast gives null if the dialog returns anything else, and
                // UpdateListingFromSelectedCatalogProduct then returns at once.
                selectedCatalogProduct = result.Data as Models.Product;
                await UpdateListingFromSelectedCatalogProduct().ConfigureAwait(false);
            }
        }
        /// <summary>
        /// Merges the chosen product into the listing without overwriting user input. Title, UPC,
        /// ISBN, EAN and MPN are filled only when empty. The Reference id is always overwritten.
        /// Item specifics are added per name/value pair unless that exact pair exists. The editor's
        /// models are refreshed and the component re-rendered only after the merge.
        /// </summary>
        private async Task UpdateListingFromSelectedCatalogProduct()
        {
            if (selectedCatalogProduct == null)
            {
                return;
            }

            //map the product information to equivalent database fields
            if(string.IsNullOrWhiteSpace(Listing.Title))
            {
                Listing.Title = selectedCatalogProduct.Title;
            }
            // Id types other than the five checked here are ignored.
            foreach (var productIDType in selectedCatalogProduct.ProductID)
            {
                if (productIDType.type == "UPC")
                {
                    if (string.IsNullOrWhiteSpace(Listing.UPC))
                    {
                        Listing.UPC = productIDType.value;
                    }
                }
                else if (productIDType.type == "ISBN")
                {
                    if (string.IsNullOrWhiteSpace(Listing.ISBN))
                    {
                        Listing.ISBN = productIDType.value;
                    }
                }
                else if (productIDType.type == "EAN")
                {
                    if (string.IsNullOrWhiteSpace(Listing.EAN))
                    {
                        Listing.EAN = productIDType.value;
                    }
                }
                else if (productIDType.type == "MPN")
                {
                    if (string.IsNullOrWhiteSpace(Listing.MPN))
                    {
                        Listing.MPN = productIDType.value;
                    }
                }
                else if (productIDType.type == "Reference")
                {
                    //Reference is eBay Product represetationn (item specific Id for each cataog product, we are stored it in eBayProductReferenceId filed in db )
                    Listing.eBayProductReferenceId = productIDType.value;
                }
            }

            //add item specifics if they do not already exist
            if (selectedCatalogProduct.ItemSpecifics != null)
            {
                // Creates the list on demand so catalog specifics can be added to a listing that
                // had none.
                if (Listing.ItemSpecifics == null)
                {
                    Listing.ItemSpecifics = new System.Collections.Generic.List<DordaNix.Library.DataAccess.Models.ListingItemSpecific>();
                }
                foreach (var itemSpecific in selectedCatalogProduct.ItemSpecifics)
                {
                    // Each value of a multi-valued specific becomes its own row. Example: catalog
                    // Color = [Red, Blue] and listing already has Color/Red, so only a Color/Blue
                    // row is added.
                    foreach (var itemSpecificValue in itemSpecific.Value)
                    {
                        //below for loop checks if this name (ex: Condition) and value (ex:new) is already exists in Listing ItemSpecifics from prior edits
                        bool shouldAdd = true;//default value
                        foreach (var existingItemSpecific in Listing.ItemSpecifics)
                        {
                            //if name and value is already existing in Listing ItemSpecifics from prior edits
                            if (existingItemSpecific.Name == itemSpecific.Name && existingItemSpecific.Value == itemSpecificValue)
                            {
                                shouldAdd = false;
                                break;
                            }
                        }
                        if(shouldAdd)
                        {
                            var newListingSpecific = new ListingItemSpecific()
                            {
                                Name = itemSpecific.Name,
                                Value = itemSpecificValue,
                                Source = "catalog",
                                IsUsedByVariations = false
                            };
                            Listing.ItemSpecifics.Add(newListingSpecific);
                        }
                    }
                }
            }

            //update model from ItemSpecifics
            SinglePageEditor.UpdateModelsFromItemSpecificsSelectedInListing();

            // After ConfigureAwait(false) the code may be off the renderer's context, so
            // StateHasChanged is dispatched through InvokeAsync.
            await InvokeAsync(StateHasChanged).ConfigureAwait(false);
        }

        /// <summary>
        /// The site comes from the picker's callback argument. The ListingId lets receivers such as
        /// Categories ignore messages from other listings.
        /// </summary>
        private void BroadcastSiteChanged(string site)
        {
            ConsoleWriteLine("Started AccountAndSite->BroadcastSiteChanged(" + site + ")");
            WeakReferenceMessenger.Default.Send(new SiteChangedMessage(Listing.ListingId, site));
        }

        /// <summary>
        /// Same pattern as BroadcastSiteChanged, for the chosen eBay account.
        /// </summary>
        private void BroadcasteBayUserIdChanged(string eBayUserId)
        {
            ConsoleWriteLine("Started AccountAndSite->BroadcasteBayUserIdChanged(" + eBayUserId + ")");
            var message = new eBayUserIdChangedMessage(Listing.ListingId, eBayUserId);
            WeakReferenceMessenger.Default.Send(message);
        }
    }
}
