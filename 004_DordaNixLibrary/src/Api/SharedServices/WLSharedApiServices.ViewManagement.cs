/*
 * Validates and maps storage location requests, and reads, creates, renames and deletes the
 * customer's grid views for listings, listing templates and transactions. Requests are copied onto
 * database models by the `UpdateModelFromRequest` overloads. The `ValidateAsync` overloads return
 * error text, where empty or null means valid. Create and update run validation before saving and
 * turn any error text into `InvalidInputDataException`; a failed save becomes `SaveToDbException`.
 * Reading a view joins its stored column names with the properties the listing or sales manager
 * currently offers, so columns that are no longer available drop out of the response.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.Core;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Exceptions;
using DordaNix.Library.MySqlDb;
using DordaNix.Library.Types;
using WLWebApp.Resources;

namespace DordaNix.Library.Api.SharedServices
{
    public partial class WLSharedApiServices
    {
        /// <summary>
        /// Some failures return a single message at once: a bad id for the mode, or a missing name.
        /// Country, location and name-uniqueness problems are collected and returned comma-joined.
        /// An empty string means the request is valid.
        /// </summary>
        private async Task<string> ValidateAsync(string customerId, StorageLocationRequest request, bool forUpdate, StorageLocation? existingStorageLocation = null)
        {
            List<string> errorMessages = [];

            // An update must target a positive id and must supply the stored record. A missing
            // record is a programming error and throws `ArgumentException` rather than returning
            // text.
            if (forUpdate)
            {
                if (request.LocationID <= 0)
                {
                    return localizer["Location ID must be greater than zero for updating storage location"];
                }
                if (existingStorageLocation == null)
                {
                    throw new ArgumentException(null, nameof(existingStorageLocation));
                }
            }
            else
            {                
                if (request.LocationID != 0)
                {
                    return localizer["Location ID must be zero for creating a new storage location"];
                }
            }

            if (string.IsNullOrWhiteSpace(request.LocationName))
            {
                return localizer["Location name must be specified"];
            }

            if (string.IsNullOrWhiteSpace(request.Country))
            {
                errorMessages.Add(localizer["Country must be specified"]);
            }
            if (string.IsNullOrWhiteSpace(request.Location))
            {
                errorMessages.Add(localizer["Location must be specified"]);
            }

            // On create, any existing location with the same name is a clash. On update, the
            // lookup runs only when the name changes, so keeping the current name never clashes
            // with itself.
            if (!forUpdate)
            {
                var locationsWithSameName = await db.GetStorageLocationsByNameAsync(customerId, request.LocationName).ConfigureAwait(false);
                if (locationsWithSameName.Count > 0)
                {
                    errorMessages.Add(localizer["Location name is already in use"]);
                }
            }
            else
            {
                if (request.LocationName != existingStorageLocation!.LocationName)
                {
                    var locationsWithSameName = await db.GetStorageLocationsByNameAsync(customerId, request.LocationName).ConfigureAwait(false);
                    if (locationsWithSameName.Count > 0)
                    {
                        errorMessages.Add(localizer["Location name is already in use"]);
                    }
                }
            }

            // With no errors collected, `Join` returns an empty string, which is what marks the
            // request as valid.
            return string.Join(",", errorMessages);
        }

        /// <summary>
        /// Builds a new model with no id set and copies the request fields through
        /// `UpdateModelFromRequest`.
        /// </summary>
        private static StorageLocation CreateModelFromRequest(StorageLocationRequest request, string customerId)
        {
            var model = new StorageLocation();
            UpdateModelFromRequest(model, request);
            return model;
        }

        /// <summary>
        /// Copies only the name, country, location and postal code. `LocationID` is never copied
        /// from the request, so an update keeps the stored model's id.
        /// </summary>
        private static void UpdateModelFromRequest(StorageLocation model, StorageLocationRequest request)
        {
            model.LocationName = request.LocationName;
            model.Country = request.Country;
            model.Location = request.Location;
            model.PostalCode = request.PostalCode;
        }

        public async Task<List<ThemeResponse>> GetAlleBayThemesAsync(string customerId, string siteId)
        {
            var themes = await db.GetAlleBayThemesAsync(siteId).ConfigureAwait(false);
            // Maps each theme group from the site's list onto a `ThemeResponse`; the customer id
            // is not part of the lookup.
            return UtilsType.CreateTargetsFromSources<ThemeResponse, eBayDescTemplateGroup>(themes);
        }

        public async Task<List<ViewResponse>> GetAllViewsForViewTypeAsync(string customerId, ViewTypeEnum? viewType, bool? systemOnly)
        {
            List<View> viewsForViewType = await db.GetAllViewsForViewTypeAsync(customerId, viewType, systemOnly).ConfigureAwait(false);
            return UtilsType.CreateTargetsFromSources<ViewResponse, View>(viewsForViewType);
        }

        /// <summary>
        /// Keeps only the properties flagged as available in the grid layout, in the order the
        /// listing manager returns them. The transaction variant below does the same with the sales
        /// manager's list.
        /// </summary>
        public async Task<List<ColumnProperty>> GetListOfAvailablePropertiesForListingViewAsync(string customerId, bool populateAvailableValues, bool isTemplate)
        {
            List<ColumnProperty> availableInGridLayoutProperties = [];
            var allAvailableProperties = await lm.GetListOfAvailablePropertiesAsync(customerId, populateAvailableValues, isTemplate, IsDesktop);
            foreach (var column in allAvailableProperties)
            {
                if (column.IsAvailableInGridLayout)
                    availableInGridLayoutProperties.Add(column);
            }

            return availableInGridLayoutProperties;
        }

        public async Task<List<ColumnProperty>> GetListOfAvailablePropertiesForTransactionViewAsync(string customerId, bool populateAvailableValues)
        {
            List<ColumnProperty> availableInGridLayoutProperties = [];
            var allAvailableProperties = await sm.GetListOfAvailablePropertiesForTransactionViewAsync(customerId, populateAvailableValues);
            foreach (var column in allAvailableProperties)
            {
                if (column.IsAvailableInGridLayout)
                    availableInGridLayoutProperties.Add(column);
            }

            return availableInGridLayoutProperties;
        }

        public async Task<List<ViewResponse>> GetAllViewsAsync(string customerId)
        {
            // Passes null for both the view type and the system-only filter, where the filtered
            // overload above passes the caller's values.
            List<View> viewsForViewType = await db.GetAllViewsForViewTypeAsync(customerId, null, null).ConfigureAwait(false);
            return UtilsType.CreateTargetsFromSources<ViewResponse, View>(viewsForViewType);
        }

        /// <summary>
        /// Throws `NotFoundException` when the view does not exist. The response's columns are
        /// replaced by current `ColumnProperty` objects matched by name, so the caller gets full
        /// property details rather than the stored column rows.
        /// </summary>
        public async Task<ViewResponse> GetViewDetailsAsync(string customerId, ViewTypeEnum viewType, string viewName, bool isSystem)
        {
            var configuredTask = await db.GetViewDetailsAsync(customerId, viewType, viewName).ConfigureAwait(false);
            var model = configuredTask ?? throw new NotFoundException(localizer["The specified view does not exist"]);
            var response = UtilsType.CreateTargetFromSource<ViewResponse, View>(model);
            List<ColumnProperty> availableInGridLayoutProperties = [];
            // Keys are lowercased property names, so the stored column names match without regard
            // to case. `Dictionary.Add` throws if two grid properties share a lowercased name. For
            // any view type other than the three handled here the map stays empty and the response
            // has no columns.
            Dictionary<string, ColumnProperty> mapOfColumnPropertyByItsName = [];
            if (viewType == ViewTypeEnum.ListingView)
            {
                var allAvailableProperties = await lm.GetListOfAvailablePropertiesAsync(customerId, populateAvailableValues: false, isTemplate: false, isDesktop: IsDesktop);
                foreach (var column in allAvailableProperties)
                {
                    if (column.IsAvailableInGridLayout)
                    {
                        availableInGridLayoutProperties.Add(column);
                        mapOfColumnPropertyByItsName.Add(column.PropertyName.ToLowerInvariant(), column);
                    }
                }
            }
            else if (viewType == ViewTypeEnum.ListingTemplateView)
            {
                var allAvailableProperties = await lm.GetListOfAvailablePropertiesAsync(customerId, populateAvailableValues: false, isTemplate: true, isDesktop: IsDesktop);
                foreach (var column in allAvailableProperties)
                {
                    if (column.IsAvailableInGridLayout)
                    {
                        availableInGridLayoutProperties.Add(column);
                        mapOfColumnPropertyByItsName.Add(column.PropertyName.ToLowerInvariant(), column);
                    }
                }
            }
            else if (viewType == ViewTypeEnum.TransactionView)
            {
                var allAvailableProperties = await sm.GetListOfAvailablePropertiesForTransactionViewAsync(customerId, populateAvailableValues: false);
                foreach (var column in allAvailableProperties)
                {
                    if (column.IsAvailableInGridLayout)
                    {
                        availableInGridLayoutProperties.Add(column);
                        mapOfColumnPropertyByItsName.Add(column.PropertyName.ToLowerInvariant(), column);
                    }
                }
            }

            // Columns are rebuilt in the stored view's order. A stored column with no matching
            // property is skipped, and the remaining ones keep their stored display indices, so
            // gaps can appear. Stored Title(1), Old(2), Price(3), with Old gone, gives Title(1),
            // Price(3).
            response.Columns.Clear();
            foreach (var viewColumn in model.Columns)
            {
                var key = viewColumn.ColumnName.ToLowerInvariant();
                //Check if columns included in view are no longer available to view
                if (mapOfColumnPropertyByItsName.ContainsKey(key))
                {
                    var columnProperty = mapOfColumnPropertyByItsName[key];
                    // This writes onto the `ColumnProperty` object taken from the manager's list,
                    // not onto a copy made here.
                    columnProperty.DisplayIndex = viewColumn.DisplayIndex;
                    response.Columns.Add(columnProperty);
                }
            }            

            return response;
        }

        public async Task<ViewResponse> CreateViewAsync(string customerId, ViewRequest request)
        {
            // The model is built before validation, but nothing is saved unless validation returns
            // no error text.
            var model = CreateModelFromRequest(request);

            var error = await ValidateAsync(customerId, request).ConfigureAwait(false);
            if (!string.IsNullOrWhiteSpace(error))
                throw new InvalidInputDataException(error);

            if (!(await db.SaveViewAsync(customerId, model)))
                throw new SaveToDbException(localizer["ErrorUpdating", "view", model.ViewName].Value);

            return UtilsType.CreateTargetFromSource<ViewResponse, View>(model);
        }

        public async Task<ViewResponse> UpdateViewAsync(string customerId, ViewTypeEnum viewType, string viewName, ViewRequest request)
        {
            var configuredTask = await db.GetViewDetailsAsync(customerId, viewType, viewName).ConfigureAwait(false);
            var model = configuredTask ?? throw new NotFoundException(localizer["NotFound", "user view", viewName].Value);
            // A view type in the route that differs from the one in the body is reported as not
            // found, not as invalid input.
            if (viewType != request.ViewType)
            {
                throw new NotFoundException(localizer["ViewType in query does not match with request data"]);
            }

            // Passing the stored model switches validation to update mode, where a missing view
            // name is allowed and uniqueness is checked only on a rename.
            var error = await ValidateAsync(customerId, request, model).ConfigureAwait(false);
            if (!string.IsNullOrWhiteSpace(error))
                throw new InvalidInputDataException(error);

            // The view type and columns are always replaced from the request. The name is changed
            // only when the request supplies one.
            UpdateModelFromRequest(model, request);
            var ok = await db.SaveViewAsync(customerId, model);
            // A rename keeps the record's id, so the save renames it in place; a record still found
            // under the old name is then removed. The delete runs only after a successful save, so
            // a failed save keeps the old view.
            if (ok && !string.IsNullOrWhiteSpace(request.ViewName) && request.ViewName != viewName)
            {
                var existingView = await db.GetViewDetailsAsync(customerId, viewType, viewName).ConfigureAwait(false);
                if (existingView != null)
                    await db.DeleteView(customerId, existingView).ConfigureAwait(false);
            }
            if (!ok)
                throw new SaveToDbException(localizer["ErrorUpdating", "view", model.ViewName].Value);

            return UtilsType.CreateTargetFromSource<ViewResponse, View>(model);
        }

        public async Task<ViewResponse> DeleteViewAsync(string customerId, ViewTypeEnum viewType, string viewName)
        {
            // The lookup goes through `GetUserViewDetailsAsync`, not the `GetViewDetailsAsync`
            // used by read and update.
            var configuredTask = await db.GetUserViewDetailsAsync(customerId, viewType, viewName).ConfigureAwait(false);
            var model = configuredTask ?? throw new NotFoundException(localizer["NotFound", "view", viewName].Value);

            if (!(await db.DeleteView(customerId, model).ConfigureAwait(false)))
            {
                throw new SaveToDbException(localizer["ErrorDeleting", "view", model.ViewName].Value);
            }

            return UtilsType.CreateTargetFromSource<ViewResponse, View>(model);
        }


        /// <summary>
        /// A missing or over-50-character table or column name stops the loop and returns that
        /// message. Duplicates do not stop it, so a later duplicate's message replaces an earlier
        /// one. The table plus export-as name pairs are checked against a separate set.
        /// </summary>
        private string? ValidateViewColumns(List<ViewColumn> viewColumns)
        {
            string? error = null;
            int columnIndex = 0;
            HashSet<string> viewColumnsHashSet = [];
            HashSet<string> viewColumnsExportAsHashSet = [];
            foreach (var column in viewColumns)
            {
                columnIndex++;
                if (string.IsNullOrWhiteSpace(column.TableName) || column.TableName.Length > 50)
                {
                    error = localizer["Table name must be specified and can be no more than 50 characters. Column #: {0}", columnIndex].Value;
                    break;
                }
                if (string.IsNullOrWhiteSpace(column.ColumnName) || column.ColumnName.Length > 50)
                {
                    error = localizer["Column name must be specified and can be no more than 50 characters. Column #: {0}", columnIndex].Value;
                    break;
                }

                var key = column.TableName + "_" + column.ColumnName;
                // Keys join the table and column names with an underscore, so the same pair
                // appearing twice in the list is reported as a duplicate.
                if (viewColumnsHashSet.Contains(key))
                {
                    error = localizer["Duplicate {0}, {1} combination", column.TableName, column.ColumnName].Value;
                }
                else
                {
                    viewColumnsHashSet.Add(key);
                }

                // Only columns with an export name take part in this check. Two columns may share
                // a column name check-free here as long as their export names differ.
                if (!string.IsNullOrWhiteSpace(column.ExportAsColumnName))
                {
                    key = column.TableName + "_" + column.ExportAsColumnName;
                    if (viewColumnsExportAsHashSet.Contains(key))
                    {
                        error = localizer["Duplicate {0}, {1} combination", column.TableName, column.ExportAsColumnName].Value;
                    }
                    else
                    {
                        viewColumnsExportAsHashSet.Add(key);
                    }
                }
            }

            return error;
        }

        /// <summary>
        /// Name errors are checked first and returned without looking at the columns. Otherwise the
        /// result is the column check's message, or null when everything passes.
        /// </summary>
        private async Task<string?> ValidateAsync(string customerId, ViewRequest request, View? existingModel = null)
        {
            string? errorMessage = null;
            if (existingModel == null)
            {
                if (string.IsNullOrWhiteSpace(request.ViewName) || request.ViewName.Length > 50)
                    errorMessage = localizer["view name must be specified and must be no more than 50 characters"];
                // This lookup runs even after a length error. If a view with that name exists, the
                // "existing name" message replaces the length message.
                var model = await db.GetViewDetailsAsync(customerId, request.ViewType, request.ViewName).ConfigureAwait(false);
                if (model != null)
                    errorMessage = localizer["view name is an existing name, please use a different name"];
            }
            else
            {
                // On update, an empty name means keep the current one, and an unchanged name skips
                // the lookup, so only an actual rename can clash.
                if (!string.IsNullOrWhiteSpace(request.ViewName) && request.ViewName != existingModel.ViewName)
                {
                    var model = await db.GetViewDetailsAsync(customerId, request.ViewType, request.ViewName).ConfigureAwait(false);
                    if (model != null)
                        errorMessage = localizer["view name is an existing name, please use a different name"];
                }
            }

            if (!string.IsNullOrWhiteSpace(errorMessage))
                return errorMessage;

            return ValidateViewColumns(request.Columns);
        }

        /// <summary>
        /// Validates request columns by document type and property name with the same rules as the
        /// stored-column check: the first missing or over-50-character value stops the loop, and
        /// the last duplicate found supplies the message.
        /// </summary>
        private string? ValidateViewColumns(List<ViewColumnRequest> viewColumns)
        {
            string? error = null;
            int columnIndex = 0;
            HashSet<string> viewColumnsHashSet = [];
            foreach (var column in viewColumns)
            {
                columnIndex++;
                if (string.IsNullOrWhiteSpace(column.DocumentType) || column.DocumentType.Length > 50)
                {
                    error = localizer["Document Type must be specified and can be no more than 50 characters. Column #: {0}", columnIndex].Value;
                    break;
                }
                if (string.IsNullOrWhiteSpace(column.PropertyName) || column.PropertyName.Length > 50)
                {
                    error = localizer["Property name must be specified and can be no more than 50 characters. Column #: {0}", columnIndex].Value;
                    break;
                }

                var key = column.DocumentType + "_" + column.PropertyName;
                if (viewColumnsHashSet.Contains(key))
                {
                    error = localizer["Duplicate {0}, {1} combination", column.DocumentType, column.PropertyName].Value;
                }
                else
                {
                    viewColumnsHashSet.Add(key);
                }
            }

            return error;
        }

        private View CreateModelFromRequest(ViewRequest request)
        {
            var model = new View();
            UpdateModelFromRequest(model, request);
            return model;
        }

        private static void UpdateModelFromRequest(View model, ViewRequest request)
        {
            // Stores the enum member's name as text; for example `ViewTypeEnum.ListingView`
            // becomes "ListingView".
            model.ViewType = $"{request.ViewType}";
            if (!string.IsNullOrWhiteSpace(request.ViewName))
                model.ViewName = request.ViewName;
            model.NumOfFrozenColumns = request.NumOfFrozenColumns;
            // Existing columns are discarded and rebuilt from the request. Display indices start
            // at 1 in request order, so columns [A, B] get 1 and 2, and no export name is set.
            model.Columns.Clear();
            int index = 0;
            foreach (var column in request.Columns)
            {
                index++;
                var viewColumn = new ViewColumn()
                {
                    TableName = column.DocumentType,
                    ColumnName = column.PropertyName,
                    DisplayIndex = index
                };
                model.Columns.Add(viewColumn);
            }
        }

        public async Task<ViewTypeResponse> GetAllAvailableViewTypes(string customerId)
        {
            // The list is built synchronously and wrapped in a completed task. Each available view
            // type is converted to its enum member name.
            return await Task.FromResult(new ViewTypeResponse() { AvailableViewTypes = UtilsType.GetAvailableViewTypes().ConvertAll(v => $"{v}") });
        }
    }
}
