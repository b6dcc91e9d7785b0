/*
 * Serves folder and invoice-template requests for one customer, with all storage going through db.
 * Folder reads build nested trees from flat stored rows, and folder writes check the title, the
 * parent, the folder type and any rule conditions before the single save at the end.
 * Rule-condition field names are checked against property lists from lm or sm, and each condition
 * takes its DataType from the matching property. Folder counts are read from storage together with
 * a last-updated setting, while a new count is only queued as a message. Invoice-template writes
 * check the employee's permission first, then the title and HTML, then save.
 */
using Microsoft.Extensions.Localization;
using System.Text.Json;
using WLWebApp.Resources;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.Core;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Exceptions;
using DordaNix.Library.Types;

namespace DordaNix.Library.Api.SharedServices {
	public partial class WLSharedApiServices : IWLSharedApiServices {

		/// <summary>
		/// Builds the products view from one system folder tree plus the customer's user folders,
		/// nested by parent and split at top level into user-managed and rule-based lists. No count
		/// map is passed, so every Count that is set comes out as "...".
		/// </summary>
		private async Task<FoldersViewResponse> BuildFoldersForShopifyProductsAsync(string customerId) {
			FoldersViewResponse response = new FoldersViewResponse();

			Folder systemFolderForShopifyProducts = db.BuildListOfSystemFoldersForShopifyProducts();
			response.SystemFolders.Add(CreateSystemFolderDataFromFolder(systemFolderForShopifyProducts));

			List<Folder> userFolders = await db.GetAllUserFoldersAsync(customerId, ViewTypeEnum.ShopifyProductsView);

			// Dictionary.Add throws on a repeated FolderId, so the loaded list must hold each id
			// once.
			Dictionary<long, Folder> mapOfUserFolderById = new Dictionary<long, Folder>();
			foreach (Folder folder in userFolders) {
				mapOfUserFolderById.Add(folder.FolderId, folder);
			}

			List<Folder> foldersToRemoveFromList = new List<Folder>();
			// The parent in the map is the same object as the one in the list, so one pass nests
			// any depth in any order. Example: A(1), B(2, parent 1) and C(3, parent 2) put B into
			// A.SubFolders and C into B.SubFolders, and only A stays in the list.
			foreach (Folder folder in userFolders) {
				if (folder.ParentFolderId != null) {
					if (mapOfUserFolderById.TryGetValue(folder.ParentFolderId.Value, out Folder? parentFolder)) {
						parentFolder.SubFolders.Add(folder);
						foldersToRemoveFromList.Add(folder);
					}
					else {
						// The parent is not among this customer's folders for this view, so the
						// folder is made top level and saved at once. Reading the view can
						// therefore change stored data.
						folder.ParentFolderId = null;
						await db.SaveFolder(customerId, folder).ConfigureAwait(false);
					}
				}
			}

			// Removal waits until after the loop because a List cannot be changed while it is
			// being enumerated.
			foreach (Folder folder in foldersToRemoveFromList) {
				userFolders.Remove(folder);
			}

			List<Folder> foldersToAddAsUserManaged = new List<Folder>();
			List<Folder> foldersToAddAsRuleBased = new List<Folder>();
			// Only the remaining top-level folders are sorted here. A child stays in its parent's
			// subtree and is converted by the parent's method, whatever its own IsRuleBased value.
			foreach (Folder folder in userFolders) {
				if (folder.IsRuleBased) {
					foldersToAddAsRuleBased.Add(folder);
				}
				else {
					foldersToAddAsUserManaged.Add(folder);
				}
			}

			foreach (Folder folder in foldersToAddAsUserManaged) {
				response.UserManagedFolders.Add(CreateUserManagedFolderDataFromFolder(folder));
			}

			foreach (Folder folder in foldersToAddAsRuleBased) {
				response.RuleBasedFolders.Add(CreateRuleBasedFolderDataFromFolder(folder));
			}

			return response;
		}

