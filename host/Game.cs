// The host: starts the game as Unity would (levels, player loop) and runs the player's commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.StandIn;

public class Game
{
	/// <summary>
	/// Seconds of game time that Start runs through Runtime.RunFor once level 0 is loaded.
	/// </summary>
	const float SettleSeconds = 10f;

	/// <summary>
	/// The writer given to Start; while a capture is active, every console write is also copied
	/// here unless it already is the console.
	/// </summary>
	readonly TextWriter output;
	/// <summary>
	/// Replaced on each Capture call, so it holds only the text of the latest command (or of the
	/// start).
	/// </summary>
	StringBuilder captured;

	/// <summary>True once the app has quit (the quit command, or the game's Application.Quit).</summary>
	public bool Ended { get; private set; }

	/// <summary>
	/// Private, so instances come only from Start.
	/// </summary>
	Game(TextWriter output)
	{
		this.output = output;
	}

	/// <summary>Starts the game with its data in dataDir: level 0, then frames until the start
	/// settles. Everything printed goes to output.</summary>
	public static Game Start(string dataDir, TextWriter output, int? seed = null)
	{
		Game game = new Game(output);
		// The whole boot runs inside Capture so what it prints reaches output; the captured text
		// itself is dropped. Reset comes first, and the seed and data path are set before levels
		// are registered and level 0 is loaded.
		game.Capture(() =>
		{
			Runtime.Reset();
			if (seed != null) Runtime.Seed(seed.Value);
			if (dataDir != null) Runtime.DataPath = dataDir;
			Levels.Register();
			Runtime.LoadLevel(0);
			Runtime.RunFor(SettleSeconds);
		});
		return game;
	}

	/// <summary>Runs one command line and returns what it printed.</summary>
	public string Run(string commandLine)
	{
		// Command errors are printed rather than thrown, so the returned text includes any "error:
		// ..." line.
		return Capture(() => Execute(commandLine));
	}

	string Capture(Action action)
	{
		TextWriter console = Console.Out;
		captured = new StringBuilder();
		// When the console already is output, the Tee writes to it once and gets no second writer;
		// otherwise the console is wrapped with TextWriter.Synchronized and output is the second
		// writer. Without this check every character would reach output twice.
		Console.SetOut(new Tee(console == output ? console : TextWriter.Synchronized(console), captured, console == output ? null : output));
		try
		{
			action();
		}
		finally
		{
			// Restored in finally, so the console is put back even when the action throws.
			Console.SetOut(console);
		}
		return captured.ToString();
	}

	void Print(string line)
	{
		// During a capture Console.Out is the Tee, so a printed line lands in the console, the
		// capture and output.
		Console.Out.WriteLine(line);
	}

	void Execute(string line)
	{
		List<string> words = Split(line);
		if (words == null) { Print("error: unbalanced quotes"); return; }
		if (words.Count == 0) return;
		// Only the command word is lowercased; arguments keep their case.
		string cmd = words[0].ToLowerInvariant();
		List<string> args = words.Skip(1).ToList();
		// Once the game has quit, show is the only command that still runs.
		if (Ended && cmd != "show") { Print("error: the game has quit"); return; }
		try
		{
			switch (cmd)
			{
				case "press": Press(args); break;
				case "set": Set(args); break;
				case "wait": Wait(args); break;
				case "key": Key(args); break;
				case "pause": Pause(args); break;
				// After dropping the connections with that message, one Runtime.Step runs, as
				// after the other state-changing commands.
				case "drop": PlayerIOClient.PlayerIO.DropConnections("Connection lost"); Runtime.Step(); break;
				case "show": Show(args); break;
				case "quit": Quit(); break;
				case "help": Print("commands: press <Component>[#n].<Method> [args] | set <Component>[#n].<field> <text> | wait <seconds> | key <KeyCode> | pause <true|false> | drop | show [<Component>] | quit"); break;
				default: Print("error: unknown command '" + words[0] + "' (try help)"); break;
			}
		}
		catch (CommandError e)
		{
			Print("error: " + e.Message);
		}
		catch (Exception e)
		{
			// Any other exception is passed to Debug.LogException instead of being printed as an
			// error line.
			Debug.LogException(e);
		}
		// The game can request a quit itself through Runtime.QuitRequested; this is checked after
		// every command, including failed ones, so the quit message lands in the same capture.
		if (!Ended && Runtime.QuitRequested) Quit();
	}

	/// <summary>
	/// Marks mistakes in the typed command; Execute prints its message after "error: ".
	/// </summary>
	class CommandError : Exception
	{
		public CommandError(string message) : base(message) { }
	}

