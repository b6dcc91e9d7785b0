/*
 * One offer record for a listing, held in Listing.BestOffers, with no logic of its own.
 */
using System;

namespace DordaNix.Library.DataAccess.Models
{
  public class ListingBestOffer
  {
    /// <summary>
    /// Only BestOfferId, BuyerUserId, Status and BestOfferCodeType start as empty strings;
    /// BuyerMessage, SellerMessage and CallStatus start as null.
    /// </summary>
    public string BestOfferId { get; set; } = string.Empty;
    public DateTime? ExpirationTime {  get; set; }
    public string BuyerUserId {  get; set; } = string.Empty;
    public decimal? Price { get; set; }
    public int? Quantity { get; set; }
    public string BuyerMessage { get; set; }
    public string SellerMessage { get; set; }
    public string CallStatus { get; set; }
    public bool NewBestOffer { get; set; }
    public string Status { get; set; } = string.Empty;
    public string BestOfferCodeType { get; set; } = string.Empty;
    public bool ImmediatePayEligible { get; set; }
  }
}
