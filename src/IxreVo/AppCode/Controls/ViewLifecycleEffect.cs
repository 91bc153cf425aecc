/*
 * A routing effect registered under the name IxreVo.ViewLifecycleEffect; calling OnLoaded raises
 * Loaded with the given element as sender.
 */
using System;
using Xamarin.Forms;

namespace IxreVo
{
    public class ViewLifecycleEffect : RoutingEffect
    {
        public event EventHandler Loaded;

        public ViewLifecycleEffect() : base("IxreVo.ViewLifecycleEffect")
        {
        }

        public void OnLoaded(Element element)
        {
            Loaded?.Invoke(element, EventArgs.Empty);
        }
    }
}
