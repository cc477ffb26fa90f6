/*
 * Keeps a fixed set of reusable bullet impact effects for seven surface kinds and replays them at
 * hit points instead of creating objects per shot. Init instantiates preloadSize copies of each
 * prefab and caches each copy's Transform, root ParticleSystem and child ImpactDecal, and
 * PrepareInstance parks every copy at restPos, hides it from the hierarchy and keeps it across
 * scene loads. Each Show method takes the slot at its surface's index, moves and orients it to the
 * hit, restarts its particles and shows its decal, then advances the index and wraps at
 * preloadSize, so the oldest instance is reused. Init must run before any Show or ResetAll call,
 * since the lists start empty. ResetAll parks every instance again and syncs decal enabling with
 * Settings.bulletImpactEffects.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Being a ScriptableObject, its pools and indices live in whichever asset instance callers
/// reference, so every caller sharing that asset draws from the same slots; Instantiate and
/// DontDestroyOnLoad come from the UnityEngine.Object base.
/// </summary>
public class BulletImpactEffectPool : ScriptableObject
{
    /// <summary>
    /// Number of instances created per surface kind and the wrap point for every index. It must not
    /// change after Init, because Show wraps on the current value while the lists hold the count
    /// from Init; at 0, Init creates nothing and the first Show indexes an empty list.
    /// </summary>
    public int preloadSize = 30;

    //List container to pair prefab instance with its Transform, ParticleSystem and ImpactDecal components
    private List<(GameObject obj, Transform trans, ParticleSystem ps, ImpactDecal decal)> metalImpactEffects = new List<(GameObject, Transform, ParticleSystem, ImpactDecal)>();
    /// <summary>
    /// The tuple caches the lookups once at Init so a hit costs no GetComponent calls; entries are
    /// never removed, so list order is the reuse order.
    /// </summary>
    private List<(GameObject obj, Transform trans, ParticleSystem ps, ImpactDecal decal)> stoneImpactEffects = new List<(GameObject, Transform, ParticleSystem, ImpactDecal)>();
    private List<(GameObject obj, Transform trans, ParticleSystem ps, ImpactDecal decal)> woodImpactEffects = new List<(GameObject, Transform, ParticleSystem, ImpactDecal)>();
    private List<(GameObject obj, Transform trans, ParticleSystem ps, ImpactDecal decal)> sandImpactEffects = new List<(GameObject, Transform, ParticleSystem, ImpactDecal)>();
    private List<(GameObject obj, Transform trans, ParticleSystem ps, ImpactDecal decal)> dirtImpactEffects = new List<(GameObject, Transform, ParticleSystem, ImpactDecal)>();
    private List<(GameObject obj, Transform trans, ParticleSystem ps, ImpactDecal decal)> paintballImpactRedEffects = new List<(GameObject, Transform, ParticleSystem, ImpactDecal)>();
    private List<(GameObject obj, Transform trans, ParticleSystem ps, ImpactDecal decal)> paintballImpactBlueEffects = new List<(GameObject, Transform, ParticleSystem, ImpactDecal)>();

    //Prefab references
    [SerializeField]
    private GameObject metalImpactEffectPrefab;
    /// <summary>
    /// Slot the next metal hit will use; starts at 0 and stays in 0..preloadSize-1. Every surface
    /// kind has its own index, so hits on one surface never recycle another surface's effects.
    /// </summary>
    private int metalImpactIndex;
    [SerializeField]
    private GameObject stoneImpactEffectPrefab;
    private int stoneImpactIndex;
    [SerializeField]
    private GameObject woodImpactEffectPrefab;
    private int woodImpactIndex;
    [SerializeField]
    private GameObject sandImpactEffectPrefab;
    private int sandImpactIndex;
    [SerializeField]
    private GameObject dirtImpactEffectPrefab;
    private int dirtImpactIndex;
    [SerializeField]
    private GameObject paintballImpactRedEffectPrefab;
    private int paintballImpactRedIndex;
    [SerializeField]
    private GameObject paintballImpactBlueEffectPrefab;
    private int paintballImpactBlueIndex;
    //Final rest position
    private Vector3 restPos = new Vector3(10000f, 10000f, 10000f);

    //Initialize all the prefabs
    public void Init()
    {
        //Instantiate all prefab instances into their corresponded item lists so we can recycle the effects during gameplay
        for (int i = 0; i < preloadSize; i++) {
            //Metal Impact
            GameObject metalImpactEffectObj = Instantiate(metalImpactEffectPrefab);
            // Each prefab needs a ParticleSystem on its root and an ImpactDecal on itself or a
            // child, because the Show methods and ResetAll call into both without null checks.
            // Calling Init again appends another batch, but the indices wrap at preloadSize, so
            // only the first batch is ever shown.
            metalImpactEffects.Add((metalImpactEffectObj, metalImpactEffectObj.transform, PrepareInstance(metalImpactEffectObj), metalImpactEffectObj.GetComponentInChildren<ImpactDecal>()));

            //Stone Impact
            GameObject stoneImpactEffectObj = Instantiate(stoneImpactEffectPrefab);
            stoneImpactEffects.Add((stoneImpactEffectObj, stoneImpactEffectObj.transform, PrepareInstance(stoneImpactEffectObj), stoneImpactEffectObj.GetComponentInChildren<ImpactDecal>()));

            //Wood Impact
            GameObject woodImpactEffectObj = Instantiate(woodImpactEffectPrefab);
            woodImpactEffects.Add((woodImpactEffectObj, woodImpactEffectObj.transform, PrepareInstance(woodImpactEffectObj), woodImpactEffectObj.GetComponentInChildren<ImpactDecal>()));

            //Sand Impact
            GameObject sandImpactEffectObj = Instantiate(sandImpactEffectPrefab);
            sandImpactEffects.Add((sandImpactEffectObj, sandImpactEffectObj.transform, PrepareInstance(sandImpactEffectObj), sandImpactEffectObj.GetComponentInChildren<ImpactDecal>()));

            //Dirt Impact
            GameObject dirtImpactEffectObj = Instantiate(dirtImpactEffectPrefab);
            dirtImpactEffects.Add((dirtImpactEffectObj, dirtImpactEffectObj.transform, PrepareInstance(dirtImpactEffectObj), dirtImpactEffectObj.GetComponentInChildren<ImpactDecal>()));

            //Paintball Red Impact
            GameObject paintballImpactRedEffectObj = Instantiate(paintballImpactRedEffectPrefab);
            paintballImpactRedEffects.Add((paintballImpactRedEffectObj, paintballImpactRedEffectObj.transform, PrepareInstance(paintballImpactRedEffectObj), paintballImpactRedEffectObj.GetComponentInChildren<ImpactDecal>()));

            //Paintball Blue Impact
            GameObject paintballImpactBlueEffectObj = Instantiate(paintballImpactBlueEffectPrefab);
            // Seven instances are created per loop pass, so Init creates 7 * preloadSize objects
            // in total: 210 at the default of 30.
            paintballImpactBlueEffects.Add((paintballImpactBlueEffectObj, paintballImpactBlueEffectObj.transform, PrepareInstance(paintballImpactBlueEffectObj), paintballImpactBlueEffectObj.GetComponentInChildren<ImpactDecal>()));
        }
    }

    //Prepare each prefab instance component right after instantiation
    private ParticleSystem PrepareInstance(GameObject instance)
    {
        // Only the root is searched for the ParticleSystem; particle systems on children are still
        // driven through it, since Show passes true to Clear and Play.
        ParticleSystem ps = instance.GetComponent<ParticleSystem>();

        //Hide the object in hierarchy
        instance.hideFlags = HideFlags.HideInHierarchy;

        //Move it to our desired position
        instance.transform.position = restPos;

        //Persist it accross scenes
        DontDestroyOnLoad(instance);

        return ps;
    }

    //Reset all prefab instances back to their rest positions
    public void ResetAll()
    {
        //Metal Impact
        metalImpactEffects.ForEach(n => { n.trans.position = restPos; });

        //Stone Impact
        stoneImpactEffects.ForEach(n => { n.trans.position = restPos; });

        //Wood Impact
        woodImpactEffects.ForEach(n => { n.trans.position = restPos; });

        //Sand Impact
        sandImpactEffects.ForEach(n => { n.trans.position = restPos; });

        //Dirt Impact
        dirtImpactEffects.ForEach(n => { n.trans.position = restPos; });

        //Paintball Red Impact
        paintballImpactRedEffects.ForEach(n => { n.trans.position = restPos; });

        //Paintball Blue Impact
        paintballImpactBlueEffects.ForEach(n => { n.trans.position = restPos; });

        //Enable/Disable Impact Decal based on setting
        metalImpactEffects.ForEach(n => { n.decal.enabled = Settings.bulletImpactEffects; });
        // Decals already placed keep their enabled state until ResetAll runs again: turning the
        // setting off stops new impacts through the guard in each Show method, but earlier decals
        // are only disabled here.
        stoneImpactEffects.ForEach(n => { n.decal.enabled = Settings.bulletImpactEffects; });
        woodImpactEffects.ForEach(n => { n.decal.enabled = Settings.bulletImpactEffects; });
        sandImpactEffects.ForEach(n => { n.decal.enabled = Settings.bulletImpactEffects; });
        dirtImpactEffects.ForEach(n => { n.decal.enabled = Settings.bulletImpactEffects; });
        paintballImpactRedEffects.ForEach(n => { n.decal.enabled = Settings.bulletImpactEffects; });
        paintballImpactBlueEffects.ForEach(n => { n.decal.enabled = Settings.bulletImpactEffects; });
    }

    //Show bullet impact effect
    public void ShowMetalImpact(Vector3 pos, Vector3 normal)
    {
        //Disable impact effects according to setting
        if (!Settings.bulletImpactEffects) { return; }

        metalImpactEffects[metalImpactIndex].trans.position = pos;
        // LookRotation points the instance's forward axis along the surface normal, so an effect
        // authored to emit along +Z sprays away from the surface.
        metalImpactEffects[metalImpactIndex].trans.rotation = Quaternion.LookRotation(normal);
        // Clearing first drops particles still alive from this slot's previous hit, so a reused
        // slot starts with only the new burst.
        metalImpactEffects[metalImpactIndex].ps.Clear(true);
        metalImpactEffects[metalImpactIndex].ps.Play(true);
        metalImpactEffects[metalImpactIndex].decal.Show(1.5f);

        //Recycle oldest effect
        metalImpactIndex++;
        // With preloadSize 30, the 30th metal hit uses slot 29, the index becomes 30 and resets to
        // 0, so the 31st hit takes over the first instance even if its effect is still playing.
        if (metalImpactIndex >= preloadSize) { metalImpactIndex = 0; }
    }

    //Show bullet impact effect
    public void ShowStoneImpact(Vector3 pos, Vector3 normal)
    {
        //Disable impact effects according to setting
        if (!Settings.bulletImpactEffects) { return; }

        // Same steps as ShowMetalImpact, applied to the stone pool and its own index.
        stoneImpactEffects[stoneImpactIndex].trans.position = pos;
        stoneImpactEffects[stoneImpactIndex].trans.rotation = Quaternion.LookRotation(normal);
        stoneImpactEffects[stoneImpactIndex].ps.Clear(true);
        stoneImpactEffects[stoneImpactIndex].ps.Play(true);
        stoneImpactEffects[stoneImpactIndex].decal.Show(1.5f);

        //Recycle oldest effect
        stoneImpactIndex++;
        if (stoneImpactIndex >= preloadSize) { stoneImpactIndex = 0; }
    }

    //Show bullet impact effect
    public void ShowWoodImpact(Vector3 pos, Vector3 normal)
    {
        //Disable impact effects according to setting
        if (!Settings.bulletImpactEffects) { return; }

        woodImpactEffects[woodImpactIndex].trans.position = pos;
        woodImpactEffects[woodImpactIndex].trans.rotation = Quaternion.LookRotation(normal);
        woodImpactEffects[woodImpactIndex].ps.Clear(true);
        woodImpactEffects[woodImpactIndex].ps.Play(true);
        woodImpactEffects[woodImpactIndex].decal.Show(1.5f);

        //Recycle oldest effect
        woodImpactIndex++;
        // Wraps at preloadSize just like the metal index; wood slots are recycled only by wood
        // hits.
        if (woodImpactIndex >= preloadSize) { woodImpactIndex = 0; }
    }

    //Show bullet impact effect
    public void ShowSandImpact(Vector3 pos, Vector3 normal)
    {
        //Disable impact effects according to setting
        if (!Settings.bulletImpactEffects) { return; }

        sandImpactEffects[sandImpactIndex].trans.position = pos;
        sandImpactEffects[sandImpactIndex].trans.rotation = Quaternion.LookRotation(normal);
        sandImpactEffects[sandImpactIndex].ps.Clear(true);
        sandImpactEffects[sandImpactIndex].ps.Play(true);
        sandImpactEffects[sandImpactIndex].decal.Show(1.5f);

        //Recycle oldest effect
        sandImpactIndex++;
        // The sand hit after slot preloadSize-1 returns to slot 0.
        if (sandImpactIndex >= preloadSize) { sandImpactIndex = 0; }
    }

    //Show bullet impact effect
    public void ShowDirtImpact(Vector3 pos, Vector3 normal)
    {
        //Disable impact effects according to setting
        if (!Settings.bulletImpactEffects) { return; }

        dirtImpactEffects[dirtImpactIndex].trans.position = pos;
        dirtImpactEffects[dirtImpactIndex].trans.rotation = Quaternion.LookRotation(normal);
        dirtImpactEffects[dirtImpactIndex].ps.Clear(true);
        dirtImpactEffects[dirtImpactIndex].ps.Play(true);
        dirtImpactEffects[dirtImpactIndex].decal.Show(1.5f);

        //Recycle oldest effect
        dirtImpactIndex++;
        // Dirt index wraps at preloadSize, as for the other surfaces.
        if (dirtImpactIndex >= preloadSize) { dirtImpactIndex = 0; }
    }

    //Show bullet impact effect
    public void ShowRedPaintballImpact(Vector3 pos, Vector3 normal)
    {
        //Disable impact effects according to setting
        if (!Settings.bulletImpactEffects) { return; }

        // Red and blue paintball hits use separate pools, so each color cycles through its own
        // preloadSize instances and one color never replaces the other's decals.
        paintballImpactRedEffects[paintballImpactRedIndex].trans.position = pos;
        paintballImpactRedEffects[paintballImpactRedIndex].trans.rotation = Quaternion.LookRotation(normal);
        paintballImpactRedEffects[paintballImpactRedIndex].ps.Clear(true);
        paintballImpactRedEffects[paintballImpactRedIndex].ps.Play(true);
        paintballImpactRedEffects[paintballImpactRedIndex].decal.Show(1.5f);

        //Recycle oldest effect
        paintballImpactRedIndex++;
        // Red index wraps at preloadSize independently of the blue one.
        if (paintballImpactRedIndex >= preloadSize) { paintballImpactRedIndex = 0; }
    }

    //Show bullet impact effect
    public void ShowBluePaintballImpact(Vector3 pos, Vector3 normal)
    {
        //Disable impact effects according to setting
        if (!Settings.bulletImpactEffects) { return; }

        paintballImpactBlueEffects[paintballImpactBlueIndex].trans.position = pos;
        paintballImpactBlueEffects[paintballImpactBlueIndex].trans.rotation = Quaternion.LookRotation(normal);
        // Clear before Play, as in the other Show methods, restarts a reused slot with only the
        // new burst.
        paintballImpactBlueEffects[paintballImpactBlueIndex].ps.Clear(true);
        paintballImpactBlueEffects[paintballImpactBlueIndex].ps.Play(true);
        paintballImpactBlueEffects[paintballImpactBlueIndex].decal.Show(1.5f);

        //Recycle oldest effect
        paintballImpactBlueIndex++;
        // Blue index wraps back to 0 after slot preloadSize-1, like every other surface's index.
        if (paintballImpactBlueIndex >= preloadSize) { paintballImpactBlueIndex = 0; }
    }
}
