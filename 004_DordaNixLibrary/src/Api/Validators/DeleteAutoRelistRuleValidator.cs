/*
 * Checks an auto relist rule before deletion. The RuleId fails with AutoRelistRuleIsInUse when the
 * database reports the rule is still in use for the constructor's customer.
 */
using WLWebApp.Resources;
using FluentValidation;
using Microsoft.Extensions.Localization;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;

namespace DordaNix.Library.Api.Validators;

public class DeleteAutoRelistRuleValidator : AutoRelistRuleValidator
{
    public DeleteAutoRelistRuleValidator(string customerId, IStringLocalizer<LocalizedMessages> localizer, IDbManager db)
        : base(customerId, localizer, db)
    {
        DefaultValidatorOptions.WithMessage<AutoRelistRule, long>(
            RuleFor(x => x.RuleId).MustAsync((model, x, token) => { return NotBeInUseByAnyTemplateAsync(model); }),
            localizer["AutoRelistRuleIsInUse"].Value);
    }

    private async Task<bool> NotBeInUseByAnyTemplateAsync(AutoRelistRule model)
    {
        // The query asks whether any listing uses the rule. A true result is inverted and makes
        // the validation fail.
        var check = await db.IsAutoRelistRuleInUseByAnyListingAsync(customerId, model.RuleId).ConfigureAwait(false);
        return !check;
    }
}
