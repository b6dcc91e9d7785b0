/*
 * Holds one Etsy payment template: its id, owning user, a PayPal email and nullable allow_ flags,
 * where null stays distinct from false.
 */
namespace DordaNix.Library.DataAccess.Models;

public class EtsyPaymentTemplate : BaseModel
{
    public long payment_template_id { get; set; }
    public bool? allow_bt { get; set; }
    public bool? allow_check { get; set; }
    public bool? allow_mo { get; set; }
    public bool? allow_other { get; set; }
    public bool? allow_paypal { get; set; }
    public bool? allow_cc { get; set; }
    public string? paypal_email { get; set; }
    public long? user_id { get; set; }
}
