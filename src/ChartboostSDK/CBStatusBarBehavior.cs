/*
 * Three status-bar handling modes, with Ignore as the default value 0.
 */
namespace ChartboostSDK
{
	public enum CBStatusBarBehavior
	{
		Ignore,
		RespectButtons,
		Respect
	}
}
