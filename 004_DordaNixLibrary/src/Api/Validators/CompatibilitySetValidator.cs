/*
 * Base validator for compatibility sets that keeps the customer id and database for subclasses. It
 * registers no rules of its own, so add and delete subclasses supply all checks.
 */
using WLWebApp.Resources;
using FluentValidation;
using Microsoft.Extensions.Localization;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;

namespace DordaNix.Library.Api.Validators;

public class CompatibilitySetValidator : AbstractValidator<CompatibilitySet>
{
    protected readonly string customerId;
    protected readonly IDbManager db;

    public CompatibilitySetValidator(string customerId, IStringLocalizer<LocalizedMessages> localizer, IDbManager db)
    {
        this.customerId = customerId;
        this.db = db;
    }
}
