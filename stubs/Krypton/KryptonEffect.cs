// Stand-in for the outside library Krypton, a 2D lighting renderer no package registry serves;
// written from the game's calls to it.
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace Krypton
{
    #region KryptonEffect
    /// <summary>
    /// The render helper's effect as the game uses it: its techniques by name and the current
    /// one. No effect file is loaded; "DebugDraw" names the BasicEffect technique for vertex
    /// colours without fog, the one the render helper's BasicEffect draws with.
    /// </summary>
    public class KryptonEffect
    {
        #region Initialization
        public KryptonEffect(BasicEffect basicEffect)
        {
            Techniques = new Dictionary<string, EffectTechnique>();
            Techniques["DebugDraw"] = basicEffect.Techniques["BasicEffect_VertexColor_NoFog"];
            CurrentTechnique = Techniques["DebugDraw"];
        }
        #endregion

        #region Properties
        public Dictionary<string, EffectTechnique> Techniques { get; private set; }
        public EffectTechnique CurrentTechnique { get; set; }
        #endregion
    }
    #endregion
}
