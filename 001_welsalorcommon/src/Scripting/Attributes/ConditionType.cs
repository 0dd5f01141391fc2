namespace welsalor.common.Scripting.Attributes
{
	/// <summary>
	/// How a condition is read: by property or by method.
	/// </summary>
	public enum ConditionType
	{
		None,
		Property,
		Method
	}
}
