// eBay REST API models (JSON names as eBay spells them); only the members this library uses.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DordaNix.Library.eBayApi.MetadataApi
{
    public partial class ItemConditionPolicyResponse
    {
        [JsonProperty("itemConditionPolicies")] public List<ItemConditionPolicy> ItemConditionPolicies { get; set; }
    }

    public partial class ItemConditionPolicy
    {
        [JsonProperty("categoryId")] public string CategoryId { get; set; }
        [JsonProperty("categoryTreeId")] public string CategoryTreeId { get; set; }
        [JsonProperty("itemConditionRequired")] public bool ItemConditionRequired { get; set; }
        [JsonProperty("itemConditions")] public List<ItemCondition> ItemConditions { get; set; }
    }

    public partial class ItemCondition
    {
        [JsonProperty("conditionDescription")] public string ConditionDescription { get; set; }
        [JsonProperty("conditionDescriptors")] public ICollection<ItemConditionDescriptor> ConditionDescriptors { get; set; }
        [JsonProperty("conditionHelpText")] public string ConditionHelpText { get; set; }
        [JsonProperty("conditionId")] public string ConditionId { get; set; }
        [JsonProperty("usage")] public string Usage { get; set; }
        [JsonExtensionData] public IDictionary<string, object> AdditionalProperties { get; set; } = new Dictionary<string, object>();
    }

    public partial class ItemConditionDescriptor
    {
        [JsonProperty("conditionDescriptorConstraint")] public ItemConditionDescriptorConstraint ConditionDescriptorConstraint { get; set; }
        [JsonProperty("conditionDescriptorHelpText")] public string ConditionDescriptorHelpText { get; set; }
        [JsonProperty("conditionDescriptorId")] public string ConditionDescriptorId { get; set; }
        [JsonProperty("conditionDescriptorName")] public string ConditionDescriptorName { get; set; }
        [JsonProperty("conditionDescriptorValues")] public ICollection<ItemConditionDescriptorValue> ConditionDescriptorValues { get; set; }
        [JsonExtensionData] public IDictionary<string, object> AdditionalProperties { get; set; } = new Dictionary<string, object>();
    }

    public partial class ItemConditionDescriptorConstraint
    {
        [JsonProperty("applicableToConditionDescriptorIds")] public ICollection<string> ApplicableToConditionDescriptorIds { get; set; }
        [JsonProperty("cardinality")] public string Cardinality { get; set; }
        [JsonProperty("defaultConditionDescriptorValueId")] public string DefaultConditionDescriptorValueId { get; set; }
        [JsonProperty("maxLength")] public int MaxLength { get; set; }
        [JsonProperty("mode")] public string Mode { get; set; }
        [JsonProperty("usage")] public string Usage { get; set; }
        [JsonExtensionData] public IDictionary<string, object> AdditionalProperties { get; set; } = new Dictionary<string, object>();
    }

    public partial class ItemConditionDescriptorValue
    {
        [JsonProperty("conditionDescriptorValueAdditionalHelpText")] public ICollection<string> ConditionDescriptorValueAdditionalHelpText { get; set; }
        [JsonProperty("conditionDescriptorValueConstraints")] public ICollection<ItemConditionDescriptorValueConstraint> ConditionDescriptorValueConstraints { get; set; }
        [JsonProperty("conditionDescriptorValueHelpText")] public string ConditionDescriptorValueHelpText { get; set; }
        [JsonProperty("conditionDescriptorValueId")] public string ConditionDescriptorValueId { get; set; }
        [JsonProperty("conditionDescriptorValueName")] public string ConditionDescriptorValueName { get; set; }
        [JsonExtensionData] public IDictionary<string, object> AdditionalProperties { get; set; } = new Dictionary<string, object>();
    }

    public partial class ItemConditionDescriptorValueConstraint
    {
        [JsonProperty("applicableToConditionDescriptorId")] public string ApplicableToConditionDescriptorId { get; set; }
        [JsonProperty("applicableToConditionDescriptorValueIds")] public ICollection<string> ApplicableToConditionDescriptorValueIds { get; set; }
        [JsonExtensionData] public IDictionary<string, object> AdditionalProperties { get; set; } = new Dictionary<string, object>();
    }
}
