/*
 * Minute bar with open, high, low, close and volume; unlike the intraday and end-of-day records,
 * it carries no symbol.
 */
using System;
using System.Runtime.InteropServices;

namespace DDFPBridge
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("EAB3DF01-E8A5-4774-AB82-DBEE5E44C8BB")]
    public interface IHistoricalMinuteRecord
    {
        float Close { get; }
        float High { get; }
        float Low { get; }
        float Open { get; }
        int Volume { get; }
    }
}
