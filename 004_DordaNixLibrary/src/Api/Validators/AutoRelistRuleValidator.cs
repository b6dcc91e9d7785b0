/*
 * Base validator for auto relist rules that keeps the customer id and database for subclasses and
 * registers no rules. The localizer argument is accepted but not stored here.
 */
using WLWebApp.Resources;
using FluentValidation;
using Microsoft.Extensions.Localization;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;

namespace DordaNix.Library.Api.Validators;

public class AutoRelistRuleValidator : AbstractValidator<AutoRelistRule>
{
    protected readonly string customerId;
    protected readonly IDbManager db;

    public AutoRelistRuleValidator(string customerId, IStringLocalizer<LocalizedMessages> localizer, IDbManager db)
    {
        this.customerId = customerId;
        this.db = db;
    }
}
