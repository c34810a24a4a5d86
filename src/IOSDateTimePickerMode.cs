/// <summary>
/// Picker modes numbered explicitly from 1 to 4, so a value of 0 names no mode.
/// </summary>
public enum IOSDateTimePickerMode
{
	Time = 1,
	Date = 2,
	DateAndTime = 3,
	CountdownTimer = 4
}
