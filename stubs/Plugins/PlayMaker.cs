// Stand-in for Hutong Games' PlayMaker (PlayMakerFSM and PlayMakerGlobals global, the variable types
// in HutongGames.PlayMaker). FSM graphs are scene content and are not written: BroadcastEvent logs
// and records the event; the global variables are a real name -> variable store, seeded with the
// globals that the game's FSMs declare.
using System.Collections.Generic;
using HutongGames.PlayMaker;
using UnityEngine;

public class PlayMakerFSM : MonoBehaviour
{
	public static readonly List<string> BroadcastEvents = new List<string>();

	public static void BroadcastEvent(string fsmEventName)
	{
		BroadcastEvents.Add(fsmEventName);
		Debug.Log("PlayMaker event: " + fsmEventName);
	}
}

public class PlayMakerGlobals : ScriptableObject
{
	static PlayMakerGlobals instance;

	public static PlayMakerGlobals Instance
	{
		get
		{
			if (instance == null)
			{
				instance = CreateInstance<PlayMakerGlobals>();
				instance.Variables = new FsmVariables();
				instance.Variables.GetFsmBool("NetworkConnected");
				instance.Variables.GetFsmBool("UsedRandomName");
				instance.Variables.GetFsmString("tutorialEventName").Value = "tutorial";
			}
			return instance;
		}
	}

	public FsmVariables Variables { get; set; }
}

namespace HutongGames.PlayMaker
{
	public class NamedVariable
	{
		public string Name;
	}

	public class FsmString : NamedVariable
	{
		public string Value { get; set; }
	}

	public class FsmBool : NamedVariable
	{
		public bool Value { get; set; }
	}

	public class FsmVariables
	{
		readonly Dictionary<string, NamedVariable> variables = new Dictionary<string, NamedVariable>();

		// The named variable, created on first use.
		public FsmString GetFsmString(string name)
		{
			return Get<FsmString>(name);
		}

		public FsmBool GetFsmBool(string name)
		{
			return Get<FsmBool>(name);
		}

		// The named variable, or null if none was declared.
		public FsmBool FindFsmBool(string name)
		{
			NamedVariable v;
			return variables.TryGetValue(name, out v) ? v as FsmBool : null;
		}

		T Get<T>(string name) where T : NamedVariable, new()
		{
			NamedVariable v;
			if (!variables.TryGetValue(name, out v))
				variables[name] = v = new T { Name = name };
			return (T)v;
		}
	}
}
