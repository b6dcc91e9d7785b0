/*
 * Stores and reads invoice templates and their tags in MongoDB, and builds the indexes for the
 * WLReturnPolicy collection. Each customer's own templates and tags live in the user collections,
 * while the shared system ones live in separate collections under customer id "0". Reads go
 * through the shared helpers GetAllAsync, SearchAsync and CreateSortDefinition. Every template
 * write passes through SaveInvoiceTemplateAsync, which first stamps the owner and a TemplateId
 * through SetStandardFields. The default-template lookup falls back to the system collection, so
 * InsertAllSystemInvoiceTemplates must have stored a template before a customer without a default
 * of their own asks for one.
 */
using Microsoft.Extensions.Logging;
using MongoDB.Driver;
using System.Diagnostics.CodeAnalysis;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Types;

namespace DordaNix.Library.DataAccess.MongoDb
{
    public partial class MongoDbManager : IDbManager
    {
        /// <summary>
        /// Builds one index request over four fields of the WLReturnPolicy collection, passing true
        /// as the helper's third argument. Any exception is swallowed here, so a failed index build
        /// never stops the caller.
        /// </summary>
        private async Task CreateIndexesForWLReturnPolicy()
        {
            try
            {
                var fieldNames = new List<string>() { "CustomerId", "eBayUserId", "SiteId", "PolicyId" };
                await CreateIndexes<WLReturnPolicy>(MongoCollectionNames.WLReturnPolicy, fieldNames, true).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // With no logger the error is dropped silently. Otherwise only the exception
                // message is logged, not the stack trace.
                if (_logger is null)
                    return;
                _logger.LogError("CreateIndexesForWLReturnPolicy(): Error creating indexes, exception: {message}", ex.Message);
            }
        }

        #region Invoice Template DB management

        /// <summary>
        /// Lists the customer's own templates sorted by Title in ascending order. System templates
        /// are not included, because they live in a separate collection.
        /// </summary>
        public Task<List<InvoiceTemplate>> GetAllUserInvoiceTemplatesAsync(string customerId)
        {
            var sortValues = new List<SortField>(1)
            {
                new SortField(){FieldName = "Title", IsAscending = true },
            };
            var sort = CreateSortDefinition<InvoiceTemplate>(sortValues);

            return GetAllAsync<InvoiceTemplate>(MongoCollectionNames.UserInvoiceTemplate, customerId, sort);
        }

        /// <summary>
        /// Asks for the customer's template flagged IsDefault. If several carry the flag, the first
        /// one SearchAsync returns wins; with a null sort, that order is not set here.
        /// </summary>
        public async Task<InvoiceTemplate> GetDefaultInvoiceTemplateAsync(string customerId)
        {
            var filterValues = new Dictionary<string, object>()
            {
                { "CustomerId", customerId },
                { "IsDefault", true },
            };
            var templateList = await SearchAsync<InvoiceTemplate>(MongoCollectionNames.UserInvoiceTemplate, filterValues, null).ConfigureAwait(false);
            if (templateList.Count > 0)
            {
                return templateList[0];
            }

            // customer's default template not found so return the system template
            // System templates are stored under customer id "0" (InsertAllSystemInvoiceTemplates).
            templateList = await GetAllAsync<InvoiceTemplate>(MongoCollectionNames.SystemInvoiceTemplate, "0").ConfigureAwait(false);
            // Picks the first system template. If no system template is stored, indexing the empty
            // list throws ArgumentOutOfRangeException.
            return templateList[0];
        }

        /// <summary>
        /// Matches both CustomerId and TemplateId, so a template id owned by another customer is
        /// not found. Only the user collection is searched.
        /// </summary>
        public async Task<InvoiceTemplate> GetUserInvoiceTemplateByIdAsync(string customerId, long templateId)
        {
            var filterValues = new Dictionary<string, object>()
            {
                { "CustomerId", customerId },
                { "TemplateId", templateId },
            };
            var templateList = await SearchAsync<InvoiceTemplate>(MongoCollectionNames.UserInvoiceTemplate, filterValues, null).ConfigureAwait(false);
            if (templateList.Count > 0)
            {
                return templateList[0];
            }
            // No match gives null rather than an exception, so callers must check for it.
            return null;
        }

