using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using Azure.Storage.Blobs;
using Azure.Storage.Sas;
using CommunityToolkit.Mvvm.Messaging;
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;
using Newtonsoft.Json;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Advanced;
using SixLabors.ImageSharp.Processing;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.eBayApi;
using DordaNix.Library.Types;

namespace DordaNix.Library
{
    /// <summary>
    /// Helpers shared by the library, the background services and the screens.
    /// </summary>
    public static partial class UtilsType
    {
        // The constant the keys of Encrypt and EncryptString are derived from.
        private const string EncryptionKeySeed = "DordaNix.Library.UtilsType";

        #region Queue messages and errors

        public static UserError CreateUserError(this QueueMessage? queueMessage, string errorMessage)
        {
            return CreateUserError(queueMessage, new List<string> { errorMessage });
        }

        public static UserError CreateUserError(QueueMessage? queueMessage, List<string> errorMessages)
        {
            var userError = new UserError { CustomerId = queueMessage?.CustomerId ?? string.Empty, InputData = queueMessage };
            userError.Type = nameof(UserError);
            userError.Errors.AddRange(errorMessages);
            return userError;
        }

        public static CodingError CreateCodingError(QueueMessage queueMessage, string errorMessage)
        {
            var codingError = new CodingError(queueMessage.MessageType) { CustomerId = queueMessage.CustomerId, InputData = queueMessage };
            codingError.Type = nameof(CodingError);
            codingError.Errors.Add(errorMessage);
            return codingError;
        }

        public static CodingError CreateCodingError(QueueMessage queueMessage, Exception ex)
        {
            var codingError = CreateCodingError(queueMessage, ex.Message);
            codingError.StackTrace = ex.StackTrace;
            return codingError;
        }

        /// <summary>
        /// The support customers run against the environment listed for them; every other customer runs in production.
        /// </summary>
        public static RunTimeEnvironmentEnum DetermineRunTimeEnvironmentForCustomer(string customerId)
        {
            return customerId != null && SharedNonUIConstants.CustomerIdsOfSupport.TryGetValue(customerId, out var runTimeEnvironment)
                ? runTimeEnvironment
                : RunTimeEnvironmentEnum.Production;
        }

        public static string GetOldCustomerIdFromNewCustomerId(string newCustomerId)
        {
            foreach (var (oldCustomerId, customerId) in SharedNonUIConstants.mapOfNewCustomerIdByOldCustomerId)
            {
                if (customerId == newCustomerId)
                {
                    return oldCustomerId;
                }
            }
            return newCustomerId;
        }

        public static Task InsertMessage_RefresheBayDetailsForSite(IDbManager db, string customerId, bool isDesktop, string site, bool isInInitialSetup = false, bool isReplaySync = false)
            => InsertMessageForSite(db, customerId, isDesktop, site, isInInitialSetup, isReplaySync, MessageTypeEnum.RefresheBayDetailsForSite);

        public static Task InsertMessage_RefreshCategoriesForSite(IDbManager db, string customerId, bool isDesktop, string site, bool isInInitialSetup = false, bool isReplaySync = false)
            => InsertMessageForSite(db, customerId, isDesktop, site, isInInitialSetup, isReplaySync, MessageTypeEnum.RefreshCategoriesForSite);

        public static Task InsertMessage_RefreshCategoryMappingsForSite(IDbManager db, string customerId, bool isDesktop, string site, bool isInInitialSetup = false, bool isReplaySync = false)
            => InsertMessageForSite(db, customerId, isDesktop, site, isInInitialSetup, isReplaySync, MessageTypeEnum.RefreshCategoryMappingsForSite);

        public static Task InsertMessage_RefreshCategoryFeaturesForSiteAsync(IDbManager db, string customerId, bool isDesktop, string site, bool isInInitialSetup = false, bool isReplaySync = false)
            => InsertMessageForSite(db, customerId, isDesktop, site, isInInitialSetup, isReplaySync, MessageTypeEnum.RefreshCategoryFeaturesForSite);

