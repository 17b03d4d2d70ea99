/*
 * Lists the shipping methods and order states used across the model. Each method's Description
 * holds its display text, and DAZzle.ConvertToMailClass turns each method into a DAZzle mail class
 * word.
 */
using System.ComponentModel;

namespace Interface.Model
{
    /// <summary>
    /// The shipping method an order was bought with.
    /// </summary>
    public enum ShippingMethodType
    {
        [Description("First Class")]
        First_Class,
        [Description("Ground Advantage")]
        GroundAdvantage,
        [Description("Priority Mail")]
        Priority,
        [Description("Priority Mail Express")]
        Express,
        [Description("Parcel Select")]
        ParcelSelect,
        [Description("Media Mail")]
        MediaMail,
        /// <summary>
        /// Converted to DAZzle's INTLFIRST.
        /// </summary>
        [Description("First-Class Mail International")]
        OLYMPIC,
        [Description("Priority Mail Express International")]
        GlobalEMSMethod
    }

    public enum OrderStatus
    {
        New,
        Shipped,
        Confirmed,
        Canceled,
        All
    }
}
