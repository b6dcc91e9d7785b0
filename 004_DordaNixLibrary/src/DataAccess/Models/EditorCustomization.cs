namespace DordaNix.Library.DataAccess.Models
{
    public class EditorCustomization
    {
        public int MaxCharsForTitle { get; set; } = 80;
        public int MaxCharsForSubTitle { get; set; } = 55;
        public int MaxCharsForSku { get; set; } = 50;
        public bool HideSubTitle { get; set; }
        public bool HideSku { get; set; }
        public bool HidePictures { get; set; }
        public bool HideConditionDescription { get; set; }
        public bool HideLotSize { get; set; }
        public bool HideAvgUnitCost { get; set; }
        public bool HideTheme { get; set; }
        public bool HideVisitorCounter { get; set; }
        public bool HideNotes { get; set; }
        public bool HideCustomFields { get; set; }
        public bool HideStorageLocationBin { get; set; }
        public bool HideDescriptionTemplate { get; set; }
        public bool HideDimensions { get; set; }
        public bool HideWeight { get; set; }
        public bool HideUniqueIDs { get; set; }
        public bool HideConsignor { get; set; }
        public bool HideSecondCategory { get; set; }
        public bool HideBestOffer { get; set; }
        public bool HideVariations { get; set; }
        public bool HideCompatibilities { get; set; }
        public bool HideVatPercent { get; set; }
        public bool DisableSimpleEditor { get; set; }
        public int NbrOfPicturesPerListing { get; set; }
        public bool ShowListingEditorInTabs { get; set; }
    }
}
