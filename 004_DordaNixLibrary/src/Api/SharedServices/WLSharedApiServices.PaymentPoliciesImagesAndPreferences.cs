/*
 * Provides the shared service operations for eBay payment policies, uploaded images,
 * business-policy refresh and opt-in, and customer preferences. The create, update and delete
 * flows share one pattern: an optional employee permission check, then input validation, then a
 * lookup of the eBay seller account in `db`, then a call through `api`, then a fresh pull of all
 * payment policies. The result is read back from `db`. Images are written to a per-customer Azure
 * blob container under a folder named for the current UTC year and month, and are deleted again by
 * parsing the blob name out of the URL. Preferences are read from `db`, or a new `Preferences`
 * object is used when none is stored; updates are checked against fixed character limits before
 * they are saved.
 */
using Azure.Storage.Blobs.Models;
using ClosedXML.Excel;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using System.Web;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.Core;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.eBayApi;
using DordaNix.Library.eBayApi.AccountApi;
using DordaNix.Library.eBayApi.SellerProfilesManagementService;
using DordaNix.Library.Exceptions;
using DordaNix.Library.Models;
using DordaNix.Library.Types;
using Amount = DordaNix.Library.eBayApi.SellerProfilesManagementService.Amount;

namespace DordaNix.Library.Api.SharedServices
{
    public partial class WLSharedApiServices : IWLSharedApiServices
    {
        /// <summary>
        /// Reads the stored policies for one account and site. When includeCounts is true, each
        /// model's CountofListings is filled by a separate database query, so N policies cost N+1
        /// round trips. When it is false, CountofListings is left as the database returned it.
        /// </summary>
        public async Task<List<WLPaymentPolicy>> GetAllPaymentPoliciesForeBayUserIdAndSiteIdAsync(string customerId, 
            string eBayUserId, string siteId, bool includeCounts)
        {
            // Policies for eBay Motors are looked up under the US site, so a siteId of eBayMotors
            // is rewritten to US before the query. Every other value passes through unchanged.
            if (siteId == $"{SiteCodeType.eBayMotors}")
            {
                siteId = $"{SiteCodeType.US}";
            }
            var models = await db.GetAllWLPaymentPoliciesForeBayUserIdAndSiteId(customerId, eBayUserId, siteId)
                .ConfigureAwait(false);
            if (includeCounts)
            {
                foreach(var model in models)
                {
                    model.CountofListings = await db.GetCountOfActiveListingsForPaymentProfileId(customerId, model.PolicyId);
                }
            }

            return models;
        }

        /// <summary>
        /// Applies the same eBayMotors-to-US mapping as above, then returns the database result
        /// directly, with no not-found check in this method.
        /// </summary>
        public async Task<WLPaymentPolicy> GetPaymentPolicyByPolicyId(string customerId, string eBayUserId, string siteId,
            string policyId)
        {
            if (siteId == $"{SiteCodeType.eBayMotors}")
            {
                siteId = $"{SiteCodeType.US}";
            }
            return await db.GetWLPaymentPolicyById(customerId, eBayUserId, siteId, policyId).ConfigureAwait(false);
        }

