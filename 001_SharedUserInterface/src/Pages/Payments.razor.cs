/*
 * Shows every payment the current customer has made, newest first, and only to the account owner.
 * After the base setup, a non-owner gets an error and no API call is made. Otherwise the fetched
 * JSON becomes a list that is sorted by payment date.
 */
using Microsoft.AspNetCore.Components;
using SharedUserInterface.Shared;
using System;
using System.Collections.Generic;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.DataAccess.Models;

namespace SharedUserInterface.Pages
{
    [Route("/Payments")]
    public partial class Payments : BasePage
    {
        private List<PaymentReceived>? payments = null;

        private bool isInitialized = false;

        public Payments() : base(true)
        {

        }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync().ConfigureAwait(false);


            try
            {
                if (!IsAccountOwner)
                {
                    DisplayError("Only account owner can view this page");
                    return;
                }

                var response = await ApiHelper.GetAllPaymentsMadeByCustomer();
                if (!ProcessResponse(response))
                {
                    DisplayError(response.GetErrorMessages());
                    return;
                }

                payments = Helpers.JTokenToDotNetObject.Convert<List<PaymentReceived>>(response);
                // The comparer returns 1 when x is earlier than y, so later dates move to the
                // front.
                payments!.Sort((x, y) => { return x.Payment_date < y.Payment_date ? 1 : -1; });

            }
            catch (Exception)
            {
            }
            finally
            {
                // Runs after each early return and after any caught exception, so the page always
                // leaves its loading state, even when payments stays null.
                isInitialized = true;
            }
        }
    }
}
