// A plain stand-in for the Unity engine, which cannot run here: only the members that the level
// generator calls, doing the plain work of each (objects, components, transforms, clones, random
// numbers, console logs). It renders nothing; Gizmos print their lines to the console.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        private string objectName;

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        /// <summary>
        /// Clones the GameObject with copies of its components and its children, named with
        /// "(Clone)" added. Given a component, this returns the clone's matching component.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            // Unlike Unity, this calls no Awake or OnEnable on the clone. MemberwiseClone also
            // copies every field, so references stay pointed at the original's objects, where
            // Unity remaps those inside the cloned hierarchy.
            Component component = original as Component;
            GameObject source = component != null ? component.gameObject : (GameObject)(Object)original;
            GameObject copy = source.Clone(null);
            copy.name = source.name + "(Clone)";

            if (component == null)
            {
                return (T)(Object)copy;
            }
            return (T)(Object)copy.components[source.components.IndexOf(component)];
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public Transform transform { get; private set; }
        public bool activeSelf { get; private set; }

        public GameObject(string name)
        {
            this.name = name;
            activeSelf = true;
            transform = AddComponent<Transform>();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            Attach(component);
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component component in components)
            {
                if (component is T)
                {
                    return (T)(object)component;
                }
            }
            return default(T);
        }

        /// <summary>
        /// Only the flag changes here, unlike Unity, which also calls OnEnable or OnDisable and
        /// changes activeInHierarchy for the children.
        /// </summary>
        public void SetActive(bool value)
        {
            activeSelf = value;
        }

        private void Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
        }

        internal GameObject Clone(Transform parent)
        {
            GameObject copy = new GameObject(name);
            copy.activeSelf = activeSelf;
            copy.transform.parent = parent;
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localScale = transform.localScale;
            copy.transform.localEulerAngles = transform.localEulerAngles;

            foreach (Component component in components)
            {
                if (component != transform)
                {
                    copy.Attach(component.Copy());
                }
            }
            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).gameObject.Clone(copy.transform);
            }
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        internal Component Copy()
        {
            return (Component)MemberwiseClone();
        }
    }

    public class MonoBehaviour : Component
    {
    }

    /// <summary>
    /// The position adds the parents' positions; their rotation and scale are ignored.
    /// </summary>
    public class Transform : Component
    {
        private readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;

        public Vector3 localPosition;
        public Vector3 localScale = new Vector3(1, 1, 1);
        public Vector3 localEulerAngles;

        public Transform parent
        {
            get { return parentTransform; }
            // The local position is kept, so the world position moves, unlike Unity's parent
            // setter, which keeps the world position.
            set
            {
                if (parentTransform != null)
                {
                    parentTransform.children.Remove(this);
                }
                parentTransform = value;
                if (value != null)
                {
                    value.children.Add(this);
                }
            }
        }

        public int childCount
        {
            get { return children.Count; }
        }

        public Vector3 position
        {
            get { return parentTransform == null ? localPosition : parentTransform.position + localPosition; }
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public void Rotate(Vector3 eulers)
        {
            localEulerAngles = localEulerAngles + eulers;
        }
    }

    public class Renderer : Component
    {
        /// <summary>
        /// A plain field that gives back the same object, unlike Unity, whose getter gives the
        /// renderer its own copy of the material.
        /// </summary>
        public Material material;
    }

    public class Material : Object
    {
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public override string ToString()
        {
            return string.Format("({0}, {1}, {2})", x, y, z);
        }
    }

    /// <summary>
    /// Unlike Unity's Color, this has no alpha, and its text reads RGB rather than RGBA.
    /// </summary>
    public struct Color
    {
        public float r, g, b;

        public Color(float r, float g, float b)
        {
            this.r = r;
            this.g = g;
            this.b = b;
        }

        public override string ToString()
        {
            return string.Format("RGB({0}, {1}, {2})", r, g, b);
        }
    }

    public static class Mathf
    {
        /// <summary>
        /// A value ending in .5 rounds to the even number, as in Unity.
        /// </summary>
        public static int RoundToInt(float f)
        {
            return (int)System.Math.Round(f, System.MidpointRounding.ToEven);
        }
    }

    public static class Random
    {
        private static System.Random generator = new System.Random();

        public static float value
        {
            // NextDouble never returns 1, while Unity's Random.value can.
            get { return (float)generator.NextDouble(); }
        }

        /// <summary>
        /// The upper bound is excluded.
        /// </summary>
        public static int Range(int minInclusive, int maxExclusive)
        {
            return generator.Next(minInclusive, maxExclusive);
        }

        public static void InitState(int seed)
        {
            generator = new System.Random(seed);
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            System.Console.WriteLine(message);
        }

        /// <summary>
        /// Warnings and errors print exactly like plain logs, unlike Unity's console, which marks
        /// their level.
        /// </summary>
        public static void LogWarning(object message)
        {
            System.Console.WriteLine(message);
        }

        public static void LogError(object message)
        {
            System.Console.WriteLine(message);
        }
    }

    /// <summary>
    /// The editor draws these lines in the scene view; here each line is printed to the console.
    /// </summary>
    public static class Gizmos
    {
        public static Color color { get; set; }

        public static void DrawLine(Vector3 from, Vector3 to)
        {
            System.Console.WriteLine(string.Format("Gizmo line {0} to {1} in {2}", from, to, color));
        }
    }

    public class HeaderAttribute : System.Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    public class SerializeField : System.Attribute
    {
    }

    public class RangeAttribute : System.Attribute
    {
        public RangeAttribute(float min, float max)
        {
        }
    }
}
