// Stand-in for the Unity engine: the members HaulTracker, the example and the tests call, no more.
// Every Object made is in the scene until it is destroyed; GUI.Box and GUI.Label print what they draw.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class Object
{
    private static readonly List<Object> _scene = new List<Object>();
    private static int _nextId;
    private readonly int _id = ++_nextId;

    public Object() => _scene.Add(this);

    public int GetInstanceID() => _id;

    public static T[] FindObjectsOfType<T>() where T : Object => _scene.OfType<T>().ToArray();

    /// <summary>
    /// The flag is ignored here, whereas in Unity true also returns objects on inactive
    /// GameObjects.
    /// </summary>
    public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object => FindObjectsOfType<T>();

    public static T FindObjectOfType<T>() where T : Object => _scene.OfType<T>().FirstOrDefault();

    /// <summary>
    /// Removes the object from the scene list at once, whereas Unity destroys it only after the
    /// current Update loop.
    /// </summary>
    public static void Destroy(Object obj) => _scene.Remove(obj);
}

public class Component : Object
{
    public Transform transform = new Transform();

    // Calls the named method of this object, as Unity calls Awake, Update and OnGUI.
    public void SendMessage(string methodName) =>
        GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            .Invoke(this, null);
}

public class MonoBehaviour : Component {}

public class Transform { public Vector3 position; }

public struct Vector2
{
    public float x, y;
    public Vector2(float x, float y) { this.x = x; this.y = y; }
}

public struct Vector3
{
    public float x, y, z;
    public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

    public static float Distance(Vector3 a, Vector3 b) =>
        MathF.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z));
}

public struct Color
{
    public float r, g, b, a;
    public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    public static Color white => new Color(1, 1, 1, 1);
}

public struct Rect
{
    public float x, y, width, height;
    public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
}

public static class Mathf
{
    public static int Max(int a, int b) => Math.Max(a, b);
}

public static class Time { public static float deltaTime; }

/// <summary>
/// A fixed width, where Unity reports the current screen or window width in pixels.
/// </summary>
public static class Screen { public static int width = 1920; }

public class GUIContent
{
    public static GUIContent none => new GUIContent("");
    public string text;
    public GUIContent(string text) => this.text = text;
}

public class GUIStyleState { public Color textColor; }

public class GUIStyle
{
    public int fontSize = 12;
    public GUIStyleState normal = new GUIStyleState();

    public GUIStyle() {}
    public GUIStyle(GUIStyle other) { fontSize = other.fontSize; normal.textColor = other.normal.textColor; }

    // A plain measure: half the font size a character, the font size a line.
    public Vector2 CalcSize(GUIContent content)
    {
        var lines = content.text.Split('\n');
        return new Vector2(lines.Max(l => l.Length) * fontSize / 2f, lines.Length * fontSize);
    }
}

public class GUISkin { public GUIStyle label = new GUIStyle(); }

public static class GUI
{
    public static GUISkin skin = new GUISkin();
    public static Color color = Color.white;

    public static void Box(Rect position, GUIContent content) =>
        Console.WriteLine($"[box {position.x},{position.y} {position.width}x{position.height}]");

    public static void Label(Rect position, string text, GUIStyle style) => Console.WriteLine(text);
}