		/// <summary>
		/// Copies a folder and its whole subtree into view data. Count is "..." when no map is
		/// given, "???" when a map is given but the key is missing, and the stored number
		/// otherwise. Example: FolderId 12 with IsSystem true gives the key "all_all_12_true",
		/// because bool.ToString yields "True" and the key is lowercased.
		/// </summary>
		private SystemFolderData CreateSystemFolderDataFromFolder(Folder folder, Dictionary<string, long>? mapOfFolderCountById = null) {
			string key = $"All_All_{folder.FolderId}_{folder.IsSystem}".ToLowerInvariant();
			SystemFolderData folderData = new SystemFolderData() {
				FolderId = folder.FolderId,
				Title = folder.Title,
				FolderType = folder.FolderType,
				ParentFolderId = folder.ParentFolderId,
				FolderGroup = folder.FolderGroup,
				HideFolderIfCountIsZero = folder.HideFolderIfCountIsZero,
				Count = (mapOfFolderCountById != null) ? (mapOfFolderCountById.TryGetValue(key, out long c) ? c.ToString() : "???") : "..."
			};
			foreach (Folder folderChild in folder.SubFolders) {
				folderData.SubFolders.Add(CreateSystemFolderDataFromFolder(folderChild, mapOfFolderCountById));
			}

			return folderData;
		}

		/// <summary>
		/// Same shape and count rules as the system version. A user folder with FolderId 5 looks up
		/// the key "all_all_5_false".
		/// </summary>
		public UserManagedFolderData CreateUserManagedFolderDataFromFolder(Folder folder, Dictionary<string, long>? mapOfFolderCountById = null) {
			string key = $"All_All_{folder.FolderId}_{folder.IsSystem}".ToLowerInvariant();
			UserManagedFolderData folderData = new UserManagedFolderData() {
				FolderId = folder.FolderId,
				Title = folder.Title,
				FolderType = folder.FolderType,
				ParentFolderId = folder.ParentFolderId,
				FolderGroup = folder.FolderGroup,
				HideFolderIfCountIsZero = folder.HideFolderIfCountIsZero,
				Count = (mapOfFolderCountById != null) ? (mapOfFolderCountById.TryGetValue(key, out long c) ? c.ToString() : "???") : "..."
			};
			foreach (Folder folderChild in folder.SubFolders) {
				folderData.SubFolders.Add(CreateUserManagedFolderDataFromFolder(folderChild, mapOfFolderCountById));
			}
			
			return folderData;
		}

		/// <summary>
		/// Rule-based view data carries no Count. Conditions go into a new list, but the
		/// RuleCondition objects in it are the folder's own.
		/// </summary>
		private static RuleBasedFolderData CreateRuleBasedFolderDataFromFolder(Folder folder) {
			RuleBasedFolderData folderData = new RuleBasedFolderData() {
				FolderId = folder.FolderId,
				Title = folder.Title,
				FolderType = folder.FolderType,
				ParentFolderId = folder.ParentFolderId,
				FolderGroup = folder.FolderGroup,
				AllRuleConditionsMustBeTrue = folder.AllRuleConditionsMustBeTrue,
				HideFolderIfCountIsZero = folder.HideFolderIfCountIsZero
			};
			if (folder.RuleConditions != null) {
				folderData.Conditions = new List<RuleCondition>(folder.RuleConditions);
			}
			foreach (Folder folderChild in folder.SubFolders) {
				folderData.SubFolders.Add(CreateRuleBasedFolderDataFromFolder(folderChild));
			}

			return folderData;
		}

