/*
 * Kinds of e-mail or SMS sending, numbered from 1.
 */
namespace VirtualFidelityCard
{
    public enum EMailSMSSendType {
        Anniversaries = 1,
        Welcome = 2,
        Promotions = 3
    }
}
