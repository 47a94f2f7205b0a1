/*
 * Stepper proxy deriving from ToolbarHostedView, with no members of its own.
 */
using System;

namespace MonoTouch.Design
{
    [Serializable]
    public class ProxiedStepper : ToolbarHostedView
    {
        public ProxiedStepper()
        {
        }
    }
}
