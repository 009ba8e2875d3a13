/*
 * Gives four direction values; None is zero, so unset fields read as None.
 */
namespace DrainPlan {
    public enum Direction {
        None,
        Upstream,
        Downstream,
        Both
    }
}