        /// <summary>
        /// Returns every match as a list, possibly empty, instead of a single template, so a caller
        /// can see whether a title is already taken.
        /// </summary>
        public Task<List<InvoiceTemplate>> GetInvoiceTemplateByTitleAsync(string customerId, string title)
        {
            var filterValues = new Dictionary<string, object>()
            {
                { "CustomerId", customerId },
                { "Title", title },
            };
            return SearchAsync<InvoiceTemplate>(MongoCollectionNames.UserInvoiceTemplate, filterValues, null);
        }

        /// <summary>
        /// Treats a tag as in use when the literal text "[[" + tagName + "]]" appears in any
        /// template's HTML. The customer's own templates are checked first, then the system ones.
        /// </summary>
        public async Task<bool> IsInvoiceTemplateTagInUseByAnyInvoiceTemplate(string customerId, string tagName)
        {
            // check all user invoice templates
            var templateList = await GetAllAsync<InvoiceTemplate>(MongoCollectionNames.UserInvoiceTemplate, customerId).ConfigureAwait(false);
            foreach (var template in templateList)
            {
                // string.Contains is ordinal and case-sensitive, so "buyername" does not match
                // [[BuyerName]]. The text is matched anywhere, even inside an HTML comment.
                if (template.HTMLContent.Contains("[[" + tagName + "]]"))
                {
                    //// invoice tag is found
                    return true;
                }
            }

            // check all system invoice templates
            templateList = await GetAllAsync<InvoiceTemplate>(MongoCollectionNames.SystemInvoiceTemplate, "0").ConfigureAwait(false);
            foreach (var template in templateList)
            {
                // The default system template holds [[CompanyName]] inside a commented-out div, so
                // the tag name "CompanyName" is reported as in use.
                if (template.HTMLContent.Contains("[[" + tagName + "]]"))
                {
                    //// invoice tag is found
                    return true;
                }
            }

            //// invoice tag not found
            return false;
        }

