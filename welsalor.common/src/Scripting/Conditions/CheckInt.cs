/*
 * Internal delegate shape for a test on two integers that returns a boolean.
 */
namespace welsalor.common.Scripting.Conditions
{
    delegate bool CheckInt(int a, int b);
}
