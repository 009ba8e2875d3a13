/*
 * Extension method reporting whether a DrainStyle allows scaling: the eight listed styles, None
 * included, return false, and every other value returns true.
 */
using UnityEngine;

namespace DrainPlan
{
    public static class DrainStyleRules
    {
        public static bool AllowsScaling(this DrainStyle style)
        {
            switch(style)
            {
                case DrainStyle.RWP:
                case DrainStyle.SVP:
                case DrainStyle.RoddingEye:
                case DrainStyle.Point:
                case DrainStyle.Node:
                case DrainStyle.Sink:
                case DrainStyle.Toilet:
                case DrainStyle.None:
                {
                    return false;
                }
                // Any style not in the case list above, including values outside the named enum
                // members, counts as scalable, so a fixed-size style must be listed there
                // explicitly.
                default:
                {
                    return true;
                }
            }
        }
    }
}
