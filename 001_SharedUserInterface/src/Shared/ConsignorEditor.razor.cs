using Microsoft.AspNetCore.Components;
using DordaNix.Library;
using DordaNix.Library.DataAccess.Models;

namespace SharedUserInterface.Shared;

public partial class ConsignorEditor:BasePage
{
    #region Properties
    /// <summary>
    /// Bound fields edit this instance in place; even after Cancel the caller's object keeps the
    /// typed changes.
    /// </summary>
    [Parameter] 
    public Consignor Model { get; set; }
    #endregion

    #region Local Vars
    /// <summary>
    /// Markup renders nothing until this is set, so the dialog body never draws before base
    /// initialization finishes.
    /// </summary>
    bool isInitialized = false;
    #endregion

    #region Constructor
    public ConsignorEditor() : base(true)
    {
    }//ConsignorEditor
    #endregion
    
    #region Lifecycle
    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync().ConfigureAwait(false);

        isInitialized = true;
    }//OnInitializedAsync
    #endregion
    
    #region Form State Management
    /// <summary>
    /// Checks against the data model for validity.  Data should generally be valid since the user should be unable to
    /// set bad values but this method performs error checking at the highest level and is the last line of defense
    /// before preventing user errors from creating invalid data (or data they did not intend).
    /// </summary>
    /// <returns>True if data is valid, false if the user input has at least one invalid component.</returns>
    private bool IsDataValid()
    {
        bool isValid = true;

        // Whitespace-only names such as "   " fail, not just null or empty.
        if (string.IsNullOrWhiteSpace(Model.ConsignorName))
        {
            isValid = false;
            DisplayError("Consignor name must be entered");
        }

        // Returns true when every check passes; each failed check shows its own error and leaves
        // the dialog open.
        return isValid;
    }//IsDataValid
    #endregion
}//Class ConsignorEditor
