/*
 * Builds a MudBlazor search dialog by hand in a render tree, where the user composes
 * field/operator/value conditions, loads or saves them as rule-based folders through ApiHelper,
 * and closes the dialog with a SearchModel. Initialization fetches folders, indexes the search
 * fields by name, applies any field and operator preselected by the caller, then appends the last
 * saved search for the view. Choosing a field fills the operator list by data type, and choosing
 * an operator decides which value input becomes visible through inline style strings. Each new
 * condition passes IsSearchValid before CreateRuleCondition builds it from the current inputs, and
 * Search, SaveFolderAsync and SearchButtonClicked all reuse that same validate-then-build path.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using MudBlazor;

using SharedUserInterface.Helpers;

using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;

using DordaNix.Library;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Types;

using static SharedUserInterface.Helpers.JTokenToDotNetObject;

using AddFolderRequest = DordaNix.Library.Api.Requests.AddFolderRequest;
using EditFolderRequest = DordaNix.Library.Api.Requests.EditFolderRequest;

namespace SharedUserInterface.Shared;
public class SelectSearchFields : BasePage
{
    /// <summary>
    /// Blazor's default component activator needs a parameterless constructor, so this one selects
    /// the dialog mode, with renderAsSearchBar false.
    /// </summary>
    public SelectSearchFields() : this(false)
    {
    }

    /// <summary>
    /// The flag picks the single-search endpoint in LoadLastSearchModel, and it decides whether a
    /// lone loaded condition is moved straight into the inputs during InitializeAsync.
    /// </summary>
    public SelectSearchFields(bool renderAsSearchBar) : base(true)
    {
        // The operator label map must exist before any AddOperator call, and
        // OnSelectedSearchFieldChanged can already run inside InitializeAsync.
        InitMapOfOperationEnumValueByItsName();
        this.renderAsSearchBar = renderAsSearchBar;
    }

    #region Bindable properties / variables

    /// <summary>
    /// SearchButtonClicked and Cancel close the dialog through this instance, so both need the
    /// component to be hosted by MudBlazor's dialog service, which cascades it.
    /// </summary>
    [CascadingParameter] private MudDialogInstance MudDialog { get; set; }
    /// <summary>
    /// Chooses which view's folders and last search are fetched, and it is sent with a newly
    /// created folder.
    /// </summary>
    [Parameter, Required] public ViewTypeEnum ViewType { get; set; }

    /// <summary>
    ///  Fields that are available to search on
    /// </summary>
    [Parameter, Required] public List<ColumnProperty> AvailableSearchFields { get; set; }

    /// <summary>
    /// A parent may pass folders in; GetFolders(false) calls the API only while this is still null.
    /// </summary>
    [Parameter] public FoldersViewResponse Folders { get; set; }

    /// <summary>
    /// Feeds the saved-search selector, which is rendered only while this list is non-null;
    /// GetFolders reassigns it after every load.
    /// </summary>
    protected List<RuleBasedFolderData> AvailableRuleBasedFolders { get; set; }

    /// <summary>
    /// Keyed by ColumnProperty.PropertyName and refilled in InitializeAsync; Dictionary.Add throws
    /// ArgumentException if two available fields share a PropertyName.
    /// </summary>
    protected readonly Dictionary<string, ColumnProperty> mapOfSearchFieldsByItsName = new();


    /// <summary>
    /// Holds a PropertyName, matching the Value of the field select items; a caller may preset it
    /// to open the dialog on one field.
    /// </summary>
    [Parameter] public string SelectedSearchField { get; set; }

    /// <summary>
    /// Null when no field is chosen, or when GetColumnProperty finds the name neither as-is nor
    /// with the "CF:" prefix.
    /// </summary>
    protected ColumnProperty SelectedSearchColumnProperty => string.IsNullOrWhiteSpace(SelectedSearchField) ? null : GetColumnProperty(SelectedSearchField);

    [Parameter] public EventCallback<SearchModel> OnSearch { get; set; }

    /// <summary>
    /// Name is the display label from mapOfOperationEnumValueByItsName and Value is the
    /// OperationEnum member name, which later code turns back into the enum with Enum.Parse.
    /// </summary>
    protected List<NameAndValue> AvailableOperators { get; set; } = new();

    /// <summary>
    /// Holds an OperationEnum member name such as "Between"; a caller may preset it, and
    /// InitializeAsync replays it after the field is applied.
    /// </summary>
    [Parameter] public string SelectedOperator { get; set; }

    /// <summary>
    /// Starts as true; copied into every SearchModel and folder request, and overwritten by a
    /// loaded search or a chosen folder.
    /// </summary>
    protected bool MustSatisfyAllConditions { get; set; } = true;
    private string SelectedOperatorVisibility { get; set; } = INVISIBLE;

    /// <summary>
    /// Free-text inputs for single-value operators (Value) and for Between (StartingValue,
    /// EndingValue); the date pickers write into these same strings through the Date* properties.
    /// </summary>
    protected string Value { get; set; }
    protected string StartingValue { get; set; }
    protected string EndingValue { get; set; }

    /// <summary>
    /// String-backed view of Value for the date picker: the setter stores the date in yyyy-MM-dd
    /// form and drops the time of day, and the getter returns null for blank or unparsable text,
    /// parsed with the current culture.
    /// </summary>
    protected DateTime? DateValue
    {
        get
        {
            return string.IsNullOrWhiteSpace(Value) ? null : !DateTime.TryParse(Value, out DateTime result) ? null : result;
        }
        set
        {
            Value = value.HasValue ? value.Value.ToString("yyyy-MM-dd") : null;
        }
    }
    /// <summary>
    /// Same string-backed conversion as DateValue, over StartingValue, for the first date of a
    /// Between range.
    /// </summary>
    protected DateTime? DateStartingValue
    {
        get
        {
            return string.IsNullOrWhiteSpace(StartingValue) ? null : !DateTime.TryParse(StartingValue, out DateTime result) ? null : result;
        }
        set
        {
            StartingValue = value.HasValue ? value.Value.ToString("yyyy-MM-dd") : null;
        }
    }

    /// <summary>
    /// Same string-backed conversion as DateValue, over EndingValue, for the last date of a Between
    /// range.
    /// </summary>
    protected DateTime? DateEndingValue
    {
        get
        {
            return string.IsNullOrWhiteSpace(EndingValue) ? null : !DateTime.TryParse(EndingValue, out DateTime result) ? null : result;
        }
        set
        {
            EndingValue = value.HasValue ? value.Value.ToString("yyyy-MM-dd") : null;
        }
    }

    /// <summary>
    /// Names (not stored values) of the field's AvailableValues, or "True" and "False" for Boolean
    /// fields; null hides the value select entirely.
    /// </summary>
    protected List<string> AvailableValues { get; set; }
    /// <summary>
    /// Holds a display Name; CreateRuleCondition maps it back to the matching stored Value for
    /// pick-list fields.
    /// </summary>
    protected string SelectedValue { get; set; }

    /// <summary>
    /// Copied into each RuleCondition when it is created, so every condition in the list keeps its
    /// own setting.
    /// </summary>
    protected bool CaseSensitiveSearch { get; set; }
    
    protected bool SearchWithinFolder { get; set; }

    /// <summary>
    /// The visibility values are inline CSS styles placed on wrapper divs; EditCondition also reads
    /// them to decide which input receives a loaded value.
    /// </summary>
    protected string ValueVisibility { get; set; } = INVISIBLE;
    protected string StartingValueVisibility { get; set; } = INVISIBLE;
    protected string EndingValueVisibility { get; set; } = INVISIBLE;
    protected string SelectedValueVisibility { get; set; } = INVISIBLE;

    /// <summary>
    /// The conditions added so far, shown in the table; choosing a folder assigns that folder's own
    /// Conditions list object here, so later adds and removals change that list.
    /// </summary>
    protected List<RuleCondition> SearchConditions { get; set; } = new();

    /// <summary>
    /// Set by ShowSearchDialog and cleared by HideSearchDialog.
    /// </summary>
    private bool IsVisible { get; set; }

    /// <summary>
    /// The setter schedules a re-render and discards the returned task, so assigning the title
    /// never waits for rendering.
    /// </summary>
    protected string FolderTitle
    {
        get
        {
            return _folderTitle;
        }
        set
        {
            _folderTitle = value;
            _ = InvokeAsync(StateHasChanged);
        }
    }

    private bool IsSaveEnabled
    {
        get
        {
            return !string.IsNullOrWhiteSpace(FolderTitle);
        }
    }

    #endregion Bindable properties / variables

    #region Private variables

    /// <summary>
    /// Inline style values: "display:none" hides a wrapper div, and the empty string leaves the
    /// element with no inline style, so it shows.
    /// </summary>
    protected const string INVISIBLE = "display:none";
    protected const string VISIBLE = "";

    private readonly bool renderAsSearchBar;

    /// <summary>
    /// Null means the current search is not yet a saved folder, so SaveFolderAsync creates one;
    /// otherwise it updates this id. The id is set by the selector and after a create, and cleared
    /// after a delete.
    /// </summary>
    protected long? SelectedFolderId;
    protected string _folderTitle;

    #endregion Private variables

    /// <summary>
    /// Component state is loaded by InitializeAsync before the base initialization runs.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await InitializeAsync().ConfigureAwait(false);
        await base.OnInitializedAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// With forceLoad false, an existing Folders value is reused. A failed response keeps the
    /// previous Folders, and AvailableRuleBasedFolders is re-derived either way, becoming null when
    /// Folders is null.
    /// </summary>
    protected async Task GetFolders(bool forceLoad)
    {
        if (Folders == null || forceLoad)
        {
            ApiResponse response = await ApiHelper.GetListOfFoldersForView(ViewType).ConfigureAwait(false);
            if (ProcessResponse(response))
            {
                Folders = response.Convert<FoldersViewResponse>();
            }
        }
        AvailableRuleBasedFolders = Folders?.RuleBasedFolders;
        ConsoleWriteLine($"# of available rule based folders: {AvailableRuleBasedFolders?.Count ?? 0}");
    }

    /// <summary>
    /// The steps run in order: folders, then the field map (which the field and operator handlers
    /// need), then the preselections, then the last saved search.
    /// </summary>
    private async Task InitializeAsync()
    {
        await GetFolders(false).ConfigureAwait(false);

        if (AvailableSearchFields != null)
        {
            // Clearing first stops a repeated initialization from throwing on keys that are
            // already present.
            mapOfSearchFieldsByItsName.Clear();
            foreach (var field in AvailableSearchFields)
            {
                mapOfSearchFieldsByItsName.Add(field.PropertyName, field);
            }
            ConsoleWriteLine($"mapOfSearchFieldsByItsName contains {mapOfSearchFieldsByItsName.Count} entries");
        }

        // OnSelectedSearchFieldChanged resets SelectedOperator to null, so the caller's operator
        // is captured here and replayed afterwards; without this the preset operator would be
        // lost.
        var optionSelectedByCaller = SelectedOperator;

        if (!string.IsNullOrWhiteSpace(SelectedSearchField))
        {
            OnSelectedSearchFieldChanged(SelectedSearchField);
        }

        if (!string.IsNullOrWhiteSpace(optionSelectedByCaller))
        {
            await OnSelectedOperatorChanged(optionSelectedByCaller).ConfigureAwait(false);
        }

        // LoadLastSearchModel appends to SearchConditions and does not replace it.
        await LoadLastSearchModel().ConfigureAwait(false);
        if (renderAsSearchBar)
        {
            // In search-bar mode a search with exactly one condition is moved into the inputs for
            // direct editing; EditCondition also removes it from the list.
            if (SearchConditions != null && SearchConditions.Count == 1)
            {
                await EditCondition(SearchConditions[0]).ConfigureAwait(false);
            }
        }
    }

    /// <summary>
    /// Get the last search settings
    /// </summary>
    protected async Task LoadLastSearchModel()
    {
        // Search-bar mode asks for the last single search, and the dialog asks for the last full
        // search of this view.
        ApiResponse response;
        if (renderAsSearchBar)
        {
            response = await ApiHelper.GetLastSingleSearchForView(ViewType).ConfigureAwait(false);
        }
        else
        {
            response = await ApiHelper.GetLastSearchForView(ViewType).ConfigureAwait(false);
        }
        if (ProcessResponse(response))
        {
            var model = response.Convert<SearchModel>();
            if (model != null)
            {
                MustSatisfyAllConditions = model.MustSatisfyAllConditions;
                SearchWithinFolder = model.SearchWithinFolder;
                // AddRange needs model.SearchConditions to be non-null, and it adds to any
                // conditions already present.
                SearchConditions.AddRange(model.SearchConditions);
            }
        }
    }

    /// <summary>
    /// A null id, or an id that matches no folder, clears the title and conditions but keeps the
    /// two flags. The lookup assumes AvailableRuleBasedFolders is loaded, which holds because the
    /// selector is rendered only then.
    /// </summary>
    protected virtual async Task OnSelectedFolderChanged(long? selectedFolderId)
    {
        SelectedFolderId = selectedFolderId;
        RuleBasedFolderData folder = null;
        if (selectedFolderId != null)
        {
            folder = AvailableRuleBasedFolders.FirstOrDefault(f => f.FolderId == selectedFolderId);
        }

        if (folder == null)
        {
            FolderTitle = null;
            SearchConditions = new();
            return;
        }

        // A matching folder replaces the title, both flags and the condition list all at once.
        FolderTitle = folder.Title;
        MustSatisfyAllConditions = folder.AllRuleConditionsMustBeTrue;
        SearchWithinFolder = folder.SearchWithinFolder;
        SearchConditions = folder.Conditions;
        await InvokeAsync(StateHasChanged).ConfigureAwait(false);
    }

    /// <summary>
    /// Resets every downstream choice and hides all value inputs, then rebuilds the operator list
    /// for the field. The name must resolve through GetColumnProperty, because a null column
    /// property is dereferenced below.
    /// </summary>
    protected void OnSelectedSearchFieldChanged(string selectedSearchField)
    {
        SelectedSearchField = selectedSearchField;

        SelectedOperator = null;
        Value = null;
        StartingValue = null;
        EndingValue = null;
        AvailableValues = null;
        SelectedValue = null;

        SelectedOperatorVisibility = INVISIBLE;
        ValueVisibility = INVISIBLE;
        StartingValueVisibility = INVISIBLE;
        EndingValueVisibility = INVISIBLE;
        SelectedValueVisibility = INVISIBLE;

        ClearMessage();

        // An empty name, as passed by ShowSearchDialog and after adding a condition, stops here
        // with everything cleared.
        if (string.IsNullOrWhiteSpace(selectedSearchField))
        {
            return;
        }

        var columnProperty = GetColumnProperty(selectedSearchField);

        SelectedOperatorVisibility = VISIBLE;

        // A fresh list is built on each change, so operators from a previous field never carry
        // over.
        AvailableOperators = new List<NameAndValue>();
        // A pick list takes precedence over the data type. For example, a Number field that has
        // AvailableValues gets only the four equality and null operators, and no range operators.
        if ((columnProperty.AvailableValues != null && columnProperty.AvailableValues.Count > 0) || columnProperty.DataType == DataTypeEnum.Boolean)
        {
            AddOperator(OperationEnum.EqualTo);
            AddOperator(OperationEnum.NotEqualTo);
            AddOperator(OperationEnum.IsNull);
            AddOperator(OperationEnum.IsNotNull);
        }
        else if (columnProperty.DataType == DataTypeEnum.Number
            || columnProperty.DataType == DataTypeEnum.DateTime
            || columnProperty.DataType == DataTypeEnum.Date
            || columnProperty.DataType == DataTypeEnum.Decimal
            || columnProperty.DataType == DataTypeEnum.Guid
            || columnProperty.DataType == DataTypeEnum.Decimal
            || columnProperty.DataType == DataTypeEnum.Amount)
        {
            AddOperator(OperationEnum.EqualTo);
            AddOperator(OperationEnum.NotEqualTo);
            AddOperator(OperationEnum.Between);
            AddOperator(OperationEnum.GreaterThan);
            AddOperator(OperationEnum.GreaterThanEqualTo);
            AddOperator(OperationEnum.LessThan);
            AddOperator(OperationEnum.LessThanEqualTo);
            AddOperator(OperationEnum.IsNull);
            AddOperator(OperationEnum.IsNotNull);
        }
        else
        {
            // Any other data type is treated as text and gets the prefix, suffix and substring
            // operators.
            AddOperator(OperationEnum.EqualTo);
            AddOperator(OperationEnum.StartingWith);
            AddOperator(OperationEnum.EndingWith);
            AddOperator(OperationEnum.Contains);
            AddOperator(OperationEnum.IsNull);
            AddOperator(OperationEnum.IsNotNull);
        }
    }

    /// <summary>
    /// Clears the value inputs, then shows the one that fits the operator; the finally block
    /// re-renders on every path, including the early returns. Enum.Parse throws for a name that is
    /// not an OperationEnum member.
    /// </summary>
    protected async Task OnSelectedOperatorChanged(string selectedOperator)
    {
        SelectedOperator = selectedOperator;
        try
        {
            ValueVisibility = INVISIBLE;
            StartingValueVisibility = INVISIBLE;
            EndingValueVisibility = INVISIBLE;
            SelectedValueVisibility = INVISIBLE;

            ClearMessage();

            Value = null;
            StartingValue = null;
            EndingValue = null;
            AvailableValues = null;

            if (!string.IsNullOrWhiteSpace(selectedOperator))
            {
                OperationEnum operation = Enum.Parse<OperationEnum>(selectedOperator);
                // Null checks take no value, so every value input stays hidden.
                if (operation == OperationEnum.IsNull || operation == OperationEnum.IsNotNull)
                {
                    return;
                }

                var columnProperty = GetColumnProperty(SelectedSearchField);
                // Only the Names are offered; the matching Values are looked up again when the
                // condition is created.
                if (columnProperty.AvailableValues != null && columnProperty.AvailableValues.Count > 0)
                {
                    var valueOptions = new List<string>();
                    valueOptions.AddRange(columnProperty.AvailableValues.Select(nv => nv.Name));
                    AvailableValues = valueOptions;
                    SelectedValueVisibility = VISIBLE;
                    return;
                }

                if (columnProperty.DataType == DataTypeEnum.Boolean)
                {
                    // bool.ToString yields "True" and "False", which CreateRuleCondition stores
                    // unchanged as the condition value.
                    AvailableValues = new List<string> { true.ToString(), false.ToString() };
                    SelectedValueVisibility = VISIBLE;
                    return;
                }

                // Between shows the starting and ending inputs; every other operator uses the
                // single Value input.
                if (operation == OperationEnum.Between)
                {
                    StartingValueVisibility = VISIBLE;
                    EndingValueVisibility = VISIBLE;
                }
                else
                {
                    ValueVisibility = VISIBLE;
                }
            }
        }
        finally
        {
            await InvokeAsync(StateHasChanged).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Stores the text and clears any shown message so a stale validation error does not linger;
    /// the other value handlers work the same way.
    /// </summary>
    protected void OnValueChanged(string newValue)
    {
        Value = newValue;
        ConsoleWriteLine("Value: " + Value);

        ClearMessage();
    }

    protected void OnStartingValueChanged(string newValue)
    {
        StartingValue = newValue;
        ConsoleWriteLine("StartingValue: " + StartingValue);

        ClearMessage();
    }

    protected void OnEndingValueChanged(string newValue)
    {
        EndingValue = newValue;
        ConsoleWriteLine("EndingValue: " + EndingValue);
        ClearMessage();
    }

    protected void OnSelectedValueChanged(string selectedValue)
    {
        SelectedValue = selectedValue;
        ClearMessage();
    }

    /// <summary>
    /// Starts a new search: it drops every condition and takes the empty-field reset path, which
    /// hides all inputs and clears any message.
    /// </summary>
    public void ShowSearchDialog()
    {
        SearchConditions.Clear();
        OnSelectedSearchFieldChanged(string.Empty);
        IsVisible = true;
        ConsoleWriteLine("Search dialog is visible");
    }

    public void HideSearchDialog()
    {
        IsVisible = false;
        ConsoleWriteLine("Search dialog is hidden");
    }

    /// <summary>
    /// Validates with errors shown, appends a condition built from the inputs, and then clears the
    /// inputs for the next condition.
    /// </summary>
    protected void AddAnotherConditionButtonClicked()
    {
        if (!IsSearchValid(true))
        {
            return;
        }

        var ruleCondition = CreateRuleCondition();
        SearchConditions.Add(ruleCondition);
        OnSelectedSearchFieldChanged(string.Empty);
    }

    /// <summary>
    /// Builds the condition from the current inputs, so it assumes IsSearchValid has passed. For
    /// example, with a pick list holding Name "Open" and Value "1" and SelectedValue "Open",
    /// StartingFieldValue becomes "1". First throws InvalidOperationException if no Name matches.
    /// </summary>
    private RuleCondition CreateRuleCondition()
    {
        var columnProperty = GetColumnProperty(SelectedSearchField);
        // EndingFieldValue is null for null checks, EndingValue for Between, and an empty string
        // for every single-value operator.
        var operation = Enum.Parse<OperationEnum>(SelectedOperator);
        return new RuleCondition
        {
            FieldName = columnProperty.PropertyName,
            DataType = columnProperty.DataType,
            Operator = operation,
            CaseSensitiveSearch = CaseSensitiveSearch,
            StartingFieldValue = operation switch
            {
                OperationEnum.IsNotNull or OperationEnum.IsNull => null,
                OperationEnum.Between => StartingValue,
                _ => columnProperty.AvailableValues != null && columnProperty.AvailableValues.Count > 0
                    ? columnProperty.AvailableValues.First(nv => nv.Name == SelectedValue).Value
                    : columnProperty.DataType ==  DataTypeEnum.Boolean ? SelectedValue : Value,
            },
            EndingFieldValue = operation switch
            {
                OperationEnum.IsNotNull or OperationEnum.IsNull => null,
                OperationEnum.Between => EndingValue,
                _ => string.Empty,
            },
        };
    }

    /// <summary>
    /// Returns true when the inputs form a complete condition; the first failing check sets the
    /// message. For example, Between on a Number field with 10 and 5 fails on order, while 10 and
    /// 10 passes, because only a strictly smaller end is rejected.
    /// </summary>
    protected bool IsSearchValid(bool showErrorIfAny)
    {
        string message = null;
        if (string.IsNullOrWhiteSpace(SelectedSearchField))
        {
            message = "Please select field to search on";
        }
        else if (string.IsNullOrWhiteSpace(SelectedOperator))
        {
            message = "Please select search operator";
        }
        else
        {
            var columnProperty = GetColumnProperty(SelectedSearchField);
            var operation = Enum.Parse<OperationEnum>(SelectedOperator);
            // Null checks need no value, so they succeed at once without reaching the error
            // display.
            if (operation == OperationEnum.IsNotNull || operation == OperationEnum.IsNull)
            {
                return true;
            }

            // Between on a type other than number or date only needs both ends to be non-blank.
            if (operation == OperationEnum.Between)
            {
                if (string.IsNullOrWhiteSpace(StartingValue))
                {
                    message = "Please enter starting value to search";
                }
                else if (string.IsNullOrWhiteSpace(EndingValue))
                {
                    message = "Please enter ending value to search";
                }
                else if (columnProperty.DataType == DataTypeEnum.Number || columnProperty.DataType == DataTypeEnum.Decimal || columnProperty.DataType == DataTypeEnum.Guid || columnProperty.DataType == DataTypeEnum.Decimal || columnProperty.DataType == DataTypeEnum.Amount)
                {
                    if (!decimal.TryParse(StartingValue, out var startingValue))
                    {
                        message = "Please enter starting value as a number";
                    }
                    else if (!decimal.TryParse(EndingValue, out var endingValue))
                    {
                        message = "Please enter ending value as a number";
                    }
                    else if (endingValue < startingValue)
                    {
                        message = "Ending value must be greater than starting value";
                    }
                }
                else if (columnProperty.DataType == DataTypeEnum.DateTime || columnProperty.DataType == DataTypeEnum.Date)
                {
                    if (!DateTime.TryParse(StartingValue, out var startDate))
                    {
                        message = "Starting value is not a valid date";
                    }
                    else if (!DateTime.TryParse(EndingValue, out var endDate))
                    {
                        message = "Ending value is not a valid date";
                    }
                    else if (endDate < startDate)
                    {
                        message = "Ending date must be greater than starting date";
                    }
                }
            }
            else if (columnProperty.AvailableValues == null || columnProperty.AvailableValues.Count == 0)
            {
                if (columnProperty.DataType == DataTypeEnum.Boolean)
                {
                    if (string.IsNullOrWhiteSpace(SelectedValue))
                    {
                        message = "Please select value to search";
                    }
                }
                else
                {
                    if (string.IsNullOrWhiteSpace(Value))
                    {
                        message = "Please enter value to search";
                    }
                    else if (columnProperty.DataType == DataTypeEnum.Number || columnProperty.DataType == DataTypeEnum.Decimal || columnProperty.DataType == DataTypeEnum.Guid || columnProperty.DataType == DataTypeEnum.Decimal || columnProperty.DataType == DataTypeEnum.Amount)
                    {
                        // For Guid fields, text that fails as a decimal is still accepted when
                        // Guid.TryParse succeeds.
                        if (!decimal.TryParse(Value, out var number) && !(columnProperty.DataType == DataTypeEnum.Guid && Guid.TryParse(Value, out _)))
                        {
                            message = "Please enter a numeric value";
                        }
                    }
                    else if (columnProperty.DataType == DataTypeEnum.DateTime || columnProperty.DataType == DataTypeEnum.Date)
                    {
                        if (!DateTime.TryParse(Value, out var date))
                        {
                            message = "Please enter a valid date";
                        }
                    }
                }
            }
            else if (string.IsNullOrWhiteSpace(SelectedValue))
            {
                message = "Please select a value to search";
            }
        }

        // The message is null when the inputs are valid.
        if (showErrorIfAny)
        {
            DisplayError(message);
        }
        return message == null;
    }

    private void OnRemoveSearchCondition(RuleCondition ruleCondition)
    {
        SearchConditions.Remove(ruleCondition);
    }
    /// <summary>
    /// Maps each operator to its display label; it is built in the constructor and read by
    /// AddOperator.
    /// </summary>
    private Dictionary<OperationEnum, string> mapOfOperationEnumValueByItsName = new();

    /// <summary>
    /// Indexing throws KeyNotFoundException for an operator missing from the label map.
    /// </summary>
    private void AddOperator(OperationEnum operation)
    {
        AvailableOperators.Add(new NameAndValue { Name = mapOfOperationEnumValueByItsName[operation], Value = operation.ToString() });
    }

    /// <summary>
    /// Also labels operators that OnSelectedSearchFieldChanged never offers, so those operators
    /// have labels too.
    /// </summary>
    private void InitMapOfOperationEnumValueByItsName()
    {
        mapOfOperationEnumValueByItsName = new()
        {
            { OperationEnum.AllWordsAnyOrder, "All words in any order" },
            { OperationEnum.AnyWordAnyOrder, "Any word in any order" },
            { OperationEnum.Between, "Between" },
            { OperationEnum.Contains, "Contains" },
            { OperationEnum.DoesNotContain, "Does not contain" },
            { OperationEnum.EndingWith, "Ending with" },
            { OperationEnum.EqualTo, "Equal to" },
            { OperationEnum.GreaterThan, "Greater than" },
            { OperationEnum.GreaterThanEqualTo, "Greater than or equal to" },
            { OperationEnum.IsNotNull, "Has any value" },
            { OperationEnum.IsNull, "Has no value" },
            { OperationEnum.LessThan, "Less than" },
            { OperationEnum.LessThanEqualTo, "Less than or equal to" },
            { OperationEnum.NotEndingWith, "Not ending with" },
            { OperationEnum.NotEqualTo, "Not equal to" },
            { OperationEnum.NotStartingWith, "Not starting with" },
            { OperationEnum.StartingWith, "Starting with" },
        };
    }

    /// <summary>
    /// Returns null only when the list is empty and the current inputs are invalid. With an empty
    /// list the inputs must form a valid condition and errors are shown. Otherwise a valid pending
    /// condition is added and an invalid one is skipped silently.
    /// </summary>
    protected SearchModel Search()
    {
        ConsoleWriteLine("Processing Search");
        // whenever the search button is clicked, if there are any unsaved
        // conditions, add them, clear the UI and display the updated list
        SearchModel searchModel;
        if (SearchConditions.Count == 0)
        {
            if (!IsSearchValid(true))
            {
                return null;
            }

            searchModel = new SearchModel
            {
                MustSatisfyAllConditions = MustSatisfyAllConditions,
                SearchWithinFolder = SearchWithinFolder,
                SearchConditions = new List<RuleCondition>()
            };
            searchModel.SearchConditions.Add(CreateRuleCondition());
        }
        else
        {
            if (IsSearchValid(false))
            {
                // The inputs were already validated without messages, so this call adds the
                // pending condition and shows no error.
                AddAnotherConditionButtonClicked();
            }
            // The model shares the SearchConditions list itself, so later edits in the dialog
            // change this model's list too.
            searchModel = new SearchModel
            {
                MustSatisfyAllConditions = MustSatisfyAllConditions,
                SearchWithinFolder = SearchWithinFolder,
                SearchConditions = SearchConditions
            };
        }

        return searchModel;
    }

    /// <summary>
    /// Builds the search first, so a save stops at the same point Search would. With no selected
    /// folder a rule-based folder is created; otherwise the selected one is updated. The folder
    /// list is then reloaded so the selector shows the change.
    /// </summary>
    private async Task SaveFolderAsync()
    {
        var searchModel = Search();
        if (searchModel == null)
        {
            return;
        }

        ApiResponse response;
        if (SelectedFolderId == null)
        {
            var request = new AddFolderRequest
            {
                Title = FolderTitle,
                ViewType = ViewType,
                IsRuleBased = true,
                AllRuleConditionsMustBeTrue = searchModel.MustSatisfyAllConditions,
                SearchWithinFolder = searchModel.SearchWithinFolder,
                RuleConditions = searchModel.SearchConditions.ToArray()
            };
            response = await ApiHelper.CreateFolder(request).ConfigureAwait(false);
        }
        else
        {
            var request = new EditFolderRequest
            {
                Title = FolderTitle,
                AllRuleConditionsMustBeTrue = searchModel.MustSatisfyAllConditions,
                SearchWithinFolder = searchModel.SearchWithinFolder,
                RuleConditions = searchModel.SearchConditions.ToArray()
            };
            response = await ApiHelper.UpdateFolder((long)SelectedFolderId, request).ConfigureAwait(false);
        }

        if (ProcessResponse(response))
        {
            DisplaySuccess("Successfully saved");
            // After a create, the new id is read from the response, so the next save updates this
            // folder instead of creating another one.
            if (SelectedFolderId == null)
            {
                var folder = response.Convert<Folder>();
                SelectedFolderId = folder.FolderId;
            }
            await GetFolders(true).ConfigureAwait(false);
            await InvokeAsync(StateHasChanged).ConfigureAwait(false);
        }
        else
        {
            DisplayError(response.GetErrorMessages());
        }
    }

    /// <summary>
    /// Does nothing without a selected folder. After a successful delete it reloads the list and
    /// clears the selection, while the title and conditions stay in the form.
    /// </summary>
    protected async Task DeleteFolderAsync()
    {
        if(SelectedFolderId == null)
        {
            return;
        }
        ApiResponse response = await ApiHelper.DeleteFolder((long)SelectedFolderId).ConfigureAwait(false);
        if (ProcessResponse(response))
        {
            await GetFolders(true).ConfigureAwait(false);
            SelectedFolderId = null;
            DisplaySuccess("Successfully deleted");
            await InvokeAsync(StateHasChanged).ConfigureAwait(false);
        }
        else
        {
            DisplayError(response.GetErrorMessages());
        }
    }

    /// <summary>
    /// Removes the condition using the list's Equals matching, and re-renders only when something
    /// was actually removed.
    /// </summary>
    protected async Task DeleteCondition(RuleCondition rc)
    {
        if (rc == null)
        {
            return;
        }

        if (SearchConditions.Remove(rc))
        {
            await InvokeAsync(StateHasChanged).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Clicking a row moves that condition into the inputs, the same as its edit button.
    /// </summary>
    protected async Task OnRowClicked(TableRowClickEventArgs<RuleCondition> args)
    {
        await EditCondition(args.Item);
    }

    /// <summary>
    /// Takes the condition out of the list and loads it back into the inputs. The field change runs
    /// first because it resets the operator, and the operator change then sets the visibility flags
    /// that route each value below.
    /// </summary>
    protected async Task EditCondition(RuleCondition rc)
    {
        if (rc == null)
        {
            return;
        }

        await DeleteCondition(rc).ConfigureAwait(false);

        SelectedSearchField = rc.FieldName;
        OnSelectedSearchFieldChanged(SelectedSearchField);
        SelectedOperator = rc.Operator.ToString();
        await OnSelectedOperatorChanged(SelectedOperator).ConfigureAwait(false);

        CaseSensitiveSearch = rc.CaseSensitiveSearch;
        var cp = SelectedSearchColumnProperty;
        // Dates go through the Date* setters, which turn the stored text into yyyy-MM-dd form for
        // the picker.
        if (cp.DataType == DataTypeEnum.DateTime || cp.DataType == DataTypeEnum.Date)
        {
            if (DateTime.TryParse(rc.StartingFieldValue, out var startingValue))
            {
                // A hidden starting input means a single-value operator, so the loaded value goes
                // into Value; Between routes it into StartingValue instead.
                if (StartingValueVisibility == INVISIBLE)
                {
                    DateValue = startingValue;
                }
                else
                {
                    DateStartingValue = startingValue;
                }
            }

            if (EndingValueVisibility != INVISIBLE)
            {
                if (DateTime.TryParse(rc.EndingFieldValue, out var endingValue))
                {
                    DateEndingValue = endingValue;
                }
            }
        }
        else
        {
            // For example, a Between condition with "10" and "20" makes both range inputs visible,
            // so StartingValue becomes "10" and EndingValue becomes "20".
            if (StartingValueVisibility == INVISIBLE)
            {
                Value = rc.StartingFieldValue;
                OnValueChanged(Value);
            }
            else
            {
                StartingValue = rc.StartingFieldValue;
                OnStartingValueChanged(StartingValue);
            }

            if (EndingValueVisibility != INVISIBLE)
            {
                EndingValue = rc.EndingFieldValue;
                OnEndingValueChanged(EndingValue);
            }
        }
    }

    /// <summary>
    /// Closes the dialog with the model as its Ok result; an invalid search leaves the dialog open
    /// with its error shown.
    /// </summary>
    private void SearchButtonClicked()
    {
        var searchModel = Search();
        if (searchModel != null)
        {
            MudDialog.Close(DialogResult.Ok(searchModel));
        }
    }
    
    /// <summary>
    /// A saved search needs a title; the message appears and nothing is sent while it is blank.
    /// </summary>
    protected async Task SaveFolderButtonClicked()
    {
        if (string.IsNullOrWhiteSpace(FolderTitle))
        {
            DisplayError("Name under which to save the search must be entered");
            return;
        }

        await SaveFolderAsync().ConfigureAwait(false);
        await GetFolders(true).ConfigureAwait(false);
    }

    /// <summary>
    /// Tries the name as given, then with a "CF:" prefix. For example, "Region" resolves to the
    /// "CF:Region" entry when only that key exists; when neither key exists the result is null.
    /// </summary>
    private ColumnProperty GetColumnProperty(string selectedSearchField)
    {
        if (mapOfSearchFieldsByItsName.ContainsKey(selectedSearchField))
        {
            return mapOfSearchFieldsByItsName[selectedSearchField];
        }
        if (mapOfSearchFieldsByItsName.ContainsKey("CF:" + selectedSearchField))
        {
            return mapOfSearchFieldsByItsName["CF:" + selectedSearchField];
        }
        return null;
    }

    /// <summary>
    /// Dismisses the dialog without a result; MudBlazor reports this to the caller as a canceled
    /// dialog.
    /// </summary>
    private void Cancel()
    {
        MudDialog.Cancel();
    }

    /// <summary>
    /// Nothing is rendered until AvailableSearchFields is set. Sequence numbers are fixed per call
    /// site so Blazor's diffing can match the frames between renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (AvailableSearchFields == null)
        {
            return;
        }

        builder.OpenComponent<MudContainer>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)BuildSearchForm);
        builder.CloseComponent();

        // The action buttons sit in one row on medium and larger screens and stack in a column on
        // small ones.
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "d-flex flex-column flex-md-row flex-lg-row justify-content-center w-100 mt-sm-1 mt-md-2 mt-lg-3");
        AddButton(builder, 4, Color.Primary, Variant.Filled, "mb-3", EventCallback.Factory.Create<MouseEventArgs>(this, SearchButtonClicked), "Search");
        AddButton(builder, 5, Color.Primary, Variant.Outlined, "ml-0 ml-lg-3 ml-md-3 mb-3", EventCallback.Factory.Create<MouseEventArgs>(this, SaveFolderButtonClicked), "Save");
        AddButton(builder, 6, Color.Secondary, Variant.Outlined, "ml-0 ml-lg-3 ml-md-3 mb-3", EventCallback.Factory.Create<MouseEventArgs>(this, AddAnotherConditionButtonClicked), "Add another condition");
        AddButton(builder, 7, Color.Secondary, Variant.Outlined, "ml-0 ml-lg-3 ml-md-3 mb-3", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel), "Cancel");
        builder.CloseElement();
    }

    /// <summary>
    /// Lays out the form from top to bottom: the saved-search selector, field and operator selects,
    /// value inputs, option checkboxes, the condition table and the save-as title.
    /// </summary>
    private void BuildSearchForm(RenderTreeBuilder builder)
    {
        // The saved-search selector appears only after a folder list has loaded.
        if (AvailableRuleBasedFolders != null)
        {
            builder.OpenComponent<MudGrid>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)BuildSavedSearchSelector);
            builder.CloseComponent();
        }

        builder.OpenComponent<MudSelect<string>>(2);
        builder.AddAttribute(3, "Variant", Variant.Outlined);
        builder.AddAttribute(4, "Value", SelectedSearchField);
        builder.AddAttribute(5, "Margin", Margin.Dense);
        builder.AddAttribute(6, "Class", "mb-6");
        builder.AddAttribute(7, "ValueChanged", EventCallback.Factory.Create<string>(this, OnSelectedSearchFieldChanged));
        builder.AddAttribute(8, "Label", "Select search field");
        // Each item's value is the PropertyName and its text is the ColumnTitle. Reusing sequence
        // 0 inside the loop is the usual render-tree pattern for repeated content.
        builder.AddAttribute(9, "ChildContent", (RenderFragment)(fieldsBuilder =>
        {
            foreach (var cp in AvailableSearchFields)
            {
                AddSelectItem(fieldsBuilder, 0, cp.PropertyName, cp.ColumnTitle);
            }
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudSelect<string>>(10);
        builder.AddAttribute(11, "Variant", Variant.Outlined);
        builder.AddAttribute(12, "Value", SelectedOperator);
        builder.AddAttribute(13, "Margin", Margin.Dense);
        builder.AddAttribute(14, "Class", "mb-6");
        builder.AddAttribute(15, "ValueChanged", EventCallback.Factory.Create<string>(this, OnSelectedOperatorChanged));
        builder.AddAttribute(16, "Label", "Select operator");
        builder.AddAttribute(17, "ChildContent", (RenderFragment)(operatorsBuilder =>
        {
            foreach (var op in AvailableOperators)
            {
                AddSelectItem(operatorsBuilder, 0, op.Value, op.Name);
            }
        }));
        builder.CloseComponent();

        // Date fields swap the value labels for date-format wording and switch the inputs to date
        // pickers.
        string valueLabel = "Value to Search";
        string startingValueLabel = "Enter starting value";
        string endingValueLabel = "Enter ending value";
        var columnProperty = SelectedSearchColumnProperty;
        bool isDate = false;
        if (columnProperty != null)
        {
            if (columnProperty.DataType == DataTypeEnum.DateTime || columnProperty.DataType == DataTypeEnum.Date)
            {
                isDate = true;
                valueLabel = "Enter date in yyyy-mm-dd format";
                startingValueLabel = "Enter starting date in yyyy-mm-dd format";
                endingValueLabel = "Enter ending date in yyyy-mm-dd format";
            }
        }

        // All three inputs are always built and hidden by their wrapper style; isDate decides
        // whether each one is a date picker or a text field.
        AddValueInput(builder, 18, ValueVisibility, isDate, valueLabel, DateValue, date => DateValue = date, Value, OnValueChanged, "selectOption3");
        AddValueInput(builder, 19, StartingValueVisibility, isDate, startingValueLabel, DateStartingValue, date => DateStartingValue = date, StartingValue, OnStartingValueChanged, "selectOption4");
        AddValueInput(builder, 20, EndingValueVisibility, isDate, endingValueLabel, DateEndingValue, date => DateEndingValue = date, EndingValue, OnEndingValueChanged, "selectOption5");

        // The value select exists only while a pick list or Boolean choice is loaded, and its
        // wrapper style still follows SelectedValueVisibility.
        if (AvailableValues != null && AvailableValues.Count > 0)
        {
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "style", SelectedValueVisibility);
            builder.OpenComponent<MudSelect<string>>(23);
            builder.AddAttribute(24, "Variant", Variant.Outlined);
            builder.AddAttribute(25, "Margin", Margin.Dense);
            builder.AddAttribute(26, "Class", "mb-6");
            builder.AddAttribute(27, "ValueChanged", EventCallback.Factory.Create<string>(this, OnSelectedValueChanged));
            builder.AddAttribute(28, "Strict", true);
            builder.AddAttribute(29, "Label", "Select value");
            builder.AddAttribute(30, "ChildContent", (RenderFragment)(valuesBuilder =>
            {
                foreach (var availableValue in AvailableValues)
                {
                    AddSelectItem(valuesBuilder, 0, availableValue, availableValue);
                }
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.OpenElement(31, "div");
        builder.AddAttribute(32, "class", "col-12 d-flex flex-column flex-lg-row flex-md-row justify-content-start justify-content-lg-start justify-content-md-start");
        // Each checkbox writes straight into its property through the lambda, with no further
        // handling.
        AddCheckBox(builder, 33, "All conditions must be satisfied", "aCheck2", MustSatisfyAllConditions, value => MustSatisfyAllConditions = value);
        AddCheckBox(builder, 34, "Search within selected folder", "aCheck3", SearchWithinFolder, value => SearchWithinFolder = value);
        AddCheckBox(builder, 35, "Case sensitive search?", "aCheck4", CaseSensitiveSearch, value => CaseSensitiveSearch = value);
        builder.CloseElement();

        // The count and table appear only once at least one condition exists.
        if (SearchConditions.Count > 0)
        {
            builder.OpenComponent<MudText>(36);
            builder.AddAttribute(37, "Style", "font-weight: 500;");
            builder.AddAttribute(38, "Color", Color.Secondary);
            builder.AddAttribute(39, "ChildContent", (RenderFragment)(textBuilder =>
            {
                textBuilder.AddContent(0, "Number of Conditions added so far: ");
                textBuilder.AddContent(1, SearchConditions.Count);
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudTable<RuleCondition>>(40);
            builder.AddAttribute(41, "Items", SearchConditions);
            builder.AddAttribute(42, "Style", "overflow-x: auto; height: 300px; width: 100%");
            builder.AddAttribute(43, "Dense", true);
            builder.AddAttribute(44, "Hover", true);
            builder.AddAttribute(45, "Bordered", true);
            builder.AddAttribute(46, "Striped", true);
            builder.AddAttribute(47, "ReadOnly", true);
            builder.AddAttribute(48, "OnRowClick", EventCallback.Factory.Create<TableRowClickEventArgs<RuleCondition>>(this, OnRowClicked));
            builder.AddAttribute(49, "FixedHeader", true);
            builder.AddAttribute(50, "HeaderContent", (RenderFragment)(headerBuilder =>
            {
                AddCell<MudTh>(headerBuilder, 0, "Name");
                AddCell<MudTh>(headerBuilder, 1, "Operator");
                AddCell<MudTh>(headerBuilder, 2, "Starting Value");
                AddCell<MudTh>(headerBuilder, 3, "Ending Value");
                AddCell<MudTh>(headerBuilder, 4, "Case-Sensitive?");
                headerBuilder.OpenComponent<MudTh>(5);
                headerBuilder.CloseComponent();
            }));
            builder.AddAttribute(51, "RowTemplate", (RenderFragment<RuleCondition>)(condition => rowBuilder =>
            {
                // The indexer needs condition.FieldName to be an exact key of the field map and
                // throws KeyNotFoundException otherwise. The operator column shows the enum member
                // name, not the display label.
                AddCell<MudTd>(rowBuilder, 0, mapOfSearchFieldsByItsName[condition.FieldName].ColumnTitle);
                AddCell<MudTd>(rowBuilder, 1, condition.Operator.ToString());
                AddCell<MudTd>(rowBuilder, 2, condition.StartingFieldValue);
                AddCell<MudTd>(rowBuilder, 3, condition.EndingFieldValue);

                rowBuilder.OpenComponent<MudTd>(4);
                rowBuilder.AddAttribute(5, "ChildContent", (RenderFragment)(cellBuilder =>
                {
                    cellBuilder.OpenComponent<MudCheckBox<bool>>(0);
                    cellBuilder.AddAttribute(1, "Value", condition.CaseSensitiveSearch);
                    cellBuilder.AddAttribute(2, "ReadOnly", true);
                    cellBuilder.CloseComponent();
                }));
                rowBuilder.CloseComponent();

                rowBuilder.OpenComponent<MudTd>(6);
                rowBuilder.AddAttribute(7, "ChildContent", (RenderFragment)(cellBuilder =>
                {
                    // Each lambda captures its own row's condition, so the buttons act on that row
                    // only.
                    AddIconButton(cellBuilder, 0, "Delete condition", Icons.Material.Filled.Delete, "delete", EventCallback.Factory.Create<MouseEventArgs>(this, args => DeleteCondition(condition)));
                    AddIconButton(cellBuilder, 1, "Edit condition", Icons.Material.Filled.Edit, "edit", EventCallback.Factory.Create<MouseEventArgs>(this, args => EditCondition(condition)));
                }));
                rowBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        builder.OpenComponent<MudGrid>(52);
        builder.AddAttribute(53, "Class", "mt-xs-2 mt-sm-3 mt-md-4");
        builder.AddAttribute(54, "ChildContent", (RenderFragment)(gridBuilder =>
        {
            gridBuilder.OpenComponent<MudItem>(0);
            gridBuilder.AddAttribute(1, "xs", 12);
            gridBuilder.AddAttribute(2, "ChildContent", (RenderFragment)(itemBuilder =>
            {
                itemBuilder.OpenComponent<MudTextField<string>>(0);
                itemBuilder.AddAttribute(1, "InputType", InputType.Text);
                itemBuilder.AddAttribute(2, "Label", "Save as");
                itemBuilder.AddAttribute(3, "Placeholder", "Name under which to save this search");
                itemBuilder.AddAttribute(4, "Variant", Variant.Outlined);
                itemBuilder.AddAttribute(5, "Margin", Margin.Dense);
                itemBuilder.AddAttribute(6, "Value", FolderTitle);
                // Every keystroke goes through the FolderTitle setter, which schedules a
                // re-render.
                itemBuilder.AddAttribute(7, "ValueChanged", EventCallback.Factory.Create<string>(this, value => FolderTitle = value));
                itemBuilder.CloseComponent();
            }));
            gridBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Splits a 12-column grid row: 10 columns for the folder select and 2 for the delete button.
    /// </summary>
    private void BuildSavedSearchSelector(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudItem>(0);
        builder.AddAttribute(1, "xs", 10);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(itemBuilder =>
        {
            itemBuilder.OpenComponent<MudSelect<long?>>(0);
            itemBuilder.AddAttribute(1, "Variant", Variant.Outlined);
            itemBuilder.AddAttribute(2, "Value", SelectedFolderId);
            itemBuilder.AddAttribute(3, "Clearable", true);
            itemBuilder.AddAttribute(4, "Margin", Margin.Dense);
            itemBuilder.AddAttribute(5, "Class", "mb-6");
            // Clearing the select passes null, which sends OnSelectedFolderChanged down its reset
            // branch.
            itemBuilder.AddAttribute(6, "ValueChanged", EventCallback.Factory.Create<long?>(this, OnSelectedFolderChanged));
            itemBuilder.AddAttribute(7, "Label", "Select saved search");
            itemBuilder.AddAttribute(8, "ChildContent", (RenderFragment)(foldersBuilder =>
            {
                foreach (var folder in AvailableRuleBasedFolders)
                {
                    AddSelectItem<long?>(foldersBuilder, 0, folder.FolderId, folder.Title);
                }
            }));
            itemBuilder.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudItem>(3);
        builder.AddAttribute(4, "xs", 2);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(itemBuilder =>
        {
            AddIconButton(itemBuilder, 0, "Delete saved search", Icons.Material.Filled.Delete, "delete", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteFolderAsync));
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Wraps one input in a styled div. The region gives this helper its own sequence-number space,
    /// so the same numbers are safe across its three calls; the date and text branches use distinct
    /// numbers.
    /// </summary>
    private void AddValueInput(RenderTreeBuilder builder, int sequence, string style, bool isDate, string label, DateTime? date, Action<DateTime?> dateChanged, string text, Action<string> textChanged, string id)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "style", style);
        if (isDate)
        {
            builder.OpenComponent<MudDatePicker>(2);
            builder.AddAttribute(3, "DateFormat", "yyyy-MM-dd");
            builder.AddAttribute(4, "Label", label);
            builder.AddAttribute(5, "Variant", Variant.Outlined);
            builder.AddAttribute(6, "Margin", Margin.Dense);
            builder.AddAttribute(7, "Class", "mb-6");
            builder.AddAttribute(8, "Date", date);
            builder.AddAttribute(9, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, dateChanged));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<MudTextField<string>>(10);
            builder.AddAttribute(11, "Label", label);
            builder.AddAttribute(12, "Variant", Variant.Outlined);
            builder.AddAttribute(13, "Value", text);
            builder.AddAttribute(14, "Margin", Margin.Dense);
            builder.AddAttribute(15, "Class", "mb-6");
            builder.AddAttribute(16, "ValueChanged", EventCallback.Factory.Create<string>(this, textChanged));
            builder.AddAttribute(17, "ID", id);
            builder.CloseComponent();
        }
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Renders one labelled checkbox in its own region and passes each change to the given setter.
    /// </summary>
    private void AddCheckBox(RenderTreeBuilder builder, int sequence, string label, string id, bool value, Action<bool> valueChanged)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudCheckBox<bool>>(0);
        builder.AddAttribute(1, "Label", label);
        builder.AddAttribute(2, "ID", id);
        builder.AddAttribute(3, "Value", value);
        builder.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<bool>(this, valueChanged));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Renders one select option whose value and shown text can differ, for any value type of the
    /// select.
    /// </summary>
    private static void AddSelectItem<T>(RenderTreeBuilder builder, int sequence, T value, string text)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudSelectItem<T>>(0);
        builder.AddAttribute(1, "Value", value);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(itemBuilder => itemBuilder.AddContent(0, text)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Renders a header or body cell, chosen by TCell, that shows plain text.
    /// </summary>
    private static void AddCell<TCell>(RenderTreeBuilder builder, int sequence, string text) where TCell : IComponent
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<TCell>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(cellBuilder => cellBuilder.AddContent(0, text)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Renders an icon button inside a tooltip placed to its right, with the tooltip text and
    /// aria-label passed in separately.
    /// </summary>
    private static void AddIconButton(RenderTreeBuilder builder, int sequence, string tooltip, string icon, string ariaLabel, EventCallback<MouseEventArgs> onClick)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudTooltip>(0);
        builder.AddAttribute(1, "Placement", Placement.Right);
        builder.AddAttribute(2, "Text", tooltip);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(tooltipBuilder =>
        {
            tooltipBuilder.OpenComponent<MudIconButton>(0);
            tooltipBuilder.AddAttribute(1, "Icon", icon);
            tooltipBuilder.AddAttribute(2, "aria-label", ariaLabel);
            tooltipBuilder.AddAttribute(3, "OnClick", onClick);
            tooltipBuilder.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Renders one text button with the given color, variant, CSS classes and click callback.
    /// </summary>
    private static void AddButton(RenderTreeBuilder builder, int sequence, Color color, Variant variant, string cssClass, EventCallback<MouseEventArgs> onClick, string text)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudButton>(0);
        builder.AddAttribute(1, "Color", color);
        builder.AddAttribute(2, "Variant", variant);
        builder.AddAttribute(3, "Class", cssClass);
        builder.AddAttribute(4, "OnClick", onClick);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(buttonBuilder => buttonBuilder.AddContent(0, text)));
        builder.CloseComponent();
        builder.CloseRegion();
    }
}
