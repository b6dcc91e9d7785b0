/*
 * Links Shopify stores, lists, imports and publishes Shopify products, manages staff accounts that
 * hang under a parent customer, and creates, reads, updates and deletes storage locations. Most
 * public methods follow one path: turn the request into a model with an overloaded
 * CreateModelFromRequest or UpdateModelFromRequest, check it, save it through db, and turn a
 * failed check or save into InvalidInputDataException, NotFoundException or SaveToDbException with
 * a localized message. The Shopify flow runs in order: a store is saved with its key and secret
 * and given an authorize URL, GetShopifyAccessToken later stores the token, and the publish and
 * picture-update paths then call Shopify with the first stored store's name and token. Product
 * listing reads from db on desktop and from spm otherwise, remembers the last view used per folder
 * in a setting, and returns an encrypted query that a later ProcessAllEligible publish decrypts to
 * find every matching product id.
 */
using System.Web;
using FluentValidation;
using FluentValidation.Results;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using MongoDB.Driver;
using MongoDB.Driver.Core.Connections;
using ShopifySharp;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.Api.Validators;
using DordaNix.Library.Core;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.ShopifyApi;
using DordaNix.Library.Types;
using WLWebApp.Resources;
using ShopifyOrder = ShopifySharp.Order;
using System.Text;

namespace DordaNix.Library.Api.SharedServices
{
    public partial class WLSharedApiServices : IWLSharedApiServices
    {
        /// <summary>
        /// Saves the shopify store.
        /// </summary>
        /// <param name="customerId">The customer identifier.</param>
        /// <param name="request">The request.</param>
        /// <returns>Task&lt;ShopifyStore&gt;.</returns>
        /// <exception cref="System.ArgumentException">{localizer["{0} must be specified", nameof(customerId)]}</exception>
        /// <exception cref="DordaNix.Library.Exceptions.InvalidInputDataException">{localizer["Shopify store name must be specified"]}</exception>
        /// <exception cref="DordaNix.Library.Exceptions.InvalidInputDataException">{localizer["Shopify store api key must be specified"]}</exception>
        /// <exception cref="DordaNix.Library.Exceptions.SaveToDbException">Unable to save shopify store</exception>
        public async Task<ShopifyStore> SaveShopifyStoreAsync(string customerId, LinkShopifyStoreRequest request)
        {
            // The customer id is checked before the request is read. The store fields are then
            // checked in order (name, key, secret), and only the first one that is blank is
            // reported.
            if (string.IsNullOrWhiteSpace(customerId))
            {
                throw new ArgumentException($"{localizer["{0} must be specified", nameof(customerId)]}");
            }
            // The model is built first so the checks below test the values that will actually be
            // saved, not the raw request.
            var model = CreateModelFromRequest(request);
            if (string.IsNullOrWhiteSpace(model.ShopifyStoreName))
            {
                throw new Exceptions.InvalidInputDataException($"{localizer["Shopify store name must be specified"]}");
            }

            if (string.IsNullOrWhiteSpace(model.ApiKey))
            {
                throw new Exceptions.InvalidInputDataException($"{localizer["Shopify store api key must be specified"]}");
            }

            if (string.IsNullOrWhiteSpace(model.Password))
            {
                throw new Exceptions.InvalidInputDataException($"{localizer["Shopify store api secret must be specified"]}");
            }

            // The database is written only after all three fields pass. A false result from the
            // save becomes SaveToDbException, so no authorize URL is made for a store that was not
            // stored.
            var dbResponse = await db.SaveShopifyStore(customerId, model);
            if (!dbResponse)
            {
                throw new Exceptions.SaveToDbException($"{localizer["ErrorUpdating", "shopify store", model.ShopifyStoreName].Value}");
            }

            // The authorize URL is set after the save and goes back to the caller on the returned
            // model. The redirect URL comes from the request because CreateModelFromRequest does
            // not copy it.
            SetAuthorizationURL(model, request.RedirectUrl);
            return model;
        }

        public static void SetAuthorizationURL(ShopifyStore shopifyStore, string redirectUrl = null)
        {
            StringBuilder objBarcodeText = new StringBuilder();

            var s = shopifyStore.ShopifyStoreName;
            s = s.Replace(" ", "-");
            if (s.EndsWith(".myshopify.com"))
            {
                objBarcodeText.AppendFormat("https://{0}/admin/oauth/authorize", s);
            }
            else
            {
                objBarcodeText.AppendFormat("https://{0}.myshopify.com/admin/oauth/authorize", s);
            }
            objBarcodeText.AppendFormat("?client_id={0}", shopifyStore.ApiKey);
            objBarcodeText.AppendFormat("&scope={0}", HttpUtility.UrlEncode(string.Join(",", SCOPES)));
            if (redirectUrl != null && redirectUrl.Length > 0)
            {
                objBarcodeText.AppendFormat("&redirect_uri={0}", HttpUtility.UrlEncode(redirectUrl));
            }
            shopifyStore.AuthUrl = objBarcodeText.ToString();
        }

