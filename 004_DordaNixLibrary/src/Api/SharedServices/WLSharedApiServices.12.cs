using Microsoft.Extensions.Localization;
using DordaNix.Library.Core;
using DordaNix.Library.DataAccess;
using DordaNix.Library.Exceptions;
using WLWebApp.Resources;

namespace DordaNix.Library.Api.SharedServices;

public partial class WLSharedApiServices : IWLSharedApiServices // partial class
{
    /// <summary>
    /// Data access used for lookups, queuing and trial and subscription checks.
    /// </summary>
    private readonly IDbManager db;
    private readonly IStringLocalizer<LocalizedMessages> localizer;
    private readonly ListingManager lm;
    /// <summary>
    /// Loads the name-to-ID lookup tables used by ConvertIdsToDescriptions.
    /// </summary>
    private readonly Helpers helpers;
}
