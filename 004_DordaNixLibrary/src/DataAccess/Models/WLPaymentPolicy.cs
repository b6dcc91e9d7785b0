/*
 * Wraps an Account API PaymentPolicy and presents it as flat properties for a user and site. Most
 * properties read and write straight through Policy, while a few translate: payment methods are
 * flattened into brand or type names, the PayPal email is stored as a recipient reference on the
 * PAYPAL method, and deposit and payment deadlines sit in nested objects created on the first
 * positive write. The flat properties carry System.Text.Json's JsonIgnore, so with that serializer
 * only the plain fields and the wrapped Policy are written. AcceptedPaymentMethods replaces the
 * whole method list, so set it before PaypalEmailAddress.
 */
using System.Globalization;
using System.Linq;
using System.Text.Json.Serialization;
using DordaNix.Library.eBayApi.AccountApi;

namespace DordaNix.Library.DataAccess.Models
{
    using CategoryType = DordaNix.Library.eBayApi.AccountApi.CategoryType;

    public class WLPaymentPolicy : BaseModel
    {
        public string eBayUserId { get; set; } = string.Empty;

        public string SiteId { get; set; } = string.Empty;

        /// <summary>
        /// Kept inside Policy rather than here, so it follows whichever Policy object is currently
        /// assigned.
        /// </summary>
        public string PolicyId
        {
            get => Policy.PaymentPolicyId;
            set => Policy.PaymentPolicyId = value;
        }

        public string PolicyName
        {
            get => Policy.Name;
            set => Policy.Name = value;
        }

        public PaymentPolicy Policy { get; set; } = new PaymentPolicy();

        /// <summary>
        /// The getter has a side effect: with CategoryTypes null it installs one entry whose
        /// Default is false, then reports whether any entry is default. The setter changes only the
        /// first entry and needs a non-empty list when one exists, since First throws
        /// InvalidOperationException on an empty one.
        /// </summary>
        [JsonIgnore]
        public bool IsDefault
        {
            get
            {
                if (Policy.CategoryTypes == null)
                {
                    Policy.CategoryTypes = new List<CategoryType>();
                    var cat = new CategoryType { Default = false };
                    Policy.CategoryTypes.Add(cat);
                }
                return Policy.CategoryTypes.FirstOrDefault(p => p.Default) != null;
            }

            set
            {
                if (Policy.CategoryTypes != null)
                {
                    Policy.CategoryTypes.First().Default = value;
                }
                else
                {
                    Policy.CategoryTypes = new List<CategoryType>();
                    var cat = new CategoryType { Default = value };
                    Policy.CategoryTypes.Add(cat);
                }
            }
        }

        /// <summary>
        /// Comma-joined form of AcceptedPaymentMethods with no spaces, for example
        /// "VISA,MASTERCARD,PAYPAL".
        /// </summary>
        [JsonIgnore]
        public string PaymentMethods => string.Join(",", AcceptedPaymentMethods);

        /// <summary>
        /// A method that has Brands contributes its brand names in place of its type; the others
        /// contribute their PaymentMethodType. A null Policy or a null method list gives an empty
        /// array.
        /// </summary>
        [JsonIgnore]
        public string[] AcceptedPaymentMethods
        {
            get
            {
                var result = new List<string>();

                if (this.Policy != null)
                {
                    if (this.Policy.PaymentMethods != null)
                    {
                        foreach (var paymentMethod in this.Policy.PaymentMethods)
                        {
                            if (paymentMethod.Brands != null)
                            {
                                result.AddRange(paymentMethod.Brands);
                            }
                            else
                            {
                                result.Add(paymentMethod.PaymentMethodType);
                            }
                        }
                    }
                }

                return result.ToArray();
            }

            // Replaces the method list wholesale, so anything set on the old entries, such as a
            // PayPal recipient, is lost; null clears the list. The four card brands are gathered
            // under one CREDIT_CARD entry. Example: ["VISA", "PAYPAL", "MASTERCARD"] gives
            // CREDIT_CARD with Brands VISA and MASTERCARD, then PAYPAL, which the getter reads
            // back as VISA, MASTERCARD, PAYPAL.
            set
            {
                if (this.Policy != null)
                {
                    if (value == null)
                    {
                        this.Policy.PaymentMethods = null;
                    }
                    else
                    {
                        this.Policy.PaymentMethods = new List<PaymentMethod>();
                        foreach (var pm in value)
                        {
                            switch (pm)
                            {
                                case "AMERICAN_EXPRESS":
                                case "DISCOVER":
                                case "MASTERCARD":
                                case "VISA":

                                    // The first card brand creates the CREDIT_CARD entry and later
                                    // ones append to its Brands; duplicates are kept, so VISA
                                    // given twice is listed twice.
                                    if (this.Policy.PaymentMethods.FirstOrDefault(p => p.PaymentMethodType == "CREDIT_CARD") == null)
                                    {
                                        var newPaymentMethod = new PaymentMethod
                                        {
                                            PaymentMethodType = "CREDIT_CARD"
                                        };
                                        newPaymentMethod.Brands ??= new List<string>();
                                        newPaymentMethod.Brands.Add(pm);
                                        this.Policy.PaymentMethods.Add(newPaymentMethod);
                                    }
                                    else
                                    {
                                        var targetPaymentMethod = this.Policy.PaymentMethods.First(p => p.PaymentMethodType == "CREDIT_CARD");
                                        targetPaymentMethod.Brands.Add(pm);
                                    }

                                    break;

                                // Any other name becomes its own entry without brands, so
                                // repeating a name adds a second entry.
                                default:

                                    this.Policy.PaymentMethods.Add(new PaymentMethod
                                    {
                                        PaymentMethodType = pm
                                    });

                                    break;
                            }
                        }
                    }
                }
            }
        }

