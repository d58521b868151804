/*
 * Static helpers that format minute counts as hours:minutes text and turn null or DBNull values
 * into strings.
 */
using System;

namespace Cyritia.Main.Utility;

public class TypeUtils
{
    public static string MinutesToString(int minutes) {
        var mAbs = Math.Abs(minutes % 60);
        var hAbs = Math.Abs(minutes / 60);
        // The sign is added separately because -30 gives hours 0, which would lose the minus: -30
        // becomes "-0:30" and -75 becomes "-1:15".
        return minutes < 0 ? $"-{hAbs}:{mAbs:00}" : $"{hAbs}:{mAbs:00}";
    }

    public static string MinutesToString(decimal minutes) {
        // The cast drops the fraction, so 90.9 becomes "1:30".
        return MinutesToString((int)minutes);
    }

    public static string MinutesToString(decimal? minutes) {
        return minutes.HasValue ? MinutesToString(minutes.Value) : "-";
    }

    public static string CheckForNullDecimalTwoDecimalsStr(object value) {
        return value == null || value == DBNull.Value
            ? ""
            : Convert.ToDecimal(value).ToString("#0.00####");
    }

    public static string CheckForNullIntegerStr(object value) {
        return value == null || value == DBNull.Value
            ? string.Empty
            : value.ToString();
    }
}
