using Microsoft.AspNetCore.Components;
using SharedUserInterface.Shared;
using SharedUserInterface.Helpers;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.DataAccess.Models;

namespace SharedUserInterface.Pages
{
	[Route("/BestOffers")]
	public partial class BestOffers : BasePage
	{
		[Parameter]
		public List<long> ListingIds { get; set; }

		public List<ListingResponse> Listings { get; set; } = new List<ListingResponse>();

		/// <summary>
		/// Shared by every pending offer on the page, so one radio choice and one set of counter
		/// fields serve all offers at once.
		/// </summary>
		private bool? Response {get;set;}
		private double CounterOfferPrice;
		private int CounterOfferQuantity;
		private string CounterOfferMessage;

		public BestOffers() : base(true) {}

		protected override async Task OnInitializedAsync()
		{
			await base.OnInitializedAsync().ConfigureAwait(false);

			// Listings load one at a time in ListingIds order.
			foreach (var ListingId in ListingIds ?? new List<long>())
			{
				var response = await ApiHelper.GetListingByListingId(ListingId, false).ConfigureAwait(false);

				if (!ProcessResponse(response))
				{
					DisplayError($"Could not retrieve listing details for Id: {ListingId}");
					// One failed listing stops the loop; listings loaded before it stay shown,
					// later ones are never fetched.
					return;
				}

				Listings.Add(JTokenToDotNetObject.Convert<ListingResponse>(response));
			}
		}

		private async Task RespondToBestOfferAsync(ListingResponse listing, ListingBestOffer offer)
		{
			// A null Response means "counter the offer"; only then are price and quantity checked,
			// so accept or reject sends whatever counter values the fields still hold.
			if (!Response.HasValue)
			{
				if (CounterOfferPrice <= 0)
				{
					DisplayError("Counter offer price must be greater than 0");
					return;
				}

				if (CounterOfferQuantity <= 0)
				{
					DisplayError("Counter offer quantity must be greater than 0");
					return;
				}
			}

			var request = new BestOfferResponseRequest
			{
				eBayItemId = listing.eBayItemId,
				bestOfferId = offer.BestOfferId,
				ToAccept = Response,
				CounterOfferPrice = CounterOfferPrice,
				CounterOfferQuantity = CounterOfferQuantity,
				SellerResponse = CounterOfferMessage
			};

			var response = await ApiHelper.RespondToBestOffer(request);

			if (!ProcessResponse(response))
			{
				DisplayError(response.GetErrorMessages());
				return;
			}

			DisplaySuccess("Your response to best offer was successful");
		}
	}
}
