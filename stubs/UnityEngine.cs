// Stand-in for the Unity engine: plain objects with the members the plugin calls; nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        /// <summary>
        /// This is a shallow memberwise copy, so a copied GameObject shares its component list and
        /// children with the original; Unity clones the whole hierarchy.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object => (T)original.Copy();

        internal virtual Object Copy() => (Object)MemberwiseClone();
    }

    public class Component : Object
    {
        public GameObject gameObject;
    }

    public class MonoBehaviour : Component { }

    public class ScriptableObject : Object { }

    public class Renderer : Component { }

    public class Texture : Object { }

    public class Sprite : Object { }

    public class Mesh : Object { }

    public struct Color
    {
        public float r, g, b, a;
        public static readonly Color white = new Color { r = 1, g = 1, b = 1, a = 1 };
    }

    public class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();
        private readonly GameObject[] children;

        /// <summary>
        /// Children are passed at construction; Unity's constructor takes component types instead,
        /// and children come from parenting transforms.
        /// </summary>
        public GameObject(string name, params GameObject[] children)
        {
            this.name = name;
            this.children = children;
        }

        // Runs the new component's Awake, as Unity does.
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
            return component;
        }

        // This object first, then its children in order, depth first.
        public T[] GetComponentsInChildren<T>(bool includeInactive) =>
            components.OfType<T>().Concat(children.SelectMany(child => child.GetComponentsInChildren<T>(includeInactive))).ToArray();

        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>(false).FirstOrDefault();
    }

    public class Material : Object
    {
        private Dictionary<string, object> properties = new Dictionary<string, object>();

        public void SetColor(string name, Color value) => properties[name] = value;

        public void SetTexture(string name, Texture value) => properties[name] = value;

        public void SetFloat(string name, float value) => properties[name] = value;

        public Texture GetTexture(string name) => properties.TryGetValue(name, out object value) ? value as Texture : null;

        internal override Object Copy()
        {
            Material copy = (Material)base.Copy();
            copy.properties = new Dictionary<string, object>(properties);
            return copy;
        }
    }

    // Reads a bundle in text form: a line an asset, "Type name", and for a material its
    // "property=texture" pairs; "#" starts a comment line.
    public class AssetBundle : Object
    {
        private readonly List<Object> assets = new List<Object>();

        /// <summary>
        /// Unity reads a built binary bundle; this one parses the text lines and closes the stream
        /// when done.
        /// </summary>
        public static AssetBundle LoadFromStream(Stream stream)
        {
            AssetBundle bundle = new AssetBundle();
            using (StreamReader reader = new StreamReader(stream))
            {
                for (string line; (line = reader.ReadLine()) != null;)
                {
                    string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (words.Length == 0 || words[0].StartsWith("#"))
                        continue;
                    Object asset = (Object)Activator.CreateInstance(Type.GetType("UnityEngine." + words[0], true));
                    asset.name = words[1];
                    foreach (string[] pair in words.Skip(2).Select(word => word.Split('=')))
                        ((Material)asset).SetTexture(pair[0], new Texture { name = pair[1] });
                    bundle.assets.Add(asset);
                }
            }
            return bundle;
        }

        public T LoadAsset<T>(string name) where T : Object => assets.OfType<T>().FirstOrDefault(asset => asset.name == name);
    }

    public static class Resources
    {
        // Filled by the game.
        internal static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static T Load<T>(string path) where T : Object
        {
            string[] parts = path.Split(new[] { ':' }, 2);
            if (parts.Length == 2 && R2API.ResourcesAPI.providers.TryGetValue(parts[0], out R2API.AssetBundleResourcesProvider provider))
                return provider.bundle.LoadAsset<T>(parts[1]);
            return assets.TryGetValue(path, out Object asset) ? asset as T : null;
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
}
