/*
 * Provides the validation rules for adding an auto list rule, on top of the rules the base
 * validator sets up. The constructor registers a rule that rejects a name already used by this
 * customer and a rule that rejects a start time in the past. Its async check queries the database
 * through the customer id and data manager held by the base class.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FluentValidation;
using Microsoft.Extensions.Localization;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;

namespace DordaNix.Library.Api.Validators
{
    public class AddAutoListRuleValidator : AutoListRuleValidator
    {
        public AddAutoListRuleValidator(string customerId, IStringLocalizer<WLWebApp.Resources.LocalizedMessages> localizer, IDbManager db) : base(customerId, localizer, db)
        {
            // The name counts as taken if the lookup by customer id and name returns any rule,
            // whatever its other fields are.
            RuleFor(x => x.RuleName).MustAsync((AutoListRule model, string x, CancellationToken token) => ConfirmThatNameIsNotInUseAsync(model)).WithMessage(localizer["NameIsAlreadyInUse"].Value);

            // DateTime.UtcNow is read once, when the validator is constructed, so every later
            // validation compares against that moment.
            RuleFor(x => x.StartTime).GreaterThanOrEqualTo(DateTime.UtcNow).WithMessage(localizer["StartTimeCannotBeInThePast"].Value);
        }

        private async Task<bool> ConfirmThatNameIsNotInUseAsync(AutoListRule model)
        {
            var existingRules = await this.db.GetAutoListRulesByName(this.customerId, model.RuleName).ConfigureAwait(false);
            return existingRules.Count <= 0;
        }

        private static bool EndTimeBeInFutureForExistingRule(AutoListRule autoListRule)
        {
            // EndTime must have a value here, since reading Value on an empty nullable throws
            // InvalidOperationException.
            return autoListRule.EndTime.Value > DateTime.UtcNow;
        }

        private async Task<bool> StartTimeCannotBeUpdatedToInThePastAsync(AutoListRule autoListRule)
        {
            //Do not few start in the past if the start time if already in the future
            var existingLr = await this.db.GetAutoListRuleById(this.customerId, autoListRule.RuleId);
            // A rule id with no stored rule fails the check.
            if (existingLr == null)
            {
                return false;
            }

            // For example, a stored start one day ahead and a new start one hour ago fails, while
            // a stored start already past accepts any new start.
            if (existingLr.StartTime > DateTime.UtcNow && autoListRule.StartTime < DateTime.UtcNow)
            {
                return false;
            }

            return true;
        }
    }
}
