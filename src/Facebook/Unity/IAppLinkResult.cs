/*
 * Read-only view of an app link result, exposing two URL strings, a Ref string and an Extras
 * dictionary keyed by string.
 */
using System.Collections.Generic;

namespace Facebook.Unity
{
	public interface IAppLinkResult : IResult
	{
		string Url
		{
			get;
		}

		string TargetUrl
		{
			get;
		}

		string Ref
		{
			get;
		}

		IDictionary<string, object> Extras
		{
			get;
		}
	}
}
