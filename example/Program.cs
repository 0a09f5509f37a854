// The start: does the loader's part, adding the plugin to a game object, and the game's, filling
// its catalogs; then prints the Mage body's skins.
using System;
using RoR2;
using UnityEngine;

new GameObject("Merrin").AddComponent<Merrin.Merrin>();
SurvivorCatalog.Init();
foreach (SkinDef skin in SurvivorCatalog.GetSurvivorDef(SurvivorIndex.Mage).bodyPrefab.GetComponentInChildren<ModelSkinController>().skins)
{
    Console.WriteLine("Skin: " + skin.name);
    if (skin.name == "Merrin")
    {
        Console.WriteLine("  body texture: " + skin.rendererInfos[0].defaultMaterial.GetTexture("_MainTex").name);
        Console.WriteLine("  hair: " + skin.rendererInfos[1].defaultMaterial.name);
        foreach (SkinDef.MeshReplacement replacement in skin.meshReplacements)
            Console.WriteLine("  mesh: " + replacement.mesh.name + " on " + replacement.renderer.gameObject.name);
    }
}
