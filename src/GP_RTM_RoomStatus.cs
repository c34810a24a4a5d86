/// <summary>
/// Room states in which the default variant is -1, so ROOM_STATUS_INVITING starts at 0 and
/// ROOM_STATUS_ACTIVE is 3.
/// </summary>
public enum GP_RTM_RoomStatus
{
	ROOM_VARIANT_DEFAULT = -1,
	ROOM_STATUS_INVITING,
	ROOM_STATUS_AUTO_MATCHING,
	ROOM_STATUS_CONNECTING,
	ROOM_STATUS_ACTIVE
}