        [JsonIgnore]
        public bool ImmediatePay
        {
            get => Policy.ImmediatePay;
            set => Policy.ImmediatePay = value;
        }

        [JsonIgnore]
        public string? PaymentInstructions
        {
            get => Policy.PaymentInstructions;
            set => Policy.PaymentInstructions = value;
        }

        /// <summary>
        /// Returns the ReferenceId of the first PAYPAL method whose recipient reference has type
        /// PAYPAL_EMAIL, skipping PAYPAL methods without one; null when none matches.
        /// </summary>
        [JsonIgnore]
        public string? PaypalEmailAddress
        {
            get
            {
                string? retval = null;

                if (Policy.PaymentMethods != null)
                {
                    foreach (var paymentMethod in Policy.PaymentMethods)
                    {
                        if (paymentMethod.PaymentMethodType != "PAYPAL")
                        {
                            continue;
                        }
                        if (paymentMethod.RecipientAccountReference == null)
                        {
                            continue;
                        }
                        if (paymentMethod.RecipientAccountReference.ReferenceType != "PAYPAL_EMAIL")
                        {
                            continue;
                        }

                        retval = paymentMethod.RecipientAccountReference.ReferenceId;
                        break;
                    }
                }

                return retval;
            }

            // A null or whitespace value is ignored, so this setter cannot remove an email.
            // Otherwise the first PAYPAL method gets a new PAYPAL_EMAIL reference, or a PAYPAL
            // method carrying one is appended when none exists.
            set
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    if (Policy.PaymentMethods == null)
                    {
                        Policy.PaymentMethods = new List<PaymentMethod>();
                    }

                    var pm = Policy.PaymentMethods.FirstOrDefault(m => m.PaymentMethodType == "PAYPAL");
                    if (pm != null)
                    {
                        pm.RecipientAccountReference = new RecipientAccountReference
                        {
                            ReferenceType = "PAYPAL_EMAIL",
                            ReferenceId = value
                        };
                    }
                    else
                    {
                        pm = new PaymentMethod
                        {
                            PaymentMethodType = "PAYPAL",
                            RecipientAccountReference = new RecipientAccountReference
                            {
                                ReferenceType = "PAYPAL_EMAIL",
                                ReferenceId = value
                            }
                        };

                        Policy.PaymentMethods.Add(pm);
                    }
                }
            }
        }

        [JsonIgnore]
        public decimal DepositAmount
        {
            get
            {
                // The amount is stored as a string. Parsing uses the invariant culture, and so does
                // ToString in the setter.
                if (Policy.Deposit?.Amount?.Value != null)
                {
                    return decimal.Parse(Policy.Deposit.Amount.Value, CultureInfo.InvariantCulture);
                }

                // A missing deposit, amount or value reads as zero.
                return decimal.Zero;
            }

            // Only positive amounts are stored, creating Deposit and Amount as needed; zero or a
            // negative value leaves the policy unchanged, so a deposit cannot be cleared here.
            // Example: 12.50m is stored as "12.50".
            set
            {
                if (value > decimal.Zero)
                {
                    if (Policy.Deposit == null)
                    {
                        Policy.Deposit = new Deposit();
                    }
                    if (Policy.Deposit.Amount == null)
                    {
                        Policy.Deposit.Amount = new Amount();
                    }

                    Policy.Deposit.Amount.Value = value.ToString(CultureInfo.InvariantCulture);
                }
            }
        }

        [JsonIgnore]
        public int HoursToDeposit
        {
            get
            {
                if (Policy.Deposit?.DueIn?.Value != null)
                {
                    return Policy.Deposit.DueIn.Value;
                }

                return 0;
            }

            // As with DepositAmount, only positive values are stored. A newly created DueIn gets
            // the unit HOUR; an existing DueIn keeps its own unit and only its Value changes.
            set
            {
                if (value > 0)
                {
                    if (Policy.Deposit == null)
                    {
                        Policy.Deposit = new Deposit();
                    }
                    if (Policy.Deposit.DueIn == null)
                    {
                        Policy.Deposit.DueIn = new TimeDuration
                        {
                            Unit = $"{TimeDurationUnitEnum.HOUR}"
                        };
                    }

                    Policy.Deposit.DueIn.Value = value;
                }
            }
        }

        [JsonIgnore]
        public int DaysToFullPayment
        {
            get
            {
                if (Policy.FullPaymentDueIn?.Value != null)
                {
                    return Policy.FullPaymentDueIn.Value;
                }

                return 0;
            }

            // Only positive values are stored; a newly created FullPaymentDueIn gets the unit DAY,
            // while an existing one keeps its unit.
            set
            {
                if (value > 0)
                {
                    if (Policy.Deposit == null)
                    {
                        Policy.Deposit = new Deposit();
                    }
                    if (Policy.FullPaymentDueIn == null)
                    {
                        Policy.FullPaymentDueIn = new TimeDuration
                        {
                            Unit = $"{TimeDurationUnitEnum.DAY}"
                        };
                    }

                    Policy.FullPaymentDueIn.Value = value;
                }
            }
        }

        [JsonIgnore]
        public string? PolicyDesc
        {
            get => Policy.Description;
            set => Policy.Description = value;
        }

        /// <summary>
        /// A plain count kept next to the policy; nothing in this class updates it.
        /// </summary>
        public long CountofListings { get; set; }
    }
}
