/*
 * Text view proxy that builds on the scroll view proxy but accepts no children.
 */
using System;

namespace MonoTouch.Design
{
    [Serializable]
    public class ProxiedTextView : ProxiedScrollView
    {
        public ProxiedTextView()
        {
        }

        public override bool CanAddChild(ModelObject child)
        {
            return false;
        }
    }
}
