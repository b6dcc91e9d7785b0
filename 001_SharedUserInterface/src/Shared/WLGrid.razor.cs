/*
 * Renders a generic MudBlazor table for a sequence of models, building the render tree in code
 * rather than in markup. Headers and cells come from the ColumnProperties list; each cell value is
 * read from the row model by reflection on the property named in that column, then formatted by
 * its data type. Row selection flows from the inner MudTable back to the parent through the
 * SelectedModelChanged and SelectedModelsChanged callbacks, using a table reference captured
 * during rendering. Toolbar buttons depend on WLGridOptions and CustomActions, and paging switches
 * between the base page size and one page holding every row.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using System.Collections;
using System.Linq.Expressions;
using System.Reflection;
using System.Web;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Types;

namespace SharedUserInterface.Shared
{
    /// <summary>
    /// Component whose render tree uses fixed sequence numbers: each helper takes a start number
    /// and uses the next several, so the ranges must not overlap.
    /// </summary>
    public class WLGrid<T> : BasePage
    {
        /// <summary>
        /// SVG path markup passed as the Icon parameter of the toolbar buttons.
        /// </summary>
        private const string AddIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M18 13h-5v5c0 .55-.45 1-1 1s-1-.45-1-1v-5H6c-.55 0-1-.45-1-1s.45-1 1-1h5V6c0-.55.45-1 1-1s1 .45 1 1v5h5c.55 0 1 .45 1 1s-.45 1-1 1z\"/>";
        private const string EditIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M3 17.46v3.04c0 .28.22.5.5.5h3.04c.13 0 .26-.05.35-.15L17.81 9.94l-3.75-3.75L3.15 17.1c-.1.1-.15.22-.15.36zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>";
        private const string DeleteIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V9c0-1.1-.9-2-2-2H8c-1.1 0-2 .9-2 2v10zM18 4h-2.5l-.71-.71c-.18-.18-.44-.29-.7-.29H9.91c-.26 0-.52.11-.7.29L8.5 4H6c-.55 0-1 .45-1 1s.45 1 1 1h12c.55 0 1-.45 1-1s-.45-1-1-1z\"/>";

        [Parameter]
        public IEnumerable<T>? Models { get; set; }

        [Parameter]
        public IEnumerable<ColumnProperty>? ColumnProperties { get; set; }

        [Parameter]
        public T? SelectedModel { get; set; }

        [Parameter]
        public EventCallback<T> SelectedModelChanged { get; set; }

        [Parameter]
        public HashSet<T> SelectedModels { get; set; }

        [Parameter]
        public EventCallback<HashSet<T>> SelectedModelsChanged { get; set; }

        [Parameter]
        public string? GridHeight { get; set; } = "75vh";

        [Parameter]
        public string? Title { get; set; }

        /// <summary>
        /// When false, RowsPerPage is set to int.MaxValue so every model lands on one page.
        /// </summary>
        [Parameter]
        public bool AllowPaging { get; set; } = false;

        [Parameter]
        public WLGridOptions Options { get; set; }

        [Parameter]
        public IEnumerable<CustomAction>? CustomActions { get; set; }

        /// <summary>
        /// Public properties of T, read once per component instance so that GetValue does not
        /// reflect on every cell.
        /// </summary>
        private readonly PropertyInfo[] props;

        /// <summary>
        /// Set by the reference capture in BuildRenderTree, so it is null until the table has
        /// rendered once.
        /// </summary>
        private MudBlazor.MudTable<T> table;

        public WLGrid() : base(true)
        {
            // At construction no parameter has been assigned yet, so this supplies a default
            // WLGridOptions that a passed-in Options parameter later replaces.
            if (Options == null)
            {
                Options = new WLGridOptions();
            }

            Type myType = typeof(T);
            props = myType.GetProperties();
        }

        /// <summary>
        /// Finds the property by exact, case-sensitive name and returns null when T has no such
        /// property, which then renders as an empty cell.
        /// </summary>
        private object GetValue(T instance, string propertyName)
        {
            var myProp = props
                           .Where(x => x.Name == propertyName)
                           .FirstOrDefault();

            if (myProp != null)
            {
                return myProp.GetValue(instance);
            }

            return null;
        }

        /// <summary>
        /// The item argument is not used; the selection is read from the captured table reference
        /// instead.
        /// </summary>
        private void OnSelectedItemChanged(T item)
        {
            ConsoleWriteLine("Row selected: " + (table.SelectedItem == null ? "false" : "true"));

            SelectedModel = table.SelectedItem;

            if (SelectedModelChanged.HasDelegate == true)
            {
                // The returned task is not awaited, so this handler returns before the parent
                // callback completes.
                InvokeAsync(() => SelectedModelChanged.InvokeAsync(SelectedModel)).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Forwards the MudTable multi-selection set straight to the parent; SelectedModels itself
        /// is not updated here.
        /// </summary>
        private void OnSelectedItemsChanged(HashSet<T> items)
        {
            ConsoleWriteLine("Rows selected: " + (items == null ? "false" : "true"));

            if (SelectedModelsChanged.HasDelegate == true)
            {
                InvokeAsync(() => SelectedModelsChanged.InvokeAsync(items)).ConfigureAwait(false);
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // A null Models means the data is still loading, so an indeterminate spinner is drawn
            // and the table is skipped.
            if (Models == null)
            {
                builder.OpenComponent<MudProgressCircular>(0);
                builder.AddComponentParameter(1, "Color", Color.Primary);
                builder.AddComponentParameter(2, "Indeterminate", true);
                builder.CloseComponent();
                return;
            }

            builder.OpenComponent<MudTable<T>>(3);
            builder.AddComponentParameter(4, "Items", Models);
            builder.AddComponentParameter(5, "MultiSelection", Options.AllowMultiSelection);
            builder.AddComponentParameter(6, "SelectedItem", SelectedModel);
            builder.AddComponentParameter(7, "SelectedItemChanged", EventCallback.Factory.Create<T>(this, OnSelectedItemChanged));
            builder.AddComponentParameter(8, "SelectedItems", SelectedModels);
            builder.AddComponentParameter(9, "SelectedItemsChanged", EventCallback.Factory.Create<HashSet<T>>(this, OnSelectedItemsChanged));
            builder.AddComponentParameter(10, "Breakpoint", Breakpoint.Sm);
            builder.AddComponentParameter(11, "Bordered", true);
            builder.AddComponentParameter(12, "Dense", true);
            builder.AddComponentParameter(13, "FixedHeader", true);
            builder.AddComponentParameter(14, "Hover", true);
            // With paging on, PageSize comes from the base page, and RenderPager lets the user
            // pick from AvailablePageSizes.
            builder.AddComponentParameter(15, "RowsPerPage", AllowPaging ? PageSize : int.MaxValue);
            builder.AddComponentParameter(16, "Striped", true);
            builder.AddComponentParameter(17, "Height", GridHeight);
            // The row index is ignored; only the captured table and the row item reach
            // SetRowStyle.
            builder.AddComponentParameter(18, "RowStyleFunc", new Func<T, int, string>((item, index) => SetRowStyle(table, item)));
            builder.AddComponentParameter(19, "ToolBarContent", (RenderFragment)RenderToolBar);
            // Sequence numbers jump from 19 to 50 because the toolbar fragment uses 20 to 49 for
            // its own content.
            builder.AddComponentParameter(50, "HeaderContent", (RenderFragment)RenderHeader);
            // Wraps RenderRow as a per-item fragment, so it runs once for each model on the
            // current page.
            builder.AddComponentParameter(58, "RowTemplate", (RenderFragment<T>)(context => rowBuilder => RenderRow(rowBuilder, context)));
            builder.AddComponentParameter(94, "PagerContent", (RenderFragment)RenderPager);
            builder.AddComponentReferenceCapture(103, component => table = (MudTable<T>)component);
            builder.CloseComponent();
        }

        /// <summary>
        /// Button sequence blocks follow each other: add uses 26 to 31, edit 32 to 37, delete 38 to
        /// 43 and custom actions 44 to 49.
        /// </summary>
        private void RenderToolBar(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudText>(20);
            builder.AddComponentParameter(21, "Typo", Typo.h6);
            builder.AddComponentParameter(22, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(23, Title)));
            builder.CloseComponent();

            builder.OpenComponent<MudSpacer>(25);
            builder.CloseComponent();

            if (Options.AllowAdd)
            {
                AddToolBarButton(builder, 26, AddIcon, EventCallback.Factory.Create<MouseEventArgs>(this, OnAddClick));
            }

            if (Options.AllowEdit)
            {
                AddToolBarButton(builder, 32, EditIcon, EventCallback.Factory.Create<MouseEventArgs>(this, OnEditClick));
            }

            if (Options.AllowDelete)
            {
                AddToolBarButton(builder, 38, DeleteIcon, EventCallback.Factory.Create<MouseEventArgs>(this, OnDeleteClick));
            }

            if (CustomActions != null)
            {
                foreach (var customAction in CustomActions)
                {
                    // Every custom button reuses the block starting at 44; the foreach variable is
                    // scoped per iteration, so each click handler receives its own action.
                    AddToolBarButton(builder, 44, customAction.IconName, EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClickCustomAction(customAction)));
                }
            }
        }

        /// <summary>
        /// Uses sequence to sequence plus 5, so callers must leave six numbers free for each
        /// button.
        /// </summary>
        private static void AddToolBarButton(RenderTreeBuilder builder, int sequence, string icon, EventCallback<MouseEventArgs> onClick)
        {
            builder.OpenComponent<MudIconButton>(sequence);
            builder.AddComponentParameter(sequence + 1, "Icon", icon);
            builder.AddComponentParameter(sequence + 2, "Variant", Variant.Filled);
            builder.AddComponentParameter(sequence + 3, "Color", Color.Secondary);
            builder.AddComponentParameter(sequence + 4, "Class", "mx-2");
            builder.AddComponentParameter(sequence + 5, "OnClick", onClick);
            builder.CloseComponent();
        }

        /// <summary>
        /// ColumnProperties must be non-null here, as the loop does not guard against null.
        /// </summary>
        private void RenderHeader(RenderTreeBuilder builder)
        {
            foreach (var columnProperty in ColumnProperties)
            {
                if (columnProperty.IsHidden)
                {
                    continue;
                }

                // A column without a property name gets an empty sort label.
                string sortLabel = columnProperty.PropertyName ?? "";

                builder.OpenComponent<MudTh>(51);
                builder.AddComponentParameter(52, "Style", "white-space:nowrap;");
                builder.AddComponentParameter(53, "ChildContent", (RenderFragment)(headerBuilder =>
                {
                    headerBuilder.OpenComponent<MudTableSortLabel<T>>(54);
                    headerBuilder.AddComponentParameter(55, "SortLabel", sortLabel);
                    headerBuilder.AddComponentParameter(56, "ChildContent", (RenderFragment)(labelBuilder => labelBuilder.AddContent(57, columnProperty.ColumnTitle)));
                    headerBuilder.CloseComponent();
                }));
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// Columns are skipped in the same way as in RenderHeader, so the cells stay aligned with
        /// the visible headers.
        /// </summary>
        private void RenderRow(RenderTreeBuilder builder, T context)
        {
            foreach (var columnProperty in ColumnProperties)
            {
                if (columnProperty.IsHidden)
                {
                    continue;
                }

                // The value goes through a string so that the typed branches below can parse it; a
                // null property value becomes an empty string.
                string propertyValue = Convert.ToString(GetValue(context, columnProperty.PropertyName));

                if (columnProperty.DataType == DataTypeEnum.Decimal)
                {
                    // Empty values skip parsing and are shown as they are, without right
                    // alignment.
                    if (string.IsNullOrWhiteSpace(propertyValue))
                    {
                        AddCell(builder, 59, "white-space:nowrap", columnProperty.ColumnTitle, propertyValue);
                    }
                    else
                    {
                        // For example, 1234.5 is shown as 1,234.50 under an en-US culture; parsing
                        // and formatting both use the current culture.
                        decimal amount = Convert.ToDecimal(propertyValue);
                        AddCell(builder, 64, "white-space:nowrap;text-align:right;", columnProperty.ColumnTitle, amount.ToString("N2"));
                    }
                }
                else if (columnProperty.DataType == DataTypeEnum.Number)
                {
                    if (string.IsNullOrWhiteSpace(propertyValue))
                    {
                        AddCell(builder, 69, "white-space:nowrap", columnProperty.ColumnTitle, propertyValue);
                    }
                    else
                    {
                        decimal amount = Convert.ToDecimal(propertyValue);
                        // N0 rounds to a whole number, so 1234.6 is shown as 1,235 under an en-US
                        // culture.
                        AddCell(builder, 74, "white-space:nowrap;text-align:right;", columnProperty.ColumnTitle, amount.ToString("N0"));
                    }
                }
                else if (columnProperty.DataType == DataTypeEnum.Date || columnProperty.DataType == DataTypeEnum.DateTime)
                {
                    if (string.IsNullOrWhiteSpace(propertyValue))
                    {
                        AddCell(builder, 79, "white-space:nowrap", columnProperty.ColumnTitle, propertyValue);
                    }
                    else
                    {
                        // The value is parsed back from its string form and then passed through
                        // the base helper AsLocalTime for display.
                        DateTime dateTime = Convert.ToDateTime(propertyValue);
                        AddCell(builder, 84, "white-space:nowrap;text-align:right;", columnProperty.ColumnTitle, AsLocalTime(dateTime));
                    }
                }
                else
                {
                    // Other data types pass the raw property object, not the string, so the cell
                    // renders it with its own ToString.
                    AddCell(builder, 89, "white-space:nowrap;", columnProperty.ColumnTitle, GetValue(context, columnProperty.PropertyName));
                }
            }
        }

        /// <summary>
        /// Uses sequence to sequence plus 4; the callers' starting values of 59, 64, 69, 74, 79, 84
        /// and 89 leave exactly five numbers for each cell.
        /// </summary>
        private static void AddCell(RenderTreeBuilder builder, int sequence, string style, string dataLabel, object content)
        {
            builder.OpenComponent<MudTd>(sequence);
            builder.AddComponentParameter(sequence + 1, "Style", style);
            builder.AddComponentParameter(sequence + 2, "DataLabel", dataLabel);
            builder.AddComponentParameter(sequence + 3, "ChildContent", (RenderFragment)(cellBuilder => cellBuilder.AddContent(sequence + 4, content)));
            builder.CloseComponent();
        }

        /// <summary>
        /// The div wrapper lets the pager wrap onto a new line on narrow screens.
        /// </summary>
        private void RenderPager(RenderTreeBuilder builder)
        {
            builder.OpenElement(95, "div");
            builder.AddAttribute(96, "style", "display:flex;padding-left:12px;flex-wrap:wrap");
            builder.OpenComponent<MudTablePager>(97);
            builder.AddComponentParameter(98, "Style", "box-shadow:none;");
            builder.AddComponentParameter(99, "PageSizeOptions", AvailablePageSizes);
            builder.AddComponentParameter(100, "HorizontalAlignment", HorizontalAlignment.Left);
            builder.AddComponentParameter(101, "HidePageNumber", false);
            builder.AddComponentParameter(102, "HidePagination", false);
            builder.CloseComponent();
            builder.CloseElement();
        }

        private void OnAddClick()
        {

        }

        private void OnEditClick()
        {
            ConsoleWriteLine("Edit button was clicked");

            // Editing needs a single selected row; without one, an error is shown using a
            // localizer key built from Title.
            if (SelectedModel == null)
            {
                DisplayError((string)Localizer["Please select a " + Title + " to edit"]);
                return;
            }
        }

        private void OnDeleteClick()
        {

        }

        private void OnClickCustomAction(CustomAction action)
        {

        }

        /// <summary>
        /// Ceiling division: 45 models with PageSize 20 give 45 % 20 = 5, so 2 + 1 = 3 pages, while
        /// 40 models give exactly 2. Models must be non-null and PageSize non-zero.
        /// </summary>
        private int GetTotalNumberOfPages()
        {
            if (Models.Count() % PageSize > 0)
            {
                return Models.Count() / PageSize + 1;
            }

            return Models.Count() / PageSize;
        }
    }

    /// <summary>
    /// All flags default to false, so a grid with default options uses single selection and shows
    /// no add, edit or delete buttons.
    /// </summary>
    public class WLGridOptions
    {
        public bool AllowMultiSelection { get; set; }
        public bool AllowAdd { get; set; }

        public bool AllowEdit { get; set; }

        public bool AllowDelete { get; set; }
    }

    public class CustomAction
    {
        public string Name { get; set; }

        /// <summary>
        /// Used directly as the Icon value of the action's toolbar button.
        /// </summary>
        public string IconName { get; set; }
    }
}
