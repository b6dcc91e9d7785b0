using WLWebApp.Resources;
using FluentValidation;
using Microsoft.Extensions.Localization;
using DordaNix.Library.DataAccess;

namespace DordaNix.Library.Api.Validators;

/// <summary>
/// Class for validating NameAndValue models - used as base for other more complex validators
/// </summary>
public class NameAndValueValidator : AbstractValidator<NameAndValue>
{
    /// <summary>
    /// Derived validators use these for their database lookups; the localizer is used only within
    /// the constructor.
    /// </summary>
    protected readonly string customerId;
    protected readonly IDbManager db;

    /// <summary>
    /// Both Name and Value must be non-empty. FluentValidation's NotEmpty rejects null, an empty
    /// string and whitespace-only text, and each one reports the MustBeEntered message.
    /// </summary>
    public NameAndValueValidator(string customerId, IStringLocalizer<LocalizedMessages> localizer, IDbManager db)
    {
        this.customerId = customerId;
        this.db = db;

        // name can not be empty
        DefaultValidatorOptions.WithMessage<NameAndValue, string>(
            RuleFor(x => x.Name).NotEmpty(),
            localizer["MustBeEntered"].Value);

        // value can not be empty
        DefaultValidatorOptions.WithMessage<NameAndValue, string>(
            RuleFor(x => x.Value).NotEmpty(),
            localizer["MustBeEntered"].Value);
    }

}
