/*
 * Lists ten placement kinds, with None as the zero default value.
 */
namespace DrainPlan {
    public enum PlacementType {
        None,
        Chamber,
        Feature,
        Tank,
        Line,
        Blind,
        Combine,
        NodeOnly,
        ConnectPipe,
        InsertNode
    }
}
