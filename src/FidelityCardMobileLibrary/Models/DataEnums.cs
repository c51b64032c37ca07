using System;

namespace FidelityCardMobileLibrary.Models
{
    /// <summary>
    /// Indica il tipo di prodotto
    /// </summary>
    public enum ProductsType {
        /// <summary>
        /// Values start at 1, so 0 is not a valid type.
        /// </summary>
        Product = 1,    // Bene tangibile
        Service = 2    // Servizio
    }

    /// <summary>
    /// Customer Flags
    /// </summary>
    public enum CustomerFlags {
        /// <summary>
        /// Bit flags that can be combined in one integer.
        /// </summary>
        UsedMobileApp = 0x00000001,
        DontAskForFBLike = 0x00000002,
        LikedFBPage = 0x00000004
    }

    public enum ClaimingModeType {
        /// <summary>
        /// Both equals Point plus PointsWithClaime, 1 plus 2.
        /// </summary>
        Point = 1,
        PointsWithClaime = 2,
        Both = 3
    }
}