		/// <summary>
		/// The folder type comes from the view type for a rule-based folder and from the customer's
		/// preferences for a user-managed one. Every check below runs before the single save, so a
		/// rejected request stores nothing.
		/// </summary>
		public async Task<Folder> CreateFolderAsync(string customerId, string employeeCustomerId, AddFolderRequest request) {
			if (request == null) {
				throw new InvalidInputDataException(localizer["Null request"]);
			}

			if (string.IsNullOrWhiteSpace(request.Title)) {
				throw new InvalidInputDataException(localizer["Folder title must be specified"]);
			}

			FolderTypeEnum folderType;
			if (request.IsRuleBased) {
				folderType = db.GetFolderTypeFromViewType(request.ViewType);
			}
			else {
				folderType = await db.GetFolderTypeFromPreferencesAsync(customerId, request.ViewType).ConfigureAwait(false);
			}

			// The parent must be one of this customer's folders, and its stored FolderType string
			// must equal folderType.ToString().
			if (request.ParentFolderId.HasValue) {
				Folder? parentFolder = await db.GetUserFolderByIdAsync(customerId, request.ParentFolderId.Value).ConfigureAwait(false);
				if (parentFolder == null) {
					throw new InvalidInputDataException(localizer["Parent Folder Id {0} is invalid", request.ParentFolderId.Value]);
				}

				if (parentFolder.FolderType != folderType.ToString()) {
					throw new InvalidInputDataException(localizer["Folder type {0} must be same as that of its parent folder type {1}", folderType, parentFolder.FolderType]);
				}
			}

			if (request.IsRuleBased) {
				if ((request.RuleConditions == null) || (request.RuleConditions.Length == 0)) {
					throw new InvalidInputDataException(localizer["For rule based folder, at least one rule condition must be specified"]);
				}

				// ListingView uses the listing properties with the template flag false,
				// ListingTemplateView uses them with the flag true, and every other view type uses
				// the transaction properties.
				List<ColumnProperty> listOfPropertiesAllowedInRuleConditions;
				if (request.ViewType == ViewTypeEnum.ListingView) {
					listOfPropertiesAllowedInRuleConditions = await lm.GetListOfAvailablePropertiesAsync(customerId, false, false, IsDesktop).ConfigureAwait(false);
				}
				else if (request.ViewType == ViewTypeEnum.ListingTemplateView) {
					listOfPropertiesAllowedInRuleConditions = await lm.GetListOfAvailablePropertiesAsync(customerId, false, true, IsDesktop).ConfigureAwait(false);
				}
				else {
					listOfPropertiesAllowedInRuleConditions = await sm.GetListOfAvailablePropertiesForTransactionViewAsync(customerId, false).ConfigureAwait(false);
				}

				// Add throws if two properties share a PropertyName. Lookups use the default
				// ordinal comparer, so FieldName must match exactly, including case.
				Dictionary<string, ColumnProperty> availablePropertyLookupMap = new Dictionary<string, ColumnProperty>();
				foreach (ColumnProperty prop in listOfPropertiesAllowedInRuleConditions) {
					availablePropertyLookupMap.Add(prop.PropertyName, prop);
				}

				foreach (RuleCondition condition in request.RuleConditions) {
					if (!availablePropertyLookupMap.ContainsKey(condition.FieldName)) {
						throw new InvalidInputDataException(localizer["Rule condition {0} is invalid", condition.FieldName]);
					}

					// Any DataType sent by the client is overwritten. The request's condition
					// objects are changed in place, and these same objects are stored in the
					// model.
					condition.DataType = availablePropertyLookupMap[condition.FieldName].DataType;

					// IsNull and IsNotNull clear both values, Between needs both values, and any
					// other operator needs a starting value while its ending value is kept as
					// sent.
					if ((condition.Operator == OperationEnum.IsNull) || (condition.Operator == OperationEnum.IsNotNull)) {
						condition.StartingFieldValue = null;
						condition.EndingFieldValue = null;
					}
					else if (condition.Operator == OperationEnum.Between) {
						if ((condition.StartingFieldValue == null) || (condition.EndingFieldValue == null)) {
							throw new InvalidInputDataException(localizer["When using operator 'Between', you must specify both starting and ending field values. Rule condition {0} ", condition.FieldName]);
						}
					}
					else {
						if (condition.StartingFieldValue == null) {
							throw new InvalidInputDataException(localizer["You must specify starting field value. Rule condition {0} ", condition.FieldName]);
						}
					}
				}
			}
			else {
				// An empty array passes this check, and it is stored as null below.
				if ((request.RuleConditions != null) && (request.RuleConditions.Length != 0)) {
					throw new InvalidInputDataException(localizer["For user managed folder, rule condition(s) must not be specified"]);
				}
			}

			// RuleConditions is kept only for rule-based folders, and DateCreated is taken in UTC.
			Folder model = new Folder() {
				Title = request.Title,
				FolderType = $"{folderType}",
				ParentFolderId = request.ParentFolderId,
				IsSystem = false,
				IsRuleBased = request.IsRuleBased,
				DateCreated = DateTime.UtcNow,
				AllRuleConditionsMustBeTrue = request.AllRuleConditionsMustBeTrue,
				RuleConditions = (request.IsRuleBased ? request.RuleConditions : null)
			};

			await db.SaveFolder(customerId, model);
			return model;
		}

