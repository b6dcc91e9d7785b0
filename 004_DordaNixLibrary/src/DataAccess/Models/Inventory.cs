namespace DordaNix.Library.DataAccess.Models;

// all quantities written in this entity in absolute terms (+ or -)
public class Inventory : BaseModel
{
    #region Properties

    public long InventoryId { get; set; } // inventoy service sets this with item number

    public int QtyOpening { get; set; }

    public int QtyInwards { get; set; }

    public int QtySold { get; set; }

    public int QtySoldAndShipped { get; set; }

    public int QtyShippedReturned { get; set; }

    //to be calculated internally
    public int QtyInStock { get; set; }

    //to be calculated internally
    public int QtyScheduled { get; set; }

    //to be calculated internally
    public int QtyActive { get; set; }

    //to be passed in
    public int QtyToShip { get; set; }

    //to be calculated internally
    public int QtyAvailableToList { get; set; }

    //to be calculated internally
    public int NumListings { get; set; }

    public DateTime? UpdatedOn { get; set; }
    #endregion Properties
}
