/*
 * Enumerations for choosing a statistics period and for deciding when a web page is shown.
 * ShowWebPageMode sets its values 0, 1 and 2 explicitly, so reordering its members keeps their
 * numbers.
 */
namespace FidelityCardMobileLibrary.Models {
    //-----------------------------------------------------------------------
    // StatisticPeriodTypes
    //-----------------------------------------------------------------------
    public enum StatisticPeriodTypes {
        All,        // 0
        ThisWeek,   // 1
        ThisMonth,  // 2
        ThisYear,   // 3
        Last7Days,  // 4
        Last30Days, // 5
        Last60Days, // 6
        Last90Days, // 7
        Last180Days,// 8
        Last365Days, // 9
        Interval // 10
    }

    //-----------------------------------------------------------------------
    // ShowWebPageMode
    //-----------------------------------------------------------------------
    public enum ShowWebPageMode {
        Never = 0,
        OnFirstLogin = 1,
        Always = 2
    }


}
