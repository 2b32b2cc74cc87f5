using System;
using System.Globalization;
using System.Text;

/// <summary>
/// Number, time and name formatting for texts.
/// </summary>
public static class StringHelper
{
    private static readonly string[] abbreviationSuffixes = { "K", "M", "B" };

    /// <summary>
    /// Writes value in at most maxCharacters characters where it can: a value that does not fit is
    /// shortened with K, M or B and as many rounded decimals as fit, e.g. 1500 stays "1500", 12500
    /// gives "13K" and 1500000 "1.5M" for four characters.
    /// </summary>
    public static string AbbreviateInt(int value, int maxCharacters = 4)
    {
        string text = value.ToString(CultureInfo.InvariantCulture);
        if (text.Length <= maxCharacters)
        {
            return text;
        }

        string sign = value < 0 ? "-" : string.Empty;
        double magnitude = Math.Abs((double)value);
        double unit = 1;

        foreach (string suffix in abbreviationSuffixes)
        {
            unit *= 1000;
            double scaled = magnitude / unit;
            int room = maxCharacters - sign.Length - suffix.Length;

            for (int decimals = Math.Max(room - 2, 0); decimals >= 0; decimals--)
            {
                double rounded = Math.Round(scaled, decimals, MidpointRounding.AwayFromZero);
                if (rounded >= 1000 || rounded == 0)
                {
                    break;
                }

                string number = rounded.ToString("0." + new string('#', decimals), CultureInfo.InvariantCulture);
                if (number.Length <= room)
                {
                    return sign + number + suffix;
                }
            }
        }

        // Too few characters for any unit: the shortest whole number of the first unit that
        // stays below 1000 is given, even if it runs longer.
        unit = 1;
        foreach (string suffix in abbreviationSuffixes)
        {
            unit *= 1000;
            double rounded = Math.Round(magnitude / unit, MidpointRounding.AwayFromZero);
            if (rounded < 1000)
            {
                return sign + rounded.ToString(CultureInfo.InvariantCulture) + suffix;
            }
        }

        return sign + Math.Round(magnitude / unit).ToString(CultureInfo.InvariantCulture) + abbreviationSuffixes[abbreviationSuffixes.Length - 1];
    }

    /// <summary>
    /// A stopwatch text with the given number of decimals, cut rather than rounded so a running
    /// timer never shows more than has passed: 12.3456 gives "12.34", 75.5 gives "1:15.50".
    /// Negative times show as zero.
    /// </summary>
    public static string GetTimerText(float seconds, int decimals = 2)
    {
        double scale = Math.Pow(10, decimals);
        long units = (long)Math.Floor(Math.Max(seconds, 0f) * scale + 1e-4);
        long wholeSeconds = units / (long)scale;
        long fraction = units % (long)scale;

        var builder = new StringBuilder();
        if (wholeSeconds >= 60)
        {
            builder.Append(wholeSeconds / 60).Append(':').Append((wholeSeconds % 60).ToString("00"));
        }
        else
        {
            builder.Append(wholeSeconds);
        }

        if (decimals > 0)
        {
            builder.Append('.').Append(fraction.ToString(new string('0', decimals)));
        }

        return builder.ToString();
    }

    /// <summary>
    /// A countdown (or age) in its two largest units, e.g. "2d 5h", "5h 12m", "12m 30s" or "30s".
    /// Seconds are rounded up so a countdown reaches "0s" only when nothing is left.
    /// </summary>
    public static string GetCountdownText(float seconds)
    {
        long total = (long)Math.Ceiling(Math.Max(seconds, 0f));
        long days = total / 86400;
        long hours = total % 86400 / 3600;
        long minutes = total % 3600 / 60;
        long secs = total % 60;

        if (days > 0)
        {
            return days + "d " + hours + "h";
        }

        if (hours > 0)
        {
            return hours + "h " + minutes + "m";
        }

        if (minutes > 0)
        {
            return minutes + "m " + secs + "s";
        }

        return secs + "s";
    }

    /// <summary>
    /// "VisitedFacebook" gives "visited-facebook".
    /// </summary>
    public static string PascalToLowerDash(string text)
    {
        var builder = new StringBuilder();

        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            if (char.IsUpper(c) && i > 0)
            {
                bool afterLowerOrDigit = char.IsLower(text[i - 1]) || char.IsDigit(text[i - 1]);
                bool endsAcronym = char.IsUpper(text[i - 1]) && i + 1 < text.Length && char.IsLower(text[i + 1]);
                if (afterLowerOrDigit || endsAcronym)
                {
                    builder.Append('-');
                }
            }

            builder.Append(char.ToLowerInvariant(c));
        }

        return builder.ToString();
    }
}