        /// <summary>
        /// Copies only the store name, key and secret. AccessToken and AuthUrl stay unset until
        /// later steps fill them in.
        /// </summary>
        private static ShopifyStore CreateModelFromRequest(LinkShopifyStoreRequest request)
        {
            return new ShopifyStore()
            {
                ShopifyStoreName = request.ShopifyStoreName,
                ApiKey = request.ApiKey,
                Password = request.Password
            };
        }

        /// <summary>
        /// Gets the shopify access token.
        /// </summary>
        /// <param name="customerId">The customer identifier.</param>
        /// <param name="request">The request.</param>
        /// <returns>Task&lt;ShopifyStore&gt;.</returns>
        public async Task<ShopifyStore> GetShopifyAccessToken(string customerId, GetShopifyStoreAccessTokenRequest request)
        {
            // Trades the OAuth callback data in the request for an access token through
            // ShopifyManager. The store is then saved keyed by request.Shop, with only the name
            // and token set on this model.
            var accessToken = await ShopifyManager.GetAccessTokenAsync(request).ConfigureAwait(false);

            var store = new ShopifyStore
            {
                ShopifyStoreName = request.Shop,
                AccessToken = accessToken
            };

            await db.SaveShopifyStore(customerId, store);
            return store;
        }

        /// <summary>
        /// Gets the shopify store.
        /// </summary>
        /// <param name="customerId">The customer identifier.</param>
        /// <param name="storeName">The store name.</param>
        /// <returns>Task&lt;List&lt;ShopifyStore&gt;&gt;.</returns>
        public async Task<List<ShopifyStore>> GetShopifyStoresAsync(string customerId, string storeName)
        {
            // With a blank storeName, whatever db returns is passed through, and that may be
            // empty. Only a named lookup that finds nothing throws.
            var stores = await db.GetShopifyStore(customerId, storeName).ConfigureAwait(false);
            if (!string.IsNullOrWhiteSpace (storeName))
            {
                if (stores == null || stores.Count == 0)
                {
                    throw new Exceptions.InvalidInputDataException("No shopify store found");
                }
            }
            return stores;
        }

        /// <summary>
        /// Builds the authorize URL without checking or saving anything. The awaited completed task
        /// only lets the method keep its async signature.
        /// </summary>
        public async Task<ShopifyStore> GetShopifyOAuthUrl(string customerId, LinkShopifyStoreRequest request)
        {
            await Task.CompletedTask;
            var shopifyStore = CreateModelFromRequest(request);
            SetAuthorizationURL(shopifyStore, request.RedirectUrl);
            return shopifyStore;
        }

        /// <summary>
        /// Deletes the shopify store asynchronous.
        /// </summary>
        /// <param name="customerId">The customer identifier.</param>
        /// <param name="storeName">The store name.</param>
        /// <exception cref="DordaNix.Library.Exceptions.InvalidInputDataException">No shopify store found</exception>
        public async Task DeleteShopifyStoreAsync(string customerId, string storeName)
        {
            // Throws when no store matches. When several match, only the first one is deleted.
            var stores = await db.GetShopifyStore(customerId, storeName).ConfigureAwait(false);
            if (stores == null || stores.Count == 0)
            {
                throw new Exceptions.InvalidInputDataException("No shopify store found");
            }
            await db.DeleteShopifyStore(customerId, stores[0]);
        }


