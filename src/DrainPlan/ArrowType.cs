/*
 * Declares three arrow styles; Default is zero, so unset values read as Default.
 */
namespace DrainPlan {
    public enum ArrowType {
        Default,
        Double,
        Solid
    }
}
