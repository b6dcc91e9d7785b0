namespace DordaNix.Library.Types
{
    /// <summary>
    /// Values of Customer.BillingMethod: how the customer is billed.
    /// </summary>
    public static class BillingPlanEnum
    {
        public const int PayPal = 1;
        public const int ActiveListings = 2;
    }

    public static class BillingMethod
    {
        public const int Stripe = 5;
    }
}
