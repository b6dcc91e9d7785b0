using System;
using System.Xml.Serialization;
using System.CodeDom.Compiler;
using System.Diagnostics;

namespace DordaNix.Library
{
    [GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="urn:ebay:apis:eBLBaseComponents")]
    public class PaginatedTransactionArrayType {
        
        private TransactionType[] transactionArrayField;
        
        private PaginationResultType paginationResultField;
        
        [XmlArrayItemAttribute("Transaction", IsNullable=false)]
        public TransactionType[] TransactionArray {
            get {
                return this.transactionArrayField;
            }
            set {
                this.transactionArrayField = value;
            }
        }
        
        public PaginationResultType PaginationResult {
            get {
                return this.paginationResultField;
            }
            set {
                this.paginationResultField = value;
            }
        }
    }
    
    [GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="urn:ebay:apis:eBLBaseComponents")]
    public class AverageRatingDetailsType {
        
        private FeedbackRatingDetailCodeType ratingDetailField;
        
        private bool ratingDetailFieldSpecified;
        
        private double ratingField;
        
        private bool ratingFieldSpecified;
        
        private int ratingCountField;
        
        private bool ratingCountFieldSpecified;
        
        public FeedbackRatingDetailCodeType RatingDetail {
            get {
                return this.ratingDetailField;
            }
            set {
                this.ratingDetailField = value;
            }
        }
        
        [XmlIgnoreAttribute()]
        public bool RatingDetailSpecified {
            get {
                return this.ratingDetailFieldSpecified;
            }
            set {
                this.ratingDetailFieldSpecified = value;
            }
        }
        
        public double Rating {
            get {
                return this.ratingField;
            }
            set {
                this.ratingField = value;
            }
        }
        
        [XmlIgnoreAttribute()]
        public bool RatingSpecified {
            get {
                return this.ratingFieldSpecified;
            }
            set {
                this.ratingFieldSpecified = value;
            }
        }
        
        public int RatingCount {
            get {
                return this.ratingCountField;
            }
            set {
                this.ratingCountField = value;
            }
        }
        
        [XmlIgnoreAttribute()]
        public bool RatingCountSpecified {
            get {
                return this.ratingCountFieldSpecified;
            }
            set {
                this.ratingCountFieldSpecified = value;
            }
        }
    }
    
    [GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="urn:ebay:apis:eBLBaseComponents")]
    public class FeedbackSummaryType {
        
        private FeedbackPeriodType[] bidRetractionFeedbackPeriodArrayField;
        
        private FeedbackPeriodType[] negativeFeedbackPeriodArrayField;
        
        private FeedbackPeriodType[] neutralFeedbackPeriodArrayField;
        
        private FeedbackPeriodType[] positiveFeedbackPeriodArrayField;
        
        private FeedbackPeriodType[] totalFeedbackPeriodArrayField;
        
        private int neutralCommentCountFromSuspendedUsersField;
        
        private bool neutralCommentCountFromSuspendedUsersFieldSpecified;
        
        private int uniqueNegativeFeedbackCountField;
        
        private bool uniqueNegativeFeedbackCountFieldSpecified;
        
        private int uniquePositiveFeedbackCountField;
        
        private bool uniquePositiveFeedbackCountFieldSpecified;
        
        private int uniqueNeutralFeedbackCountField;
        
        private bool uniqueNeutralFeedbackCountFieldSpecified;
        
        private AverageRatingSummaryType[] sellerRatingSummaryArrayField;
        
        private SellerRoleMetricsType sellerRoleMetricsField;
        
        private BuyerRoleMetricsType buyerRoleMetricsField;
        
        [XmlArrayItemAttribute("FeedbackPeriod", IsNullable=false)]
        public FeedbackPeriodType[] BidRetractionFeedbackPeriodArray {
            get {
                return this.bidRetractionFeedbackPeriodArrayField;
            }
            set {
                this.bidRetractionFeedbackPeriodArrayField = value;
            }
        }
        
        [XmlArrayItemAttribute("FeedbackPeriod", IsNullable=false)]
        public FeedbackPeriodType[] NegativeFeedbackPeriodArray {
            get {
                return this.negativeFeedbackPeriodArrayField;
            }
            set {
                this.negativeFeedbackPeriodArrayField = value;
            }
        }
        
        [XmlArrayItemAttribute("FeedbackPeriod", IsNullable=false)]
        public FeedbackPeriodType[] NeutralFeedbackPeriodArray {
            get {
                return this.neutralFeedbackPeriodArrayField;
            }
            set {
                this.neutralFeedbackPeriodArrayField = value;
            }
        }
        
        [XmlArrayItemAttribute("FeedbackPeriod", IsNullable=false)]
        public FeedbackPeriodType[] PositiveFeedbackPeriodArray {
            get {
                return this.positiveFeedbackPeriodArrayField;
            }
            set {
                this.positiveFeedbackPeriodArrayField = value;
            }
        }
        
        [XmlArrayItemAttribute("FeedbackPeriod", IsNullable=false)]
        public FeedbackPeriodType[] TotalFeedbackPeriodArray {
            get {
                return this.totalFeedbackPeriodArrayField;
            }
            set {
                this.totalFeedbackPeriodArrayField = value;
            }
        }
        
        public int NeutralCommentCountFromSuspendedUsers {
            get {
                return this.neutralCommentCountFromSuspendedUsersField;
            }
            set {
                this.neutralCommentCountFromSuspendedUsersField = value;
            }
        }
        
        [XmlIgnoreAttribute()]
        public bool NeutralCommentCountFromSuspendedUsersSpecified {
            get {
                return this.neutralCommentCountFromSuspendedUsersFieldSpecified;
            }
            set {
                this.neutralCommentCountFromSuspendedUsersFieldSpecified = value;
            }
        }
        
        public int UniqueNegativeFeedbackCount {
            get {
                return this.uniqueNegativeFeedbackCountField;
            }
            set {
                this.uniqueNegativeFeedbackCountField = value;
            }
        }
        
        [XmlIgnoreAttribute()]
        public bool UniqueNegativeFeedbackCountSpecified {
            get {
                return this.uniqueNegativeFeedbackCountFieldSpecified;
            }
            set {
                this.uniqueNegativeFeedbackCountFieldSpecified = value;
            }
        }
        
        public int UniquePositiveFeedbackCount {
            get {
                return this.uniquePositiveFeedbackCountField;
            }
            set {
                this.uniquePositiveFeedbackCountField = value;
            }
        }
        
        [XmlIgnoreAttribute()]
        public bool UniquePositiveFeedbackCountSpecified {
            get {
                return this.uniquePositiveFeedbackCountFieldSpecified;
            }
            set {
                this.uniquePositiveFeedbackCountFieldSpecified = value;
            }
        }
        
        public int UniqueNeutralFeedbackCount {
            get {
                return this.uniqueNeutralFeedbackCountField;
            }
            set {
                this.uniqueNeutralFeedbackCountField = value;
            }
        }
        
        [XmlIgnoreAttribute()]
        public bool UniqueNeutralFeedbackCountSpecified {
            get {
                return this.uniqueNeutralFeedbackCountFieldSpecified;
            }
            set {
                this.uniqueNeutralFeedbackCountFieldSpecified = value;
            }
        }
        
        [XmlArrayItemAttribute("AverageRatingSummary", IsNullable=false)]
        public AverageRatingSummaryType[] SellerRatingSummaryArray {
            get {
                return this.sellerRatingSummaryArrayField;
            }
            set {
                this.sellerRatingSummaryArrayField = value;
            }
        }
        
        public SellerRoleMetricsType SellerRoleMetrics {
            get {
                return this.sellerRoleMetricsField;
            }
            set {
                this.sellerRoleMetricsField = value;
            }
        }
        
        public BuyerRoleMetricsType BuyerRoleMetrics {
            get {
                return this.buyerRoleMetricsField;
            }
            set {
                this.buyerRoleMetricsField = value;
            }
        }
    }
}
