/*
 * Joins a product to a picture, also carrying its Sno value.
 */
namespace DordaNix.Library.DataAccess.Models
{
    public class ProductPicture : BaseModel
    {
        public long ProductId { get; set; }
        public long PictureId { get; set; }
        public long Sno { get; set; }
    }
}