        /// <summary>
        /// Builds the one system template and stores it once. The [[Name]] tokens are the
        /// placeholders that IsInvoiceTemplateTagInUseByAnyInvoiceTemplate searches for. The block
        /// marked id='SaleTransaction' is the row the HTML's own comments say repeats for each
        /// transaction. Trim removes the newline that opens the verbatim string, so the stored HTML
        /// starts with &lt;!DOCTYPE html&gt;.
        /// </summary>
        public async Task InsertAllSystemInvoiceTemplates()
        {
            var model = new InvoiceTemplate
            {
                Title = "DordaNix default invoice template",
                HTMLContent = @"
<!DOCTYPE html>
<html>
	<head>
		<meta charset='ISO-8859-1'>
		<title>Invoice</title>
        <style type='text/css'>
		.bodyStyle
		{
		}
		
		.logoStyle
		{
			width:100%; 
			height: 1in; 
			border: 0;
		}
		
		.companyNameStyle
		{
			font-weight: bold;
			font-size: 16px;
			text-align: center;
		}
		
		.invoiceStyle
		{
			text-align: center; 
			font-weight: bold; 
			font-size: 12px; 
			font-family: arial; 
			margin-top: 0.2in;
		}
		
		.addressTableStyle
		{
			width: 100%; 
			margin-top: 0.5in; 
			padding: 0px;
		}
		
		.buyerAddressStyle
		{
			width: 100%; 
			vertical-align: top;
		}
		
		.sellerAddressStyle
		{
			vertical-align: top; 
			white-space: nowrap;
		}
		
		.saleDateStyle
		{
			width: 100%; 
			margin-top: 0.1in;
		}
		
		.salesTableStyle
		{
			width: 100%; 
			margin-top: 0.1in; 
			border: 1px solid black; 
			border-spacing: 10px;
			border-collapse: collapse;
		}
		
		.salesTableHeaderCellStyle
		{
			border: 1px solid black; 
		}
		
		.salesTableItemIDCellStyle
		{
			border: 1px solid black; 
			padding: 3px; 
		}
		
		.salesTableTitleCellStyle
		{
			border: 1px solid black; 
			padding: 3px; 
		}
		
		.salesTableQuantityCellStyle
		{
			border: 1px solid black;
			text-align: right; 
			white-space: nowrap; 
			padding: 3px; 
		}
		
		.salesTableUnitPriceCellStyle
		{
			border: 1px solid black; 
			text-align: right; 
			white-space: nowrap; 
			padding: 3px; 
		}
		
		.salesTableSubTotalCellStyle
		{
			border: 1px solid black; 
			text-align: right; 
			white-space: nowrap;
			padding: 3px; 
		}
		
		.salesTableOrderTotalCellStyle
		{
			border: 1px solid black; 
			padding: 3px; 
			font-weight: bold;
		}
		
		.salesTableQuantityTotalCellStyle
		{
			border: 1px solid black; 
			text-align: right; 
			padding: 3px; 
			font-weight: bold;
		}
		
		.salesTableSubTotalTotalCellStyle
		{
			border: 1px solid black; 
			text-align: right; 
			padding: 3px; 
			font-weight: bold;
		}
		
		.currencyNoteStyle
		{
			text-align: right;
			font-style: italic;
			font-size: small;
		}
		
        </style>
	</head>
	
	<body class='bodyStyle'>
		<!-- ***************************************************** 	-->
		<!-- 					Company logo 						-->
		<!-- 	Uncomment the <div> tag to insert a logo and       	-->
		<!-- 	Change the src to the directory where your logo is 	-->
		<!-- ***************************************************** 	-->
        <!--
		<div>
			<img class='logoStyle' src='' alt='Your logo'/>
		</div>
        -->
		
		<!-- ***************************************************** 	-->
		<!-- 					Company name 						-->
		<!-- 	Uncomment the <div> tag to insert company name     	-->
		<!-- ***************************************************** 	-->
        <!--
		<div class='companyNameStyle'>[[CompanyName]]</div>
        -->
		
		<!-- ***************************************************** 	-->
		<!-- 					Invoice Header  					-->
		<!-- ***************************************************** 	-->
		<div class='invoiceStyle'>I N V O I C E</div>
		
		<!-- ***************************************************** 	-->
		<!-- 			Buyer & Seller addresses table 				-->
		<!-- ***************************************************** 	-->
		<table class='addressTableStyle'>
			<tr>
				<td class='buyerAddressStyle'>
					<div>[[BuyerName]]</div>
					<div>[[BuyerStreet]]</div>
					<div>[[BuyerStreet1]]</div>
					<div>[[BuyerStreet2]]</div>
					<div>[[BuyerCity]]</div>
					<div>[[BuyerStateOrProvince]] [[BuyerPostalCode]]</div>
					<div>[[BuyerCountryName]]</div>
					<div>[[BuyerPhone]]</div>
				</td>
				<td class='sellerAddressStyle'>
					<div>[[SellerName]]</div>
					<div>[[SellerStreet]]</div>
					<div>[[SellerStreet1]]</div>
					<div>[[SellerStreet2]]</div>
					<div>[[SellerCity]]</div>
					<div>[[SellerStateOrProvince]] [[SellerPostalCode]]</div>
					<div>[[SellerCountryName]]</div>
				</td>
			</tr>
		</table>
		
		<!-- ***************************************************** 	-->
		<!-- 				Data of sale 							-->
		<!-- ***************************************************** 	-->
		<p class='saleDateStyle'>Date: [[SaleDate]]</p>
		
		<!-- ***************************************************** 	-->
		<!-- 			Sale transactions table						-->
		<!-- ***************************************************** 	-->
		<table class='salesTableStyle'>
			<tr>
				<!-- ********************************************************************** 	-->
				<!-- 	Change the text to what you like to be printed  						-->
				<!-- 	For example, instead of 'Item ID', you may want to print 'eBay Item' 	-->
				<!-- ***************************************************** 						-->
				<th class='salesTableHeaderCellStyle'>Item ID</th>
				<th class='salesTableHeaderCellStyle'>Item Title</th>
				<th class='salesTableHeaderCellStyle'>Quantity</th>
				<th class='salesTableHeaderCellStyle'>Unit Price</th>
				<th class='salesTableHeaderCellStyle'>Sub Total</th>
			</tr>
			
			<!-- ********************************************************************** 	-->
			<!-- 	This row will repeat for each transaction in this order 				-->
			<!-- 	DO NOT REMOVE THE id='SaleTransaction' 									-->
			<!-- ********************************************************************** 	-->
            <div id='SaleTransaction'>
			    <tr>
				    <td class='salesTableItemIDCellStyle'>[[ItemID]]</td>
				    <td class='salesTableTitleCellStyle'>[[ItemTitle]]</td>
				    <td class='salesTableQuantityCellStyle'>[[Quantity]]</td>
				    <td class='salesTableUnitPriceCellStyle'>[[UnitPrice]]</td>
				    <td class='salesTableSubTotalCellStyle'>[[SubTotal]]</td>
			    </tr>
            </div>
			
			<!-- ********************************************************************** 	-->
			<!-- 	Shipping row	 													-->
			<!-- ********************************************************************** 	-->
			<tr>
				<td class='salesTableItemIDCellStyle'>&nbsp;</td>
				<td class='salesTableTitleCellStyle'>Shipping - [[ShippingServiceDescription]]</td>
				<td class='salesTableQuantityCellStyle'>&nbsp;</td>
				<td class='salesTableUnitPriceCellStyle'>&nbsp;</td>
				<td class='salesTableSubTotalCellStyle'>[[ShippingCharged]]</td>
			</tr>
			
			<!-- ********************************************************************** 	-->
			<!-- 	Sales Tax row. If you do not charge Sales Tax, you can remove this 		-->
			<!-- ********************************************************************** 	-->
			<tr>
				<td class='salesTableItemIDCellStyle'>&nbsp;</td>
				<td class='salesTableTitleCellStyle'>Sales Tax</td>
				<td class='salesTableQuantityCellStyle'>&nbsp;</td>
				<td class='salesTableUnitPriceCellStyle'>&nbsp;</td>
				<td class='salesTableSubTotalCellStyle'>[[SalesTaxAmount]]</td>
			</tr>
			
			<!-- ********************************************************************** 	-->
			<!--	Adjustments row															-->	
			<!-- ********************************************************************** 	-->
			<tr>
				<td class='salesTableItemIDCellStyle'>&nbsp;</td>
				<td class='salesTableTitleCellStyle'>Adjustments</td>
				<td class='salesTableQuantityCellStyle'>&nbsp;</td>
				<td class='salesTableUnitPriceCellStyle'>&nbsp;</td>
				<td class='salesTableSubTotalCellStyle'>[[AdjustmentAmount]]</td>
			</tr>
			
			<!-- ********************************************************************** 	-->
			<!--	Order Total row															-->
			<!-- ********************************************************************** 	-->
			<tr>
				<td class='salesTableItemIDCellStyle'>&nbsp;</td>
				<td class='salesTableOrderTotalCellStyle'>Order Total</td>
				<td class='salesTableQuantityTotalCellStyle'>[[TotalQuantity]]</td>
				<td class='salesTableUnitPriceCellStyle'>&nbsp;</td>
				<td class='salesTableSubTotalTotalCellStyle'>[[OrderTotal]]</td>
			</tr>
		</table>
		
		<!-- ********************************************************************** 	-->
		<!-- 	Currency note															-->
		<!-- ********************************************************************** 	-->
		<p class='currencyNoteStyle'>Note: All prices are in [[Currency]]</p>
	</body>
</html>".Trim(),
                IsSystem = true
            };

            // A template already stored under this title is kept, as the system tags are, so each
            // sign-in does not add one more.
            if ((await GetAllAsync<InvoiceTemplate>(MongoCollectionNames.SystemInvoiceTemplate, "0").ConfigureAwait(false)).Any(template => template.Title == model.Title))
            {
                // The title check is the only guard against duplicates, so renaming the template
                // here would store a second copy next to the old one.
                return;
            }

            // IsSystem is true, so SaveInvoiceTemplateAsync routes this model to the system
            // collection, and "0" becomes its CustomerId.
            await SaveInvoiceTemplateAsync("0", model).ConfigureAwait(false);
        }

