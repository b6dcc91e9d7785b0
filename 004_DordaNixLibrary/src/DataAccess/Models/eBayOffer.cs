/*
 * Holds one bid or offer by a user on an item; the amounts are decimal? and Quantity is int?, so
 * null is kept apart from zero, while SecondChanceEnabled is a plain bool that starts as false.
 */
using Microsoft.Azure.Cosmos;
using Newtonsoft.Json;
using System;

namespace DordaNix.Library.DataAccess.Models;

public class eBayOffer : BaseModel
{
	public string ItemId { get; set; }

	public string UserId { get; set; }

	public string Action { get; set; }

	public string Currency { get; set; }

	public decimal? MaxBid { get; set; }

	public int? Quantity { get; set; }

	public bool SecondChanceEnabled { get; set; }

	public DateTime? TimeBid { get; set; }

	public decimal? HighestBid { get; set; }

	public decimal? ConvertedPrice { get; set; }
}
