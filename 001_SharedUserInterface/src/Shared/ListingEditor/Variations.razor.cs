/*
 * Lets the user pick item specific names and values for listing variations, builds every
 * combination of the picked values as rows on the cascading SinglePageEditor, and attaches
 * pictures per variation value. Choosing a name sets LastChanged, and the value handlers then edit
 * that item's SelectedValues. Generating multiplies the qualifying value lists into "||"-joined
 * strings, and DisplayResult turns them into Combination rows, keeping rows whose name/value pairs
 * already exist. ItemSpecificModels, Combinations and Listing all live on SinglePageEditor, so
 * every handler reads and writes the editor's state rather than a copy held here.
 */
using CommunityToolkit.Mvvm.Messaging;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

using MudBlazor;

using SharedUserInterface.Messages;
using SharedUserInterface.Models;

using System.Xml.Serialization;

using DordaNix.Library;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Types;

namespace SharedUserInterface.Shared.ListingEditor
{
    public partial class Variations : BasePage
    {
        /// <summary>
        /// Text of a new variation name; OnNewNameEntered reads it and clears it after a successful
        /// add.
        /// </summary>
        private string UserEnteredName { get; set; }

        /// <summary>
        /// Owns all shared state used here, and Listing reads through it on every access, so it
        /// must be set before any handler or message callback runs.
        /// </summary>
        [CascadingParameter]
        public SinglePageEditor SinglePageEditor { get; set; }

        private ListingResponse Listing => SinglePageEditor.Listing;

        [Parameter]
        public EventCallback OnSave { get; set; }

        private bool IsInitialized { get; set; }

        /// <summary>
        /// Newline-joined values of LastChanged that are not in its AvailableValues; rebuilt by
        /// OnSelectedNameChanged.
        /// </summary>
        private string allUserEnteredValues { get; set; } = string.Empty;

        /// <summary>
        /// MoveUp and MoveDown use the order of this list to decide which ItemSpecificModels
        /// entries trade places.
        /// </summary>
        private List<Models.ItemSpecific> QualifiedModels = new List<Models.ItemSpecific>();

        private MudTable<Helpers.Combination> table;

        public Variations() : base(false)
        {
            // Registration is weak, so it does not keep the component alive, and messages for
            // other listings are dropped by the ListingId check. StateHasChanged goes through
            // InvokeAsync because the sender may be on another context.
            WeakReferenceMessenger.Default.Register<ItemSpecificUsageChangedMessage>(this, async (r, m) =>
            {
                if (m.ListingId == Listing.ListingId)
                {
                    // A message with IsUsedAsItemSpecific false changes nothing and causes no
                    // re-render.
                    if (m.IsUsedAsItemSpecific)
                    {
                        UpdateModelForItemSpecificUsedAsItemSpecific(m.IsName);
                        await InvokeAsync(StateHasChanged).ConfigureAwait(false);
                    }
                }
            });

            WeakReferenceMessenger.Default.Register<PrimaryCategoryDetailsChangedMessage>(this, async (r, m) =>
            {
                if (m.ListingId == Listing.ListingId)
                {
                    // A category change needs no model update here, only a re-render from the
                    // current Listing.
                    await InvokeAsync(StateHasChanged).ConfigureAwait(false);
                }
            });
        }

        protected override async Task OnInitializedAsync()
        {
            ConsoleWriteLine("Started Variations->OnInitializedAsync()");
            await base.OnInitializedAsync().ConfigureAwait(false);

            IsInitialized = true;

            ConsoleWriteLine("Completed Variations->OnInitializedAsync()");
        }

        protected override Task OnAfterRenderAsync(bool firstRender)
        {
            if (!firstRender)
            {
                ConsoleWriteLine("Variations->OnAfterRenderAsync()");
            }

            return base.OnAfterRenderAsync(firstRender);
        }

        /// <summary>
        /// Setting this flag removes the item from the variation filter used by
        /// OnGenerateVariationsClicked and GetSelectedNames; an unknown name returns quietly, and
        /// nothing in this class sets the flag back.
        /// </summary>
        public void UpdateModelForItemSpecificUsedAsItemSpecific(string name)
        {
            Models.ItemSpecific itemSpecific = SinglePageEditor.FindItemSpecificByName(name);
            if (itemSpecific is null)
            {
                return;
            }
            itemSpecific.IsUsedByItemSpecifics = true;
        }

