/*
 * Defines three serializable scale modes, ordered Free, DiameterOnly, then Fixed.
 */
using System;

namespace DrainPlan {
    [Serializable]
    public enum ScaleMode {
        Free,
        DiameterOnly,
        Fixed
    }
}