        /// <summary>
        /// Stamps the owner and id before the write, so a model reaches SaveAsync with CustomerId
        /// set and a nonzero TemplateId. IsSystem alone picks the collection, so the customerId
        /// argument does not decide where the model is stored.
        /// </summary>
        public async Task<bool> SaveInvoiceTemplateAsync(string customerId, InvoiceTemplate model)
        {
            await SetStandardFields(customerId, model).ConfigureAwait(false);

            return await SaveAsync<InvoiceTemplate>(model.IsSystem ? MongoCollectionNames.SystemInvoiceTemplate : MongoCollectionNames.UserInvoiceTemplate, model).ConfigureAwait(false);
        }

        /// <summary>
        /// The delete is keyed on model.id only, not on TemplateId or CustomerId. It only targets
        /// the user collection, so system templates cannot be removed through this method.
        /// </summary>
        public async Task<bool> DeleteUserInvoiceTemplateAsync(string customerId, InvoiceTemplate model)
        {
            await SetStandardFields(customerId, model).ConfigureAwait(false);

            return await DeleteAsync<InvoiceTemplate>(MongoCollectionNames.UserInvoiceTemplate, model.id).ConfigureAwait(false);
        }

        /// <summary>
        /// Overwrites CustomerId on every call. A TemplateId of 0 counts as unassigned and gets a
        /// fresh value from GetNextId, while a nonzero id is kept, so saving an existing template
        /// again does not change its id.
        /// </summary>
        private async Task SetStandardFields(string customerId, InvoiceTemplate model)
        {
            model.CustomerId = customerId;
            if (model.TemplateId == 0)
                model.TemplateId = await GetNextId().ConfigureAwait(false);
        }