		/// <summary>
		/// Applies a partial update. A blank title keeps the current one, and MakeTopLevel takes
		/// precedence over ParentFolderId. IsRuleBased and FolderType are never changed here.
		/// </summary>
		public async Task<Folder> UpdateFolderAsync(string customerId, string employeeCustomerId, long folderId, EditFolderRequest request) {
			if (folderId <= 0) {
				throw new InvalidInputDataException(localizer["Folder Id must be specified"]);
			}

			if (request == null) {
				throw new InvalidInputDataException(localizer["Null request"]);
			}

			Folder? model = await db.GetUserFolderByIdAsync(customerId, folderId).ConfigureAwait(false);
			if (model == null) {
				throw new InvalidInputDataException(localizer["Invalid Folder Id specified"]);
			}

			if (!string.IsNullOrWhiteSpace(request.Title)) {
				model.Title = request.Title;
			}

			if (request.MakeTopLevel) {
				model.ParentFolderId = null;
			}
			else {
				if (request.ParentFolderId.HasValue) {
					Folder? parentFolder = await db.GetUserFolderByIdAsync(customerId, request.ParentFolderId.Value).ConfigureAwait(false);
					if (parentFolder == null) {
						throw new InvalidInputDataException(localizer["Parent Folder Id {0} is invalid", request.ParentFolderId.Value]);
					}

					if (parentFolder.FolderType != model.FolderType) {
						throw new InvalidInputDataException(localizer["Folder type {0} must be same as that of its parent folder type {1}", model.FolderType, parentFolder.FolderType]);
					}

					// The new parent must not be the folder itself or one of its descendants.
					HashSet<long> visitedFolderIds = new HashSet<long>();
					// Walks up from the new parent through the stored ParentFolderId values, and
					// stops when a lookup returns null or an id repeats. Example: moving folder 5
					// under 9, where 9's parent is 7 and 7's parent is 5, visits 9, then 7, then
					// 5, which equals folderId, so the move is rejected.
					Folder? ancestor = parentFolder;
					while (ancestor != null && visitedFolderIds.Add(ancestor.FolderId)) {
						if (ancestor.FolderId == folderId) {
							throw new InvalidInputDataException(localizer["Parent Folder Id {0} is invalid", request.ParentFolderId.Value]);
						}

						ancestor = ancestor.ParentFolderId.HasValue ? await db.GetUserFolderByIdAsync(customerId, ancestor.ParentFolderId.Value).ConfigureAwait(false) : null;
					}

					// Reached only when ParentFolderId has a value, so a request with neither
					// MakeTopLevel nor a parent leaves the folder where it is.
					model.ParentFolderId = request.ParentFolderId;
				}
			}

			if (model.IsRuleBased) {
				// Only a true value is copied, so a false in the request leaves the stored flag as
				// it is.
				if (request.AllRuleConditionsMustBeTrue) {
					model.AllRuleConditionsMustBeTrue = request.AllRuleConditionsMustBeTrue;
				}

				// Null or empty conditions leave the stored conditions unchanged.
				if ((request.RuleConditions != null) && (request.RuleConditions.Length != 0)) {
					List<ColumnProperty> listOfPropertiesAllowedInRuleConditions;
					// The property list is chosen from the stored folder type. Sales folders use
					// transaction properties, listing-template folders use the listing properties
					// with the template flag true, and every other type uses the listing properties
					// with the template flag false.
					if (model.FolderType == FolderTypeEnum.Sales.ToString()) {
						listOfPropertiesAllowedInRuleConditions = await sm.GetListOfAvailablePropertiesForTransactionViewAsync(customerId, false).ConfigureAwait(false);
					}
					else if (model.FolderType == FolderTypeEnum.ListingTemplates.ToString()) {
						listOfPropertiesAllowedInRuleConditions = await lm.GetListOfAvailablePropertiesAsync(customerId, false, true, IsDesktop).ConfigureAwait(false);
					}
					else {
						listOfPropertiesAllowedInRuleConditions = await lm.GetListOfAvailablePropertiesAsync(customerId, false, false, IsDesktop).ConfigureAwait(false);
					}

					// The lookup and the checks below follow the same rules as in
					// CreateFolderAsync, and the request's conditions are changed in place before
					// they replace the stored ones.
					Dictionary<string, ColumnProperty> availablePropertyLookupMap = new Dictionary<string, ColumnProperty>();
					foreach (ColumnProperty prop in listOfPropertiesAllowedInRuleConditions) {
						availablePropertyLookupMap.Add(prop.PropertyName, prop);
					}

					foreach (RuleCondition condition in request.RuleConditions) {
						if (!availablePropertyLookupMap.ContainsKey(condition.FieldName)) {
							throw new InvalidInputDataException(localizer["Rule condition {0} is invalid", condition.FieldName]);
						}

						condition.DataType = availablePropertyLookupMap[condition.FieldName].DataType;

						if ((condition.Operator == OperationEnum.IsNull) || (condition.Operator == OperationEnum.IsNotNull)) {
							condition.StartingFieldValue = null;
							condition.EndingFieldValue = null;
						}
						else if (condition.Operator == OperationEnum.Between) {
							if ((condition.StartingFieldValue == null) || (condition.EndingFieldValue == null)) {
								throw new InvalidInputDataException(localizer["When using operator 'Between', you must specify both starting and ending field values. Rule condition {0} ", condition.FieldName]);
							}
						}
						else {
							if (condition.StartingFieldValue == null) {
								throw new InvalidInputDataException(localizer["You must specify starting field value. Rule condition {0} ", condition.FieldName]);
							}
						}
					}

					model.RuleConditions = request.RuleConditions;
				}
			}
			else {
				if ((request.RuleConditions != null) && (request.RuleConditions.Length != 0)) {
					throw new InvalidInputDataException(localizer["For user managed folder, rule condition(s) must not be specified"]);
				}

				// A user-managed folder has its conditions set to null on every update.
				model.RuleConditions = null;
			}

			await db.SaveFolder(customerId, model);
			return model;
		}

