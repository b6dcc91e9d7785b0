using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Xml.Serialization;
using DordaNix.Library;

namespace eBayApisNetCoreSDK.ShoppingApi
{
    // 
    // This source code was auto-generated.
    //
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [DebuggerStepThrough()]
    [XmlType(Namespace = "urn:ebay:apis:eBLBaseComponents")]
    public class GetUserProfileResponseType : AbstractResponseType
    {
        private SimpleUserType userField;
        private FeedbackHistoryType feedbackHistoryField;   
        private FeedbackDetailType[] feedbackDetailsField;
             
        [XmlElement(Order=0)]
        public SimpleUserType User {
            get {
                return this.userField;
            }
            set {
                this.userField = value;
            }
        }
        
        [XmlElement(Order=1)]
        public FeedbackHistoryType FeedbackHistory {
            get {
                return this.feedbackHistoryField;
            }
            set {
                this.feedbackHistoryField = value;
            }
        }
        
        [XmlElement("FeedbackDetails", Order=2)]
        public FeedbackDetailType[] FeedbackDetails {
            get {
                return this.feedbackDetailsField;
            }
            set {
                this.feedbackDetailsField = value;
            }
        }
    }
}