	void Press(List<string> args)
	{
		if (args.Count < 1) throw new CommandError("usage: press <Component>[#n].<Method> [args]");
		string member;
		Component c = Target(args[0], out member);
		string[] values = args.Skip(1).ToArray();
		// Public instance methods with exactly this name (case-sensitive). Special-name methods,
		// such as property accessors, are excluded.
		MethodInfo[] methods = c.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
			.Where(m => m.Name == member && !m.IsSpecialName).ToArray();
		if (methods.Length == 0) throw new CommandError(c.GetType().Name + " has no public method " + member);
		object[] call = null;
		MethodInfo method = null;
		string problem = null;
		// Overloads are tried from fewest parameters up, and the first one whose arity fits and
		// whose arguments all parse wins. For Foo() and Foo(int), "press X.Foo 3" skips Foo() and
		// calls Foo(3). problem keeps the last failure's message.
		foreach (MethodInfo m in methods.OrderBy(m => m.GetParameters().Length))
		{
			ParameterInfo[] ps = m.GetParameters();
			int required = ps.Count(p => !p.IsOptional);
			if (values.Length < required || values.Length > ps.Length) { problem = member + " takes " + Describe(m); continue; }
			try
			{
				// Parameters past the typed values are optional here (the arity check guarantees
				// it) and take their declared DefaultValue.
				call = ps.Select((p, i) => i < values.Length ? Parse(values[i], p.ParameterType) : p.DefaultValue).ToArray();
				method = m;
				break;
			}
			catch (CommandError e) { problem = e.Message; }
		}
		// methods is non-empty and each pass either sets method or sets problem, so problem is
		// never null here.
		if (method == null) throw new CommandError(problem);
		try
		{
			method.Invoke(c, call);
		}
		catch (TargetInvocationException e)
		{
			// Exceptions raised inside the called method are unwrapped and logged; the Step below
			// still runs.
			Debug.LogException(e.InnerException);
		}
		Runtime.Step();
	}

	static string Describe(MethodInfo m)
	{
		ParameterInfo[] ps = m.GetParameters();
		// For example "(Int32 count, String name)".
		return ps.Length == 0 ? "no arguments" : "(" + string.Join(", ", ps.Select(p => p.ParameterType.Name + " " + p.Name)) + ")";
	}

	/// <summary>
	/// Numbers parse with the invariant culture. Enum values must match a name exactly
	/// (case-sensitive), so "2" or a lowercased name is rejected. A type not handled here falls
	/// through to the errors below.
	/// </summary>
	static object Parse(string text, Type t)
	{
		try
		{
			if (t == typeof(string)) return text;
			if (t == typeof(int)) return int.Parse(text, CultureInfo.InvariantCulture);
			if (t == typeof(long)) return long.Parse(text, CultureInfo.InvariantCulture);
			if (t == typeof(float)) return float.Parse(text, CultureInfo.InvariantCulture);
			if (t == typeof(double)) return double.Parse(text, CultureInfo.InvariantCulture);
			if (t == typeof(bool)) return bool.Parse(text);
			if (t.IsEnum)
			{
				if (!Enum.GetNames(t).Contains(text)) throw new FormatException();
				return Enum.Parse(t, text);
			}
		}
		catch (FormatException) { }
		catch (OverflowException) { }
		// For enums, the error lists every valid name.
		if (t.IsEnum) throw new CommandError("'" + text + "' is not a " + t.Name + " (" + string.Join(", ", Enum.GetNames(t)) + ")");
		// Here a Char argument gets "'x' is not a Char", while Decimal or a class type gets "can't
		// be typed".
		if (t.IsPrimitive || t == typeof(string)) throw new CommandError("'" + text + "' is not a " + t.Name);
		throw new CommandError("a " + t.Name + " argument can't be typed");
	}

	void Set(List<string> args)
	{
		if (args.Count < 1) throw new CommandError("usage: set <Component>[#n].<field> <text>");
		string member;
		Component c = Target(args[0], out member);
		// Remaining words are joined with single spaces, so runs of spaces survive only inside
		// quotes. With no text words, the text is empty.
		string text = string.Join(" ", args.Skip(1));
		FieldInfo f = c.GetType().GetField(member, BindingFlags.Public | BindingFlags.Instance);
		if (f == null) throw new CommandError(c.GetType().Name + " has no public field " + member);
		object v = f.GetValue(c);
		// An InputField is given the text and then its onEndEdit event, as when an edit ends;
		// Levels.Wire hooks that event to a method. A null field value reaches the final error.
		if (v is InputField)
		{
			InputField input = (InputField)v;
			input.text = text;
			input.onEndEdit.Invoke(text);
		}
		else if (v is Text) ((Text)v).text = text;
		else if (v is Slider) ((Slider)v).value = (float)Parse(text, typeof(float));
		else if (v is Toggle) ((Toggle)v).isOn = (bool)Parse(text, typeof(bool));
		else throw new CommandError(member + " is not an InputField, Text, Slider or Toggle");
		Runtime.Step();
	}

