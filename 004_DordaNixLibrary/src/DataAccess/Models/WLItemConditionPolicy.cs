/*
 * Converts an item condition policy response from the eBay metadata API into this library's own
 * model: one WLItemConditionPolicy per source policy, holding its conditions, their descriptors,
 * each descriptor's constraint and values, and each value's constraints. A single static factory
 * walks the source tree from the top down and builds new objects and collections at each level,
 * treating a null source collection as empty. Each class keeps JSON members it has no property for
 * in an AdditionalProperties dictionary, which Newtonsoft fills and writes back through
 * JsonExtensionData.
 */
using Newtonsoft.Json;
using DordaNix.Library.eBayApi.MetadataApi;

namespace DordaNix.Library.DataAccess.Models
{
    public class WLItemConditionPolicy : BaseModel
    {
        /// <summary>
        /// Backing field for AdditionalProperties; it stays null until the property is first read
        /// or set.
        /// </summary>
        private IDictionary<string, object>? _additionalProperties;

        public string CategoryId { get; set; } = string.Empty;

        public string CategoryTreeId { get; set; } = string.Empty;

        public ICollection<WLItemCondition> ItemConditions { get; set; } = new List<WLItemCondition>();

        public bool ItemConditionRequired { get; set; }

        /// <summary>
        /// Newtonsoft puts each JSON member with no matching property here when reading and writes
        /// the entries back as ordinary members when writing. The getter creates an empty
        /// dictionary on first access, so callers never get null, even after assigning null.
        /// </summary>
        [JsonExtensionData]
        public IDictionary<string, object> AdditionalProperties
        {
            get => _additionalProperties ?? (_additionalProperties = new Dictionary<string, object>());
            set => _additionalProperties = value;
        }
        
