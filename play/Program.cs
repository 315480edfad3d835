// The start: plays Unity's part (build target, scene table, first scene, frames) and reads commands from standard input.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// All members are static and share Engine's state. Main reads lines, Execute sends each one to a
/// handler, and handlers that change the game then run a few frames.
/// </summary>
public static class Program
{
	// One line a scene: its name, then the behaviour types on its root object.
	static readonly string[] SceneTable =
	{
		"Preloader PreloaderScreen",
		"RootScreen MainGame",
		"RootScreen/HUDCamera Camera tk2dCamera",
		"RootScreen/GameboardCamera Camera tk2dCamera",
		"RootScreen/DialogCamera Camera tk2dCamera",
		"RootScreen/Dialog2Camera Camera tk2dCamera",
		"RootScreen/Dialog3Camera Camera tk2dCamera",
		"RootScreen/ToasterCamera Camera tk2dCamera",
		"TownScene TownScene",
		"BattleScene BattleScene",
		"WorldMapScene WorldMapScene",
		"HeroManagementScene HeroManagementScene",
		"PreCombatScene PreCombatScene",
		"DungeonExplorerScene DungeonExplorerScene",
		"ArmoryScene ArmoryScene",
		"MapScene MapScene",
		"CryptScene DungeonExplorerScene",
	};

	// The prefabs' fields that are left empty: the game makes those parts itself.
	static readonly string[] EmptyFields = { "GuildAssaultMapPopupFlagBehavior.MissionInfoBox" };

	/// <summary>
	/// After tap, key and call, the game gets this many frames to respond before the next command
	/// is read; show and type run only one.
	/// </summary>
	const int FramesAfterCommand = 3;

	// Unity's part before the first scene: the build target, the prefabs' empty fields and the scene table.
	public static void SetUpEngine()
	{
		// The build target comes from environment.json when that file is present, and otherwise
		// keeps Engine.Platform's current value.
		Engine.Platform = ReadPlatform();
		// UnionWith adds no duplicate if the same field name is already registered.
		Engine.EmptyFields.UnionWith(EmptyFields);
		foreach (string line in SceneTable)
		{
			// RemoveEmptyEntries keeps doubled spaces from yielding empty names. For
			// "RootScreen/HUDCamera Camera tk2dCamera", parts[0] is the path
			// "RootScreen/HUDCamera" and the types are Camera and tk2dCamera.
			string[] parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			List<Type> types = new List<Type>();
			for (int i = 1; i < parts.Length; i++)
			{
				// Lookup order is the Game assembly, then Stubs, then the UnityEngine namespace
				// inside Stubs. So "Camera" becomes UnityEngine.Camera unless Game defines its own
				// Camera.
				Type t = Type.GetType(parts[i] + ", Game") ?? Type.GetType(parts[i] + ", Stubs") ?? Type.GetType("UnityEngine." + parts[i] + ", Stubs");
				if (t != null) types.Add(t);
			}
			// A line is registered only when every type on it resolved; one missing type leaves
			// that scene out of Engine.Scenes entirely. Two scene names may share one type, as
			// CryptScene does.
			if (types.Count == parts.Length - 1) Engine.Scenes[parts[0]] = types.ToArray();
		}
	}