        /// <summary>
        /// With no folder given, the method falls back to folder 1, marked as a system folder. The
        /// folder must be settled before the view step, because the remembered-view setting key
        /// includes the folder id and the system flag.
        /// </summary>
        public async Task<ApiResponse> GetAllShopifyProductsAsync(string customerId, ShowShopifyProductsRequest request)
        {
            if (!request.FolderId.HasValue)
            {
                request.FolderId = 1;
                request.IsSystemFolder = true;
            }
            // A blank view name restores the one last used for this folder. A given view name is
            // stored as the new last-used one. So the view the caller picks sticks to the folder
            // on later calls.
            if (string.IsNullOrWhiteSpace(request.ViewName))
            {
                request.ViewName = await GetLastUsedViewNameOrDefaultForFolderAsync(customerId, request.FolderId.Value, request.IsSystemFolder);
            }
            else
            {
                await SaveLastUsedViewNameForShopifyFolderAsync(customerId, request.FolderId.Value, request.IsSystemFolder, request.ViewName).ConfigureAwait(false);
            }
            
            // The system-view flag is taken from the final view name, after any restored value is
            // in place.
            request.IsSystemView = this.IsShopifySystemView(request.ViewName);
            // Zero or a negative page size becomes 50. That value is also echoed back as PageSize.
            request.MaxItemsToFetch = request.MaxItemsToFetch > 0 ? (request.MaxItemsToFetch) : 50;
            long countOfListings;
            string idsSql;
            List<ShopifyProduct> products;
            // Desktop reads the products from the database, while other hosts go through spm.
            if (IsDesktop)
            {
                products = await db.GetAllShopifyProducts(customerId, request).ConfigureAwait(false);
                await spm.BuildColumnPropertiesAsync(customerId, request).ConfigureAwait(false);
                // On desktop the total count is just the number of products returned. The query is
                // a BSON document filtering on CustomerId, for example {"CustomerId" : "C1"},
                // which GetAllIds later uses as its filter.
                countOfListings = products.Count;
                idsSql = new MongoDB.Bson.BsonDocument(nameof(ShopifyProduct.CustomerId), customerId).ToString();
            }
            else
            {
                (countOfListings, idsSql) = await spm.GetCountAsync(customerId, request);
                products = await spm.GetAllAsync(customerId, request).ConfigureAwait(false);
            }
            return new ApiResponse
            {
                StatusCode = 200,
                Data = products,
                ContinuationToken = string.IsNullOrWhiteSpace(request.ContinuationToken) ? null : request.ContinuationToken,
                ColumnProperties = request.ColumnProperties,
                TotalDocumentCount = countOfListings,
                PageSize = request.MaxItemsToFetch,
                Query = idsSql.EncryptString(customerId)
            };
        }

        public async Task<ShopifyProduct> GetShopifyProductByIdAsync(string customerId, string id)
        {
            return await db.GetShopifyProductById(customerId, id).ConfigureAwait(false);
        }

        private bool IsShopifySystemView(string viewName)
        {
            // A view counts as a system view only if its exact name is in ShopifySystemViewNames.
            return ShopifySystemViewNames.Contains(viewName);
        }

        private async Task SaveLastUsedViewNameForShopifyFolderAsync(string customerId, long folderId, bool isSystemFolder, string lastUsedViewName)
        {
            var IsSystemFolderStr = isSystemFolder ? bool.TrueString : bool.FalseString;
            // Example key: "ShopifyProductsView_LastUsedViewForFolder_C1_1_True".
            // GetLastUsedViewNameOrDefaultForFolderAsync builds the same string, so a change to
            // the format must be made in both places or saved views will no longer be found.
            var settingName = $"{ViewTypeEnum.ShopifyProductsView}_LastUsedViewForFolder_{customerId}_{folderId}_{IsSystemFolderStr}";
            var setting = await db.GetSettingByNameAsync(customerId, settingName);
            // The setting is created on first use and changed in place after that, so each folder
            // and system-flag pair keeps a single setting.
            if (setting == null)
            {
                setting = new Setting
                {
                    SettingName = settingName,
                    SettingValue = lastUsedViewName
                };           
            }
            else
            {
                setting.SettingValue = lastUsedViewName;
            }
            await db.SaveSettingAsync(customerId, setting).ConfigureAwait(false);
        }

        private async Task<string> GetLastUsedViewNameOrDefaultForFolderAsync(string customerId, long folderId, bool isSystemFolder)
        {
            var IsSystemFolderStr = isSystemFolder ? bool.TrueString : bool.FalseString;
            var settingName = $"{ViewTypeEnum.ShopifyProductsView}_LastUsedViewForFolder_{customerId}_{folderId}_{IsSystemFolderStr}";
            var setting = await db.GetSettingByNameAsync(customerId, settingName);
            // With no setting, or a blank saved value, the method falls back to the "Overview"
            // view.
            if (setting == null || string.IsNullOrWhiteSpace(setting.SettingValue)) {
                return "Overview";
            }
            return setting.SettingValue;
        }


