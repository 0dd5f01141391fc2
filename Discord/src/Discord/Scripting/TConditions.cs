/*
 * Declares six comparison operators in OperatorType and, in the Attributes namespace,
 * ConditionType with the values None, Property and Method.
 */
using Discord.Scripting.Attributes;

namespace Discord.Scripting
{
    public enum OperatorType { Equals, NotEquals, GreaterThan, LessThan, EqualToLessThan, EqualToGreaterThan }
}

namespace Discord.Scripting.Attributes
{
    public enum ConditionType { None, Property, Method }
}
