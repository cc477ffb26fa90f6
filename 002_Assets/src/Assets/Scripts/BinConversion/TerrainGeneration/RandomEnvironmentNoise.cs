/*
 * Builds a height function for procedural terrain from a seed and a TerrainHeightType. The
 * constructor creates seeded Voronoi and simplex noise sources, then picks and stores one lambda
 * for the type. GetHeight only calls that lambda, so all per-sample work is in the chosen branch.
 * Flat and unknown types return 0, the Perlin-based types shift their sample point by the seed,
 * and the other types use fractal noise from the seeded sources.
 */
using UnityEngine;
using MELDEVEXEngine.Noise;

/// <summary>
/// This is the noise generator for the procedural terrain
/// </summary>
public class RandomEnvironmentNoise 
{
    private int seed;
    private TerrainHeightType type;
    private HeightFunction heightFunction;
    private delegate float HeightFunction(float x, float z);

    //Project MELDEVEXNoise
    private Noise voronoi, simplex;

    public RandomEnvironmentNoise(int seed, TerrainHeightType type)
    {
        this.seed = seed;
        this.type = type;

        //MELDEVEXEngine.Noise
        voronoi = new VoronoiNoise(seed);
        simplex = new SimplexNoise(seed);

        // An unknown type falls to the default branch, which logs and gives a flat height of 0
        // instead of throwing.
        switch (type)
        {
            //Flat plain, no height
            case TerrainHeightType.Flat:
                heightFunction = (float x, float z) =>
                {
                    return 0;
                };

                break;

            //Snowy valley
            case TerrainHeightType.Plains:
                heightFunction = (float x, float z) =>
                {
                    // Adding the seed moves the sample window across Unity's fixed Perlin field,
                    // so different seeds give different plains. Example: seed 5 and x = 10 sample
                    // at 15 × 0.099 = 1.485.
                    return Mathp.Abs(Mathf.PerlinNoise((x + seed) * 0.099f, (z + seed) * 0.099f));
                };

                break;

            //Mountains
            case TerrainHeightType.Hills:
                heightFunction = (float x, float z) =>
                {
                    // Same seed shift as Plains, but the factor 0.059 stretches features over
                    // about 1.7 times the distance, and the ×3 triples the height range.
                    return Mathp.Abs(Mathf.PerlinNoise((x + seed) * 0.059f, (z + seed) * 0.059f) * 3);
                };

                break;

            //Sandy flatlands
            case TerrainHeightType.DesertFlat:
                heightFunction = (float x, float z) =>
                {
                    // Voronoi noise is already seeded, so unlike the Perlin branches the
                    // coordinates are not offset by the seed.
                    float value = (float)FractalNoise.Turbulence(voronoi, x * 0.99f, z * 0.99f, 3, 1.99, 0.5);
                    return value;
                };

                break;

            //Moon surface flatlands
            case TerrainHeightType.MoonSurfaceFlat:
                heightFunction = (float x, float z) =>
                {
                    //Random slowly changing height as base
                    float value = (float)FractalNoise.Turbulence(voronoi, x * 0.099f, z * 0.099f, 1, 1.99, 0.5);
                    // Adds a simplex Jordan layer to the slow Voronoi base; the explicit cast
                    // throws InvalidCastException if the simplex source does not implement
                    // IDerivativeNoise.
                    value += (float)FractalNoise.Jordan((IDerivativeNoise)simplex, x * 0.039f, z * 0.039f, 4, 1.99, 0.5, 0.35, 0.8, 1.0);

                    return value;
                };

                break;

            case TerrainHeightType.Mountains:
                heightFunction = (float x, float z) =>
                {
                    float value = (float)FractalNoise.Billow(voronoi, x * 0.02f, z * 0.02f, 4, 1.99, 0.5) * 10f;
                    value += (float)FractalNoise.Ridge(simplex, x * 0.02f, z * 0.02f, 2, 1.99, 0.5) * 10f;

                    return value;
                };

                break;

            case TerrainHeightType.DesertHills:
                heightFunction = (float x, float z) =>
                {
                    float value = (float)FractalNoise.Billow(voronoi, x * 0.02f, z * 0.02f, 4, 1.99, 0.5) * 10f;
                    value += (float)FractalNoise.Ridge(simplex, x * 0.02f, z * 0.02f, 2, 1.99, 0.5) * 10f;
                    // Uses the same Billow plus Ridge sum as Mountains at the same 0.02 scale,
                    // then halves it, so these hills keep the mountain shapes at half height.
                    value *= 0.5f;

                    return value;
                };
                break;

            default:
                Debug.Log("Missing height function!");

                heightFunction = (float x, float z) =>
                {
                    return 0;
                };

                break;
        }

    }

    public float GetHeight(float x, float z)
    {
        return heightFunction(x, z);
    }

    //Color plains, flat, outside, normal mountains 
    private float LegacyPlains(float x, float z)
    {
        //Seeded Perlin
        //Color 2
        return Mathp.Abs(Mathf.PerlinNoise((x + seed) * 0.099f, (z + seed) * 0.099f));
    }
}
