namespace SharedUserInterface.Models
{
    /// <summary>
    /// Type of automaitc capability of a Listing(what kicks off future, automtaed upates to ebay for example
    /// Ebay means schedule an update to Ebay based upon data in WL
    /// WL scheudling an update to WL based upon data in EBay
    /// None is default and there is no automated update infrastructure set up 
    /// </summary>
    public enum SchedulingType
    {
        /// <summary>
        /// WL is the zero value, so an unset field means WL rather than None despite the summary
        /// calling None the default.
        /// </summary>
        WL,
        Ebay,
        None
    }
}
