/*
 * Provides the validation rules for adding an auto relist rule, on top of the rules the base
 * validator sets up. The name must be unused for the customer, which is checked against the
 * database. Hours and minutes are checked only when the rule does not run immediately. A new price
 * percentage is required only when the original price is not kept. Each field rule passes the
 * whole model to a static check, because the checks read sibling flags.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FluentValidation;
using Microsoft.Extensions.Localization;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;

namespace DordaNix.Library.Api.Validators
{
    public class AddAutoRelistRuleValidator : AutoRelistRuleValidator
    {
        public AddAutoRelistRuleValidator(string customerId, IStringLocalizer<WLWebApp.Resources.LocalizedMessages> localizer, IDbManager db) : base(customerId, localizer, db)
        {
            // Any existing rule with this name for the customer fails the check.
            RuleFor(x => x.RuleName).MustAsync((AutoRelistRule model, string x, CancellationToken token) => ConfirmThatNameIsNotInUseAsync(model)).WithMessage(localizer["NameIsAlreadyInUse"].Value);

            RuleFor(x => x.Hours).Must((AutoRelistRule model, int? x, ValidationContext<AutoRelistRule> token) => CheckHoursMustBePositive(model)).WithMessage((string)localizer["Hours must be a positive integer"]);
            RuleFor(x => x.Minutes).Must((AutoRelistRule model, int? x, ValidationContext<AutoRelistRule> token) => CheckMinutesMustBePositiveLessThan60(model)).WithMessage((string)localizer["Minutes must be a positive integer"]);
            RuleFor(x => x.NewPricePercentage).Must((AutoRelistRule model, decimal? x, ValidationContext<AutoRelistRule> token) => PricePercentageCannotBeZero(model)).WithMessage((string)localizer["New Price % must not be zero"]);
        }

        private async Task<bool> ConfirmThatNameIsNotInUseAsync(AutoRelistRule model)
        {
            var existingRules = await this.db.GetAutoRelistRulesByName(this.customerId, model.RuleName).ConfigureAwait(false);
            return existingRules.Count <= 0;
        }

        private static bool CheckHoursMustBePositive(AutoRelistRule model)
        {
            // For a rule that does not run immediately, Hours must be at least 1; for example, 2
            // passes, while 0 or null fails.
            if (!model.Immediately && (model.Hours == null ||model.Hours <= 0))
            {
                return false;
            }
            
            return true;
        }

        private static bool CheckMinutesMustBePositiveLessThan60(AutoRelistRule model)
        {
            // The allowed range is 0 to 59, so 59 passes and 60 fails. A null Minutes passes,
            // because lifted comparisons with null are false.
            if (!model.Immediately && (model.Minutes < 0 || model.Minutes >= 60))
            {
                return false;
            }

            return true;
        }

        private static bool PricePercentageCannotBeZero(AutoRelistRule model)
        {
            // Only null or exactly zero fails, so a negative percentage passes this check.
            if (!model.OriginalPrice && ( model.NewPricePercentage == null || model.NewPricePercentage == 0))
            {
                return false;
            }

            return true;
        }
    }
}