		public async Task<Folder?> GetUserFolderByIdAsync(string customerId, long folderId) {
			return await db.GetUserFolderByIdAsync(customerId, folderId).ConfigureAwait(false);
		}

		/// <summary>
		/// Deletes the folder and all its descendants breadth first, with index 0 of
		/// folderIdsToDelete as the front of the queue. Example: folder 1 with children 2 and 3,
		/// where 2 has child 4, is processed in the order 1, 2, 3, 4.
		/// </summary>
		public async Task DeleteFolderAsync(string customerId, string employeeCustomerId, long folderId) {
			if (folderId <= 0) {
				throw new InvalidInputDataException(localizer["Folder Id must be specified"]);
			}

			Folder? folder = await db.GetUserFolderByIdAsync(customerId, folderId).ConfigureAwait(false);
			if (folder == null) {
				throw new InvalidInputDataException(localizer["Invalid Folder Id specified"]);
			}

			Dictionary<long, Folder> foldersToDelete = new Dictionary<long, Folder> {
				{ folderId, folder }
			};

			List<long> folderIdsToDelete = new List<long>(1) {
				folderId
			};

			List<Task> deleteTasks = new List<Task>();

			while (folderIdsToDelete.Count > 0) {
				long currentFolderId = folderIdsToDelete[0];
				// The delete tasks are started without waiting, so they run while the child
				// lookups below are awaited one level at a time.
				deleteTasks.Add(db.DeleteFolder(customerId, foldersToDelete[currentFolderId]));
				deleteTasks.Add(db.DeleteAllFolderContents(customerId, currentFolderId));

				List<Folder>? children = await db.GetAllChildrenFolders(customerId, currentFolderId).ConfigureAwait(false);
				if (children != null) {
					foreach (Folder f in children) {
						// Add throws if a folder id is reached a second time, for example through
						// a stored chain that loops back.
						foldersToDelete.Add(f.FolderId, f);
						folderIdsToDelete.Add(f.FolderId);
					}
				}

				folderIdsToDelete.RemoveAt(0);
			}

			// Waits for every started delete and rethrows if any of them failed.
			await Task.WhenAll(deleteTasks).ConfigureAwait(false);
		}

