/*
 * Turns a stored Listing into an eBay ItemType ready for submission, and reads the customer,
 * storage location, description template, seller policies, compatibility data and unused ids from
 * db along the way. The listing's currency is parsed once, near the start, and reused in every
 * AmountType built later. The method also writes back onto the listing: a generated eBayItemId and
 * UUID, numeric policy ids in place of policy names, a default MeasurementSystem and a default
 * MPN. Fields that the built item leaves out on purpose are appended as path strings to the
 * caller's deletedFields list. Required fields are checked first, and a missing or invalid one
 * ends the call with a localized Exception.
 */
using ClosedXML.Excel;
using ExcelDataReader;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Localization;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using QRCoder;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats.Jpeg;
using SixLabors.ImageSharp.Processing;
using SixLabors.ImageSharp.Processing.Processors.Transforms;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Text.Json;
using System.Threading.Tasks;
using System.Xml.Serialization;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.eBayApi;
using DordaNix.Library.eBayApi.AccountApi;
using DordaNix.Library.Types;
using Ebay.Api.Shipping;
using AccountApi = DordaNix.Library.eBayApi.AccountApi;

namespace DordaNix.Library.Core
{
	public partial class ListingManager
	{
		/// <summary>
		/// Returns a new ItemType and needs a non-null deletedFields, which may receive
		/// "item.ScheduleTime", "item.ItemSpecifics" or "Item.VideoDetails.VideoID". submissionMode
		/// only decides whether PrivateListing is sent.
		/// </summary>
		public async Task<ItemType> CreateItemFromListingAsync(string customerId, Listing listing, List<string> deletedFields, SubmissionModeEnum? submissionMode = null)
		{
			// The customer may be missing, and then the ?? below leaves logo insertion allowed.
			Customer customer = await db.GetOnlineOrDesktopCustomerById(customerId).ConfigureAwait(continueOnCapturedContext: false);
			bool isInsertionOfWLLogoAllowed = customer?.IsInsertionOfWLLogoAllowed ?? true;
			ItemType item = new ItemType();

			if (string.IsNullOrWhiteSpace(listing.eBayUserId))
			{
				throw new Exception(localizer["eBayUserId must be specified"]);
			}

			if (string.IsNullOrWhiteSpace(listing.Currency))
			{
				throw new Exception(localizer["Currency must be specified"]);
			}

			// The parse ignores case, so "usd" and "USD" give the same currency. The parsed value
			// is reused for every amount in the item.
			if (!Enum.TryParse<CurrencyCodeType>(listing.Currency, ignoreCase: true, out var currency))
			{
				throw new Exception(localizer["Specified currency: {0} is not valid", listing.Currency]);
			}

			// A null ListingType fails the parse, and the message then shows an empty string in
			// its place.
			if (!Enum.TryParse<ListingTypeCodeType>(listing.ListingType, ignoreCase: true, out var listingType))
			{
				throw new Exception(localizer["Specified Listing Type: {0} is not valid", listing.ListingType ?? ""]);
			}

			// Auction is mapped to Chinese, so every later check on listingType, such as the
			// BuyItNowPrice branch, sees Chinese for both names.
			if (listingType == ListingTypeCodeType.Auction)
			{
				listingType = ListingTypeCodeType.Chinese;
			}

			if (string.IsNullOrWhiteSpace(listing.ListingDuration))
			{
				throw new Exception(localizer["Duration must be specified"]);
			}

			if (string.IsNullOrWhiteSpace(listing.Site))
			{
				throw new Exception(localizer["Site to list on must be specified"]);
			}

			// A listing without an id gets an unused one from db, and that id is stored back on
			// the listing.
			if (string.IsNullOrWhiteSpace(listing.eBayItemId))
			{
				listing.eBayItemId = await db.GetUnusedWLeBayIdAsync(customerId).ConfigureAwait(continueOnCapturedContext: false);
			}

			// Ids that start with "WL-" are also kept in ApplicationData, so the item carries the
			// local id next to ItemID.
			if (listing.eBayItemId.StartsWith("WL-"))
			{
				item.ApplicationData = listing.eBayItemId;
			}

			// For a relist, the source item's id is used as ItemID instead of the listing's own
			// id.
			if (!string.IsNullOrWhiteSpace(listing.RelistFromeBayItemId))
			{
				item.ItemID = listing.RelistFromeBayItemId;
			}
			else
			{
				item.ItemID = listing.eBayItemId;
			}

			// There are three cases. A schedule more than 10 minutes ahead is sent. An Active
			// listing with no schedule, or one already past, sends nothing and deletes nothing.
			// Every other case asks for ScheduleTime to be deleted. For example, at 12:00 a
			// schedule of 12:05 is not later than 12:10 and not before 12:00, so it is deleted.
			// Lifted comparisons against a null ScheduleTime are false.
			if (listing.ScheduleTime.HasValue && listing.ScheduleTime > DateTime.UtcNow.AddMinutes(10.0))
			{
				item.ScheduleTime = listing.ScheduleTime.Value;
				item.ScheduleTimeSpecified = true;
			}
			else if (listing.ListingStatus == ListingStatusCodeType.Active.ToString() && (!listing.ScheduleTime.HasValue || listing.ScheduleTime < DateTime.UtcNow))
			{
			}
			else
			{
				deletedFields.Add("item.ScheduleTime");
			}

			CurrencyCodeType currencyCode = currency;
			// A Buy It Now price is added only to auction listings, and only when it is above
			// zero. The decimal is cast to double for AmountType.
			if (listingType == ListingTypeCodeType.Chinese && listing.BuyItNowPrice.HasValue && listing.BuyItNowPrice.Value > 0m)
			{
				item.BuyItNowPrice = new AmountType
				{
					currencyID = currencyCode,
					Value = (double)listing.BuyItNowPrice.Value
				};
			}

			// A null StorageLocationId compares false here. An id that finds no row leaves the
			// location fields unset without an error.
			if (listing.StorageLocationId > 0)
			{
				StorageLocation storageLocation = await db.GetStorageLocationByIdAsync(customerId, listing.StorageLocationId.Value).ConfigureAwait(continueOnCapturedContext: false);
				if (storageLocation != null)
				{
					// Enum.Parse is case-sensitive and throws when the stored country is not a
					// CountryCodeType name.
					item.Country = (CountryCodeType)Enum.Parse(typeof(CountryCodeType), storageLocation.Country);
					item.CountrySpecified = true;
					item.Location = storageLocation.Location;
					item.PostalCode = storageLocation.PostalCode;
				}
			}

			item.Currency = currencyCode;
			item.CurrencySpecified = true;

			// A template id above zero must exist, or the method throws. Its HTML is expanded
			// against this listing, and the listing's own Description is then ignored.
			if (listing.AdTemplateId.HasValue && listing.AdTemplateId.Value > 0)
			{
				DescriptionTemplate descriptionTemplate = await db.GetDescriptionTemplateByIdAsync(customerId, listing.AdTemplateId.Value).ConfigureAwait(continueOnCapturedContext: false);
				if (descriptionTemplate == null)
				{
					throw new Exception($"Specified description template Id: {listing.AdTemplateId.Value} does not exist");
				}

				item.Description = await ExpandDescriptionTemplateAsync(db: db, customerId: customerId, htmlContent: descriptionTemplate.HTMLContent, listing: listing).ConfigureAwait(continueOnCapturedContext: false);
			}
			else
			{
				item.Description = listing.Description;
			}

			// The logo step runs after the template branch, so it applies to both description
			// sources.
			if (isInsertionOfWLLogoAllowed)
            {
				item.Description = InsertDordaNixLogo(item.Description);
            }
			

			// Replace mode makes a revise overwrite the description instead of adding to it.
			item.DescriptionReviseMode = DescriptionReviseModeCodeType.Replace;
			item.DescriptionReviseModeSpecified = true;
			// This compares the raw listing string exactly, so both "Chinese" and "Auction" force
			// a quantity of 1. Single-SKU listings use QuantityAvailable, or 0 when it is null.
			// Listings with variations leave Quantity unspecified, because each variation carries
			// its own quantity.
			if (listing.ListingType == $"{ListingTypeCodeType.Chinese}" || listing.ListingType == $"{ListingTypeCodeType.Auction}")
			{
				item.Quantity = 1;
				item.QuantitySpecified = true;
			}
			else if (listing.Variations == null || listing.Variations.Count == 0)
			{
				if (listing.QuantityAvailable.HasValue)
				{
					item.Quantity = listing.QuantityAvailable.Value;
				}
				else
				{
					item.Quantity = 0;
				}
				item.QuantitySpecified = true;
			}

			// Bare day counts get the prefix: "7" becomes "Days_7", while "Days_7" and "GTC" pass
			// through unchanged.
			if (listing.ListingDuration != "GTC")
			{
				if (listing.ListingDuration.StartsWith("Days_"))
				{
					item.ListingDuration = listing.ListingDuration;
				}
				else
				{
					item.ListingDuration = "Days_" + listing.ListingDuration;
				}
			}
			else
			{
				item.ListingDuration = listing.ListingDuration;
			}

			item.ListingType = listingType;
			item.ListingTypeSpecified = true;

			// The primary category is always set, even when its id is null or blank.
			item.PrimaryCategory = new CategoryType { CategoryID = listing.PrimaryCategoryId };

			if (!string.IsNullOrWhiteSpace(listing.SecondaryCategory_CategoryId))
			{
				item.SecondaryCategory = new CategoryType { CategoryID = listing.SecondaryCategory_CategoryId };
			}
			// The second store category is only read when the first one is set and above zero.
			if (listing.Storefront_StoreCategoryId.HasValue && listing.Storefront_StoreCategoryId.Value > 0)
			{
				item.Storefront = new StorefrontType
				{
					StoreCategoryID = listing.Storefront_StoreCategoryId.Value,
				};

				if (listing.Storefront_StoreCategory2Id.HasValue && listing.Storefront_StoreCategory2Id.Value > 0)
				{
					item.Storefront.StoreCategory2ID = listing.Storefront_StoreCategory2Id.Value;
				}
			}
			// PrivateListing is sent when no mode is given or the mode is anything but Revise. The
			// lifted != alone would already be true for null.
			if (!submissionMode.HasValue || submissionMode != SubmissionModeEnum.Revise)
			{
				item.PrivateListing = listing.PrivateListing;
				item.PrivateListingSpecified = true;
			}

			if (listing.ReservePrice.HasValue && listing.ReservePrice > 0m)
			{
				item.ReservePrice = new AmountType
				{
					currencyID = currencyCode,
					Value = (double)listing.ReservePrice.Value
				};
			}

			// Site was checked for blanks above. Enum.Parse here is case-sensitive and throws on
			// names that are not SiteCodeType values.
			item.Site = (SiteCodeType)Enum.Parse(typeof(SiteCodeType), listing.Site);
			item.SiteSpecified = true;
			if (listing.StartPrice.HasValue && listing.StartPrice.Value > 0m)
			{
				item.StartPrice = new AmountType
				{
					currencyID = currencyCode,
					Value = (double)listing.StartPrice.Value
				};
			}

			item.Title = listing.Title;
			item.SubTitle = listing.SubTitle;

			// A UUID is reused only for live listings. A missing one, or one on an Ended or
			// Completed listing, is replaced with an unused UUID from db, and the new value is
			// stored on the listing.
			if (string.IsNullOrWhiteSpace(listing.UUID) || listing.ListingStatus == $"{ListingStatusCodeType.Ended}" || listing.ListingStatus == $"{ListingStatusCodeType.Completed}")
			{
				listing.UUID = await db.GetUnusedUUIDAsync(customerId).ConfigureAwait(continueOnCapturedContext: false);
			}

			item.UUID = listing.UUID;

			item.Seller ??= new UserType
			{
				UserID = listing.eBayUserId
			};

			// A VAT rate is sent only when it is above zero, converted from decimal to float.
			if (listing.VATDetails_VATPercent.HasValue && listing.VATDetails_VATPercent.Value > 0m)
			{
				item.VATDetails ??= new VATDetailsType();
				item.VATDetails.VATPercent = (float)listing.VATDetails_VATPercent.Value;
				item.VATDetails.VATPercentSpecified = true;
			}

			item.UseTaxTable = listing.UseTaxTable;
			item.UseTaxTableSpecified = true;

			// The best offer flag is set on both the item and BestOfferDetails. The minimum and
			// auto-accept prices are only read when best offer is on, and they share one lazily
			// created ListingDetails.
			if (listing.BestOfferEnabled)
			{
				item.BestOfferEnabled = listing.BestOfferEnabled;
				item.BestOfferEnabledSpecified = true;
				item.BestOfferDetails ??= new BestOfferDetailsType();
				item.BestOfferDetails.BestOfferEnabled = listing.BestOfferEnabled;
				item.BestOfferDetails.BestOfferEnabledSpecified = true;
				if (listing.MinimumBestOfferPrice.HasValue && listing.MinimumBestOfferPrice.Value > 0m)
				{
					item.ListingDetails ??= new ListingDetailsType();
					item.ListingDetails.MinimumBestOfferPrice = new AmountType
					{
						Value = (double)listing.MinimumBestOfferPrice.Value,
						currencyID = currencyCode
					};
				}

				if (listing.BestOfferAutoAcceptPrice.HasValue && listing.BestOfferAutoAcceptPrice.Value > 0m)
				{
					item.ListingDetails ??= new ListingDetailsType();
					item.ListingDetails.BestOfferAutoAcceptPrice = new AmountType
					{
						Value = (double)listing.BestOfferAutoAcceptPrice.Value,
						currencyID = currencyCode
					};
				}
			}

			// Each picture uses UploadedPathLocal in preference to UploadedPath. Only spaces are
			// encoded, so "a b.jpg" becomes "a%20b.jpg". Pictures with neither path are skipped,
			// and PictureDetails is only created when at least one URL remains.
			if (listing.Pictures != null && listing.Pictures.Count > 0)
			{
				List<string> pictureUrls = new List<string>();
				foreach (Picture pic in listing.Pictures)
				{
					string url = null;
					if (!string.IsNullOrWhiteSpace(pic.UploadedPathLocal))
					{
						url = pic.UploadedPathLocal.Replace(" ", "%20");
					}
					else if (!string.IsNullOrWhiteSpace(pic.UploadedPath))
					{
						url = pic.UploadedPath.Replace(" ", "%20");
					}

					if (!string.IsNullOrWhiteSpace(url))
					{
						pictureUrls.Add(url);
					}
				}
				if (pictureUrls.Count > 0)
				{
					item.PictureDetails = new PictureDetailsType
					{
						GalleryType = GalleryTypeCodeType.Gallery,
						GalleryTypeSpecified = true,
						PictureURL = pictureUrls.ToArray()
					};
				}
			}

			// A profile id that parses as a long is used directly. Any other text is treated as a
			// policy name and looked up with listing.CustomerId rather than the customerId
			// parameter.
			if (!string.IsNullOrWhiteSpace(listing.PaymentProfileId))
			{
				item.SellerProfiles ??= new SellerProfilesType();
				item.SellerProfiles.SellerPaymentProfile ??= new SellerPaymentProfileType();

				if (long.TryParse(listing.PaymentProfileId, out long pid))
				{
					item.SellerProfiles.SellerPaymentProfile.PaymentProfileID = pid;
					item.SellerProfiles.SellerPaymentProfile.PaymentProfileIDSpecified = true;
				}
				else
				{
					//Query db to get the policy by name
					var policy = await db.GetWLPaymentPolicyByName(listing.CustomerId, listing.eBayUserId, listing.Site, listing.PaymentProfileId).ConfigureAwait(continueOnCapturedContext: false);
					// When the name lookup misses, the payment profile object stays in place with
					// no id specified.
					if (policy != null)
					{
						// long.Parse throws if the stored PolicyId is not numeric. Writing the id
						// back onto the listing means a second pass takes the numeric branch.
						item.SellerProfiles.SellerPaymentProfile.PaymentProfileID = long.Parse(policy.PolicyId);
						item.SellerProfiles.SellerPaymentProfile.PaymentProfileIDSpecified = true;
						listing.PaymentProfileId = policy.PolicyId;
					}
				}
			}

			// Shipping works like payment. The id written back at 363 is also what the
			// cost-override step looks up by id at 431.
			if (!string.IsNullOrWhiteSpace(listing.ShippingProfileId))
			{
				item.SellerProfiles ??= new SellerProfilesType();
				item.SellerProfiles.SellerShippingProfile ??= new SellerShippingProfileType();

				if (long.TryParse(listing.ShippingProfileId, out long sid))
				{
					item.SellerProfiles.SellerShippingProfile.ShippingProfileID = sid;
					item.SellerProfiles.SellerShippingProfile.ShippingProfileIDSpecified = true;
				}
				else
				{
					//Query db to get the policy by name
					var policy = await db.GetWLFulfillmentPolicyByName(listing.CustomerId, listing.eBayUserId, listing.Site, listing.ShippingProfileId).ConfigureAwait(false);
					if (policy != null)
					{
						item.SellerProfiles.SellerShippingProfile.ShippingProfileID = long.Parse(policy.PolicyId);
						item.SellerProfiles.SellerShippingProfile.ShippingProfileIDSpecified = true;
						listing.ShippingProfileId = policy.PolicyId;
					}
				}
			}

			// Return policies follow the same numeric-or-name resolution as payment and shipping.
			if (!string.IsNullOrWhiteSpace(listing.ReturnProfileId))
			{
				item.SellerProfiles ??= new SellerProfilesType();
				item.SellerProfiles.SellerReturnProfile ??= new SellerReturnProfileType();

				if (long.TryParse(listing.ReturnProfileId, out long rid))
				{
					item.SellerProfiles.SellerReturnProfile.ReturnProfileID = rid;
					item.SellerProfiles.SellerReturnProfile.ReturnProfileIDSpecified = true;
				}
				else
				{
					//Query db to get the policy by name
					var policy = await db.GetWLReturnPolicyByName(listing.CustomerId, listing.eBayUserId, listing.Site, listing.ReturnProfileId).ConfigureAwait(continueOnCapturedContext: false);
					if (policy != null)
					{
						item.SellerProfiles.SellerReturnProfile.ReturnProfileID = long.Parse(policy.PolicyId);
						item.SellerProfiles.SellerReturnProfile.ReturnProfileIDSpecified = true;
						listing.ReturnProfileId = policy.PolicyId;
					}
				}
			}

			// Each explicit override records its priority under domestic or international, so the
			// policy fill-in below can skip it. "domestic" is matched case-insensitively, and any
			// other value counts as international.
			if (listing.ShippingCostOverride != null)
			{
				List<ShippingServiceCostOverrideType> overrides = new List<ShippingServiceCostOverrideType>();
				List<long> domesticPrioritiesOverriden = new List<long>();
				List<long> intlPrioritiesOverriden = new List<long>();
				foreach (ListingShippingCostOverride priceOverride in listing.ShippingCostOverride)
				{
					bool isDomestic = priceOverride.ShippingServiceType.Equals("domestic", StringComparison.InvariantCultureIgnoreCase);
					if (isDomestic)
					{
						domesticPrioritiesOverriden.Add(priceOverride.ShippingServicePriority);
					}
					else
					{
						intlPrioritiesOverriden.Add(priceOverride.ShippingServicePriority);
					}

					ShippingServiceCostOverrideType singleOverride = new ShippingServiceCostOverrideType
					{
						ShippingServicePriority = (int)priceOverride.ShippingServicePriority,
						ShippingServicePrioritySpecified = true,
						ShippingServiceType = (isDomestic ? ShippingServiceType.Domestic : ShippingServiceType.International),
						ShippingServiceTypeSpecified = true,
						ShippingServiceCost = new AmountType
						{
							Value = Convert.ToDouble(priceOverride.ShippingServiceCost),
							currencyID = currencyCode
						},
						ShippingServiceAdditionalCost = new AmountType
						{
							Value = Convert.ToDouble(priceOverride.ShippingServiceAdditionalCost),
							currencyID = currencyCode
						}
					};
					overrides.Add(singleOverride);
				}

				// The fulfillment policy is fetched by id, which works after a name was turned
				// into an id above. A blank ShippingProfileId or a missing policy leaves only the
				// explicit overrides.
				WLFulfillmentPolicy policy = null;
				if (!string.IsNullOrWhiteSpace(listing.ShippingProfileId))
				{
					policy = await db.GetWLFulfillmentPolicyById(listing.CustomerId, listing.eBayUserId, listing.Site, listing.ShippingProfileId).ConfigureAwait(continueOnCapturedContext: false);
				}
				if (policy != null)
				{
					// Only flat-rate policies with more services than explicit overrides are
					// filled in. Every service whose SortOrder was not overridden gets an override
					// that copies the policy's costs. For example, domestic sort orders 1, 2 and 3
					// with one override at 2 add entries for 1 and 3, giving three domestic
					// overrides. A null SortOrder counts as 0.
					if (policy.DomesticShipping?.CostType == $"{ShippingCostTypeEnum.FLAT_RATE}" && policy.DomesticShipping.ShippingServices.Count > domesticPrioritiesOverriden.Count)
					{
						foreach (AccountApi.ShippingService service in policy.DomesticShipping.ShippingServices)
						{
							if (!domesticPrioritiesOverriden.Contains(service.SortOrder.GetValueOrDefault()))
							{
								ShippingServiceCostOverrideType singleOverride = new ShippingServiceCostOverrideType
								{
									ShippingServicePriority = service.SortOrder.GetValueOrDefault(),
									ShippingServicePrioritySpecified = true,
									ShippingServiceType = ShippingServiceType.Domestic,
									ShippingServiceTypeSpecified = true,
									ShippingServiceCost = new AmountType
									{
										Value = Convert.ToDouble(service.ShippingCost?.Value ?? "0", CultureInfo.InvariantCulture),
										currencyID = currencyCode
									},
									ShippingServiceAdditionalCost = new AmountType
									{
										Value = Convert.ToDouble(service.AdditionalShippingCost?.Value ?? "0", CultureInfo.InvariantCulture),
										currencyID = currencyCode
									}
								};
								overrides.Add(singleOverride);
							}
						}
					}
					// The international services are filled in the same way, against their own
					// list of overridden priorities.
					if (policy.IntlShipping?.CostType == $"{ShippingCostTypeEnum.FLAT_RATE}" && policy.IntlShipping.ShippingServices.Count > intlPrioritiesOverriden.Count)
					{
						foreach (AccountApi.ShippingService service in policy.IntlShipping.ShippingServices)
						{
							if (!intlPrioritiesOverriden.Contains(service.SortOrder.GetValueOrDefault()))
							{
								ShippingServiceCostOverrideType singleOverride = new ShippingServiceCostOverrideType
								{
									ShippingServicePriority = service.SortOrder.GetValueOrDefault(),
									ShippingServicePrioritySpecified = true,
									ShippingServiceType = ShippingServiceType.International,
									ShippingServiceTypeSpecified = true,
									ShippingServiceCost = new AmountType
									{
										Value = Convert.ToDouble(service.ShippingCost?.Value ?? "0", CultureInfo.InvariantCulture),
										currencyID = currencyCode
									},
									ShippingServiceAdditionalCost = new AmountType
									{
										Value = Convert.ToDouble(service.AdditionalShippingCost?.Value ?? "0", CultureInfo.InvariantCulture),
										currencyID = currencyCode
									}
								};
								overrides.Add(singleOverride);
							}
						}
					}
				}

				// A non-null but empty ShippingCostOverride still produces an empty override array
				// here, unless the policy adds entries.
				item.ShippingServiceCostOverrideList = overrides.ToArray();
			}

			if (listing.ShippingIrregular.HasValue)
			{
				item.ShippingPackageDetails ??= new ShipPackageDetailsType();
				item.ShippingPackageDetails.ShippingIrregular = listing.ShippingIrregular.Value;
				item.ShippingPackageDetails.ShippingIrregularSpecified = true;
			}

			// "None" means no package type is sent. Other names must match ShippingPackageCodeType
			// exactly, or Enum.Parse throws.
			if (!string.IsNullOrWhiteSpace(listing.ShippingPackage) && listing.ShippingPackage != "None")
			{
				item.ShippingPackageDetails ??= new ShipPackageDetailsType();
				item.ShippingPackageDetails.ShippingPackage = (ShippingPackageCodeType)Enum.Parse(typeof(ShippingPackageCodeType), listing.ShippingPackage);
				item.ShippingPackageDetails.ShippingPackageSpecified = true;
			}

			// The measurement system is defaulted before any package size or weight is built,
			// because each one parses it. US and eBayMotors default to English and every other
			// site to Metric, and the default is stored back on the listing.
			if (string.IsNullOrWhiteSpace(listing.MeasurementSystem))
			{
				if (listing.Site == SiteCodeType.US.ToString() || listing.Site == SiteCodeType.eBayMotors.ToString())
				{
					listing.MeasurementSystem = MeasurementSystemCodeType.English.ToString();
				}
				else
				{
					listing.MeasurementSystem = MeasurementSystemCodeType.Metric.ToString();
				}
			}

			// Each dimension and weight is sent only when it is above zero, and it uses the
			// listing's measurement system.
			if (listing.PackageLength.HasValue && listing.PackageLength.Value > 0m)
			{
				item.ShippingPackageDetails ??= new ShipPackageDetailsType();
				item.ShippingPackageDetails.PackageLength = new MeasureType
				{
					measurementSystem = (MeasurementSystemCodeType)Enum.Parse(typeof(MeasurementSystemCodeType), listing.MeasurementSystem),
					measurementSystemSpecified = true,
					Value = listing.PackageLength.Value
				};
			}

			if (listing.PackageWidth.HasValue && listing.PackageWidth.Value > 0m)
			{
				item.ShippingPackageDetails ??= new ShipPackageDetailsType();
				item.ShippingPackageDetails.PackageWidth = new MeasureType
				{
					measurementSystem = (MeasurementSystemCodeType)Enum.Parse(typeof(MeasurementSystemCodeType), listing.MeasurementSystem),
					measurementSystemSpecified = true,
					Value = listing.PackageWidth.Value
				};
			}

			// The listing's height goes into PackageDepth.
			if (listing.PackageHeight.HasValue && listing.PackageHeight.Value > 0m)
			{
				item.ShippingPackageDetails ??= new ShipPackageDetailsType();
				MeasureType depth = new MeasureType
				{
					measurementSystem = (MeasurementSystemCodeType)Enum.Parse(typeof(MeasurementSystemCodeType), listing.MeasurementSystem),
					measurementSystemSpecified = true,
					Value = listing.PackageHeight.Value
				};
				item.ShippingPackageDetails.PackageDepth = depth;
			}

			if (listing.WeightMajor.HasValue && listing.WeightMajor.Value > 0m)
			{
				item.ShippingPackageDetails ??= new ShipPackageDetailsType();
				item.ShippingPackageDetails.WeightMajor = new MeasureType
				{
					measurementSystem = (MeasurementSystemCodeType)Enum.Parse(typeof(MeasurementSystemCodeType), listing.MeasurementSystem),
					measurementSystemSpecified = true,
					Value = listing.WeightMajor.Value
				};
			}

			if (listing.WeightMinor.HasValue && listing.WeightMinor.Value > 0m)
			{
				item.ShippingPackageDetails ??= new ShipPackageDetailsType();
				item.ShippingPackageDetails.WeightMinor = new MeasureType
				{
					measurementSystem = (MeasurementSystemCodeType)Enum.Parse(typeof(MeasurementSystemCodeType), listing.MeasurementSystem),
					measurementSystemSpecified = true,
					Value = listing.WeightMinor.Value
				};
			}

			if (listing.eBayPlus.HasValue)
			{
				item.eBayPlus = listing.eBayPlus.Value;
				item.eBayPlusSpecified = true;
			}

			// A ConditionId that is not numeric is silently left out.
			if (!string.IsNullOrWhiteSpace(listing.ConditionId) && int.TryParse(listing.ConditionId, out int condIdPressed))
			{
				item.ConditionID = condIdPressed;
				item.ConditionIDSpecified = true;
			}

			if (listing.ConditionDescriptors != null)
			{
				item.ConditionDescriptors = listing.ConditionDescriptors;
			}

			if (!string.IsNullOrWhiteSpace(listing.ConditionDescription))
			{
				item.ConditionDescription = listing.ConditionDescription;
			}

			// SKU is copied even when it is null.
			item.SKU = listing.Sku;

			if (!string.IsNullOrWhiteSpace(listing.UPC))
			{
				item.ProductListingDetails ??= new ProductListingDetailsType();
				item.ProductListingDetails.UPC = listing.UPC;
			}

			// ISBN takes precedence over ISBN_13, and both go into the same ISBN field.
			if (!string.IsNullOrWhiteSpace(listing.ISBN) || !string.IsNullOrWhiteSpace(listing.ISBN_13))
			{
				item.ProductListingDetails ??= new ProductListingDetailsType();
				if (!string.IsNullOrWhiteSpace(listing.ISBN))
				{
					item.ProductListingDetails.ISBN = listing.ISBN;
				}
				else
				{
					item.ProductListingDetails.ISBN = listing.ISBN_13;
				}
			}

			if (!string.IsNullOrWhiteSpace(listing.EAN))
			{
				item.ProductListingDetails ??= new ProductListingDetailsType();
				item.ProductListingDetails.EAN = listing.EAN;
			}

			// When a brand has no MPN, the MPN defaults to DoesNotApply, written back to the
			// listing. With variations, the default is skipped if "MPN" is one of the variation
			// names, because each variation then sends its own MPN at 739.
			if (!string.IsNullOrWhiteSpace(listing.Brand) && string.IsNullOrWhiteSpace(listing.MPN))
			{
				if (listing.Variations == null || listing.Variations.Count == 0)
				{
					listing.MPN = DoesNotApply;
				}
				else
				{
					bool mpnFoundInVariations = false;
					foreach (NameAndValues nameAndValues in listing.ValuesSelectedForEachVariationName)
					{
						if (nameAndValues.Name == "MPN")
						{
							mpnFoundInVariations = true;
							break;
						}
					}
					if (!mpnFoundInVariations)
					{
						listing.MPN = DoesNotApply;
					}
				}
			}

			if (!string.IsNullOrWhiteSpace(listing.Brand))
			{
				item.ProductListingDetails ??= new ProductListingDetailsType();
				item.ProductListingDetails.BrandMPN ??= new BrandMPNType();
				item.ProductListingDetails.BrandMPN.Brand = listing.Brand;
				// A null MPN still becomes DoesNotApply here, so the variation check above only
				// leaves a blank non-null MPN in place.
				item.ProductListingDetails.BrandMPN.MPN = listing.MPN ?? DoesNotApply;
			}

			// Specifics are grouped by name, matched case-sensitively, in first-seen order.
			// Color=Red followed by Color=Blue becomes one Color entry with [Red, Blue]. Specifics
			// flagged IsUsedByVariations are left to the variation specifics instead.
			if (listing.ItemSpecifics != null && listing.ItemSpecifics.Count > 0)
			{
				List<NameValueListType> itemSpecifics = new List<NameValueListType>();
				Dictionary<string, NameValueListType> itemSpecificNameMap = new Dictionary<string, NameValueListType>();
				foreach (ListingItemSpecific itemSpecific in listing.ItemSpecifics)
				{
					if (!itemSpecific.IsUsedByVariations)
					{
						if (!itemSpecificNameMap.TryGetValue(itemSpecific.Name, out var itemSpecificValue))
						{
							itemSpecificValue = new NameValueListType
							{
								Name = itemSpecific.Name,
								Value = new string[1] { itemSpecific.Value }
							};
							itemSpecificNameMap.Add(itemSpecific.Name, itemSpecificValue);
							itemSpecifics.Add(itemSpecificValue);
						}
						else
						{
							// The array is rebuilt for each extra value, so several values for one
							// name simply keep appending in order.
							List<string> versList = new List<string>(itemSpecificValue.Value);
							versList.Add(itemSpecific.Value);
							itemSpecificValue.Value = versList.ToArray();
						}
					}
				}
				item.ItemSpecifics = itemSpecifics.ToArray();
			}
			else
			{
				// No specifics at all asks for the field to be deleted. If every specific is used
				// by variations, an empty array is sent instead.
				deletedFields.Add("item.ItemSpecifics");
			}

			// Each variation keeps its SKU and always sends Quantity. StartPrice and
			// UnitsAvailable are sent only when above zero. specificsSet gathers the distinct
			// values for each name across all variations: S/Red and M/Red give Size [S, M] and
			// Color [Red].
			if (listing.Variations != null && listing.Variations.Count > 0)
			{
				item.Variations = new VariationsType();
				List<VariationType> variationsList = new List<VariationType>();
				Dictionary<string, List<string>> specificsSet = new Dictionary<string, List<string>>();
				foreach (ListingVariation listingVariation in listing.Variations)
				{
					VariationType variation = new VariationType
					{
						SKU = listingVariation.SKU
					};
					if (listingVariation.StartPrice.HasValue && listingVariation.StartPrice.Value > 0m)
					{
						variation.StartPrice = new AmountType
						{
							currencyID = currencyCode,
							Value = (double)listingVariation.StartPrice.Value
						};
					}

					variation.Quantity = listingVariation.Quantity;
					variation.QuantitySpecified = true;
					if (listingVariation.UnitsAvailable.HasValue && listingVariation.UnitsAvailable.Value > 0)
					{
						variation.UnitsAvailable = listingVariation.UnitsAvailable.Value;
						variation.UnitsAvailableSpecified = true;
					}

					// Each identifier below replaces VariationProductListingDetails with a new
					// object, so only the last one present among UPC, ISBN, EAN and MPN is kept.
					// With both UPC and EAN set, only EAN is sent.
					if (!string.IsNullOrWhiteSpace(listingVariation.UPC))
					{
						variation.VariationProductListingDetails = new VariationProductListingDetailsType
						{
							UPC = listingVariation.UPC
						};
					}
					if (!string.IsNullOrWhiteSpace(listingVariation.ISBN))
					{
						variation.VariationProductListingDetails = new VariationProductListingDetailsType
						{
							ISBN = listingVariation.ISBN
						};
					}
					if (!string.IsNullOrWhiteSpace(listingVariation.EAN))
					{
						variation.VariationProductListingDetails = new VariationProductListingDetailsType
						{
							EAN = listingVariation.EAN
						};
					}
					if (!string.IsNullOrWhiteSpace(listingVariation.MPN))
					{
						variation.VariationProductListingDetails = new VariationProductListingDetailsType
						{
							NameValueList = new NameValueListType[1] { new NameValueListType() }
						};
						variation.VariationProductListingDetails.NameValueList[0].Name = "MPN";
						variation.VariationProductListingDetails.NameValueList[0].Value = new string[] { listingVariation.MPN };
					}

					List<NameValueListType> variationSpecifics = new List<NameValueListType>();
					foreach (NameAndValue nav in listingVariation.NamesAndValues)
					{
						NameValueListType tstListNameValue = new NameValueListType
						{
							Name = nav.Name,
							Value = new string[1] { nav.Value }
						};
						variationSpecifics.Add(tstListNameValue);
						// A value already in the name's list is not added again, so the list holds
						// distinct values in first-seen order.
						if (specificsSet.TryGetValue(nav.Name, out var valList))
						{
							if (!valList.Contains(nav.Value))
							{
								valList.Add(nav.Value);
							}
						}
						else
						{
							specificsSet.Add(nav.Name, new List<string>(1) { nav.Value });
						}
					}

					variation.VariationSpecifics = variationSpecifics.ToArray();
					variationsList.Add(variation);
				}

				item.Variations.Variation = variationsList.ToArray();
				// All variation pictures go into one PicturesType, keyed by
				// PictureVariationSpecificName, with one set per specific value. URLs follow the
				// same local-first rule as the main pictures. A set with no URLs is still added,
				// with an empty array.
				if (listing.VariationPictures != null && listing.VariationPictures.Count > 0)
				{
					List<PicturesType> variationPictures = new List<PicturesType>();
					List<VariationSpecificPictureSetType> setOfPictures = new List<VariationSpecificPictureSetType>();
					foreach (ListingVariationPicture variationPicture in listing.VariationPictures)
					{
						VariationSpecificPictureSetType variationSpecificPictureSet = new VariationSpecificPictureSetType
						{
							VariationSpecificValue = variationPicture.VariationSpecificValue
						};
						List<string> pictureUrls = new List<string>();
						foreach (Picture picture in variationPicture.Pictures)
						{
							if (!string.IsNullOrWhiteSpace(picture.UploadedPathLocal))
							{
								string url = picture.UploadedPathLocal.Replace(" ", "%20");
								pictureUrls.Add(url);
							}
							else if (!string.IsNullOrWhiteSpace(picture.UploadedPath))
							{
								string url = picture.UploadedPath.Replace(" ", "%20");
								pictureUrls.Add(url);
							}
						}
						variationSpecificPictureSet.PictureURL = pictureUrls.ToArray();
						setOfPictures.Add(variationSpecificPictureSet);
					}

					PicturesType picturesForVariation = new PicturesType
					{
						VariationSpecificName = listing.PictureVariationSpecificName,
						VariationSpecificPictureSet = setOfPictures.ToArray()
					};
					variationPictures.Add(picturesForVariation);
					item.Variations.Pictures = variationPictures.ToArray();
				}
				// The name-to-values map gathered from the variations becomes
				// VariationSpecificsSet, which sets out the values each variation name can take.
				List<NameValueListType> variationSpecificsSet = new List<NameValueListType>();
				foreach (string varSpecsName in specificsSet.Keys)
				{
					NameValueListType nameValue = new NameValueListType
					{
						Name = varSpecsName,
						Value = specificsSet[varSpecsName].ToArray()
					};
					variationSpecificsSet.Add(nameValue);
				}
				item.Variations.VariationSpecificsSet = variationSpecificsSet.ToArray();
			}

			// The compatibility list is always sent with ReplaceAll, even when no compatibilities
			// follow, so the whole list is replaced by what is built here.
			item.ItemCompatibilityList = new ItemCompatibilityListType
			{
				ReplaceAll = true,
				ReplaceAllSpecified = true
			};
			// Compatibility names are mapped to the search names of the vehicle type that belongs
			// to the primary category. A name matching either Name or DisplayName, ignoring case,
			// takes the canonical Name, so "make" can become "Make". The first match wins, and
			// names with no match are kept unchanged.
			if (!string.IsNullOrWhiteSpace(listing.PrimaryCategoryId))
			{
				string vehicleType = await db.GetCompatibleVehicleTypeAsync(listing.Site, listing.PrimaryCategoryId).ConfigureAwait(continueOnCapturedContext: false);
				List<eBayCompatibilitySearchName> searchNames = await db.GeteBayCompatibilitySearchNamesByVehicleTypeAsync(listing.Site, vehicleType).ConfigureAwait(continueOnCapturedContext: false);
				List<ListingCompatibility> compatibilities = await db.GetListingCompatibilitiesByIdAsync(customerId, listing.ListingId, listing.IsTemplate).ConfigureAwait(continueOnCapturedContext: false);
				if (compatibilities != null && compatibilities.Count > 0)
				{
					List<ItemCompatibilityType> itemCompatibilities = new List<ItemCompatibilityType>();
					foreach (ListingCompatibility listingCompatibility in compatibilities)
					{
						ItemCompatibilityType itemCompatibility = new ItemCompatibilityType();
						List<NameValueListType> nameValues = new List<NameValueListType>();
						for (int j = 0; j < listingCompatibility.CompatibilityValues.Count; j++)
						{
							string name = listingCompatibility.CompatibilityValues[j].Name;
							foreach (eBayCompatibilitySearchName nm in searchNames)
							{
								if (nm.Name.ToLower() == name.ToLower() || nm.DisplayName.ToLower() == name.ToLower())
								{
									name = nm.Name;
									break;
								}
							}
							NameValueListType nameValue = new NameValueListType
							{
								Name = name,
								Value = new string[1] { listingCompatibility.CompatibilityValues[j].Value }
							};
							nameValues.Add(nameValue);
						}
						itemCompatibility.NameValueList = nameValues.ToArray();
						itemCompatibility.CompatibilityNotes = listingCompatibility.CompatibilityNotes;
						itemCompatibilities.Add(itemCompatibility);
					}
					item.ItemCompatibilityList.Compatibility = itemCompatibilities.ToArray();
				}
			}

			// With no video ids, the video field is only deleted for listings refreshed after a
			// fixed UTC cutoff. Older listings send nothing and delete nothing.
			if (listing.VideoIds == null || listing.VideoIds.Length == 0)
			{
				DateTime videosWereReintroducedOnDate2 = new DateTime(2023, 5, 7);
				videosWereReintroducedOnDate2 = DateTime.SpecifyKind(videosWereReintroducedOnDate2, DateTimeKind.Utc);
				if (listing.DateLastRefreshed.HasValue && listing.DateLastRefreshed > videosWereReintroducedOnDate2)
				{
					deletedFields.Add("Item.VideoDetails.VideoID");
				}
			}
			else
			{
				item.VideoDetails = listing.VideoIds;
			}

			// A positive original retail price adds DiscountPriceInfo with the STP pricing
			// treatment, in the listing's currency.
			if (listing.OriginalRetailPrice.HasValue && listing.OriginalRetailPrice.Value > 0m)
			{
				item.DiscountPriceInfo = new DiscountPriceInfoType
				{
					OriginalRetailPrice = new AmountType
					{
						Value = (double)listing.OriginalRetailPrice.Value,
						currencyID = currencyCode
					},
					PricingTreatment = PricingTreatmentCodeType.STP,
					PricingTreatmentSpecified = true
				};
			}

			// The listing may have been changed along the way, so callers that save it keep the
			// generated ids and defaults.
			return item;
		}
	}
}
