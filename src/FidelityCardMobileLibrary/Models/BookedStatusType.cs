namespace FidelityCardMobileLibrary.Models
{
    /// <summary>
    /// Indica lo stato di prenotazione
    /// </summary>
    public enum BookedStatusType {
        /// <summary>
        /// Values start at 1; 0 is not a valid status.
        /// </summary>
        BookedByCustomer = 1,       // Prenotato dal cliente
        RequestedToSupplier = 2,    // Richiesta al fornitore
        Available = 3               // Disponibile
    }
}
