/*
 * Bit flags for a business administrator's settings. Each member is a distinct power of two, so
 * values can be combined with bitwise OR and tested with AND.
 */
namespace FidelityCardMobileLibrary.API {
    public enum BussinessAdministratorFlags {
        RegisteredByFacebook = 0x00000001,
        IsActiveACircuit = 0x00000002,
        HandleOnlyCompanyCustomers = 0x00000004,
        HandleOnlyCompanySubscription = 0x00000008,
        HandleOnlyCompanyRepeatedPuchases = 0x00000010,
        HandleOnlyCompanyProducts = 0x00000020,
        HandleOnlyCompanyRewards = 0x00000040,
        HandleOnlyCompanyPreferences = 0x00000080,
        RechargeablePointDistribuition = 0x00000100,
        HandleOnlyCompanyGroups = 0x00000200,
        HandleOnlyCompanyOperators = 0x00000400,
        IndipendentCompanySMSCredit = 0x00000800
    }
}