        public async Task ImportShopifyProductsAsync(string customerId)
        {
            // Fetches every product from the remote source, then starts one save per product at
            // the same time. Task.WhenAll waits for all of them and rethrows if any save fails,
            // even though the other saves still run.
            var shopifyProductsFromEbay = await api.GetAllShopifyProducts(customerId).ConfigureAwait(false);
            List<Task> TaskList = new List<Task>();
            foreach (var s in shopifyProductsFromEbay)
            {
                TaskList.Add(db.SaveShopifyProduct(customerId, s));
            }
            await Task.WhenAll(TaskList).ConfigureAwait(false);
        }

        public async Task UpdateShopifyProductPicturesAsync(string customerId, UpdateShopifyProductPicturesRequest request)
        {
            // An unknown product id makes the method return quietly with no error.
            var shopifyProduct = await db.GetShopifyProductById(customerId, request.ShopifyProductId);
            if (shopifyProduct == null)
            {
                return;
            }
            // The listed pictures replace the existing images. Positions are 1-based and follow
            // the request order: ["a","b"] gives a at position 1 and b at position 2. An empty
            // list removes all images.
            shopifyProduct.Images.Clear();
            int position = 0;
            foreach (var pic in request.Pictures)
            {
                position++;
                var image = new DataAccess.Models.Shared.ShopifyProductImage
                {
                    Position = position,
                    Src = pic
                };
                shopifyProduct.Images.Add(image);
            }

            // Sends the change to Shopify, and the product Shopify returns is what gets stored
            // locally.
            await UpdateProductsOnShopify(customerId, new List<DataAccess.Models.ShopifyProduct> { shopifyProduct }).ConfigureAwait(false);
        }

        public async Task<List<ShopifyProduct>> PublishShopifyProduct(string customerId, PublishShopifyProductsRequest req)
        {
            // Publishing needs a linked store and always uses the first one returned.
            var shopifyStores = await db.GetShopifyStore(customerId, null).ConfigureAwait(false);
            if (shopifyStores == null || shopifyStores.Count == 0)
            {
                throw new Exceptions.InvalidInputDataException($"{localizer["No Shopify store"]}");
            }
            var store = shopifyStores[0];
            // With ProcessAllEligible set, the explicit ids are ignored and the ids come from the
            // encrypted query returned by GetAllShopifyProductsAsync.
            var ShopifyProductIds = await GetShopifyProductIdsFromRequestAsync(customerId, req.ProcessAllEligible, req.Query, req.ShopifyProductIds).ConfigureAwait(false);
            var shopifyProducts = new List<ShopifyProduct>();
            foreach (var shopifyProductId in ShopifyProductIds)
            {
                // Each id must parse as a long, or long.Parse throws FormatException. Products are
                // handled one after another, and each one is saved before the next call. If a call
                // fails partway through, the products already processed stay updated both on
                // Shopify and locally.
                var shopifyProductRes = await ShopifyApi.ShopifyManager.UpdatePublishStatusOfProduct(store.ShopifyStoreName, store.AccessToken, long.Parse(shopifyProductId), req.ToPublish).ConfigureAwait(false);
                // The ShopifySharp product that Shopify returns is converted back to the local
                // model and saved, so the stored copy matches Shopify's answer, including its
                // publish state.
                var shopifyProductsToSave = api.ConvertToShopifyProducts(new List<Product> { shopifyProductRes });
                foreach (var item in shopifyProductsToSave)
                {
                    await db.SaveShopifyProduct(customerId, item);
                }
                shopifyProducts.AddRange(shopifyProductsToSave);
            }
            return shopifyProducts;
        }

        private async Task UpdateProductsOnShopify(string customerId, List<ShopifyProduct> shopifyProducts)
        {
            // Unlike PublishShopifyProduct, a customer with no linked store returns here without
            // an error, so the picture update does nothing.
            var shopifyStores = await db.GetShopifyStore(customerId, null).ConfigureAwait(false);
            if(shopifyStores==null || shopifyStores.Count == 0)
            {
                return;
            }
            var store = shopifyStores[0];
            // Local products are converted to ShopifySharp products and sent one at a time with
            // the first store's credentials. Each response is converted back and saved, replacing
            // the local copy.
            var shopifyProductsToUpdate = api.ConvertFromShopifyProducts(shopifyProducts);
            foreach (var shopifyProduct in shopifyProductsToUpdate)
            {
                var shopifyProductRes = await ShopifyApi.ShopifyManager.UpdateProduct(store.ShopifyStoreName, store.AccessToken, shopifyProduct).ConfigureAwait(false);
                var shopifyProductsToSave = api.ConvertToShopifyProducts(new List<Product> { shopifyProductRes });
                foreach (var item in shopifyProductsToSave)
                {
                    await db.SaveShopifyProduct(customerId, item).ConfigureAwait(false);
                }
            }
        }

