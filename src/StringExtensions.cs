/*
 * True only for non-empty strings made solely of ASCII letters a–z or A–Z.
 */
using System.Text.RegularExpressions;

namespace GrassFeederTool;

public static class StringExtensions
{
    public static bool IsOnlyLetters(this string input)
    {
        Regex regex = new Regex("^[a-zA-Z]+$");
        return regex.IsMatch(input);
    }
}