        /// <summary>
        /// Example: Color [Red, Blue] then Size [S, M, L] qualify, so combinations becomes Red||S,
        /// Red||M, Red||L, Blue||S, Blue||M, Blue||L. With one qualifying item the list is its
        /// SelectedValues itself, which DisplayResult only reads. With none, an empty list is
        /// passed on and only existing rows may be cleared.
        /// </summary>
        private void OnGenerateVariationsClicked()
        {
            bool isFirst = true;
            List<string> combinations = new List<string>();
            foreach (Models.ItemSpecific itemSpecific in SinglePageEditor.ItemSpecificModels)
            {
                // This filter must select the same names in the same order as GetSelectedNames,
                // because DisplayResult maps each "||" part to selectedNames by position. The two
                // filters are the same, so they must be kept in step.
                if (itemSpecific.IsUsedByVariations && !itemSpecific.IsUsedByItemSpecifics && itemSpecific.IsSelected && itemSpecific.SelectedValues != null && itemSpecific.SelectedValues.Count > 0)
                {
                    if (isFirst)
                    {
                        combinations = itemSpecific.SelectedValues;
                        isFirst = false;
                    }
                    else
                    {
                        combinations = MultiplyLists(combinations, itemSpecific.SelectedValues);
                    }
                }
            }
            DisplayResult(combinations);
        }

        private void DisplayResult(List<string> result)
        {
            // When the set of names differs from the one in the existing rows, all rows are
            // discarded and rebuilt; otherwise existing rows keep their ids and only new pairs are
            // appended.
            bool nameHasChanged = HasVariationNamesChanged();
            if (nameHasChanged)
            {
                SinglePageEditor.Combinations = new List<Helpers.Combination>();
            }

            long id;

            if (SinglePageEditor.Combinations.Count > 0)
            {
                // Ids continue above the current maximum, so gaps left by deletions are not
                // reused: with ids 1, 2 and 5 the next is 6.
                id = SinglePageEditor.Combinations.Max(x => x.Id) + 1;
            }
            else
            {
                id = 1;
            }

            var keys = new HashSet<string>();

            foreach (var combination in SinglePageEditor.Combinations)
            {
                string key = GenerateCombinationKey(combination);
                keys.Add(key);
            }

            var selectedNames = GetSelectedNames();

            foreach (var combinationResult in result)
            {
                // Parts map to selectedNames by position, so each value must be non-empty and free
                // of "||" for the part count to equal the name count.
                var combinationResultParts = combinationResult.Split("||", StringSplitOptions.RemoveEmptyEntries);
                bool existing = false;
                if (!nameHasChanged)
                {
                    // With names [Size, Color] and parts [S, Red] the key is
                    // "Color||Red;Size||S;", the same string the row overload builds from an
                    // existing row.
                    var combinationKey = GenerateCombinationKey(selectedNames, combinationResultParts);
                    existing = keys.Contains(combinationKey);
                }

                if (!existing)
                {
                    var combination = new Helpers.Combination()
                    {
                        Id = id++
                    };

                    int index = -1;
                    foreach (var part in combinationResultParts)
                    {
                        index++;
                        combination.ValueByName.Add(selectedNames[index], part);
                    }

                    SinglePageEditor.Combinations.Add(combination);

                    ConsoleWriteLine("Row: " + combinationResult);
                }
            }

            // The editor is told after the rows change so it can bring its models in line with
            // them.
            SinglePageEditor.UpdateModelsFromCombinations();
        }

        /// <summary>
        /// Names are sorted ordinally so both overloads give the same key for the same pairs
        /// whatever their order; values needs at least as many entries as names.
        /// </summary>
        private static string GenerateCombinationKey(string[] names, string[] values)
        {
            var key = string.Empty;

            foreach (int i in Enumerable.Range(0, names.Length).OrderBy(j => names[j], StringComparer.Ordinal))
            {
                string name = names[i];
                string value = values[i];
                key += name + "||" + value + ";";
            }

            return key;
        }

        /// <summary>
        /// Builds the same "name||value;" key from a stored row, in ordinal name order.
        /// </summary>
        private static string GenerateCombinationKey(Helpers.Combination combination)
        {
            var key = string.Empty;

            foreach (var nv in combination.ValueByName.OrderBy(x => x.Key, StringComparer.Ordinal))
            {
                key += nv.Key + "||" + combination.ValueByName[nv.Key] + ";";
            }

            return key;
        }

