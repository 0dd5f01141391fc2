namespace welsalor.common.Scripting.Attributes
{
	/// <summary>
	/// How a condition is read: by property or by method.
	/// </summary>
	public enum ConditionType
	{
		None,
		Property,
		Method,
		/// <summary>
		/// Compares a property with a value: the same as Property.
		/// </summary>
		Comparison = Property
	}
}
