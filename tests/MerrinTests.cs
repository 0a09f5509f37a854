/*
 * Each case starts the plugin on a new game object and, where needed, fills the survivor catalog,
 * then checks the config file in the working directory, the Mage body's skin list and the bundle
 * the plugin loads. The skin list and the loaded bundle outlive a single case, so the checks read
 * the last skin and compare object identity, not counts.
 */
using System.IO;
using R2API.Utils;
using RoR2;
using UnityEngine;
using Xunit;

// Starts the plugin as the example does. The catalogs and hooks are static, as in a game that
// runs on, so every start adds one more hook.
public class MerrinTests
{
    /// <summary>
    /// This is the path that BaseUnityPlugin builds from the plugin's GUID, relative to the working
    /// directory.
    /// </summary>
    private const string ConfigPath = "BepInEx/config/com.Garterio.Merrin.cfg";

    /// <summary>
    /// xUnit runs this before every case, so the theory can write the file before any Start has
    /// made the folder.
    /// </summary>
    public MerrinTests() => Directory.CreateDirectory("BepInEx/config");

    private static void Start() => new GameObject("Merrin").AddComponent<Merrin.Merrin>();

    /// <summary>
    /// Start comes first, as in the example, so the plugin is set up before the catalog is filled.
    /// </summary>
    private static SkinDef[] StartAndInit()
    {
        Start();
        SurvivorCatalog.Init();
        return SurvivorCatalog.GetSurvivorDef(SurvivorIndex.Mage).bodyPrefab.GetComponentInChildren<ModelSkinController>().skins;
    }

    [Fact]
    public void StartWritesTheSettingWithWhite()
    {
        // With no file, Bind finds no setting and appends the section, description and default,
        // which the asserts then read back.
        File.Delete(ConfigPath);
        Start();
        string config = File.ReadAllText(ConfigPath);
        Assert.Contains("[Merrin Hair Color]", config);
        Assert.Contains("Colors: Black, White, Red, Blonde, Redhead, Cyan, Blue, Brunette, Green, Pink, Purple, Fuscia.", config);
        Assert.Contains("Color = White", config);
        Assert.Equal("White", Merrin.Merrin.HairColor.Value);
    }

    [Fact]
    public void SkinIsAppendedToTheMageWithItsLayout()
    {
        SkinDef[] skins = StartAndInit();
        GameObject body = SurvivorCatalog.GetSurvivorDef(SurvivorIndex.Mage).bodyPrefab;
        Renderer[] rends = body.GetComponentsInChildren<Renderer>(true);
        // The shared list grows across cases, so the newest skin is taken from the end.
        SkinDef skin = skins[skins.Length - 1];
        Assert.Equal("Merrin", skin.name);
        Assert.Same(skins[0], Assert.Single(skin.baseSkins));
        Assert.Same(body.GetComponentInChildren<ModelSkinController>().gameObject, skin.rootObject);
        Assert.Equal("icon", skin.icon.name);
        Assert.Equal("", skin.unlockableName);
        // The indexes follow the stub's depth-first renderer order: the objects of renderers 0 and
        // 1 are switched off, and rendererInfos map to renderers 7, 6, 3, 4, 5, 2, of which only
        // the first two carry a material.
        Assert.Equal(new[] { rends[0].gameObject, rends[1].gameObject }, System.Array.ConvertAll(skin.gameObjectActivations, a => a.gameObject));
        Assert.All(skin.gameObjectActivations, a => Assert.False(a.shouldActivate));
        Assert.Equal(new[] { rends[7], rends[6], rends[3], rends[4], rends[5], rends[2] }, System.Array.ConvertAll(skin.rendererInfos, i => i.renderer));
        Assert.All(skin.rendererInfos[2..], i => Assert.Null(i.defaultMaterial));
        Assert.Equal(new[] { rends[7], rends[6] }, System.Array.ConvertAll(skin.meshReplacements, m => m.renderer));
        Assert.Equal(new[] { "MerrinMesh", "HairMesh" }, System.Array.ConvertAll(skin.meshReplacements, m => m.mesh.name));

        Material merrinMat = Merrin.Merrin.MainAssetBundle.LoadAsset<Material>("MerrinMat");
        // The skin's material is a separate object holding MerrinMat's textures under _MainTex,
        // _EmTex and _NormalTex. The Commando original keeps CommandoBodyTexture and gains no
        // _EmTex, so the changes went to a copy.
        Material commando = Resources.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody").GetComponentInChildren<CharacterModel>().baseRendererInfos[0].defaultMaterial;
        Material material = skin.rendererInfos[0].defaultMaterial;
        Assert.NotSame(commando, material);
        Assert.Same(merrinMat.GetTexture("_MainTex"), material.GetTexture("_MainTex"));
        Assert.Same(merrinMat.GetTexture("_EmissionMap"), material.GetTexture("_EmTex"));
        Assert.Same(merrinMat.GetTexture("_BumpMap"), material.GetTexture("_NormalTex"));
        Assert.Equal("CommandoBodyTexture", commando.GetTexture("_MainTex").name);
        Assert.Null(commando.GetTexture("_EmTex"));

        // The body's slot in BodyCatalog's private skins array must be this same array, so the
        // catalog sees the appended skin.
        Assert.Same(skins, Reflection.GetFieldValue<SkinDef[][]>(typeof(BodyCatalog), "skins")[BodyCatalog.FindBodyIndex(body)]);
    }

    [Fact]
    public void StartRegistersTheBundleUnderMerrinOnce()
    {
        Start();
        AssetBundle bundle = Merrin.Merrin.MainAssetBundle;
        Start();
        Assert.Same(bundle, Merrin.Merrin.MainAssetBundle);
        // Resources.Load splits "@Merrin:Red" at the first colon and looks up the provider under
        // "@Merrin", which serves the same bundle instance.
        Assert.Same(bundle.LoadAsset<Material>("Red"), Resources.Load<Material>("@Merrin:Red"));
    }

    [Theory]
    [InlineData("Black", "Black")]
    [InlineData("White", "White")]
    [InlineData("Red", "Red")]
    [InlineData("Blonde", "Blonde")]
    [InlineData("Redhead", "Redhead")]
    [InlineData("Cyan", "Cyan")]
    [InlineData("Blue", "Blue")]
    [InlineData("Brunette", "Brunette")]
    [InlineData("Green", "Green")]
    [InlineData("Pink", "Pink")]
    [InlineData("Purple", "Purple")]
    [InlineData("Fuscia", "Fuscia")]
    [InlineData("red", "White")]
    public void ConfigValuePicksTheHairMaterial(string value, string material)
    {
        // Exact names pick the material of the same name. "red" differs in case from every listed
        // color and ends up with White.
        File.WriteAllText(ConfigPath, "[Merrin Hair Color]\nColor = " + value + "\n");
        SkinDef[] skins = StartAndInit();
        Assert.Same(Merrin.Merrin.MainAssetBundle.LoadAsset<Material>(material), skins[skins.Length - 1].rendererInfos[1].defaultMaterial);
    }
}
