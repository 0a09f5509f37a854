// Stand-in for R2API, the game's modding library: the submodules the plugin asks for, skin
// creation, the bundle resource provider and static field access by name.
using System;
using System.Collections.Generic;
using System.Reflection;
using RoR2;
using UnityEngine;

namespace R2API
{
    /// <summary>
    /// Empty here, unlike R2API's PrefabAPI and SurvivorAPI, which carry members for cloning
    /// prefabs and adding survivors.
    /// </summary>
    public static class PrefabAPI { }

    public static class SurvivorAPI { }

    public static class ResourcesAPI
    {
        // Resources.Load answers "@Prefix:name" from the provider registered under that prefix.
        internal static readonly Dictionary<string, AssetBundleResourcesProvider> providers = new Dictionary<string, AssetBundleResourcesProvider>();

        public static void AddProvider(AssetBundleResourcesProvider provider) => providers[provider.modPrefix] = provider;
    }

    public static class LoadoutAPI
    {
        public struct SkinDefInfo
        {
            public SkinDef[] BaseSkins;
            public Sprite Icon;
            public string Name, NameToken, UnlockableName;
            public GameObject RootObject;
            public CharacterModel.RendererInfo[] RendererInfos;
            public SkinDef.MeshReplacement[] MeshReplacements;
            public SkinDef.GameObjectActivation[] GameObjectActivations;
            public SkinDef.ProjectileGhostReplacement[] ProjectileGhostReplacements;
            public SkinDef.MinionSkinReplacement[] MinionSkinReplacements;
        }

        public static SkinDef CreateNewSkinDef(SkinDefInfo skin) => new SkinDef
        {
            name = skin.Name,
            baseSkins = skin.BaseSkins,
            icon = skin.Icon,
            nameToken = skin.NameToken,
            unlockableName = skin.UnlockableName,
            rootObject = skin.RootObject,
            rendererInfos = skin.RendererInfos,
            meshReplacements = skin.MeshReplacements,
            gameObjectActivations = skin.GameObjectActivations,
            projectileGhostReplacements = skin.ProjectileGhostReplacements,
            minionSkinReplacements = skin.MinionSkinReplacements
        };
    }

    public class AssetBundleResourcesProvider
    {
        internal readonly string modPrefix;
        internal readonly AssetBundle bundle;

        public AssetBundleResourcesProvider(string modPrefix, AssetBundle bundle) => (this.modPrefix, this.bundle) = (modPrefix, bundle);
    }
}

namespace R2API.Utils
{
    public class R2APISubmoduleDependency : Attribute
    {
        /// <summary>
        /// The submodule names are ignored; in R2API this attribute makes it load just those
        /// submodules.
        /// </summary>
        public R2APISubmoduleDependency(params string[] submodules) { }
    }

    public static class Reflection
    {
        private const BindingFlags Static = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        public static T GetFieldValue<T>(Type staticType, string fieldName) => (T)staticType.GetField(fieldName, Static).GetValue(null);

        public static void SetFieldValue(Type staticType, string fieldName, object value) => staticType.GetField(fieldName, Static).SetValue(null, value);
    }
}
