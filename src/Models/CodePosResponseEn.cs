/*
 * Response codes from the terminal that drive CommitOperation's retry loop.
 */
namespace ValtaRo.Models
{
    public enum CodePosResponseEn
    {
        NotSuccess = 0x00,
        InProgress = 0x01,
        Success = 0x02,
        Busy = 0x03
    }
}