        public async Task<List<ColumnProperty>> GetListOfAvailableSearchPropertiesForShopifyViewAsync(string customerId)
        {
            var searchableProperties = new List<ColumnProperty>();
            // Asks spm for properties with the flag set to true, then keeps only those whose
            // IsSearchable is true.
            var allSearchableFields = await spm.GetListOfAvailablePropertiesAsync(customerId, true).ConfigureAwait(false);
            foreach (var item in allSearchableFields)
            {
                if (item.IsSearchable == true)
                {
                    searchableProperties.Add(item);
                }
            }

            return searchableProperties;
        }

        public async Task<List<ColumnProperty>> GetListOfAvailableSortPropertiesForShopifyProductsViewAsync(string customerId)
        {
            var sortableProperties = new List<ColumnProperty>();
            // Same pattern as the searchable list, but spm is called with false and the filter is
            // IsSortable.
            var allSearchableFields = await spm.GetListOfAvailablePropertiesAsync(customerId, false);
            foreach (var item in allSearchableFields)
            {
                if (item.IsSortable == true)
                {
                    sortableProperties.Add(item);
                }
            }
            return sortableProperties;
        }

        private async Task<List<string>> GetShopifyProductIdsFromRequestAsync(string customerId, bool ProcessAllEligible, string Query, List<string> ids)
        {
            // When ProcessAllEligible is false, the ids passed in are returned as they are.
            if (ProcessAllEligible)
            {
                if (!IsDesktop)
                {
                    // Off desktop, the decrypted SQL runs against the CustomerData collection.
                    // Int32.MaxValue as the page size makes the query return every matching id in
                    // one call.
                    ids = await db.ExecuteSQLAsync<string>(Query.DecryptString(customerId), CollectionIds.CustomerData, new PaginationOption { MaxItemsToFetch = Int32.MaxValue }).ConfigureAwait(false);
                }
                else
                {
                    // On desktop, the decrypted BSON filter is applied to the Shopify product
                    // collection, and the value of each document's "id" property is read.
                    ids = await db.GetAllIds<ShopifyProduct>($"{MongoCollectionNames.ShopifyProduct}", Query.DecryptString(customerId), typeof(ShopifyProduct).GetProperty("id")).ConfigureAwait(false);
                }
            }
            // A null result becomes an empty list, so callers can loop over it without a null
            // check.
            return ids ?? new List<string>();
        }

        /// <summary>
        /// Gets all staff accounts asynchronous.
        /// </summary>
        /// <param name="customerId">The customer identifier.</param>
        /// <returns>Task&lt;List&lt;CustomerResponse&gt;&gt;.</returns>
        public async Task<List<CustomerResponse>> GetAllStaffAccountsAsync(string customerId, bool isDesktop) => UtilsType.CreateTargetsFromSources<CustomerResponse, Customer>(await db.GetAllStaffAccountsAsync(customerId, isDesktop));

        /// <summary>
        /// Creates the staff account asynchronous.
        /// </summary>
        /// <param name="customerId">The customer identifier.</param>
        /// <param name="request">The request.</param>
        /// <returns>Task&lt;CustomerResponse&gt;.</returns>
        public async Task<CustomerResponse> CreateStaffAccountAsync(string customerId, CreateStaffAccountRequest request)
        {
            // The new account is tied to the caller through ParentCustomerId, and the update and
            // delete methods check that link. CustomerId starts empty.
            var model = CreateModelFromRequest(request);
            model.ParentCustomerId = customerId;

            model.CustomerId = string.Empty;

            // The FluentValidation result is checked after the model is built. Its ToString()
            // joins all error messages, one per line, into a single exception message.
            ValidationResult results = await new NewStaffAccountValidator(localizer, db, request).ValidateAsync(request);
            if (!results.IsValid)
            {
                throw new Exceptions.InvalidInputDataException(results.ToString());
            }

            var dbResponse = await db.SaveStaffAccountAsync(model).ConfigureAwait(false);
            if (!dbResponse)
            {
                throw new Exceptions.SaveToDbException($"{localizer["ErrorUpdating", "staffaccount", customerId].Value}");
            }

            // The saved Customer is mapped onto a CustomerResponse, which is what callers get
            // back.
            return UtilsType.CreateTargetFromSource<CustomerResponse, Customer>(model);
        }

