/*
 * Integer codes, each starting at 1, that the loader casts straight from the file for light
 * attenuation, light type and material.
 */
namespace Talnetec.Effects
{
    public enum LightAttenuationType : int
    {
        None = 1,
        Inverse = 2,
        InverseSquare = 3,
    }

    public enum LightType : int
    {
        Omni = 1,
        Targetspot = 2,
        Directional = 3,
    }

    public enum MaterialType : int
    {
        Standard = 1,
        Lightmap = 2,
        Cell = 3,
        Blend = 4,
        TexName = 5,
    }
}
