/*
 * Six comparison operators named for script conditions, with implicit values zero through five.
 */
namespace welsalor.common.Scripting
{
	public enum OperatorType
	{
		Equals,
		NotEquals,
		GreaterThan,
		LessThan,
		EqualToLessThan,
		EqualToGreaterThan
	}
}