        /// <summary>
        /// Builds the list in source order. A null ItemConditionPolicies gives an empty list, and a
        /// policy with null ItemConditions is still included, with no conditions. Example: a
        /// response with two policies, the first holding three conditions, gives a list of two, the
        /// first with three WLItemCondition entries.
        /// </summary>
        public static List<WLItemConditionPolicy> CreateFromItemConditionPolicyResponse(ItemConditionPolicyResponse itemConditionPolicyResponse)
        {
            var output = new List<WLItemConditionPolicy>();

            if (itemConditionPolicyResponse.ItemConditionPolicies == null)
            {
                var wLItemConditionPolicy = new WLItemConditionPolicy();
                wLItemConditionPolicy.ItemConditions = new List<WLItemCondition>();
                return output;
            }

            foreach (var itemConditionPolicy in itemConditionPolicyResponse.ItemConditionPolicies)
            {
                // Scalar fields are copied one to one; ItemConditions starts as a new list so the
                // loop below can add to it.
                var wLItemConditionPolicy = new WLItemConditionPolicy
                {
                    CategoryId = itemConditionPolicy.CategoryId,
                    CategoryTreeId = itemConditionPolicy.CategoryTreeId,
                    ItemConditionRequired = itemConditionPolicy.ItemConditionRequired,
                    ItemConditions = new List<WLItemCondition>()
                };

                if (itemConditionPolicy.ItemConditions != null)
                {
                    foreach (var itemCondition in itemConditionPolicy.ItemConditions)
                    {
                        // ConditionDescriptors starts empty and is filled further down, after the
                        // condition is already in the policy's list; it is the same list object,
                        // so later additions are still seen through the policy.
                        var wLItemCondition = new WLItemCondition
                        {
                            ConditionDescription = itemCondition.ConditionDescription,
                            ConditionDescriptors = new List<WLItemConditionDescriptor>(),
                            ConditionHelpText = itemCondition.ConditionHelpText,
                            ConditionId = itemCondition.ConditionId,
                            Usage = itemCondition.Usage,
                            AdditionalProperties = wLItemConditionPolicy.AdditionalProperties
                        };
                        wLItemConditionPolicy.ItemConditions.Add(wLItemCondition);

                        if (itemCondition.ConditionDescriptors != null)
                        {
                            foreach (var conditionDescriptor in itemCondition.ConditionDescriptors)
                            {
                                // ConditionDescriptorValues has to be set here because the class
                                // gives it no default.
                                var wLConditionDescriptor = new WLItemConditionDescriptor
                                {
                                    ConditionDescriptorHelpText = conditionDescriptor.ConditionDescriptorHelpText,
                                    ConditionDescriptorId = conditionDescriptor.ConditionDescriptorId,
                                    ConditionDescriptorName = conditionDescriptor.ConditionDescriptorName,
                                    ConditionDescriptorValues = new List<WLItemConditionDescriptorValue>(),
                                    AdditionalProperties = conditionDescriptor.AdditionalProperties
                                };

                                // A source without a constraint leaves
                                // ConditionDescriptorConstraint null, so readers must test for
                                // null before using it.
                                if (conditionDescriptor.ConditionDescriptorConstraint != null)
                                {
                                    wLConditionDescriptor.ConditionDescriptorConstraint = new WLItemConditionDescriptorConstraint
                                    {
                                        ApplicableToConditionDescriptorIds = conditionDescriptor.ConditionDescriptorConstraint.ApplicableToConditionDescriptorIds,
                                        Cardinality = conditionDescriptor.ConditionDescriptorConstraint.Cardinality,
                                        DefaultConditionDescriptorValueId = conditionDescriptor.ConditionDescriptorConstraint.DefaultConditionDescriptorValueId,
                                        MaxLength = conditionDescriptor.ConditionDescriptorConstraint.MaxLength,
                                        Mode = conditionDescriptor.ConditionDescriptorConstraint.Mode,
                                        Usage = conditionDescriptor.ConditionDescriptorConstraint.Usage,
                                        AdditionalProperties = conditionDescriptor.ConditionDescriptorConstraint.AdditionalProperties
                                    };
                                }

                                if (conditionDescriptor.ConditionDescriptorValues != null)
                                {
                                    foreach (var conditionDescriptorValue in conditionDescriptor.ConditionDescriptorValues)
                                    {
                                        // Both inner collections are created empty first, so a
                                        // value whose source lists are null ends up with empty
                                        // lists rather than nulls.
                                        var newValue = new WLItemConditionDescriptorValue
                                        {
                                            ConditionDescriptorValueAdditionalHelpText = new List<string>(),
                                            ConditionDescriptorValueConstraints = new List<WLItemConditionDescriptorValueConstraint>(),
                                            ConditionDescriptorValueHelpText = conditionDescriptorValue.ConditionDescriptorValueHelpText,
                                            ConditionDescriptorValueId = conditionDescriptorValue.ConditionDescriptorValueId,
                                            ConditionDescriptorValueName = conditionDescriptorValue.ConditionDescriptorValueName,
                                            AdditionalProperties = conditionDescriptorValue.AdditionalProperties
                                        };

                                        if (conditionDescriptorValue.ConditionDescriptorValueAdditionalHelpText != null)
                                        {
                                            // Help text lines are added one by one, keeping their
                                            // source order.
                                            foreach (var conditionDescriptorValueAdditionalHelpText in 
                                                conditionDescriptorValue.ConditionDescriptorValueAdditionalHelpText)
                                            {
                                                newValue.ConditionDescriptorValueAdditionalHelpText.Add(conditionDescriptorValueAdditionalHelpText);
                                            }
                                        }

                                        if (conditionDescriptorValue.ConditionDescriptorValueConstraints != null)
                                        {
                                            foreach (var conditionDescriptorValueConstraint in 
                                                conditionDescriptorValue.ConditionDescriptorValueConstraints)
                                            {
                                                // Each value constraint gets its own new id list,
                                                // filled from the source when that list is present
                                                // and left empty otherwise.
                                                var newValueConstraint = new WLItemConditionDescriptorValueConstraint
                                                {
                                                    ApplicableToConditionDescriptorId = conditionDescriptorValueConstraint.ApplicableToConditionDescriptorId,
                                                    ApplicableToConditionDescriptorValueIds = new List<string>(),
                                                    AdditionalProperties = conditionDescriptorValueConstraint.AdditionalProperties
                                                };

                                                if (conditionDescriptorValueConstraint.ApplicableToConditionDescriptorValueIds != null)
                                                {
                                                    foreach (var applicableToConditionDescriptorValueID in 
                                                        conditionDescriptorValueConstraint.ApplicableToConditionDescriptorValueIds )
                                                    {
                                                        newValueConstraint.ApplicableToConditionDescriptorValueIds.Add(applicableToConditionDescriptorValueID);
                                                    }
                                                }

                                                newValue.ConditionDescriptorValueConstraints.Add(newValueConstraint);
                                            }
                                        }

                                        // The value joins the descriptor only once its help text
                                        // and constraints are in place.
                                        wLConditionDescriptor.ConditionDescriptorValues.Add(newValue);
                                    }
                                }

                                // The descriptor is attached after its values are built; the
                                // condition itself was attached to the policy earlier.
                                wLItemCondition.ConditionDescriptors.Add(wLConditionDescriptor);
                            }
                        }
                    }
                }

                output.Add(wLItemConditionPolicy);
            }

            return output;
        }
    }

