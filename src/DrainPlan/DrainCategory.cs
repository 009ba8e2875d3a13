/*
 * Lists seven drain categories; MH comes first, so it is the default value.
 */
namespace DrainPlan {
    public enum DrainCategory {
        MH,
        IC,
        Inlets,
        Fixtures,
        Storage,
        ControlnTreatment,
        Terminations
    }
}
