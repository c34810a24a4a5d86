using UnityEngine;

/// <summary>
/// The game's wrapper over the gameplay recorder (Everyplay). The recorder is a stand-in that
/// records nothing and says so; the wrapper keeps what the game asked to record.
/// </summary>
public class EveryPlayManager : SingletonPersistent<EveryPlayManager>
{
	private bool initialized;
	private bool isRecording;
	private string recordingName = string.Empty;

	public void Initialize()
	{
		initialized = true;
		Debug.Log("Recorder: initialized; recording is not supported on this device, nothing will be recorded");
	}

	public bool IsRecordingSupported()
	{
		return false;
	}

	public void ShowEveryPlayInterface()
	{
		Debug.Log("Recorder: the community screen is not available" + (initialized ? string.Empty : " (not initialized)"));
	}

	public void ShowShareInterface()
	{
		Debug.Log("Recorder: nothing to share, the last " + (recordingName == string.Empty ? "session" : recordingName) + " was not recorded");
	}

	public void StartDuelRecording()
	{
		StartRecording("duel");
	}

	public void StartPackOpeningRecording()
	{
		StartRecording("pack opening");
	}

	/// <summary>
	/// points: the duel's event points, kept as the recording's score; -1 when there are none.
	/// </summary>
	public void StopDuelRecording(int points)
	{
		if (!isRecording)
		{
			return;
		}
		isRecording = false;
		Debug.Log("Recorder: stopped the " + recordingName + " recording" + (points >= 0 ? " with score " + points : string.Empty) + " (nothing was recorded)");
	}

	private void StartRecording(string name)
	{
		isRecording = true;
		recordingName = name;
		Debug.Log("Recorder: asked to record the " + name + "; recording is not supported, nothing is recorded");
	}
}
