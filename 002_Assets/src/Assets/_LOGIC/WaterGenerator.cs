/*
 * Abstract base for water mesh generators holding a seed and size; subclasses fill a vertex list
 * and report a minimum through Generate.
 */
using System.Collections.Generic;
using UnityEngine;


public abstract class WaterGenerator
{
    protected int seed;
    protected int size;
    
    public abstract void Generate(ref List<Vector3> verts, ref float min);
    
    protected WaterGenerator(int seed, int size)
    {
        this.seed = seed;
        this.size = size;
    }
}
