/*
 * Edits a payment policy model inside a MudBlazor dialog and builds the whole form in code with
 * the render tree builder instead of markup. Initialization fills the fixed option lists and loads
 * the currencies for the model's site, and nothing renders until that has finished. Each input
 * writes straight into Model through its change handler, and the handlers create or remove the
 * nested deposit and due-in objects as values become positive, zero or empty. Save runs validation
 * and then closes the dialog with an empty Ok result, so the caller sees the edits only through
 * the Model instance it passed in.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.eBayApi.AccountApi;
using SharedUserInterface.Helpers;
using SharedUserInterface.Shared;

namespace SharedUserInterface.Shared
{
    public class PaymentPolicyEditor : BasePage
    {
        public PaymentPolicyEditor() : base(true)
        {
            
        }

        /// <summary>
        /// Cascaded by the dialog host and used only by the Save and Cancel handlers to close the
        /// dialog. It stays null if the component is rendered outside a dialog.
        /// </summary>
        [CascadingParameter] private MudDialogInstance MudDialog { get;  set; }

        /// <summary>
        /// Edited in place and never copied. Model.Policy must be non-null, because the category
        /// property, the change handlers and the render code all read it without a null check.
        /// </summary>
        [Parameter]
        public WLPaymentPolicy Model { get; set; }

        [Parameter] 
        public bool IsAdding { get; set; } = false;

        /// <summary>
        /// Starts as a copy of Model.AcceptedPaymentMethods and is replaced on every selection
        /// change. It is passed back to the select as SelectedValues, so the select shows any
        /// methods the pairing rule adds.
        /// </summary>
        HashSet<string> selectedPaymentMethods;

        /// <summary>
        /// Display name and eBay value pairs for the payment method select, sorted by display name
        /// once they are built.
        /// </summary>
        List<NameAndValue> availablePaymentMethods { get; set; }

        /// <summary>
        /// Currency codes for Model.SiteId, loaded during initialization. The list stays null if
        /// the site request fails, and the currency select then falls back to an empty list.
        /// </summary>
        List<string> AvailableCurrencies;

        /// <summary>
        /// Time unit options that feed the full-payment duration select. Name is the label that is
        /// shown and Value is the unit string stored on the TimeDuration.
        /// </summary>
        List<NameAndValue> AvailableDepositDurations;

        /// <summary>
        /// The two category options. The first entry is the fallback that SelectedCategory returns
        /// when the model has no matching category.
        /// </summary>
        List<NameAndValue> AvailableCategories;

        /// <summary>
        /// Maps between the select's NameAndValue items and the first CategoryType of the policy,
        /// where only the Name field carries the category code.
        /// </summary>
        NameAndValue SelectedCategory
        {
            get
            {
                // With no category types on the policy the getter falls through to the first
                // option, "All except Motor Vehicles".
                if (Model.Policy.CategoryTypes != null)
                {
                    // Only the first category type is read. Any later entries are ignored here and
                    // are never touched by the setter either.
                    var category = Model.Policy.CategoryTypes.First().Name;
                    // The getter returns the actual instance held in AvailableCategories rather
                    // than a new object, so the value given to the select is one of its own items.
                    // A code that is not in the list falls back to the first option.
                    if (AvailableCategories
                            .FirstOrDefault(c => c.Value == category) != null)
                    {
                        return AvailableCategories
                            .First(c => c.Value == category);
                    }
                }

                return AvailableCategories[0];
            }

            set
            {
                // The first selection on a policy with no categories creates a one-element list.
                // Later selections only rename that first element.
                if (Model.Policy.CategoryTypes == null)
                {
                    Model.Policy.CategoryTypes = new List<CategoryType>()
                    {
                        new CategoryType()
                        {
                            Name = value.Value
                        }
                    };
                }
                else
                {
                    Model.Policy.CategoryTypes.First().Name = value.Value;
                }
            }
        }

        /// <summary>
        /// Set in the finally block of initialization. BuildRenderTree renders nothing until it is
        /// true, because Blazor can render at the first await, before the option lists exist.
        /// </summary>
        bool isInitialized = false;

        /// <summary>
        /// Scoped CSS emitted before the dialog. It keeps the content at least 28rem tall and caps
        /// it with clamp. On an 800px-high window, 74vh is 592px, about 37rem at a 16px root, so
        /// the cap becomes 36rem. Below 530px wide the dialog fills the whole screen.
        /// </summary>
        const string DialogStyle = @"<style>
        .mud-dialog-content {
            min-height: 28rem;
            max-height: clamp(28rem, 74vh, 36rem);
            overflow: auto;
        }

        @media (max-width: 530px) {
            .mud-dialog {
                width: 100%;
                height: 100vh;
            }

            .mud-dialog-content {
                min-height: 28rem;
                max-height: clamp(28rem, 74vh, 36rem);
                overflow: auto;
            }
        }
    </style>
    ";

        /// <summary>
        /// Builds every option list, then asks the API for the site list to find the currencies of
        /// Model.SiteId. A failed response shows its error and stops early, yet the form still
        /// renders.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            try
            {
                // The base class initialization is awaited first. The option lists are still null
                // while it runs, which is why rendering is held back by isInitialized.
                await base.OnInitializedAsync().ConfigureAwait(false);

                PopulateAvailablePaymentMethods();

                // A HashSet collapses any duplicate codes in the stored methods. A null array
                // starts the selection empty.
                if (Model.AcceptedPaymentMethods != null)
                {
                    selectedPaymentMethods = new HashSet<string>(Model.AcceptedPaymentMethods);
                }
                else
                {
                    selectedPaymentMethods = new HashSet<string>();
                }

                // Options for the full-payment duration unit. The Value strings are stored as they
                // are into FullPaymentDueIn.Unit.
                AvailableDepositDurations =
                    new List<NameAndValue>()
                    {
                        new NameAndValue()
                        {
                            Name = "Year",
                            Value = "YEAR"
                        },
                        new NameAndValue()
                        {
                            Name = "Month",
                            Value = "MONTH"
                        },
                        new NameAndValue()
                        {
                            Name = "Day",
                            Value = "DAY"
                        },
                        new NameAndValue()
                        {
                            Name = "Hour",
                            Value = "HOUR"
                        },
                        new NameAndValue()
                        {
                            Name = "Minute",
                            Value = "Minute"
                        },
                        new NameAndValue()
                        {
                            Name = "Second",
                            Value = "SECOND"
                        },
                        new NameAndValue()
                        {
                            Name = "Milli second",
                            Value = "MILLISECOND"
                        },
                        new NameAndValue()
                        {
                            Name = "Calendar day",
                            Value = "CALENDAR_DAY"
                        },
                        new NameAndValue()
                        {
                            Name = "Business day",
                            Value = "BUSINESS_DAY"
                        }
                    };

                // Only two categories are offered. The Value is what SelectedCategory writes into
                // CategoryType.Name.
                AvailableCategories = new List<NameAndValue>()
                {
                    new NameAndValue()
                    {
                        Name = "All except Motor Vehicles",
                        Value = "ALL_EXCLUDING_MOTORS_VEHICLES"

                    },
                    new NameAndValue()
                    {
                        Name = "Motor Vehicles",
                        Value = "MOTORS_VEHICLES"
                    }
                };

                var response = await ApiHelper.GetListOfSites()
                        .ConfigureAwait(false);

                // On failure AvailableCurrencies is left null. The finally block still marks the
                // component initialized, so the dialog opens with an empty currency list.
                if (!ProcessResponse(response))
                {
                    DisplayError(response.GetErrorMessages() ?? "");
                    return;
                }

                // Turns the generic API response into the site response type that holds the
                // currencies keyed by site id.
                var sites = response.Convert<eBaySiteResponse>();

                // The currency list for this model's site is looked up directly by SiteId with the
                // indexer.
                AvailableCurrencies = sites.AvailableCurrenciesBySite[Model.SiteId];
            }
            finally
            {
                // This runs whether initialization finishes, returns early or throws, so the
                // dialog always leaves its blank state.
                isInitialized = true;
            }

        }

        /// <summary>
        /// Rebuilds the fixed list of payment methods and sorts it for display. Value holds the
        /// code stored in Model.AcceptedPaymentMethods.
        /// </summary>
        void PopulateAvailablePaymentMethods()
        {
            availablePaymentMethods = new List<NameAndValue>()
            {
                new NameAndValue()
                {
                    Name = "Cash in person",
                    Value = "CASH_IN_PERSON"
                },
                new NameAndValue()
                {
                    Name = "Cash on delivery",
                    Value = "CASH_ON_DELIVERY"
                },
                new NameAndValue()
                {
                    Name = "Cash on pickup",
                    Value = "CASH_ON_PICKUP"
                },
                new NameAndValue()
                {
                    Name = "Cashier Check",
                    Value = "CASHIER_CHECK"
                },
                new NameAndValue()
                {
                    Name = "Escrow",
                    Value = "ESCROW"
                },
                new NameAndValue()
                {
                    Name = "Loan Check",
                    Value = "LOAN_CHECK"
                },
                new NameAndValue()
                {
                    Name = "Money Order",
                    Value = "MONEY_ORDER"
                },
                new NameAndValue()
                {
                    Name = "Paisa Pay",
                    Value = "PAISA_PAY"
                },
                new NameAndValue()
                {
                    Name = "Paisa Pay Escrow",
                    Value = "PAISA_PAY_ESCROW"
                },
                new NameAndValue()
                {
                    Name = "Paisa Pay Escrow EMI",
                    Value = "PAISA_PAY_ESCROW_EMI"
                },
                new NameAndValue()
                {
                    Name = "PayPal",
                    Value = "PAYPAL"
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
                },
                new NameAndValue()
                {
                    Name = "Credit Card - American Express",
                    Value = "AMERICAN_EXPRESS"
                },
                new NameAndValue()
                {
                    Name = "Credit Card - Discover",
                    Value = "DISCOVER"
                },
                new NameAndValue()
                {
                    Name = "Credit Card - MasterCard",
                    Value = "MASTERCARD"
                },
                new NameAndValue()
                {
                    Name = "Credit Card - Visa",
                    Value = "VISA"
                }
            };

            // Sorted by display name with string.CompareTo, so the four "Credit Card - ..."
            // entries sit together and "Cash in person" comes before "Cash on delivery".
            availablePaymentMethods.Sort((x, y) => x.Name.CompareTo(y.Name));

            ConsoleWriteLine($"# of available payment methods: {availablePaymentMethods.Count}");
        }



        /// <summary>
        /// Runs when Save is clicked. The parse checks can return early with their own message, and
        /// the later checks form a chain that reports one problem at a time.
        /// </summary>
        bool IsDataValid()
        {
            bool ret = true;
            // The parsed values start at zero, so a field that is missing or skipped passes the
            // negative-value checks below.
            decimal depositAmount = new decimal();
            int depositDueIn = 0;
            int fullPaymentDueIn = 0;

            // A blank or missing deposit amount is not an error here. The deposit simply counts as
            // zero.
            if (!string.IsNullOrWhiteSpace(Model.Policy?
                .Deposit?.Amount?.Value))
            {
                // Parsed with the invariant culture, which matches how OnDepositAmountChanged
                // stores the amount. With NumberStyles.Number, for example, "1,234.5" parses to
                // 1234.5.
                if (!decimal.TryParse(Model.Policy?
                .Deposit?.Amount?
                .Value, NumberStyles.Number, CultureInfo.InvariantCulture, out depositAmount))
                {
                    DisplayError("Deposit amount is invalid");
                    return false;
                }
            }

            if (Model.Policy?.Deposit != null)
            {
                if (int.TryParse(Model.Policy?
                        .Deposit
                        .DueIn?.Unit, out depositDueIn))
                {
                    DisplayError("Deposit amount due in is invalid");
                    return false;
                }
            }

            if (Model.Policy?.FullPaymentDueIn != null)
            {
                if (int.TryParse(Model.Policy?
                        .FullPaymentDueIn?.Unit, out fullPaymentDueIn))
                {
                    DisplayError("Full payment due in is invalid");
                    return false;
                }
            }

            // The else-if chain shows only the first failing rule. A missing policy name is
            // reported before any negative amount or duration.
            if (string.IsNullOrWhiteSpace(Model.PolicyName))
            {
                ret = false;
                DisplayError("Policy name must be entered");
            }
            else if (depositAmount < 0)
            {
                ret = false;
                DisplayError("Deposit amount can not be negative");
            }
            else if (depositDueIn < 0)
            {
                ret = false;
                DisplayError("Deposit duration can not be negative");
            }
            else if (fullPaymentDueIn < 0)
            {
                ret = false;
                DisplayError("Duration of Full Payment due in can not be negative");
            }

            return ret;
        }

        /// <summary>
        /// Holds the most recent summary text built for the payment method select.
        /// </summary>
        string text;
        /// <summary>
        /// Called by the select to build its summary text. A count of 1 gives "1 payment method
        /// selected" and 3 gives "3 payment methods selected". Only counts above 1 get the plural,
        /// so 0 reads "0 payment method selected".
        /// </summary>
        string GetMultiSelectionText(List<string> selectedValues)
        {
            text = $"{selectedValues.Count} payment method{(selectedValues.Count > 1 ? "s" : "")} selected";
            ConsoleWriteLine(text ?? "");
            return text;
        }

        /// <summary>
        /// Receives the full new selection from the multi-select, applies the pairing rule for the
        /// two card brands and writes the result to Model as an array.
        /// </summary>
        void OnSelectedPaymentMethodsChanged(IEnumerable<string> paymentMethods)
        {
            foreach(var pm in paymentMethods)
            {
                ConsoleWriteLine("Selected payment method: " + pm);
            }

            if (paymentMethods != null)
            {
                // A new set is built from the incoming values, so a selection the select hands
                // over with duplicate codes keeps just one of each.
                selectedPaymentMethods = new HashSet<string>(paymentMethods);
                // VISA and MASTERCARD are kept together. Choosing VISA alone turns {VISA} into
                // {VISA, MASTERCARD}. Because the rule runs on every change, removing only one of
                // the two adds it straight back, so both have to be cleared together.
                if (selectedPaymentMethods.Contains("VISA")
                    && !selectedPaymentMethods.Contains("MASTERCARD"))
                {
                    selectedPaymentMethods.Add("MASTERCARD");
                }
                else if (!selectedPaymentMethods.Contains("VISA")
                   && selectedPaymentMethods.Contains("MASTERCARD"))
                {
                    selectedPaymentMethods.Add("VISA");
                }
                // The model stores a copy as an array, so later changes to the set do not reach
                // Model until the next selection event.
                Model.AcceptedPaymentMethods = selectedPaymentMethods.ToArray();
            }
            else
            {
                selectedPaymentMethods = null;
                Model.AcceptedPaymentMethods = null;
            }

            if (Model.AcceptedPaymentMethods != null)
            {
                foreach (var pm in Model.AcceptedPaymentMethods)
                {
                    ConsoleWriteLine("Model.AcceptedPaymentMethod: " + pm);
                }
            }
        }

        /// <summary>
        /// Keeps the deposit object in step with the amount field. A positive amount creates
        /// whatever is missing in Deposit and Amount, while zero, empty or negative input removes
        /// the whole deposit, including any due-in value.
        /// </summary>
        void OnDepositAmountChanged(decimal? depositAmount)
        {
            if (depositAmount != null)
            {
                if (depositAmount < 0)
                {
                    // A negative entry clears the deposit and shows a message instead of storing
                    // the value.
                    Model.Policy.Deposit = null;
                    DisplayError("Deposit amount can't be negavive");
                    return;
                }
                else if (depositAmount > 0)
                {
                    // Deposit and Amount are created lazily, so a policy that had no deposit gains
                    // one the first time a positive amount is entered.
                    if (Model.Policy.Deposit == null)
                    {
                        Model.Policy.Deposit = new Deposit();
                    }

                    if (Model.Policy.Deposit.Amount == null)
                    {
                        Model.Policy.Deposit.Amount = new Amount();
                    }

                    // Stored as text in the invariant culture, as eBay sends it. The amount field
                    // reads it back with decimal.Parse under the same culture.
                    Model.Policy.Deposit.Amount.Value = depositAmount.Value.ToString(CultureInfo.InvariantCulture);

                    // The currency is reset to the first currency of the site on every amount
                    // change, which overwrites a currency picked earlier. This needs
                    // AvailableCurrencies to have loaded with at least one entry.
                    Model.Policy.Deposit.Amount.Currency = AvailableCurrencies[0];
                }
                else
                {
                    // An amount of exactly 0 means no deposit. Setting Deposit to null also
                    // disables the currency and due-in fields on the next render.
                    Model.Policy.Deposit = null;
                    return;
                }
            }
            else
            {
                Model.Policy.Deposit = null;
                return;
            }
        }

        /// <summary>
        /// Reached only through the currency select, which is disabled while Deposit is null, so
        /// Deposit and its Amount already exist here.
        /// </summary>
        void OnDepositCurrencyChanged(string depositCurrency)
        {
            Model.Policy.Deposit.Amount.Currency = depositCurrency;
        }

        /// <summary>
        /// Handles the deposit due-in number. Null, zero or negative input removes DueIn, and a
        /// negative value also shows an error. Positive input creates DueIn when needed and stores
        /// the number.
        /// </summary>
        void OnDepositDueInChanged(int? dueIn)
        {
            if (dueIn == null)
            {
                Model.Policy.Deposit.DueIn = null;
                return;
            }

            // The due-in field is disabled when there is no deposit, so Model.Policy.Deposit is
            // non-null on every path through this handler.
            if (dueIn < 0)
            {
                Model.Policy.Deposit.DueIn = null;
                DisplayError("Deposit due in can't be negative");
                return;
            }
            else if (dueIn == 0)
            {
                Model.Policy.Deposit.DueIn = null;
                return;
            }

            if (Model.Policy.Deposit.DueIn == null)
            {
                Model.Policy.Deposit.DueIn = new TimeDuration();
            }

            // For example, entering 48 stores Value 48 with Unit "HOUR". The unit is forced to
            // hours on every change, because the form has no unit select for the deposit.
            Model.Policy.Deposit.DueIn.Value = (int)dueIn;
            Model.Policy.Deposit.DueIn.Unit = "HOUR";
        }

        void OnDepositDurationChanged(string duration)
        {
            Model.Policy.Deposit.DueIn.Unit = duration;
        }

        /// <summary>
        /// Mirrors the deposit due-in handler for FullPaymentDueIn. Null, zero or negative input
        /// removes it, and a negative value also shows an error.
        /// </summary>
        void OnFullPaymentDueInChanged(int? dueIn)
        {
            if (dueIn == null)
            {
                Model.Policy.FullPaymentDueIn = null;
                return;
            }

            if (dueIn < 0)
            {
                Model.Policy.FullPaymentDueIn = null;
                DisplayError("Full payment due in can't be negative");
                return;
            }
            else if (dueIn == 0)
            {
                Model.Policy.FullPaymentDueIn = null;
                return;
            }

            if (Model.Policy.FullPaymentDueIn == null)
            {
                Model.Policy.FullPaymentDueIn = new TimeDuration();
            }

            // Only the number is set here. The unit stays as it was, or null on a new object,
            // until a value is picked in the duration select, which becomes enabled once
            // FullPaymentDueIn exists.
            Model.Policy.FullPaymentDueIn.Value = (int)dueIn;
        }

        /// <summary>
        /// Reached only while the duration select is enabled, which requires FullPaymentDueIn to be
        /// non-null.
        /// </summary>
        void OnFullPaymentDurationChanged(string duration)
        {
            Model.Policy.FullPaymentDueIn.Unit = duration;
        }

        /// <summary>
        /// Every input has already written its value into Model, so cancelling closes the dialog
        /// without undoing any of those edits.
        /// </summary>
        void OnCancelClicked()
        {
            MudDialog.Cancel();
        }

        /// <summary>
        /// When validation fails the dialog stays open and IsDataValid has already shown its
        /// message. On success the Ok result carries null, not the model.
        /// </summary>
        void OnSaveClicked()
        {
            if (IsDataValid())
            {
                MudDialog.Close(DialogResult.Ok<object>(null));
            }
        }

        /// <summary>
        /// Renders the style block and a MudDialog whose content and action slots are filled by the
        /// two builder methods below.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Skips rendering until initialization has set the option lists, so the builders never
            // read null option lists.
            if (!isInitialized)
            {
                return;
            }

            builder.AddMarkupContent(0, DialogStyle);
            builder.OpenComponent<MudDialog>(1);
            builder.AddAttribute(2, "DialogContent", (RenderFragment)BuildDialogContent);
            builder.AddAttribute(3, "DialogActions", (RenderFragment)BuildDialogActions);
            builder.CloseComponent();
        }

        /// <summary>
        /// Wraps content in a MudItem that is full width (xs 12) and, when md is given, takes that
        /// many of 12 columns from the md breakpoint up. With md set to 6, two items share a row.
        /// </summary>
        static void AddGridItem(RenderTreeBuilder builder, int sequence, int? md, RenderFragment content)
        {
            // The region gives each grid item its own sequence numbers starting at 0, so the fixed
            // numbers inside can be reused. Callers must still pass a distinct sequence for each
            // item in the same parent.
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudItem>(0);
            builder.AddComponentParameter(1, "xs", 12);
            // When md is null no md parameter is set, and the item stays full width at every size.
            if (md != null)
            {
                builder.AddComponentParameter(2, "md", md.Value);
            }
            builder.AddAttribute(3, "ChildContent", content);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Adds one option to a MudSelect. When text is null, as for the currency options, no child
        /// content is added.
        /// </summary>
        static void AddSelectItem<T>(RenderTreeBuilder builder, T value, string text)
        {
            builder.OpenComponent<MudSelectItem<T>>(0);
            builder.AddComponentParameter(1, "Value", value);
            if (text != null)
            {
                builder.AddAttribute(2, "ChildContent", (RenderFragment)(itemText => itemText.AddContent(0, text)));
            }
            builder.CloseComponent();
        }

        /// <summary>
        /// Places the form grid inside a MudContainer. The grid items come from BuildGridItems.
        /// </summary>
        void BuildDialogContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudContainer>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(container =>
            {
                container.OpenComponent<MudGrid>(0);
                container.AddAttribute(1, "ChildContent", (RenderFragment)BuildGridItems);
                container.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Builds the form fields in display order. Each field reads its current value from Model
        /// or a field of this component and writes back through the matching handler.
        /// </summary>
        void BuildGridItems(RenderTreeBuilder builder)
        {
            // Multi-select for payment methods. Changes go through
            // OnSelectedPaymentMethodsChanged, which may add the paired card brand, and the
            // summary text comes from GetMultiSelectionText.
            AddGridItem(builder, 0, 6, item =>
            {
                item.OpenComponent<MudSelect<string>>(0);
                item.AddComponentParameter(1, "Label", "Select Payment methods");
                item.AddComponentParameter(2, "MultiSelection", true);
                item.AddComponentParameter(3, "SelectAll", true);
                item.AddComponentParameter(4, "AnchorOrigin", Origin.BottomLeft);
                item.AddComponentParameter(5, "TransformOrigin", Origin.TopLeft);
                item.AddComponentParameter(6, "Clearable", true);
                item.AddComponentParameter(7, "SelectedValues", selectedPaymentMethods);
                item.AddComponentParameter(8, "Variant", Variant.Outlined);
                item.AddComponentParameter(9, "Margin", Margin.Dense);
                item.AddComponentParameter(10, "SelectedValuesChanged",
                    EventCallback.Factory.Create<IEnumerable<string>>(this, OnSelectedPaymentMethodsChanged));
                item.AddComponentParameter(11, "MultiSelectionTextFunc", new Func<List<string>, string>(GetMultiSelectionText));
                item.AddAttribute(12, "ChildContent", (RenderFragment)(options =>
                {
                    foreach (var paymentMethod in availablePaymentMethods)
                    {
                        AddSelectItem(options, paymentMethod.Value, paymentMethod.Name);
                    }
                }));
                item.CloseComponent();
            });

            // Category select bound to SelectedCategory. Its items are the NameAndValue objects
            // themselves, so the value the select matches is the same instance the getter returns.
            AddGridItem(builder, 1, 6, item =>
            {
                item.OpenComponent<MudSelect<NameAndValue>>(0);
                item.AddComponentParameter(1, "Label", "Select Category");
                item.AddComponentParameter(2, "MultiSelection", false);
                item.AddComponentParameter(3, "Variant", Variant.Outlined);
                item.AddComponentParameter(4, "Margin", Margin.Dense);
                item.AddComponentParameter(5, "Value", SelectedCategory);
                item.AddComponentParameter(6, "ValueChanged",
                    EventCallback.Factory.Create<NameAndValue>(this, (NameAndValue value) => { SelectedCategory = value; }));
                item.AddAttribute(7, "ChildContent", (RenderFragment)(options =>
                {
                    foreach (var category in AvailableCategories)
                    {
                        AddSelectItem(options, category, category.Name);
                    }
                }));
                item.CloseComponent();
            });

            // Number field for the full-payment due-in value. It shows empty when FullPaymentDueIn
            // is null.
            AddGridItem(builder, 2, 6, item =>
            {
                item.OpenComponent<MudTextField<int?>>(0);
                item.AddComponentParameter(1, "Margin", Margin.Dense);
                item.AddComponentParameter(2, "Placeholder", "Full payment due in");
                item.AddComponentParameter(3, "Variant", Variant.Outlined);
                item.AddComponentParameter(4, "Value", Model.Policy.FullPaymentDueIn?.Value);
                item.AddComponentParameter(5, "ValueChanged",
                    EventCallback.Factory.Create<int?>(this, OnFullPaymentDueInChanged));
                item.CloseComponent();
            });

            // Unit select for full payment, with options from AvailableDepositDurations. Strict is
            // set on the select.
            AddGridItem(builder, 3, 6, item =>
            {
                item.OpenComponent<MudSelect<string>>(0);
                item.AddComponentParameter(1, "Value", Model.Policy.FullPaymentDueIn?.Unit);
                item.AddComponentParameter(2, "ValueChanged",
                    EventCallback.Factory.Create<string>(this, OnFullPaymentDurationChanged));
                item.AddComponentParameter(3, "Label", "Full payment duration");
                item.AddComponentParameter(4, "Variant", Variant.Outlined);
                item.AddComponentParameter(5, "Margin", Margin.Dense);
                // Disabled until a positive due-in number has created FullPaymentDueIn, so
                // OnFullPaymentDurationChanged always has an object to write to.
                item.AddComponentParameter(6, "Disabled", Model.Policy.FullPaymentDueIn == null);
                item.AddComponentParameter(7, "Strict", true);
                item.AddAttribute(8, "ChildContent", (RenderFragment)(options =>
                {
                    foreach (var duration in AvailableDepositDurations)
                    {
                        AddSelectItem(options, duration.Value, duration.Name);
                    }
                }));
                item.CloseComponent();
            });

            // Full-width nested grid holding the deposit card, which groups the amount, currency
            // and deposit due-in fields.
            AddGridItem(builder, 4, null, item =>
            {
                item.OpenComponent<MudGrid>(0);
                item.AddComponentParameter(1, "Spacing", 1);
                item.AddAttribute(2, "ChildContent", (RenderFragment)(depositGrid =>
                    AddGridItem(depositGrid, 0, null, BuildDepositCard)));
                item.CloseComponent();
            });

            // The checkboxes and text fields below write straight into their Model properties
            // through inline lambdas, with no validation beyond what IsDataValid checks on Save.
            AddGridItem(builder, 5, null, item =>
            {
                item.OpenComponent<MudCheckBox<bool>>(0);
                item.AddComponentParameter(1, "Label", "Require immediate payment?");
                item.AddComponentParameter(2, "Value", Model.ImmediatePay);
                item.AddComponentParameter(3, "ValueChanged",
                    EventCallback.Factory.Create<bool>(this, (bool value) => { Model.ImmediatePay = value; }));
                item.CloseComponent();
            });

            AddGridItem(builder, 6, null, item =>
            {
                item.OpenComponent<MudTextField<string>>(0);
                item.AddComponentParameter(1, "Label", "Payment instructions");
                item.AddComponentParameter(2, "Variant", Variant.Outlined);
                item.AddComponentParameter(3, "Lines", 5);
                item.AddComponentParameter(4, "Value", Model.PaymentInstructions);
                item.AddComponentParameter(5, "ValueChanged",
                    EventCallback.Factory.Create<string>(this, (string value) => { Model.PaymentInstructions = value; }));
                item.CloseComponent();
            });

            AddGridItem(builder, 7, null, item =>
            {
                item.OpenComponent<MudTextField<string>>(0);
                item.AddComponentParameter(1, "Label", "PayPal email address");
                item.AddComponentParameter(2, "Margin", Margin.Dense);
                item.AddComponentParameter(3, "Variant", Variant.Outlined);
                item.AddComponentParameter(4, "Value", Model.PaypalEmailAddress);
                item.AddComponentParameter(5, "ValueChanged",
                    EventCallback.Factory.Create<string>(this, (string value) => { Model.PaypalEmailAddress = value; }));
                item.CloseComponent();
            });

            AddGridItem(builder, 8, null, item =>
            {
                item.OpenComponent<MudTextField<string>>(0);
                item.AddComponentParameter(1, "Label", "Description");
                item.AddComponentParameter(2, "Variant", Variant.Outlined);
                item.AddComponentParameter(3, "Lines", 5);
                item.AddComponentParameter(4, "Value", Model.PolicyDesc);
                item.AddComponentParameter(5, "ValueChanged",
                    EventCallback.Factory.Create<string>(this, (string value) => { Model.PolicyDesc = value; }));
                item.CloseComponent();
            });

            AddGridItem(builder, 9, null, item =>
            {
                item.OpenComponent<MudCheckBox<bool>>(0);
                item.AddComponentParameter(1, "Label", "Default Profile?");
                item.AddComponentParameter(2, "Value", Model.IsDefault);
                item.AddComponentParameter(3, "ValueChanged",
                    EventCallback.Factory.Create<bool>(this, (bool value) => { Model.IsDefault = value; }));
                item.CloseComponent();
            });

            // The policy name is the only field that IsDataValid requires to be non-blank.
            AddGridItem(builder, 10, null, item =>
            {
                item.OpenComponent<MudTextField<string>>(0);
                item.AddComponentParameter(1, "Label", "Save as Name");
                item.AddComponentParameter(2, "Margin", Margin.Dense);
                item.AddComponentParameter(3, "Variant", Variant.Outlined);
                item.AddComponentParameter(4, "Value", Model.PolicyName);
                item.AddComponentParameter(5, "ValueChanged",
                    EventCallback.Factory.Create<string>(this, (string value) => { Model.PolicyName = value; }));
                item.CloseComponent();
            });
        }

        /// <summary>
        /// Card with a "Deposit Details" header whose body is a grid filled by BuildDepositFields.
        /// The sequence numbers inside the card lambda continue from 0 to 3 across the header and
        /// the content.
        /// </summary>
        void BuildDepositCard(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudCard>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<MudCardHeader>(0);
                card.AddAttribute(1, "ChildContent", (RenderFragment)(header => header.AddContent(0, "Deposit Details")));
                card.CloseComponent();
                card.OpenComponent<MudCardContent>(2);
                card.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenComponent<MudGrid>(0);
                    content.AddAttribute(1, "ChildContent", (RenderFragment)BuildDepositFields);
                    content.CloseComponent();
                }));
                card.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Builds the three deposit inputs. Currency and due-in are disabled whenever
        /// Model.Policy.Deposit is null, so their handlers can assume a deposit exists.
        /// </summary>
        void BuildDepositFields(RenderTreeBuilder builder)
        {
            AddGridItem(builder, 0, 6, item =>
            {
                item.OpenComponent<MudTextField<decimal?>>(0);
                item.AddComponentParameter(1, "Margin", Margin.Dense);
                item.AddComponentParameter(2, "Placeholder", "Amount");
                item.AddComponentParameter(3, "Variant", Variant.Outlined);
                // A missing amount shows as 0. A stored value that is not a number in the invariant
                // culture makes decimal.Parse throw during rendering.
                item.AddComponentParameter(4, "Value", (decimal?)decimal.Parse(Model.Policy.Deposit?.Amount?.Value ?? "0", CultureInfo.InvariantCulture));
                item.AddComponentParameter(5, "ValueChanged",
                    EventCallback.Factory.Create<decimal?>(this, OnDepositAmountChanged));
                item.CloseComponent();
            });

            // Currency select filled from the site's currencies. It shows the stored currency,
            // which OnDepositAmountChanged resets to the first available one.
            AddGridItem(builder, 1, 6, item =>
            {
                item.OpenComponent<MudSelect<string>>(0);
                item.AddComponentParameter(1, "Value", Model.Policy.Deposit?.Amount?.Currency);
                item.AddComponentParameter(2, "ValueChanged",
                    EventCallback.Factory.Create<string>(this, OnDepositCurrencyChanged));
                item.AddComponentParameter(3, "Label", "Currency");
                item.AddComponentParameter(4, "Variant", Variant.Outlined);
                item.AddComponentParameter(5, "Margin", Margin.Dense);
                item.AddComponentParameter(6, "Disabled", Model.Policy.Deposit == null);
                item.AddComponentParameter(7, "Strict", true);
                item.AddAttribute(8, "ChildContent", (RenderFragment)(options =>
                {
                    // Falls back to an empty list when the site request failed, so the select
                    // renders with no options instead of throwing.
                    foreach (var currency in AvailableCurrencies ?? new List<string>())
                    {
                        AddSelectItem<string>(options, currency, null);
                    }
                }));
                item.CloseComponent();
            });

            // Deposit due-in number. A positive value always stores the unit "HOUR", as set in
            // OnDepositDueInChanged.
            AddGridItem(builder, 2, 6, item =>
            {
                item.OpenComponent<MudTextField<int?>>(0);
                item.AddComponentParameter(1, "Margin", Margin.Dense);
                item.AddComponentParameter(2, "Placeholder", "Due in");
                item.AddComponentParameter(3, "Variant", Variant.Outlined);
                item.AddComponentParameter(4, "Disabled", Model.Policy.Deposit == null);
                item.AddComponentParameter(5, "Value", Model.Policy.Deposit?.DueIn?.Value);
                item.AddComponentParameter(6, "ValueChanged",
                    EventCallback.Factory.Create<int?>(this, OnDepositDueInChanged));
                item.CloseComponent();
            });
        }

        /// <summary>
        /// Save and Cancel buttons, stacked in a column on small screens and placed in a
        /// right-aligned row from the md breakpoint up.
        /// </summary>
        void BuildDialogActions(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex flex-column flex-md-row flex-lg-row justify-content-center justify-content-md-end justify-content-lg-end w-100");

            builder.OpenComponent<MudButton>(2);
            builder.AddComponentParameter(3, "Color", Color.Primary);
            builder.AddComponentParameter(4, "Variant", Variant.Filled);
            builder.AddComponentParameter(5, "Class", "mb-3");
            // Save closes the dialog only when IsDataValid passes. Otherwise the dialog stays open
            // with the error shown.
            builder.AddComponentParameter(6, "OnClick",
                EventCallback.Factory.Create<MouseEventArgs>(this, OnSaveClicked));
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(button => button.AddContent(0, "Save")));
            builder.CloseComponent();

            builder.OpenComponent<MudButton>(8);
            builder.AddComponentParameter(9, "Color", Color.Secondary);
            builder.AddComponentParameter(10, "Variant", Variant.Outlined);
            builder.AddComponentParameter(11, "Class", "ml-0 ml-lg-3 ml-md-3 mb-3");
            builder.AddComponentParameter(12, "OnClick",
                EventCallback.Factory.Create<MouseEventArgs>(this, OnCancelClicked));
            builder.AddAttribute(13, "ChildContent", (RenderFragment)(button => button.AddContent(0, "Cancel")));
            builder.CloseComponent();

            builder.CloseElement();
        }
    }
}
