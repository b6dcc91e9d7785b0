/*
 * Shows the member messages for one item inside a dialog and lets the user reply to a selected
 * message. On initialization it fetches the messages for the item id through the API helper and
 * converts the result into a list. The page is marked initialized even when the call fails or
 * throws. Replying opens a dialog seeded with the selected message's body, then sends the typed
 * text with that row and the runtime environment.
 */
using System.Reflection;

using Microsoft.AspNetCore.Components;

using MudBlazor;

using SharedUserInterface.Helpers;
using SharedUserInterface.Shared;

using DordaNix.Library.Api.Requests;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;


namespace SharedUserInterface.Pages;

[Route("/ListMemberMessages")]
public partial class ListMemberMessages : BasePage
{
    /// <summary>
    /// Columns in display order, built once in the constructor; each maps a MemberMessage property
    /// name to a header, and only the creation date is tagged as a date.
    /// </summary>
    private List<ColumnProperty> ColumnProperties;
    private readonly PropertyInfo[] props = typeof(MemberMessage).GetProperties();
    /// <summary>
    /// Set in the finally block, so it becomes true after success, an error response or an
    /// exception; in the last two cases Messages stays null.
    /// </summary>
    private bool isInitialized;
    /// <summary>
    /// Bound to the rendered table; its SelectedItem decides which message is answered.
    /// </summary>
    private MudTable<MemberMessage> table;

    [CascadingParameter]
    private MudDialogInstance MudDialog { get; set; }

    [Parameter]
    public string eBayItemId { get; set; }

    [Parameter]
    public string ItemTitle { get; set; }

    public List<MemberMessage> Messages { get; set; }

    private MemberMessage SelectedMessage { get; set; }

    /// <summary>
    /// Because the columns are built here, they are ready before the first render.
    /// </summary>
    public ListMemberMessages() : base(true)
    { 
        BuildColumnProperties();
    }

    private void BuildColumnProperties()
    { 
        ColumnProperties = [
            new ColumnProperty { DocumentType = DocumentTypeEnum.MemberMessage, PropertyName = "CreationDate", ColumnTitle = "Date", DataType = DataTypeEnum.Date },
            new ColumnProperty { DocumentType = DocumentTypeEnum.MemberMessage, PropertyName = "Subject", ColumnTitle = "Subject" },
            new ColumnProperty { DocumentType = DocumentTypeEnum.MemberMessage, PropertyName = "Body", ColumnTitle = "Message" },
            new ColumnProperty { DocumentType = DocumentTypeEnum.MemberMessage, PropertyName = "SenderUserId", ColumnTitle = "Sender's eBayId" },
            new ColumnProperty { DocumentType = DocumentTypeEnum.MemberMessage, PropertyName = "SenderEmail", ColumnTitle = "Sender's email" },
            new ColumnProperty { DocumentType = DocumentTypeEnum.MemberMessage, PropertyName = "MessageId", ColumnTitle = "Message Id" }
        ];
    }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync().ConfigureAwait(false);

        try
        {
            var response = await ApiHelper.GetMemberMessagesForItem(eBayItemId).ConfigureAwait(false);

            if (!ProcessResponse(response))
            {
                // On a failed response the error text is shown and Messages is left unassigned.
                DisplayError(response.GetErrorMessages());
                return;
            }

            Messages = JTokenToDotNetObject.Convert<List<MemberMessage>>(response);
        }
        finally
        { 
            isInitialized = true;
        }
    }

    private async Task HandleToolbarItemClicked(string action)
    { 
        // Only the "Respond" action is handled; any other action string does nothing.
        if (action == "Respond")
        {
            await RespondToMemberMessageForItem().ConfigureAwait(false);
        }
    }

    private async Task RespondToMemberMessageForItem()
    {
        // MultiSelection is false, so the table's SelectedItems is expected to be empty; the
        // selection is therefore checked through SelectedItem, which the response step also
        // reads.
        if (table.SelectedItem == null)
        {
            DisplayError("Please select a message");
            return;
        }

        if (table.SelectedItems.Count > 1)
        {
            DisplayError("Please select only one message");
            return;
        }

        var message = table.SelectedItem;
        var parameters = new DialogParameters
        {
            ["Question"] = message.Body
        };
        // The reply dialog gets the original body as its "Question" parameter and returns the
        // typed reply in its Data.
        var dlg = await ShowDialogAndGetResult<RespondToMemberMessage>("Your response", parameters);

        if (!dlg.Canceled)
        {
            // The cast uses as, so a non-string result becomes null and is passed on.
            var response = dlg.Data as string;

            await ProcessResponseToMemberMessageAsync(response).ConfigureAwait(false);
        }
    }

    private async Task ProcessResponseToMemberMessageAsync(string response)
    {
        DisplayInfo("Processing your response");

        // The message is read again from table.SelectedItem, so whatever is selected at send time
        // is what gets answered.
        var request = new ResponseToMemberMessageRequest
        { 
            RunTimeEnvironment = RunTimeEnvironment.ToString(),
            Message = table.SelectedItem,
            Response = response
        };

        var apiResponse = await ApiHelper.RespondToMemberMessageForItem(request).ConfigureAwait(false);

        if (!ProcessResponse(apiResponse))
        {
            DisplayError(apiResponse.GetErrorMessages());
            return;
        }

        DisplaySuccess("Response successfully processed");
    }

    private void Cancel()
    {
        // Closes the hosting dialog as canceled, using the cascaded dialog instance.
        MudDialog.Cancel();
    }
}
