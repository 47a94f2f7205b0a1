/*
 * Page control proxy deriving from ToolbarHostedView, with no members of its own.
 */
using System;

namespace MonoTouch.Design
{
    [Serializable]
    public class ProxiedPageControl : ToolbarHostedView
    {
        public ProxiedPageControl()
        {
        }
    }
}
