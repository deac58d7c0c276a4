/*
 * A routing effect that resolves to the platform effect registered as
 * RenradorEffects.BorderEffect.
 */
using Xamarin.Forms;

namespace BubblesGame.Mobile.Core.Effects
{
    public class BorderEffect : RoutingEffect
    {
        public BorderEffect() : base("RenradorEffects.BorderEffect")
        {

        }
    }
}
