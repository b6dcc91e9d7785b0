/*
 * Base validator for consignors that stores the customer id and database. Unless told to skip
 * them, it checks each custom field against the custom field definitions of the Consignors type.
 */
using WLWebApp.Resources;
using FluentValidation;
using Microsoft.Extensions.Localization;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;

namespace DordaNix.Library.Api.Validators;

public class ConsignorValidator : AbstractValidator<Consignor>
{
    protected readonly string customerId;
    protected readonly IDbManager db;

    public ConsignorValidator(string customerId, IStringLocalizer<LocalizedMessages> localizer, IDbManager db, bool ignoreCustomFieldsValidation = false)
    {
        this.customerId = customerId;
        this.db = db;
  
        // DeleteConsignorValidator passes true here, so custom field names are not looked up when
        // deleting. The add validator leaves the default false.
        if(!ignoreCustomFieldsValidation)
        {
            When(x => x.CustomFields != null && x.CustomFields.Count > 0, () =>
            {
                RuleForEach(x => x.CustomFields).SetValidator(new CustomFieldNameAndValueValidator(customerId, localizer, db, Types.CustomFieldTypeEnum.Consignors));
            });
        }
    }
}
