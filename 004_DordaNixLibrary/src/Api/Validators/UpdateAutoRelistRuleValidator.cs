/*
 * Adds update-specific checks for auto-relist rules on top of AutoRelistRuleValidator. The name
 * must not belong to a different rule of the same customer. When the rule is not immediate, it
 * needs positive hours and minutes from 1 to 59. When it does not use the original price, it needs
 * a non-zero new price percentage. Each check reads the whole model rather than only the property
 * it is attached to, so its flags decide whether the value matters at all.
 */
using FluentValidation;
using Microsoft.Extensions.Localization;
using System.Threading.Tasks;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using WLWebApp.Resources;

namespace DordaNix.Library.Api.Validators
{
    public class UpdateAutoRelistRuleValidator : AutoRelistRuleValidator
    {
        public UpdateAutoRelistRuleValidator(string customerId, IStringLocalizer<LocalizedMessages> localizer, IDbManager db) : base(customerId, localizer, db)
        { 
            // Only this name check reaches the database; the other three rules work on the model
            // alone.
            RuleFor(x => x.RuleName)
                .MustAsync((model, x, token) => ConfirmThatNameIsNotInUseAsync(model))
                .WithMessage(localizer["NameIsAlreadyInUse"].Value);
            // Skipped in effect when Immediately is true, since the check then returns true
            // whatever Hours holds.
            RuleFor(x => x.Hours)
                .Must((model, x, token) => CheckHoursMustBePositive(model))
                .WithMessage(localizer["Hours must be a positive integer"]);
            // With Immediately false, Minutes must be 1 to 59. Example: Hours 2 with Minutes 0
            // fails here, and Minutes 60 fails as well.
            RuleFor(x => x.Minutes)
                .Must((model, x, token) => CheckMinutesMustBePositiveLessThan60(model))
                .WithMessage(localizer["Minutes must be a positive integer"]);
            // Only null and zero are rejected; a negative percentage passes. With OriginalPrice
            // true the value is ignored.
            RuleFor(x => x.NewPricePercentage)
                .Must((model, x, token) => PricePercentageCannotBeZero(model))
                .WithMessage(localizer["New Price % must not be zero"]);
        }
        /// <summary>
        /// Passes when no rule of this customer has the name, or when all matches carry the model's
        /// own RuleId, meaning the rule keeps its current name.
        /// </summary>
        private async Task<bool> ConfirmThatNameIsNotInUseAsync(AutoRelistRule model)
        {
            var ruleWithSameName = await db
                .GetAutoRelistRulesByName(customerId, model.RuleName)
                .ConfigureAwait(false);

            foreach (var rule in ruleWithSameName)
            {
                if (rule.RuleId != model.RuleId) 
                    return false;
            }
            return true;
        }
        private static bool CheckHoursMustBePositive(AutoRelistRule model)
        {
            if (!model.Immediately && (model.Hours == null || model.Hours <= 0))
            {
                return false;
            }
            return true;
        }
        private static bool CheckMinutesMustBePositiveLessThan60(AutoRelistRule model)
        {
            if (!model.Immediately && (model.Minutes == null || model.Minutes <= 0 || model.Minutes >= 60))
            {
                return false;
            }
            return true;
        }
        private static bool PricePercentageCannotBeZero(AutoRelistRule model)
        {
            if (!model.OriginalPrice && (model.NewPricePercentage == null || model.NewPricePercentage == 0))
            {
                return false;
            }
            return true;
        }
    }
}