        public async Task<WLPaymentPolicy> CreatePaymentPolicy(string customerId, string? employeeCustomerId, 
            RunTimeEnvironmentEnum runTimeEnvironment, WLPaymentPolicy request, ActivityLog? activityLog)
        {
            // A null or blank employeeCustomerId means no permission check runs. Otherwise, any
            // non-blank message from CheckPermissionAsync is treated as a denial and thrown.
            if (!string.IsNullOrWhiteSpace(employeeCustomerId))
            {
                var permErrMsg = await CheckPermissionAsync(employeeCustomerId, Permission.ManageBusinessProfiles)
                    .ConfigureAwait(false);
                if (!string.IsNullOrWhiteSpace(permErrMsg))
                {
                    throw new InsufficientPermissionException(permErrMsg);
                }
            }

            if (string.IsNullOrWhiteSpace(request.eBayUserId))
            {
                throw new InvalidInputDataException(localizer["eBay account must be specified"]);
            }

            if (string.IsNullOrWhiteSpace(request.SiteId))
            {
                throw new InvalidInputDataException(localizer["eBay site must be specified"]);
            }

            // The parsed siteCode is needed further down to derive the marketplace id, so
            // validation must succeed before the request is built.
            if (!Enum.TryParse<SiteCodeType>(request.SiteId, out var siteCode))
            {
                throw new InvalidInputDataException(localizer["Specified eBay site is not a valid site"]);
            }

            if (request.Policy == null)
            {
                throw new InvalidInputDataException(localizer["Policy data must be specified"]);
            }
            if (string.IsNullOrWhiteSpace(request.PolicyName))
            {
                throw new InvalidInputDataException(localizer["Policy name must be specified"]);
            }

            // The account must exist for this customer before eBay is called. An unknown
            // eBayUserId fails here with a localized message and no API traffic.
            var eBaySellerAccount = await db.GeteBaySellerAccountAsync(customerId, request.eBayUserId)
                .ConfigureAwait(false);
            if (eBaySellerAccount == null)
            {
                throw new InvalidInputDataException(localizer["Specified eBay account " + request.eBayUserId + " is invalid"]);
            }

            // On create, MarketplaceId is always overwritten from the site code, whatever the
            // caller sent. Update, by contrast, keeps a caller-supplied value.
            request.Policy.MarketplaceId = eBayAPIManagerType.GetMarketplaceIdFromSiteCode(siteCode).ToString();
            // Copies the policy fields into the eBay request, and sends a blank description as
            // null. AdditionalProperties must be non-null, because the Dictionary copy constructor
            // throws ArgumentNullException on null; the copy keeps the eBay request from holding
            // the caller's dictionary.
            PaymentPolicyRequest policyRequest = new PaymentPolicyRequest()
            {
                CategoryTypes = request.Policy.CategoryTypes,
                Deposit = request.Policy.Deposit,
                Description = string.IsNullOrWhiteSpace(request.Policy.Description) ? null : request.Policy.Description,
                FullPaymentDueIn = request.Policy.FullPaymentDueIn,
                ImmediatePay = request.Policy.ImmediatePay,
                MarketplaceId = request.Policy.MarketplaceId,
                Name = request.Policy.Name,
                PaymentInstructions = request.Policy.PaymentInstructions,
                PaymentMethods = request.Policy.PaymentMethods,
                AdditionalProperties = new Dictionary<string, object>(request.Policy.AdditionalProperties)
            };
            // Replaces the raw payment methods set above with the adjusted list, in which separate
            // card brands are merged into one CREDIT_CARD entry.
            policyRequest.PaymentMethods = AdjustPaymentMethods(request);

            var (errorMessages, response) = await api.CreatePaymentPolicy(customerId, request.eBayUserId, request.SiteId, $"{runTimeEnvironment}",
                policyRequest).ConfigureAwait(false);
            // A null response is checked before the URL is logged, because the URL is read from
            // the response itself.
            if (response == null)
            {
                throw new NullResposeFromeBay("There was no response from eBay");
            }

            // The URL is recorded before errors are checked, so a call that eBay rejected still
            // leaves its URL in the activity log.
            AddApiCallUrl(activityLog, response.ApiUrl);

            if (errorMessages != null && errorMessages.Count > 0)
            {
                throw new InvalidInputDataException(string.Join(",", errorMessages));
            }
            // The new id comes from eBay's response and is used for the database read-back. The
            // following call pulls all payment policies again; its second value is also passed to
            // AddApiCallUrl when it is not blank, and its errors abort the create.
            var policyId = response.ResponseData.PaymentPolicyId;
            (errorMessages, var xml) = await api.ExecuteGetAllPaymentPoliciesApi(customerId, request.eBayUserId,
                request.SiteId, $"{runTimeEnvironment}").ConfigureAwait(false);
            if (!string.IsNullOrWhiteSpace(xml))
            {
                AddApiCallUrl(activityLog, xml);
            }
            if (errorMessages != null && errorMessages.Count > 0)
            {
                throw new InvalidInputDataException(string.Join(",", errorMessages));
            }
            // IsSuccessful is set once both eBay calls succeed, before the database read-back. A
            // later SaveToDbException therefore leaves the flag set to true.
            if (activityLog != null)
            {
                activityLog.IsSuccessful = true;
            }

            // The read-back uses request.SiteId as given, without the eBayMotors-to-US mapping
            // that the getters apply. A null result is reported as a create failure.
            var dbPolicy = await db.GetWLPaymentPolicyById(customerId, request.eBayUserId, request.SiteId, policyId).ConfigureAwait(false);
            if (dbPolicy == null)
            {
                throw new SaveToDbException(localizer["ErrorCreating", "payment policy"]);
            }
            return dbPolicy;
        }

