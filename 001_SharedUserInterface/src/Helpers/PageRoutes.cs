namespace SharedUserInterface.Helpers;

/// <summary>
/// Route segments of pages whose [Route] is built from a constant; each value is the page's name,
/// as the sibling pages' routes are (e.g. "/PaymentPolicyEditor/...").
/// </summary>
public static class PageRoutes
{
    public const string ShowConsignorReport = "ShowConsignorReport";
    public const string ShippingPolicyEditor = "ShippingPolicyEditor";
    public const string ShowGeneratedInvoices = "ShowGeneratedInvoices";
}
