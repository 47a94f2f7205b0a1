/*
 * View proxy that takes no children: CanAddChild answers false and AddChildCore hands every child
 * to ThrowChildNotSupportException.
 */
using System;

namespace MonoTouch.Design
{
    [Serializable]
    public class ProxiedContainerView : ProxiedView
    {
        public ProxiedContainerView()
        {
        }

        protected override void AddChildCore(ModelObject child, int index)
        {
            ThrowChildNotSupportException(child);
        }

        public override bool CanAddChild(ModelObject child)
        {
            return false;
        }
    }
}
