/*
 * Shows a dialog that collects a feedback comment, consisting of a type chosen from
 * FeedbackTypeEnum and free text, and returns it to the caller as a LeaveFeedbackRequest.
 * OnInitializedAsync defaults the type to Positive and then sets a flag, and BuildRenderTree draws
 * nothing until that flag is true. The select and text field write straight into the single
 * LeaveFeedbackRequest instance. OnSave validates both fields and closes the dialog with that same
 * object, while OnCancel closes it with a cancelled result.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using DordaNix.Library.Api.Requests;

namespace SharedUserInterface.Shared;

public class GetFeedbackComments : BasePage
{
    [Parameter]
    public string Title { get; set; } = null!;

    /// <summary>
    /// Gates rendering so the dialog is only drawn after the default comment type has been set.
    /// </summary>
    bool isInitialized;

    public GetFeedbackComments() : base(true)
    {
    }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();

        // The interpolated string is the enum name, which is the same text the select items use
        // through ToString, so the default matches the Positive option.
        LeaveFeedbackRequest.CommentType = $"{FeedbackTypeEnum.Positive}";

        isInitialized = true;
    }

    /// <summary>
    /// The sequence numbers must stay stable per source position, as Blazor diffs frames by them.
    /// Before initialisation finishes, this method emits no frames at all.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        if (isInitialized == true)
        {
            __builder.OpenComponent<MudBlazor.MudDialog>(0);
            __builder.AddAttribute(1, "DialogContent", (RenderFragment)(content =>
            {
                content.OpenComponent<MudGrid>(2);
                content.AddAttribute(3, "ChildContent", (RenderFragment)(grid =>
                {
                    grid.OpenComponent<MudItem>(4);
                    grid.AddAttribute(5, "xs", 12);
                    grid.AddAttribute(6, "ChildContent", (RenderFragment)(item =>
                    {
                        item.AddContent(7, "Title: ");
                        // The Title parameter is shown as plain text after the label and is not
                        // stored in the request.
                        item.AddContent(8, Title);
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudItem>(9);
                    grid.AddAttribute(10, "xs", 12);
                    grid.AddAttribute(11, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudSelect<string>>(12);
                        item.AddAttribute(13, "Label", "Type");
                        item.AddAttribute(14, "Variant", Variant.Outlined);
                        // Strict only lets the select display values that belong to its item list.
                        item.AddAttribute(15, "Strict", true);
                        item.AddAttribute(16, "Dense", true);
                        item.AddAttribute(17, "Margin", Margin.Dense);
                        item.AddAttribute(18, "Value", LeaveFeedbackRequest.CommentType);
                        // The type is kept as the enum's name string rather than the enum value,
                        // so any option added here must also use ToString to stay comparable.
                        item.AddAttribute(19, "ValueChanged", EventCallback.Factory.Create<string>(this, value => LeaveFeedbackRequest.CommentType = value));
                        item.AddAttribute(20, "ChildContent", (RenderFragment)(select =>
                        {
                            select.OpenComponent<MudSelectItem<string>>(21);
                            select.AddAttribute(22, "Value", FeedbackTypeEnum.Positive.ToString());
                            select.CloseComponent();

                            select.OpenComponent<MudSelectItem<string>>(23);
                            select.AddAttribute(24, "Value", FeedbackTypeEnum.Negative.ToString());
                            select.CloseComponent();

                            select.OpenComponent<MudSelectItem<string>>(25);
                            select.AddAttribute(26, "Value", FeedbackTypeEnum.Neutral.ToString());
                            select.CloseComponent();
                        }));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudItem>(27);
                    grid.AddAttribute(28, "xs", 12);
                    grid.AddAttribute(29, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudTextField<string>>(30);
                        item.AddAttribute(31, "Label", "Comment");
                        item.AddAttribute(32, "Margin", Margin.Dense);
                        item.AddAttribute(33, "Value", LeaveFeedbackRequest.CommentText);
                        item.AddAttribute(34, "ValueChanged", EventCallback.Factory.Create<string>(this, value => LeaveFeedbackRequest.CommentText = value));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();
                }));
                content.CloseComponent();
            }));
            __builder.AddAttribute(35, "DialogActions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<MudButton>(36);
                actions.AddAttribute(37, "Color", Color.Primary);
                actions.AddAttribute(38, "Variant", Variant.Filled);
                actions.AddAttribute(39, "StartIcon", Icons.Material.Filled.Send);
                actions.AddAttribute(40, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSave));
                actions.AddAttribute(41, "ChildContent", (RenderFragment)(text => text.AddContent(42, "Send")));
                actions.CloseComponent();

                actions.OpenComponent<MudButton>(43);
                actions.AddAttribute(44, "Color", Color.Secondary);
                actions.AddAttribute(45, "Variant", Variant.Outlined);
                actions.AddAttribute(46, "StartIcon", Icons.Material.Filled.Cancel);
                actions.AddAttribute(47, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancel));
                actions.AddAttribute(48, "ChildContent", (RenderFragment)(text => text.AddContent(49, "Cancel")));
                actions.CloseComponent();
            }));
            __builder.CloseComponent();
        }
    }

    /// <summary>
    /// Nullable here, with the null-forgiving operator at each use, because it is supplied by
    /// MudBlazor only when the component is shown as a dialog.
    /// </summary>
    [CascadingParameter] 
    private MudDialogInstance? MudDialog { get; set; }

    /// <summary>
    /// This one instance is both the binding target for the form and the object handed back through
    /// DialogResult, so the caller receives the edited fields directly.
    /// </summary>
    private LeaveFeedbackRequest LeaveFeedbackRequest { get; set; } = new LeaveFeedbackRequest();

    private void OnCancel()
    {
        MudDialog!.Cancel();
    }

    /// <summary>
    /// The checks run in order and stop at the first failure, leaving the dialog open. A
    /// whitespace-only comment counts as missing, so "   " is rejected just like an empty one.
    /// </summary>
    private void OnSave()
    {
        if (string.IsNullOrWhiteSpace(LeaveFeedbackRequest.CommentType) == true)
        {
            DisplayError("Please select comment type");
            return;
        }
        if (string.IsNullOrWhiteSpace (LeaveFeedbackRequest.CommentText) == true)
        {
            DisplayError("Comment must be entered");
            return;
        }
        MudDialog!.Close(DialogResult.Ok(LeaveFeedbackRequest));
    }
}
