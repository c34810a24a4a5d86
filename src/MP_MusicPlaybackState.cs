/// <summary>
/// Playback states, numbered Stopped (0) through SeekingBackward (5).
/// </summary>
public enum MP_MusicPlaybackState
{
	Stopped,
	Playing,
	Paused,
	MPMInterrupted,
	SeekingForward,
	SeekingBackward
}
