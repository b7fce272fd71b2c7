// A stand-in for the Unity engine: objects and behaviours, the frame step that the host runs, input,
// vectors, camera, raycasts, sound and lights. Rotation math hands on to System.Numerics.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using N = System.Numerics;

namespace UnityEngine;

public class Object
{
    public string name;

    /// <summary>
    /// Only a null reference gives false here; Unity's operator also gives false for an object that
    /// has been destroyed.
    /// </summary>
    public static implicit operator bool(Object obj) => !ReferenceEquals(obj, null);

    public static T FindFirstObjectByType<T>() where T : Object =>
        Engine.scene.Select(o => o.GetComponent<T>()).FirstOrDefault(c => c);
}

public class GameObject : Object
{
    public string tag = "Untagged";
    public readonly Transform transform;
    internal readonly List<Component> components = new List<Component>();

    public GameObject(string name)
    {
        this.name = name;
        Engine.scene.Add(this);
        transform = AddComponent<Transform>();
    }

    public T AddComponent<T>() where T : Component, new()
    {
        T component = new T { gameObject = this, name = name };
        components.Add(component);
        if (component is MonoBehaviour behaviour)
        {
            // Awake waits here for the next Engine.Step, while Unity runs it inside AddComponent
            // on an active object.
            Engine.toAwake.Add(behaviour);
        }
        return component;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;

    public T GetComponent<T>() => gameObject.GetComponent<T>();

    public bool CompareTag(string tag) => gameObject.tag == tag;
}

public class Transform : Component
{
    public Vector3 position;
    public Quaternion rotation = Quaternion.identity;
    /// <summary>
    /// Write-only here; Unity's eulerAngles can also be read back.
    /// </summary>
    public Vector3 eulerAngles { set => rotation = Quaternion.Euler(value); }
}

public class Behaviour : Component
{
    public bool enabled = true;
}

public class MonoBehaviour : Behaviour
{
    public void Invoke(string methodName, float time) => Engine.invokes.Add((this, methodName, Time.time + time));

    public void StartCoroutine(string methodName) => Engine.Advance((IEnumerator)Call(methodName));

    // Unity finds these methods by name, private ones too.
    internal object Call(string methodName) => GetType()
        .GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
}

public sealed class WaitForSeconds(float seconds)
{
    internal readonly float seconds = seconds;
}

public sealed class WaitForEndOfFrame;

public class TooltipAttribute(string tooltip) : Attribute
{
    public readonly string tooltip = tooltip;
}

public class HideInInspector : Attribute;

public static class Time
{
    public static float time { get; internal set; }
    public static float deltaTime { get; internal set; }
}

public static class Screen
{
    /// <summary>
    /// These are fixed defaults that the host may set; Unity's are read-only and give the size of
    /// the window.
    /// </summary>
    public static int width { get; set; } = 800;
    public static int height { get; set; } = 600;
}

public static class Input
{
    static HashSet<string> held = new HashSet<string>();
    static HashSet<string> heldBefore = new HashSet<string>();

    public static Vector3 mousePosition { get; set; }

    public static bool GetButton(string buttonName) => held.Contains(buttonName);

    public static bool GetButtonUp(string buttonName) => !held.Contains(buttonName) && heldBefore.Contains(buttonName);

    internal static bool GetButtonDown(string buttonName) => held.Contains(buttonName) && !heldBefore.Contains(buttonName);

    /// <summary>
    /// Not Unity's: the host presses or releases a button (Fire1 is the left mouse button).
    /// </summary>
    public static void SetButton(string buttonName, bool pressed) =>
        _ = pressed ? held.Add(buttonName) : held.Remove(buttonName);

    internal static void EndFrame() => heldBefore = new HashSet<string>(held);
}

public static class Random
{
    static System.Random generator = new System.Random();

    public static void InitState(int seed) => generator = new System.Random(seed);

    public static int Range(int minInclusive, int maxExclusive) => generator.Next(minInclusive, maxExclusive);
}

/// <summary>
/// Not Unity's: the player loop, which the host runs one frame at a time. The scene is every object
/// made since the last scene load.
/// </summary>
public static class Engine
{
    internal static readonly List<GameObject> scene = new List<GameObject>();
    internal static readonly List<MonoBehaviour> toAwake = new List<MonoBehaviour>();
    internal static readonly List<(MonoBehaviour behaviour, string methodName, float due)> invokes = new();
    static readonly List<MonoBehaviour> started = new List<MonoBehaviour>();
    static readonly List<(IEnumerator routine, object wait, float since)> routines = new();

