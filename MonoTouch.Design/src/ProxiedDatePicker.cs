/*
 * Date picker proxy with one extra settable flag, DontUseCurrentDate, and no other logic.
 */
using System;

namespace MonoTouch.Design
{
    [Serializable]
	public class ProxiedDatePicker: ProxiedView
    {				
		public bool DontUseCurrentDate { get; set; }
	}
}
