/*
 * Commit outcomes: the response codes plus Unknown as -1.
 */
namespace ValtaRo.Helpers
{
    public enum TransctionStatusEn
    {
        Unknown = -1,
        NotSuccess = 0x00,
        InProgress = 0x01,
        Success = 0x02,
        Busy = 0x03
    }
}
