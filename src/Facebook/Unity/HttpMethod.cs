/*
 * Names three HTTP verbs, numbered GET (0), POST (1) and DELETE (2).
 */
namespace Facebook.Unity
{
	public enum HttpMethod
	{
		GET,
		POST,
		DELETE
	}
}