    /// <summary>
    /// Awake for each behaviour added since the last step, then their Start; OnMouseDown for the
    /// collider under the mouse in the frame Fire1 goes down; Update, due Invoke calls and
    /// coroutines, LateUpdate, then the coroutines waiting for the frame's end.
    /// </summary>
    public static void Step(float deltaTime)
    {
        Time.deltaTime = deltaTime;
        Time.time += deltaTime;
        MonoBehaviour[] born = toAwake.ToArray();
        toAwake.Clear();
        CallAll(born, "Awake");
        CallAll(born, "Start");
        started.AddRange(born);
        if (Input.GetButtonDown("Fire1") && Camera.main
            && Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out RaycastHit hit))
        {
            CallAll(hit.transform.gameObject.components.OfType<MonoBehaviour>(), "OnMouseDown");
        }
        CallAll(started, "Update");
        foreach (var invoke in invokes.Where(i => i.due <= Time.time).ToArray())
        {
            invokes.Remove(invoke);
            invoke.behaviour.Call(invoke.methodName);
        }
        Resume(r => r.wait == null || r.wait is WaitForSeconds w && Time.time - r.since >= w.seconds);
        CallAll(started, "LateUpdate");
        Resume(r => r.wait is WaitForEndOfFrame);
        Input.EndFrame();
    }

    static void CallAll(IEnumerable<MonoBehaviour> behaviours, string methodName)
    {
        foreach (MonoBehaviour behaviour in behaviours.ToArray())
        {
            behaviour.Call(methodName);
        }
    }

    static void Resume(Func<(IEnumerator routine, object wait, float since), bool> due)
    {
        foreach (var waiting in routines.Where(due).ToArray())
        {
            routines.Remove(waiting);
            Advance(waiting.routine);
        }
    }

    internal static void Advance(IEnumerator routine)
    {
        if (routine.MoveNext())
        {
            routines.Add((routine, routine.Current, Time.time));
        }
    }

    internal static void Clear()
    {
        scene.Clear();
        toAwake.Clear();
        started.Clear();
        invokes.Clear();
        routines.Clear();
    }
}

public struct Vector2(float x, float y)
{
    public float x = x;
    public float y = y;

    public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
    public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
}

public struct Vector3(float x, float y, float z)
{
    public float x = x;
    public float y = y;
    public float z = z;

    public static Vector3 forward => new Vector3(0, 0, 1);
    /// <summary>
    /// A zero vector gives NaN components here, while Unity returns a zero vector when the length
    /// is too small.
    /// </summary>
    public Vector3 normalized => Of(N.Vector3.Normalize(numerics));
    internal N.Vector3 numerics => new N.Vector3(x, y, z);

    internal static Vector3 Of(N.Vector3 v) => new Vector3(v.X, v.Y, v.Z);
    public static float Distance(Vector3 a, Vector3 b) => N.Vector3.Distance(a.numerics, b.numerics);
    public static Vector3 operator +(Vector3 a, Vector3 b) => Of(a.numerics + b.numerics);
    public static Vector3 operator -(Vector3 a, Vector3 b) => Of(a.numerics - b.numerics);
    public static Vector3 operator -(Vector3 a) => Of(-a.numerics);
    public static Vector3 operator *(Vector3 a, float d) => Of(a.numerics * d);
    public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
}

public struct Quaternion
{
    internal N.Quaternion value;

    public static Quaternion identity => new Quaternion { value = N.Quaternion.Identity };

    /// <summary>
    /// Degrees about z first, then x, then y.
    /// </summary>
    public static Quaternion Euler(Vector3 e) => new Quaternion
    {
        value = N.Quaternion.CreateFromYawPitchRoll(e.y * MathF.PI / 180, e.x * MathF.PI / 180, e.z * MathF.PI / 180)
    };

    /// <summary>
    /// Turns z toward forward, keeping y up.
    /// </summary>
    public static Quaternion LookRotation(Vector3 forward)
    {
        N.Vector3 z = N.Vector3.Normalize(forward.numerics);
        N.Vector3 x = N.Vector3.Normalize(N.Vector3.Cross(N.Vector3.UnitY, z));
        N.Vector3 y = N.Vector3.Cross(z, x);
        return new Quaternion { value = N.Quaternion.CreateFromRotationMatrix(
            new N.Matrix4x4(x.X, x.Y, x.Z, 0, y.X, y.Y, y.Z, 0, z.X, z.Y, z.Z, 0, 0, 0, 0, 1)) };
    }

    public static Quaternion FromToRotation(Vector3 fromDirection, Vector3 toDirection)
    {
        N.Vector3 from = N.Vector3.Normalize(fromDirection.numerics);
        N.Vector3 to = N.Vector3.Normalize(toDirection.numerics);
        float dot = N.Vector3.Dot(from, to);
        N.Vector3 axis = N.Vector3.Cross(from, MathF.Abs(from.X) < 0.9f ? N.Vector3.UnitX : N.Vector3.UnitY);
        // Opposite directions: half a turn about any axis across them.
        return new Quaternion { value = dot < -0.99999f
            ? N.Quaternion.CreateFromAxisAngle(N.Vector3.Normalize(axis), MathF.PI)
            : N.Quaternion.Normalize(new N.Quaternion(N.Vector3.Cross(from, to), 1 + dot)) };
    }

