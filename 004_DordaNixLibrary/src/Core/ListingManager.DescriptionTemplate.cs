/*
 * Fills an HTML listing description template by replacing [[Tag]] placeholders with listing data,
 * and also deletes listings and builds listings from marketplace items.
 * ExpandDescriptionTemplateAsync drives the template path. It first reads the condition and
 * business name from the database, but only when their tags occur. It then replaces fixed tags,
 * custom fields, policy texts, item specifics, pictures and finally the customer's own stored
 * tags, each step working on the string the previous one returned. GetTagReplacementString shapes
 * most values, usually wrapping them in BeginTag/EndTag HTML comments. A separate helper appends a
 * logo block to a description unless a creator marker is already present, and the deletion and
 * item methods use the instance members db and localizer.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.Localization;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using Ebay.Api.Shipping;

namespace DordaNix.Library.Core
{
    public partial class ListingManager
    {
        /// <summary>
        /// Appends the logo block to a description and returns the result. Null, empty or
        /// whitespace input is treated as empty, so the result is then the block alone. The block
        /// itself carries a creator marker, so calling this again on its own output does not add a
        /// second block.
        /// </summary>
        private static string InsertDordaNixLogo(string description)
        {
            if (string.IsNullOrWhiteSpace(description))
            {
                description = String.Empty;
            }

            // The block sits between the shared start and end logo comments. It stamps the current
            // UTC time in full date-time format inside an HTML comment, so the text differs on
            // every call.
            string wlHtmlString = $"{DordaNix.Library.Types.SharedNonUIConstants.StartLogoComment1}" +
                   $"<table align=\"center\" style=\"border-spacing: 0px;\" width:\"100%\"; >" +
                   $"<tr>" +
                   $"<td>" +
                   $"<div id=\"ds_div\">" +
                   $"<!-- Created by: DordaNix Desktop App on {DateTime.UtcNow:F} -->" +
                   $"<style>img{{max-width:100%}}</style>" +
                   $"<meta name=\"viewport\" content=\"width=device-width, initial-scale=1.0\"/>" +
                   $"<div style=\"font-size:12px;clear:both\" align=\"center\">" +
                   $"<img src=\"https://seller-tools.example/wp-content/uploads/2022/02/header-logo.png\" margin-bottom=\"5px;\" align=\"absbottom\" border=\"0\" alt=\"Powered by DordaNix Desktop App\" longdesc=\"https://seller-tools.example/wp-content/uploads/2022/02/header-logo.png\"/>" +
                   $"<br />Powered by DordaNix Desktop App<" +
                   $"/div>" +
                   $"</div>" +
                   $"</td>" +
                   $"</tr>" +
                   $"</table>" +
                   $"{DordaNix.Library.Types.SharedNonUIConstants.EndLogoComment1}";

            if (!HasDordaNixLogo(description))
            {
                description += wlHtmlString;
            }

            return description;
        }

        /// <summary>
        /// Detects an existing block by either of two creator markers, compared with the current
        /// culture. The description must not be null; the caller ensures this by normalising it to
        /// empty first.
        /// </summary>
        private static bool HasDordaNixLogo(string description)
        {
            return description.Contains("Created by: DordaNix Online App", StringComparison.CurrentCulture) ||
                   description.Contains("Created by: DordaNix Desktop App", StringComparison.CurrentCulture);
        }

        /// <summary>
        /// Returns the template with its placeholders filled from the listing. It also writes a
        /// default MeasurementSystem back to the listing when that field was blank. The customer's
        /// stored tags run last, so their HTML passes through none of the built-in steps, and a
        /// stored tag that shares a built-in name finds nothing left to replace.
        /// </summary>
        public static async Task<string> ExpandDescriptionTemplateAsync(IDbManager db, string customerId, string htmlContent, Listing listing)
        {
            // Both lookups run against the unexpanded template. When their tag is absent they skip
            // the database entirely and return an empty string.
            var condition = await GetConditionValueAsync(db, htmlContent, listing).ConfigureAwait(false);
            var busName = await GetBusinessNameAsync(db, customerId, htmlContent, listing).ConfigureAwait(false);
            // A blank measurement system defaults from the site: US and eBayMotors get English
            // units, and every other site gets metric.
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
            string majorWeightUnit, minorWeightUnit;
            // The comparison is exact and case-sensitive, so any value other than the English enum
            // name, including one set by the caller, selects kg and gm.
            if (listing.MeasurementSystem.Equals(MeasurementSystemCodeType.English.ToString()))
            {
                majorWeightUnit = "lbs";
                minorWeightUnit = "oz";
            }
            else
            {
                majorWeightUnit = "kg";
                minorWeightUnit = "gm";
            }
            // Example: English with WeightMajor 2 and WeightMinor 5 gives "2 lbs 5 oz". A null
            // part interpolates as empty, leaving only its unit word.
            var formattedWeight = $"{listing.WeightMajor} {majorWeightUnit} {listing.WeightMinor} {minorWeightUnit}";

            // Each fixed tag is replaced at every occurrence. A null or blank field still yields
            // the begin/end comment pair around nothing, so the tag vanishes from the rendered
            // page.
            htmlContent = htmlContent.Replace("[[Title]]", GetTagReplacementString("Title", listing.Title));
            htmlContent = htmlContent.Replace("[[SubTitle]]", GetTagReplacementString("SubTitle", listing.SubTitle));
            htmlContent = htmlContent.Replace("[[Description]]", GetTagReplacementString("Description", listing.Description));
            htmlContent = htmlContent.Replace("[[Condition]]", GetTagReplacementString("Condition", condition));
            htmlContent = htmlContent.Replace("[[ConditionDescription]]", GetTagReplacementString("ConditionDescription", listing.ConditionDescription));
            htmlContent = htmlContent.Replace("[[BusName]]", GetTagReplacementString("BusName", busName));
            htmlContent = htmlContent.Replace("[[SKU]]", GetTagReplacementString("SKU", listing.Sku));
            // SKU_VALUE inserts the bare SKU with no comment wrapper, unlike [[SKU]].
            htmlContent = htmlContent.Replace("[[SKU_VALUE]]", GetTagReplacementString("SKU_VALUE", listing.Sku, true));

            htmlContent = htmlContent.Replace("[[ASIN]]", GetTagReplacementString("ASIN", listing.ASIN));
            htmlContent = htmlContent.Replace("[[Mfg]]", GetTagReplacementString("Mfg", listing.Mfg));
            htmlContent = htmlContent.Replace("[[AmznTitle]]", GetTagReplacementString("AmznTitle", listing.AmznTitle));
            htmlContent = htmlContent.Replace("[[AmznDescription]]", GetTagReplacementString("AmznDescription", listing.AmznDescription));
            htmlContent = htmlContent.Replace("[[Bullet1]]", GetTagReplacementString("Bullet1", listing.Bullet1));
            htmlContent = htmlContent.Replace("[[Bullet2]]", GetTagReplacementString("Bullet2", listing.Bullet2));
            htmlContent = htmlContent.Replace("[[Bullet3]]", GetTagReplacementString("Bullet3", listing.Bullet3));
            htmlContent = htmlContent.Replace("[[Bullet4]]", GetTagReplacementString("Bullet4", listing.Bullet4));
            htmlContent = htmlContent.Replace("[[Bullet5]]", GetTagReplacementString("Bullet5", listing.Bullet5));
            htmlContent = htmlContent.Replace("[[Platinum1]]", GetTagReplacementString("Platinum1", listing.Platinum1));
            htmlContent = htmlContent.Replace("[[Platinum2]]", GetTagReplacementString("Platinum2", listing.Platinum2));
            htmlContent = htmlContent.Replace("[[Platinum3]]", GetTagReplacementString("Platinum3", listing.Platinum3));
            htmlContent = htmlContent.Replace("[[Platinum4]]", GetTagReplacementString("Platinum4", listing.Platinum4));
            htmlContent = htmlContent.Replace("[[Platinum5]]", GetTagReplacementString("Platinum5", listing.Platinum5));
            htmlContent = htmlContent.Replace("[[Keyword1]]", GetTagReplacementString("Keyword1", listing.Keyword1));
            htmlContent = htmlContent.Replace("[[Keyword2]]", GetTagReplacementString("Keyword2", listing.Keyword2));
            htmlContent = htmlContent.Replace("[[Keyword3]]", GetTagReplacementString("Keyword3", listing.Keyword3));
            htmlContent = htmlContent.Replace("[[Keyword4]]", GetTagReplacementString("Keyword4", listing.Keyword4));
            htmlContent = htmlContent.Replace("[[Keyword5]]", GetTagReplacementString("Keyword5", listing.Keyword5));
            htmlContent = htmlContent.Replace("[[GenericKeywords]]", GetTagReplacementString("GenericKeywords", listing.GenericKeywords));
            htmlContent = htmlContent.Replace("[[Tags]]", GetTagReplacementString("Tags", listing.Tags));
            htmlContent = htmlContent.Replace("[[Vendor]]", GetTagReplacementString("Vendor", listing.Vendor));

            // Unset nullable numbers become an empty string. The PackageDepth tag is filled from
            // PackageHeight.
            htmlContent = htmlContent.Replace("[[PackageLength]]", GetTagReplacementString("PackageLength", listing.PackageLength.HasValue ? listing.PackageLength.Value.ToString() : ""));
            htmlContent = htmlContent.Replace("[[PackageWidth]]", GetTagReplacementString("PackageWidth", listing.PackageWidth.HasValue ? listing.PackageWidth.Value.ToString() : ""));
            htmlContent = htmlContent.Replace("[[PackageDepth]]", GetTagReplacementString("PackageDepth", listing.PackageHeight.HasValue ? listing.PackageHeight.Value.ToString() : ""));

            htmlContent = htmlContent.Replace("[[WeightMajor]]", GetTagReplacementString("WeightMajor", listing.WeightMajor.HasValue ? listing.WeightMajor.Value.ToString() : ""));
            htmlContent = htmlContent.Replace("[[WeightMinor]]", GetTagReplacementString("WeightMinor", listing.WeightMinor.HasValue ? listing.WeightMinor.Value.ToString() : ""));
            htmlContent = htmlContent.Replace("[[FormattedWeight]]", GetTagReplacementString("FormattedWeight", formattedWeight));

            htmlContent = htmlContent.Replace("[[eBayUserID]]", GetTagReplacementString("eBayUserID", listing.eBayUserId));

            htmlContent = htmlContent.Replace("[[FixedPrice]]", GetTagReplacementString("FixedPrice", listing.StartPrice.HasValue ? listing.StartPrice.Value.ToString() : ""));

            // Custom fields are expanded before item specifics, so any tag ending in the " (Custom
            // Field)]]" suffix is consumed here and never reaches the IS: scan.
            htmlContent = ExpandProductCustomFields(htmlContent, listing.CustomFields);


            // Policy texts need both the seller id and the site. Each policy is fetched only when
            // its profile id is set, and a policy left null keeps its tag in the output as
            // written.
            if (!string.IsNullOrWhiteSpace(listing.eBayUserId) && !string.IsNullOrWhiteSpace(listing.Site))
            {
                WLPaymentPolicy? paymentPolicy = null;
                WLFulfillmentPolicy? fulfillmentPolicy = null;
                WLReturnPolicy? returnPolicy = null;

                if (!String.IsNullOrWhiteSpace(listing.PaymentProfileId))
                {
                    paymentPolicy = await db.GetWLPaymentPolicyById(customerId, listing.eBayUserId, listing.Site, listing.PaymentProfileId).ConfigureAwait(false);
                }

                if (!String.IsNullOrWhiteSpace(listing.ShippingProfileId))
                {
                    fulfillmentPolicy = await db.GetWLFulfillmentPolicyById(customerId, listing.eBayUserId, listing.Site, listing.ShippingProfileId).ConfigureAwait(false);
                }

                if (!String.IsNullOrWhiteSpace(listing.ReturnProfileId))
                {
                    returnPolicy = await db.GetWLReturnPolicyById(customerId, listing.eBayUserId, listing.Site, listing.ReturnProfileId).ConfigureAwait(false);
                }

                htmlContent = ExpandPolicyDescriptions(htmlContent, paymentPolicy, fulfillmentPolicy, returnPolicy);
            }

            // Item specifics, the whole-table tag and pictures are expanded in that order, each
            // step receiving the string the previous step produced.
            htmlContent = ExpandItemSpecifics(htmlContent, listing.ItemSpecifics);
            htmlContent = RenderAllItemSpecificsAsHtmlTable(htmlContent, listing);
            htmlContent = ExpandAllPictures(htmlContent, listing.Pictures);

            // The customer's stored tags are applied in the order the database returns them. Each
            // tag's HTMLContent goes through the same wrapper as the built-in values.
            var tags = await db.GetAllUserDescriptionTemplateTagsAsync(customerId).ConfigureAwait(false);
            foreach (var tag in tags)
            {
                var tagName = tag.TagName;
                var replaceWith = tag.HTMLContent;
                htmlContent = htmlContent.Replace("[[" + tagName + "]]", GetTagReplacementString(tagName, replaceWith));
            }

            return htmlContent;
        }

        /// <summary>
        /// Returns the business name of the seller account for the listing's seller id. It returns
        /// empty when the template has no [[BusName]] tag, the seller id is blank or no account is
        /// found.
        /// </summary>
        private static async Task<string> GetBusinessNameAsync(IDbManager db, string customerId, string htmlContent, Listing listing)
        {
            if (!htmlContent.Contains("[[BusName]]", StringComparison.CurrentCulture))
            {
                return string.Empty;
            }

            if (!string.IsNullOrWhiteSpace(listing.eBayUserId))
            {
                var eBaySellerAccount = await db.GeteBaySellerAccountAsync(customerId, listing.eBayUserId).ConfigureAwait(false);
                if (eBaySellerAccount != null)
                {
                    return eBaySellerAccount.BusinessName;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Resolves the display name of listing.ConditionId from the category features. It returns
        /// empty when the template has no [[Condition]] tag or no entry matches.
        /// </summary>
        private static async Task<string> GetConditionValueAsync(IDbManager db, string htmlContent, Listing listing)
        {
            if (!htmlContent.Contains("[[Condition]]", StringComparison.CurrentCulture))
            {
                return string.Empty;
            }

            var condition = string.Empty;
            var conditionValues = string.Empty;

            // Walks up the category tree from the primary category until a category carries
            // condition values. The walk ends when values are found, when category "0" has been
            // checked, or when a category lookup returns null. A category that is its own parent
            // counts as the top and sends the walk to "0" for one last feature lookup.
            var categoryId = listing.PrimaryCategoryId;
            while (true)
            {
                eBayCategoryFeature? categoryFeature = null;
                // With a blank site or category id no lookup is made. Both results stay null, so
                // the loop ends at the category null check.
                if (!String.IsNullOrWhiteSpace(listing.Site) && !String.IsNullOrWhiteSpace(categoryId))
                {
                    categoryFeature = await db.GeteBayCategoryFeatureByIdAsync(listing.Site, categoryId).ConfigureAwait(false);
                }

                if (categoryFeature != null && !string.IsNullOrWhiteSpace(categoryFeature.ConditionValues))
                {
                    conditionValues = categoryFeature.ConditionValues;
                    break;
                }
                if (categoryId == "0")
                {
                    break;
                }

                eBayCategory? category = null;
                if (!String.IsNullOrWhiteSpace(listing.Site) && !String.IsNullOrWhiteSpace(categoryId))
                {
                    category = await db.GeteBayCategoryByIdAsync(listing.Site, categoryId).ConfigureAwait(false);
                }

                if (category == null)
                {
                    break;
                }

                if (categoryId != category.CategoryParentId)
                {
                    categoryId = category.CategoryParentId;
                }
                else
                {
                    categoryId = "0";
                }
            }


            // The condition list is read after the IDsAndNames= marker and split on ";|;" into
            // entries, each an id and a name separated by a comma. Example:
            // "...IDsAndNames=1000,New;|;3000,Used" with ConditionId "3000" gives "Used". The
            // first matching id wins.
            var nameAndValuesPrefixString = "IDsAndNames=";
            if (!string.IsNullOrWhiteSpace(conditionValues))
            {
                var found = conditionValues.IndexOf(nameAndValuesPrefixString);
                if (found != -1)
                {
                    // Keeps everything from just after the marker to the end of the string.
                    conditionValues = conditionValues.Substring(found + nameAndValuesPrefixString.Length, conditionValues.Length - (found + nameAndValuesPrefixString.Length));

                    var namesAndValues = conditionValues.Split(";|;", StringSplitOptions.RemoveEmptyEntries);
                    foreach (var keyvalueString in namesAndValues)
                    {
                        var keyvalue = keyvalueString.Split(',', StringSplitOptions.RemoveEmptyEntries);
                        if (listing.ConditionId == keyvalue[0])
                        {
                            condition = keyvalue[1];
                            break;
                        }
                    }
                }
            }

            return condition;
        }

        /// <summary>
        /// Replaces every occurrence of each policy description tag with that policy's PolicyDesc,
        /// inserted as-is with no comment wrapper. A null policy leaves its tag as written.
        /// </summary>
        private static string ExpandPolicyDescriptions(string htmlContent, WLPaymentPolicy? paymentPolicy, WLFulfillmentPolicy? fulfillmentPolicy, WLReturnPolicy? returnPolicy)
        {
            if (paymentPolicy is not null)
            {
                string tagToBeReplaced;
                tagToBeReplaced = "[[PaymentPolicyDescription]]";
                int beginIndex;
                // Each pass rebuilds the string around the first remaining tag and searches again
                // from the start, stopping once no tag is left.
                while ((beginIndex = htmlContent.IndexOf(tagToBeReplaced)) != -1)
                {
                    var firstPart = htmlContent.Substring(0, beginIndex);
                    var secondPart = htmlContent.Substring(beginIndex + tagToBeReplaced.Length, htmlContent.Length - (beginIndex + tagToBeReplaced.Length));
                    htmlContent = firstPart + paymentPolicy.PolicyDesc + secondPart;
                }
            }

            if (fulfillmentPolicy is not null)
            {
                string tagToBeReplaced;
                tagToBeReplaced = "[[ShippingPolicyDescription]]";
                int beginIndex;
                while ((beginIndex = htmlContent.IndexOf(tagToBeReplaced)) != -1)
                {
                    var firstPart = htmlContent.Substring(0, beginIndex);
                    var secondPart = htmlContent.Substring(beginIndex + tagToBeReplaced.Length, htmlContent.Length - (beginIndex + tagToBeReplaced.Length));
                    htmlContent = firstPart + fulfillmentPolicy.PolicyDesc + secondPart;
                }
            }

            if (returnPolicy is not null)
            {
                string tagToBeReplaced;
                tagToBeReplaced = "[[ReturnPolicyDescription]]";
                int beginIndex;
                while ((beginIndex = htmlContent.IndexOf(tagToBeReplaced)) != -1)
                {
                    var firstPart = htmlContent.Substring(0, beginIndex);
                    var secondPart = htmlContent.Substring(beginIndex + tagToBeReplaced.Length, htmlContent.Length - (beginIndex + tagToBeReplaced.Length));
                    htmlContent = firstPart + returnPolicy.PolicyDesc + secondPart;
                }
            }
            return htmlContent;
        }

        /// <summary>
        /// Expands tags of the form [[Name (Custom Field)]] from the listing's custom fields,
        /// matching Name exactly against field names. Example: with field Color=Red, "[[Color
        /// (Custom Field)]]" becomes "Red", inserted as-is. A name with no matching field becomes
        /// empty. When there are no custom fields the tags are left in place.
        /// </summary>
        private static string ExpandProductCustomFields(string htmlContent, List<NameAndValue>? customFields)
        {
            var emptyTag = " (Custom Field)]]";
            if (!htmlContent.Contains(emptyTag, StringComparison.CurrentCulture))
            {
                return htmlContent;
            }

            if (customFields is null || customFields.Count == 0)
            {
                return htmlContent;
            }

            // Field names must be unique, because Dictionary.Add throws on a repeated key.
            Dictionary<string, string> itemSpecificsLookupDictionary = new Dictionary<string, string>();
            foreach (var itemSpecific in customFields)
            {
                itemSpecificsLookupDictionary.Add(itemSpecific.Name!, itemSpecific.Value!);
            }

            int emptyTagIndex;
            while ((emptyTagIndex = htmlContent.IndexOf(emptyTag)) != -1)
            {
                var firstPart = htmlContent.Substring(0, emptyTagIndex);
                var secondPart = htmlContent.Substring(emptyTagIndex + emptyTag.Length, htmlContent.Length - (emptyTagIndex + emptyTag.Length));
                // The name starts at the last "[[" before the suffix, so "[[A]] [[B (Custom
                // Field)]]" resolves to B. With no "[[" before the suffix the loop stops and the
                // remaining tags stay.
                var beginIndex = firstPart.LastIndexOf("[[");
                if (beginIndex == -1)
                {
                    break;
                }

                var name = firstPart.Substring(beginIndex + 2, firstPart.Length - (beginIndex + 2));
                firstPart = firstPart.Substring(0, beginIndex);


                var value = string.Empty;
                if (itemSpecificsLookupDictionary.TryGetValue(name, out string? outValue))
                {
                    value = outValue;
                }

                htmlContent = firstPart + value + secondPart;
            }
            return htmlContent;
        }

        /// <summary>
        /// Expands every [[IS:Name]] tag to the value of the item specific with that exact name,
        /// inserted as-is. Specifics used by variations are left out of the lookup. Their tags
        /// therefore become empty, as do tags for unknown names and all tags when the list is null.
        /// </summary>
        private static string ExpandItemSpecifics(string htmlContent, List<ListingItemSpecific>? itemSpecifics)
        {
            var prefix = "[[IS:";
            if (!htmlContent.Contains(prefix, StringComparison.CurrentCulture))
            {
                return htmlContent;
            }

            Dictionary<string, string> itemSpecificsLookupDictionary = new Dictionary<string, string>();
            foreach (var itemSpecific in itemSpecifics ?? new List<ListingItemSpecific>())
            {
                if (!itemSpecific.IsUsedByVariations)
                {
                    // Names must be unique among non-variation specifics, because Add throws on a
                    // repeated key.
                    itemSpecificsLookupDictionary.Add(itemSpecific.Name, itemSpecific.Value);
                }
            }

            int beginIndex;
            while ((beginIndex = htmlContent.IndexOf(prefix)) != -1)
            {
                var firstPart = htmlContent.Substring(0, beginIndex);
                var secondPart = htmlContent.Substring(beginIndex + prefix.Length, htmlContent.Length - (beginIndex + prefix.Length));

                // An IS: prefix with no closing "]]" after it stops the loop and stays in the
                // text.
                var endOfItemSpecificIndex = secondPart.IndexOf("]]");
                if (endOfItemSpecificIndex == -1)
                {
                    break;
                }
                var itemSpecificName = secondPart.Substring(0, endOfItemSpecificIndex);

                var value = string.Empty;
                if (itemSpecificsLookupDictionary.TryGetValue(itemSpecificName, out string? outValue))
                {
                    value = outValue;
                }

                htmlContent = firstPart + value + secondPart.Substring(endOfItemSpecificIndex + 2, secondPart.Length - (endOfItemSpecificIndex + 2));

            }
            return htmlContent;
        }

        /// <summary>
        /// Replaces the first [[ItemSpecifics]] tag with a two-column HTML table of the
        /// non-variation specifics; any further occurrences of the tag stay as written. Row shading
        /// alternates starting with the first row, so rows 1, 3 and 5 get the light grey
        /// background.
        /// </summary>
        private static string RenderAllItemSpecificsAsHtmlTable(string htmlContent, Listing listing)
        {
            var itemSpecificsTag = "[[ItemSpecifics]]";
            if (!htmlContent.Contains(itemSpecificsTag, StringComparison.CurrentCulture))
            {
                return htmlContent;
            }

            var tableStyle = "class=\"JA_IS_c1\"";
            var cellStyle = "class=\"JA_IS_c2\"";
            var itemSpecificStyle = "style=\"background:lightgrey;\"";
            var itemNameStyle = "class=\"istd1\"";
            var itemValueStyle = "class=\"istd2\"";

            var sb = new System.Text.StringBuilder();
            sb.AppendLine($"<table border=\"1\" cellpadding=\"15\" cellspacing=\"0\">");
            sb.AppendLine($"<col {tableStyle} />");
            sb.AppendLine($"<col {cellStyle} />");

            var alternateBgColor = true;
            foreach (var itemSpecific in listing.ItemSpecifics)
            {
                if (!itemSpecific.IsUsedByVariations)
                {
                    sb.AppendLine($"<tr {(alternateBgColor ? itemSpecificStyle : string.Empty)}>");
                    sb.AppendLine($"<td {itemNameStyle}>");
                    sb.AppendLine(itemSpecific.Name);
                    sb.AppendLine($"</td>");
                    sb.AppendLine($"<td {itemValueStyle}>");
                    sb.AppendLine(itemSpecific.Value);
                    sb.AppendLine($"</td>");
                    sb.AppendLine($"</tr>");

                    alternateBgColor = !alternateBgColor;
                }
            }

            sb.AppendLine("</table>");
            string itemSpecificsHtmlTable = sb.ToString();

            var beginIndex = htmlContent.IndexOf(itemSpecificsTag);
            var firstPart = htmlContent.Substring(0, beginIndex);
            var secondPart = htmlContent.Substring(beginIndex + itemSpecificsTag.Length, htmlContent.Length - (beginIndex + itemSpecificsTag.Length));
            htmlContent = firstPart + itemSpecificsHtmlTable + secondPart;

            return htmlContent;
        }

        /// <summary>
        /// Numbers pictures from 1 in list order and fills [[PictureN]], [[ClickablePictureN]] and
        /// [[PicSrcN]] from each picture's UploadedPath, falling back to UploadedPathLocal when
        /// that is blank. Example: with three pictures, [[PicSrc2]] becomes the second URL and a
        /// leftover [[PicSrc5]] is then removed, while leftover Picture and ClickablePicture tags
        /// remain. With no pictures nothing is replaced or removed.
        /// </summary>
        private static string ExpandAllPictures(string htmlContent, List<Picture>? pictures)
        {
            int i = 0;
            if (pictures is not null && pictures.Count > 0)
            {
                foreach (var pic in pictures)
                {
                    i++;
                    var picUrl = String.IsNullOrWhiteSpace(pic.UploadedPath) ? pic.UploadedPathLocal : pic.UploadedPath;
                    var tagName = $"Picture{i}";
                    htmlContent = htmlContent.Replace("[[" + tagName + "]]", GetTagReplacementString(tagName, picUrl!));
                    tagName = $"ClickablePicture{i}";
                    htmlContent = htmlContent.Replace("[[" + tagName + "]]", GetTagReplacementString(tagName, picUrl!));
                    tagName = $"PicSrc{i}";
                    htmlContent = htmlContent.Replace("[[" + tagName + "]]", GetTagReplacementString(tagName, picUrl!));
                }

                // Removes every remaining tag made of the [[PicSrc prefix followed by any text up
                // to the first "]]". Numbers beyond the picture count therefore leave no text
                // behind.
                var prefix = "[[PicSrc";

                int beginIndex;
                while ((beginIndex = htmlContent.IndexOf(prefix)) != -1)
                {
                    var firstPart = htmlContent.Substring(0, beginIndex);
                    var secondPart = htmlContent.Substring(beginIndex + prefix.Length, htmlContent.Length - (beginIndex + prefix.Length));

                    // A prefix with no closing "]]" ends the cleanup and stays in the text.
                    var endOfItemSpecificIndex = secondPart.IndexOf("]]");
                    if (endOfItemSpecificIndex == -1)
                    {
                        break;
                    }
                    var picsrc = secondPart.Substring(0, endOfItemSpecificIndex);
                    var toBeReplaced = prefix + picsrc + "]]";
                    htmlContent = htmlContent.Replace(toBeReplaced, "");
                }
            }
            return htmlContent;
        }

        /// <summary>
        /// Shapes a tag's value. A non-blank value for a tag starting with Picture becomes an img
        /// element, and for ClickablePicture an img inside a link that opens in a new tab. PicSrc
        /// tags always get the bare value. Every other case, including a blank picture value, is
        /// the value between BeginTag and EndTag comments, unless replaceWithValueOnly asks for the
        /// bare value. Example: Title "Red Mug" gives "&lt;!-- BeginTag:Title --&gt;Red Mug&lt;!--
        /// EndTag:Title --&gt;".
        /// </summary>
        private static string GetTagReplacementString(string tagName, string valueToReplaceWith, bool replaceWithValueOnly = false)
        {
            if (!string.IsNullOrWhiteSpace(valueToReplaceWith) && tagName.StartsWith("Picture"))
            {
                if (!replaceWithValueOnly)
                {
                    return $"{GetStartingHTMLComments(tagName)}<img src='{valueToReplaceWith}'/>{GetEndingHTMLComments(tagName)}";
                }
                else
                {
                    return $"<img src='{valueToReplaceWith}'/>";
                }
            }

            if (!string.IsNullOrWhiteSpace(valueToReplaceWith) && tagName.StartsWith("ClickablePicture"))
            {
                if (!replaceWithValueOnly)
                {
                    return $"{GetStartingHTMLComments(tagName)}<a href='{valueToReplaceWith}' target='_blank'><img border='0' src='{valueToReplaceWith}'/></a>{GetEndingHTMLComments(tagName)}";
                }
                else
                {
                    return $"<a href='{valueToReplaceWith}' target='_blank'><img border='0' src='{valueToReplaceWith}'/></a>";
                }
            }

            if (tagName.StartsWith("PicSrc"))
            {
                return valueToReplaceWith;
            }

            if (!replaceWithValueOnly)
            {
                return GetStartingHTMLComments(tagName) + valueToReplaceWith + GetEndingHTMLComments(tagName);
            }
            else
            {
                return valueToReplaceWith;
            }
        }

        /// <summary>
        /// The begin and end markers carry the tag name, so each inserted value can be located by
        /// tag in the finished HTML.
        /// </summary>
        private static string GetStartingHTMLComments(string tagName)
        {
            return $"<!-- BeginTag:{tagName} -->";
        }
        private static string GetEndingHTMLComments(string tagName)
        {
            return $"<!-- EndTag:{tagName} -->";
        }

        /// <summary>
        /// Returns null on success and a localized message otherwise. A missing listing yields null
        /// unless errorIfDoesNotExist is set. A non-template listing whose status is Active is
        /// refused, while templates are deleted whatever their status. Compatibility records are
        /// fetched by listing id only after the listing delete succeeds, then deleted concurrently,
        /// and an exception from any of those deletes surfaces from the await.
        /// </summary>
        public async Task<string?> DeleteListingAsync(string customerId, long listingID, bool isTemplate, bool errorIfDoesNotExist = true)
        {
            string? errorMessage = null;

            var listing = await db.GetListingByIdAsync(customerId, listingID, isTemplate, null, null, null).ConfigureAwait(false);

            if (listing is null)
            {
                if (errorIfDoesNotExist)
                {
                    errorMessage = localizer["ListingId: {0} can not be deleted as it does not exist", listingID];
                }
                return errorMessage;
            }

            if (!listing.IsTemplate)
            {
                if (listing.ListingStatus == Library.ListingStatusCodeType.Active.ToString())
                {
                    errorMessage = localizer["ListingId: {0} can not be deleted as it is still Active", listingID];
                    return errorMessage;
                }
            }

            // A false result returns here, so compatibilities are removed only once the listing
            // itself has been deleted.
            var result = await db.DeleteListingAsync(customerId, listing).ConfigureAwait(false);
            if (!result)
            {
                errorMessage = localizer["Error deleting listing"];
                return errorMessage;
            }

            var compatibilities = await db.GetListingCompatibilitiesByIdAsync(customerId, listingID, isTemplate).ConfigureAwait(false);
            List<Task> tasks = new List<Task>();
            foreach (var compatibility in compatibilities)
            {
                tasks.Add(db.DeleteListingCompatibilitiesAsync(customerId, compatibility));
            }

            await Task.WhenAll(tasks).ConfigureAwait(false);
            return errorMessage;
        }

        /// <summary>
        /// Starts a fresh listing for the customer, stamped with the current UTC time, and returns
        /// the fill task directly without matching any stored listing.
        /// </summary>
        public  Task<Listing> CreateListingFromItem(string customerId, ItemType item, DateTime? timeRequestProcessed)
        {
            Listing listing = new Listing { CustomerId = customerId, DateCreated = DateTime.UtcNow };
            return FillListingFromItemAsync(listing, customerId, item, timeRequestProcessed);
        }

        /// <summary>
        /// Reuses the stored non-template listing matched on the item's ItemID, or starts a new one
        /// when none is found. With onlyIfNotEdited set, it returns null and fills nothing when the
        /// stored listing was edited locally and the item is still active.
        /// </summary>
        public async Task<Listing?> CreateListingFromItemAsync(string customerId, ItemType item, DateTime? timeRequestProcessed, bool onlyIfNotEdited)
        {
            Listing? listing = await db.GetListingByIdAsync(customerId, 0, false, item.ItemID, null, null).ConfigureAwait(false);
            if (listing is null)
            {
                listing = new Listing { CustomerId = customerId, DateCreated = DateTime.UtcNow };
            }
            else
            {
                if (onlyIfNotEdited)
                {
                    if (listing.IsLocallyEdited && item.SellingStatus.ListingStatus == ListingStatusCodeType.Active)
                    {
                        return null;
                    }
                }
            }

            return await FillListingFromItemAsync(listing, customerId, item, timeRequestProcessed).ConfigureAwait(false);
        }
    }
}