    /// <summary>
    /// One condition a policy allows, with its descriptors; ConditionDescription and ConditionId
    /// start empty, while ConditionHelpText and Usage have no default and are null on a new
    /// instance.
    /// </summary>
    public class WLItemCondition
    {
        private IDictionary<string, object>? _additionalProperties;

        public string ConditionDescription { get; set; } = string.Empty;

        public ICollection<WLItemConditionDescriptor> ConditionDescriptors { get; set; } = new List<WLItemConditionDescriptor>();

        public string ConditionHelpText { get; set; }

        public string ConditionId { get; set; } = string.Empty;

        public string Usage { get; set; }

        [JsonExtensionData]
        public IDictionary<string, object> AdditionalProperties
        {
            get => _additionalProperties ?? (_additionalProperties = new Dictionary<string, object>());
            set => _additionalProperties = value;
        }
    }

    /// <summary>
    /// Unlike ConditionDescriptors on WLItemCondition, ConditionDescriptorValues has no default and
    /// is null on a new instance until assigned.
    /// </summary>
    public class WLItemConditionDescriptor
    {
        private IDictionary<string, object>? _additionalProperties;

        public WLItemConditionDescriptorConstraint? ConditionDescriptorConstraint { get; set; }

        public string ConditionDescriptorHelpText { get; set; }

        public string ConditionDescriptorId { get; set; } = string.Empty;

        public string ConditionDescriptorName { get; set; } = string.Empty;

        public ICollection<WLItemConditionDescriptorValue> ConditionDescriptorValues { get; set; }

        [JsonExtensionData]
        public IDictionary<string, object> AdditionalProperties
        {
            get => _additionalProperties ?? (_additionalProperties = new Dictionary<string, object>());
            set => _additionalProperties = value;
        }
    }

    /// <summary>
    /// Rules for a descriptor as given by the source; MaxLength is a plain int and reads 0 when
    /// never set.
    /// </summary>
    public class WLItemConditionDescriptorConstraint
    {
        private IDictionary<string, object>? _additionalProperties;

        public ICollection<string>? ApplicableToConditionDescriptorIds { get; set; }

        public string Cardinality { get; set; }

        public string DefaultConditionDescriptorValueId { get; set; }

        public int MaxLength { get; set; }

        public string Mode { get; set; }

        public string Usage { get; set; }

        [JsonExtensionData]
        public IDictionary<string, object> AdditionalProperties
        {
            get => _additionalProperties ?? (_additionalProperties = new Dictionary<string, object>());
            set => _additionalProperties = value;
        }
    }

    /// <summary>
    /// One allowed value of a descriptor; both collections lack defaults and are null until
    /// assigned, which the factory above always does.
    /// </summary>
    public class WLItemConditionDescriptorValue
    {
        private IDictionary<string, object>? _additionalProperties;

        public ICollection<string> ConditionDescriptorValueAdditionalHelpText { get; set; }

        public ICollection<WLItemConditionDescriptorValueConstraint> ConditionDescriptorValueConstraints { get; set; }

        public string ConditionDescriptorValueHelpText { get; set; }

        public string ConditionDescriptorValueId { get; set; } = string.Empty;

        public string ConditionDescriptorValueName { get; set; } = string.Empty;

        [JsonExtensionData]
        public IDictionary<string, object> AdditionalProperties
        {
            get => _additionalProperties ?? (_additionalProperties = new Dictionary<string, object>());
            set => _additionalProperties = value;
        }
    }

    /// <summary>
    /// Ties a value to another descriptor and some of its value ids; the id list is nullable and
    /// can be null on objects the factory did not build.
    /// </summary>
    public class WLItemConditionDescriptorValueConstraint
    {
        private IDictionary<string, object>? _additionalProperties;

        public string ApplicableToConditionDescriptorId { get; set; } = string.Empty;

        public ICollection<string>? ApplicableToConditionDescriptorValueIds { get; set; }

        [JsonExtensionData]
        public IDictionary<string, object> AdditionalProperties
        {
            get => _additionalProperties ?? (_additionalProperties = new Dictionary<string, object>());
            set => _additionalProperties = value;
        }
    }
}
