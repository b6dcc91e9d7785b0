/*
 * Loads the account's automatic feedback rule from the API, lets the user flip two flags and edit
 * a list of comment texts, and sends the edited rule back. OnInitializedAsync calls Show, which
 * fills response and the comments collection. BuildRenderTree reads both, and its input callbacks
 * write straight back into them, so load and save share the same objects with no separate form
 * copy. Both Save controls go through OnSave to SaveRule, which validates, builds a request from
 * the current state and reports the outcome with DisplaySuccess or DisplayError.
 */
using System.Collections.ObjectModel;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.Api.Responses;
using SharedUserInterface.Helpers;
using SharedUserInterface.Shared;

namespace SharedUserInterface.Pages;

[Route("/feedbackAutomationRules")]
public class FeedbackAutomationRules : BasePage
{
    /// <summary>
    /// Holds the loaded rule and stays null until Show succeeds. While it is null the container
    /// renders empty and SaveRule does nothing. The two switches change its flags in place.
    /// </summary>
    private FeedbackAutomationRuleResponse? response;
    [Parameter]
    public EventCallback<bool> OnClose { get; set; }
    /// <summary>
    /// Editable comment texts, one text field per entry. Only Show fills it, and the field
    /// callbacks then edit it by index.
    /// </summary>
    private ObservableCollection<string> comments { get; set; }
    public FeedbackAutomationRules() : base(true)
    { }


    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync().ConfigureAwait(false);
        // Runs after the base initialisation, so the rule is loaded once when the page is first
        // created.
        await Show().ConfigureAwait(false);
    }

    private async Task Show()
    {
        ApiResponse apiResponse = await ApiHelper.GetFeedbackAutomationRules().ConfigureAwait(false);
        // On failure, response and comments keep their previous values, which are null on first
        // load, so the page shows only an empty container plus the error.
        if (ProcessResponse(apiResponse))
        {
            response = JTokenToDotNetObject.Convert<FeedbackAutomationRuleResponse>(apiResponse);
            // A missing list from the API is handled like an empty one.
            if (response.Comments != null)
            {
                comments = new ObservableCollection<string>(response.Comments);
            }
            else
            {
                comments = new ObservableCollection<string>();
            }

            // Pads with blank strings so at least ten fields are shown. For example, three stored
            // comments become those three texts plus seven blanks, while a list that already holds
            // twelve stays at twelve and is never trimmed.
            while (comments.Count < 10)
            {
                comments.Add(string.Empty);
            }
        }
        else
        {
            DisplayError(apiResponse.GetErrorMessages());
        }
    }

    private async Task SaveRule()
    {
        // Blocks saving before a successful load.
        if (response == null || comments == null)
            return;

        // A non-blank comment is required only while automatic feedback is on. With it off, an
        // all-blank list is accepted.
        if (response.LeaveAutomaticFeedback)
        {
            int comCount = 0;
            foreach (string com in comments)
            {
                // Whitespace-only entries count as empty, so a field holding just spaces does not
                // satisfy the check.
                if (!string.IsNullOrWhiteSpace(com))
                    comCount++;
            }

            if (comCount == 0)
            {
                DisplayError("At least one comment must be entered");
                return;
            }
        }

        // The comments are sent as they stand, including the blank padding entries added by Show.
        // The two flags come from response as the switches left them.
        FeedbackAutomationRuleRequest request = new FeedbackAutomationRuleRequest()
        {
            LeaveAutomaticFeedback= response.LeaveAutomaticFeedback,
            AfterReceivingPositiveFeedback = response.AfterReceivingPositiveFeedback,
            Comments = comments.ToArray()
        };
        ApiResponse apiResponse = await ApiHelper.UpdateFeedbackAutomationRules(request).ConfigureAwait(false);
        
        // Success leaves the page state as it is; nothing is reloaded from the server.
        if (ProcessResponse(apiResponse))
        {
            DisplaySuccess("Saved successfully");
        }
        else
        {
            DisplayError(apiResponse.GetErrorMessages());
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudContainer>(0);
        builder.AddAttribute(1, "class", "px-0 px-lg-3 px-md-3 mx-auto bg-f py-6 my-4 px-2 mud-elevation-1");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(containerBuilder =>
        {
            // Everything inside the container depends on the loaded rule, so this fragment renders
            // nothing until response is set.
            if (response == null)
                return;

            containerBuilder.OpenComponent<MudGrid>(3);
            containerBuilder.AddAttribute(4, "Spacing", 1);
            containerBuilder.AddAttribute(5, "ChildContent", (RenderFragment)(gridBuilder =>
            {
                // Each MudItem fills the row on extra-small screens. From md upward the two
                // switches share one row, taking 6 of 12 columns each.
                gridBuilder.OpenComponent<MudItem>(6);
                gridBuilder.AddAttribute(7, "xs", 12);
                gridBuilder.AddAttribute(8, "md", 6);
                gridBuilder.AddAttribute(9, "ChildContent", (RenderFragment)(itemBuilder =>
                {
                    itemBuilder.OpenComponent<MudSwitch<bool>>(10);
                    itemBuilder.AddAttribute(11, "Color", Color.Primary);
                    itemBuilder.AddAttribute(12, "Label", "Leave feedback automatically?");
                    itemBuilder.AddAttribute(13, "Value", response.LeaveAutomaticFeedback);
                    // Writes the switch state straight into response, so SaveRule sees it without
                    // a separate model.
                    itemBuilder.AddAttribute(14, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => response.LeaveAutomaticFeedback = value));
                    itemBuilder.CloseComponent();
                }));
                gridBuilder.CloseComponent();

                gridBuilder.OpenComponent<MudItem>(16);
                gridBuilder.AddAttribute(17, "xs", 12);
                gridBuilder.AddAttribute(18, "md", 6);
                gridBuilder.AddAttribute(19, "ChildContent", (RenderFragment)(itemBuilder =>
                {
                    itemBuilder.OpenComponent<MudSwitch<bool>>(20);
                    itemBuilder.AddAttribute(21, "Color", Color.Primary);
                    itemBuilder.AddAttribute(22, "Label", "After receiving positive feedback?");
                    itemBuilder.AddAttribute(23, "Value", response.AfterReceivingPositiveFeedback);
                    itemBuilder.AddAttribute(24, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => response.AfterReceivingPositiveFeedback = value));
                    itemBuilder.CloseComponent();
                }));
                gridBuilder.CloseComponent();

                gridBuilder.OpenComponent<MudItem>(26);
                gridBuilder.AddAttribute(27, "xs", 12);
                gridBuilder.AddAttribute(28, "ChildContent", (RenderFragment)(itemBuilder =>
                {
                    itemBuilder.OpenElement(29, "div");
                    itemBuilder.AddAttribute(30, "class", "mb-2 d-flex justify-content-between align-items-center px-2");
                    itemBuilder.OpenComponent<MudText>(31);
                    itemBuilder.AddAttribute(32, "Typo", Typo.h5);
                    itemBuilder.AddAttribute(33, "GutterBottom", false);
                    itemBuilder.AddAttribute(34, "Color", Color.Secondary);
                    itemBuilder.AddAttribute(35, "ChildContent", (RenderFragment)(textBuilder =>
                    {
                        textBuilder.AddContent(36, "Use feedback comment from the list below:");
                    }));
                    itemBuilder.CloseComponent();
                    itemBuilder.OpenElement(38, "div");
                    itemBuilder.AddAttribute(39, "class", "d-flex justify-content-between align-items-center");
                    itemBuilder.OpenComponent<MudIconButton>(40);
                    itemBuilder.AddAttribute(41, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17 3H5c-1.11 0-2 .9-2 2v14c0 1.1.89 2 2 2h14c1.1 0 2-.9 2-2V7l-4-4zm-5 16c-1.66 0-3-1.34-3-3s1.34-3 3-3 3 1.34 3 3-1.34 3-3 3zm3-10H5V5h10v4z\"/>");
                    itemBuilder.AddAttribute(42, "Color", Color.Primary);
                    itemBuilder.AddAttribute(43, "Title", "Save");
                    // This heading icon button and the filled button below both call OnSave, so
                    // either one saves the same state.
                    itemBuilder.AddAttribute(44, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSave));
                    itemBuilder.CloseComponent();
                    itemBuilder.CloseElement();
                    itemBuilder.CloseElement();
                }));
                gridBuilder.CloseComponent();

                // The sequence numbers inside this loop repeat on every pass, which Blazor's
                // diffing accepts for loop content. From md upward the fields sit three per row,
                // at 4 of 12 columns each.
                for (int index = 0; index < comments.Count; index++)
                {
                    // Copies the loop variable because a C# for loop shares one variable across
                    // all passes. The lambdas below run later, after the loop has finished. If
                    // they captured index directly, every field would read and write
                    // comments[comments.Count], one past the end.
                    int i = index;
                    gridBuilder.OpenComponent<MudItem>(45);
                    gridBuilder.AddAttribute(46, "xs", 12);
                    gridBuilder.AddAttribute(47, "md", 4);
                    gridBuilder.AddAttribute(48, "ChildContent", (RenderFragment)(itemBuilder =>
                    {
                        itemBuilder.OpenComponent<MudTextField<string>>(49);
                        itemBuilder.AddAttribute(50, "Margin", Margin.Dense);
                        // Labels count from one, so index 0 shows Comment(1).
                        itemBuilder.AddAttribute(51, "Label", $"Comment({i + 1})");
                        itemBuilder.AddAttribute(52, "Variant", Variant.Outlined);
                        itemBuilder.AddAttribute(53, "Value", comments[i]);
                        itemBuilder.AddAttribute(54, "ValueChanged", EventCallback.Factory.Create<string>(this, value => comments[i] = value));
                        itemBuilder.CloseComponent();
                    }));
                    gridBuilder.CloseComponent();
                }
            }));
            containerBuilder.CloseComponent();

            containerBuilder.OpenElement(56, "div");
            containerBuilder.AddAttribute(57, "class", "col-12 d-flex flex-column flex-lg-row flex-md-row justify-content-center justify-content-lg-end justify-content-md-end ");
            containerBuilder.OpenComponent<MudButton>(58);
            containerBuilder.AddAttribute(59, "Variant", Variant.Filled);
            containerBuilder.AddAttribute(60, "Color", Color.Primary);
            containerBuilder.AddAttribute(61, "Class", "mt-3 mt-lg-0 mt-md-0 ml-0 ml-lg-3 ml-md-3");
            containerBuilder.AddAttribute(62, "StartIcon", "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M17 3H5c-1.11 0-2 .9-2 2v14c0 1.1.89 2 2 2h14c1.1 0 2-.9 2-2V7l-4-4zm2 16H5V5h11.17L19 7.83V19zm-7-7c-1.66 0-3 1.34-3 3s1.34 3 3 3 3-1.34 3-3-1.34-3-3-3zM6 6h9v4H6z\"/>");
            containerBuilder.AddAttribute(63, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSave));
            containerBuilder.AddAttribute(64, "ChildContent", (RenderFragment)(buttonBuilder =>
            {
                buttonBuilder.AddContent(65, "Save");
            }));
            containerBuilder.CloseComponent();
            containerBuilder.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Wraps SaveRule so the click callbacks of both Save controls can bind to it.
    /// </summary>
    private async Task OnSave()
    {
        await SaveRule().ConfigureAwait(false);
    }
}
