/*
 * Declares internal delegates that each compare two ints or two strings and return a bool.
 */
namespace Discord.Scripting.Conditions
{
    internal delegate bool CheckInt(int a, int b);

    internal delegate bool CheckString(string a, string b);
}
