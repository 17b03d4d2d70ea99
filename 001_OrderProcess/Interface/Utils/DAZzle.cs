/*
 * Translates a shipping method into the MailClass word DAZzle expects; the Orders model matches
 * that word against its mail class options.
 */
using Interface.Model;

namespace Interface.Utils
{
    public static class DAZzle
    {
        /// <summary>
        /// DAZzle's MailClass word for a shipping method.
        /// </summary>
        public static string ConvertToMailClass(ShippingMethodType shippingMethod)
        {
            switch (shippingMethod)
            {
                case ShippingMethodType.First_Class:
                    return "FIRST";
                case ShippingMethodType.GroundAdvantage:
                    return "GROUNDADVANTAGE";
                case ShippingMethodType.Priority:
                    return "PRIORITY";
                case ShippingMethodType.Express:
                    return "EXPRESS";
                case ShippingMethodType.ParcelSelect:
                    return "PARCELSELECT";
                case ShippingMethodType.MediaMail:
                    return "MEDIAMAIL";
                // OLYMPIC is the only method sent as INTLFIRST.
                case ShippingMethodType.OLYMPIC:
                    return "INTLFIRST";
                // GlobalEMSMethod lands here, and so does any number outside the enum:
                // (ShippingMethodType)99 also gives "INTLEXPRESS".
                default:
                    return "INTLEXPRESS";
            }
        }
    }
}