		/// <summary>
		/// Returns stored counts keyed by folder id for one folder type. Listings, ListingTemplates
		/// and Sales each read their own last-updated setting, and any other type returns no
		/// timestamp.
		/// </summary>
		public async Task<GetFolderCountsResponse> GetFolderCountsAsync(string customerId, GetFolderCountsRequest request) {
			Dictionary<long, long> mapOfCountsBySystemFolderId = new Dictionary<long, long>();
			Dictionary<long, long> mapOfCountsByUserFolderId = new Dictionary<long, long>();

			(mapOfCountsBySystemFolderId, mapOfCountsByUserFolderId) = await db.GetFolderCountForSpecifiedFolderTypeAsync(customerId, request.FolderType, request.Site, request.eBayUserId).ConfigureAwait(false);

			Setting? setting = null;
			if (request.FolderType == FolderTypeEnum.Listings) {
				setting = await db.GetSettingByNameAsync(customerId, SettingNameEnum.ListingFolderCountsLastUpdatedOn.ToString()).ConfigureAwait(false);
			}
			else if (request.FolderType == FolderTypeEnum.ListingTemplates) {
				setting = await db.GetSettingByNameAsync(customerId, SettingNameEnum.ListingTemplateFolderCountsLastUpdatedOn.ToString()).ConfigureAwait(false);
			}
			else if (request.FolderType == FolderTypeEnum.Sales) {
				setting = await db.GetSettingByNameAsync(customerId, SettingNameEnum.SalesFolderCountsLastUpdatedOn.ToString()).ConfigureAwait(false);
			}

			var response = new GetFolderCountsResponse() {
				SystemFolderCountsByFolderId = mapOfCountsBySystemFolderId,
				UserFolderCountsByFolderId = mapOfCountsByUserFolderId
			};

			if (setting != null) {
				// DateTime.Parse uses the current culture and throws FormatException on a value it
				// cannot read.
				response.CountsLastUpdatedOn = DateTime.Parse(setting.SettingValue);
			}

			return response;
		}

