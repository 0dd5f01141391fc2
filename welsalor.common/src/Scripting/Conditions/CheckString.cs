/*
 * Internal delegate shape for a test on two strings that returns a boolean.
 */
namespace welsalor.common.Scripting.Conditions
{
    delegate bool CheckString(string a, string b);
}
