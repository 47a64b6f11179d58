// Content pipeline side of the FuncWorks.XNA.XTiled stand-in, an outside library no package
// registry serves; written from the game's calls.
using Microsoft.Xna.Framework.Content.Pipeline;

namespace FuncWorks.XNA.XTiled.Pipeline
{
    /// <summary>
    /// Passes the imported map on to MapWriter unchanged.
    /// </summary>
    [ContentProcessor(DisplayName = "TmxProcessor")]
    public class TmxProcessor : ContentProcessor<MapContent, MapContent>
    {
        public override MapContent Process(MapContent input, ContentProcessorContext context)
        {
            return input;
        }
    }
}
