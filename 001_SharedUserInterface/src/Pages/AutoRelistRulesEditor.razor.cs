/*
 * Checks an auto-relist rule passed in as a component parameter before it is saved. Checks run in
 * a fixed order and stop at the first failure, which is shown through DisplayError and returns
 * false. Validating also changes the rule: an immediate rule has its delay cleared.
 */
using Microsoft.AspNetCore.Components;
using SharedUserInterface.Shared;
using DordaNix.Library.DataAccess.Models;

namespace SharedUserInterface.Pages
{
    [Route($"/AutoRelistRulesEditor")]
    public partial class AutoRelistRulesEditor() : BasePage(isRoutablePage: true)
    {
        #region Public Properties

        [Parameter]
        public AutoRelistRule? AutoRelistRule { get; set; }

        [Parameter]
        public bool IsAdding { get; set; }

        [Parameter]
        public EventCallback<bool> OnClose { get; set; }

        #endregion Public Properties

        #region Private Methods

        private bool IsValidForNew()
        {
            // A missing rule fails without showing any message.
            if (AutoRelistRule == null) return false;

            if (string.IsNullOrWhiteSpace(AutoRelistRule.RuleName))
            {
                DisplayError("Rule name must be entered");
                return false;
            }

            // A percentage is needed only when OriginalPrice is false. A null or 0 value fails,
            // but a negative value passes.
            if (!AutoRelistRule.OriginalPrice && (!AutoRelistRule.NewPricePercentage.HasValue || AutoRelistRule.NewPricePercentage == 0))
            {
                DisplayError("New price % must be entered and can not be 0");
                return false;
            }

            if (!AutoRelistRule.Immediately)
            {
                // One value is enough. For example, Hours null with Minutes 0 passes, so a zero
                // delay is accepted.
                if (!AutoRelistRule.Hours.HasValue && !AutoRelistRule.Minutes.HasValue)
                {
                    DisplayError("At least one of Hours or Minutes must be specified");
                    return false;
                }

                // Check if hours/minutes are valid
                if (AutoRelistRule.Hours.HasValue && AutoRelistRule.Hours < 0)
                {
                    DisplayError("Hours can't be negative");
                    return false;
                }

                if (AutoRelistRule.Minutes.HasValue && AutoRelistRule.Minutes < 0)
                {
                    DisplayError("Minutes can't be negative");
                    return false;
                }
            }
            else
            {
                // Any delay already entered is thrown away on the bound rule itself.
                AutoRelistRule.Hours = null;
                AutoRelistRule.Minutes = null;
            }

            return true;
        }

        private bool IsValidForEdit()
        {
            // Edits go through exactly the same checks, including the clearing of the delay.
            return IsValidForNew();
        }
        #endregion Private Methods
    }
}
