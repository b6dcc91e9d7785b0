/*
 * Shows one order's details in a MudBlazor grid built in code, and lets the user edit and save two
 * actual-cost figures for it. The transactions either come from the parent component or are
 * fetched by order id when parameters are set. BuildRenderTree then reads only the first
 * transaction in the list. The cost fields write straight back into that transaction, and the Save
 * button sends those values with its order id through ApiHelper.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using SharedUserInterface.Helpers;
using DordaNix.Library.Api.Responses;

namespace SharedUserInterface.Shared
{
    /// <summary>
    /// Reachable by URL with the order id as the route segment. When used as a child component, the
    /// parent can pass Transactions instead, so no request is made.
    /// </summary>
    [Route("/OrderDetails/{OrderId}")]
    public class OrderDetails : BasePage
    {
        /// <summary>
        /// The order to look up. If this is blank or whitespace and no Transactions are passed in,
        /// nothing is fetched and nothing renders.
        /// </summary>
        [Parameter] public string OrderId { get; set; }
        
        /// <summary>
        /// Filled either by the parent or by OnParametersSetAsync. It is set back to null when
        /// loading returns no rows or when the self-loaded order id changes.
        /// </summary>
        [Parameter] public List<TransactionResponse> Transactions { get; set; }

        /// <summary>
        /// The order id whose data this component fetched itself. It stays null until the component
        /// has fetched something, so a list handed in by the parent is not cleared by the id check.
        /// </summary>
        private string _loadedOrderId;

        public OrderDetails() : base(true)
        {
        }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync().ConfigureAwait(false);
        }
        
        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync().ConfigureAwait(false);
            // Data is fetched only when the parent did not pass Transactions and an OrderId is
            // present. Once the list is set, later parameter updates fetch again only when the
            // OrderId differs from the one this page loaded itself.
            if (_loadedOrderId != null && _loadedOrderId != OrderId)
                Transactions = null;
            if (Transactions == null && !string.IsNullOrWhiteSpace(OrderId))
            {
                // The request goes out only when both conditions above hold; ProcessResponse below
                // decides whether the body can be used.
                ApiResponse response = await ApiHelper.GetAllTransactionsForOrder(OrderId).ConfigureAwait(false);
                if (ProcessResponse(response))
                {
                    Transactions = JTokenToDotNetObject.Convert<List<TransactionResponse>>(response);
                    _loadedOrderId = OrderId;
                    // An unknown order id gives an empty list: nothing renders, and the message says why.
                    if (Transactions.Count == 0)
                    {
                        // The order id is passed as the format argument of the localized text,
                        // filling the {0} placeholder.
                        DisplayError(Localizer["Order Id {0} is invalid", OrderId]);
                        // Because Transactions is null again, a later parameter update with the
                        // same id fetches once more and shows the message again.
                        Transactions = null;
                    }
                }
                else
                {
                    // On failure Transactions stays null and _loadedOrderId keeps its old value,
                    // so the next parameter update repeats the request.
                    DisplayError(response.GetErrorMessages());
                }

            }
        }

        /// <summary>
        /// Every row reads only the first transaction; any further entries in the list are not
        /// shown.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Nothing renders until the transactions are loaded, so the Transactions[0] reads
            // below never run against null or an empty list.
            if (Transactions == null || Transactions.Count == 0)
                return;

            // Outer grid with spacing 1 and horizontal padding that grows with screen size, from
            // px-xs-1 up to px-lg-4.
            builder.OpenComponent<MudGrid>(0);
            builder.AddComponentParameter(1, "Spacing", 1);
            builder.AddComponentParameter(2, "Class", "px-xs-1 px-sm-2 px-md-3 px-lg-4");
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(gridBuilder =>
            {
                // Each row is its own MudItem. Plain values go through the object overload of
                // AddDetailRow, which renders them as text through AddContent.
                AddDetailRow(gridBuilder, "Order Id", Transactions[0].OrderId);
                AddDetailRow(gridBuilder, "Order Status", Transactions[0].OrderStatus);
                AddDetailRow(gridBuilder, "Created at", AsLocalTime(Transactions[0].CreatedTime));
                AddDetailRow(gridBuilder, "Paid at", AsLocalTime(Transactions[0].PaidTime));
                AddDetailRow(gridBuilder, "Payment Method", Transactions[0].CheckoutStatus_PaymentMethod);
                AddDetailRow(gridBuilder, "Shipped at", AsLocalTime(Transactions[0].ShippedTime));
                AddDetailRow(gridBuilder, "Shipping Method", Transactions[0].ShippingServiceSelected);
                AddDetailRow(gridBuilder, "GSP Enabled?", Transactions[0].IsMultiLegShipping);
                AddDetailRow(gridBuilder, "Checkout Status", Transactions[0].CheckoutStatus_Status);
                AddDetailRow(gridBuilder, "Sub total", AmountAsString(Transactions[0].Subtotal));
                AddDetailRow(gridBuilder, "Shipping cost", AmountAsString(Transactions[0].ShippingServiceCost));
                AddDetailRow(gridBuilder, "Taxes", AmountAsString(Transactions[0].SalesTaxAmount));
                AddDetailRow(gridBuilder, "Adjustment amount", AmountAsString(Transactions[0].O_AdjustmentAmount));
                AddDetailRow(gridBuilder, "Order total", AmountAsString(Transactions[0].Total));
                AddDetailRow(gridBuilder, "Amount Paid", AmountAsString(Transactions[0].O_AmountPaid));
                AddDetailRow(gridBuilder, "Currency", Transactions[0].Currency);
                AddDetailRow(gridBuilder, "Buyer's User Id", Transactions[0].BuyerUserId);
                AddDetailRow(gridBuilder, "Buyer's name", Transactions[0].Name);
                AddDetailRow(gridBuilder, "Buyer's Phone", Transactions[0].Phone);
                // The address uses the fragment overload so several lines can share one value
                // cell. Blank parts drop out, so an empty Street2 leaves no empty line.
                AddDetailRow(gridBuilder, "Buyer's Address", (RenderFragment)(addressBuilder =>
                {
                    AddAddressLine(addressBuilder, Transactions[0].Street);
                    AddAddressLine(addressBuilder, Transactions[0].Street1);
                    AddAddressLine(addressBuilder, Transactions[0].Street2);
                    AddAddressLine(addressBuilder, Transactions[0].CityName);
                    AddAddressLine(addressBuilder, Transactions[0].StateOrProvince);
                    AddAddressLine(addressBuilder, Transactions[0].CountryName);
                }));

                // Full-width item holding the two cost editors. From md up each editor takes 6 of
                // 12 columns, so they sit side by side; below md they stack.
                gridBuilder.OpenComponent<MudItem>(10);
                gridBuilder.AddComponentParameter(11, "xs", 12);
                gridBuilder.AddAttribute(12, "ChildContent", (RenderFragment)(costsBuilder =>
                {
                    costsBuilder.OpenComponent<MudGrid>(0);
                    costsBuilder.AddAttribute(1, "ChildContent", (RenderFragment)(costsGridBuilder =>
                    {
                        costsGridBuilder.OpenComponent<MudItem>(0);
                        costsGridBuilder.AddComponentParameter(1, "xs", 12);
                        costsGridBuilder.AddComponentParameter(2, "md", 6);
                        // The setter lambda writes the edited value into Transactions[0], which is
                        // also where OnSave reads it. An edit therefore survives re-renders and is
                        // sent on save without any extra state.
                        costsGridBuilder.AddAttribute(3, "ChildContent", (RenderFragment)(fieldBuilder =>
                            AddCostField(fieldBuilder, "Actual handling cost", Transactions[0].O_ActualHandlingCost,
                                value => Transactions[0].O_ActualHandlingCost = value)));
                        costsGridBuilder.CloseComponent();

                        costsGridBuilder.OpenComponent<MudItem>(4);
                        costsGridBuilder.AddComponentParameter(5, "xs", 12);
                        costsGridBuilder.AddComponentParameter(6, "md", 6);
                        costsGridBuilder.AddAttribute(7, "ChildContent", (RenderFragment)(fieldBuilder =>
                            AddCostField(fieldBuilder, "Actual shipping cost", Transactions[0].O_ActualShippingCost,
                                value => Transactions[0].O_ActualShippingCost = value)));
                        costsGridBuilder.CloseComponent();
                    }));
                    costsBuilder.CloseComponent();
                }));
                gridBuilder.CloseComponent();

                // The Save button sits in its own full-width row below the cost fields.
                gridBuilder.OpenComponent<MudItem>(20);
                gridBuilder.AddComponentParameter(21, "xs", 12);
                gridBuilder.AddAttribute(22, "ChildContent", (RenderFragment)(saveBuilder =>
                {
                    saveBuilder.OpenComponent<MudGrid>(0);
                    saveBuilder.AddAttribute(1, "ChildContent", (RenderFragment)(saveGridBuilder =>
                    {
                        saveGridBuilder.OpenComponent<MudItem>(0);
                        saveGridBuilder.AddAttribute(1, "ChildContent", (RenderFragment)(buttonBuilder =>
                        {
                            buttonBuilder.OpenComponent<MudButton>(0);
                            buttonBuilder.AddComponentParameter(1, "Color", Color.Primary);
                            buttonBuilder.AddComponentParameter(2, "Variant", Variant.Filled);
                            // Creating the callback with this as receiver routes the click through
                            // this component's event handling before OnSave runs.
                            buttonBuilder.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSave));
                            buttonBuilder.AddAttribute(4, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(0, "Save")));
                            buttonBuilder.CloseComponent();
                        }));
                        saveGridBuilder.CloseComponent();
                    }));
                    saveBuilder.CloseComponent();
                }));
                gridBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Wraps a plain value in MudText and hands it to the fragment overload; a null value gives
        /// an empty value cell.
        /// </summary>
        private static void AddDetailRow(RenderTreeBuilder builder, string label, object value)
        {
            AddDetailRow(builder, label, (RenderFragment)(valueBuilder => AddText(valueBuilder, value)));
        }

        /// <summary>
        /// Each row takes the full width below md and a third (4 of 12 columns) from md up, so
        /// three rows fit per line. Inside the row, the label gets 4 and the value 8 of 12 columns.
        /// </summary>
        private static void AddDetailRow(RenderTreeBuilder builder, string label, RenderFragment valueContent)
        {
            builder.OpenComponent<MudItem>(0);
            builder.AddComponentParameter(1, "xs", 12);
            builder.AddComponentParameter(2, "md", 4);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(rowBuilder =>
            {
                rowBuilder.OpenComponent<MudGrid>(0);
                rowBuilder.AddAttribute(1, "ChildContent", (RenderFragment)(rowGridBuilder =>
                {
                    rowGridBuilder.OpenComponent<MudItem>(0);
                    rowGridBuilder.AddComponentParameter(1, "xs", 4);
                    rowGridBuilder.AddAttribute(2, "ChildContent", (RenderFragment)(labelBuilder => AddText(labelBuilder, label)));
                    rowGridBuilder.CloseComponent();

                    rowGridBuilder.OpenComponent<MudItem>(3);
                    rowGridBuilder.AddComponentParameter(4, "xs", 8);
                    rowGridBuilder.AddAttribute(5, "ChildContent", valueContent);
                    rowGridBuilder.CloseComponent();
                }));
                rowBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// content is typed as object, so numbers, booleans and strings all share this path and are
        /// turned into text by AddContent.
        /// </summary>
        private static void AddText(RenderTreeBuilder builder, object content)
        {
            builder.OpenComponent<MudText>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(0, content)));
            builder.CloseComponent();
        }

        /// <summary>
        /// Skips null, empty and whitespace-only parts. Every part that is shown ends with a
        /// &lt;br&gt;, so the parts stack vertically inside the value cell.
        /// </summary>
        private static void AddAddressLine(RenderTreeBuilder builder, string line)
        {
            if (string.IsNullOrWhiteSpace(line))
                return;

            builder.OpenComponent<MudText>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(textBuilder =>
            {
                textBuilder.AddContent(0, line);
                textBuilder.AddMarkupContent(1, "<br>");
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// value is the number shown on this render and setValue stores an edit into the model. Min
        /// sets the field's lower bound at zero, and the N2 format shows two decimals: an entry of
        /// 12.5 is stored as 12.5m and displayed as 12.50.
        /// </summary>
        private void AddCostField(RenderTreeBuilder builder, string label, decimal value, Action<decimal> setValue)
        {
            builder.OpenComponent<MudNumericField<decimal>>(0);
            builder.AddComponentParameter(1, "Label", label);
            builder.AddComponentParameter(2, "Min", 0.0m);
            builder.AddComponentParameter(3, "Variant", Variant.Outlined);
            builder.AddComponentParameter(4, "Format", "N2");
            builder.AddComponentParameter(5, "Value", value);
            // The ValueChanged callback is bound to this component, so each edit reaches setValue
            // through the component's event handling.
            builder.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<decimal>(this, setValue));
            builder.CloseComponent();
        }

        /// <summary>
        /// Sends the order id, then the shipping cost, then the handling cost, all taken from
        /// Transactions[0] as edited in the cost fields. The page only reports the outcome and
        /// keeps the edited values whether or not the save succeeds.
        /// </summary>
        private async Task OnSave()
        {
            // Shown before the await, so the user sees feedback while the request runs.
            DisplayInfo("Saving...");
            ApiResponse response = await ApiHelper.UpdateActualCostsForOrder(Transactions[0].OrderId,
                Transactions[0].O_ActualShippingCost, Transactions[0].O_ActualHandlingCost).ConfigureAwait(false);
            if (ProcessResponse(response))
            {
                // A success reply leaves the local values as they are, since they already match
                // what was sent.
                DisplayInfo("Order successfully updated");
            }
            else
            {
                DisplayError(response.GetErrorMessages());
            }
        }
    }
}
