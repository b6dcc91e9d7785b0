/*
 * Identifies two features: SinglePageListingEditor as 0 and BulkFeatures as 1.
 */
namespace SharedUserInterface.Helpers;

public enum FeatureIdEnum
{
    SinglePageListingEditor,
    BulkFeatures
}
