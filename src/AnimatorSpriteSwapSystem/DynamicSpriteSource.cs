/*
 * Enumerates two sprite sources: one shared texture or separate textures.
 */
namespace AnimatorSpriteSwapSystem
{
    #region Enums

    // Dynamic sprite source
    public enum DynamicSpriteSource
    {
        SameTexture,
        SeparateTextures,
    }

    #endregion
}