        public static Task InsertMessage_RefreshThemesAndDesignsForSite(IDbManager db, string customerId, bool isDesktop, string site, bool isInInitialSetup = false, bool isReplaySync = false)
            => InsertMessageForSite(db, customerId, isDesktop, site, isInInitialSetup, isReplaySync, MessageTypeEnum.RefreshThemesAndDesignsForSite);

        public static Task InsertMessage_RefreshItemCondtionPolicyForSite(IDbManager db, string customerId, bool isDesktop, string site, bool isInInitialSetup = false, bool isReplaySync = false)
            => InsertMessageForSite(db, customerId, isDesktop, site, isInInitialSetup, isReplaySync, MessageTypeEnum.RefreshItemConditionPolicies);

        private static async Task InsertMessageForSite(IDbManager db, string customerId, bool isDesktop, string site, bool isInInitialSetup, bool isReplaySync, MessageTypeEnum messageType)
        {
            var qm = new QueueMessage(customerId, $"{DetermineRunTimeEnvironmentForCustomer(customerId)}", messageType)
            {
                Site = site,
                // The customer's first seller account that does not need reauthorization, as
                // BaseFunction.DetermineUserIdToUseForeBaySpecificApiCall picks it for a desktop context.
                eBayUserId = (await db.GetAlleBaySellerAccountUserIds(customerId).ConfigureAwait(false)).FirstOrDefault(a => !a.NeedsReAuth)?.UserId,
                CheckForValidSubscription = false,
                IsSavedInDb = isDesktop,
                IsInInitialSetup = isInInitialSetup,
                UnconditionalRefresh = isReplaySync,
                IsUserInitiated = false
            };
            await db.SaveAndSendMessage(qm).ConfigureAwait(false);
        }

        #endregion

        #region Copying, lists and tasks

        /// <summary>
        /// Copies the properties of the same name from the source into a new target.
        /// </summary>
        public static TTarget CreateTargetFromSource<TTarget, TSource>(this TSource source)
        {
            return JsonConvert.DeserializeObject<TTarget>(JsonConvert.SerializeObject(source))!;
        }

        public static List<TTarget> CreateTargetsFromSources<TTarget, TSource>(this IEnumerable<TSource>? sources)
        {
            return sources?.Select(s => s.CreateTargetFromSource<TTarget, TSource>()).ToList() ?? new List<TTarget>();
        }

        /// <summary>
        /// Joins the items for an SQL IN list; quoted values are put in single quotes.
        /// </summary>
        public static string CollectionToCSV<T>(this IEnumerable<T>? items, bool quoteValues, bool skipEmptyValues, string separator = ",")
        {
            if (items == null)
            {
                return string.Empty;
            }
            var values = items.Select(i => $"{i}");
            if (skipEmptyValues)
            {
                values = values.Where(v => !string.IsNullOrWhiteSpace(v));
            }
            if (quoteValues)
            {
                values = values.Select(v => "'" + v.Replace("'", "\\'") + "'");
            }
            return string.Join(separator, values);
        }

        /// <summary>
        /// Waits for all tasks, or until the timeout (milliseconds, 0 waits without limit); returns the tasks that completed.
        /// </summary>
        public static async Task<List<Task>> TaskWhenAll(List<Task> tasks, int timeOutInMills)
        {
            var all = Task.WhenAll(tasks);
            if (timeOutInMills > 0)
            {
                await Task.WhenAny(all, Task.Delay(timeOutInMills)).ConfigureAwait(false);
            }
            else
            {
                await all.ConfigureAwait(false);
            }
            return tasks.Where(t => t.IsCompleted).ToList();
        }

        public static async Task<List<Task<T>>> TaskWhenAll<T>(List<Task<T>> tasks, int timeOutInMills)
        {
            var completed = await TaskWhenAll(tasks.Cast<Task>().ToList(), timeOutInMills).ConfigureAwait(false);
            return completed.Cast<Task<T>>().ToList();
        }

        public static List<ViewTypeEnum> GetAvailableViewTypes()
        {
            return Enum.GetValues<ViewTypeEnum>().ToList();
        }

        #endregion

        #region Encoded fields