        /// <summary>
        /// Compares names only as a set: a differing count or a selected name absent from all rows
        /// means changed. Reordering names does not count, so MoveUp and MoveDown keep existing
        /// rows. No rows with no selected names gives false.
        /// </summary>
        private bool HasVariationNamesChanged()
        {
            bool hasNameChanged = false;
            var selectedNames = GetSelectedNames();

            var existingNameSet = new HashSet<string>();

            foreach (var combination in SinglePageEditor.Combinations)
            {
                foreach (var key in combination.ValueByName.Keys)
                {
                    if (!existingNameSet.Contains(key))
                    {
                        existingNameSet.Add(key);
                    }
                }
            }

            if (existingNameSet.Count != selectedNames.Length)
            {
                return true;
            }

            foreach (var selectedName in selectedNames)
            {
                if (!existingNameSet.Contains(selectedName))
                {
                    hasNameChanged = true;
                    break;
                }
            }

            return hasNameChanged;
        }

        /// <summary>
        /// Order follows ItemSpecificModels, so it decides which name each "||" part is stored
        /// under.
        /// </summary>
        public string[] GetSelectedNames()
        {
            List<string> names = new List<string>();

            foreach (var itemSpecific in SinglePageEditor.ItemSpecificModels)
            {
                if (itemSpecific.IsUsedByVariations && !itemSpecific.IsUsedByItemSpecifics && itemSpecific.IsSelected && itemSpecific.SelectedValues != null && itemSpecific.SelectedValues.Count > 0)
                {
                    names.Add(itemSpecific.Name);
                }
            }

            return names.ToArray();
        }

        /// <summary>
        /// Outer loop on l1, so ["Red","Blue"] × ["S","M"] gives Red||S, Red||M, Blue||S, Blue||M;
        /// the count is l1.Count × l2.Count, and either list empty gives an empty result.
        /// </summary>
        private static List<string> MultiplyLists(List<string> l1, List<string> l2)
        {
            var l = new List<string>();

            foreach (string value1 in l1)
            {
                foreach (string value2 in l2)
                {
                    l.Add(value1 + "||" + value2);
                }
            }

            return l;
        }

        private void OnDeleteCombination(Helpers.Combination removedCombination)
        {
            // A new list is assigned so the editor receives a fresh instance; a row that is not
            // present leaves the contents unchanged.
            var newcombinations = new List<Helpers.Combination>(SinglePageEditor.Combinations);
            newcombinations.Remove(removedCombination);

            SinglePageEditor.Combinations = new List<Helpers.Combination>(newcombinations);

            SinglePageEditor.UpdateModelsFromCombinations();
        }

        private async Task OnSaveAsync(MouseEventArgs args)
        {
            // Without a parent handler nothing happens, and ToShowSaveButton hides the button in
            // that case.
            if (OnSave.HasDelegate)
            {
                await InvokeAsync(async () =>
                {
                    await OnSave.InvokeAsync().ConfigureAwait(false);
                }).ConfigureAwait(false);
            }
        }

        private bool ToShowSaveButton()
        {
            return OnSave.HasDelegate;
        }

        /// <summary>
        /// At most one picture is removed, the first whose uploaded, local or medium path equals
        /// url; it is removed after the loop so the list is not changed while enumerated.
        /// </summary>
        private static void RemovePicture(string url, List<Picture> pictureResponse)
        {
            Picture pleaseRemove = null;

            foreach (Picture picture in pictureResponse)
            {
                if (picture.UploadedPath == url || picture.UploadedPathLocal == url || picture.MediumPath == url)
                {
                    pleaseRemove = picture;
                    break;
                }
            }

            if (pleaseRemove != null)
            {
                pictureResponse.Remove(pleaseRemove);
            }
        }

