using WLWebApp.Resources;
using FluentValidation;
using Microsoft.Extensions.Localization;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;

namespace DordaNix.Library.Api.Validators;

/// <summary>
/// Skips custom field checks by passing true, so deleting a consignor never queries custom field
/// definitions.
/// </summary>
public class DeleteConsignorValidator : ConsignorValidator
{

    public DeleteConsignorValidator(string customerId, IStringLocalizer<LocalizedMessages> localizer, IDbManager db)
        : base(customerId, localizer, db, true)
    {
        // Nothing to validate at the moment, we just need an empty validator class to call APIs with the proper validator
    }

}
