using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The start: loads the scene, prints the screen, then takes one typed command a line, runs one
/// frame after each and prints the screen lines that changed.
/// </summary>
public static class Program
{
    static List<string> shown = new List<string>();

    public static void Main(string[] args)
    {
        Start(args.Length > 0 ? args[0] : "save");
        Console.WriteLine(string.Join("\n", shown));
        string line;
        while (!Player.quit && (line = Console.ReadLine()) != null)
        {
            if (line.Trim() == "show") Console.WriteLine(string.Join("\n", shown = Screen()));
            else Changes(Do(line)).ForEach(Console.WriteLine);
        }
    }

    /// <summary>Loads the scene from the save folder and lets its opening animations run.</summary>
    public static void Start(string saveFolder)
    {
        Scene.Load(saveFolder);
        Player.RunUntilIdle();
        shown = Screen();
    }

    /// <summary>Runs one typed command and then one frame; returns the screen after it.</summary>
    public static List<string> Do(string command)
    {
        string[] words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return Screen();
        GameObject target = words.Length > 1 ? Find(words[1]) : null;
        GameObject blocked = words.Skip(1).Select(Find).FirstOrDefault(Blocked);
        try
        {
            switch (words[0])
            {
                case "wait":
                    if (words.Length > 1) Player.Run(float.Parse(words[1], CultureInfo.InvariantCulture));
                    else Player.RunUntilIdle();
                    return Screen();
                case "key":
                    Player.Press(Enum.Parse<KeyCode>(words[1]));
                    break;
                case "call" or "click" or "toggle" or "hover" or "leave" when blocked != null:
                    Console.WriteLine("? " + command + " (" + blocked.name + " takes no pointer events: a CanvasGroup on it or above it blocks raycasts)");
                    break;
                case "call" when target != null && words.Length > 2:
                    Call(target, words[2], words.Skip(3).ToArray());
                    break;
                case "click" when target?.GetComponent<Button>() != null:
                    Button button = target.GetComponent<Button>();
                    if (button.interactable && target.activeInHierarchy) button.onClick.Invoke();
                    break;
                case "toggle" when target?.GetComponent<Toggle>() != null:
                    target.GetComponent<Toggle>().isOn = !target.GetComponent<Toggle>().isOn;
                    break;
                case "hover" when target != null:
                    target.GetComponent<IPointerEnterHandler>()?.OnPointerEnter(new PointerEventData());
                    break;
                case "leave" when target != null:
                    target.GetComponent<IPointerExitHandler>()?.OnPointerExit(new PointerEventData());
                    break;
                default:
                    Console.WriteLine("? " + command + " (commands: call, click, toggle, key, hover, leave, wait, show)");
                    break;
            }
        }
        catch (Exception e)
        {
            Console.WriteLine("error: " + (e is TargetInvocationException ? e.InnerException : e).Message);
        }
        Player.Frame();
        return Screen();
    }

    /// <summary>Calls a public method on a component of the object, as a UI event would.</summary>
    static void Call(GameObject target, string method, string[] args)
    {
        foreach (object component in target.GetComponents<Component>().Prepend<object>(target))
        {
            foreach (MethodInfo m in component.GetType().GetMethods().Where(x => x.Name == method && x.GetParameters().Length == args.Length))
            {
                object[] values;
                try
                {
                    values = m.GetParameters().Select((p, i) => Arg(p.ParameterType, args[i])).ToArray();
                }
                catch (FormatException)
                {
                    continue; // another overload may take these words
                }
                m.Invoke(component, values);
                return;
            }
        }
        Console.WriteLine("? no method " + method + " on " + target.name);
    }

    /// <summary>As in Unity's event system, a CanvasGroup that blocks no raycasts keeps pointer
    /// events from its object and everything under it.</summary>
    static bool Blocked(GameObject go)
    {
        for (Transform t = go?.transform; t != null; t = t.parent)
        {
            if (t.GetComponent<CanvasGroup>()?.blocksRaycasts == false) return true;
        }
        return false;
    }

    static object Arg(Type type, string word)
    {
        if (type == typeof(GameObject)) return Find(word);
        if (typeof(Component).IsAssignableFrom(type)) return Find(word).GetComponent(type);
        return Convert.ChangeType(word, type, CultureInfo.InvariantCulture);
    }

    /// <summary>An object by its name, or by a path of names from any object down, where a number
    /// picks a child by index.</summary>
    public static GameObject Find(string path)
    {
        string[] names = path.Split('/');
        foreach (GameObject start in All(Player.Roots))
        {
            if (start.name != names[0]) continue;
            Transform t = start.transform;
            foreach (string name in names.Skip(1))
            {
                t = int.TryParse(name, out int i) && i < t.childCount ? t.GetChild(i) : t.Cast<Transform>().FirstOrDefault(c => c.name == name);
                if (t == null) break;
            }
            if (t != null) return t.gameObject;
        }
        return null;
    }

    static IEnumerable<GameObject> All(IEnumerable<GameObject> roots) =>
        roots.SelectMany(r => new[] { r }.Concat(All(r.transform.Cast<Transform>().Select(t => t.gameObject))));

    /// <summary>Active texts and images with a sprite, on screen: an app or chat moved aside is not.</summary>
    public static List<string> Screen()
    {
        var lines = new List<string>();
        void Add(Transform t, string path)
        {
            if (!t.gameObject.activeInHierarchy || Math.Abs(t.localPosition.x) >= 700) return;
            path += t.name;
            foreach (Component c in t.gameObject.GetComponents<Component>())
            {
                if (c is TextMeshProUGUI text && text.enabled && text.text.Trim() != "") lines.Add(path + ": " + text.text.Trim());
                if (c is Image image && image.enabled && image.sprite != null) lines.Add(path + ": [" + image.sprite.name + "]" + Tint(image.color));
            }
            foreach (Transform child in t) Add(child, path + "/");
        }
        foreach (GameObject root in Player.Roots) Add(root.transform, "");
        return lines;
    }

    static string Tint(Color32 c) => c.r + c.g + c.b + c.a == 4 * 255 ? "" : $" #{c.r:X2}{c.g:X2}{c.b:X2}{c.a:X2}";

    /// <summary>The lines gone since the last screen printed (- line) and the new ones (+ line).</summary>
    public static List<string> Changes(List<string> screen)
    {
        var gone = new List<string>(shown);
        var added = new List<string>();
        foreach (string line in screen)
        {
            if (!gone.Remove(line)) added.Add(line);
        }
        shown = screen;
        return gone.Select(l => "- " + l).Concat(added.Select(l => "+ " + l)).ToList();
    }
}