        /// <summary>
        /// Splits "Name=Value||Name=Value" into a map.
        /// </summary>
        public static Dictionary<string, string> DecodeVariationSpecifics(string variationSpecifics)
        {
            var map = new Dictionary<string, string>();
            foreach (var pair in (variationSpecifics ?? string.Empty).Split("||", StringSplitOptions.RemoveEmptyEntries))
            {
                var idx = pair.IndexOf('=');
                if (idx > 0)
                {
                    map[pair[..idx]] = pair[(idx + 1)..];
                }
            }
            return map;
        }

        /// <summary>
        /// Splits "ShipmentTrackingNumber=..;|;ShippingCarrierUsed=..?|?.." into one entry per shipment.
        /// </summary>
        public static List<TrackingInfo> DecodeShipmentTrackingDetails(string shipmentTrackingDetails)
        {
            var trackingInfos = new List<TrackingInfo>();
            foreach (var shipment in (shipmentTrackingDetails ?? string.Empty).Split("?|?", StringSplitOptions.RemoveEmptyEntries))
            {
                var trackingInfo = new TrackingInfo();
                foreach (var field in shipment.Split(";|;", StringSplitOptions.RemoveEmptyEntries))
                {
                    var idx = field.IndexOf('=');
                    if (idx <= 0) continue;
                    var value = field[(idx + 1)..];
                    switch (field[..idx])
                    {
                        case "ShipmentTrackingNumber": trackingInfo.TrackingNumber = value; break;
                        case "ShippingCarrierUsed": trackingInfo.ShippingCarrier = value; break;
                    }
                }
                trackingInfos.Add(trackingInfo);
            }
            return trackingInfos;
        }

        /// <summary>
        /// One line per item specific: "Name: value1, value2".
        /// </summary>
        public static string ConvertItemSpecificsToString(IEnumerable<ListingItemSpecific>? itemSpecifics)
        {
            if (itemSpecifics == null)
            {
                return string.Empty;
            }
            return string.Join(Environment.NewLine, itemSpecifics.Select(i => $"{i.Name}: {i.Value}"));
        }

        /// <summary>
        /// The property values of a compatibility are stored in display order, so value N shows at sequence N.
        /// </summary>
        public static int GetUIDisplaySequenceFromPropertyValueIndex(int propertyValueIndex, string compatibleVehicleType)
        {
            return propertyValueIndex;
        }

        public static int GetPropertyValueIndexFromUIDisplaySequence(int displaySequence, string compatibleVehicleType)
        {
            return displaySequence;
        }

        #endregion

        #region Encryption and compression

        /// <summary>
        /// Encrypts a password the same way every time, so the result can be compared with the stored one.
        /// </summary>
        public static string Encrypt(string text)
        {
            using var aes = CreateAes(EncryptionKeySeed);
            aes.IV = SHA256.HashData(Encoding.UTF8.GetBytes(EncryptionKeySeed + "IV"))[..16];
            using var encryptor = aes.CreateEncryptor();
            var bytes = Encoding.UTF8.GetBytes(text ?? string.Empty);
            return Convert.ToBase64String(encryptor.TransformFinalBlock(bytes, 0, bytes.Length));
        }

        /// <summary>
        /// Encrypts text with a key of the customer; DecryptString reverses it.
        /// </summary>
        public static string EncryptString(this string text, string customerId)
        {
            using var aes = CreateAes(EncryptionKeySeed + customerId);
            aes.GenerateIV();
            using var encryptor = aes.CreateEncryptor();
            var bytes = Encoding.UTF8.GetBytes(text ?? string.Empty);
            return Convert.ToBase64String(aes.IV.Concat(encryptor.TransformFinalBlock(bytes, 0, bytes.Length)).ToArray());
        }

        public static string DecryptString(this string encryptedText, string customerId)
        {
            var bytes = Convert.FromBase64String(encryptedText);
            using var aes = CreateAes(EncryptionKeySeed + customerId);
            aes.IV = bytes[..16];
            using var decryptor = aes.CreateDecryptor();
            return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(bytes, 16, bytes.Length - 16));
        }

