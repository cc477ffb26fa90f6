/*
 * Lets skinned clothing follow dismemberment. Awake caches the mesh's vertex colours,
 * PrepareDestruction copies the shared mesh, and each CutSkinnedCloth call records a cut body part
 * and rewrites bone weights on that copy. Vertices whose colour equals the part's vertexGroup are
 * bound fully to the part's bone, and the others to its former parent, so the cloth splits along
 * the colour boundary. PrepareDestruction must run before any cut, or cuts are ignored.
 */
using System.Collections.Generic;
using UnityEngine;

public class ClothSkin : MonoBehaviour
{
    private SkinnedMeshRenderer smr;
    private Color[] originalVertexColors;
    private Mesh destroyedMeshInstance;
    private List<(BodyPart, Transform)> dismemberedBones = new List<(BodyPart, Transform)>();

    private void Awake()
    {
        smr = gameObject.GetComponent<SkinnedMeshRenderer>();

        if (smr != null)
        {
            originalVertexColors = smr.sharedMesh.colors;
        }
    }

    public void PrepareDestruction()
    {
        if (smr != null)
        {
            destroyedMeshInstance = Instantiate(smr.sharedMesh);
        }
    }

    public void Map(Transform[] bones)
    {
        if (smr != null)
        {
            smr.bones = bones;
        }
    }

    public void CutSkinnedCloth(BodyPart part)
    {
        if (!part.detachGroup)
        {
            return;
        }

        if (smr == null)
        {
            return;
        }

        if (destroyedMeshInstance == null)
        {
            return;
        }

        // Cuts accumulate, and every recorded cut is reapplied to the same weights on each call.
        dismemberedBones.Add((part, part.transform.parent));

        Mesh m = destroyedMeshInstance;
        Transform[] bones = smr.bones;
        BoneWeight[] boneWeights = m.boneWeights;

        // Colours are indexed by vertex in the same way as boneWeights, so the two arrays must
        // have the same length.
        Color[] vertexColors = originalVertexColors;

        for (int i = 0; i < dismemberedBones.Count; i++)
        {
            if (dismemberedBones[i].Item1 == null)
            {
                continue;
            }

            // Only vertices weighted between exactly this bone and its former parent, in either
            // index slot, are changed. Their weights become 1 and 0, with no blending.
            int boneIndex = System.Array.IndexOf(bones, dismemberedBones[i].Item1.transform);
            int parentIndex = System.Array.IndexOf(bones, dismemberedBones[i].Item2);
            Color groupColor = dismemberedBones[i].Item1.vertexGroup;

            for (int j = 0; j < boneWeights.Length; j++)
            {
                if (boneWeights[j].boneIndex0 == boneIndex && boneWeights[j].boneIndex1 == parentIndex)
                {
                    boneWeights[j].weight1 = vertexColors[j] == groupColor ? 0 : 1;
                    boneWeights[j].weight0 = vertexColors[j] == groupColor ? 1 : 0;
                }
                if (boneWeights[j].boneIndex1 == boneIndex && boneWeights[j].boneIndex0 == parentIndex)
                {
                    boneWeights[j].weight0 = vertexColors[j] == groupColor ? 0 : 1;
                    boneWeights[j].weight1 = vertexColors[j] == groupColor ? 1 : 0;
                }
            }
        }

        m.boneWeights = boneWeights;

        smr.sharedMesh = m;
        // Matrix recalculation is forced briefly, and the delayed callback turns it off again if
        // the renderer still exists.
        smr.forceMatrixRecalculationPerRender = true;
        this.SuperInvoke(() => 
        {
            if (smr != null)
            {
                smr.forceMatrixRecalculationPerRender = false;
            }
        }, 2);
    }
    [ContextMenu("PrintBones")]
    private void PrintBones()
    {
        var a = gameObject.GetComponent<SkinnedMeshRenderer>();
        if (a != null)
        {
            for (int i = 0; i < a.bones.Length; i++)
            {
                print(a.bones[i]);
            }
        }
    }
}
