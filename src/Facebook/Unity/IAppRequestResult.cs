/*
 * Read-only app request result exposing the request ID and its recipients as a sequence of
 * strings.
 */
using System.Collections.Generic;

namespace Facebook.Unity
{
	public interface IAppRequestResult : IResult
	{
		string RequestID
		{
			get;
		}

		IEnumerable<string> To
		{
			get;
		}
	}
}
