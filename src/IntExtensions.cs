/// <summary>
/// Turns a positive integer into its English ordinal, such as 1st, 22nd or 103rd; 11 to 13 modulo
/// 100 take th (112th), and zero or negatives come back as plain digits.
/// </summary>
public static class IntExtensions {
    public static string ToOrdinalString(this int num) {
        if (num <= 0) return num.ToString();

        var myNum = num % 100;
        switch (myNum) {
            case 11:
            case 12:
            case 13:
                return num + "th";
        }

        switch (num % 10) {
            case 1:
                return num + "st";
            case 2:
                return num + "nd";
            case 3:
                return num + "rd";
            default:
                return num + "th";
        }
    }
}
