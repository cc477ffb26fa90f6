/*
 * Smooths a polyline by fitting one AnimationCurve per axis, keyed on each point's fraction of the
 * total path length, and inserting the curves' value halfway in time between every pair of
 * neighbouring points. The original points are kept, so each pass turns n points into 2n - 1.
 * SmoothPoints repeats that pass, and AdvancedKeyframe keeps each key's normalized time beside its
 * Keyframe so the midpoint times can be read back. SmartSubdivide is separate and adds evenly
 * stepped points along segments longer than a limit.
 */
using System.Linq;
using System.Collections.Generic;
using System;
using UnityEngine;

public static class Interpolate
{
    /// <summary>
    /// Each iteration feeds the previous result back in, so 3 points become 5 after one pass and 9
    /// after two; zero iterations return a copy of the input.
    /// </summary>
    public static Vector3[] SmoothPoints(Vector3[] points, int iterations)
	{
        List<Vector3> workspace = points.ToList();
        for (int i = 0; i < iterations; i++)
        {
            workspace = Internal_SmoothPoints(workspace.ToArray());
        }
        return workspace.ToArray();
       
    }

    static List<Vector3> Internal_SmoothPoints(Vector3[] points)
    {
        float totalLength = 0;
        for(int i = 0; i < points.Length - 1; i++)
        {
            totalLength += Vector3.Distance(points[i], points[i + 1]);
        }

        List<AdvancedKeyframe> nx = new List<AdvancedKeyframe>();
        List<AdvancedKeyframe> ny = new List<AdvancedKeyframe>();
        List<AdvancedKeyframe> nz = new List<AdvancedKeyframe>();

        for(int i = 0; i < points.Length; i++)
        {
            // Arc length from the first point up to point i, recomputed from the start for every
            // point; with points at x = 0, 1 and 3 the total is 3 and the times are 0, 1/3 and 1.
            float dist = 0;
            for(int j = 0; j < i; j++)
            {
                dist += Vector3.Distance(points[j], points[j + 1]);
            }

            nx.Add(new AdvancedKeyframe(new Keyframe(dist / totalLength, points[i].x), dist / totalLength));
            ny.Add(new AdvancedKeyframe(new Keyframe(dist / totalLength, points[i].y), dist / totalLength));
            nz.Add(new AdvancedKeyframe(new Keyframe(dist / totalLength, points[i].z), dist / totalLength));
        }

        AnimationCurve curveX = new AnimationCurve(AdvancedKeyframe.KeyframeArrayFromAdvanced(nx.ToArray()));
        AnimationCurve curveY = new AnimationCurve(AdvancedKeyframe.KeyframeArrayFromAdvanced(ny.ToArray()));
        AnimationCurve curveZ = new AnimationCurve(AdvancedKeyframe.KeyframeArrayFromAdvanced(nz.ToArray()));

        // Starts at 1, so every key except the first gets smoothed tangents before any evaluation.
        for(int i = 1; i < points.Length; i++)
        {
            curveX.SmoothTangents(i, 0.5f);
            curveY.SmoothTangents(i, 0.5f);
            curveZ.SmoothTangents(i, 0.5f);
        }

        List<Vector3> returnPointsList = new List<Vector3>();
        // For every segment the start point is copied unchanged and one new point is read from the
        // curves at the midpoint of the two key times, e.g. halfway between 0 and 1/3 is 1/6.
        for(int i = 0; i < points.Length - 1; i++)
        {
            float dist = 0;
            for (int j = 0; j < i; j++)
            {
                dist += Vector3.Distance(points[j], points[j + 1]);
            }

            returnPointsList.Add(points[i]);

            returnPointsList.Add(new Vector3(
                   curveX.Evaluate(nx[i].normalizedTime
                    + Mathf.Abs(nx[i].normalizedTime - nx[i + 1].normalizedTime) / 2)
                   ,
               curveY.Evaluate(ny[i].normalizedTime
                    + Mathf.Abs(ny[i].normalizedTime - ny[i + 1].normalizedTime) / 2)
                   ,
               curveZ.Evaluate(nz[i].normalizedTime
                    + Mathf.Abs(nz[i].normalizedTime - nz[i + 1].normalizedTime) / 2)

                ));
        }

        // The loop stops one short, so the final point is appended here.
        returnPointsList.Add(points[points.Length - 1]);

        return returnPointsList;
    }

    /// <summary>
    /// Adds points at 1, 1 + maxDistance, 1 + 2·maxDistance ... units from each segment start while
    /// below the segment length; a segment of length 10 with maxDistance 3 gains points at 1, 4 and
    /// 7. Segments no longer than maxDistance are left as they are, and maxDistance must be
    /// positive for the step to advance.
    /// </summary>
    public static Vector3[] SmartSubdivide(Vector3[] source, float maxDistance = 3.0f)
    {
        List<Vector3> workspace = new List<Vector3>();
        for(int i = 0; i < source.Length; i++)
        {
            workspace.Add(source[i]);
            if (i < source.Length - 1)
            {
                Vector3 diff = source[i + 1] - source[i];

                float distance = diff.magnitude;

                diff.Normalize();

                if (distance > maxDistance)
                {
                    for (float j = 1; j < distance; j += maxDistance)
                    {
                        workspace.Add(source[i] + diff * j);
                    }
                }
            }
        }

        return workspace.ToArray();
    }

    [Serializable]
    public class AdvancedKeyframe
    {
        public Keyframe keyFrame;
        public float normalizedTime;

        public AdvancedKeyframe(Keyframe keyFrame, float normalizedTime)
        {
            this.keyFrame = keyFrame;
            this.normalizedTime = normalizedTime;
        }

        /// <summary>
        /// Copies the Keyframe of every entry in order, dropping the stored normalized time.
        /// </summary>
        public static Keyframe[] KeyframeArrayFromAdvanced(AdvancedKeyframe[] source)
        {
            List<Keyframe> returnKeyFramesList = new List<Keyframe>();
            for(int i = 0; i < source.Length; i++)
            {
                returnKeyFramesList.Add(source[i].keyFrame);
            }

            return returnKeyFramesList.ToArray();
        }
    }
}
