using System.Globalization;

namespace Cyritia.Main.Mobile.Driver.CoreFunctionality.Shipments.Designs;

/// <summary>
/// Evaluates one design condition such as "WEIGHT>=10", "STATUS=LOADED", "NAME:AB", "CODE in A,B" or "!ISREVOKED".
/// </summary>
public static class ConditionCheck
{
    /// <summary>
    /// condition holds the compared value, the operator (=, !=, &gt;, &lt;, &gt;=, &lt;=, :, in, or empty for a plain
    /// truth test) and the negation flag, in that order.
    /// </summary>
    public static bool CheckCondition(object value, object[] condition)
    {
        var operand = Convert.ToString(condition[0], CultureInfo.InvariantCulture) ?? "";
        var op = Convert.ToString(condition[1], CultureInfo.InvariantCulture) ?? "";
        var negate = condition.Length > 2 && condition[2] is true;
        var text = Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";
        var left = Util.IsNumericDouble(text);
        var right = Util.IsNumericDouble(operand);
        var numbers = left.isNumeric && right.isNumeric;

        bool Equal(string other) => numbers && other == operand
            ? left.value == right.value
            : string.Equals(text, other.Trim(), StringComparison.OrdinalIgnoreCase);

        var result = op switch
        {
            "=" => Equal(operand),
            "!=" => !Equal(operand),
            ">" => numbers && left.value > right.value,
            "<" => numbers && left.value < right.value,
            ">=" => numbers && left.value >= right.value,
            "<=" => numbers && left.value <= right.value,
            ":" => text.Contains(operand, StringComparison.OrdinalIgnoreCase),
            "in" => operand.Split(',').Any(Equal),
            _ => value is bool b ? b : value != null && text != "" && text != "0"
        };
        return negate ? !result : result;
    }
}
