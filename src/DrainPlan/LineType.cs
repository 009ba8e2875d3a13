/*
 * Lists five line styles; Default is zero, while None comes last.
 */
namespace DrainPlan {
    public enum LineType {
        Default,
        Dashed,
        Dotted,
        Hybrid,
        None
    }
}
