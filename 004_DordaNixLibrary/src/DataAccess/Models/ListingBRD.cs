/*
 * Buyer-requirement settings, held as a list on Listing. Every member is nullable, so null stays
 * distinct from false or zero; the class has no base type and no logic.
 */
namespace DordaNix.Library.DataAccess.Models
{
  public class ListingBRD
  {
    public bool? LinkedPayPalAccount { get; set; }
    public int? MaximumBuyerPolicyViolationsCount {  get; set; }
    public string MaximumBuyerPolicyViolationsPeriod {  get; set; }
    public int? MaximumItemRequirements_ItemCount {  get; set; }
    public int? MaximumItemRequirements_MinFeedbackScore {  get; set; }
    public int? MaximumUnpaidItemStrikes_Count {  get; set; }
    public string MaximumUnpaidItemStrikes_Period {  get; set; }
    public int? MinimumFeedbackScore {  get; set; }
    public bool? ShipToRegistrationCountry {  get; set; }
    public int? VerifiedUserRequirements_MinimumFeedbackScore {  get; set; }
    public bool? VerifiedUserRequirements_VerifiedUser {  get; set; }
    public bool? ZeroFeedbackScore { get; set; }
  }
}
