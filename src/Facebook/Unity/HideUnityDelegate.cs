/*
 * Callback whose flag reports whether Unity is currently shown.
 */
namespace Facebook.Unity
{
	public delegate void HideUnityDelegate(bool isUnityShown);
}
