/*
 * Adds an extra skin to the game's Mage survivor, built from meshes, textures and materials in an
 * asset bundle embedded in this assembly. Awake reads the hair-color setting, loads the bundle
 * once into static fields and hooks survivor catalog initialization. After the catalog has
 * finished, AddMerrin clones a base material, fills in the skin definition, picks the hair
 * material from the setting and appends the result to both the model's skin controller and
 * BodyCatalog's skin table.
 */
using BepInEx;
using BepInEx.Configuration;
using R2API;
using R2API.Utils;
using RoR2;
using System;
using System.Reflection;
using UnityEngine;

namespace Merrin
{
    [R2APISubmoduleDependency(nameof(PrefabAPI), nameof(LoadoutAPI), nameof(SurvivorAPI), nameof(ResourcesAPI))]

    [BepInDependency("com.bepis.r2api")]

    [BepInPlugin("com.Garterio.Merrin", "Merrin", "1.2.1")]
    public class Merrin : BaseUnityPlugin
    {        
        public static AssetBundle MainAssetBundle;
        public static AssetBundleResourcesProvider Provider;
        public static ConfigEntry<string> HairColor;

        // The Awake() method is run at the very start when the game is initialized.
        private void Awake()
        {
            // The value is matched later by exact, case-sensitive string comparison; a value that
            // matches none of the twelve names leaves the hair on the "White" material.
            HairColor = Config.Bind<string>(new ConfigDefinition("Merrin Hair Color", "Color"), "White",
                new ConfigDescription("Colors: Black, White, Red, Blonde, Redhead, Cyan, Blue, Brunette, Green, Pink, Purple, Fuscia."));

            // The fields are static, so this guard keeps the bundle from being loaded and
            // registered a second time if Awake runs again in the same process.
            if (MainAssetBundle == null)
            {
                using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Merrin.merrin"))
                {
                    MainAssetBundle = AssetBundle.LoadFromStream(stream);
                    // Registers the bundle with ResourcesAPI under the "@Merrin" prefix, so
                    // resource paths using that prefix can resolve to assets in this bundle.
                    Provider = new AssetBundleResourcesProvider("@Merrin", MainAssetBundle);
                    ResourcesAPI.AddProvider(Provider);
                }
            }
            // orig() runs first so the survivor catalog and its body prefabs exist before
            // AddMerrin reads SurvivorIndex.Mage from it.
            On.RoR2.SurvivorCatalog.Init += (orig) =>
            {
                orig();
                AddMerrin();
            };
        }        
        private void AddMerrin()
        {
            SurvivorDef survivorDef = SurvivorCatalog.GetSurvivorDef(SurvivorIndex.Mage);

            GameObject model = survivorDef.bodyPrefab;

            // Passing true includes inactive children. Every fixed index used below (0 to 7)
            // depends on this traversal order, so the body needs at least eight renderers or
            // indexing throws.
            Renderer[] rends = model.GetComponentsInChildren<Renderer>(true);

            ModelSkinController controller = model.GetComponentInChildren<ModelSkinController>();
            // The controller's GameObject becomes the skin's RootObject.
            GameObject gameObject = controller.gameObject;

            // Copies the first default material of the Commando body so that changing the copy
            // leaves Commando's own material untouched. The bundle material's standard texture
            // slots (_MainTex, _EmissionMap, _BumpMap) are then moved onto the copy's property
            // names.
            Material skin = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody").GetComponentInChildren<CharacterModel>().baseRendererInfos[0].defaultMaterial);
            skin.SetColor("_Color", Color.white);
            skin.SetTexture("_MainTex", MainAssetBundle.LoadAsset<Material>("MerrinMat").GetTexture("_MainTex"));
            skin.SetColor("_EmColor", Color.white);
            // Emission power is zero, so the emission texture set on the next line gives no
            // visible glow.
            skin.SetFloat("_EmPower", 0);
            skin.SetTexture("_EmTex", MainAssetBundle.LoadAsset<Material>("MerrinMat").GetTexture("_EmissionMap"));
            skin.SetFloat("_NormalStrength", 1f);
            skin.SetTexture("_NormalTex", MainAssetBundle.LoadAsset<Material>("MerrinMat").GetTexture("_BumpMap"));

            // All twelve hair materials are loaded up front, although only the one named by the
            // setting is used.
            Material White = MainAssetBundle.LoadAsset<Material>("White");
            Material Black = MainAssetBundle.LoadAsset<Material>("Black");
            Material Blonde = MainAssetBundle.LoadAsset<Material>("Blonde");
            Material Cyan = MainAssetBundle.LoadAsset<Material>("Cyan");
            Material Blue = MainAssetBundle.LoadAsset<Material>("Blue");
            Material Redhead = MainAssetBundle.LoadAsset<Material>("Redhead");
            Material Red = MainAssetBundle.LoadAsset<Material>("Red");
            Material Pink = MainAssetBundle.LoadAsset<Material>("Pink");
            Material Purple = MainAssetBundle.LoadAsset<Material>("Purple");
            Material Green = MainAssetBundle.LoadAsset<Material>("Green");
            Material Brunette = MainAssetBundle.LoadAsset<Material>("Brunette");
            Material Fuscia = MainAssetBundle.LoadAsset<Material>("Fuscia");

            // The skin builds on the controller's first skin. It hides the objects of renderers 0
            // and 1, gives the body and hair renderers new meshes and materials, and strips
            // material, shadows and overlays from renderers 2 to 5.
            LoadoutAPI.SkinDefInfo skinDefInfo = new LoadoutAPI.SkinDefInfo
            {
                Icon = MainAssetBundle.LoadAsset<Sprite>("icon"),
                Name = "Merrin",
                NameToken = "Merrin",
                RootObject = gameObject,
                BaseSkins = new SkinDef[]
                {
                    controller.skins[0]
                },
                UnlockableName = "",
                GameObjectActivations = new SkinDef.GameObjectActivation[] {              
                    new SkinDef.GameObjectActivation
                    {
                        // Setting shouldActivate to false turns off these two renderers' objects
                        // while this skin is applied.
                        gameObject = rends[0].gameObject,
                        shouldActivate = false
                    },
                    new SkinDef.GameObjectActivation
                    {
                        gameObject = rends[1].gameObject,
                        shouldActivate = false
                    },
                },
                RendererInfos = new CharacterModel.RendererInfo[]
                {
                    new CharacterModel.RendererInfo
                    {
                        // This is the modified copy of Commando's material. The entry is index 0
                        // of the array, paired with rends[7], which gets the body mesh below.
                        defaultMaterial = skin,
                        defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                        ignoreOverlays = false,
                        renderer = rends[7]
                    },
                    new CharacterModel.RendererInfo
                    {                        
                        defaultMaterial = MainAssetBundle.LoadAsset<Material>("White"),
                        defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                        ignoreOverlays = false,
                        renderer = rends[6]
                    },                    
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = null,
                        defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off,
                        ignoreOverlays = true,
                        renderer = rends[3]
                    },
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = null,
                        defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off,
                        ignoreOverlays = true,
                        renderer = rends[4]
                    },
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = null,
                        defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off,
                        ignoreOverlays = true,
                        renderer = rends[5]
                    },
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = null,
                        defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off,
                        ignoreOverlays = true,
                        renderer = rends[2]
                    }
                },
                MeshReplacements = new SkinDef.MeshReplacement[]
                {
                    new SkinDef.MeshReplacement
                    {
                        // These mesh replacements target the same renderers as the first two
                        // RendererInfos: 7 for the body and 6 for the hair.
                        mesh = MainAssetBundle.LoadAsset<Mesh>("MerrinMesh"),
                        renderer = rends[7]
                    },
                    new SkinDef.MeshReplacement
                    {
                        mesh = MainAssetBundle.LoadAsset<Mesh>("HairMesh"),
                        renderer = rends[6]
                    }
                },
                ProjectileGhostReplacements = new SkinDef.ProjectileGhostReplacement[] { },
                MinionSkinReplacements = new SkinDef.MinionSkinReplacement[] { }
            };

            // Entry 1 of this array is the hair renderer (rends[6]). The array is copied before
            // that entry is changed, and the copy replaces skinDefInfo.RendererInfos only when a
            // color matches. For example, "Pink" sets newRendInfos[1] to the Pink material and
            // keeps the other five entries.
            CharacterModel.RendererInfo[] rendInfos = skinDefInfo.RendererInfos;
            CharacterModel.RendererInfo[] newRendInfos = new CharacterModel.RendererInfo[rendInfos.Length];
            rendInfos.CopyTo(newRendInfos, 0);
            // The checks are separate ifs rather than else-ifs, but the names are distinct, so at
            // most one matches.
            if (HairColor.Value == "Black")
            {
                newRendInfos[1].defaultMaterial = Black;
                skinDefInfo.RendererInfos = newRendInfos;
            }
            if (HairColor.Value == "White")
            {
                newRendInfos[1].defaultMaterial = White;
                skinDefInfo.RendererInfos = newRendInfos;
            }
            if (HairColor.Value == "Red")
            {
                newRendInfos[1].defaultMaterial = Red;
                skinDefInfo.RendererInfos = newRendInfos;
            }
            if (HairColor.Value == "Pink")
            {
                newRendInfos[1].defaultMaterial = Pink;
                skinDefInfo.RendererInfos = newRendInfos;
            }
            if (HairColor.Value == "Green")
            {
                newRendInfos[1].defaultMaterial = Green;
                skinDefInfo.RendererInfos = newRendInfos;
            }
            if (HairColor.Value == "Blonde")
            {
                newRendInfos[1].defaultMaterial = Blonde;
                skinDefInfo.RendererInfos = newRendInfos;
            }
            if (HairColor.Value == "Purple")
            {
                newRendInfos[1].defaultMaterial = Purple;
                skinDefInfo.RendererInfos = newRendInfos;
            }
            if (HairColor.Value == "Blue")
            {
                newRendInfos[1].defaultMaterial = Blue;
                skinDefInfo.RendererInfos = newRendInfos;
            }
            if (HairColor.Value == "Cyan")
            {
                newRendInfos[1].defaultMaterial = Cyan;
                skinDefInfo.RendererInfos = newRendInfos;
            }
            if (HairColor.Value == "Brunette")
            {
                newRendInfos[1].defaultMaterial = Brunette;
                skinDefInfo.RendererInfos = newRendInfos;
            }
            if (HairColor.Value == "Redhead")
            {
                newRendInfos[1].defaultMaterial = Redhead;
                skinDefInfo.RendererInfos = newRendInfos;
            }
            if (HairColor.Value == "Fuscia")
            {
                newRendInfos[1].defaultMaterial = Fuscia;
                skinDefInfo.RendererInfos = newRendInfos;
            }

            // Array.Resize makes a new, longer array and points controller.skins at it, then the
            // new SkinDef takes the last slot. With 3 existing skins, the array grows to 4 and the
            // new skin sits at index 3.
            Array.Resize(ref controller.skins, controller.skins.Length + 1);
            controller.skins[controller.skins.Length - 1] = LoadoutAPI.CreateNewSkinDef(skinDefInfo);
            // BodyCatalog keeps its own static per-body skin arrays in a non-public "skins" field,
            // read here by reflection. The entry for this body could still point at the array from
            // before the resize, so it is replaced with the new one.
            SkinDef[][] allSkins = Reflection.GetFieldValue<SkinDef[][]>(typeof(BodyCatalog), "skins");
            // FindBodyIndex looks up the body by its prefab, which is the same object whose
            // controller was just changed.
            allSkins[BodyCatalog.FindBodyIndex(model)] = controller.skins;
            // Writes the table back into the field so the catalog's skins include the added skin.
            Reflection.SetFieldValue(typeof(BodyCatalog), "skins", allSkins);
        }
    }
}
