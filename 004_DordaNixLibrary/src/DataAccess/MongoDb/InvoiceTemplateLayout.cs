/*
 * Holds a fixed HTML invoice layout in which tokens such as [[BuyerName]] or [[OrderTotal]] mark
 * where order, buyer, seller and amount values go. From top to bottom the page has an invoice
 * heading, a two-cell table with the buyer address on the left and the seller address on the
 * right, the sale date, an item table and a closing note naming the currency. Inside the item
 * table, the template's own notes say that only the row wrapped in the element with id
 * SaleTransaction repeats once per line item, and that this id must stay. The shipping, sales tax,
 * adjustment and order-total rows follow it once each.
 */
namespace DordaNix.Library.DataAccess.MongoDb
{
    /// <summary>
    /// Carries only a constant, so the layout is read as InvoiceTemplateLayout.INVOICE_TEMPLATE and
    /// never needs an instance.
    /// </summary>
    public class InvoiceTemplateLayout
    {
        /// <summary>
        /// This is a verbatim string, so its line breaks and tabs are kept exactly as written and
        /// any double quote inside would have to be doubled; the markup uses single-quoted
        /// attributes to avoid that. Because it is const, its value is fixed at compile time. The
        /// logo and company-name blocks sit inside HTML comments, so they render only once
        /// uncommented, and [[CompanyName]] appears on the page only then. The buyer block has a
        /// phone token and the seller block does not. In the order-total row, [[TotalQuantity]]
        /// goes under Quantity and [[OrderTotal]] under Sub Total. The declared charset is
        /// ISO-8859-1.
        /// </summary>
        public const string INVOICE_TEMPLATE =
@"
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
			<!-- 	DO NOT REMOVE THE id='SaleTransaction' 								-->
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
			<!--	Adjustments row														 	-->	
			<!-- ********************************************************************** 	-->
			<tr>
				<td class='salesTableItemIDCellStyle'>&nbsp;</td>
				<td class='salesTableTitleCellStyle'>Adjustments</td>
				<td class='salesTableQuantityCellStyle'>&nbsp;</td>
				<td class='salesTableUnitPriceCellStyle'>&nbsp;</td>
				<td class='salesTableSubTotalCellStyle'>[[AdjustmentAmount]]</td>
			</tr>
			
			<!-- ********************************************************************** 	-->
			<!--	Order Total row												 			-->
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
		<!-- 	Currency note							 								-->
		<!-- ********************************************************************** 	-->
		<p class='currencyNoteStyle'>Note: All prices are in [[Currency]]</p>
	</body>
</html>";
    }
}
