using DordaNix.Library.Types;

namespace DordaNix.Library.eBayApi
{
    public partial class eBayAPIManagerType
    {
        private const string eBayAPIVersion = SharedNonUIConstants.EBAY_API_VERSION;
        private const string ErrorLanguage = "en_US";
        private const string eBLBaseComponentsNameSpace = "urn:ebay:apis:eBLBaseComponents";
    }
}