    public static Quaternion Slerp(Quaternion a, Quaternion b, float t) =>
        new Quaternion { value = N.Quaternion.Slerp(a.value, b.value, Math.Clamp(t, 0, 1)) };

    public static Quaternion Inverse(Quaternion rotation) => new Quaternion { value = N.Quaternion.Inverse(rotation.value) };

    public static Vector3 operator *(Quaternion rotation, Vector3 point) =>
        Vector3.Of(N.Vector3.Transform(point.numerics, rotation.value));
}

public static class Mathf
{
    public static float Lerp(float a, float b, float t) => a + (b - a) * Math.Clamp(t, 0, 1);
}

public struct Ray(Vector3 origin, Vector3 direction)
{
    public Vector3 origin = origin;
    public Vector3 direction = direction.normalized;
}

public struct RaycastHit
{
    public Transform transform;
    public Vector3 point;
}

/// <summary>
/// A perspective camera over the whole screen, looking along its z; pixels count from the bottom left.
/// </summary>
public class Camera : Behaviour
{
    public float fieldOfView = 60;

    public static Camera main => Engine.scene.Where(o => o.tag == "MainCamera").Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c);

    N.Vector2 halfView => new N.Vector2((float)Screen.width / Screen.height, 1) * MathF.Tan(fieldOfView * MathF.PI / 360);

    public Vector3 ScreenToViewportPoint(Vector3 position) => new Vector3(position.x / Screen.width, position.y / Screen.height, position.z);

    public Ray ScreenPointToRay(Vector3 position)
    {
        Vector3 viewport = ScreenToViewportPoint(position);
        N.Vector2 local = (new N.Vector2(viewport.x, viewport.y) * 2 - N.Vector2.One) * halfView;
        return new Ray(transform.position, transform.rotation * new Vector3(local.X, local.Y, 1));
    }

    /// <summary>
    /// z is the distance in front of the camera.
    /// </summary>
    public Vector3 WorldToScreenPoint(Vector3 position)
    {
        Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
        N.Vector2 pixel = (new N.Vector2(local.x, local.y) / local.z / halfView + N.Vector2.One) / 2;
        return new Vector3(pixel.X * Screen.width, pixel.Y * Screen.height, local.z);
    }
}

public class Collider : Component
{
    public bool enabled = true;
}

/// <summary>
/// A box centred on its transform and turned with it.
/// </summary>
public class BoxCollider : Collider
{
    public Vector3 size = new Vector3(1, 1, 1);
}

public static class Physics
{
    /// <summary>
    /// The nearest enabled box collider along the ray; on a miss hitInfo is empty.
    /// </summary>
    public static bool Raycast(Ray ray, out RaycastHit hitInfo)
    {
        hitInfo = default;
        float nearest = float.MaxValue;
        foreach (BoxCollider box in Engine.scene.SelectMany(o => o.components.OfType<BoxCollider>()).Where(c => c.enabled))
        {
            Quaternion toLocal = Quaternion.Inverse(box.transform.rotation);
            N.Vector3 origin = (toLocal * (ray.origin - box.transform.position)).numerics;
            N.Vector3 direction = (toLocal * ray.direction).numerics;
            N.Vector3 half = box.size.numerics / 2;
            N.Vector3 t1 = (-half - origin) / direction;
            N.Vector3 t2 = (half - origin) / direction;
            N.Vector3 near = N.Vector3.Min(t1, t2);
            N.Vector3 far = N.Vector3.Max(t1, t2);
            // Clamping to 0 makes a ray that starts inside a box hit it at distance 0, while
            // Unity's raycasts don't detect colliders that the ray starts inside.
            float enter = Math.Max(0, Math.Max(near.X, Math.Max(near.Y, near.Z)));
            if (enter <= Math.Min(far.X, Math.Min(far.Y, far.Z)) && enter < nearest)
            {
                nearest = enter;
                hitInfo = new RaycastHit { transform = box.transform, point = ray.origin + ray.direction * enter };
            }
        }
        return hitInfo.transform;
    }
}

public class AudioClip : Object;

public class AudioSource : Behaviour
{
    public AudioClip clip;
    public bool isPlaying { get; private set; }

    /// <summary>
    /// isPlaying stays true here until Stop is called; in Unity it turns false on its own when the
    /// clip finishes.
    /// </summary>
    public void Play() => isPlaying = clip;

    public void Stop() => isPlaying = false;
}

public class Material : Object;

public class MeshRenderer : Component
{
    public Material material;
}

/// <summary>
/// A blank placeholder: a name and no picture.
/// </summary>
public class Sprite : Object;
