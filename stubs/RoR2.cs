// Stand-in for the game's own classes and its hook for SurvivorCatalog.Init. Its content is a
// Mage body, the one survivor, and a Commando body that Resources loads; nothing is drawn.
using System;
using System.Linq;
using UnityEngine;

namespace RoR2
{
    public enum SurvivorIndex { Mage }

    public class SurvivorDef
    {
        public GameObject bodyPrefab;
    }

    public class SkinDef : ScriptableObject
    {
        public SkinDef[] baseSkins;
        public Sprite icon;
        public string nameToken, unlockableName;
        public GameObject rootObject;
        public CharacterModel.RendererInfo[] rendererInfos;
        public GameObjectActivation[] gameObjectActivations;
        public MeshReplacement[] meshReplacements;
        public ProjectileGhostReplacement[] projectileGhostReplacements;
        public MinionSkinReplacement[] minionSkinReplacements;

        public struct GameObjectActivation
        {
            public GameObject gameObject;
            public bool shouldActivate;
        }

        public struct MeshReplacement
        {
            public Renderer renderer;
            public Mesh mesh;
        }

        public struct ProjectileGhostReplacement { }

        public struct MinionSkinReplacement { }
    }

    public class CharacterModel : MonoBehaviour
    {
        public RendererInfo[] baseRendererInfos;

        public struct RendererInfo
        {
            public Renderer renderer;
            public Material defaultMaterial;
            public UnityEngine.Rendering.ShadowCastingMode defaultShadowCastingMode;
            public bool ignoreOverlays;
        }
    }

    public class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins;
    }

    public static class BodyCatalog
    {
        private static GameObject[] bodyPrefabs;
        private static SkinDef[][] skins;

        public static int FindBodyIndex(GameObject bodyPrefab) => Array.IndexOf(bodyPrefabs, bodyPrefab);

        internal static void Fill(params GameObject[] bodies)
        {
            bodyPrefabs = bodies;
            skins = bodies.Select(body => body.GetComponentInChildren<ModelSkinController>().skins).ToArray();
        }
    }

    public static class SurvivorCatalog
    {
        private static SurvivorDef[] survivorDefs;

        /// <summary>
        /// An index outside the array throws IndexOutOfRangeException in this stub, unlike the
        /// game, which returns null for it.
        /// </summary>
        public static SurvivorDef GetSurvivorDef(SurvivorIndex survivorIndex) => survivorDefs[(int)survivorIndex];

        // Fills the catalogs anew, through the hooks added to On.RoR2.SurvivorCatalog.Init.
        public static void Init() => On.RoR2.SurvivorCatalog.Run(() =>
        {
            GameObject commando = Body("CommandoBody", 1), mage = Body("MageBody", 8);
            Resources.assets["Prefabs/CharacterBodies/CommandoBody"] = commando;
            survivorDefs = new[] { new SurvivorDef { bodyPrefab = mage } };
            BodyCatalog.Fill(commando, mage);
        });

        // A body whose model child holds its renderers, each on its own child, a character model
        // whose first renderer has a textured material, and a skin controller with a default skin.
        private static GameObject Body(string name, int renderers)
        {
            Renderer[] rends = Enumerable.Range(0, renderers).Select(i => new GameObject(name + "Part" + i).AddComponent<Renderer>()).ToArray();
            GameObject model = new GameObject(name + "Model", rends.Select(rend => rend.gameObject).ToArray());
            Material material = new Material { name = name + "Material" };
            material.SetTexture("_MainTex", new Texture { name = name + "Texture" });
            model.AddComponent<CharacterModel>().baseRendererInfos = new[]
            {
                new CharacterModel.RendererInfo { renderer = rends[0], defaultMaterial = material }
            };
            model.AddComponent<ModelSkinController>().skins = new[] { new SkinDef { name = name + "Default" } };
            return new GameObject(name, model);
        }
    }
}

namespace On.RoR2
{
    public static class SurvivorCatalog
    {
        public delegate void orig_Init();

        public delegate void hook_Init(orig_Init orig);

        public static event hook_Init Init;

        // Runs orig inside the hooks, the one added last outermost.
        internal static void Run(orig_Init orig)
        {
            foreach (hook_Init hook in Init?.GetInvocationList() ?? new Delegate[0])
            {
                orig_Init inner = orig;
                orig = () => hook(inner);
            }
            orig();
        }
    }
}
