/*
 * Runs a dialog that changes many listings or listing templates at once. OnInitializedAsync loads
 * the editable properties, grouped by tab, from the API and indexes them by name. Nothing is drawn
 * until that load is done. The single selection in SelectedColumnPropertyName decides which editor
 * is drawn. Each editor's handler builds a BulkEditField and passes it to
 * AddToListOfChangedFields, which moves the property out of its tab's pick list; OnRemoveField
 * moves it back. ApplyChangesAsync merges the queued fields, the item specifics and the uploaded
 * pictures into one BulkChangeRequest.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.IdentityModel.Tokens;
using MudBlazor;
using SharedUserInterface.Helpers;
using SharedUserInterface.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Types;
using static MudBlazor.Color;

namespace SharedUserInterface.Shared
{
    /// <summary>
    /// Keeps all of its working state in private fields for the life of the dialog. Queued changes
    /// stay in place until the dialog goes away and are not cleared after they are submitted.
    /// </summary>
    public class BulkEdit : BasePage
    {
        public BulkEdit()
            : base(false)
        {
        }

        /// <summary>
        /// Ids of the chosen rows. ApplyChangesAsync sends them only when AllSelected is false.
        /// When AllSelected is true it sends null in their place and sets ProcessAllEligible.
        /// </summary>
        [Parameter]
        public List<long> IdsToEdit { get; set; }

        /// <summary>
        /// Chooses which field-list endpoint OnInitializedAsync calls and is copied onto the
        /// request. It also hides the Ignore Ended Listings checkbox, so for templates
        /// ignoreEndedListings stays at its default of true.
        /// </summary>
        [Parameter]
        public bool IsTemplate { get; set; }

        /// <summary>
        /// When true, the request carries no ids and asks for every eligible item through
        /// ProcessAllEligible.
        /// </summary>
        [Parameter]
        public bool AllSelected { get; set; }

        /// <summary>
        /// Sent unchanged on every request, whether or not AllSelected is set.
        /// </summary>
        [Parameter]
        public string Query { get; set; }

        /// <summary>
        /// Supplied by the enclosing MudBlazor dialog. OnCancel closes it with a cancel result.
        /// </summary>
        [CascadingParameter]
        MudDialogInstance MudDialog { get; set; }

        private void OnCancel()
        {
            MudDialog.Close(DialogResult.Cancel());
        }

        /// <summary>
        /// Set in the finally block of OnInitializedAsync, even after an error. Until it is set,
        /// BuildRenderTree returns without drawing anything.
        /// </summary>
        private bool isInitialized;
        /// <summary>
        /// Pick lists keyed by BulkEditGroupEnum name; each list holds the properties that are not
        /// yet queued. AddToListOfChangedFields removes a property from its group and OnRemoveField
        /// adds it back, so a property sits in the queue at most once at a time. After
        /// initialization every enum name is present as a key, and the getters below rely on that
        /// when they index the dictionary.
        /// </summary>
        private Dictionary<string, List<ColumnProperty>> AvailableBulkEditFields = new Dictionary<string, List<ColumnProperty>>();
        /// <summary>
        /// Queued field changes, in the order they were accepted. They are shown in the Fields to
        /// change table and copied into the request.
        /// </summary>
        private readonly List<BulkEditField> bulkEditFields = new List<BulkEditField>();
        /// <summary>
        /// Properties behind the queued changes, kept in step with bulkEditFields. OnRemoveField
        /// uses this list to return a property to its group, and the table uses it to look up the
        /// property's title.
        /// </summary>
        private readonly List<ColumnProperty> SelectedColumnProperties = new List<ColumnProperty>();
        /// <summary>
        /// Item-specific edits, queued apart from the field changes. ApplyChangesAsync turns each
        /// one into an IS:-prefixed field.
        /// </summary>
        private readonly List<ItemSpecific> bulkEditItemSpecifics = new List<ItemSpecific>();

        /// <summary>
        /// Sorts the stored group list in place by ColumnTitle on every read and returns that same
        /// list. Properties put back by OnRemoveField are therefore back in title order at the next
        /// render. The getters for the other groups below work the same way.
        /// </summary>
        private List<ColumnProperty> AvailableBulkEditCommonFields
        {
            get
            {
                var ret = AvailableBulkEditFields[BulkEditGroupEnum.CommonFields.ToString()];
                ret.Sort((x, y) => x.ColumnTitle.CompareTo(y.ColumnTitle));
                return ret;
            }
        }
        /// <summary>
        /// The current selection, bound by both the Common select and the Text Fields select. A
        /// choice made on one tab therefore also drives the editors drawn on the other tab. Null
        /// means nothing is selected, and AddToListOfChangedFields sets it back to null after each
        /// accepted change.
        /// </summary>
        private string SelectedColumnPropertyName;
        private List<ColumnProperty> AvailableBulkEditTextFields
        {
            get
            {
                var ret = AvailableBulkEditFields[BulkEditGroupEnum.TextFields.ToString()];
                ret.Sort((x, y) => x.ColumnTitle.CompareTo(y.ColumnTitle));
                return ret;
            }
        }
        private List<ColumnProperty> AvailableBulkEditPictureFields
        {
            get
            {
                var ret = AvailableBulkEditFields[BulkEditGroupEnum.Pictures.ToString()];
                ret.Sort((x, y) => x.ColumnTitle.CompareTo(y.ColumnTitle));
                return ret;
            }
        }
        /// <summary>
        /// Null until a price change mode is picked. The amount box and its Done button for Amount
        /// fields appear only once this has a value.
        /// </summary>
        private PriceChangeModeEnum? amountChangeType;
        /// <summary>
        /// Editor value for Amount fields. Like the quantity, percent and boolean values below, it
        /// keeps its value from one edit to the next.
        /// </summary>
        private decimal changedAmount = 0.0M;
        private QuantityChangeModeEnum? quantityChangeType;
        private int changedQuantity = 0;
        private decimal changedPercent = 0.0M;
        private bool changedBool;
        private string stringValueChanged;
        /// <summary>
        /// True when the last upload dialog was opened through Add Pictures. ApplyChangesAsync uses
        /// it to choose Append over Replace for the Pictures field.
        /// </summary>
        private bool addPictures;
        /// <summary>
        /// Null until pictures are uploaded or removed. Any non-null value, even an empty list,
        /// shows the Apply button and sends a Pictures field.
        /// </summary>
        private List<UploadImageResult>? uploadedResults;
        /// <summary>
        /// Starts true and is sent inverted as ProcessEndedListings, so ended listings are left out
        /// unless the user clears the checkbox.
        /// </summary>
        private bool ignoreEndedListings { get; set; } = true;
        private List<ColumnProperty> AvailableBulkEditItemSpecificFields
        {
            get
            {
                var ret = AvailableBulkEditFields[BulkEditGroupEnum.ItemSpecifics.ToString()];
                ret.Sort((x, y) => x.ColumnTitle.CompareTo(y.ColumnTitle));
                return ret;
            }
        }
        /// <summary>
        /// Text-field editor state. selectedChangeOption and replacementMode hold enum member names
        /// as strings, and OnTextFieldDone parses them back into enum values.
        /// </summary>
        private string selectedChangeOption;
        private string textToSearchFor;
        private bool matchCase;
        private string textToReplaceWith;
        private string replacementMode;
        private string itemSpecificName;
        private string itemSpecificValue;
        /// <summary>
        /// Loads the grouped field list from the endpoint that matches IsTemplate and indexes every
        /// property by PropertyName in mapOfColumnPropertyByName. Property names must be unique
        /// across groups, because Dictionary.Add throws on a repeated key. That exception is caught
        /// and shown like any other error, and the finally block still fills in empty groups and
        /// marks the component initialized.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync().ConfigureAwait(false);

            try
            {
                ApiResponse response = null;
                if (IsTemplate)
                {
                    response = await ApiHelper.GetListOfBulkEditFieldsForListingTemplateView().ConfigureAwait(false);
                }
                else
                {
                    response = await ApiHelper.GetListOfBulkEditFieldsForListingView().ConfigureAwait(false);
                }
                // ProcessResponse decides whether the call succeeded. On success the response is
                // converted into the group dictionary, which replaces the empty one from the field
                // initializer.
                if (ProcessResponse(response))
                {
                    AvailableBulkEditFields = JTokenToDotNetObject.Convert<Dictionary<string, List<ColumnProperty>>>(response);
                    foreach (var group in AvailableBulkEditFields.Keys)
                    {
                        foreach (var columnProperty in AvailableBulkEditFields[group])
                        {
                            mapOfColumnPropertyByName.Add(columnProperty.PropertyName, columnProperty);
                        }
                    }
                }
                else
                {
                    // On a failed response every group is added empty below, so the tabs render
                    // with nothing to pick.
                    AvailableBulkEditFields = new Dictionary<string, List<ColumnProperty>>();
                }
            }
            catch (Exception ex)
            {
                // Errors from the call, the conversion or the indexing are only displayed. If the
                // conversion had already finished, the groups it loaded stay in place.
                DisplayError(ex.Message);
            }
            finally
            {
                // Makes sure there is a list for every BulkEditGroupEnum name, whether the
                // response lacked a group, failed or threw. TryAdd leaves groups that were already
                // loaded untouched, so the getters' dictionary indexers always find their key.
                foreach (var groupName in Enum.GetNames(typeof(BulkEditGroupEnum)))
                {
                    AvailableBulkEditFields.TryAdd(groupName, new List<ColumnProperty>());
                }
                isInitialized = true;
            }
        }
        /// <summary>
        /// Lookup from property name to ColumnProperty across all groups. It is filled once and
        /// nothing removes from it, so a property can still be found while it sits in
        /// SelectedColumnProperties instead of its pick list.
        /// </summary>
        private readonly Dictionary<string, ColumnProperty> mapOfColumnPropertyByName = new();
        /// <summary>
        /// Resolves the current name through the map on each read. Names are set from select items
        /// built from the loaded properties, or from a queued field's PropertyName, so a non-null
        /// name has a matching map entry.
        /// </summary>
        private ColumnProperty SelectedColumnProperty
        {
            get
            {
                if (SelectedColumnPropertyName == null)
                {
                    return null;
                }
                return mapOfColumnPropertyByName[SelectedColumnPropertyName];
            }
        }
        /// <summary>
        /// Handler for the fixed-value select. It records the change as soon as a value is picked,
        /// with no Done button. The stored value is the option's Value string; for example, the
        /// None entry added during render stores "0".
        /// </summary>
        private void OnValueSelected(string valueSelected)
        {
            // Returns early when no property is selected. AddToListOfChangedFields repeats the
            // same check.
            if (SelectedColumnProperty == null)
            {
                return;
            }
            ConsoleWriteLine("In OnValueSelected()");
            var changedField = new BulkEditField(SelectedColumnProperty.PropertyName)
            {
                NewValue = valueSelected
            };
            AddToListOfChangedFields(changedField);
            ConsoleWriteLine("Exiting OnValueSelected()");
        }
        /// <summary>
        /// Turns a queued row back into an open editor. Removing the row first returns the property
        /// to its pick list, so the select can show it again. Selecting its name then redraws that
        /// property's editor. The old value is not copied back into the editor fields, so the user
        /// enters it again.
        /// </summary>
        private async Task OnEditField(BulkEditField bulkEditField)
        {
            OnRemoveField(bulkEditField);
            SelectedColumnPropertyName = bulkEditField.PropertyName;
            await InvokeAsync(StateHasChanged).ConfigureAwait(false);
        }
        /// <summary>
        /// Drops the queued change and moves its property from SelectedColumnProperties back into
        /// the group named by its BulkEditGroup. If no matching property is found, only the row is
        /// removed.
        /// </summary>
        private void OnRemoveField(BulkEditField bulkEditField)
        {
            bulkEditFields.Remove(bulkEditField);
            var selectedColumnProperty = SelectedColumnProperties.Find(x => x.PropertyName == bulkEditField.PropertyName);
            if (selectedColumnProperty != null)
            {
                SelectedColumnProperties.Remove(selectedColumnProperty);
                AvailableBulkEditFields[selectedColumnProperty.BulkEditGroup.ToString()].Add(selectedColumnProperty);
            }
        }
        /// <summary>
        /// Stores the chosen price mode and requests a rerender, so the value box and Done button
        /// for that mode appear.
        /// </summary>
        private async Task OnAmountChangeTypeChanged(PriceChangeModeEnum? amountChangeType)
        {
            this.amountChangeType = amountChangeType;
            await InvokeAsync(StateHasChanged).ConfigureAwait(false);
        }
        /// <summary>
        /// Builds the Amount change from the shared decimal and the chosen mode. The amount is
        /// turned into text with decimal.ToString, which follows the current culture. For example,
        /// 12.5 with PlusMinusBySpecifiedAmount gives NewValue "12.5" in a culture that uses a dot
        /// as the decimal separator.
        /// </summary>
        private void OnAmountChangeAccepted()
        {
            var changedField = new BulkEditField(SelectedColumnProperty.PropertyName)
            {
                NewValue = changedAmount.ToString(),
                PriceChangeMode = amountChangeType
            };
            AddToListOfChangedFields(changedField);
        }
        /// <summary>
        /// Stores the quantity mode and rerenders, so the integer box and Done button appear.
        /// </summary>
        private async Task OnQuantityChangeTypeChanged(QuantityChangeModeEnum? quantityChangeType)
        {
            this.quantityChangeType = quantityChangeType;
            await InvokeAsync(StateHasChanged).ConfigureAwait(false);
        }
        /// <summary>
        /// Builds the Quantity change. For example, an entry of 5 with PlusMinusSpecifiedValue
        /// gives NewValue "5" with that mode, and the table shows the mode in its Change Mode
        /// column.
        /// </summary>
        private void OnQuantityChangeAccepted()
        {
            var changedField = new BulkEditField(SelectedColumnProperty.PropertyName)
            {
                NewValue = changedQuantity.ToString(),
                QuantityChangeMode = quantityChangeType
            };
            AddToListOfChangedFields(changedField);
        }
        /// <summary>
        /// Records the percentage as plain text with no price or quantity mode. The table's Change
        /// Mode column therefore falls through to printing ChangeOption at its default value.
        /// </summary>
        private void OnPercentValueChanged()
        {
            var changedField = new BulkEditField(SelectedColumnProperty.PropertyName)
            {
                NewValue = changedPercent.ToString()
            };
            AddToListOfChangedFields(changedField);
        }
        /// <summary>
        /// Records changedBool as "True" or "False", the strings bool.ToString produces. The select
        /// starts at false and keeps its last value between edits.
        /// </summary>
        private void OnBooleanChangeTypeChanged()
        {
            var changedField = new BulkEditField(SelectedColumnProperty.PropertyName)
            {
                NewValue = changedBool.ToString()
            };
            AddToListOfChangedFields(changedField);
        }
        /// <summary>
        /// Stores the picked date as text. A null date becomes an empty string, because
        /// Nullable.ToString returns empty when there is no value; the table then shows an empty
        /// New Value cell.
        /// </summary>
        private void OnSelectedDateChanged(DateTime? newValue)
        {
            var changedField = new BulkEditField(SelectedColumnProperty.PropertyName)
            {
                NewValue = newValue.ToString()
            };
            AddToListOfChangedFields(changedField);
        }
        /// <summary>
        /// Stores the span in TimeSpan's default text form. For example, 1 day 2 hours becomes
        /// "1.02:00:00".
        /// </summary>
        private void OnSelectedTimespanChanged(TimeSpan newValue)
        {
            var changedField = new BulkEditField(SelectedColumnProperty.PropertyName)
            {
                NewValue = newValue.ToString()
            };
            AddToListOfChangedFields(changedField);
        }
        /// <summary>
        /// Records whatever the text box holds, which is null if nothing was typed since the last
        /// reset.
        /// </summary>
        private void OnStringValueChanged()
        {
            var changedField = new BulkEditField(SelectedColumnProperty.PropertyName)
            {
                NewValue = stringValueChanged
            };
            AddToListOfChangedFields(changedField);
        }
        /// <summary>
        /// Checks the inputs, then builds a text change. Every option needs a change option. The
        /// three search options also need search text and a replacement mode, while options such as
        /// Append or Replace skip those checks. Each failed check shows an error and returns,
        /// leaving the editor as it was.
        /// </summary>
        private void OnTextFieldDone()
        {
            if (string.IsNullOrWhiteSpace(selectedChangeOption))
            {
                DisplayError("Change Option must be selected");
                return;
            }
            if (string.Equals(selectedChangeOption, TextFieldChangeOption.SearchContaining.ToString())
                || string.Equals(selectedChangeOption, TextFieldChangeOption.SearchEndingWith.ToString())
                || string.Equals(selectedChangeOption, TextFieldChangeOption.SearchStartingWith.ToString())
            )
            {
                if (string.IsNullOrWhiteSpace(textToSearchFor))
                {
                    DisplayError("Text to Search for must be entered");
                    return;
                }
                if (string.IsNullOrWhiteSpace(replacementMode))
                {
                    DisplayError("Replacement mode must be selected");
                    return;
                }
            }
            // Enum.Parse succeeds here because selectedChangeOption is only set from the
            // Enum.GetNames list in RenderTextFields. Search text, match case and replacement text
            // are copied whatever the option is, so a non-search option still carries any search
            // text typed before the user switched options.
            var changedField = new BulkEditField(SelectedColumnProperty.PropertyName)
            {
                ChangeOption = Enum.Parse<TextFieldChangeOption>(selectedChangeOption),
                TextToSearch = textToSearchFor,
                MatchCase = matchCase,
                TextToReplace = textToReplaceWith,
            };
            // ReplacementMode stays unset when no mode was chosen. The table checks it to choose
            // between the "Replace ... with ..." wording and plain replacement text.
            if (!string.IsNullOrWhiteSpace(replacementMode))
            {
                changedField.ReplacementMode = Enum.Parse<ReplacementModeEnum>(replacementMode);
            }
            AddToListOfChangedFields(changedField);
        }

        /// <summary>
        /// True for exactly the three search options checked in OnTextFieldDone. When false,
        /// RenderTextFields disables the search text, match case and replacement mode inputs.
        /// </summary>
        private bool IsSearchEnabled
        {
            get
            {
                if (string.Equals(selectedChangeOption, TextFieldChangeOption.SearchContaining.ToString())) return true;
                if (string.Equals(selectedChangeOption, TextFieldChangeOption.SearchEndingWith.ToString())) return true;
                if (string.Equals(selectedChangeOption, TextFieldChangeOption.SearchStartingWith.ToString())) return true;
                return false;
            }
        }
        /// <summary>
        /// Queues an item-specific edit from the two inputs. The name is trimmed. The value box is
        /// split on Environment.NewLine with empty entries dropped: "Red", a blank line and "Blue"
        /// give [Red, Blue], and a blank box gives an empty list, which the helper text describes
        /// as a delete. Names are not checked for repeats, so the same name can be queued twice.
        /// </summary>
        private void OnItemSpecificDone()
        {
            if (string.IsNullOrWhiteSpace(itemSpecificName))
            {
                DisplayError("Item specific name must be entered");
                return;
            }
            var bulkEditItemSpecific = new ItemSpecific()
            {
                Name = itemSpecificName.Trim(),
                SelectedValues = string.IsNullOrWhiteSpace(itemSpecificValue) ? new List<string>() : itemSpecificValue.Split(System.Environment.NewLine, StringSplitOptions.RemoveEmptyEntries).ToList()
            };
            bulkEditItemSpecifics.Add(bulkEditItemSpecific);
            // Clearing both inputs readies the form for the next item specific. The text-field
            // editor state is not touched.
            itemSpecificName = null;
            itemSpecificValue = null;
        }
        private void OnRemoveItemSpecific(ItemSpecific itemSpecific)
        {
            bulkEditItemSpecifics.Remove(itemSpecific);
        }
        /// <summary>
        /// Common finish for every field editor. It records the selected property and the change,
        /// then removes the property from its tab's pick list so it cannot be queued twice. The
        /// selection must still be set while the property is stored and removed, because
        /// SelectedColumnProperty is read through SelectedColumnPropertyName, which is cleared
        /// right after.
        /// </summary>
        private void AddToListOfChangedFields(BulkEditField bulkEditField)
        {
            if (SelectedColumnProperty == null)
            {
                return;
            }
            ConsoleWriteLine("In AddToListOfChangedFields()");
            SelectedColumnProperties.Add(SelectedColumnProperty);
            bulkEditFields.Add(bulkEditField);
            AvailableBulkEditFields[SelectedColumnProperty.BulkEditGroup.ToString()].Remove(SelectedColumnProperty);
            // Only the selection, the two modes, the string value and the text-field inputs are
            // reset here. changedAmount, changedQuantity, changedPercent, changedBool and
            // matchCase keep their values for the next edit.
            SelectedColumnPropertyName = default;
            amountChangeType = default;
            quantityChangeType = default;
            stringValueChanged = default;
            selectedChangeOption = default;
            textToSearchFor = default;
            textToReplaceWith = default;
            replacementMode = default;
            ConsoleWriteLine("Exiting AddToListOfChangedFields()");
        }
        /// <summary>
        /// Finds the queued property with this name so the table can show its ColumnTitle. It
        /// returns null when nothing matches, which renders as an empty cell.
        /// </summary>
        private string GetTitleOfSelectedColumnProperty(string propertyName)
        {
            return SelectedColumnProperties
                .Find(x => x.PropertyName == propertyName)
                ?.ColumnTitle;
        }
        /// <summary>
        /// Shows Apply when anything is queued: a field change, an item specific, or any picture
        /// state. A non-null uploadedResults counts even when it is empty.
        /// </summary>
        private bool ShowSaveChangesButton
        {
            get
            {
                if (bulkEditFields != null && bulkEditFields.Count > 0)
                {
                    return true;
                }
                if (bulkEditItemSpecifics != null && bulkEditItemSpecifics.Count > 0)
                {
                    return true;
                }
                if (uploadedResults != null)
                {
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Builds one BulkChangeRequest from all queued work. It copies bulkEditFields first, so
        /// the item-specific and picture fields added here stay out of the queued list and its
        /// table. Nothing is cleared after submitting, so pressing Apply again sends the same
        /// changes again.
        /// </summary>
        private async Task ApplyChangesAsync()
        {
            DisplayInfo("Applying selected changes to selected items");
            var bulkEditFieldsToApply = new List<BulkEditField>(bulkEditFields);
            foreach (var bulkEditItemSpecific in bulkEditItemSpecifics)
            {
                // Each item specific becomes a field named IS: plus its name, with its values as
                // NewValues. For example, Color with [Red, Blue] becomes property IS:Color
                // carrying those two values, and an empty value list is sent as-is.
                var bulkEditField = new BulkEditField("IS:" + bulkEditItemSpecific.Name)
                {
                    NewValues = bulkEditItemSpecific.SelectedValues
                };
                bulkEditFieldsToApply.Add(bulkEditField);
            }
            // Each upload becomes one string of its full, medium and thumbnail URLs, in that
            // order, joined by ||. addPictures selects Append for Add Pictures and Replace
            // otherwise. After Remove Pictures the list is empty, so this sends a Replace with no
            // values.
            if (uploadedResults != null)
            {
                var propertyName = "Pictures";
                var newValues = new List<string>();
                foreach (var result in uploadedResults)
                {
                    var newValue = $"{result.ImageUrl}||{result.MediumUrl}||{result.ThumbnailUrl}";
                    newValues.Add(newValue);
                }
                var newField = new BulkEditField(propertyName)
                {
                    ChangeOption = addPictures ? TextFieldChangeOption.Append : TextFieldChangeOption.Replace,
                    NewValues = newValues
                };
                bulkEditFieldsToApply.Add(newField);
            }
            // With AllSelected, the ids are replaced by null and ProcessAllEligible is set. Query
            // and IsTemplate are passed as they are, and ProcessEndedListings is the inverse of
            // the checkbox.
            var request = new BulkChangeRequest()
            {
                ProcessEndedListings = !ignoreEndedListings,
                IdsToEdit = AllSelected ? null : IdsToEdit,
                IsTemplate = IsTemplate,
                BulkEditFields = bulkEditFieldsToApply,
                ProcessAllEligible = AllSelected,
                Query = Query
            };
            var response = await ApiHelper.BulkChangeListings(request).ConfigureAwait(false);
            // On failure the response's error messages are shown, or an empty message when there
            // are none.
            if (ProcessResponse(response))
            {
                DisplaySuccess("Changes successfully submitted and will be applied shortly");
            }
            else
            {
                DisplayError(response.GetErrorMessages() ?? "");
            }
        }
        MudBlazor.IDialogReference UploadPicturesRef;
        /// <summary>
        /// Both picture buttons open the same dialog. They differ only in the addPictures flag set
        /// before it opens.
        /// </summary>
        async Task OpenUploadPicturesDialogForAdd()
        {
            addPictures = true;
            await OpenUploadPicturesDialog().ConfigureAwait(false);
        }
        async Task OpenUploadPicturesDialogForReplace()
        {
            addPictures = false;
            await OpenUploadPicturesDialog().ConfigureAwait(false);
        }
        /// <summary>
        /// Shows the UploadPictures dialog and waits for its result. A null Data leaves the current
        /// pictures as they were. Otherwise Data is cast to a Dictionary of UploadImageResult keyed
        /// by name, and the cast throws for any other type.
        /// </summary>
        private async Task OpenUploadPicturesDialog()
        {
            var result = await this.ShowDialogAndGetResult<UploadPictures>();
            if (result.Data != null)
            {
                var mapOfUploadedUrlsByName = (Dictionary<string, UploadImageResult>)result.Data;
                OnUploaded(mapOfUploadedUrlsByName);
                await InvokeAsync(StateHasChanged).ConfigureAwait(false);
            }
        }
        /// <summary>
        /// Keeps only the dictionary's values, so a new upload replaces any earlier uploads instead
        /// of adding to them.
        /// </summary>
        private void OnUploaded(Dictionary<string, UploadImageResult> mapOfUploadedUrlsByName)
        {
            uploadedResults = mapOfUploadedUrlsByName.Values.ToList();
        }
        /// <summary>
        /// Removes one picture by reference; called from that picture's Remove button.
        /// </summary>
        private void RemovePicture(UploadImageResult uploadedResult)
        {
            uploadedResults.Remove(uploadedResult);
        }
        /// <summary>
        /// Sets an empty, non-null list and clears addPictures. ApplyChangesAsync turns this into a
        /// Replace of the pictures with nothing, which matches the help text on the Pictures tab.
        /// </summary>
        private void RemovePictures()
        {
            addPictures = false;
            uploadedResults = new List<UploadImageResult>();
        }
        /// <summary>
        /// Display text for the Common tab's selected name. It searches only the Common group's
        /// current pick list, so a blank name, or a name not in that list, shows as an empty
        /// string. Reading the property also re-sorts that list.
        /// </summary>
        private string ToStringFunc(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return string.Empty;
            }
            return AvailableBulkEditCommonFields?.FirstOrDefault(f => f.PropertyName == name)?.ColumnTitle
                ?? string.Empty;
        }
        private object nullObject = "$$None$$";

        /// <summary>
        /// Builds the dialog body by hand. Sequence numbers are fixed for each call site so the
        /// renderer can diff frames between renders, and changing them changes how updates are
        /// matched. The layout is: the optional ended-listings checkbox, four tabs that each call a
        /// Render method, then the queued-changes tables and the Apply button.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (!isInitialized)
            {
                return;
            }
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col-12 px-0 px-lg-2 px-md-2 col-lg-8 col-md-8 mx-auto bg-f py-3 my-3");
            // The ended-listings checkbox applies only to listings, so templates never show it and
            // keep ignoreEndedListings true.
            if (!IsTemplate)
            {
                builder.OpenComponent<MudGrid>(2);
                builder.AddAttribute(3, "ChildContent", new RenderFragment(builder2 =>
                {
                    builder2.OpenComponent<MudItem>(4);
                    builder2.AddAttribute(5, "xs", 12);
                    builder2.AddAttribute(6, "ChildContent", new RenderFragment(builder3 =>
                    {
                        builder3.OpenComponent<MudCheckBox<bool>>(7);
                        builder3.AddAttribute(8, "Value", ignoreEndedListings);
                        builder3.AddAttribute(9, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => ignoreEndedListings = value));
                        builder3.AddAttribute(10, "ChildContent", new RenderFragment(builder4 => builder4.AddContent(11, "Ignore Ended Listings?")));
                        builder3.CloseComponent();
                    }));
                    builder2.CloseComponent();
                }));
                builder.CloseComponent();
            }
            // Each tab wraps its Render method in a grid. Those methods start their own sequence
            // numbers at 0, which works because each one runs inside a separate RenderFragment.
            builder.OpenComponent<MudTabs>(12);
            builder.AddAttribute(13, "ChildContent", new RenderFragment(builder2 =>
            {
                builder2.OpenComponent<MudTabPanel>(14);
                builder2.AddAttribute(15, "Text", "Common");
                builder2.AddAttribute(16, "ChildContent", new RenderFragment(builder3 =>
                {
                    builder3.OpenComponent<MudGrid>(17);
                    builder3.AddAttribute(18, "Spacing", 1);
                    builder3.AddAttribute(19, "Class", "mt-sm-2 mt-md-4 mt-lg-6");
                    builder3.AddAttribute(20, "ChildContent", new RenderFragment(RenderCommonFields));
                    builder3.CloseComponent();
                }));
                builder2.CloseComponent();

                builder2.OpenComponent<MudTabPanel>(21);
                builder2.AddAttribute(22, "Text", "Text Fields");
                builder2.AddAttribute(23, "ChildContent", new RenderFragment(builder3 =>
                {
                    builder3.OpenComponent<MudGrid>(24);
                    builder3.AddAttribute(25, "Spacing", 1);
                    builder3.AddAttribute(26, "Class", "mt-sm-2 mt-md-4 mt-lg-6");
                    builder3.AddAttribute(27, "ChildContent", new RenderFragment(RenderTextFields));
                    builder3.CloseComponent();
                }));
                builder2.CloseComponent();

                builder2.OpenComponent<MudTabPanel>(28);
                builder2.AddAttribute(29, "Text", "Pictures");
                builder2.AddAttribute(30, "ChildContent", new RenderFragment(builder3 =>
                {
                    builder3.OpenComponent<MudGrid>(31);
                    builder3.AddAttribute(32, "Spacing", 1);
                    builder3.AddAttribute(33, "Class", "mt-sm-2 mt-md-4 mt-lg-6");
                    builder3.AddAttribute(34, "ChildContent", new RenderFragment(RenderPictures));
                    builder3.CloseComponent();
                }));
                builder2.CloseComponent();

                builder2.OpenComponent<MudTabPanel>(35);
                builder2.AddAttribute(36, "Text", "Item Specifics");
                builder2.AddAttribute(37, "ChildContent", new RenderFragment(builder3 =>
                {
                    builder3.OpenComponent<MudGrid>(38);
                    builder3.AddAttribute(39, "Spacing", 1);
                    builder3.AddAttribute(40, "Class", "mt-sm-2 mt-md-4 mt-lg-6");
                    builder3.AddAttribute(41, "ChildContent", new RenderFragment(RenderItemSpecifics));
                    builder3.CloseComponent();
                }));
                builder2.CloseComponent();
            }));
            builder.CloseComponent();

            // Each table appears only when its list has rows. Each table helper opens a region, so
            // its own numbering does not clash with the numbers used in this method.
            if (bulkEditFields != null && bulkEditFields.Count > 0)
            {
                builder.OpenComponent<MudText>(42);
                builder.AddAttribute(43, "Typo", Typo.h6);
                builder.AddAttribute(44, "Class", "mt-sm-2 mt-md-4 mt-lg-6");
                builder.AddAttribute(45, "ChildContent", new RenderFragment(builder2 => builder2.AddContent(46, "Fields to change")));
                builder.CloseComponent();
                RenderBulkEditFieldsTable(builder);
            }
            if (bulkEditItemSpecifics != null && bulkEditItemSpecifics.Count > 0)
            {
                builder.OpenComponent<MudText>(47);
                builder.AddAttribute(48, "Typo", Typo.h6);
                builder.AddAttribute(49, "Class", "mt-sm-2 mt-md-4 mt-lg-6");
                builder.AddAttribute(50, "ChildContent", new RenderFragment(builder2 => builder2.AddContent(51, "Item Specifics to change")));
                builder.CloseComponent();
                RenderItemSpecificsTable(builder);
            }
            // The Apply button calls ApplyChangesAsync directly, and the EventCallback rerenders
            // the component after the handler finishes.
            if (ShowSaveChangesButton)
            {
                builder.OpenComponent<MudItem>(52);
                builder.AddAttribute(53, "xs", 12);
                builder.AddAttribute(54, "ChildContent", new RenderFragment(builder2 =>
                {
                    builder2.OpenComponent<MudButton>(55);
                    builder2.AddAttribute(56, "Color", Color.Primary);
                    builder2.AddAttribute(57, "Variant", Variant.Filled);
                    builder2.AddAttribute(58, "Class", "my-3");
                    builder2.AddAttribute(59, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ApplyChangesAsync));
                    builder2.AddAttribute(60, "ChildContent", new RenderFragment(builder3 => builder3.AddContent(61, "Apply Changes")));
                    builder2.CloseComponent();
                }));
                builder.CloseComponent();
            }
            builder.CloseElement();
        }

        /// <summary>
        /// Draws the Common tab: a select of the remaining Common properties, then one editor for
        /// the selected property. The editor is chosen in this order: a fixed-value select when
        /// AvailableValues has entries, then by DataType for Amount, Quantity, Percentage, Boolean,
        /// DateTime and TimeSpan, and a free text box for any other type.
        /// </summary>
        private void RenderCommonFields(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudItem>(0);
            builder.AddAttribute(1, "xs", 12);
            builder.AddAttribute(2, "md", 4);
            builder.AddAttribute(3, "ChildContent", new RenderFragment(builder2 =>
            {
                builder2.OpenComponent<MudSelect<string>>(4);
                builder2.AddAttribute(5, "Label", "Select Field");
                builder2.AddAttribute(6, "Variant", Variant.Outlined);
                builder2.AddAttribute(7, "Dense", false);
                builder2.AddAttribute(8, "Strict", true);
                // ToStringFunc turns the stored property name into its title for the text of the
                // closed select.
                builder2.AddAttribute(9, "ToStringFunc", new Func<string, string>(ToStringFunc));
                builder2.AddAttribute(10, "Value", SelectedColumnPropertyName);
                builder2.AddAttribute(11, "ValueChanged", EventCallback.Factory.Create<string>(this, value => SelectedColumnPropertyName = value));
                builder2.AddAttribute(12, "ChildContent", new RenderFragment(builder3 =>
                {
                    foreach (var item in AvailableBulkEditCommonFields)
                    {
                        builder3.OpenComponent<MudSelectItem<string>>(13);
                        builder3.AddAttribute(14, "id", item.PropertyName);
                        builder3.AddAttribute(15, "Value", item.PropertyName);
                        builder3.AddAttribute(16, "ChildContent", new RenderFragment(builder4 => builder4.AddContent(17, item.ColumnTitle)));
                        builder3.CloseComponent();
                    }
                }));
                builder2.CloseComponent();
            }));
            builder.CloseComponent();

            // With nothing selected, only the field select is drawn.
            if (SelectedColumnProperty == null)
            {
                return;
            }
            // A value list takes priority over DataType, so a property with AvailableValues gets
            // the select even if its type is Amount or Quantity.
            if (SelectedColumnProperty.AvailableValues != null && SelectedColumnProperty.AvailableValues.Count > 0)
            {
                // Adds a None entry with value "0" to the property's own list the first time it
                // renders, and the name check stops later renders from adding it again. The same
                // object is held in mapOfColumnPropertyByName, so the entry stays for the rest of
                // the dialog.
                if (SelectedColumnProperty.AvailableValues.FirstOrDefault(nv => nv.Name == "None") == null)
                {
                    SelectedColumnProperty.AvailableValues.Add(new NameAndValue() { Name = "None", Value = "0" });
                }
                builder.OpenComponent<MudItem>(18);
                builder.AddAttribute(19, "xs", 12);
                builder.AddAttribute(20, "md", 4);
                builder.AddAttribute(21, "ChildContent", new RenderFragment(builder2 =>
                {
                    builder2.OpenComponent<MudSelect<string>>(22);
                    builder2.AddAttribute(23, "Label", "Select Value");
                    builder2.AddAttribute(24, "Variant", Variant.Outlined);
                    builder2.AddAttribute(25, "Dense", false);
                    builder2.AddAttribute(26, "Strict", true);
                    builder2.AddAttribute(27, "Clearable", true);
                    builder2.AddAttribute(28, "ValueChanged", EventCallback.Factory.Create<string>(this, OnValueSelected));
                    builder2.AddAttribute(29, "ChildContent", new RenderFragment(builder3 =>
                    {
                        if (SelectedColumnProperty != null && SelectedColumnProperty.AvailableValues != null)
                        {
                            foreach (var item in SelectedColumnProperty.AvailableValues)
                            {
                                builder3.OpenComponent<MudSelectItem<string>>(30);
                                builder3.AddAttribute(31, "Value", item.Value);
                                builder3.AddAttribute(32, "ChildContent", new RenderFragment(builder4 => builder4.AddContent(33, item.Name)));
                                builder3.CloseComponent();
                            }
                        }
                    }));
                    builder2.CloseComponent();
                }));
                builder.CloseComponent();
            }
            else if (SelectedColumnProperty.DataType == DataTypeEnum.Amount)
            {
                builder.OpenComponent<MudItem>(34);
                builder.AddAttribute(35, "xs", 12);
                builder.AddAttribute(36, "md", 3);
                builder.AddAttribute(37, "ChildContent", new RenderFragment(builder2 =>
                {
                    builder2.OpenComponent<MudSelect<PriceChangeModeEnum?>>(38);
                    builder2.AddAttribute(39, "Label", "Price Change Mode");
                    builder2.AddAttribute(40, "Variant", Variant.Outlined);
                    builder2.AddAttribute(41, "Dense", false);
                    builder2.AddAttribute(42, "Strict", true);
                    builder2.AddAttribute(43, "Value", amountChangeType);
                    builder2.AddAttribute(44, "ValueChanged", EventCallback.Factory.Create<PriceChangeModeEnum?>(this, OnAmountChangeTypeChanged));
                    builder2.AddAttribute(45, "ChildContent", new RenderFragment(builder3 =>
                    {
                        builder3.OpenComponent<MudSelectItem<PriceChangeModeEnum?>>(46);
                        builder3.AddAttribute(47, "Value", PriceChangeModeEnum.PlusMinusBySpecifiedAmount);
                        builder3.AddAttribute(48, "ChildContent", new RenderFragment(builder4 => builder4.AddContent(49, "+/- by fixed amount")));
                        builder3.CloseComponent();
                        builder3.OpenComponent<MudSelectItem<PriceChangeModeEnum?>>(50);
                        builder3.AddAttribute(51, "Value", PriceChangeModeEnum.PlusMinusBySpecifiedPercentage);
                        builder3.AddAttribute(52, "ChildContent", new RenderFragment(builder4 => builder4.AddContent(53, "+/- by fixed percentage")));
                        builder3.CloseComponent();
                        builder3.OpenComponent<MudSelectItem<PriceChangeModeEnum?>>(54);
                        builder3.AddAttribute(55, "Value", PriceChangeModeEnum.SetToSpecifiedValue);
                        builder3.AddAttribute(56, "ChildContent", new RenderFragment(builder4 => builder4.AddContent(57, "Fixed amount")));
                        builder3.CloseComponent();
                    }));
                    builder2.CloseComponent();
                }));
                builder.CloseComponent();
                // The value box and Done button wait until a change mode is chosen, so an Amount
                // change accepted here carries a mode.
                if (amountChangeType.HasValue)
                {
                    builder.OpenComponent<MudItem>(58);
                    builder.AddAttribute(59, "xs", 12);
                    builder.AddAttribute(60, "md", 3);
                    builder.AddAttribute(61, "ChildContent", new RenderFragment(builder2 =>
                    {
                        builder2.OpenComponent<MudNumericField<decimal>>(62);
                        builder2.AddAttribute(63, "Format", "N2");
                        builder2.AddAttribute(64, "Label", "Enter Value");
                        builder2.AddAttribute(65, "Variant", Variant.Outlined);
                        builder2.AddAttribute(66, "Value", changedAmount);
                        builder2.AddAttribute(67, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => changedAmount = value));
                        builder2.CloseComponent();
                    }));
                    builder.CloseComponent();
                    builder.OpenComponent<MudItem>(68);
                    builder.AddAttribute(69, "xs", 12);
                    builder.AddAttribute(70, "md", 2);
                    builder.AddAttribute(71, "Style", "margin:auto");
                    builder.AddAttribute(72, "ChildContent", new RenderFragment(builder2 =>
                    {
                        builder2.OpenComponent<MudButton>(73);
                        builder2.AddAttribute(74, "Color", Color.Primary);
                        builder2.AddAttribute(75, "Variant", Variant.Filled);
                        builder2.AddAttribute(76, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnAmountChangeAccepted));
                        builder2.AddAttribute(77, "ChildContent", new RenderFragment(builder3 => builder3.AddContent(78, "Done")));
                        builder2.CloseComponent();
                    }));
                    builder.CloseComponent();
                }
            }
            else if (SelectedColumnProperty.DataType == DataTypeEnum.Quantity)
            {
                builder.OpenComponent<MudItem>(79);
                builder.AddAttribute(80, "xs", 12);
                builder.AddAttribute(81, "md", 3);
                builder.AddAttribute(82, "ChildContent", new RenderFragment(builder2 =>
                {
                    builder2.OpenComponent<MudSelect<QuantityChangeModeEnum?>>(83);
                    builder2.AddAttribute(84, "Label", "Quantity Change Mode");
                    builder2.AddAttribute(85, "Variant", Variant.Outlined);
                    builder2.AddAttribute(86, "Dense", false);
                    builder2.AddAttribute(87, "Strict", true);
                    builder2.AddAttribute(88, "Value", quantityChangeType);
                    builder2.AddAttribute(89, "ValueChanged", EventCallback.Factory.Create<QuantityChangeModeEnum?>(this, OnQuantityChangeTypeChanged));
                    builder2.AddAttribute(90, "ChildContent", new RenderFragment(builder3 =>
                    {
                        builder3.OpenComponent<MudSelectItem<QuantityChangeModeEnum?>>(91);
                        builder3.AddAttribute(92, "Value", QuantityChangeModeEnum.PlusMinusSpecifiedValue);
                        builder3.AddAttribute(93, "ChildContent", new RenderFragment(builder4 => builder4.AddContent(94, "+/- by fixed amount")));
                        builder3.CloseComponent();
                        builder3.OpenComponent<MudSelectItem<QuantityChangeModeEnum?>>(95);
                        builder3.AddAttribute(96, "Value", QuantityChangeModeEnum.SetToSpecifiedValue);
                        builder3.AddAttribute(97, "ChildContent", new RenderFragment(builder4 => builder4.AddContent(98, "Fixed amount")));
                        builder3.CloseComponent();
                    }));
                    builder2.CloseComponent();
                }));
                builder.CloseComponent();
                // Same gating as the Amount editor: the integer box and its Done button appear
                // only once a quantity mode is picked.
                if (quantityChangeType.HasValue)
                {
                    builder.OpenComponent<MudItem>(99);
                    builder.AddAttribute(100, "xs", 12);
                    builder.AddAttribute(101, "md", 3);
                    builder.AddAttribute(102, "ChildContent", new RenderFragment(builder2 =>
                    {
                        builder2.OpenComponent<MudNumericField<int>>(103);
                        builder2.AddAttribute(104, "Step", 1);
                        builder2.AddAttribute(105, "Format", "N0");
                        builder2.AddAttribute(106, "Label", "Enter Value");
                        builder2.AddAttribute(107, "Variant", Variant.Outlined);
                        builder2.AddAttribute(108, "Value", changedQuantity);
                        builder2.AddAttribute(109, "ValueChanged", EventCallback.Factory.Create<int>(this, value => changedQuantity = value));
                        builder2.CloseComponent();
                    }));
                    builder.CloseComponent();
                    builder.OpenComponent<MudItem>(110);
                    builder.AddAttribute(111, "xs", 12);
                    builder.AddAttribute(112, "md", 2);
                    builder.AddAttribute(113, "Style", "margin:auto");
                    builder.AddAttribute(114, "ChildContent", new RenderFragment(builder2 =>
                    {
                        builder2.OpenComponent<MudButton>(115);
                        builder2.AddAttribute(116, "Color", Color.Primary);
                        builder2.AddAttribute(117, "Variant", Variant.Filled);
                        builder2.AddAttribute(118, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnQuantityChangeAccepted));
                        builder2.AddAttribute(119, "ChildContent", new RenderFragment(builder3 => builder3.AddContent(120, "Done")));
                        builder2.CloseComponent();
                    }));
                    builder.CloseComponent();
                }
            }
            else if (SelectedColumnProperty.DataType == DataTypeEnum.Percentage)
            {
                // Percentage, Boolean and the text fallback have no mode step. Their Done button
                // records the current value straight away.
                builder.OpenComponent<MudItem>(121);
                builder.AddAttribute(122, "xs", 12);
                builder.AddAttribute(123, "md", 4);
                builder.AddAttribute(124, "ChildContent", new RenderFragment(builder2 =>
                {
                    builder2.OpenComponent<MudNumericField<decimal>>(125);
                    builder2.AddAttribute(126, "Format", "N2");
                    builder2.AddAttribute(127, "Label", "Enter % Value");
                    builder2.AddAttribute(128, "Variant", Variant.Outlined);
                    builder2.AddAttribute(129, "Value", changedPercent);
                    builder2.AddAttribute(130, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => changedPercent = value));
                    builder2.CloseComponent();
                }));
                builder.CloseComponent();
                builder.OpenComponent<MudItem>(131);
                builder.AddAttribute(132, "xs", 12);
                builder.AddAttribute(133, "md", 2);
                builder.AddAttribute(134, "Style", "margin:auto");
                builder.AddAttribute(135, "ChildContent", new RenderFragment(builder2 =>
                {
                    builder2.OpenComponent<MudButton>(136);
                    builder2.AddAttribute(137, "Color", Color.Primary);
                    builder2.AddAttribute(138, "Variant", Variant.Filled);
                    builder2.AddAttribute(139, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnPercentValueChanged));
                    builder2.AddAttribute(140, "ChildContent", new RenderFragment(builder3 => builder3.AddContent(141, "Done")));
                    builder2.CloseComponent();
                }));
                builder.CloseComponent();
            }
            else if (SelectedColumnProperty.DataType == DataTypeEnum.Boolean)
            {
                builder.OpenComponent<MudItem>(142);
                builder.AddAttribute(143, "xs", 12);
                builder.AddAttribute(144, "md", 4);
                builder.AddAttribute(145, "ChildContent", new RenderFragment(builder2 =>
                {
                    builder2.OpenComponent<MudSelect<bool>>(146);
                    builder2.AddAttribute(147, "Label", "Select Value");
                    builder2.AddAttribute(148, "Variant", Variant.Outlined);
                    builder2.AddAttribute(149, "Dense", false);
                    builder2.AddAttribute(150, "Strict", true);
                    builder2.AddAttribute(151, "Value", changedBool);
                    builder2.AddAttribute(152, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => changedBool = value));
                    builder2.AddAttribute(153, "ChildContent", new RenderFragment(builder3 =>
                    {
                        builder3.OpenComponent<MudSelectItem<bool>>(154);
                        builder3.AddAttribute(155, "Value", true);
                        builder3.AddAttribute(156, "ChildContent", new RenderFragment(builder4 => builder4.AddContent(157, bool.TrueString)));
                        builder3.CloseComponent();
                        builder3.OpenComponent<MudSelectItem<bool>>(158);
                        builder3.AddAttribute(159, "Value", false);
                        builder3.AddAttribute(160, "ChildContent", new RenderFragment(builder4 => builder4.AddContent(161, bool.FalseString)));
                        builder3.CloseComponent();
                    }));
                    builder2.CloseComponent();
                }));
                builder.CloseComponent();
                builder.OpenComponent<MudItem>(162);
                builder.AddAttribute(163, "xs", 12);
                builder.AddAttribute(164, "md", 2);
                builder.AddAttribute(165, "Style", "margin:auto");
                builder.AddAttribute(166, "ChildContent", new RenderFragment(builder2 =>
                {
                    builder2.OpenComponent<MudButton>(167);
                    builder2.AddAttribute(168, "Color", Color.Primary);
                    builder2.AddAttribute(169, "Variant", Variant.Filled);
                    builder2.AddAttribute(170, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBooleanChangeTypeChanged));
                    builder2.AddAttribute(171, "ChildContent", new RenderFragment(builder3 => builder3.AddContent(172, "Done")));
                    builder2.CloseComponent();
                }));
                builder.CloseComponent();
            }
            else if (SelectedColumnProperty.DataType == DataTypeEnum.DateTime)
            {
                // Dates and time spans come from separate picker components and are recorded on
                // the picker's change event, with no Done button.
                builder.OpenComponent<MudItem>(173);
                builder.AddAttribute(174, "xs", 12);
                builder.AddAttribute(175, "md", 8);
                builder.AddAttribute(176, "ChildContent", new RenderFragment(builder2 =>
                {
                    builder2.OpenComponent<WLDateTimePicker>(177);
                    builder2.AddAttribute(178, "SelectedDateChanged", EventCallback.Factory.Create<DateTime?>(this, OnSelectedDateChanged));
                    builder2.CloseComponent();
                }));
                builder.CloseComponent();
            }
            else if (SelectedColumnProperty.DataType == DataTypeEnum.TimeSpan)
            {
                builder.OpenComponent<MudItem>(179);
                builder.AddAttribute(180, "xs", 12);
                builder.AddAttribute(181, "md", 8);
                builder.AddAttribute(182, "ChildContent", new RenderFragment(builder2 =>
                {
                    builder2.OpenComponent<WLTimespan>(183);
                    builder2.AddAttribute(184, "SelectedTimeSpanChanged", EventCallback.Factory.Create<TimeSpan>(this, OnSelectedTimespanChanged));
                    builder2.CloseComponent();
                }));
                builder.CloseComponent();
            }
            else
            {
                // Any other data type falls back to free text.
                builder.OpenComponent<MudItem>(185);
                builder.AddAttribute(186, "xs", 12);
                builder.AddAttribute(187, "md", 4);
                builder.AddAttribute(188, "ChildContent", new RenderFragment(builder2 =>
                {
                    builder2.OpenComponent<MudTextField<string>>(189);
                    builder2.AddAttribute(190, "Label", "Enter Value");
                    builder2.AddAttribute(191, "Variant", Variant.Outlined);
                    builder2.AddAttribute(192, "Value", stringValueChanged);
                    builder2.AddAttribute(193, "ValueChanged", EventCallback.Factory.Create<string>(this, value => stringValueChanged = value));
                    builder2.CloseComponent();
                }));
                builder.CloseComponent();
                builder.OpenComponent<MudItem>(194);
                builder.AddAttribute(195, "xs", 12);
                builder.AddAttribute(196, "md", 2);
                builder.AddAttribute(197, "Style", "margin:auto");
                builder.AddAttribute(198, "ChildContent", new RenderFragment(builder2 =>
                {
                    builder2.OpenComponent<MudButton>(199);
                    builder2.AddAttribute(200, "Color", Color.Primary);
                    builder2.AddAttribute(201, "Variant", Variant.Filled);
                    builder2.AddAttribute(202, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnStringValueChanged));
                    builder2.AddAttribute(203, "ChildContent", new RenderFragment(builder3 => builder3.AddContent(204, "Done")));
                    builder2.CloseComponent();
                }));
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// Draws the Text Fields tab: a select of the remaining text properties, then inputs for
        /// the change option, search text, match case, replacement text and replacement mode. Done
        /// calls OnTextFieldDone. The search inputs are disabled unless a search option is chosen.
        /// </summary>
        private void RenderTextFields(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudItem>(0);
            builder.AddAttribute(1, "xs", 12);
            builder.AddAttribute(2, "md", 4);
            builder.AddAttribute(3, "ChildContent", new RenderFragment(builder2 =>
            {
                builder2.OpenComponent<MudSelect<string>>(4);
                builder2.AddAttribute(5, "Label", "Select Field");
                builder2.AddAttribute(6, "Variant", Variant.Outlined);
                builder2.AddAttribute(7, "Dense", false);
                builder2.AddAttribute(8, "Strict", true);
                builder2.AddAttribute(9, "Value", SelectedColumnPropertyName);
                builder2.AddAttribute(10, "ValueChanged", EventCallback.Factory.Create<string>(this, value => SelectedColumnPropertyName = value));
                builder2.AddAttribute(11, "ChildContent", new RenderFragment(builder3 =>
                {
                    foreach (var item in AvailableBulkEditTextFields)
                    {
                        builder3.OpenComponent<MudSelectItem<string>>(12);
                        builder3.AddAttribute(13, "id", item.PropertyName);
                        builder3.AddAttribute(14, "Value", item.PropertyName);
                        builder3.AddAttribute(15, "ChildContent", new RenderFragment(builder4 => builder4.AddContent(16, item.ColumnTitle)));
                        builder3.CloseComponent();
                    }
                }));
                builder2.CloseComponent();
            }));
            builder.CloseComponent();

            // Checks only that some name is selected. That selection may have been made on the
            // Common tab, since both tabs share SelectedColumnPropertyName.
            if (SelectedColumnPropertyName == null)
            {
                return;
            }
            builder.OpenComponent<MudItem>(17);
            builder.AddAttribute(18, "xs", 12);
            builder.AddAttribute(19, "md", 2);
            builder.AddAttribute(20, "ChildContent", new RenderFragment(builder2 =>
            {
                builder2.OpenComponent<MudSelect<string>>(21);
                builder2.AddAttribute(22, "Label", "Change Option");
                builder2.AddAttribute(23, "Variant", Variant.Outlined);
                builder2.AddAttribute(24, "Strict", true);
                builder2.AddAttribute(25, "Value", selectedChangeOption);
                builder2.AddAttribute(26, "ValueChanged", EventCallback.Factory.Create<string>(this, value => selectedChangeOption = value));
                builder2.AddAttribute(27, "ChildContent", new RenderFragment(builder3 =>
                {
                    // The options list every TextFieldChangeOption name, so any stored string is
                    // one that Enum.Parse accepts.
                    foreach (var name in Enum.GetNames(typeof(TextFieldChangeOption)))
                    {
                        builder3.OpenComponent<MudSelectItem<string>>(28);
                        builder3.AddAttribute(29, "Value", name);
                        builder3.CloseComponent();
                    }
                }));
                builder2.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudItem>(30);
            builder.AddAttribute(31, "xs", 12);
            builder.AddAttribute(32, "md", 4);
            builder.AddAttribute(33, "ChildContent", new RenderFragment(builder2 =>
            {
                builder2.OpenComponent<MudTextField<string>>(34);
                builder2.AddAttribute(35, "Label", "Search for");
                builder2.AddAttribute(36, "Variant", Variant.Outlined);
                builder2.AddAttribute(37, "Disabled", !IsSearchEnabled);
                builder2.AddAttribute(38, "Value", textToSearchFor);
                builder2.AddAttribute(39, "ValueChanged", EventCallback.Factory.Create<string>(this, value => textToSearchFor = value));
                builder2.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudItem>(40);
            builder.AddAttribute(41, "xs", 12);
            builder.AddAttribute(42, "md", 2);
            builder.AddAttribute(43, "ChildContent", new RenderFragment(builder2 =>
            {
                builder2.OpenComponent<MudCheckBox<bool>>(44);
                builder2.AddAttribute(45, "Label", "Match case?");
                builder2.AddAttribute(46, "Disabled", !IsSearchEnabled);
                builder2.AddAttribute(47, "Value", matchCase);
                builder2.AddAttribute(48, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => matchCase = value));
                builder2.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudItem>(49);
            builder.AddAttribute(50, "xs", 12);
            builder.AddAttribute(51, "md", 4);
            builder.AddAttribute(52, "ChildContent", new RenderFragment(builder2 =>
            {
                builder2.OpenComponent<MudTextField<string>>(53);
                builder2.AddAttribute(54, "Label", "Replace with");
                builder2.AddAttribute(55, "Variant", Variant.Outlined);
                builder2.AddAttribute(56, "Value", textToReplaceWith);
                builder2.AddAttribute(57, "ValueChanged", EventCallback.Factory.Create<string>(this, value => textToReplaceWith = value));
                builder2.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudItem>(58);
            builder.AddAttribute(59, "xs", 12);
            builder.AddAttribute(60, "md", 2);
            builder.AddAttribute(61, "ChildContent", new RenderFragment(builder2 =>
            {
                builder2.OpenComponent<MudSelect<string>>(62);
                builder2.AddAttribute(63, "Label", "Replacement mode");
                builder2.AddAttribute(64, "Variant", Variant.Outlined);
                builder2.AddAttribute(65, "Strict", true);
                builder2.AddAttribute(66, "Disabled", !IsSearchEnabled);
                builder2.AddAttribute(67, "Value", replacementMode);
                builder2.AddAttribute(68, "ValueChanged", EventCallback.Factory.Create<string>(this, value => replacementMode = value));
                builder2.AddAttribute(69, "ChildContent", new RenderFragment(builder3 =>
                {
                    foreach (var name in Enum.GetNames(typeof(ReplacementModeEnum)))
                    {
                        builder3.OpenComponent<MudSelectItem<string>>(70);
                        builder3.AddAttribute(71, "Value", name);
                        builder3.CloseComponent();
                    }
                }));
                builder2.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudItem>(72);
            builder.AddAttribute(73, "xs", 12);
            builder.AddAttribute(74, "md", 2);
            builder.AddAttribute(75, "Style", "margin-top:auto;margin-bottom:auto");
            builder.AddAttribute(76, "ChildContent", new RenderFragment(builder2 =>
            {
                builder2.OpenComponent<MudButton>(77);
                builder2.AddAttribute(78, "Color", Color.Primary);
                builder2.AddAttribute(79, "Variant", Variant.Filled);
                builder2.AddAttribute(80, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnTextFieldDone));
                builder2.AddAttribute(81, "ChildContent", new RenderFragment(builder3 => builder3.AddContent(82, "Done")));
                builder2.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Draws the Pictures tab: add, replace and remove buttons, a help text, then a
        /// horizontally scrolling strip of the uploaded pictures, each with its own Remove button.
        /// </summary>
        private void RenderPictures(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudItem>(0);
            builder.AddAttribute(1, "xs", 12);
            builder.AddAttribute(2, "ChildContent", new RenderFragment(builder2 =>
            {
                builder2.OpenElement(3, "span");
                builder2.OpenComponent<MudButton>(4);
                builder2.AddAttribute(5, "Color", Color.Primary);
                builder2.AddAttribute(6, "Variant", Variant.Outlined);
                builder2.AddAttribute(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenUploadPicturesDialogForAdd));
                builder2.AddAttribute(8, "ChildContent", new RenderFragment(builder3 => builder3.AddContent(9, "Add Pictures")));
                builder2.CloseComponent();
                builder2.OpenComponent<MudButton>(10);
                builder2.AddAttribute(11, "Color", Color.Primary);
                builder2.AddAttribute(12, "Variant", Variant.Filled);
                builder2.AddAttribute(13, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenUploadPicturesDialogForReplace));
                builder2.AddAttribute(14, "ChildContent", new RenderFragment(builder3 => builder3.AddContent(15, "Replace Pictures")));
                builder2.CloseComponent();
                builder2.OpenComponent<MudButton>(16);
                builder2.AddAttribute(17, "Color", Color.Primary);
                builder2.AddAttribute(18, "Variant", Variant.Outlined);
                builder2.AddAttribute(19, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, RemovePictures));
                builder2.AddAttribute(20, "ChildContent", new RenderFragment(builder3 => builder3.AddContent(21, "Remove Pictures")));
                builder2.CloseComponent();
                builder2.CloseElement();
                builder2.AddMarkupContent(22, "<div class=\"mt-5\"><span><strong>Adding pictures</strong> will add pictures you select to existing pictures<br>\r\n                                <strong>Replacing pictures</strong> will first remove all existing pictures then assign new pictures that you select<br>\r\n                                <strong>Remove pictures</strong> will remove all existing pictures\r\n                            </span></div>");
            }));
            builder.CloseComponent();

            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "col-12 pt-4 pb-4");
            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "row flex-nowrap overflow-auto align-items-center");
            // No pictures are listed when uploadedResults is null or empty. The outer divs are
            // still written, so the open and close calls stay balanced.
            if (uploadedResults != null && uploadedResults.Count > 0)
            {
                foreach (var uploadedResult in uploadedResults)
                {
                    // Each iteration reuses the same sequence numbers and sets no keys, so the
                    // renderer matches picture entries by position. The loop variable is captured
                    // per iteration, so each Remove button removes its own picture.
                    builder.OpenElement(27, "div");
                    builder.AddAttribute(28, "class", "col-12 col-lg-3 col-md-4");
                    builder.OpenComponent<MudButton>(29);
                    builder.AddAttribute(30, "Class", "mb-2");
                    builder.AddAttribute(31, "Color", Color.Secondary);
                    builder.AddAttribute(32, "Variant", Variant.Outlined);
                    builder.AddAttribute(33, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemovePicture(uploadedResult)));
                    builder.AddAttribute(34, "ChildContent", new RenderFragment(builder2 => builder2.AddContent(35, "Remove")));
                    builder.CloseComponent();
                    builder.AddMarkupContent(36, "<br>");
                    builder.OpenElement(37, "img");
                    builder.AddAttribute(38, "src", uploadedResult.ImageUrl);
                    builder.AddAttribute(39, "style", "height:200px;");
                    builder.AddAttribute(40, "class", "w-100");
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Draws the Item Specifics tab: a name box, a five-line value box that takes one value per
        /// line, and Done, which calls OnItemSpecificDone.
        /// </summary>
        private void RenderItemSpecifics(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudItem>(0);
            builder.AddAttribute(1, "xs", 12);
            builder.AddAttribute(2, "md", 4);
            builder.AddAttribute(3, "ChildContent", new RenderFragment(builder2 =>
            {
                builder2.OpenComponent<MudTextField<string>>(4);
                builder2.AddAttribute(5, "Label", "Item specific name");
                builder2.AddAttribute(6, "Variant", Variant.Outlined);
                builder2.AddAttribute(7, "Value", itemSpecificName);
                builder2.AddAttribute(8, "ValueChanged", EventCallback.Factory.Create<string>(this, value => itemSpecificName = value));
                builder2.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudItem>(9);
            builder.AddAttribute(10, "xs", 12);
            builder.AddAttribute(11, "md", 4);
            builder.AddAttribute(12, "ChildContent", new RenderFragment(builder2 =>
            {
                builder2.OpenComponent<MudTextField<string>>(13);
                builder2.AddAttribute(14, "Label", "New value(s)");
                builder2.AddAttribute(15, "HelperText", "Enter one Value per line. To delete, leave this blank");
                builder2.AddAttribute(16, "Variant", Variant.Outlined);
                builder2.AddAttribute(17, "Lines", 5);
                builder2.AddAttribute(18, "Value", itemSpecificValue);
                builder2.AddAttribute(19, "ValueChanged", EventCallback.Factory.Create<string>(this, value => itemSpecificValue = value));
                builder2.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudItem>(20);
            builder.AddAttribute(21, "xs", 12);
            builder.AddAttribute(22, "md", 2);
            builder.AddAttribute(23, "Style", "margin-top:auto;margin-bottom:auto");
            builder.AddAttribute(24, "ChildContent", new RenderFragment(builder2 =>
            {
                builder2.OpenComponent<MudButton>(25);
                builder2.AddAttribute(26, "Color", Color.Primary);
                builder2.AddAttribute(27, "Variant", Variant.Filled);
                builder2.AddAttribute(28, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnItemSpecificDone));
                builder2.AddAttribute(29, "ChildContent", new RenderFragment(builder3 => builder3.AddContent(30, "Done")));
                builder2.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Lists the queued field changes with a delete button on each row. OpenRegion gives the
        /// table its own sequence numbering, so its numbers, starting at 0, do not clash with those
        /// in BuildRenderTree.
        /// </summary>
        private void RenderBulkEditFieldsTable(RenderTreeBuilder builder)
        {
            builder.OpenRegion(100);
            builder.OpenComponent<MudTable<BulkEditField>>(0);
            builder.AddAttribute(1, "Items", bulkEditFields);
            builder.AddAttribute(2, "Hover", true);
            builder.AddAttribute(3, "Breakpoint", Breakpoint.SmAndDown);
            builder.AddAttribute(4, "Dense", true);
            builder.AddAttribute(5, "Striped", true);
            builder.AddAttribute(6, "Bordered", true);
            builder.AddAttribute(7, "HeaderContent", new RenderFragment(builder2 =>
            {
                builder2.OpenComponent<MudTh>(8);
                builder2.AddAttribute(9, "ChildContent", new RenderFragment(builder3 => builder3.AddContent(10, "Selected Field")));
                builder2.CloseComponent();
                builder2.OpenComponent<MudTh>(11);
                builder2.AddAttribute(12, "ChildContent", new RenderFragment(builder3 => builder3.AddContent(13, "Change Mode")));
                builder2.CloseComponent();
                builder2.OpenComponent<MudTh>(14);
                builder2.AddAttribute(15, "ChildContent", new RenderFragment(builder3 => builder3.AddContent(16, "New Value")));
                builder2.CloseComponent();
                builder2.OpenComponent<MudTh>(17);
                builder2.CloseComponent();
            }));
            builder.AddAttribute(18, "RowTemplate", new RenderFragment<BulkEditField>(context => builder2 =>
            {
                builder2.OpenComponent<MudTd>(19);
                builder2.AddAttribute(20, "ChildContent", new RenderFragment(builder3 => builder3.AddContent(21, GetTitleOfSelectedColumnProperty(context.PropertyName))));
                builder2.CloseComponent();
                builder2.OpenComponent<MudTd>(22);
                builder2.AddAttribute(23, "ChildContent", new RenderFragment(builder3 =>
                {
                    // The Change Mode column shows a price mode first, then a quantity mode.
                    // Search options show the search text and the match-case flag, for example
                    // SearchContaining - 'red' [Match case - False]. Anything else prints
                    // ChangeOption alone.
                    if (context.PriceChangeMode.HasValue)
                    {
                        builder3.AddContent(24, context.PriceChangeMode);
                    }
                    else if (context.QuantityChangeMode.HasValue)
                    {
                        builder3.AddContent(25, context.QuantityChangeMode);
                    }
                    else if (context.ChangeOption == TextFieldChangeOption.SearchContaining
                        || context.ChangeOption == TextFieldChangeOption.SearchEndingWith
                        || context.ChangeOption == TextFieldChangeOption.SearchStartingWith)
                    {
                        builder3.AddContent(26, $"{context.ChangeOption} - '{context.TextToSearch}' [Match case - {context.MatchCase}]");
                    }
                    else
                    {
                        builder3.AddContent(27, $"{context.ChangeOption}");
                    }
                }));
                builder2.CloseComponent();
                builder2.OpenComponent<MudTd>(28);
                builder2.AddAttribute(29, "ChildContent", new RenderFragment(builder3 =>
                {
                    // New Value falls back to the replacement text when NewValue is blank. With a
                    // replacement mode it reads Replace, the mode name, then with 'blue';
                    // otherwise it shows just the replacement text, or nothing.
                    if (string.IsNullOrWhiteSpace(context.NewValue))
                    {
                        if (context.ReplacementMode.HasValue)
                        {
                            builder3.AddContent(30, $"Replace {context.ReplacementMode} with '{context.TextToReplace}'");
                        }
                        else
                        {
                            builder3.AddContent(31, context.TextToReplace ?? "");
                        }
                    }
                    else
                    {
                        builder3.AddContent(32, context.NewValue);
                    }
                }));
                builder2.CloseComponent();
                builder2.OpenComponent<MudTd>(33);
                builder2.AddAttribute(34, "ChildContent", new RenderFragment(builder3 =>
                {
                    builder3.OpenComponent<MudIconButton>(35);
                    builder3.AddAttribute(36, "Color", Color.Inherit);
                    builder3.AddAttribute(37, "Icon", Icons.Material.Filled.Delete);
                    builder3.AddAttribute(38, "aria-label", "delete");
                    // Delete goes through OnRemoveField, which also returns the property to its
                    // tab's pick list.
                    builder3.AddAttribute(39, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnRemoveField(context)));
                    builder3.CloseComponent();
                }));
                builder2.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Lists the queued item specifics, with values joined by commas; an empty value list, the
        /// delete case, shows an empty cell. Region 200 keeps this table's numbering apart from the
        /// field table's region 100 and the outer builder.
        /// </summary>
        private void RenderItemSpecificsTable(RenderTreeBuilder builder)
        {
            builder.OpenRegion(200);
            builder.OpenComponent<MudTable<ItemSpecific>>(0);
            builder.AddAttribute(1, "Items", bulkEditItemSpecifics);
            builder.AddAttribute(2, "Hover", true);
            builder.AddAttribute(3, "Breakpoint", Breakpoint.SmAndDown);
            builder.AddAttribute(4, "Dense", true);
            builder.AddAttribute(5, "Striped", true);
            builder.AddAttribute(6, "Bordered", true);
            builder.AddAttribute(7, "HeaderContent", new RenderFragment(builder2 =>
            {
                builder2.OpenComponent<MudTh>(8);
                builder2.AddAttribute(9, "ChildContent", new RenderFragment(builder3 => builder3.AddContent(10, "Item specific name")));
                builder2.CloseComponent();
                builder2.OpenComponent<MudTh>(11);
                builder2.AddAttribute(12, "ChildContent", new RenderFragment(builder3 => builder3.AddContent(13, "Item specific value(s)")));
                builder2.CloseComponent();
                builder2.OpenComponent<MudTh>(14);
                builder2.CloseComponent();
            }));
            builder.AddAttribute(15, "RowTemplate", new RenderFragment<ItemSpecific>(context => builder2 =>
            {
                builder2.OpenComponent<MudTd>(16);
                builder2.AddAttribute(17, "ChildContent", new RenderFragment(builder3 => builder3.AddContent(18, context.Name)));
                builder2.CloseComponent();
                builder2.OpenComponent<MudTd>(19);
                builder2.AddAttribute(20, "ChildContent", new RenderFragment(builder3 => builder3.AddContent(21, context.SelectedValues != null ? string.Join(",", context.SelectedValues) : null)));
                builder2.CloseComponent();
                builder2.OpenComponent<MudTd>(22);
                builder2.AddAttribute(23, "ChildContent", new RenderFragment(builder3 =>
                {
                    builder3.OpenComponent<MudIconButton>(24);
                    builder3.AddAttribute(25, "Color", Color.Inherit);
                    builder3.AddAttribute(26, "Icon", Icons.Material.Filled.Delete);
                    builder3.AddAttribute(27, "aria-label", "delete");
                    // Removes the row's own ItemSpecific object by reference. Two entries with the
                    // same name are still told apart.
                    builder3.AddAttribute(28, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnRemoveItemSpecific(context)));
                    builder3.CloseComponent();
                }));
                builder2.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }
    }
}
