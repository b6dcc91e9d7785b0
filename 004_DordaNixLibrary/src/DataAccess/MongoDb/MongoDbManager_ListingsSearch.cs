/*
 * Turns a search model's list of conditions into one MongoDB filter over Listing documents, and
 * separately works out which mandatory listing fields are absent from a list of properties to
 * fetch. The filter builder walks the conditions in input order. For each one it decides from the
 * data type whether text matching applies, then resolves the target path to a variation code path,
 * a custom field, or the raw field name. It builds an operator-specific filter and appends it to a
 * list, and after the loop joins that list with And or Or according to MustSatisfyAllConditions.
 * The two static methods share no state.
 */
namespace DordaNix.Library.DataAccess.MongoDb
{
    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    using System.Dynamic;
    using System.Linq;
    using System.Net.Http;
    using System.Runtime.InteropServices;
    using System.Security.Cryptography;
    using System.Text.RegularExpressions;
    using global::MongoDB.Bson;
    using global::MongoDB.Driver;
    using Newtonsoft.Json;
    using DordaNix.Library.DataAccess.Models;
    using DordaNix.Library.DataAccess.Models.Shared;
    using DordaNix.Library.Types;
    using MongoDB.Bson.Serialization;

    public partial class MongoDbManager : IDbManager
    {
        internal static FilterDefinition<Listing> BuildWhereClauseForListingsSearch(DordaNix.Library.DataAccess.Models.Shared.SearchModel searchModel, bool? includeArchived)
        {
            if (searchModel == null || searchModel.SearchConditions == null)
            {
                // An empty filter renders as {} and places no restriction on the query, so a
                // missing model or condition list matches every listing.
                return Builders<Listing>.Filter.Empty;
            }

            // Dotted paths reach into the Variations array. MongoDB matches such a path when any
            // array element's sub-field matches, so one variation carrying the code is enough to
            // select the listing.
            const string variationSkuField = "Variations.SKU";
            const string variationUpcField = "Variations.UPC";
            const string variationIsbnField = "Variations.ISBN";
            const string variationEanField = "Variations.EAN";
            const string variationMpnField = "Variations.MPN";
            // Custom fields are held as Name/Value entries. A CF: condition tests the name path
            // for equality and then applies the operator to the value path.
            const string cfNameField = "CustomFields.Name";
            const string cfValueField = "CustomFields.Value";


            // Reassigned for every condition before its operator is applied, then appended to
            // orClause.
            FilterDefinition<Listing> whereClause;
            var cfName = string.Empty;

            // Holds one filter per kept condition. The list is joined with And or Or only after
            // the loop, depending on MustSatisfyAllConditions.
            var orClause = new List<FilterDefinition<Listing>>();

            foreach (var condition in searchModel.SearchConditions)
            {
                // Reset on every pass so that a custom-field name taken from an earlier condition
                // cannot carry over into this one.
                cfName = string.Empty;
                var useCaseInsensitiveOption = false;

                // Only these text-like types switch EqualTo and NotEqualTo to the case-flag-driven
                // branches. Every other type uses plain Eq or Ne for those two operators.
                if (condition.DataType == DataTypeEnum.String || condition.DataType == DataTypeEnum.PictureUrl ||
                    condition.DataType == DataTypeEnum.DirPath || condition.DataType == DataTypeEnum.Memo ||
                    condition.DataType == DataTypeEnum.Url)
                {
                    useCaseInsensitiveOption = true;
                }

                // The CF: prefix is recognised only for the text-like types above. Example:
                // 'CF:Color' gives cfName 'Color'. Replace strips every occurrence of 'CF:', not
                // only the leading one.
                if (useCaseInsensitiveOption && condition.FieldName.StartsWith("CF:"))
                {
                    cfName = condition.FieldName.Replace("CF:", string.Empty);
                }

                string fieldName;
                // The aliases are compared ignoring case under the current culture, so
                // 'variationsku' maps as well. Any other name leaves fieldName null, and each
                // operator branch then falls back to cfName and finally to the raw FieldName.
                if (condition.FieldName.Equals("VariationSku", StringComparison.CurrentCultureIgnoreCase))
                {
                    fieldName = variationSkuField;
                }
                else if (condition.FieldName.Equals("VariationUpc", StringComparison.CurrentCultureIgnoreCase))
                {
                    fieldName = variationUpcField;
                }
                else if (condition.FieldName.Equals("VariationIsbn", StringComparison.CurrentCultureIgnoreCase))
                {
                    fieldName = variationIsbnField;
                }
                else if (condition.FieldName.Equals("VariationEan", StringComparison.CurrentCultureIgnoreCase))
                {
                    fieldName = variationEanField;
                }
                else if (condition.FieldName.Equals("VariationMpn", StringComparison.CurrentCultureIgnoreCase))
                {
                    fieldName = variationMpnField;
                }
                else
                {
                    fieldName = null;
                }


                // A blank or whitespace-only value drops the condition entirely, so it adds
                // nothing to orClause. Only the two null-check operators are built without a
                // value.
                if (condition.Operator != OperationEnum.IsNull && condition.Operator != OperationEnum.IsNotNull &&
                    string.IsNullOrWhiteSpace(condition.StartingFieldValue))
                {
                    continue;
                }

                // Starting from Empty means an operator with no case below still yields a
                // match-all filter. The NotEqualTo variation branch also relies on this when it
                // combines with &=.
                whereClause = Builders<Listing>.Filter.Empty;

                // Regex.Escape makes the user's text literal inside every pattern below. For
                // example 'a.b' becomes 'a\.b' and matches only a real dot, not any character.
                var patternValue = condition.StartingFieldValue == null
                    ? null
                    : Regex.Escape(condition.StartingFieldValue);

                // Every case that has target branches tries them in the same order: variation path
                // first, then custom field (name AND value), then the raw FieldName.
                switch (condition.Operator)
                {
                    case OperationEnum.EqualTo:
                            // For text types the case flag picks between exact Eq and an anchored
                            // regex. Non-text types skip both and use the Eq in the else branch.
                            if (useCaseInsensitiveOption)
                            {
                                if (condition.CaseSensitiveSearch)
                                {
                                    // case sensitive search option, using an exact match
                                    if (!string.IsNullOrWhiteSpace(fieldName))
                                    {
                                        whereClause = Builders<Listing>.Filter.Eq(fieldName, condition.StartingFieldValue);
                                    }
                                    else if (!string.IsNullOrWhiteSpace(cfName))
                                    {
                                        whereClause =
                                            Builders<Listing>.Filter.Eq(cfNameField, cfName);
                                        whereClause &=
                                            Builders<Listing>.Filter.Eq(cfValueField,
                                                condition.StartingFieldValue);
                                    }
                                    else
                                    {
                                        // The condition's FieldName is used unchanged as the
                                        // document path.
                                        whereClause = Builders<Listing>.Filter.Eq(condition.FieldName, condition.StartingFieldValue);
                                    }
                                }
                                else
                                {
                                    // case insensitive search option, using the '$regex' operator
                                    if (!string.IsNullOrWhiteSpace(fieldName))
                                    {
                                        // Here CaseSensitiveSearch is always false, so the option
                                        // is always "i". The pattern is anchored at both ends, so
                                        // only a whole-value match passes. For example, "red"
                                        // matches "RED" but not "Bored".
                                        whereClause = Builders<Listing>.Filter.Regex(fieldName, new BsonRegularExpression("^" + patternValue + "$", condition.CaseSensitiveSearch ? "" : "i"));
                                    }
                                    else if (!string.IsNullOrWhiteSpace(cfName))
                                    {
                                        // Only the value side is matched through the regex. The
                                        // custom-field name is still compared exactly, so a
                                        // condition on 'CF:color' does not match a field named
                                        // 'Color'.
                                        whereClause =
                                            Builders<Listing>.Filter.Eq(cfNameField, cfName);
                                        whereClause &= Builders<Listing>.Filter.Regex(cfValueField,new BsonRegularExpression("^" + patternValue + "$", condition.CaseSensitiveSearch ? "" : "i"));
                                    }
                                    else
                                    {
                                        whereClause = Builders<Listing>.Filter.Regex(condition.FieldName, new BsonRegularExpression("^" + patternValue + "$", condition.CaseSensitiveSearch ? "" : "i"));
                                    }
                                }
                            }
                            else
                            {
                                // Non-text types compare against the value as a string with no
                                // conversion to the field's data type, so only stored values equal
                                // to that string match.
                                whereClause = Builders<Listing>.Filter.Eq(condition.FieldName, condition.StartingFieldValue);
                            }
                        break;
                    // Mirrors EqualTo, using Ne for the case-sensitive path and Not around the
                    // anchored regex for the case-insensitive path.
                    case OperationEnum.NotEqualTo:
                            if (useCaseInsensitiveOption)
                            {
                                if (condition.CaseSensitiveSearch)
                                {
                                    if (!string.IsNullOrWhiteSpace(fieldName))
                                    {
                                        // On an array path, Ne holds only when no variation has
                                        // that exact value.
                                        whereClause = Builders<Listing>.Filter.Ne(fieldName, condition.StartingFieldValue);
                                    }
                                    else if (!string.IsNullOrWhiteSpace(cfName))
                                    {
                                        whereClause =
                                            Builders<Listing>.Filter.Eq(cfNameField, cfName);
                                        whereClause &=
                                            Builders<Listing>.Filter.Ne(cfValueField,
                                                condition.StartingFieldValue);
                                    }
                                    else
                                    {
                                        whereClause = Builders<Listing>.Filter.Ne(condition.FieldName, condition.StartingFieldValue);
                                    }
                                }
                                else
                                {
                                    if (!string.IsNullOrWhiteSpace(fieldName))
                                    {
                                        var nfilter = Builders<Listing>.Filter.Regex(fieldName, new BsonRegularExpression("^" + patternValue + "$", condition.CaseSensitiveSearch ? "" : "i"));
                                        // whereClause is still Empty at this point, so &= leaves
                                        // just the negated regex.
                                        whereClause &= Builders<Listing>.Filter.Not(nfilter);
                                    }
                                    else if (!string.IsNullOrWhiteSpace(cfName))
                                    {
                                        whereClause =
                                            Builders<Listing>.Filter.Eq(cfNameField, cfName);
                                        // The name test stays positive and only the value regex is
                                        // negated, so a listing without a custom field of this
                                        // name does not match at all.
                                        var nfilter = Builders<Listing>.Filter.Regex(cfValueField, new BsonRegularExpression("^" + patternValue + "$", condition.CaseSensitiveSearch ? "" : "i"));
                                        whereClause &= Builders<Listing>.Filter.Not(nfilter);
                                    }
                                    else
                                    {
                                        // A negated regex also matches listings in which the field
                                        // is absent, unlike the positive regex used for EqualTo.
                                        var nfilter = Builders<Listing>.Filter.Regex(condition.FieldName, new BsonRegularExpression("^" + patternValue + "$", condition.CaseSensitiveSearch ? "" : "i"));

                                        whereClause = Builders<Listing>.Filter.Not(nfilter);
                                    }
                                }
                            }
                            else
                            {
                                // Ne on a non-text field also passes listings where the field is
                                // missing.
                                whereClause = Builders<Listing>.Filter.Ne(condition.FieldName, condition.StartingFieldValue);
                            }
                        break;
                    case OperationEnum.LessThan:
                            // The range operators ignore the alias and CF: mapping and compare
                            // FieldName against the value string as given. When the stored field
                            // is a string, ordering is by characters, so '10' sorts before '9'.
                            whereClause = Builders<Listing>.Filter.Lt(condition.FieldName, condition.StartingFieldValue);
                        break;
                    case OperationEnum.LessThanEqualTo:
                            whereClause = Builders<Listing>.Filter.Lte(condition.FieldName, condition.StartingFieldValue);
                        break;
                    case OperationEnum.GreaterThan:
                            whereClause = Builders<Listing>.Filter.Gt(condition.FieldName, condition.StartingFieldValue);
                        break;
                    case OperationEnum.GreaterThanEqualTo:
                            whereClause = Builders<Listing>.Filter.Gte(condition.FieldName, condition.StartingFieldValue);
                        break;
                    case OperationEnum.Between:
                            // Both bounds are strict, so the endpoint values themselves are
                            // excluded. Example: between 'b' and 'd' matches 'c' but not 'b' or
                            // 'd'.
                            whereClause = Builders<Listing>.Filter.Gt(condition.FieldName, condition.StartingFieldValue) & Builders<Listing>.Filter.Lt(condition.FieldName, condition.EndingFieldValue);
                        break;
                    case OperationEnum.StartingWith:
                            // Anchored only at the start, and the trailing .* adds nothing to what
                            // matches. An empty option string makes the match case-sensitive.
                            // Example: 'Lamp' with option i matches 'lamp shade' but not 'desk
                            // lamp'.
                            var rgxStartingWith = new BsonRegularExpression(
                                        "^" + patternValue + ".*",
                                        condition.CaseSensitiveSearch ? "" : "i");

                            if (!string.IsNullOrWhiteSpace(fieldName))
                            {
                                whereClause = Builders<Listing>.Filter.Regex(fieldName, rgxStartingWith);
                            }
                            else if (!string.IsNullOrWhiteSpace(cfName))
                            {
                                whereClause =
                                    Builders<Listing>.Filter.Eq(cfNameField, cfName);
                                whereClause &=
                                    Builders<Listing>.Filter.Regex(cfValueField, rgxStartingWith);
                            }
                            else
                            {
                                whereClause = Builders<Listing>.Filter.Regex(condition.FieldName, rgxStartingWith);
                            }
                        break;
                    case OperationEnum.NotStartingWith:
                            // Uses the same pattern as StartingWith inside Not, so listings that
                            // lack the field also pass.
                            var rgxNotStartingWith = new BsonRegularExpression(
                                        "^" + patternValue + ".*",
                                        condition.CaseSensitiveSearch ? "" : "i");

                            if (!string.IsNullOrWhiteSpace(fieldName))
                            {
                                var filter = Builders<Listing>.Filter.Regex(fieldName, rgxNotStartingWith);
                                whereClause = Builders<Listing>.Filter.Not(filter);
                            }
                            else if (!string.IsNullOrWhiteSpace(cfName))
                            {
                                whereClause =
                                    Builders<Listing>.Filter.Eq(cfNameField, cfName);
                                var filter =  Builders<Listing>.Filter.Regex(cfValueField, rgxNotStartingWith);
                                whereClause &=Builders<Listing>.Filter.Not(filter);
                            }
                            else
                            {
                                var filter = Builders<Listing>.Filter.Regex(condition.FieldName, rgxNotStartingWith);
                                whereClause = Builders<Listing>.Filter.Not(filter);
                            }
                        break;
                    case OperationEnum.EndingWith:
                            // Anchored only at the end, and the parentheses just group the escaped
                            // text. Example: 'ware' with option i matches 'Hardware'.
                            var rgxEndingWith = new BsonRegularExpression(
                                "(" + patternValue + ")$",
                                condition.CaseSensitiveSearch ? "" : "i");

                            if (!string.IsNullOrWhiteSpace(fieldName))
                            {
                                whereClause = Builders<Listing>.Filter.Regex(fieldName, rgxEndingWith);
                            }
                            else if (!string.IsNullOrWhiteSpace(cfName))
                            {
                                whereClause =
                                    Builders<Listing>.Filter.Eq(cfNameField, cfName);
                                whereClause &=
                                    Builders<Listing>.Filter.Regex(cfValueField, rgxEndingWith);
                            }
                            else
                            {
                                whereClause = Builders<Listing>.Filter.Regex(condition.FieldName, rgxEndingWith);
                            }
                        break;
                    case OperationEnum.NotEndingWith:
                            // Uses the same pattern as EndingWith inside Not. As with the other
                            // negations, an absent field counts as not ending with the text.
                            var rgxNotEndingWith = new BsonRegularExpression(
                                "(" + patternValue + ")$",
                                condition.CaseSensitiveSearch ? "" : "i");

                            if (!string.IsNullOrWhiteSpace(fieldName))
                            {
                                var filter = Builders<Listing>.Filter.Regex(fieldName, rgxNotEndingWith);
                                whereClause = Builders<Listing>.Filter.Not(filter);
                            }
                            else if (!string.IsNullOrWhiteSpace(cfName))
                            {
                                whereClause =
                                    Builders<Listing>.Filter.Eq(cfNameField, cfName);
                                var filter = Builders<Listing>.Filter.Regex(cfValueField, rgxNotEndingWith);
                                whereClause &= Builders<Listing>.Filter.Not(filter);
                            }
                            else
                            {
                                var filter = Builders<Listing>.Filter.Regex(condition.FieldName, rgxNotEndingWith);
                                whereClause = Builders<Listing>.Filter.Not(filter);
                            }
                        break;
                    case OperationEnum.Contains:
                            // Unanchored, so the surrounding .* only repeat the default substring
                            // search. Example: 'oak' matches 'Cloak'.
                            var rgxContains = new BsonRegularExpression(
                                ".*" + patternValue + ".*",
                                condition.CaseSensitiveSearch ? "" : "i");

                            if (!string.IsNullOrWhiteSpace(fieldName))
                            {
                                whereClause = Builders<Listing>.Filter.Regex(fieldName, rgxContains);
                            }
                            else if (!string.IsNullOrWhiteSpace(cfName))
                            {
                                whereClause =
                                    Builders<Listing>.Filter.Eq(cfNameField, cfName);
                                whereClause &=
                                    Builders<Listing>.Filter.Regex(cfValueField, rgxContains);
                            }
                            else
                            {
                                whereClause = Builders<Listing>.Filter.Regex(condition.FieldName, rgxContains);
                            }
                            
                        break;
                    case OperationEnum.DoesNotContain:
                            // Uses the same substring pattern as Contains, negated. For an array
                            // path such as a variation code, the listing passes only if no element
                            // contains the text.
                            var rgxDeos = new BsonRegularExpression(
                                ".*" + patternValue + ".*",
                                condition.CaseSensitiveSearch ? "" : "i");

                            if (!string.IsNullOrWhiteSpace(fieldName))
                            {
                                var filter = Builders<Listing>.Filter.Regex(fieldName, rgxDeos);
                                whereClause = Builders<Listing>.Filter.Not(filter);
                            }
                            else if (!string.IsNullOrWhiteSpace(cfName))
                            {
                                whereClause =
                                    Builders<Listing>.Filter.Eq(cfNameField, cfName);
                                var filter = Builders<Listing>.Filter.Regex(cfValueField, rgxDeos);
                                whereClause &= Builders<Listing>.Filter.Not(filter);
                            }
                            else
                            {
                                var filter = Builders<Listing>.Filter.Regex(condition.FieldName, rgxDeos);
                                whereClause = Builders<Listing>.Filter.Not(filter);
                            }
                            break;
                    // In MongoDB, Eq with null also matches documents in which the field is
                    // missing. IsNull therefore catches empty strings, nulls and absent fields.
                    case OperationEnum.IsNull:
                            if (!string.IsNullOrWhiteSpace(fieldName))
                            {
                                whereClause = Builders<Listing>.Filter.Eq(fieldName, "") |
                                              Builders<Listing>.Filter.Eq(fieldName, (string)null);
                            }
                            else if (!string.IsNullOrWhiteSpace(cfName))
                            {
                                whereClause =
                                    Builders<Listing>.Filter.Eq(cfNameField, cfName);
                                // The whole right-hand side is built before &= applies, so this
                                // reads: name matches AND (value empty OR value null).
                                whereClause &=
                                    Builders<Listing>.Filter.Eq(cfValueField, "") |
                                    Builders<Listing>.Filter.Eq(cfValueField, (string)null);
                            }
                            else
                            {
                                whereClause = Builders<Listing>.Filter.Eq(condition.FieldName, "") |
                                              Builders<Listing>.Filter.Eq(condition.FieldName, (string)null);
                            }
                        break;
                    case OperationEnum.IsNotNull:
                            if (!string.IsNullOrWhiteSpace(fieldName))
                            {
                                // Ne with null excludes documents in which the field is missing,
                                // so only present, non-empty values pass.
                                whereClause = Builders<Listing>.Filter.Ne(fieldName, "") &
                                              Builders<Listing>.Filter.Ne(fieldName, (string)null);
                            }
                            else if (!string.IsNullOrWhiteSpace(cfName))
                            {
                                whereClause =
                                    Builders<Listing>.Filter.Eq(cfNameField, cfName);
                                // The grouping reads: name matches AND value not empty AND value
                                // not null.
                                whereClause &=
                                    Builders<Listing>.Filter.Ne(cfValueField, "") &
                                    Builders<Listing>.Filter.Ne(cfValueField, (string)null);
                            }
                            else
                            {
                                whereClause =
                                    Builders<Listing>.Filter.Ne(condition.FieldName, "") &
                                    Builders<Listing>.Filter.Ne(condition.FieldName, (string)null);
                            }
                        break;
                    case OperationEnum.IN:
                            // Split keeps spaces around items and drops only empty entries.
                            // Example: 'A, B,,C' gives 'A', ' B', 'C', so ' B' matches only a
                            // value that has that leading space.
                            var inElements = condition.StartingFieldValue.Split(',', StringSplitOptions.RemoveEmptyEntries);
                            if (!string.IsNullOrWhiteSpace(fieldName))
                            {
                                whereClause = Builders<Listing>.Filter.In(fieldName, inElements);
                            }
                            else if (!string.IsNullOrWhiteSpace(cfName))
                            {
                                whereClause =
                                    Builders<Listing>.Filter.Eq(cfNameField, cfName);
                                whereClause &=
                                    Builders<Listing>.Filter.In(cfValueField, inElements);
                            }
                            else
                            {
                                whereClause = Builders<Listing>.Filter.In(condition.FieldName, inElements);
                            }
                        break;
                    case OperationEnum.NOTIN:
                            // In MongoDB, Nin also matches documents in which the field is absent.
                            // Items are split the same way as for IN.
                            var notInElements = condition.StartingFieldValue.Split(',', StringSplitOptions.RemoveEmptyEntries);
                            if (!string.IsNullOrWhiteSpace(fieldName))
                            {
                                whereClause = Builders<Listing>.Filter.Nin(fieldName, notInElements);
                            }
                            else if (!string.IsNullOrWhiteSpace(cfName))
                            {
                                whereClause =
                                    Builders<Listing>.Filter.Eq(cfNameField, cfName);
                                whereClause &=
                                    Builders<Listing>.Filter.Nin(cfValueField, notInElements);
                            }
                            else
                            {
                                whereClause = Builders<Listing>.Filter.Nin(condition.FieldName, notInElements);
                            }
                        break;
                    // An operator with no case leaves whereClause as Empty. That filter is still
                    // added below and matches every listing.
                    default:
                            break;
                }

                // Each condition that reaches this point contributes exactly one filter, in input
                // order.
                orClause.Add(whereClause);
            }

            // And requires every kept condition to hold. The Or below needs only one.
            if (searchModel.MustSatisfyAllConditions)
            {
                return Builders<Listing>.Filter.And(orClause);
            }

            return Builders<Listing>.Filter.Or(orClause);
        }

        // Returns the mandatory properties (template/listing) that are missing from the properties to fetch
        private static List<String> AddMandatoryListingProperties(List<String> propertiesToFetch, bool isTemplate)
        {
            // Which fields are mandatory depends on whether a template or a listing is being
            // fetched.
            List<String> mandatoryFields = GetListOfMandatoryListingFields(isTemplate);

            List<String> missingMandatoryFields = new List<String>();

            // Missing names are collected in the order of the mandatory list. propertiesToFetch
            // itself is left unchanged, and only the missing names are returned.
            foreach (var mandatoryField in mandatoryFields)
            {
                // List.Contains uses ordinal string equality, so 'sku' and 'SKU' count as
                // different properties.
                if (!propertiesToFetch.Contains(mandatoryField))
                {
                    missingMandatoryFields.Add(mandatoryField);
                }
            }

            // An empty result means every mandatory field was already in propertiesToFetch.
            return missingMandatoryFields;
        }
    }
}
