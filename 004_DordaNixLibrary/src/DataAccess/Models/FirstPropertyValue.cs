using System;
using System.Collections.Generic;

namespace DordaNix.Library.DataAccess.Models
{
    // Class makes most sense when the Section for CustomerId = 0, Type = FirstPropertyValue.
    public class FirstPropertyValue : BaseModel
    {
        /// <summary>
        /// Every instance is placed under CustomerId "0"; CustomerId is set before Type so the
        /// PartitionKey becomes "0_" followed by the type name.
        /// </summary>
        public FirstPropertyValue(): base()
        {
            CustomerId = "0";
            Type = DocumentTypeEnum.FirstPropertyValue.ToString();
        }


        /// <summary>
        /// The list of possible first values for a type of a compatible vehicle.
        /// </summary>
        public HashSet<string> PropertyValues { get; set; } = new HashSet<string>();

        /// <summary>
        /// Names the vehicle type whose possible first values PropertyValues holds; the set ignores
        /// duplicate values.
        /// </summary>
        public string? CompatibleVehicleType { get; set; }
    }
}
