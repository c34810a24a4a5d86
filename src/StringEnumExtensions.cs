using System;

/// <summary>
/// Parses an enum member from its name, as message types arrive from the server.
/// </summary>
public static class StringEnumExtensions
{
	public static bool EnumTryParse<T>(this string value, out T result) where T : struct
	{
		return Enum.TryParse<T>(value, out result) && Enum.IsDefined(typeof(T), result);
	}
}
