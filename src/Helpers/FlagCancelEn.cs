/*
 * Three states for cancellation: not needed, canceled, in progress.
 */
namespace ValtaRo.Helpers
{
    public enum FlagCancelEn
    {
        NoNeed = 0,
        Canceled = 1,
        InProgress = 2
    }
}
