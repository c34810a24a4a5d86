/*
 * Lists the six JSON value kinds, numbered implicitly from String (0) to Null (5).
 */
namespace Boomlagoon.TextFx.JSON
{
	public enum tfxJSONValueType
	{
		String,
		Number,
		Object,
		Array,
		Boolean,
		Null
	}
}
