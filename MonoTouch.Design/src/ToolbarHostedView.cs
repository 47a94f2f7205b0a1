/*
 * Abstract base shared by the button, page control, progress view, slider, stepper, switch and
 * text field proxies; it adds no members.
 */
using System;

namespace MonoTouch.Design
{
    [Serializable]
    public abstract class ToolbarHostedView : ProxiedView
    {
        protected ToolbarHostedView()
        {
        }
    }
}
