/*
 * Checks an auto list rule before deletion. The RuleId fails with AutoListRuleIsInUse when the
 * database reports that any template still uses the rule for the constructor's customer.
 */
using WLWebApp.Resources;
using FluentValidation;
using Microsoft.Extensions.Localization;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;

namespace DordaNix.Library.Api.Validators;

public class DeleteAutoListRuleValidator : AutoListRuleValidator
{
    public DeleteAutoListRuleValidator(string customerId, IStringLocalizer<LocalizedMessages> localizer, IDbManager db)
        : base(customerId, localizer, db)
    {
        DefaultValidatorOptions.WithMessage<AutoListRule, long>(
            RuleFor(x => x.RuleId).MustAsync((model, x, token) => { return NotBeInUseByAnyTemplateAsync(model); }),
            localizer["AutoListRuleIsInUse"].Value);
    }

    private async Task<bool> NotBeInUseByAnyTemplateAsync(AutoListRule model)
    {
        var check = await db.IsAutoListRuleInUseByAnyTemplateAsync(customerId, model.RuleId).ConfigureAwait(false);
        // The in-use flag is inverted, so the rule passes only when nothing refers to it.
        return !check;
    }
}
