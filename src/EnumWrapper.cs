/*
 * Parses a member name into enum T with Enum.Parse, case-sensitively.
 */
using System;

public sealed class EnumWrapper<T>
{
	public static T Parse(string str)
	{
		return (T) Enum.Parse(typeof(T), str);
	}
}
