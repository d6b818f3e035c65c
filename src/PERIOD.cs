/*
 * Historical query kinds: values 0 to 8 fall to the end-of-day branch and are cast to EODData,
 * while 9 to 13 pick intraday request classes.
 */
using System.Runtime.InteropServices;

namespace DDFPBridge
{
    [ComVisible(true)]
    public enum PERIOD
    {
        TICK = 9,
        MINUTE = 10,
        MINUTENEARBY = 11,
        MINUTEFORMT = 12,
        DAILY = 0,
        DAILYNEAREST = 1,
        DAILYCONTINUE = 2,
        WEEKLY = 3,
        WEEKLYNEAREST = 4,
        WEEKLYCONTINUE = 5,
        MONTHLY = 6,
        MONTHLYNEAREST = 7,
        MONTHLYCONTINUE = 8,
        LATESTMINUTES = 13
    }
}