        /// <summary>
        /// Updates the staff account asynchronous.
        /// </summary>
        /// <param name="customerId">The customer identifier.</param>
        /// <param name="staffAccountCustomerId">The customer identifier of the staff account to update.</param>
        /// <param name="request">The request.</param>
        /// <param name="isDesktop">Optional desktop application flag - Default is false</param>
        /// <returns>Task&lt;CustomerResponse&gt;.</returns>
        /// <exception cref="DordaNix.Library.Exceptions.InvalidInputDataException">Handled.</exception>
        public async Task<CustomerResponse> UpdateStaffAccountAsync(string customerId, string staffAccountCustomerId, UpdateStaffAccountRequest request, bool isDesktop = false)
        {
            Customer model;
            // The isDesktop flag decides which store the account is read from. A missing account
            // throws StaffAccountNotFound.
            if (isDesktop)
            {
                model = await db.GetDesktopCustomerById(staffAccountCustomerId).ConfigureAwait(false) ?? 
                    throw new Exceptions.InvalidInputDataException(localizer["StaffAccountNotFound", staffAccountCustomerId].Value);
            }
            else
            {
                model = await db.GetOnlineCustomerById(staffAccountCustomerId).ConfigureAwait(false) ?? 
                    throw new Exceptions.InvalidInputDataException(localizer["StaffAccountNotFound", staffAccountCustomerId].Value);
            }

            // Two guards in order: the record must be a staff account (it has a parent), and its
            // parent must be the calling customer. Without the second one, a customer could edit
            // another customer's staff.
            if (string.IsNullOrWhiteSpace(model.ParentCustomerId))
            {
                throw new Exceptions.InvalidInputDataException(localizer["NotAStaffAccount"].Value);
            }

            if (model.ParentCustomerId != customerId)
            {
                throw new Exceptions.InvalidInputDataException(localizer["NotOwnerOfStaffAccount"].Value);
            }

            // The validator is given the stored email address, because this request cannot change
            // email or user id. A non-blank string from Validate counts as the error.
            UpdateStaffAccountValidator validator = new UpdateStaffAccountValidator(localizer, db, request, model.EmailAddress);
            var validationError = validator.Validate(request);
            if (!string.IsNullOrWhiteSpace(validationError))
            {
                throw new Exceptions.InvalidInputDataException(validationError);
            }

            // Copies only names, phone, enabled and admin flags and permissions onto the loaded
            // record. UserId, email, SALT and IsDesktop stay as they were.
            UpdateModelFromRequest(model, request);
            var dbResponse = await db.SaveStaffAccountAsync(model).ConfigureAwait(false);
            if (!dbResponse)
            {
                throw new Exceptions.SaveToDbException($"{localizer.GetString("ErrorUpdating", "staffaccount", model.CustomerId).Value}");
            }

            return UtilsType.CreateTargetFromSource<CustomerResponse, Customer>(model);
        }

        /// <summary>
        /// Deletes the staff account asynchronous.
        /// </summary>
        /// <param name="customerId">The customer identifier.</param>
        /// <param name="staffAccountCustomerId">The customer identifier of the staff account to delete.</param>
        /// <param name="isDesktop">Optional desktop application flag - Default is false</param>
        /// <returns>Task&lt;CustomerResponse&gt;.</returns>
        /// <exception cref="DordaNix.Library.Exceptions.InvalidInputDataException">Handled.</exception>
        /// <exception cref="DordaNix.Library.Exceptions.SaveToDbException">Unknown.</exception>
        public async Task<CustomerResponse> DeleteStaffAccountAsync(string customerId, string staffAccountCustomerId, bool isDesktop = false)
        {
            Customer customer;
            if (isDesktop)
            {
                // Uses the same lookup, staff-account check and ownership check as
                // UpdateStaffAccountAsync, so neither path can reach another customer's staff.
                customer = await db.GetDesktopCustomerById(staffAccountCustomerId) ?? 
                    throw new Exceptions.InvalidInputDataException(localizer["StaffAccountNotFound", staffAccountCustomerId].Value);
            }
            else
            {
                customer = await db.GetOnlineCustomerById(staffAccountCustomerId) ?? 
                    throw new Exceptions.InvalidInputDataException(localizer["StaffAccountNotFound", staffAccountCustomerId].Value);
            }

            if (string.IsNullOrWhiteSpace(customer.ParentCustomerId))
            {
                throw new Exceptions.InvalidInputDataException(localizer["NotAStaffAccount"].Value);
            }

            if (customer.ParentCustomerId != customerId)
            {
                throw new Exceptions.InvalidInputDataException(localizer["NotOwnerOfStaffAccount"].Value);
            }

            var success = await db.DeleteCustomer(customer);
            if (success)
            {
                // Extra cleanup runs only for this one hard-coded parent customer id, and only
                // after the staff record has been deleted. Each eBay seller account whose
                // EmployeeCustomerId is the deleted staff member is removed, and then all data for
                // that account's UserId is deleted through lm.
                if (customerId == "80576614")
                {
                    var ebayAccounts = await db.GetAlleBaySellerAccounts(customerId).ConfigureAwait(false);
                    foreach (var item in ebayAccounts)
                    {
                        if (item.EmployeeCustomerId == staffAccountCustomerId)
                        {
                            await db.DeleteeBaySellerAccount(customerId, item).ConfigureAwait(false);
                            await lm.DeleteAllDataForeBayAccount(customerId, item.UserId).ConfigureAwait(false);
                        }
                    }
                }
                return UtilsType.CreateTargetFromSource<CustomerResponse, Customer>(customer);
            }
            else
            {
                // A false delete result is reported as SaveToDbException, and nothing is cleaned
                // up.
                throw new Exceptions.SaveToDbException(localizer["ErrorDeleting", "staff account", customer.CustomerId].Value);
            }
        }