        private void OnPicturesUploaded(List<UploadImageResult> uploadedImageResults, Helpers.Combination combination)
        {
            if (Listing.VariationPictures == null)
            {
                Listing.VariationPictures = new List<ListingVariationPicture>();
            }

            // Pictures are grouped by the row's value for the picture variation name: with Color
            // as that name, rows Red/S and Red/M share one group. OpenUploadPicturesDialog checks
            // the key exists before this lookup.
            string variationSpecificValue = combination.ValueByName[Listing.PictureVariationSpecificName];

            ListingVariationPicture variationPictureResponse = Listing.VariationPictures.Where(p => p.VariationSpecificValue == variationSpecificValue).FirstOrDefault();
            if (variationPictureResponse == null)
            {
                variationPictureResponse = new ListingVariationPicture() { VariationSpecificValue = variationSpecificValue };
                Listing.VariationPictures.Add(variationPictureResponse);
            }

            int index = 0;

            foreach (UploadImageResult uploadImageResult in uploadedImageResults)
            {
                // Sno counts from 1 within this upload only, and pictures are appended to any
                // already in the group.
                index++;
                var picture = new Picture() { Sno = index, UploadedPathLocal = uploadImageResult.ImageUrl, MediumPath = uploadImageResult.MediumUrl, ThumbnailPath = uploadImageResult.ThumbnailUrl };
                variationPictureResponse.Pictures.Add(picture);
            }
        }

        private async Task SetPictureVariationNameAsync(string name)
        {
            bool changeName = true;

            // The prompt appears only when a name is set and pictures exist. Any result other than
            // true, including a dismissed dialog, keeps the old name; picking the same name again
            // still clears the pictures.
            if (!string.IsNullOrWhiteSpace(Listing.PictureVariationSpecificName) && Listing.VariationPictures != null && Listing.VariationPictures.Count > 0)
            {
                var result = await ShowDialogMessageBox(
                    "Warning!",
                    "Changing Picture Variation Name will remove all existing Variation specific pictures. Are you sure you want to change the name?",
                    yesText: "OK",
                    cancelText: "Cancel");

                if (result != true)
                {
                    changeName = false;
                }
            }

            if (changeName)
            {
                Listing.PictureVariationSpecificName = name;
                // Existing pictures are keyed by values of the old name, so they are cleared along
                // with the change.
                Listing.VariationPictures?.Clear();
            }
        }

        /// <summary>
        /// Swaps the item with the one above it in QualifiedModels at their positions in
        /// ItemSpecificModels, leaving entries between them in place. The name must be present and
        /// not first, or First or the index - 1 access throws. The new order sets the name order
        /// for rows added later.
        /// </summary>
        private void MoveUp(string name)
        {
            int index = QualifiedModels.IndexOf(QualifiedModels.Where(m => m.Name == name).First());
            Models.ItemSpecific currentQualifiedModel = QualifiedModels[index];
            Models.ItemSpecific aboveQualifiedModel = QualifiedModels[index - 1];

            int index2 = SinglePageEditor.ItemSpecificModels.IndexOf(currentQualifiedModel);
            int index3 = SinglePageEditor.ItemSpecificModels.IndexOf(aboveQualifiedModel);

            SinglePageEditor.ItemSpecificModels[index2] = aboveQualifiedModel;
            SinglePageEditor.ItemSpecificModels[index3] = currentQualifiedModel;
        }

        /// <summary>
        /// Mirror of MoveUp; the item must not be last in QualifiedModels.
        /// </summary>
        private void MoveDown(string name)
        {
            int index = QualifiedModels.IndexOf(QualifiedModels.Where(m => m.Name == name).First());
            Models.ItemSpecific currentQualifiedModel = QualifiedModels[index];
            Models.ItemSpecific belowQualifiedModel = QualifiedModels[index + 1];

            int index2 = SinglePageEditor.ItemSpecificModels.IndexOf(currentQualifiedModel);
            int index3 = SinglePageEditor.ItemSpecificModels.IndexOf(belowQualifiedModel);


            SinglePageEditor.ItemSpecificModels[index2] = belowQualifiedModel;
            SinglePageEditor.ItemSpecificModels[index3] = currentQualifiedModel;
        }

        /// <summary>
        /// Item whose values OnValuesChanged and OnUserEnteredValuesChanged edit; both read it
        /// without a null check, so a name must be selected first.
        /// </summary>
        private Models.ItemSpecific LastChanged;

        /// <summary>
        /// Example: Available [Red, Blue] and Selected [Red, Teal] give allUserEnteredValues
        /// "Teal". A null selection clears LastChanged and the text.
        /// </summary>
        private void OnSelectedNameChanged(Models.ItemSpecific selected)
        {
            var ueValues = new List<string>();

            if (selected != null)
            {
                selected.IsSelected = true;
                foreach (var selectedValue in selected.SelectedValues)
                {
                    if (!selected.AvailableValues.Contains(selectedValue))
                    {
                        ueValues.Add(selectedValue);
                    }
                }
            }

            LastChanged = selected;

            allUserEnteredValues = string.Join(Environment.NewLine, ueValues);
        }

