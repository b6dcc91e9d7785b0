/*
 * Validator for consignor policy rates that stores the customer id and database and registers no
 * rules. AddConsignorPolicyValidator applies it to each rate in a policy.
 */
using WLWebApp.Resources;
using FluentValidation;
using Microsoft.Extensions.Localization;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;

namespace DordaNix.Library.Api.Validators;

public class ConsignorPolicyRateValidator : AbstractValidator<ConsignorPolicyRate>
{
    protected readonly string customerId;
    protected readonly IDbManager db;

    public ConsignorPolicyRateValidator(string customerId, IStringLocalizer<LocalizedMessages> localizer, IDbManager db)
    {
        this.customerId = customerId;
        this.db = db;
    }
}