	/// <summary>
	/// Returns 0 in every case, including after failed commands or a quit requested by the game.
	/// </summary>
	public static int Main(string[] args)
	{
		SetUpEngine();
		// The preloader scene gets Engine.Run(5f) on its own before any command is read.
		Engine.LoadScene("Preloader");
		Engine.Run(5f);

		// With redirected input (a script), reads block and no frames run between commands. At a
		// terminal, frames keep running while a line is typed.
		bool live = !Console.IsInputRedirected;
		while (!Engine.QuitRequested)
		{
			string line = live ? ReadLineRunningFrames() : Console.ReadLine();
			// A null line means end of input, which ends the loop like quit does.
			if (line == null) break;
			line = line.Trim();
			// Blank lines and lines starting with '#' are skipped without being echoed.
			if (line.Length == 0 || line.StartsWith("#")) continue;
			// The echo pairs each command with the output that follows it.
			Console.WriteLine("> " + line);
			if (line == "quit") break;
			// Call's reflection wraps the game's exceptions in TargetInvocationException, so they
			// are unwrapped to show the real message. A failing command never ends the loop.
			try { Execute(line); }
			catch (Exception e)
			{
				while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
				Console.WriteLine("error: " + e.Message);
			}
			// Flushing makes each result visible to a piped reader as soon as the command
			// finishes.
			Console.Out.Flush();
		}
		if (Engine.QuitRequested) Console.WriteLine("(the game asked to quit)");
		return 0;
	}

