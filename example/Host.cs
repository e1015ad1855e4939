/*
 * Drives a running scene from typed command lines. Execute splits a line into words and hands them
 * to Click, Look, Call or Set, or steps EngineLoop directly for tap and wait. When a command
 * throws, Execute prints an error line and the session carries on. Objects are found by walking
 * EngineLoop.Objects and matching their slash-joined hierarchy path, from which a root named Scene
 * is dropped. Click, tap and Call end with EngineLoop.Frame and wait runs EngineLoop.Run, while
 * Set calls OnValidate instead. Output marks echoed commands with "> ", errors with "! " and
 * returned values with "= ".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The player's part: turns typed commands into clicks, taps, waits and inspector edits, and
/// reads the screen's texts back. It holds no game logic.
/// </summary>
public sealed class Host
{
    public const string Help =
        "commands: click NAME | tap | wait SECONDS | look [NAME] | call COMPONENT METHOD [ARGS] | set COMPONENT FIELD VALUE | quit";

    readonly TextWriter output;

    public Host(TextWriter output)
    {
        this.output = output;
        EngineLoop.Frame();   // Start runs before the first Update, as when a scene opens
    }

    /// <summary>Runs one command line; returns false on quit.</summary>
    public bool Execute(string line)
    {
        line = line.Trim();
        // Blank lines and lines starting with # are skipped without an echo, so a command script
        // can carry its own comments.
        if (line.Length == 0 || line.StartsWith("#")) return true;
        output.WriteLine("> " + line);
        // Runs of spaces count as one separator. words[0] always exists here because the trimmed
        // line is not empty.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        try
        {
            switch (words[0].ToLowerInvariant())
            {
                case "click": Click(Arg(words, 1)); break;
                case "tap": EngineLoop.PressMouseButton(); EngineLoop.Frame(); break;
                case "wait": EngineLoop.Run(float.Parse(Arg(words, 1), CultureInfo.InvariantCulture)); break;
                case "look": Look(words.Length > 1 ? words[1] : null); break;
                // Arg is evaluated before the range, so a call with fewer than three words throws
                // the help text. With exactly three words, words[3..] is empty and a parameterless
                // method is looked up.
                case "call": Call(Arg(words, 1), Arg(words, 2), words[3..]); break;
                // The words after the field path are joined back with single spaces, so a value
                // may itself contain spaces.
                case "set": Set(Arg(words, 1), Arg(words, 2), string.Join(" ", words[3..])); break;
                case "quit": return false;
                default: output.WriteLine(Help); break;
            }
        }
        catch (Exception ex)   // a mistaken line, or a called method or path that throws: the session goes on
        {
            // A method invoked by reflection that throws arrives wrapped in
            // TargetInvocationException, so the inner message is printed to name the real failure.
            output.WriteLine("! " + (ex is TargetInvocationException { InnerException: not null } ? ex.InnerException.Message : ex.Message));
        }
        return true;
    }

    /// <summary>
    /// A missing argument throws with the help text as its message, which Execute then prints after
    /// "! ".
    /// </summary>
    static string Arg(string[] words, int i) => i < words.Length ? words[i] : throw new ArgumentException(Help);

    public void Click(string name)
    {
        EngineLoop.RunPendingStarts();   // no click reaches an object before the Starts of its frame
        var go = Find(name) ?? throw new ArgumentException($"no active object '{name}'");
        var handlers = go.GetComponentsInChildren<IPointerClickHandler>();
        // GetComponentsInChildren also returns handlers on descendants. Only those on the named
        // object itself are kept, so clicking a parent does not click the buttons under it.
        var own = Array.FindAll(handlers, h => ((Component)h).gameObject == go);
        if (own.Length == 0) throw new ArgumentException($"'{name}' takes no clicks");
        foreach (var h in own)
        {
            // A Selectable that is not interactable is only reported here, and the click is still
            // passed to its handler.
            if (h is Selectable sel && !sel.interactable) output.WriteLine($"! '{name}' is not interactable");
            h.OnPointerClick(new PointerEventData());
        }
        EngineLoop.Frame();
    }

    public void Look(string name)
    {
        // With no name the scope stays null and every active object is listed. A name that matches
        // no active object throws instead of falling back to the full list.
        GameObject scope = name == null ? null : Find(name) ?? throw new ArgumentException($"no active object '{name}'");
        // The named object's own picture, by its placeholder sprite's name (a joker slot's die, a card)
        var image = scope?.GetComponent<Image>();
        if (image != null && image.enabled && image.sprite != null) output.WriteLine($"{PathOf(scope)}: [{image.sprite.name}]");
        foreach (var go in EngineLoop.Objects)
        {
            // Inactive objects are skipped, and so are objects outside the scope's subtree when a
            // scope is given. The scope itself counts as under itself, because IsUnder starts its
            // walk at the object.
            if (!go.activeInHierarchy || (scope != null && !IsUnder(go, scope))) continue;
            foreach (var text in go.GetComponentsInChildren<Graphic>())
            {
                // Only the object's own enabled graphics are read, since each descendant is
                // visited by the outer loop anyway. A Graphic that is neither Text nor TMP_Text,
                // such as an Image, gives a null value and prints nothing.
                if (((Component)text).gameObject != go || !text.enabled) continue;
                string value = text is Text t ? t.text : text is TMP_Text tmp ? tmp.text : null;
                if (!string.IsNullOrEmpty(value)) output.WriteLine($"{PathOf(go)}: {value}");
            }
        }
    }

    public object Call(string componentName, string methodName, string[] args)
    {
        // Methods are matched by name and argument count only, and a non-public one qualifies only
        // when marked ContextMenu. For args ["3"], Add(int) scores 0 and Add(string) scores 1 in
        // the ordering below, so Add(int) is taken.
        var component = FindComponent(componentName);
        // Of several overloads, a number goes to a number parameter rather than a string one
        var method = component.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            .Where(m => m.Name == methodName && m.GetParameters().Length == args.Length && (m.IsPublic || m.GetCustomAttribute<ContextMenu>() != null))
            .OrderBy(m => m.GetParameters().Count(p => p.ParameterType == typeof(string) && double.TryParse(args[p.Position], NumberStyles.Float, CultureInfo.InvariantCulture, out _)))
            .FirstOrDefault()
            ?? throw new ArgumentException($"{componentName} has no public method {methodName} with {args.Length} arguments");
        var parameters = method.GetParameters();
        var values = new object[args.Length];
        // Each word is converted to its parameter's type, so a word that does not parse throws
        // before the method runs.
        for (int i = 0; i < args.Length; i++) values[i] = Convert(args[i], parameters[i].ParameterType);
        object result = method.Invoke(component, values);
        // A returned IEnumerator is started as a coroutine on the component instead of being
        // printed. FindComponent only ever returns MonoBehaviours, so the cast holds.
        if (result is IEnumerator routine) ((MonoBehaviour)component).StartCoroutine(routine);
        else if (method.ReturnType != typeof(void)) output.WriteLine($"= {result}");
        EngineLoop.Frame();
        return result;
    }

    /// <summary>Sets a public field like the inspector (dotted path, [i] for array items), then OnValidate.</summary>
    public void Set(string componentName, string path, string value)
    {
        var component = FindComponent(componentName);
        object target = component;
        // For the path "rows[2].count", the loop first reads the rows array and takes item 2 as
        // the new target, then writes count on that item. Only the last part is ever assigned.
        string[] parts = path.Split('.');
        for (int i = 0; i < parts.Length; i++)
        {
            string part = parts[i];
            int index = -1;
            int bracket = part.IndexOf('[');
            if (bracket >= 0)
            {
                // The index is the text between the first '[' and the first ']' of the part, so
                // only one index is read per part.
                index = int.Parse(part.Substring(bracket + 1, part.IndexOf(']') - bracket - 1));
                part = part.Substring(0, bracket);
            }
            var field = target.GetType().GetField(part, BindingFlags.Instance | BindingFlags.Public)
                ?? throw new ArgumentException($"no public field '{part}' on {target.GetType().Name}");
            bool last = i == parts.Length - 1;
            if (index >= 0)
            {
                var array = (Array)field.GetValue(target);
                if (last) array.SetValue(Convert(value, field.FieldType.GetElementType()), index);
                else target = array.GetValue(index);
            }
            else if (last) field.SetValue(target, Convert(value, field.FieldType));
            else target = field.GetValue(target);
        }
        // OnValidate is looked up at any visibility with no parameters and called once after the
        // write. A component without it keeps the value as set.
        component.GetType().GetMethod("OnValidate", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)
            ?.Invoke(component, null);
    }

    static object Convert(string text, Type type)
    {
        if (type.IsEnum)
        {
            // Names match case-insensitively. Enum.Parse also accepts plain numbers, so IsDefined
            // is what rejects a number that names no member.
            object value = Enum.Parse(type, text, true);
            return Enum.IsDefined(type, value) ? value : throw new ArgumentException($"'{text}' is no {type.Name}");
        }
        if (type == typeof(string)) return text;
        if (type == typeof(Sprite)) return GameScene.Placeholder(text);
        // An int array is given as comma-separated numbers, such as "1,2,3". Any other type goes
        // to ChangeType with the invariant culture, so "0.5" parses the same on every machine.
        if (type == typeof(int[])) return Array.ConvertAll(text.Split(','), n => int.Parse(n, CultureInfo.InvariantCulture));
        return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
    }

    static Component FindComponent(string typeName)
    {
        foreach (var go in EngineLoop.Objects)
        {
            if (!go.activeInHierarchy) continue;
            // The children search is filtered back to the object's own components, since every
            // object is visited in turn. The first match in EngineLoop.Objects order wins.
            foreach (var c in go.GetComponentsInChildren<MonoBehaviour>())
                if (c.gameObject == go && c.GetType().Name == typeName) return c;
        }
        throw new ArgumentException($"no active component {typeName}");
    }

    /// <summary>The active object with that name, or whose path ends with that path.</summary>
    public static GameObject Find(string path)
    {
        foreach (var go in EngineLoop.Objects)
        {
            string full = PathOf(go);
            // A path matches either whole or as a suffix after a slash. So "Button" finds
            // "Menu/Button" but not "Menu/PlayButton", and inactive matches are passed over in
            // favour of a later active one.
            if (full != path && !full.EndsWith("/" + path)) continue;
            if (go.activeInHierarchy) return go;
        }
        return null;
    }

    static bool IsUnder(GameObject go, GameObject scope)
    {
        for (var t = go.transform; t != null; t = t.parent)
            if (t.gameObject == scope) return true;
        return false;
    }

    public static string PathOf(GameObject go)
    {
        var names = new List<string>();
        for (var t = go.transform; t != null; t = t.parent) names.Insert(0, t.gameObject.name);
        // The Scene root is dropped unless it is the object itself, so paths start at the scene's
        // children.
        if (names.Count > 1 && names[0] == "Scene") names.RemoveAt(0);
        return string.Join("/", names);
    }
}
