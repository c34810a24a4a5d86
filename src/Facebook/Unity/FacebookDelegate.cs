/*
 * Generic callback that receives one result, constrained so that T must implement IResult.
 */
namespace Facebook.Unity
{
	public delegate void FacebookDelegate<T>(T result) where T : IResult;
}