        /// <summary>
        /// Follows the create flow, with two differences. PolicyId is required, and that policy
        /// must already be stored. A null eBay response is not an error here; only errorMessages
        /// decides failure.
        /// </summary>
        public async Task<WLPaymentPolicy> UpdatePaymentPolicy(string customerId, string? employeeCustomerId, 
            RunTimeEnvironmentEnum runTimeEnvironment, WLPaymentPolicy request, ActivityLog? activityLog)
        {
            if (!string.IsNullOrWhiteSpace(employeeCustomerId))
            {
                var permErrMsg = await CheckPermissionAsync(employeeCustomerId, Permission.ManageBusinessProfiles)
                    .ConfigureAwait(false);
                if (!string.IsNullOrWhiteSpace(permErrMsg))
                {
                    throw new InsufficientPermissionException(permErrMsg);
                }
            }

            if (string.IsNullOrWhiteSpace(request.eBayUserId))
            {
                throw new InvalidInputDataException(localizer["eBay account must be specified"]);
            }

            if (string.IsNullOrWhiteSpace(request.SiteId))
            {
                throw new InvalidInputDataException(localizer["eBay site must be specified"]);
            }

            if (!Enum.TryParse<SiteCodeType>(request.SiteId, out var siteCode))
            {
                throw new InvalidInputDataException(localizer["Specified eBay site is not a valid site"]);
            }

            if (request.Policy == null)
            {
                throw new InvalidInputDataException(localizer["Policy data must be specified"]);
            }
            if (string.IsNullOrWhiteSpace(request.PolicyId))
            {
                throw new InvalidInputDataException(localizer["Policy Id must be specified"]);
            }
            if (string.IsNullOrWhiteSpace(request.PolicyName))
            {
                throw new InvalidInputDataException(localizer["Policy name must be specified"]);
            }

            var eBaySellerAccount = await db.GeteBaySellerAccountAsync(customerId, request.eBayUserId)
                .ConfigureAwait(false);
            if (eBaySellerAccount == null)
            {
                throw new InvalidInputDataException(localizer["Specified eBay account " + request.eBayUserId + " is invalid"]);
            }

            // The existence check runs against the stored copy before any eBay call. A policy
            // unknown to the database is therefore rejected even if eBay still has it.
            WLPaymentPolicy dbPolicy = await db.GetWLPaymentPolicyById(customerId, request.eBayUserId, request.SiteId, request.PolicyId).ConfigureAwait(false);
            if (dbPolicy == null)
            {
                throw new InvalidInputDataException(localizer["Specified policy does not exist"]);
            }

            // A caller-supplied marketplace id is kept. Only a blank one is filled from the site
            // code.
            if (string.IsNullOrWhiteSpace(request.Policy.MarketplaceId))
            {
                request.Policy.MarketplaceId = eBayAPIManagerType.GetMarketplaceIdFromSiteCode(siteCode).ToString();
            }

            PaymentPolicyRequest policyRequest = new PaymentPolicyRequest()
            {
                CategoryTypes = request.Policy.CategoryTypes,
                Deposit = request.Policy.Deposit,
                Description = string.IsNullOrWhiteSpace(request.Policy.Description) ? null :request.Policy.Description,
                FullPaymentDueIn = request.Policy.FullPaymentDueIn,
                ImmediatePay = request.Policy.ImmediatePay,
                MarketplaceId = request.Policy.MarketplaceId,
                Name = request.Policy.Name,
                PaymentInstructions = request.Policy.PaymentInstructions,
                AdditionalProperties = new Dictionary<string, object>(request.Policy.AdditionalProperties),
                PaymentMethods = AdjustPaymentMethods(request)
            };
            (var errorMessages, var response) = await api.UpdatePaymentPolicy(customerId, request.eBayUserId, request.SiteId, $"{runTimeEnvironment}", 
                request.PolicyId, policyRequest).ConfigureAwait(false);
            // Without a response there is no URL to log, so this step is skipped silently and the
            // method moves on to the error check.
            if (response != null)
            {
                AddApiCallUrl(activityLog, response.ApiUrl);
            }

            if (errorMessages != null && errorMessages.Count > 0)
            {
                throw new InvalidInputDataException(string.Join(",", errorMessages));
            }
            // The policies are fetched and stored again, as after a create, so the caller gets the
            // updated policy.
            await api.ExecuteGetAllPaymentPoliciesApi(customerId, request.eBayUserId, request.SiteId, $"{runTimeEnvironment}").ConfigureAwait(false);
            // The policy is read again rather than returning dbPolicy, because dbPolicy was loaded
            // before the update and would hold the old values. The result of the refresh call is
            // not checked.
            return await db.GetWLPaymentPolicyById(customerId, request.eBayUserId, request.SiteId, request.PolicyId)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Merges card-brand entries into a single CREDIT_CARD entry whose Brands list holds each
        /// brand in input order; every other method is passed through unchanged. For example,
        /// [VISA, CASH, MASTERCARD] becomes [CREDIT_CARD{VISA, MASTERCARD}, CASH]. The merged entry
        /// takes the position of the first card found. A null input list gives an empty list.
        /// </summary>
        private static List<PaymentMethod > AdjustPaymentMethods(WLPaymentPolicy request)
        {
            List<PaymentMethod> paymentMethods = new List<PaymentMethod>();
            if (request.Policy.PaymentMethods == null)
            {
                return paymentMethods;
            }
            foreach(var paymentMethod in request.Policy.PaymentMethods)
            {
                // The comparison is exact and case-sensitive, so a value like "visa" is not merged
                // and passes through as its own method.
                if (paymentMethod.PaymentMethodType == "AMERICAN_EXPRESS" || paymentMethod.PaymentMethodType == "DISCOVER" ||
                        paymentMethod.PaymentMethodType == "MASTERCARD" || paymentMethod.PaymentMethodType == "VISA")
                {
                    //adjust credit cards to the expected eBay input
                    var creditCardMethod = paymentMethods.FirstOrDefault(p => p.PaymentMethodType == "CREDIT_CARD");
                    if (creditCardMethod == null)
                    {
                        creditCardMethod = new PaymentMethod() { PaymentMethodType = "CREDIT_CARD",
                            Brands = new List<string>() { paymentMethod.PaymentMethodType} };
                        paymentMethods.Add(creditCardMethod);
                    }
                    else
                    {
                        // Duplicates are not removed: VISA listed twice yields Brands [VISA,
                        // VISA].
                        creditCardMethod.Brands.Add(paymentMethod.PaymentMethodType);
                    }
                }
                else
                {
                    paymentMethods.Add(paymentMethod); //just pass it if its not a credit card
                }
            }

            return paymentMethods;
        }

        /// <summary>
        /// Validates the input and confirms the policy is stored, then deletes it on eBay and
        /// refreshes the stored policy list. It returns the policy as it was read before the
        /// deletion.
        /// </summary>
        public async Task<WLPaymentPolicy> DeletePaymentPolicy(string customerId, string? employeeCustomerId, 
           string eBayUserId, string siteId, string policyId, RunTimeEnvironmentEnum runTimeEnvironment)
        { 
            if (!string.IsNullOrWhiteSpace(employeeCustomerId))
            {
                var permErrMsg = await CheckPermissionAsync(employeeCustomerId, Permission.ManageBusinessProfiles)
                    .ConfigureAwait(false);
                if (!string.IsNullOrWhiteSpace(permErrMsg))
                {
                    throw new InsufficientPermissionException(permErrMsg);
                }
            }

            if (string.IsNullOrWhiteSpace(eBayUserId))
            {
                throw new InvalidInputDataException(localizer["eBay account must be specified"]);
            }
            if (string.IsNullOrWhiteSpace(siteId))
            {
                throw new InvalidInputDataException(localizer["eBay site must be specified"]);
            }
            // The parsed value is not used later. The parse serves only to reject site ids that
            // are not a SiteCodeType name.
            if (!Enum.TryParse<SiteCodeType>(siteId, out var siteCode))
            {
                throw new InvalidInputDataException(localizer["Specified eBay site is not a valid site"]);
            }
            if (string.IsNullOrWhiteSpace(policyId))
            {
                throw new InvalidInputDataException(localizer["Policy Id must be specified"]);
            }
            var eBaySellerAccount = await db.GeteBaySellerAccountAsync(customerId, eBayUserId)
                .ConfigureAwait(false);
            if (eBaySellerAccount == null)
            {
                throw new InvalidInputDataException(localizer["Specified eBay account " + eBayUserId + " is invalid"]);
            }
            var wlPolicy = await db.GetWLPaymentPolicyById(customerId, eBayUserId, siteId, policyId).ConfigureAwait(false);
            if (wlPolicy == null)
            {
                throw new InvalidInputDataException(localizer["Specified policy does not exist"]);
            }
            // The id sent to eBay is the one from the stored record, not the parameter, and the
            // second value of the result is discarded. Any error aborts the method before the
            // refresh.
            var ( errors, _) = await api.DeletePaymentPolicy(customerId, eBayUserId, siteId, $"{runTimeEnvironment}",
                wlPolicy.PolicyId!).ConfigureAwait(false);
            if (errors != null && errors.Count > 0)
            {
                throw new InvalidInputDataException(string.Join(",", errors));
            }
            // The refresh result, including its errors, is ignored. A failed refresh does not stop
            // the method from returning.
            await api.ExecuteGetAllPaymentPoliciesApi(customerId, eBayUserId, siteId, $"{runTimeEnvironment}").ConfigureAwait(false);
            return wlPolicy;
        }
       
      

        /// <summary>
        /// Maps a flat request onto the nested PaymentProfile model. Each optional value is paired
        /// with a *Specified flag, the XmlSerializer convention for marking which value types are
        /// sent. Deposit and full-payment values are flagged only when the nullable input has a
        /// value.
        /// </summary>
        private static PaymentProfile CreatePaymentProfileFromRequest(eBayPaymentProfileRequest request)
        {
            var response = new eBaySiteResponse();
            // The deposit currency is the first entry that eBaySiteResponse lists for the
            // request's SiteId. The deposit amount is converted to double.
            var currencies = response.AvailableCurrenciesBySite[request.SiteId];
            DepositDetails deposit = new DepositDetails();
            // The DepositDetails object is always attached, even when neither hours nor amount is
            // given.
            if (request.HoursToDeposit.HasValue)
            {
                deposit.hoursToDeposit = request.HoursToDeposit.Value;
                deposit.hoursToDepositSpecified = true;
            }
            if (request.DepositAmount.HasValue)
            {
                deposit.depositAmount = new Amount()
                {
                    Value = (double)request.DepositAmount.Value,
                    currencyId = currencies[0]
                };
            }
            PaymentInfo paymentInfo = new PaymentInfo()
            {
                acceptedPaymentMethod = request.AcceptedPaymentMethods,
                immediatePay = request.ImmediatePay,
                immediatePaySpecified = true,
                paymentInstructions = request.PaymentInstructions,
                paypalEmailAddress = request.PaypalEmailAddress,
                depositDetails = deposit
            };
            if (request.DaysToFullPayment.HasValue)
            {
                paymentInfo.daysToFullPayment = request.DaysToFullPayment.Value;
                paymentInfo.daysToFullPaymentSpecified= true;
            }
            // profileIdSpecified is true only for ProfileId > 0, so a ProfileId of 0 or less is
            // not sent. Enum.Parse throws ArgumentException when SiteId is not a SiteCodeType
            // name.
            PaymentProfile profile = new PaymentProfile()
            {
                profileId = request.ProfileId,
                profileIdSpecified = request.ProfileId > 0,
                profileName = request.ProfileName,
                profileDesc = request.ProfileDesc,
                siteId = eBayAPIManagerType.GetNumericSiteId(Enum.Parse<SiteCodeType>(request.SiteId)),
                siteIdSpecified = true,
                paymentInfo = paymentInfo
            };
            return profile;
        }

        /// <summary>
        /// Uploads a single image through the shared blob helper and tags the response with
        /// UseWLPictureServices.
        /// </summary>
        public async Task<UploadPictureResponse> UploadImage(string customerId, UploadFileRequest request)
        {
            var pictureUploadOption = PictureUploadOptionsEnum.UseWLPictureServices;
            var uploadPictureResponse = (await UploadImageToBlobStorage(customerId, request).ConfigureAwait(false));
            if (uploadPictureResponse != null)
            {
                uploadPictureResponse.PictureUploadOption = pictureUploadOption;
            }
            return uploadPictureResponse;
        }

        /// <summary>
        /// Starts every upload at once and awaits them together. If any upload throws, Task.WhenAll
        /// rethrows and no responses are returned. Responses are added in request order, whatever
        /// order the uploads finish in. A null Requests list gives an empty response.
        /// </summary>
        public async Task<UploadPicturesResponse> UploadImages(string customerId, UploadFilesRequest request)
        {
            var uploadPicturesResponse = new UploadPicturesResponse();
            if (request.Requests != null)
            {
                var pictureUploadOption = PictureUploadOptionsEnum.UseWLPictureServices;
                var tasks = new List<Task<UploadPictureResponse>>();
                foreach (var req in request.Requests)
                {
                    var task = UploadImageToBlobStorage(customerId, req);
                    tasks.Add(task);
                }
                await Task.WhenAll(tasks).ConfigureAwait(false);
                foreach(var task in tasks)
                {
                    var response = task.Result;
                    response.PictureUploadOption = pictureUploadOption;
                    uploadPicturesResponse.Responses.Add(response);
                }
            }
            return uploadPicturesResponse;
        }

        public async Task<string?> GenerateBlobContainerSasUrlAsync(string customerId)
        {
            // A blank result is turned into an exception, so callers never receive an empty URL.
            var sasUrl = await UtilsType.GenerateBlobContainerSasUrlAsync(storageConnectionStringForImagesFolder, 
                customerId).ConfigureAwait(false);
            if (string.IsNullOrWhiteSpace(sasUrl))
            {
                throw new InvalidInputDataException("Container does not support generation of SAS Url");
            }
            return sasUrl;
        }

        public async Task<bool> DeleteImage(string customerId, string imageUrl)
        {
            if (string.IsNullOrWhiteSpace(imageUrl))
            {
                throw new InvalidInputDataException((string?)null);
            }
            if (!imageUrl.Contains("/" + customerId + "/"))
            {
                throw new InsufficientPermissionException(localizer["Unauthorized deletion"]);
            }
            var customerIndex = imageUrl.IndexOf(customerId??"", StringComparison.Ordinal);
            var indexOfSlashAfterCustomerId = imageUrl.IndexOf("/", customerIndex, StringComparison.Ordinal);
            // The range (index+1)..^0 runs to the end of the string. A name containing a slash,
            // such as the month folder, therefore stays whole.
            var blobName = Uri.UnescapeDataString(imageUrl[(indexOfSlashAfterCustomerId+1)..^0]);
            var blobContainerClient = await UtilsType.GetBlobContainerClientAsync(storageConnectionStringForImagesFolder, customerId)
                .ConfigureAwait(false);
            var blobClient = blobContainerClient.GetBlobClient(blobName);
            var response = await blobClient.DeleteIfExistsAsync();
            return response.Value;
        }

        /// <summary>
        /// Decompresses the content if it is gzipped, builds a timestamped and URL-encoded blob
        /// name, and rejects extensions that are not allowed. It then uploads into the
        /// images_yyyymm folder of the customer's container and returns the blob URI.
        /// </summary>
        private async Task<UploadPictureResponse> UploadImageToBlobStorage(string customerId, UploadFileRequest request)
        {
            var response = new UploadPictureResponse() { FileName = request.FileName };
            if (request.FileContent != null && request.IsGZipped)
            {
                request.FileContent = await UtilsType.DecompressAsync(request.FileContent).ConfigureAwait(false);
            }
            // The extension is lowercased, so "PIC.JPG" passes the check and is stored with
            // ".jpg". A file with no extension yields "" and is rejected below.
            var extension = Path.GetExtension(request.FileName).ToLowerInvariant();
            var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(request.FileName);
            // For example, "photo 1.JPG" becomes "photo 1@<yyyy-MM-dd HH:mm:ss.fff>.jpg" in UTC.
            // The replacements then turn the spaces into underscores, and UrlEncode turns '@' and
            // ':' into %40 and %3a, so each upload of the same file gets a distinct name down to
            // the millisecond.
            var fileNameInWhichToSave = $"{fileNameWithoutExtension}@{DateTime.UtcNow:yyyy-MM-dd HH:mm:ss.fff}{extension}";
            fileNameInWhichToSave = fileNameInWhichToSave.Replace("/", "_");
            fileNameInWhichToSave = fileNameInWhichToSave.Replace(" ", "_");
            fileNameInWhichToSave = fileNameInWhichToSave.Replace('"', '_');
            fileNameInWhichToSave = HttpUtility.UrlEncode(fileNameInWhichToSave);

            // The check runs after decompression and naming but before any storage call, so a
            // rejected file is never written.
            var allowedImageTypes = new string[] { ".jpg", ".jpeg", ".png", ".bmp", ".gif", ".tiff" };
            if (!allowedImageTypes.Contains(extension))
            {
                throw new Exception("Error: Only images of type " + string.Join(',', allowedImageTypes) + " are allowed");
            }
            // Year times 100 plus month gives six digits; March of year Y gives Y*100+3, so the
            // folder name ends in "03".
            var yyyymm = DateTime.UtcNow.Year * 100 + DateTime.UtcNow.Month;

            //always store in current month's images container.
            var blobContainerClient = await UtilsType.GetBlobContainerClientAsync(storageConnectionStringForImagesFolder, 
                customerId).ConfigureAwait(false);
            
            var blobClient = blobContainerClient.GetBlobClient($"images_{yyyymm}/{fileNameInWhichToSave}");
            
            // FileContent takes precedence. InputStream is used only when no byte content was
            // supplied.
            if (request.FileContent != null)
            {
                await blobClient.UploadAsync(new BinaryData(request.FileContent)).ConfigureAwait(false);
            }
            else
            {
                await blobClient.UploadAsync(request.InputStream).ConfigureAwait(false);
            }
            // The content type is set in a separate synchronous call after the upload, with the
            // same value for every allowed extension.
            blobClient.SetHttpHeaders(new BlobHttpHeaders() { ContentType = "image/jpg"} );

            response.FullURL = $"{blobClient.Uri}";
            return response;
        }

        /// <summary>
        /// Queues a request to refresh the customer's business policies instead of doing the work
        /// inline. The message carries the activity log id and has its subscription check turned
        /// off; it is handed to db.SaveAndSendMessage and returned to the caller.
        /// </summary>
        public async Task<QueueMessage> RefreshBusinessPoliciesAsync(string customerId, 
            RunTimeEnvironmentEnum runTimeEnvironment, string activityLogId)
        {

            var queueMessage = new QueueMessage(customerId, $"{runTimeEnvironment}", MessageTypeEnum.RefreshBusinessPoliciesForCustomer)
            {
                ActivityLogId = activityLogId,
                CheckForValidSubscription = false
            };
            await db.SaveAndSendMessage(queueMessage).ConfigureAwait(false);
            return queueMessage;
        }

        public async Task OptInToBusinessPolicies(string customerId, string eBayUserId, RunTimeEnvironmentEnum runTimeEnvironment)
        {
            // Any errors from the opt-in call are joined with commas into one
            // InvalidInputDataException. The second value of the result is discarded.
            var (errors, _) = await api.ExecuteOptInToBusinessPoliciesApi(customerId, eBayUserId, runTimeEnvironment)
                .ConfigureAwait(false);
            if (errors != null && errors.Count > 0)
            {
                throw new InvalidInputDataException(string.Join(",", errors));
            }
        }

        public async Task<Preferences> GetPreferencesAsync(string customerId)
        {
            var preferences = await db.GetPreferencesAsync(customerId).ConfigureAwait(false);
            // When nothing is stored, a new default Preferences is returned. It is not saved.
            if (preferences == null)
            {
                preferences = new Preferences();
            }
            return preferences;
        }

        /// <summary>
        /// Loads the stored preferences or starts from defaults, validates the request, copies it
        /// onto the model and saves. A false save status becomes a SaveToDbException, and nothing
        /// is returned in that case.
        /// </summary>
        public async Task<Preferences> UpdatePreferencesAsync(string customerId, string? employeeCustomerId, PreferencesRequest request)
        {
            var preferences = await db.GetPreferencesAsync(customerId).ConfigureAwait(false);
            if (preferences == null)
            {
                preferences = new Preferences();
            }
            var validationMsg = Validate(customerId, request, true, preferences);
            if (!string.IsNullOrWhiteSpace(validationMsg))
            {
                throw new InvalidInputDataException(validationMsg);
            }
            UpdateModelFromRequest(preferences, request);
            var dbStatus = await db.SavePreferencesAsync(customerId, preferences).ConfigureAwait(false);
            if (!dbStatus)
            {
                throw new SaveToDbException(localizer["ErrorUpdating", "preferences", preferences.CustomerId]);
            }

            return preferences;
        }

        /// <summary>
        /// Returns the first failing rule's localized message, or null when all rules pass. The
        /// limits are inclusive ranges: title 1–80, subtitle 1–55, SKU 1–50. For example, a
        /// MaxCharsForTitle of 80 passes, while 0 or 81 fails.
        /// </summary>
        private string Validate(string customerId, PreferencesRequest request, bool forUpdate, Preferences existingPreferences=null)
        {
            // Editor is checked first, because every later rule reads a field on it.
            if (request.Editor == null)
            {
                return localizer["Missing Editor object in the request"];
            }
            if (request.Editor.MaxCharsForTitle > 80 || request.Editor.MaxCharsForTitle <=0)
            {
                return localizer["Maximum # of characters for Title must be between 1 and {0}",
                    80];
            }
            if (request.Editor.MaxCharsForSubTitle > 55 || request.Editor.MaxCharsForSubTitle <= 0)
            {
                return localizer["Maximum # of characters for Sub Title must be between 1 and {0}",
                   55];
            }
            if (request.Editor.MaxCharsForSku > 50 || request.Editor.MaxCharsForSku <= 0)
            {
                return localizer["Maximum # of characters for Sku must be between 1 and {0}",
                   50];
            }
            return null;
        }
    }
}
