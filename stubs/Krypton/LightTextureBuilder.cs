// Stand-in for the outside library Krypton, a 2D lighting renderer no package registry serves;
// written from the game's calls to it.
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Krypton
{
    #region LightTextureBuilder
    /// <summary>
    /// Builds light textures.
    /// </summary>
    public static class LightTextureBuilder
    {
        /// <summary>
        /// A square texture of the given size, white at the centre and fading to transparent at
        /// the edge of the inscribed circle.
        /// </summary>
        public static Texture2D CreatePointLight(GraphicsDevice device, int size)
        {
            Color[] data = new Color[size * size];
            float half = size / 2f;
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float distance = Vector2.Distance(new Vector2(x + 0.5f, y + 0.5f), new Vector2(half, half)) / half;
                    data[y * size + x] = Color.White * Math.Max(0f, 1f - distance);
                }
            }

            Texture2D texture = new Texture2D(device, size, size);
            texture.SetData(data);
            return texture;
        }
    }
    #endregion
}
