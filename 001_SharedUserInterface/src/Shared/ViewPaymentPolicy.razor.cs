/*
 * Renders an editable form for a single payment policy model passed in by the parent, and saves it
 * through the API helper. The parameters supply the model and an enable flag. Every input reads
 * from the model and writes straight back into it through value-changed callbacks, so the model
 * itself holds the unsaved edits. The list of selectable payment methods is filled at
 * initialization, and the multi-select maps its choices onto the model's accepted-method array.
 * Save picks create or update by whether the policy already has an id, reports the outcome through
 * the base page's message helpers, and navigates back to the policy list on success.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;

namespace SharedUserInterface.Shared;

public class ViewPaymentPolicy : BasePage
{
  /// <summary>
  /// SVG path of the save icon
  /// </summary>

  private const string SaveIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17 3H5c-1.11 0-2 .9-2 2v14c0 1.1.89 2 2 2h14c1.1 0 2-.9 2-2V7l-4-4zm-5 16c-1.66 0-3-1.34-3-3s1.34-3 3-3 3 1.34 3 3-1.34 3-3 3zm3-10H5V5h10v4z\"/>";

  /// <summary>
  /// Gets or sets whether the payment policy can be edited
  /// </summary>

  [Parameter]
  public bool IsEnabled { get; set; } = true;

  /// <summary>
  /// Gets the disabled state of the form inverting
  /// <see cref="IsEnabled"/> value
  /// </summary>

  private bool IsDisabled => !IsEnabled;

  /// <summary>
  /// Gets or sets the selected policy
  /// </summary>

  [Parameter]
  public WLPaymentPolicy SelectedModel { get; set; }

  /// <summary>
  /// list of available payment types
  /// </summary>

  private List<NameAndValue> AvailablePaymentMethods { get; set; } = [];

  /// <summary>
  /// get/set selected payment methods
  /// </summary>

  private IEnumerable<string> AcceptedPaymentMethods
  {
    get
    {
      // A fresh set is built on every read. A null array on the model reads as an empty selection,
      // and duplicate codes collapse to one, e.g. ["ESCROW","ESCROW"] yields a single entry.
      return new HashSet<string>(SelectedModel.AcceptedPaymentMethods ?? []);
    }
    set
    {
      // ToArray copies the chosen codes into a new array on the model, so later changes to the
      // incoming sequence do not reach the stored value.
      this.SelectedModel.AcceptedPaymentMethods = value.ToArray();
    }
  }

  /// <summary>
  /// default constructor
  /// </summary>

  public ViewPaymentPolicy() : base(true)
  {

  }
  /// <summary>
  /// Invoked when the component is initialized
  /// </summary>

  protected override async Task OnInitializedAsync()
  {
    await base.OnInitializedAsync().ConfigureAwait(false);
    // Fills the choice list after base initialization. Because the population completes
    // synchronously, the list is ready as soon as this await returns.
    await PopulateAvailablePaymentMethods().ConfigureAwait(false);
  }

  /// <summary>
  /// Invoked when the parameters are set
  /// </summary>

  protected override async Task OnParametersSetAsync()
  {
    await base.OnParametersSetAsync().ConfigureAwait(false);
    // ConfigureAwait(false) above may resume off the renderer's dispatcher, so the re-render goes
    // back through InvokeAsync. This redraws the form whenever the parent passes a new model or
    // enable flag.
    await InvokeAsync(StateHasChanged).ConfigureAwait(false);
  }

  /// <summary>
  /// populate the list of available payment methods.
  /// </summary>

  private Task PopulateAvailablePaymentMethods()
  {
    // Each Value is the code stored in the model's accepted-method array, and each Name is the
    // text shown in the select. The list is rebuilt from scratch, replacing any previous one.
    this.AvailablePaymentMethods = 
    [
      new NameAndValue()
     {
       Name = "Cash in Person",
       Value = "CASH_IN_PERSON"
     },
     new NameAndValue()
     {
       Name = "Cash on delivery",
       Value = "CASH_ON_DELIVERY",
     },
     new NameAndValue()
     {
       Name = "Cash on pickup",
       Value = "CASH_ON_PICKUP"
     },
    new NameAndValue()
     {
       Name = "Cashier's Check",
       Value = "CASHIER_CHECK"
     },
      new NameAndValue()
     {
       Name = "Escrow",
       Value = "ESCROW"
     },
      new NameAndValue()
     {
       Name = "Money Order",
       Value = "MONEY_ORDER"
     },
      new NameAndValue()
     {
       Name = "Personal Check",
       Value = "PERSONAL_CHECK"
     },
      new NameAndValue()
     {
       Name = "Other",
       Value = "OTHER"
     }
    ];

    // Nothing is awaited here, so an already completed task is returned to fit the awaited call in
    // initialization.
    return Task.CompletedTask;
  }

  /// <summary>
  /// Saves the payment policy
  /// </summary>

  private async Task<bool> Save()
  {
    // Without a model there is nothing to send, so failure is reported before any message is shown
    // or any API call is made.
    if (this.SelectedModel == null)
    {
      return false;
    }

    // Shown before the API await so the user sees progress while the request runs.
    DisplayInfo("Saving. Please stand by...");

    // the policy .. if it has an id is an update operation;
    // otherwise it is a create operation.
    ApiResponse response;
    // A blank or whitespace-only id, e.g. "" or "  ", selects create; any other value updates the
    // existing policy with that id.
    if (string.IsNullOrWhiteSpace(this.SelectedModel.Policy.PaymentPolicyId))
    {
      response = await ApiHelper.CreatePaymentPolicy(
        RunTimeEnvironment, 
        this.SelectedModel).ConfigureAwait(false);
    }
    else
    {
      response = await ApiHelper.UpdatePaymentPolicy(
        RunTimeEnvironment,
        this.SelectedModel).ConfigureAwait(false);
    }

    // process the response; from eBay
    if (!ProcessResponse(response))
    {
      // No navigation happens on this path, so the form stays open with the edits still in the
      // model and the user can correct them and save again.
      DisplayError(response.GetErrorMessages());
      return false;
    }

    // clear and refresh, as the policy has changed
    // default back to original route
    this.NavigationManager.NavigateTo(
      $"/PaymentPolicies/{this.SelectedModel.eBayUserId}/{this.SelectedModel.SiteId}",
      replace: false,
      forceLoad: false);

    // The route above is built from the model's user id and site id, e.g. user id "seller1" with
    // site id 0 gives /PaymentPolicies/seller1/0. With forceLoad false the move stays client-side.
    // The re-render goes through InvokeAsync because ConfigureAwait(false) may have left the
    // dispatcher.
    await InvokeAsync(StateHasChanged).ConfigureAwait(false);

    DisplaySuccess("Policy successfully saved");

    // Reached only after the API response passed ProcessResponse and navigation was requested.
    return true;
  }

  /// <summary>
  /// Builds the component's markup
  /// </summary>

  protected override void BuildRenderTree(RenderTreeBuilder builder)
  {
    // Sequence numbers are fixed per source position so the renderer's diff can match elements
    // between renders. They restart at zero inside each fragment lambda, because each fragment is
    // its own sequence.
    builder.OpenComponent<MudContainer>(0);
    builder.AddComponentParameter(1, "Class", "py-4 my-4 mud-elevation-1");
    // Passing the method as a RenderFragment makes the whole body the container's child content.
    builder.AddAttribute(2, "ChildContent", (RenderFragment)BuildContainerContent);
    builder.CloseComponent();
  }

  /// <summary>
  /// Builds the content of the container: header, form and save button
  /// </summary>

  private void BuildContainerContent(RenderTreeBuilder builder)
  {
    // header with title and save icon
    builder.OpenElement(0, "div");
    builder.AddAttribute(1, "class", "mb-4 d-flex justify-content-between align-items-center px-2");
    builder.OpenComponent<MudText>(2);
    builder.AddComponentParameter(3, "Typo", Typo.h6);
    builder.AddComponentParameter(4, "GutterBottom", false);
    builder.AddComponentParameter(5, "Color", Color.Secondary);
    builder.AddAttribute(6, "ChildContent", (RenderFragment)(titleBuilder => titleBuilder.AddContent(0, "Payment Policy details")));
    builder.CloseComponent();

    // The icon button sits inside the header div opened above, which is closed only after this
    // block, so the title and icon share one flex row. Numbers 7 to 13 are reserved for it whether
    // or not it renders.
    if (IsEnabled)
    {
      builder.OpenElement(7, "div");
      builder.AddAttribute(8, "class", "d-flex justify-content-between align-items-center");
      builder.OpenComponent<MudIconButton>(9);
      builder.AddComponentParameter(10, "Icon", SaveIcon);
      builder.AddComponentParameter(11, "Color", Color.Primary);
      builder.AddComponentParameter(12, "Title", "Save");
      // The callback is created with this component as receiver, so Blazor re-renders the
      // component after the click. Save's bool result is ignored by the callback.
      builder.AddComponentParameter(13, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
      builder.CloseComponent();
      builder.CloseElement();
    }

    builder.CloseElement();

    // With no SelectedModel only the header and the save controls render. Save then returns
    // without doing anything, since the form is skipped.
    if (SelectedModel != null)
    {
      // name and default flag
      builder.OpenElement(20, "div");
      // The form rows use their own number ranges (20s, 40s, 60s to 90s, 100s, 120s to 150s), so
      // showing or hiding the whole section never reuses the numbers of the header or the footer.
      builder.AddAttribute(21, "class", "row px-1");

      builder.OpenElement(22, "div");
      builder.AddAttribute(23, "class", "col-12 col-lg-4 col-md-6 mb-1");
      builder.OpenComponent<MudTextField<string>>(24);
      builder.AddComponentParameter(25, "Margin", Margin.Dense);
      builder.AddComponentParameter(26, "Label", "Name");
      builder.AddComponentParameter(27, "Variant", Variant.Outlined);
      builder.AddComponentParameter(28, "Disabled", !IsEnabled);
      builder.AddComponentParameter(29, "Value", SelectedModel.PolicyName);
      // Each edit writes straight into the parent-supplied model object. The parent therefore sees
      // the changes before Save runs, and they are not undone if the user leaves without saving.
      builder.AddComponentParameter(30, "ValueChanged", EventCallback.Factory.Create<string>(this, value => SelectedModel.PolicyName = value));
      builder.CloseComponent();
      builder.CloseElement();

      builder.OpenElement(31, "div");
      builder.AddAttribute(32, "class", "col-12 col-lg-4 col-md-6");
      builder.AddAttribute(33, "style", "margin-block:auto");
      builder.OpenComponent<MudSwitch<bool>>(34);
      builder.AddComponentParameter(35, "Color", Color.Primary);
      builder.AddComponentParameter(36, "Label", "Is default?");
      builder.AddComponentParameter(37, "Disabled", IsDisabled);
      builder.AddComponentParameter(38, "Value", SelectedModel.IsDefault);
      builder.AddComponentParameter(39, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => SelectedModel.IsDefault = value));
      builder.CloseComponent();
      builder.CloseElement();

      builder.CloseElement();

      // description
      builder.OpenElement(40, "div");
      builder.AddAttribute(41, "class", "row px-1");
      builder.OpenElement(42, "div");
      builder.AddAttribute(43, "class", "col-12 mb-1");
      builder.OpenComponent<MudTextField<string>>(44);
      builder.AddComponentParameter(45, "Margin", Margin.Dense);
      builder.AddComponentParameter(46, "Label", "Description");
      builder.AddComponentParameter(47, "Variant", Variant.Outlined);
      builder.AddComponentParameter(48, "Lines", 3);
      builder.AddComponentParameter(49, "Class", "mt-2");
      builder.AddComponentParameter(50, "Disabled", !IsEnabled);
      builder.AddComponentParameter(51, "Value", SelectedModel.PolicyDesc);
      builder.AddComponentParameter(52, "ValueChanged", EventCallback.Factory.Create<string>(this, value => SelectedModel.PolicyDesc = value));
      builder.CloseComponent();
      builder.CloseElement();
      builder.CloseElement();

      // payment methods, immediate pay and paypal address
      builder.OpenElement(60, "div");
      builder.AddAttribute(61, "class", "row px-1");

      builder.OpenElement(62, "div");
      builder.AddAttribute(63, "class", "col-12 col-lg-4 col-md-6");
      // AvailablePaymentMethods starts as an empty list, so the select still renders, with no
      // options, if the list has not been filled yet.
      if (AvailablePaymentMethods != null)
      {
        builder.OpenComponent<MudSelect<string>>(64);
        builder.AddComponentParameter(65, "Margin", Margin.Dense);
        builder.AddComponentParameter(66, "Label", "Payment methods");
        builder.AddComponentParameter(67, "Clearable", true);
        builder.AddComponentParameter(68, "Variant", Variant.Outlined);
        builder.AddComponentParameter(69, "MultiSelection", true);
        builder.AddComponentParameter(70, "SelectAll", true);
        builder.AddComponentParameter(71, "AnchorOrigin", Origin.BottomLeft);
        builder.AddComponentParameter(72, "TransformOrigin", Origin.TopLeft);
        builder.AddComponentParameter(73, "Disabled", !IsEnabled);
        // The getter builds a new set here on each render. A selection change flows back through
        // the setter into the model's array.
        builder.AddComponentParameter(74, "SelectedValues", AcceptedPaymentMethods);
        builder.AddComponentParameter(75, "SelectedValuesChanged", EventCallback.Factory.Create<IEnumerable<string>>(this, value => AcceptedPaymentMethods = value));
        builder.AddAttribute(76, "ChildContent", (RenderFragment)(selectBuilder =>
        {
          // Each iteration gets its own item variable, so the label lambda below captures the
          // right name for every option.
          foreach (var item in AvailablePaymentMethods)
          {
            selectBuilder.OpenComponent<MudSelectItem<string>>(0);
            selectBuilder.AddComponentParameter(1, "Value", item.Value);
            selectBuilder.AddAttribute(2, "ChildContent", (RenderFragment)(itemBuilder => itemBuilder.AddContent(0, item.Name)));
            selectBuilder.CloseComponent();
          }
        }));
        builder.CloseComponent();
      }
      builder.CloseElement();

      builder.OpenElement(77, "div");
      builder.AddAttribute(78, "class", "col-12 col-lg-4 col-md-6");
      builder.AddAttribute(79, "style", "margin-block:auto");
      builder.OpenComponent<MudSwitch<bool>>(80);
      builder.AddComponentParameter(81, "Color", Color.Primary);
      builder.AddComponentParameter(82, "Label", "Immediate Payment Required?");
      builder.AddComponentParameter(83, "Disabled", IsDisabled);
      builder.AddComponentParameter(84, "Value", SelectedModel.ImmediatePay);
      builder.AddComponentParameter(85, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => SelectedModel.ImmediatePay = value));
      builder.CloseComponent();
      builder.CloseElement();

      builder.OpenElement(86, "div");
      builder.AddAttribute(87, "class", "col-12 col-lg-4 col-md-6");
      builder.OpenComponent<MudTextField<string>>(88);
      builder.AddComponentParameter(89, "Margin", Margin.Dense);
      builder.AddComponentParameter(90, "Label", "Paypal Email Address");
      builder.AddComponentParameter(91, "Variant", Variant.Outlined);
      builder.AddComponentParameter(92, "Disabled", !IsEnabled);
      builder.AddComponentParameter(93, "Value", SelectedModel.PaypalEmailAddress);
      builder.AddComponentParameter(94, "ValueChanged", EventCallback.Factory.Create<string>(this, value => SelectedModel.PaypalEmailAddress = value));
      builder.CloseComponent();
      builder.CloseElement();

      builder.CloseElement();

      // instructions
      builder.OpenElement(100, "div");
      builder.AddAttribute(101, "class", "row px-1");
      builder.OpenElement(102, "div");
      builder.AddAttribute(103, "class", "col-12 mb-1");
      builder.OpenComponent<MudTextField<string>>(104);
      builder.AddComponentParameter(105, "Margin", Margin.Dense);
      builder.AddComponentParameter(106, "Label", "Instructions");
      builder.AddComponentParameter(107, "Variant", Variant.Outlined);
      builder.AddComponentParameter(108, "Lines", 5);
      builder.AddComponentParameter(109, "Class", "mt-2");
      builder.AddComponentParameter(110, "Disabled", !IsEnabled);
      builder.AddComponentParameter(111, "Value", SelectedModel.PaymentInstructions);
      builder.AddComponentParameter(112, "ValueChanged", EventCallback.Factory.Create<string>(this, value => SelectedModel.PaymentInstructions = value));
      builder.CloseComponent();
      builder.CloseElement();
      builder.CloseElement();

      // deposit terms
      builder.OpenElement(120, "div");
      builder.AddAttribute(121, "class", "row px-1");

      builder.OpenElement(122, "div");
      builder.AddAttribute(123, "class", "col-12 col-lg-4 col-md-6 mb-1");
      builder.OpenComponent<MudNumericField<decimal>>(124);
      builder.AddComponentParameter(125, "Margin", Margin.Dense);
      // Min keeps the amount at zero or above. N2 shows two decimals, e.g. 12.5 displays as 12.50.
      builder.AddComponentParameter(126, "Min", 0.0m);
      builder.AddComponentParameter(127, "Label", "Deposit amount");
      builder.AddComponentParameter(128, "Variant", Variant.Outlined);
      builder.AddComponentParameter(129, "Format", "N2");
      builder.AddComponentParameter(130, "Class", "mt-2");
      builder.AddComponentParameter(131, "Disabled", !IsEnabled);
      builder.AddComponentParameter(132, "Value", SelectedModel.DepositAmount);
      builder.AddComponentParameter(133, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => SelectedModel.DepositAmount = value));
      builder.CloseComponent();
      builder.CloseElement();

      builder.OpenElement(134, "div");
      builder.AddAttribute(135, "class", "col-12 col-lg-4 col-md-6 mb-1");
      builder.OpenComponent<MudNumericField<int>>(136);
      builder.AddComponentParameter(137, "Margin", Margin.Dense);
      // Min 0, Step 1 and format N0 keep the hours a non-negative whole number, e.g. 48 displays
      // as 48 with no decimals.
      builder.AddComponentParameter(138, "Min", 0);
      builder.AddComponentParameter(139, "Step", 1);
      builder.AddComponentParameter(140, "Label", "Hours to deposit");
      builder.AddComponentParameter(141, "Variant", Variant.Outlined);
      builder.AddComponentParameter(142, "Format", "N0");
      builder.AddComponentParameter(143, "Class", "mt-2");
      builder.AddComponentParameter(144, "Disabled", !IsEnabled);
      builder.AddComponentParameter(145, "Value", SelectedModel.HoursToDeposit);
      builder.AddComponentParameter(146, "ValueChanged", EventCallback.Factory.Create<int>(this, value => SelectedModel.HoursToDeposit = value));
      builder.CloseComponent();
      builder.CloseElement();

      builder.OpenElement(147, "div");
      builder.AddAttribute(148, "class", "col-12 col-lg-4 col-md-6 mb-1");
      // Applies the same non-negative, whole-number rules as the hours field, here to the day
      // count.
      builder.OpenComponent<MudNumericField<int>>(149);
      builder.AddComponentParameter(150, "Margin", Margin.Dense);
      builder.AddComponentParameter(151, "Min", 0);
      builder.AddComponentParameter(152, "Step", 1);
      builder.AddComponentParameter(153, "Label", "Days to full payment");
      builder.AddComponentParameter(154, "Variant", Variant.Outlined);
      builder.AddComponentParameter(155, "Format", "N0");
      builder.AddComponentParameter(156, "Class", "mt-2");
      builder.AddComponentParameter(157, "Disabled", !IsEnabled);
      builder.AddComponentParameter(158, "Value", SelectedModel.DaysToFullPayment);
      builder.AddComponentParameter(159, "ValueChanged", EventCallback.Factory.Create<int>(this, value => SelectedModel.DaysToFullPayment = value));
      builder.CloseComponent();
      builder.CloseElement();

      builder.CloseElement();
    }

    // The bottom button runs the same Save callback as the header icon and likewise appears only
    // while editing is enabled. Its numbers in the 170s stay clear of the form's ranges.
    if (IsEnabled)
    {
      // save button at the bottom
      builder.OpenElement(170, "div");
      builder.AddAttribute(171, "class", "d-flex flex-column flex-md-row flex-lg-row justify-content-center justify-content-md-end justify-content-lg-end w-100 mt-5");
      builder.OpenComponent<MudButton>(172);
      builder.AddComponentParameter(173, "Color", Color.Primary);
      builder.AddComponentParameter(174, "Variant", Variant.Filled);
      builder.AddComponentParameter(175, "Class", "mb-3");
      builder.AddComponentParameter(176, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
      builder.AddAttribute(177, "ChildContent", (RenderFragment)(buttonBuilder => buttonBuilder.AddContent(0, "Save")));
      builder.CloseComponent();
      builder.CloseElement();
    }
  }
}
