/*
 * Base validator for auto list rules that stores the customer id, localizer and database for
 * subclasses. It registers no rules itself, so an instance accepts every model until a subclass
 * adds rules.
 */
using WLWebApp.Resources;
using FluentValidation;
using Microsoft.Extensions.Localization;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;

namespace DordaNix.Library.Api.Validators;

public class AutoListRuleValidator : AbstractValidator<AutoListRule>
{
    protected readonly string customerId;
    protected readonly IStringLocalizer<LocalizedMessages> localizer;
    protected readonly IDbManager db;

    public AutoListRuleValidator(string customerId, IStringLocalizer<LocalizedMessages> localizer, IDbManager db)
    {
        this.customerId = customerId;
        this.localizer = localizer;
        this.db = db;
    }
}