        private static Aes CreateAes(string keySeed)
        {
            var aes = Aes.Create();
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(keySeed));
            return aes;
        }

        public static async Task<byte[]> CompressAsync(byte[] data)
        {
            using var output = new MemoryStream();
            await using (var gzip = new GZipStream(output, CompressionLevel.Optimal))
            {
                await gzip.WriteAsync(data).ConfigureAwait(false);
            }
            return output.ToArray();
        }

        public static async Task<byte[]> DecompressAsync(byte[] data)
        {
            using var input = new MemoryStream(data);
            await using var gzip = new GZipStream(input, CompressionMode.Decompress);
            using var output = new MemoryStream();
            await gzip.CopyToAsync(output).ConfigureAwait(false);
            return output.ToArray();
        }

        #endregion

        #region Pictures and blob storage

        /// <summary>
        /// The customer's container, created when missing.
        /// </summary>
        public static async Task<BlobContainerClient> GetBlobContainerClientAsync(string storageConnectionString, string customerId)
        {
            var blobContainerClient = new BlobServiceClient(storageConnectionString).GetBlobContainerClient(customerId);
            await blobContainerClient.CreateIfNotExistsAsync(Azure.Storage.Blobs.Models.PublicAccessType.Blob).ConfigureAwait(false);
            return blobContainerClient;
        }

        /// <summary>
        /// A write URL for the customer's container, valid for 24 hours; empty when the container cannot issue one.
        /// </summary>
        public static async Task<string> GenerateBlobContainerSasUrlAsync(string storageConnectionString, string customerId)
        {
            var blobContainerClient = await GetBlobContainerClientAsync(storageConnectionString, customerId).ConfigureAwait(false);
            if (!blobContainerClient.CanGenerateSasUri)
            {
                return string.Empty;
            }
            var permissions = BlobContainerSasPermissions.Read | BlobContainerSasPermissions.Write | BlobContainerSasPermissions.Create | BlobContainerSasPermissions.List;
            return $"{blobContainerClient.GenerateSasUri(permissions, DateTimeOffset.UtcNow.AddHours(24))}";
        }

        /// <summary>
        /// Saves the picture under the current month's images folder of the customer's container and returns its URL.
        /// </summary>
        public static async Task<string?> SavePictureInBlobStorage(string customerId, string storageConnectionString, Stream inputStream, string fileName)
        {
            var blobContainerClient = await GetBlobContainerClientAsync(storageConnectionString, customerId).ConfigureAwait(false);
            var yyyymm = DateTime.UtcNow.Year * 100 + DateTime.UtcNow.Month;
            var blobClient = blobContainerClient.GetBlobClient($"images_{yyyymm}/{fileName}");
            await blobClient.UploadAsync(inputStream, overwrite: true).ConfigureAwait(false);
            return $"{blobClient.Uri}";
        }

        /// <summary>
        /// Scales the picture to fit a square of the given size, keeping its proportions.
        /// </summary>
        public static async Task ResizeImage(Stream inputStream, Stream outputStream, string fileExtension, int size)
        {
            using var image = await Image.LoadAsync(inputStream).ConfigureAwait(false);
            image.Mutate(x => x.Resize(new ResizeOptions { Size = new Size(size, size), Mode = ResizeMode.Max }));
            var encoder = image.GetConfiguration().ImageFormatsManager.FindFormatByFileExtension(fileExtension.TrimStart('.')) is { } format
                ? image.GetConfiguration().ImageFormatsManager.FindEncoder(format)
                : new SixLabors.ImageSharp.Formats.Jpeg.JpegEncoder();
            await image.SaveAsync(outputStream, encoder).ConfigureAwait(false);
        }

        #endregion

        #region Computer

        public static bool IsLocalComputer(string host)
        {
            if (string.IsNullOrWhiteSpace(host)
                || host.Equals("localhost", StringComparison.OrdinalIgnoreCase)
                || host.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            try
            {
                var hostAddresses = Dns.GetHostAddresses(host);
                var localAddresses = Dns.GetHostAddresses(Dns.GetHostName());
                return hostAddresses.Any(a => IPAddress.IsLoopback(a) || localAddresses.Contains(a));
            }
            catch (SocketException)
            {
                return false;
            }
        }

        public static bool IsAdministrator()
        {
            if (!OperatingSystem.IsWindows())
            {
                return false;
            }
            using var identity = WindowsIdentity.GetCurrent();
            return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// True on Windows 10 or 11 (both report major version 10).
        /// </summary>
        public static int? GetWindowsVersion10Or11()
        {
            if (!OperatingSystem.IsWindowsVersionAtLeast(10))
            {
                return null;
            }
            return OperatingSystem.IsWindowsVersionAtLeast(10, 0, 22000) ? 11 : 10;
        }

        public static string GetSystemInfoAsString()
        {
            var sb = new StringBuilder();
            sb.AppendLine($"Computer: {Environment.MachineName}");
            sb.AppendLine($"OS: {RuntimeInformation.OSDescription} ({RuntimeInformation.OSArchitecture})");
            sb.AppendLine($".NET: {RuntimeInformation.FrameworkDescription}");
            sb.AppendLine($"Processors: {Environment.ProcessorCount}");
            sb.AppendLine($"Memory in use: {GC.GetTotalMemory(false) / (1024 * 1024)} MB");
            return sb.ToString();
        }

        /// <summary>
        /// The newest backup folder of the database under the backup root, or empty when there is none.
        /// </summary>
        public static string GetDirectoryToRestoreDatabaseFrom(string databaseName, string host, int port)
        {
            var backupRoot = Path.Combine("C:\\MongoDb", "backup");
            if (!Directory.Exists(backupRoot))
            {
                return string.Empty;
            }
            return Directory.GetDirectories(backupRoot)
                .Where(d => Directory.Exists(Path.Combine(d, databaseName)))
                .OrderByDescending(Directory.GetLastWriteTimeUtc)
                .FirstOrDefault() ?? string.Empty;
        }

        public static void ShowInfoMessage(string message)
        {
            WeakReferenceMessenger.Default.Send(new InfoMessageType(message));
        }

        public static void ShowErrorMessage(string message)
        {
            WeakReferenceMessenger.Default.Send(new ErrorMessageType(message));
        }

        #endregion

        #region Emails

        /// <summary>
        /// Sends the email through the SMTP server of EmailConfig (the local relay when asked); false when sending failed.
        /// </summary>
        public static async Task<bool> SendEmail(SendEmailRequest request, bool useLocalMailServer = false)
        {
            var config = useLocalMailServer ? EmailConfig.ForLocalHmailServer() : new EmailConfig();
            var message = new MimeMessage();
            message.From.Add(MailboxAddress.Parse(string.IsNullOrWhiteSpace(request.From) ? config.UserName : request.From));
            message.To.AddRange(InternetAddressList.Parse(request.To));
            if (!string.IsNullOrWhiteSpace(request.Cc))
            {
                message.Cc.AddRange(InternetAddressList.Parse(request.Cc));
            }
            message.Subject = request.Subject ?? string.Empty;
            var body = new BodyBuilder();
            if (request.IsHtml) body.HtmlBody = request.MessageBody; else body.TextBody = request.MessageBody;
            if (request.Attachment != null && request.Attachment.Length > 0)
            {
                body.Attachments.Add(request.AttachmentFileName ?? "attachment", request.Attachment);
            }
            message.Body = body.ToMessageBody();

            try
            {
                using var client = new SmtpClient();
                await client.ConnectAsync(config.SMTPServer, config.Port, config.UseSSL ? SecureSocketOptions.SslOnConnect : SecureSocketOptions.None).ConfigureAwait(false);
                if (!string.IsNullOrWhiteSpace(config.UserName))
                {
                    await client.AuthenticateAsync(config.UserName, config.Password).ConfigureAwait(false);
                }
                await client.SendAsync(message).ConfigureAwait(false);
                await client.DisconnectAsync(true).ConfigureAwait(false);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static Task<bool> SendEmailToSupport(string subject, string messageBody)
        {
            return SendEmail(new SendEmailRequest
            {
                To = SharedNonUIConstants.WL_SUPPORT_EMAIL,
                Subject = subject,
                MessageBody = messageBody,
                IsHtml = true
            });
        }

        public static Task<bool> SendWelcomeEmailToCustomer(Customer customer, bool isDesktop)
        {
            var sb = new StringBuilder();
            sb.Append($"Dear {customer.FirstName},<p/>");
            sb.Append($"Welcome, and thank you for registering{(isDesktop ? " the desktop application" : string.Empty)}.<p/>");
            sb.Append($"Your customer id is {customer.CustomerId}.<p/>");
            sb.Append($"If you need any assistance, simply send an email to {SharedNonUIConstants.WL_SUPPORT_EMAIL}<p/>");
            return SendEmail(new SendEmailRequest { To = customer.EmailAddress, Subject = "Welcome", MessageBody = sb.ToString(), IsHtml = true });
        }

        public static Task<bool> SendAuthTokenRefreshedEmailToSupport(QueueMessage queueMessage, AuthToken authToken, bool withSubscriptionExpiration, bool withTokenExpiration)
        {
            var sb = new StringBuilder();
            sb.Append($"Customer Id: {queueMessage.CustomerId}<p/>eBay User Id: {authToken.eBayUserId}<p/>");
            sb.Append($"Message: {queueMessage.MessageType}, Id: {queueMessage.id}<p/>");
            if (!string.IsNullOrWhiteSpace(authToken.Error)) sb.Append($"Error: {authToken.Error}<p/>");
            if (withTokenExpiration) sb.Append($"Access token expires at: {authToken.AccessTokenExpiresAt:O}, refresh token expires at: {authToken.RefreshTokenExpiresAt:O}<p/>");
            if (withSubscriptionExpiration) sb.Append($"Customer in trial period: {queueMessage.IsCustomerInTrialPeriod}<p/>");
            return SendEmailToSupport($"Auth token refreshed for {authToken.eBayUserId}", sb.ToString());
        }

        public static Task<bool> SendExceptionOccurredEmailToSupport(string functionName, Exception ex, QueueMessage? queueMessage)
        {
            return SendEmailToSupport($"Exception in {functionName}",
                $"Customer Id: {queueMessage?.CustomerId}<p/>Message Id: {queueMessage?.id}<p/>{WebUtility.HtmlEncode(ex.Message)}<p/><pre>{WebUtility.HtmlEncode(ex.StackTrace)}</pre>");
        }

        public static Task<bool> SendHighRUChargeForQueryEmailToSupport(string sql, double totalRUCharge, int numFetches, int numItems, string diagnostics, string indexMetrics)
        {
            return SendEmailToSupport($"High RU charge: {totalRUCharge:F0}",
                $"Query: {WebUtility.HtmlEncode(sql)}<p/>Total RU charge: {totalRUCharge}, fetches: {numFetches}, items: {numItems}<p/>" +
                $"Index metrics: <pre>{WebUtility.HtmlEncode(indexMetrics)}</pre><p/>Diagnostics: <pre>{WebUtility.HtmlEncode(diagnostics)}</pre>");
        }

        public static Task<bool> SendCorruptedDataInCollectionEmailToSupport(DocumentTypeEnum documentType, List<string> keys, int numberOfDocuments)
        {
            return SendEmailToSupport($"Corrupted data: {numberOfDocuments} {documentType} documents",
                $"{numberOfDocuments} {documentType} documents were found for {string.Join(", ", keys)} where one was expected.");
        }

        public static Task<bool> SendCreateOrUpdateListingsFromCSVProcessedEmailToSupport(QueueMessage queueMessage, int nbrSaved, int nbrToSave, int nbrInFile, bool isCreate = false)
        {
            return SendEmailToSupport($"{(isCreate ? "Create" : "Update")} listings from CSV processed for {queueMessage.CustomerId}",
                $"Customer Id: {queueMessage.CustomerId}<p/>File: {queueMessage.FileURL}<p/># in file: {nbrInFile}, # to save: {nbrToSave}, # saved: {nbrSaved}<p/>");
        }

        public static Task<bool> SendListingsSubmittedEmailToSupport(string customerId, SubmitListingsRequest request, ICollection<long> listingIds)
        {
            return SendEmailToSupport($"{listingIds.Count} listings submitted by {customerId}",
                $"Customer Id: {customerId}<p/>Templates: {request.IsTemplate}<p/># of listings: {listingIds.Count}<p/>Scheduled at (UTC): {request.ScheduleDateTimeUTC}<p/>");
        }

        #endregion
    }
}
