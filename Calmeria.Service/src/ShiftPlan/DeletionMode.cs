/*
 * Two deletion modes: Edit and Delete.
 */
namespace Calmeria.Service.ShiftPlan {
    public enum DeletionMode {
        Edit,
        Delete
    }
}
