/*
 * Page code-behind that only constructs its BasePage with the flag true.
 */
using SharedUserInterface.Shared;

namespace SharedUserInterface.Pages;

public partial class CSVMappers : BasePage
{
    public CSVMappers() : base(true)
    { }
}
