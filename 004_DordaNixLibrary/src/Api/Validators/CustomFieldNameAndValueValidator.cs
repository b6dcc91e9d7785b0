/*
 * Extends the name and value checks for custom fields. Besides both parts being non-empty, the
 * Name must match a custom field defined for the customer under the type given to the constructor.
 * Otherwise CustomFieldNameIsInvalid is reported.
 */
using WLWebApp.Resources;
using FluentValidation;
using Microsoft.Extensions.Localization;
using DordaNix.Library.DataAccess;

namespace DordaNix.Library.Api.Validators;

public class CustomFieldNameAndValueValidator : NameAndValueValidator
{
    private readonly Types.CustomFieldTypeEnum cfType;

    public CustomFieldNameAndValueValidator(string customerId, IStringLocalizer<LocalizedMessages> localizer, IDbManager db, Types.CustomFieldTypeEnum cfType) 
        : base(customerId, localizer, db)
    {
        this.cfType = cfType;

        DefaultValidatorOptions.WithMessage<NameAndValue, string>(
            RuleFor(x => x.Name).MustAsync((model, x, token) => { return VerifyCustomFieldNameIsValidAsync(model); }),
            localizer["CustomFieldNameIsInvalid"].Value);
        
    }

    private async Task<bool> VerifyCustomFieldNameIsValidAsync(NameAndValue model)
    {
        // The enum member's name, for example Consignors, is sent as the type string. A null
        // result means no such field exists, so the rule fails.
        var check = await db.GetCustomFieldByTypeAndNameAsync(customerId, cfType.ToString(), model.Name);
        return check != null;
    }
}
