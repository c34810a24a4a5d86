/// <summary>
/// Five social actions, numbered UPDATE_STATUS (0) through GET_FEED (4).
/// </summary>
public enum ISN_SoomlaAction
{
	UPDATE_STATUS,
	UPDATE_STORY,
	UPLOAD_IMAGE,
	GET_CONTACTS,
	GET_FEED
}
