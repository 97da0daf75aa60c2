/*
 * Holds one operation's outcome; Status is Unknown unless set otherwise.
 */
namespace ValtaRo.Helpers
{
	public class CommitResult
	{
		public TransctionStatusEn Status { get; set; }
		public string BankId { get; set; }
		public string PanCard { get; set; }

		public CommitResult()
		{
			Status = TransctionStatusEn.Unknown;
		}
	}
}
