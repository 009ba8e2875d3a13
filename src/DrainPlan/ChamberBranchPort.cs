/*
 * Lists a center and two attach points as serializable branch port values.
 */
using System;

namespace DrainPlan {
    [Serializable]
    public enum ChamberBranchPort {
        Center,
        AttachPointA,
        AttachPointB
    }
}
