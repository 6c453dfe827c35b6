// Stand-in for UI Extensions' UIParticleSystem, which draws a particle system as a UI graphic:
// drawing is plain, so it keeps its material and the sprite given to ChangeSprite.
namespace UnityEngine.UI.Extensions
{
    public class UIParticleSystem : MaskableGraphic
    {
        public Sprite particleSprite;

        public void ChangeSprite(Sprite sprite)
        {
            particleSprite = sprite;
        }
    }
}
