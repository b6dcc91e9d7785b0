using System.Globalization;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Types;

namespace DordaNix.Library.DataAccess.CosmosDb
{
    public partial class CosmosDbManager
    {
        private static readonly string[] variationSearchFields = ["Sku", "Upc", "Isbn", "Ean", "Mpn"];

        /// <summary>
        /// " AND (...)" for the search conditions (empty when none apply), joined with AND when
        /// MustSatisfyAllConditions is set, otherwise with OR; values go in as parameters. As in the
        /// desktop manager a condition without a value is skipped (IsNull and IsNotNull need none),
        /// ranges and Between (bounds excluded) compare the field itself, and the word operators match
        /// everything. Listing searches read VariationSku/Upc/Isbn/Ean/Mpn from the variations and text
        /// "CF:Name" fields from the custom fields, and text matching follows CaseSensitiveSearch (a
        /// case-insensitive EqualTo matches text containing the value). Sales searches match text
        /// ignoring case and, when includeArchived is false, also require unarchived sales.
        /// </summary>
        private static string BuildSearchConditions(SearchModel searchModel, bool? includeArchived, bool forListings, Dictionary<string, object> parameters)
        {
            var clauses = new List<string>();
            if (!forListings && includeArchived == false)
            {
                clauses.Add("c.IsArchived = false");
            }
            for (var i = 0; i < searchModel.SearchConditions.Count; i++)
            {
                var condition = searchModel.SearchConditions[i];
                var value = condition.StartingFieldValue;
                if (condition.Operator is not (OperationEnum.IsNull or OperationEnum.IsNotNull) && string.IsNullOrWhiteSpace(value))
                {
                    continue;
                }
                var isText = condition.DataType is DataTypeEnum.String or DataTypeEnum.Memo or DataTypeEnum.DirPath or DataTypeEnum.Url or DataTypeEnum.PictureUrl;
                var isRange = condition.Operator is OperationEnum.LessThan or OperationEnum.LessThanEqualTo or OperationEnum.GreaterThan or OperationEnum.GreaterThanEqualTo or OperationEnum.Between;
                var fieldName = condition.FieldName ?? "";
                var variationField = variationSearchFields.FirstOrDefault(f => fieldName.Equals("Variation" + f, StringComparison.OrdinalIgnoreCase));
                var p = $"@search{i}";
                string field;
                if (forListings && !isRange && isText && fieldName.StartsWith("CF:"))
                {
                    field = "cf.Value";
                    parameters[p + "name"] = fieldName.Replace("CF:", "");
                }
                else if (forListings && !isRange && variationField != null)
                {
                    field = "v." + variationField.ToUpperInvariant();
                }
                else if (fieldName.Split('.').All(safeIdentifierRegex.IsMatch))
                {
                    field = "c." + fieldName;
                }
                else
                {
                    // A name that is no plain field path cannot go into the query text.
                    continue;
                }

                var ignoreCase = forListings && condition.CaseSensitiveSearch ? "false" : "true";
                var negate = condition.Operator is OperationEnum.NotEqualTo or OperationEnum.DoesNotContain or OperationEnum.NotStartingWith or OperationEnum.NotEndingWith or OperationEnum.NOTIN;
                var guard = "IS_DEFINED";
                string expression;
                switch (condition.Operator)
                {
                    case OperationEnum.EqualTo or OperationEnum.NotEqualTo when forListings && isText && !condition.CaseSensitiveSearch:
                    case OperationEnum.Contains or OperationEnum.DoesNotContain or OperationEnum.StartingWith or OperationEnum.NotStartingWith or OperationEnum.EndingWith or OperationEnum.NotEndingWith:
                        var function = condition.Operator is OperationEnum.StartingWith or OperationEnum.NotStartingWith ? "STARTSWITH"
                            : condition.Operator is OperationEnum.EndingWith or OperationEnum.NotEndingWith ? "ENDSWITH" : "CONTAINS";
                        expression = $"{function}({field}, {p}, {ignoreCase})";
                        guard = "IS_STRING";
                        parameters[p] = value!;
                        break;
                    case OperationEnum.EqualTo or OperationEnum.NotEqualTo or OperationEnum.LessThan or OperationEnum.LessThanEqualTo or OperationEnum.GreaterThan or OperationEnum.GreaterThanEqualTo:
                        var comparison = condition.Operator switch
                        {
                            OperationEnum.LessThan => "<",
                            OperationEnum.LessThanEqualTo => "<=",
                            OperationEnum.GreaterThan => ">",
                            OperationEnum.GreaterThanEqualTo => ">=",
                            _ => "="
                        };
                        expression = $"{field} {comparison} {p}";
                        parameters[p] = SearchValue(condition.DataType, value!);
                        break;
                    case OperationEnum.Between:
                        expression = $"({field} > {p} AND {field} < {p}end)";
                        parameters[p] = SearchValue(condition.DataType, value!);
                        parameters[p + "end"] = SearchValue(condition.DataType, condition.EndingFieldValue ?? "");
                        break;
                    case OperationEnum.IsNull:
                        expression = $"(NOT IS_DEFINED({field}) OR IS_NULL({field}) OR (IS_STRING({field}) AND {field} = ''))";
                        break;
                    case OperationEnum.IsNotNull:
                        expression = $"(IS_DEFINED({field}) AND NOT IS_NULL({field}) AND NOT (IS_STRING({field}) AND {field} = ''))";
                        break;
                    case OperationEnum.IN or OperationEnum.NOTIN:
                        expression = $"ARRAY_CONTAINS({p}, {field})";
                        parameters[p] = value!.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(v => SearchValue(condition.DataType, v)).ToList();
                        break;
                    default:
                        expression = "true";
                        break;
                }

                if (field.StartsWith("v."))
                {
                    // Any variation satisfying the condition matches; for the negated operators, none may.
                    clauses.Add($"{(negate ? "NOT " : "")}EXISTS(SELECT VALUE v FROM v IN c.Variations WHERE {expression})");
                    continue;
                }
                if (negate)
                {
                    // As in the desktop manager a negated condition also matches a missing value.
                    expression = $"NOT ({guard}({field}) AND {expression})";
                }
                clauses.Add(field.StartsWith("cf.")
                    ? $"EXISTS(SELECT VALUE cf FROM cf IN c.CustomFields WHERE cf.Name = {p}name AND {expression})"
                    : expression);
            }
            return clauses.Count == 0 ? "" : $" AND ({string.Join(searchModel.MustSatisfyAllConditions ? " AND " : " OR ", clauses)})";
        }

        /// <summary>
        /// A search value in the condition's data type: numbers and booleans that parse go in typed,
        /// anything else as text.
        /// </summary>
        private static object SearchValue(DataTypeEnum dataType, string value) => dataType switch
        {
            DataTypeEnum.Boolean when bool.TryParse(value, out var flag) => flag,
            DataTypeEnum.Number or DataTypeEnum.Decimal or DataTypeEnum.Amount or DataTypeEnum.Quantity or DataTypeEnum.Percentage
                when decimal.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out var number) => number,
            _ => value
        };
    }
}
