using System.Collections.Generic;
using Newtonsoft.Json;

namespace DordaNix.Library.eBayApi.TaxonomyApi
{
    /// <summary>
    /// The answer of the Taxonomy API get_item_aspects_for_category call.
    /// </summary>
    public partial class AspectMetadata
    {
        [JsonProperty("aspects")] public List<Aspect> Aspects { get; set; }
    }

    public partial class Aspect
    {
        [JsonProperty("localizedAspectName")] public string LocalizedAspectName { get; set; }
        [JsonProperty("aspectConstraint")] public AspectConstraint AspectConstraint { get; set; }
        [JsonProperty("aspectValues")] public List<AspectValue> AspectValues { get; set; }
    }

    public partial class AspectConstraint
    {
        [JsonProperty("aspectDataType")] public string AspectDataType { get; set; }
        [JsonProperty("aspectEnabledForVariations")] public bool AspectEnabledForVariations { get; set; }
        [JsonProperty("aspectFormat")] public string AspectFormat { get; set; }
        [JsonProperty("aspectMaxLength")] public int AspectMaxLength { get; set; }
        [JsonProperty("aspectMode")] public string AspectMode { get; set; }
        [JsonProperty("aspectRequired")] public bool AspectRequired { get; set; }
        [JsonProperty("itemToAspectCardinality")] public string ItemToAspectCardinality { get; set; }
    }

    public partial class AspectValue
    {
        [JsonProperty("localizedValue")] public string LocalizedValue { get; set; }
    }
}
