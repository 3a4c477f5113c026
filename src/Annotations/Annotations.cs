namespace ZalbeLio.Annotations
{
	using System;

	/// <summary>
	/// Marks a parameter, field or return value that is never null.
	/// </summary>
	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method)]
	public sealed class NotNullAttribute : Attribute
	{
	}
}