        /// <summary>
        /// Handle user entered new name
        /// </summary>
        private async Task OnNewNameEntered()
        {
            if (string.IsNullOrWhiteSpace(UserEnteredName))
            {
                return;
            }

            // An existing name is neither added again nor selected.
            var i = SinglePageEditor.FindItemSpecificByName(UserEnteredName);
            if (i != null)
            {
                return;
            }

            i = new Models.ItemSpecific()
            {
                Name = UserEnteredName,
                IsUserCreated = true,
                IsVariationName = true
            };

            // The new item is appended to the end of ItemSpecificModels and becomes LastChanged.
            SinglePageEditor.ItemSpecificModels.Add(i);
            OnSelectedNameChanged(i);

            UserEnteredName = string.Empty;
            await InvokeAsync(StateHasChanged).ConfigureAwait(false);
        }

        private async Task OnValuesChanged(IEnumerable<string> valuesChanged)
        {
            // The picker can only remove values that are in AvailableValues, so user-entered
            // values survive. Removals are collected first so the indexed loop does not skip
            // items. Example: Available [Red, Blue, Green], Selected [Red, Teal], picker [Blue]
            // gives [Teal, Blue].
            var userSelectedValues = new HashSet<string>(valuesChanged);
            var removeSet = new HashSet<string>();

            for (int index = 0; index < LastChanged.SelectedValues.Count; index++)
            {
                string value = LastChanged.SelectedValues[index];
                if (LastChanged.AvailableValues.Contains(value))
                {
                    if (!userSelectedValues.Contains(value))
                    {
                        removeSet.Add(value);
                    }
                }
            }

            foreach (string removed in removeSet)
            {
                LastChanged.SelectedValues.Remove(removed);
            }

            foreach (var userSelectedValue in userSelectedValues)
            {
                if (!LastChanged.SelectedValues.Contains(userSelectedValue))
                {
                    LastChanged.SelectedValues.Add(userSelectedValue);
                }
            }

            // The item takes part in variations only while it has at least one value.
            LastChanged.IsUsedByVariations = LastChanged.SelectedValues.Count > 0;

            await InvokeAsync(StateHasChanged).ConfigureAwait(false);
        }

        private async Task OnUserEnteredValuesChanged(string valuePerLine)
        {
            // Only adds values: deleting a line from the text does not remove that value from
            // SelectedValues.
            var ueValues = valuePerLine.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
            foreach (var v in ueValues)
            {
                if (!LastChanged.SelectedValues.Contains(v))
                {
                    LastChanged.SelectedValues.Add(v);
                }
            }

            LastChanged.IsUsedByVariations = LastChanged.SelectedValues.Count > 0;

            await InvokeAsync(StateHasChanged).ConfigureAwait(false);
        }

        /// <summary>
        /// Selection shown by the picker; user-entered values are left out, which is why
        /// OnValuesChanged never removes them.
        /// </summary>
        private HashSet<string> GetSelectedValues(Models.ItemSpecific itemSpecific)
        {
            var selected = new HashSet<string>();

            foreach (var v in itemSpecific.SelectedValues)
            {
                if (itemSpecific.AvailableValues.Contains(v))
                {
                    selected.Add(v);
                }
            }

            return selected;
        }

        private async Task OpenUploadPicturesDialog(Helpers.Combination combination)
        {
            // The row must carry a value for the picture variation name, which OnPicturesUploaded
            // uses as its lookup key.
            if (string.IsNullOrWhiteSpace(Listing.PictureVariationSpecificName) || !combination.ValueByName.ContainsKey(Listing.PictureVariationSpecificName))
            {
                DisplayError("You must first set Picture Variation Name");
                return;
            }

            var dialog = await ShowDialogAndGetResult<UploadPictures>();
            // A dialog closed without data changes nothing; otherwise the uploaded results are
            // passed on in the dictionary's enumeration order.
            if (dialog.Data is not null)
            {
                var uploadedIds = (Dictionary<string, UploadImageResult>)dialog.Data;
                var values = uploadedIds.Values;

                var imageResult = new List<UploadImageResult>(values.Count);
                imageResult.AddRange(values);

                OnPicturesUploaded(imageResult, combination);

                await InvokeAsync(StateHasChanged).ConfigureAwait(false);
            }
        }
    }
}
