/*
 * Defines the product type names as constants and an ordered list of them for selection.
 * StatusService chooses a status path by comparing a server's type with the same text as
 * CatalogServices and CPQ.
 */
using System.Collections.Generic;

namespace Dortanex.Mobile.Common
{
    /// <summary>
    /// Types is a static, mutable list, so any change to it is seen by every caller.
    /// </summary>
    public static class Products
    {
        /// <summary>
        /// A prompt rather than a product type; a server with this type gets no status path from
        /// StatusService.
        /// </summary>
        public const string Placeholder = "Select a product";
        public const string Catalog = "Catalog";
        public const string CatalogServices = "Catalog Services";
        public const string CPQ = "Configure Price Quote";
        public const string OM = "Order Management";
        public const string SMP = "SMP";

        /// <summary>
        /// Placeholder comes first, ahead of the real types.
        /// </summary>
        public static List<string> Types = new List<string>
        {
            Placeholder,
            Catalog,
            CatalogServices,
            CPQ,
            OM,
            SMP
        };

    }
}
