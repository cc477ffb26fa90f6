/*
 * Breakable window: the intact pane is hidden, and its prepared shard objects are activated,
 * despawned after random delays and joined by a random break sound. Breaking happens once, from a
 * collision with another object hierarchy during custom-battle runtime or from a direct
 * DestroyWindow call. FindPartsInChildren prepares the shards from the editor context menu.
 */
using System.Collections.Generic;
using UnityEngine;

public class GlassWindow : MonoBehaviour
{
    public GameObject[] parts;

    Collider c;
    Renderer ownRenderer;
    bool destroyed = false;
    Transform root;
    public AudioClip[] glassBreakSounds;

    private void Awake () {
        c = gameObject.GetComponent<Collider> ();
        ownRenderer = gameObject.GetComponent<Renderer>();
        if (c == null) {
            print ("[GlassWindow::Awake] The object " + gameObject.name + " needs a collider");
        }
        Renderer r = null;
        // Shard renderers are enabled ahead of time, so the shards show as soon as DestroyWindow
        // activates them.
        for (int i = 0; i < parts.Length; i++) {
            if ((r = parts[i].GetComponent<Renderer> ()) != null) {
                r.enabled = true;
            }
        }

        root = transform.root;
        gameObject.tag = "GlassWindow";
    }

    void OnCollisionEnter (Collision col) {
        if (!GameManager.IsCustomBattleRuntime) { //disable that interaction for arena only (broken in low quality)
            return;
        }
        if (destroyed) {
            return;
        }
        //ignore hits from ourselfs
        if (col.transform.root == root) {
            return;
        }

        DestroyWindow();
    }

    public void DestroyWindow () {
        if (destroyed) {
            return;
        }

        // Setting the flag first keeps repeated calls from removing the collider or spawning
        // shards twice.
        destroyed = true;
        Destroy (c);
        if (ownRenderer != null) {
            ownRenderer.enabled = false;
        }

        for (int i = 0; i < parts.Length; i++) {
            parts[i].SetActive (true);
            // Each shard is destroyed after its own random time between the DespawnData limits.
            Destroy (parts[i], UnityEngine.Random.Range(DespawnData.minObjectTime, DespawnData.maxObjectTime));
        }

        if(glassBreakSounds != null && glassBreakSounds.Length > 0)
        {
            AudioClip randomClip = glassBreakSounds[Random.Range(0, glassBreakSounds.Length)];
            AudioEffectManager.Play(ref randomClip, 1F, 50F, transform.position);
        }
    }

    /// <summary>
    /// The list holds each shard's Rigidbody in parts order, with null where a shard has none.
    /// </summary>
    public void DestroyWindowAndReturnParts(out List<Rigidbody> parts) {
        DestroyWindow();
        parts = new List<Rigidbody>();
        for (int i = 0; i < this.parts.Length; i++) {
            parts.Add(this.parts[i].GetComponent<Rigidbody>());
        }
    }

    [ContextMenu("Find Parts In Children")]
    private void FindPartsInChildren () {
        int childCount = transform.childCount;
        parts = new GameObject[childCount];
        for (int i = 0; i < childCount; i++) {
            parts[i] = transform.GetChild(i).gameObject;

            if(parts[i].GetComponent<Collider>() == null) {
                var mc = parts[i].AddComponent<MeshCollider>();
                mc.sharedMesh = parts[i].GetComponent<MeshFilter>().sharedMesh;
                mc.convex = true;
            }
            if(parts[i].GetComponent<Rigidbody>() == null) {
                parts[i].AddComponent<Rigidbody>().collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
            }
            parts[i].SetActive(false);
        }
    }
}
