/*
 * Lists sewer types: None, Auto, three named kinds and three custom slots.
 */
namespace DrainPlan {
    public enum SewerType {
        None,
        Auto,
        Foul,
        Storm,
        Combined,
        Custom1,
        Custom2,
        Custom3
    }
}