		/// <summary>
		/// Queues a count job rather than computing it. The message carries the customer's runtime
		/// environment and the folder type, is marked as user-initiated and saved in db, and skips
		/// the subscription check.
		/// </summary>
		public async Task ComputeFolderCountsAsync(string customerId, ComputeFolderCountsRequest request, string activityLogId) {
			RunTimeEnvironmentEnum environment = UtilsType.DetermineRunTimeEnvironmentForCustomer(customerId);

			QueueMessage message = new QueueMessage(customerId, environment.ToString(), MessageTypeEnum.ComputeFolderCountsForCustomer) {
				ActivityLogId = activityLogId,
				CheckForValidSubscription = false,
				IsSavedInDb = true,
				IsUserInitiated = true,
				ComputeCountsForFolderType = request.FolderType
			};

			await db.SaveAndSendMessage(message).ConfigureAwait(false);
		}

		public async Task DeliverMessageToAllCustomers(string senderCustomerId, InboxMessage inboxMessage) {
			if (string.IsNullOrWhiteSpace(senderCustomerId)) {
				// A blank sender raises ArgumentException with localized text. inboxMessage is
				// passed on without a check here.
				throw new ArgumentException(localizer["{0} must be specified", nameof(senderCustomerId)]);
			}

			await db.DeliverInboxMessageToAllActiveCustomers(senderCustomerId, inboxMessage);
		}

		public async Task<List<InvoiceTemplate>> GetUserInvoiceTemplatesAsync(string customerId) {
			return await db.GetAllUserInvoiceTemplatesAsync(customerId).ConfigureAwait(false);
		}

		/// <summary>
		/// A null result from db becomes a NotFoundException.
		/// </summary>
		public async Task<InvoiceTemplate> GetUserInvoiceTemplateByIdAsync(string customerId, long id) {
			return await db.GetUserInvoiceTemplateByIdAsync(customerId, id).ConfigureAwait(false) ??
					throw new NotFoundException(localizer["NotFound", id]);
		}

		/// <summary>
		/// Runs the permission check, then validation, then the save. A non-empty message from
		/// CheckPermissionAsync or ValidateAsync becomes the matching exception, and a false from
		/// the save becomes SaveToDbException.
		/// </summary>
		public async Task<InvoiceTemplate> CreateUserInvoiceTemplateAsync(string customerId, string employeeCustomerId, InvoiceTemplateRequest request) {
			string errorMessage = await CheckPermissionAsync(employeeCustomerId, Permission.ManageInvoiceTemplates);
			if (!string.IsNullOrWhiteSpace(errorMessage)) {
				throw new InsufficientPermissionException(errorMessage);
			}

			errorMessage = await ValidateAsync(customerId, request, false);
			if (!string.IsNullOrWhiteSpace(errorMessage)) {
				throw new InvalidInputDataException(errorMessage);
			}

			InvoiceTemplate model = CreateModelFromRequest(request, customerId);

			if (!await db.SaveInvoiceTemplateAsync(customerId, model)) {
				throw new SaveToDbException(localizer["ErrorUpdating", "invoice template", model.TemplateId].Value);
			}

			return model;
		}

		/// <summary>
		/// Permission is checked before the lookup, so a caller without permission gets the
		/// permission error even for an id that does not exist. The existing template is passed to
		/// ValidateAsync so that its own title does not count as a conflict.
		/// </summary>
		public async Task<InvoiceTemplate> UpdateUserInvoiceTemplateAsync(string customerId, string employeeCustomerId, long id, InvoiceTemplateRequest request) {
			string errorMessage = await CheckPermissionAsync(employeeCustomerId, Permission.ManageInvoiceTemplates);
			if (!string.IsNullOrWhiteSpace(errorMessage)) {
				throw new InsufficientPermissionException(errorMessage);
			}

			InvoiceTemplate model = await db.GetUserInvoiceTemplateByIdAsync(customerId, id).ConfigureAwait(false) ??
					throw new NotFoundException(localizer["NotFound", id]);

			errorMessage = await ValidateAsync(customerId, request, true, model);
			if (!string.IsNullOrWhiteSpace(errorMessage)) {
				throw new InvalidInputDataException(errorMessage);
			}

			UpdateModelFromRequest(model, request);

			if (!await db.SaveInvoiceTemplateAsync(customerId, model)) {
				throw new SaveToDbException(localizer["ErrorUpdating", "invoice template", model.TemplateId].Value);
			}

			return model;
		}

