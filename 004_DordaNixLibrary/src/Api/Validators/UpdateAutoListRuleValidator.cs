/*
 * Adds update-specific checks for auto-list rules on top of the base AutoListRuleValidator rules,
 * using the customerId and db it inherits. A new name must not belong to a different rule of the
 * same customer. A set EndTime must lie in the future. A stored start that is still pending cannot
 * be moved to a time already past. The name and start-time checks each query the database once per
 * validation.
 */
using FluentValidation;
using Microsoft.Extensions.Localization;
using System;
using System.Threading.Tasks;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using WLWebApp.Resources;

namespace DordaNix.Library.Api.Validators
{
    public class UpdateAutoListRuleValidator : AutoListRuleValidator
    {
        public UpdateAutoListRuleValidator(string customerId, IStringLocalizer<LocalizedMessages> localizer, IDbManager db) : base(customerId, localizer, db)
        { 
            RuleFor(x => x.RuleName)
                .MustAsync((autoListRule, x, token) => ConfirmThatNameIsNotInUseAsync(autoListRule))
                .WithMessage(localizer["NameIsAlreadyInUse"].Value);
            //Only validate EndTime if EndTime is not null
            When(x => x.EndTime.HasValue, () =>
            {
                // This rule sits inside the When block, so it runs only when EndTime has a value,
                // and the .Value read in EndTimeBeInFutureForExistingRule never meets null.
                RuleFor(x => x.EndTime)
                    .Must((rule, endTime) => EndTimeBeInFutureForExistingRule(rule))
                    .WithMessage(localizer["EndTimeBeInFutureForExistingRule"].Value);
            });
            RuleFor(x => x.StartTime)
                .MustAsync((rule, startTime, token) => StartTimeCannotBeUpdatedToInThePastAsync(rule))
                .WithMessage(localizer["StartTimeCannotBeUpdatedToInThePastAsync"].Value);
        }
        /// <summary>
        /// Passes when every stored rule with this name has the model's own RuleId. Example:
        /// renaming rule 7 to "Weekly" returns only rule 7, which passes. A result of rules 7 and 9
        /// fails.
        /// </summary>
        private async Task<bool> ConfirmThatNameIsNotInUseAsync(AutoListRule model)
        {   
            var autoListRulesForThisName = await db
                .GetAutoListRulesByName(customerId, model.RuleName)
                .ConfigureAwait(false);

            foreach (var rule in autoListRulesForThisName)
            {
                if (rule.RuleId != model.RuleId) 
                    return false;
            }
            return true;
        }
        /// <summary>
        /// Strictly later than UtcNow, so an EndTime equal to the current instant fails.
        /// </summary>
        private static bool EndTimeBeInFutureForExistingRule(AutoListRule autoListRule)
        {
            return autoListRule.EndTime.Value > DateTime.UtcNow;
        }
        /// <summary>
        /// Fails only when the stored rule has not started yet and the new StartTime is already
        /// past. A rule whose stored start is past may keep or change its start freely. Example:
        /// stored start tomorrow, new start yesterday gives false.
        /// </summary>
        private async Task<bool> StartTimeCannotBeUpdatedToInThePastAsync(AutoListRule autoListRule)
        {
            var ruleFromDB = await db
                .GetAutoListRuleById(customerId, autoListRule.RuleId)
                .ConfigureAwait(false);
            if ((ruleFromDB.StartTime > DateTime.UtcNow) && (autoListRule.StartTime < DateTime.UtcNow))
            {
                return false;
            }
            return true;
        }
    }
}