	/// <summary>
	/// The file beside the executable is checked first, then Resources/Data. The first PLATFORM
	/// value that parses case-insensitively as a RuntimePlatform wins; a file without that property
	/// falls through to the next one.
	/// </summary>
	static RuntimePlatform ReadPlatform()
	{
		string dir = AppContext.BaseDirectory;
		foreach (string file in new[] { Path.Combine(dir, "environment.json"), Path.Combine(dir, "Resources", "Data", "environment.json") })
		{
			if (!File.Exists(file)) continue;
			using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file)))
			{
				JsonElement p;
				RuntimePlatform platform;
				if (doc.RootElement.TryGetProperty("PLATFORM", out p) && Enum.TryParse(p.GetString(), true, out platform)) return platform;
			}
		}
		return Engine.Platform;
	}

	// At a terminal the game keeps running in real time while a command is typed.
	static Task<string> pending;

	static string ReadLineRunningFrames()
	{
		if (pending == null) pending = Task.Run(() => Console.ReadLine());
		// Waits in 33 ms slices and runs one frame per slice, about 30 frames a second. After the
		// game requests quit, frames stop but the wait for the line continues.
		while (!pending.Wait(33))
			if (!Engine.QuitRequested) Engine.Frame();
		string line = pending.Result;
		pending = null;
		return line;
	}

	/// <summary>
	/// The command is the first word and rest is the trimmed remainder, or "" when there is none.
	/// For example, "tap A/B" gives cmd "tap" and rest "A/B". Unknown commands run no frames.
	/// </summary>
	static void Execute(string line)
	{
		int sp = line.IndexOf(' ');
		string cmd = sp < 0 ? line : line.Substring(0, sp);
		string rest = sp < 0 ? "" : line.Substring(sp + 1).Trim();
		switch (cmd)
		{
			case "show":
				Show(rest);
				Engine.Frame();
				break;
			case "tap":
				Tap(rest);
				Frames(FramesAfterCommand);
				break;
			case "type":
				TypeText(rest);
				Frames(1);
				break;
			case "key":
				// Case-insensitive, so "key escape" works. An unknown key name throws, and Main
				// reports it.
				Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), rest, true));
				Frames(FramesAfterCommand);
				break;
			case "wait":
				// The invariant culture makes "0.5" parse the same under any locale.
				Wait(float.Parse(rest, CultureInfo.InvariantCulture));
				break;
			case "call":
				Call(rest);
				Frames(FramesAfterCommand);
				break;
			default:
				Console.WriteLine("error: unknown command '" + cmd + "' (show, tap, type, key, wait, call, quit)");
				break;
		}
	}

	/// <summary>
	/// Stops early once the game has requested quit.
	/// </summary>
	static void Frames(int n)
	{
		for (int i = 0; i < n && !Engine.QuitRequested; i++) Engine.Frame();
	}

	// In a path, "name#n" is the nth (from 1) active object of that name under the same parent, as show numbers them.
	static GameObject Find(string path)
	{
		// slash is the last '/' before the first '#', so the prefix before it contains no '#' and
		// resolves through GameObject.Find by recursion. For "A/B/C#2/D", "A/B" is found directly,
		// then C#2 and D are walked under it.
		int hash = path.IndexOf('#'), slash = hash < 0 ? -1 : path.LastIndexOf('/', hash);
		GameObject go = hash < 0 ? GameObject.Find(path) : null;
		// Without a '#' this stays Engine.RootObjects and is never walked, because there are no
		// parts to loop over.
		IEnumerable<GameObject> level = slash < 0 ? Engine.RootObjects : Find(path.Substring(0, slash)).transform.Cast<Transform>().Select(t => t.gameObject);
		foreach (string part in hash < 0 ? new string[0] : path.Substring(slash + 1).Split('/'))
		{
			string[] nth = part.Split('#');
			// Only active objects with the name count, numbered from 1 as Render numbers them.
			// With no '#' the first match is taken; a non-numeric suffix makes int.Parse throw.
			go = level.Where(g => g.name == nth[0] && g.activeInHierarchy).ElementAtOrDefault(nth.Length > 1 ? int.Parse(nth[1]) - 1 : 0);
			if (go == null) break;
			level = go.transform.Cast<Transform>().Select(t => t.gameObject);
		}
		// Any step that finds nothing leaves go null and reports the whole path.
		if (go == null) throw new Exception("no active object at '" + path + "'");
		return go;
	}

	static void Show(string path)
	{
		// An empty path prints every root. Otherwise only the found object is printed, and
		// inactive roots are skipped either way.
		GameObject[] roots = path.Length == 0 ? Engine.RootObjects : new[] { Find(path) };
		StringBuilder sb = new StringBuilder();
		foreach (GameObject root in roots)
			if (root.activeInHierarchy) Render(root, 0, sb);
		Console.Write(sb.Length > 0 ? sb.ToString() : "(nothing to show)\n");
	}

	/// <summary>
	/// Children are rendered into their own builder first, so an object with no details and no
	/// printed descendants is dropped, pruning empty branches. Each depth indents two spaces.
	/// </summary>
	static bool Render(GameObject go, int depth, StringBuilder sb, int nth = 1)
	{
		StringBuilder children = new StringBuilder();
		Dictionary<string, int> seen = new Dictionary<string, int>();
		foreach (Transform child in go.transform)
			if (child.gameObject.activeInHierarchy)
			{
				// Counts active siblings by name: three active "Row" children print as Row, Row#2
				// and Row#3, the form Find accepts.
				seen[child.name] = seen.GetValueOrDefault(child.name) + 1;
				Render(child.gameObject, depth + 1, children, seen[child.name]);
			}
		string details = Describe(go);
		if (details.Length == 0 && children.Length == 0) return false;
		sb.Append(new string(' ', depth * 2)).Append(go.name).Append(nth > 1 ? "#" + nth : "").Append(details).Append('\n').Append(children);
		return true;
	}

	/// <summary>
	/// Returns one line of details: text with newlines escaped and alpha shown below 1, sprite name
	/// with Gray and any non-white colour, tap messages, and input contents. An empty result means
	/// nothing to show.
	/// </summary>
	static string Describe(GameObject go)
	{
		StringBuilder sb = new StringBuilder();
		foreach (tk2dTextMesh t in go.GetComponents<tk2dTextMesh>())
			if (t.text.Length > 0) sb.Append(" \"").Append(t.text.Replace("\n", "\\n")).Append('"').Append(t.color.a < 1 ? string.Format(CultureInfo.InvariantCulture, " (alpha {0:0.##})", t.color.a) : "");
		foreach (tk2dBaseSprite s in go.GetComponents<tk2dBaseSprite>())
		{
			// The clip width is printed before the empty-name check, so it appears even for an
			// unnamed sprite.
			if (s is tk2dClippedSprite) sb.Append(string.Format(CultureInfo.InvariantCulture, " (clip {0:0.##})", ((tk2dClippedSprite)s).ClipRect.width));
			if (s.SpriteName.Length == 0) continue;
			sb.Append(" sprite:").Append(s.SpriteName);
			if (s.Gray.Length > 0) sb.Append(" (").Append(s.Gray).Append(')');
			if (s.color != Color.white) sb.Append(string.Format(CultureInfo.InvariantCulture, " (colour {0:0.##},{1:0.##},{2:0.##},{3:0.##})", s.color.r, s.color.g, s.color.b, s.color.a));
		}
		foreach (tk2dButton b in go.GetComponents<tk2dButton>())
			if (!string.IsNullOrEmpty(b.messageName)) sb.Append(" [tap: ").Append(b.messageName).Append(b.enabled ? "]" : " (disabled)]");
		foreach (tk2dUIItem u in go.GetComponents<tk2dUIItem>())
			if (!string.IsNullOrEmpty(u.SendMessageOnClickMethodName)) sb.Append(" [tap: ").Append(u.SendMessageOnClickMethodName).Append(u.enabled ? "]" : " (disabled)]");
		foreach (tk2dUITextInput i in go.GetComponents<tk2dUITextInput>())
			sb.Append(" [input: \"").Append(i.Text).Append("\"]");
		return sb.ToString();
	}

	// Game time runs with real time, as on a device, so the server's clock agrees with the game's.
	static void Wait(float seconds)
	{
		System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
		// The 0.001 absorbs float error: with a FrameTime of 1/30, 1 second divides to about
		// 30.0000001, and the ceiling of 29.999 is 30 rather than 31 frames.
		int n = (int)Math.Ceiling(seconds / Engine.FrameTime - 0.001);
		for (int i = 0; i < n && !Engine.QuitRequested; i++)
		{
			Engine.Frame();
			// After frame i, real time should be (i+1)*FrameTime. The loop sleeps only when ahead
			// of that, and catches up without sleeping when behind.
			int ahead = (int)((i + 1) * Engine.FrameTime * 1000 - clock.ElapsedMilliseconds);
			if (ahead > 0) System.Threading.Thread.Sleep(ahead);
		}
	}

	// "tap path message" stands for a button of a prefab that isn't shipped: it sends that button's message to the object.
	static void Tap(string rest)
	{
		// The path ends at the first space, so it cannot contain spaces here.
		int sp = rest.IndexOf(' ');
		GameObject go = Find(sp < 0 ? rest : rest.Substring(0, sp));
		if (sp >= 0)
		{
			go.SendMessage(rest.Substring(sp + 1).Trim());
			return;
		}
		// Without a message, the first enabled tk2dButton is tapped; otherwise the first
		// tk2dUIItem is tapped, whether enabled or not.
		tk2dButton button = go.GetComponents<tk2dButton>().FirstOrDefault(b => b.enabled);
		tk2dUIItem item = go.GetComponents<tk2dUIItem>().FirstOrDefault();
		if (button != null) button.Tap();
		else if (item != null) item.Tap();
		else throw new Exception("'" + rest + "' has no enabled button");
	}

	static void TypeText(string rest)
	{
		// Only the path is split off, quoted if it has spaces, and the rest is typed as it stands:
		// "type Form/Name John Smith" types "John Smith".
		List<string> words = Tokens(rest, 1, out string text);
		if (words.Count == 0) throw new Exception("usage: type path text");
		tk2dUITextInput input = Find(words[0]).GetComponent<tk2dUITextInput>();
		if (input == null) throw new Exception("'" + words[0] + "' has no text input");
		input.Type(text);
	}

	// Splits off up to max leading words ("quoted" words keep their spaces); the remainder comes back whole.
	static List<string> Tokens(string s, int max, out string remainder)
	{
		List<string> words = new List<string>();
		int i = 0;
		// A negative max means no limit.
		while (i < s.Length && (max < 0 || words.Count < max))
		{
			while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
			if (i >= s.Length) break;
			StringBuilder w = new StringBuilder();
			if (s[i] == '"')
			{
				// Inside quotes a backslash makes the next character literal, so "a\"b" gives a"b.
				// An unclosed quote runs to the end of the line.
				for (i++; i < s.Length && s[i] != '"'; i++)
				{
					if (s[i] == '\\' && i + 1 < s.Length) i++;
					w.Append(s[i]);
				}
				// Steps past the closing quote.
				i++;
				// The leading '"' marks a quoted word so that Parse keeps "5" as a string rather
				// than a number.
				words.Add("\"" + w);
			}
			else
			{
				while (i < s.Length && !char.IsWhiteSpace(s[i])) w.Append(s[i++]);
				words.Add(w.ToString());
			}
		}
		// The remainder is the text after the last word taken, with leading spaces removed, or ""
		// when everything was consumed.
		remainder = i < s.Length ? s.Substring(i).TrimStart() : "";
		for (int k = 0; k < words.Count; k++)
			if (max >= 0 && words[k].StartsWith("\"")) words[k] = words[k].Substring(1);
		return words;
	}

	static void Call(string rest)
	{
		// Nothing remains because the limit is -1.
		List<string> tokens = Tokens(rest, -1, out string unused);
		if (tokens.Count == 0) throw new Exception("usage: call Type.Method args");
		string[] chain = tokens[0].Split('.');
		object[] args = tokens.Skip(1).Select(Parse).ToArray();

		Type type = null;
		int n = 0;
		// Tries the longest prefix first and always leaves at least the last name as the member.
		// For "GameState.Deck.Squad" it tries "GameState.Deck", then "GameState"; n ends up as the
		// number of names the type used.
		for (int k = chain.Length - 1; k >= 1 && type == null; k--)
		{
			string name = string.Join(".", chain, 0, k);
			type = Type.GetType(name + ", Game") ?? Type.GetType("UnityEngine." + name + ", Stubs") ?? Type.GetType(name + ", Stubs");
			n = k;
		}
		if (type == null) throw new Exception("no type in '" + tokens[0] + "'");

		object target = null;
		// Middle names are read as static members of the type, then as instance members of each
		// value's runtime type.
		for (; n < chain.Length - 1; n++)
		{
			target = Member(type, target, chain[n]);
			// A null in the middle stops the walk, because there is nothing to look the next name
			// up on.
			if (target == null) throw new Exception(chain[n] + " is null");
			type = target.GetType();
		}
		string last = chain[chain.Length - 1];
		// Only static members when there is no target. FlattenHierarchy adds inherited public
		// statics.
		BindingFlags flags = BindingFlags.Public | BindingFlags.FlattenHierarchy | (target == null ? BindingFlags.Static : BindingFlags.Instance);
		MethodInfo[] methods = type.GetMethods(flags).Where(m => m.Name == last).ToArray();
		// With no method of that name and no arguments, the property or field value is printed, so
		// "call GameState.Deck" reads a value.
		if (methods.Length == 0)
		{
			if (args.Length > 0) throw new Exception("no method " + type.Name + "." + last);
			Print(Member(type, target, last));
			return;
		}
		// Overloads are tried fewest parameters first, and the first one Fit accepts is invoked.
		foreach (MethodInfo m in methods.OrderBy(m => m.GetParameters().Length))
		{
			object[] converted = Fit(m.GetParameters(), args);
			if (converted == null) continue;
			object result = m.Invoke(target, converted);
			if (m.ReturnType != typeof(void)) Print(result);
			return;
		}
		throw new Exception("no overload of " + type.Name + "." + last + " takes (" + string.Join(", ", args.Select(a => a == null ? "null" : a.GetType().Name)) + ")");
	}

	static object Member(Type type, object target, string name)
	{
		// A property is looked up before a field, public members only.
		BindingFlags flags = BindingFlags.Public | BindingFlags.FlattenHierarchy | (target == null ? BindingFlags.Static : BindingFlags.Instance);
		PropertyInfo p = type.GetProperty(name, flags);
		if (p != null) return p.GetValue(target);
		FieldInfo f = type.GetField(name, flags);
		if (f != null) return f.GetValue(target);
		throw new Exception("no member " + type.Name + "." + name);
	}

	/// <summary>
	/// Examples: 12 becomes long 12, 1.5 and 1e3 become doubles, a quoted "12" becomes the string
	/// "12", and a bare Idle stays the string "Idle".
	/// </summary>
	static object Parse(string token)
	{
		if (token.StartsWith("\"")) return token.Substring(1);
		if (token == "null") return null;
		if (token == "true") return true;
		if (token == "false") return false;
		long l;
		if (long.TryParse(token, NumberStyles.Integer, CultureInfo.InvariantCulture, out l)) return l;
		double d;
		if (double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return d;
		return token;
	}

	/// <summary>
	/// Returns null to reject an overload. A missing trailing argument takes its declared default
	/// (null when it has none) or null for a delegate, so (string, Action) called with one string
	/// gets a null callback.
	/// </summary>
	static object[] Fit(ParameterInfo[] ps, object[] args)
	{
		if (args.Length > ps.Length) return null;
		object[] result = new object[ps.Length];
		for (int i = 0; i < ps.Length; i++)
		{
			Type t = ps[i].ParameterType;
			if (i >= args.Length)
			{
				if (ps[i].IsOptional) result[i] = ps[i].DefaultValue == DBNull.Value ? null : ps[i].DefaultValue;
				else if (typeof(Delegate).IsAssignableFrom(t)) result[i] = null;
				else return null;
				continue;
			}
			object a = args[i];
			if (a == null)
			{
				// Null cannot be passed to a value type that is not Nullable.
				if (t.IsValueType && Nullable.GetUnderlyingType(t) == null) return null;
				result[i] = null;
			}
			else if (t.IsInstanceOfType(a)) result[i] = a;
			else if (t.IsEnum && a is string && Enum.IsDefined(t, a)) result[i] = Enum.Parse(t, (string)a);
			else if (t == typeof(string) && (a is long || a is double)) result[i] = Convert.ToString(a, CultureInfo.InvariantCulture);
			else if ((a is long || a is double) && (t.IsPrimitive || t == typeof(decimal)) && t != typeof(bool) && t != typeof(char))
			{
				// A double is accepted only for float, double or decimal, while a long converts to
				// any numeric primitive. A value out of range, such as 300 for byte, makes
				// ChangeType throw, and Main reports it.
				if (a is double && (t != typeof(float) && t != typeof(double) && t != typeof(decimal))) return null;
				result[i] = Convert.ChangeType(a, t, CultureInfo.InvariantCulture);
			}
			else if (a is long && t.IsEnum) result[i] = Enum.ToObject(t, a);
			else return null;
		}
		return result;
	}

	static void Print(object value)
	{
		// A destroyed UnityEngine.Object converts to false and is printed as null. A live one
		// prints as its name and type, strings are quoted, and collections list each item's
		// ToString.
		if (value == null || value is Object && !(Object)value) Console.WriteLine("= null");
		else if (value is Object) Console.WriteLine("= " + ((Object)value).name + " (" + value.GetType().Name + ")");
		else if (value is string) Console.WriteLine("= \"" + value + "\"");
		else if (value is ICollection)
		{
			List<string> items = new List<string>();
			foreach (object o in (ICollection)value) items.Add(o == null ? "null" : o.ToString());
			Console.WriteLine("= [" + string.Join(", ", items) + "]");
		}
		else Console.WriteLine("= " + Convert.ToString(value, CultureInfo.InvariantCulture));
	}
}
