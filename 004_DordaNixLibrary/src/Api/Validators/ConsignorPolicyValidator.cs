/*
 * Base validator for consignor policies that keeps the customer id and database for subclasses. It
 * registers no rules itself, so subclasses such as the add validator supply the checks.
 */
using WLWebApp.Resources;
using FluentValidation;
using Microsoft.Extensions.Localization;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;

namespace DordaNix.Library.Api.Validators;

public class ConsignorPolicyValidator : AbstractValidator<ConsignorPolicy>
{
    protected readonly string customerId;
    protected readonly IDbManager db;

    public ConsignorPolicyValidator(string customerId, IStringLocalizer<LocalizedMessages> localizer, IDbManager db)
    {
        this.customerId = customerId;
        this.db = db;
    }
}
