namespace DordaNix.Library.eBayApi.FeedsApi
{
    /// <remarks/>
    public enum LMSFeedTypeEnum
    {
        /// <remarks/>
        LMS_ADD_FIXED_PRICE_ITEM,

        /// <remarks/>
        LMS_REVISE_FIXED_PRICE_ITEM,
    }
}