	void Wait(List<string> args)
	{
		float seconds;
		// Negative or unparsable seconds are rejected; forms such as "1e3" are accepted.
		if (args.Count != 1 || !float.TryParse(args[0], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds) || seconds < 0)
			throw new CommandError("usage: wait <seconds>");
		Runtime.RunFor(seconds);
	}

	void Key(List<string> args)
	{
		KeyCode key;
		// KeyCode names match case-insensitively here, unlike enum arguments of press, and
		// Enum.TryParse also accepts numbers.
		if (args.Count != 1 || !Enum.TryParse(args[0], true, out key)) throw new CommandError("usage: key <KeyCode>, e.g. key Escape");
		Runtime.PressKey(key);
		Runtime.Step();
	}

	void Pause(List<string> args)
	{
		bool paused;
		if (args.Count != 1 || !bool.TryParse(args[0], out paused)) throw new CommandError("usage: pause <true|false>");
		Runtime.SetPaused(paused);
		Runtime.Step();
	}

	void Quit()
	{
		// Runtime.Quit runs before Ended is set.
		Runtime.Quit();
		Ended = true;
		Print("(the game has quit)");
	}

	void Show(List<string> args)
	{
		if (args.Count > 1) throw new CommandError("usage: show [<Component>]");
		// With no argument, View.Show receives null.
		foreach (string line in View.Show(args.Count == 1 ? args[0] : null)) Print(line);
	}

	/// <summary>Resolves "Component[#n].member" to the n-th active such component of the scene.</summary>
	static Component Target(string spec, out string member)
	{
		// The first dot splits name from member, so "Button#2.onClick" gives name Button, index 2
		// and member onClick. A dot first or last is rejected.
		int dot = spec.IndexOf('.');
		if (dot <= 0 || dot == spec.Length - 1) throw new CommandError("expected <Component>[#n].<member>, got '" + spec + "'");
		member = spec.Substring(dot + 1);
		string name = spec.Substring(0, dot);
		int n = 1;
		int hash = name.IndexOf('#');
		if (hash >= 0)
		{
			// The index is 1-based, so "#0", "#-1" or "#x" are errors.
			if (!int.TryParse(name.Substring(hash + 1), out n) || n < 1) throw new CommandError("bad index in '" + name + "'");
			name = name.Substring(0, hash);
		}
		List<Component> found = View.Active(name);
		if (found.Count == 0) throw new CommandError("no active component " + name + " in the scene");
		if (n > found.Count) throw new CommandError("there are only " + found.Count + " active " + name);
		// Converts the 1-based index to the list position.
		return found[n - 1];
	}

	/// <summary>Splits a command line on spaces; a double-quoted part may hold spaces.</summary>
	static List<string> Split(string line)
	{
		// A quote toggles quoting and starts a word, so "" yields an empty word and a"b c"d yields
		// "ab cd". Unquoted whitespace ends a word, and repeated whitespace adds nothing. A null
		// line counts as empty.
		List<string> words = new List<string>();
		StringBuilder word = null;
		bool quoted = false;
		foreach (char ch in line ?? string.Empty)
		{
			if (ch == '"') { quoted = !quoted; word = word ?? new StringBuilder(); }
			else if (char.IsWhiteSpace(ch) && !quoted) { if (word != null) words.Add(word.ToString()); word = null; }
			else (word = word ?? new StringBuilder()).Append(ch);
		}
		// An odd number of quotes makes the whole line invalid; Execute reports it as unbalanced.
		if (quoted) return null;
		if (word != null) words.Add(word.ToString());
		return words;
	}

	/// <summary>Writes to the console as before and also into the command's capture (and to the
	/// game's output writer when that is not the console).</summary>
	class Tee : TextWriter
	{
		/// <summary>
		/// first is the console, second is the optional output writer, and capture is the current
		/// command's buffer.
		/// </summary>
		readonly TextWriter first, second;
		readonly StringBuilder capture;

		public Tee(TextWriter first, StringBuilder capture, TextWriter second)
		{
			this.first = first;
			this.capture = capture;
			this.second = second;
		}

		public override Encoding Encoding { get { return Encoding.UTF8; } }

		/// <summary>
		/// TextWriter's other Write and WriteLine overloads build on these two overrides, so every
		/// path reaches all three targets.
		/// </summary>
		public override void Write(char value)
		{
			first.Write(value);
			if (second != null) second.Write(value);
			capture.Append(value);
		}

		public override void Write(string value)
		{
			first.Write(value);
			if (second != null) second.Write(value);
			capture.Append(value);
		}

		/// <summary>
		/// The capture buffer needs no flush.
		/// </summary>
		public override void Flush()
		{
			first.Flush();
			if (second != null) second.Flush();
		}
	}
}