        private Customer CreateModelFromRequest(CreateStaffAccountRequest request)
        {
            // Only creation sets DateCreated, SALT (from UtilsType.Encrypt of the password) and
            // IsDesktop. The shared copy below fills in everything else.
            var staffAccount = new Customer
            {
                DateCreated = DateTime.UtcNow,
                SALT = UtilsType.Encrypt(request.Password),
                IsDesktop = request.IsDesktop
            };
            UpdateModelFromRequest(staffAccount, request);
            return staffAccount;
        }

        /// <summary>
        /// Besides everything the update overload sets, this also sets UserId and EmailAddress from
        /// the request email, so the email serves as the user id. Both overloads copy the same
        /// permission flags, so a new permission has to be added to both.
        /// </summary>
        private static void UpdateModelFromRequest(Customer staffAccount, CreateStaffAccountRequest request)
        {
            staffAccount.UserId = request.EmailAddress;
            staffAccount.EmailAddress = request.EmailAddress;
            staffAccount.FirstName = request.FirstName;
            staffAccount.MiddleInitial = request.MiddleInitial;
            staffAccount.LastName = request.LastName;
            staffAccount.TelephoneNumber = request.TelephoneNumber;
            staffAccount.DateModified = DateTime.UtcNow;
            staffAccount.IsEnabled = request.IsEnabled;
            staffAccount.IsAdminstrator = request.IsAdminstrator;
            staffAccount.CanManageSales = request.CanManageSales;
            staffAccount.CanManageSalePromotions = request.CanManageSalePromotions;
            staffAccount.CanViewSalesReport = request.CanViewSalesReport;
            staffAccount.CanViewConsignorReport = request.CanViewConsignorReport;
            staffAccount.CanManagePreferences = request.CanManagePreferences;
            staffAccount.CanManageAutoListRules = request.CanManageAutoListRules;
            staffAccount.CanManageAutoRelistRules = request.CanManageAutoRelistRules;
            staffAccount.CanManageDescriptionTemplates = request.CanManageDescriptionTemplates;
            staffAccount.CanManageBusinessProfiles = request.CanManageBusinessProfiles;
            staffAccount.CanManageeBayAccounts = request.CanManageeBayAccounts;
            staffAccount.CanManageeBaySites = request.CanManageeBaySites;
            staffAccount.CanCreateListings = request.CanCreateListings;
            staffAccount.CanSubmitListings = request.CanSubmitListings;
            staffAccount.CanEndListings = request.CanEndListings;
            staffAccount.CanDeleteListings = request.CanDeleteListings;
        }

