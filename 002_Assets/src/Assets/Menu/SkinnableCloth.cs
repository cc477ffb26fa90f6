/*
 * Turns a static mesh into a skinned mesh that follows bones of a given armature, found by name.
 * Skin swaps the MeshRenderer for a SkinnedMeshRenderer and copies the mesh. It then binds the
 * vertices to a bone and builds bind poses from the current placement of the bones and the object.
 * The cloth therefore stays where it is and then moves with the bones.
 */
using UnityEngine;
using System;

public class SkinnableCloth : MonoBehaviour
{
    [Serializable]
    public class BoneData
    {
        public string boneName;
        [HideInInspector]
        public float[] weights;
    }

    public BoneData[] data;

    public void Skin(Transform armature)
    {
        MeshFilter meshFilter = gameObject.GetComponent<MeshFilter>();

        Material[] sharedMaterials = gameObject.GetComponent<MeshRenderer>().sharedMaterials;
        // Removed immediately rather than at the end of the frame, so only one renderer is on the
        // object when the skinned one is added.
        DestroyImmediate(gameObject.GetComponent<MeshRenderer>());
        var skinnedRenderer = gameObject.AddComponent<SkinnedMeshRenderer>();

        // Works on a copy so the shared mesh asset is left untouched.
        var newMesh = Instantiate(meshFilter.sharedMesh);


        var boneTransforms = new Transform[data.Length];
        for (int i = 0; i < boneTransforms.Length; i++)
        {
            boneTransforms[i] = FindBone(armature, data[i].boneName);
            if (boneTransforms[i] == null)
                Debug.LogWarning("SkinnableCloth::Skin -> FindBone (" + data[i].boneName + ") returned null");
        }

        var boneWeights = new BoneWeight[newMesh.vertexCount];

        int vertexCount = boneWeights.Length;
        // With joints fixed at 1, only case 0 runs. Every vertex gets weight 1 on bone index 0,
        // which is the bone named by the first data entry.
        const int joints = 1;

        for (int j = 0; j < joints; j++)
        {
            for (int i = 0; i < vertexCount; i++)
            {
                switch (j)
                {
                    case 0:
                        boneWeights[i].weight0 = 1f;
                        break;
                    case 1:
                        boneWeights[i].weight1 = data[j].weights[i];
                        break;
                    case 2:
                        boneWeights[i].weight2 = data[j].weights[i];
                        break;
                    case 3:
                        boneWeights[i].weight3 = data[j].weights[i];
                        break;
                    default:
                        break;
                }
            }
        }

        var bindPoses = new Matrix4x4[boneTransforms.Length];

        for (int i = 0; i < bindPoses.Length; i++)
        {
            var worldToLocal = boneTransforms[i].worldToLocalMatrix;
            var localToWorld = skinnedRenderer.transform.localToWorldMatrix;

            // Maps mesh space into the bone's space as it is now, so the current pose becomes the
            // rest pose.
            bindPoses[i] = worldToLocal * localToWorld;
        }

        newMesh.boneWeights = boneWeights;
        newMesh.bindposes = bindPoses;

        skinnedRenderer.bones = boneTransforms;
        if (boneTransforms.Length > 0) skinnedRenderer.rootBone = boneTransforms[0];

        skinnedRenderer.sharedMesh = newMesh;
        skinnedRenderer.sharedMaterials = sharedMaterials;
        skinnedRenderer.forceMatrixRecalculationPerRender = true;

        // The mesh filter is removed last because its mesh is read above.
        if (meshFilter != null) Destroy(meshFilter);
    }
    public void Disconnect(Transform bone)
    {
    }

    Transform FindBone(Transform armature, string name)
    {
        // Searches the armature and its active descendants, and returns the first transform whose
        // name matches, or null.
        foreach (var t in armature.GetComponentsInChildren<Transform>())
        {
            if (t.name == name)
                return t;
        }
        return null;
    } 
}
