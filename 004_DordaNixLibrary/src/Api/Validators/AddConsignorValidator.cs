/*
 * Checks a consignor before it is added by rejecting a ConsignorName that the database already
 * holds for the constructor's customer, reporting NameIsAlreadyInUse. The base constructor is
 * called without the skip flag, so custom fields are validated as well.
 */
using WLWebApp.Resources;
using FluentValidation;
using Microsoft.Extensions.Localization;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;

namespace DordaNix.Library.Api.Validators;

public class AddConsignorValidator : ConsignorValidator
{
    
    public AddConsignorValidator(string customerId, IStringLocalizer<LocalizedMessages> localizer, IDbManager db)
        : base(customerId, localizer, db)
    {
        DefaultValidatorOptions.WithMessage<Consignor, string>(
            RuleFor(x => x.ConsignorName).MustAsync((model, x, token) => { return ConfirmThatNameIsNotInUseAsync(model); }),
            localizer["NameIsAlreadyInUse"].Value);
    }

    private async Task<bool> ConfirmThatNameIsNotInUseAsync(Consignor model)
    {
        var check = await db.GetConsignorByName(customerId, model.ConsignorName).ConfigureAwait(false);
        // A name passes only when the lookup finds nothing. A count of one or more fails the rule.
        return check.Count <= 0;
    }
}