		/// <summary>
		/// Returns the template that was removed, after the same permission check as create and
		/// update.
		/// </summary>
		public async Task<InvoiceTemplate> DeleteUserInvoiceTemplateAsync(string customerId, string employeeCustomerId, long id) {
			string errorMessage = await CheckPermissionAsync(employeeCustomerId, Permission.ManageInvoiceTemplates);
			if (!string.IsNullOrWhiteSpace(errorMessage)) {
				throw new InsufficientPermissionException(errorMessage);
			}

			InvoiceTemplate model = await db.GetUserInvoiceTemplateByIdAsync(customerId, id).ConfigureAwait(false) ??
					throw new NotFoundException(localizer["NotFound", id]);

			if (!await db.DeleteUserInvoiceTemplateAsync(customerId, model).ConfigureAwait(false)) {
				throw new SaveToDbException(localizer["ErrorDeleting", "description template", model.TemplateId].Value);
			}

			return model;
		}

		/// <summary>
		/// Returns the first failing message, or null when all checks pass. forUpdate requires
		/// existingInvoiceTemplate to be non-null, because it is dereferenced whenever a template
		/// with the same title exists.
		/// </summary>
		private async Task<string?> ValidateAsync(string customerId, InvoiceTemplateRequest request, bool forUpdate, InvoiceTemplate? existingInvoiceTemplate = null) {
			// An empty, whitespace-only or over-100-character title fails. Exactly 100 characters
			// passes.
			if (string.IsNullOrWhiteSpace(request.Title) || (request.Title.Length > 100)) {
				return localizer["Title must be specified and must be no more than 100 characters"];
			}

			List<InvoiceTemplate> allExistingInvoiceTemplatesWithTheSameTitle = await db.GetInvoiceTemplateByTitleAsync(customerId, request.Title).ConfigureAwait(false);
			bool titleIsUsedByAnotherInvoiceTemplate = false;

			// On update, only a match with a different TemplateId is a conflict. Example: updating
			// template 8 titled "Basic" passes if the only match is 8, and fails if the matches
			// are 8 and 11. On create, any match is a conflict.
			if (forUpdate) {
				foreach (InvoiceTemplate existingTemplate in allExistingInvoiceTemplatesWithTheSameTitle) {
					if (existingTemplate.TemplateId != existingInvoiceTemplate!.TemplateId) {
						titleIsUsedByAnotherInvoiceTemplate = true;
						break;
					}
				}
			}
			else if (allExistingInvoiceTemplatesWithTheSameTitle.Count > 0) {
				titleIsUsedByAnotherInvoiceTemplate = true;
			}

			if (titleIsUsedByAnotherInvoiceTemplate) {
				return localizer["Description template title '{0}' is already in use. Please use a different name", request.Title];
			}

			// The HTML check runs after the title lookup, so a request with a free title but blank
			// HTML still makes one database call.
			if (string.IsNullOrWhiteSpace(request.HTMLContent)) {
				return localizer["HTML must be specified"];
			}

			return null;
		}

		/// <summary>
		/// The new model gets only Title and HTMLContent from the request, and every other field
		/// keeps its default value.
		/// </summary>
		private InvoiceTemplate CreateModelFromRequest(InvoiceTemplateRequest request, string customerId) {
			InvoiceTemplate model = new InvoiceTemplate();
			UpdateModelFromRequest(model, request);

			return model;
		}

		/// <summary>
		/// Only these two fields are copied, so an update keeps every other field of the stored
		/// template.
		/// </summary>
		private static void UpdateModelFromRequest(InvoiceTemplate model, InvoiceTemplateRequest request) {
			model.Title = request.Title;
			model.HTMLContent = request.HTMLContent;
		}
	}
}