        private static void UpdateModelFromRequest(Customer staffAccount, UpdateStaffAccountRequest request)
        {
            staffAccount.FirstName = request.FirstName;
            staffAccount.MiddleInitial = request.MiddleInitial;
            staffAccount.LastName = request.LastName;
            staffAccount.TelephoneNumber = request.TelephoneNumber;
            staffAccount.DateModified = DateTime.UtcNow;
            staffAccount.IsEnabled = request.IsEnabled;
            staffAccount.IsAdminstrator = request.IsAdminstrator;
            staffAccount.CanManageSales = request.CanManageSales;
            staffAccount.CanManageSalePromotions = request.CanManageSalePromotions;
            staffAccount.CanViewSalesReport = request.CanViewSalesReport;
            staffAccount.CanViewConsignorReport = request.CanViewConsignorReport;
            staffAccount.CanManagePreferences = request.CanManagePreferences;
            staffAccount.CanManageAutoListRules = request.CanManageAutoListRules;
            staffAccount.CanManageAutoRelistRules = request.CanManageAutoRelistRules;
            staffAccount.CanManageDescriptionTemplates = request.CanManageDescriptionTemplates;
            staffAccount.CanManageBusinessProfiles = request.CanManageBusinessProfiles;
            staffAccount.CanManageeBayAccounts = request.CanManageeBayAccounts;
            staffAccount.CanManageeBaySites = request.CanManageeBaySites;
            staffAccount.CanCreateListings = request.CanCreateListings;
            staffAccount.CanSubmitListings = request.CanSubmitListings;
            staffAccount.CanEndListings = request.CanEndListings;
            staffAccount.CanDeleteListings = request.CanDeleteListings;
        }

        #region Storage Locations

        public async Task<List<StorageLocation>> GetAllStorageLocationsAsync(string customerId) => await db.GetAllStorageLocationsAsync(customerId).ConfigureAwait(false);

        /// <summary>
        /// A null result from db becomes NotFoundException naming the location id.
        /// </summary>
        public async Task<StorageLocation> GetStorageLocationByIdAsync(string customerId, long locationId) => await db.GetStorageLocationByIdAsync(customerId, locationId).ConfigureAwait(false) ??
                throw new Exceptions.NotFoundException($"{localizer["NotFound", locationId]}");

        public async Task<StorageLocation> CreateStorageLocationAsync(string customerId, StorageLocationRequest request)
        {
            // A new location must come with LocationID 0. Any other value fails at once, and
            // ValidateAsync is not called. Otherwise ValidateAsync runs in create mode, and a
            // non-blank result is the error.
            var validationError = request.LocationID != 0 ?
                $"{localizer["Location ID must be zero for creating a new storage location"]}" :
                await ValidateAsync(customerId, request, forUpdate: false).ConfigureAwait(false);

            if (!string.IsNullOrWhiteSpace(validationError))
            {
                throw new Exceptions.InvalidInputDataException(validationError);
            }

            var storageLocation = CreateModelFromRequest(request, customerId);
            // The saved model is returned on success. A false save result throws SaveToDbException
            // naming the location.
            var success = await db.SaveStorageLocationAsync(customerId, storageLocation).ConfigureAwait(false);
            return success
                ? storageLocation
                : throw new Exceptions.SaveToDbException($"{localizer["ErrorCreating", "storage location", storageLocation.LocationName].Value}");
        }

        public async Task<StorageLocation> UpdateStorageLocationAsync(string customerId, StorageLocationRequest request)
        {
            // The existing location is loaded first, so an unknown id fails with NotFoundException
            // before validation runs. The loaded record is passed to ValidateAsync in update mode.
            var holderModel = 
                await db.GetStorageLocationByIdAsync(customerId, request.LocationID).ConfigureAwait(false) ??
                throw new Exceptions.NotFoundException($"{localizer["NotFound", request.LocationID]}");

            string validationError = await ValidateAsync(customerId, request, true, holderModel).ConfigureAwait(false);
            if (!string.IsNullOrWhiteSpace(validationError))
            {
                throw new Exceptions.InvalidInputDataException(validationError);
            }

            // The request is applied to the loaded record, not to a new one, so fields the request
            // does not set keep their stored values.
            UpdateModelFromRequest(holderModel, request);
            var dbResponse = await db.SaveStorageLocationAsync(customerId, holderModel);
            if (!dbResponse)
            {
                throw new Exceptions.SaveToDbException($"{localizer["ErrorUpdating", "storage location", holderModel.LocationName].Value}");
            }

            return holderModel;
        }

        public async Task<StorageLocation> DeleteStorageLocationAsync(string customerId, long locationId)
        {
            // Loads the location first, so an unknown id gives NotFoundException instead of a
            // failed delete. On success the deleted model is returned.
            var model = await db.GetStorageLocationByIdAsync(customerId, locationId).ConfigureAwait(false) ??
                throw new Exceptions.NotFoundException($"{localizer["NotFound", locationId]}");

            var response = await db.DeleteStorageLocationAsync(customerId, model).ConfigureAwait(false);
            return response ?
                model :
                throw new Exceptions.SaveToDbException($"{localizer["ErrorDeleting", "storage location", model.LocationId].Value}");
        }

        #endregion
    }
}