        #endregion Invoice Template DB management

        #region Invoice Template Tag DB management

        /// <summary>
        /// Lists the customer's own tags sorted by TagName in ascending order. System tags are read
        /// separately by GetAllSystemInvoiceTemplateTagsAsync.
        /// </summary>
        public Task<List<InvoiceTemplateTag>> GetAllUserInvoiceTemplateTagsAsync(string customerId)
        {
            var sortValues = new List<SortField>(1)
            {
                new SortField(){FieldName = "TagName", IsAscending = true },
            };
            var sort = CreateSortDefinition<InvoiceTemplateTag>(sortValues);

            return GetAllAsync<InvoiceTemplateTag>(MongoCollectionNames.UserInvoiceTemplateTag, customerId, sort);
        }

        /// <summary>
        /// Reads the system tags stored under customer id "0", sorted by TagName.
        /// </summary>
        public async Task<List<InvoiceTemplateTag>> GetAllSystemInvoiceTemplateTagsAsync()
        {
            var sortValues = new List<SortField>(1)
            {
                new SortField(){FieldName = "TagName", IsAscending = true },
            };
            var sort = CreateSortDefinition<InvoiceTemplateTag>(sortValues);
            var foundTags = await GetAllAsync<InvoiceTemplateTag>(MongoCollectionNames.SystemInvoiceTemplateTag, "0", sort).ConfigureAwait(false);
            // IsSystem is set only on the objects in memory and is not written back. This way
            // callers can tell system tags apart from user tags after merging the two lists.
            foreach (var foundTag in foundTags)
                foundTag.IsSystem = true;

            return foundTags;
        }

        /// <summary>
        /// Returns the first tag matching both customer and name, or null when there is none. Only
        /// the user tag collection is searched.
        /// </summary>
        public async Task<InvoiceTemplateTag> GetUserInvoiceTemplateTagByTagNameAsync(string customerId, string tagName)
        {
            var filterValues = new Dictionary<string, object>()
            {
                { "CustomerId", customerId },
                { "TagName", tagName },
            };
            var tagList = await SearchAsync<InvoiceTemplateTag>(MongoCollectionNames.UserInvoiceTemplateTag, filterValues, null).ConfigureAwait(false);
            if (tagList.Count > 0)
            {
                return tagList[0];
            }
            return null;
        }

        /// <summary>
        /// Reuses the by-name lookup, so the answer is true exactly when that lookup returns a tag.
        /// </summary>
        public async Task<bool> IsInvoiceTemplateTagNameAnExistingUserTagNameAsync(string customerId, string tagName)
        {
            var existingTag = await GetUserInvoiceTemplateTagByTagNameAsync(customerId, tagName).ConfigureAwait(false);

            return existingTag is not null;
        }

        /// <summary>
        /// Filters the system tag collection by the caller's customerId.
        /// GetAllSystemInvoiceTemplateTagsAsync reads that collection under "0", so a match here
        /// needs the id the tags were stored with.
        /// </summary>
        public async Task<bool> IsInvoiceTemplateTagNameAnExistingSystemTagNameAsync(string customerId, string tagName)
        {
            var filterValues = new Dictionary<string, object>()
            {
                { "CustomerId", customerId },
                { "TagName", tagName },
            };
            // Any number of matches above zero gives true. Only whether a match exists matters, so
            // the tag content is not used.
            var tagList = await SearchAsync<InvoiceTemplateTag>(MongoCollectionNames.SystemInvoiceTemplateTag, filterValues, null).ConfigureAwait(false);
            if (tagList.Count > 0)
            {
                return true;
            }

            return false;
        }

        #endregion Invoice Template Tag DB management
    }
}
