/*
 * Splits a raw request into fields at fixed offsets. Iterator is bytes 0–3 and Un is bytes 4–11.
 * Only when the request is longer than 12 bytes are Type at 12, Sum at 13–16 and Currency at 17–18
 * read, and only past 20 bytes is UserData taken from 20 to the end. Any parsing exception is
 * logged, and later properties stay unset.
 */
using System;
using ValtaRo.Extensions;

namespace ValtaRo.Models
{
	public class PosRequestModel
	{
		public PosRequestModel(byte[] array)
		{
			try
			{
				Length = array.Length;
				Iterator = array.SubArray(0, 4);
				Un = array.SubArray(4, 8);
				if (Length > 12)
				{
					Type = array[12];
					Sum = array.SubArray(13, 4);
					Currency = array.SubArray(17, 2);

					if (Length > 20)
					{
						UserData = array.SubArray(20, Length - 20);
					}

				}
			}
			catch (Exception ex)
			{
				Resto.Front.Api.PluginContext.Log.Error("Not valid request", ex);
			}
		}

		public void LogInfo()
		{
			Resto.Front.Api.PluginContext.Log.InfoFormat("Brisaro Request {0}: Iterator = {1} , UN = {2}", TypeToString(), Convert.ToBase64String(Iterator), Convert.ToBase64String(Un));
		}

		public int Length { get; set; }
		public byte[] Iterator { get; set; }
		public byte[] Un { get; set; }
		public byte Type { get; set; }
		public byte[] Sum { get; set; }
		public byte[] Currency { get; set; }
		public byte[] UserData { get; set; }

		/// <summary>
		/// Names the operation codes defined on BrisaroPaymentProcessor for LogInfo; any other byte
		/// reads "unknown".
		/// </summary>
		public string TypeToString()
		{
			switch (Type)
			{
				case BrisaroPaymentProcessor.TypePay:
					return "pay";
				case BrisaroPaymentProcessor.TypeRefund:
					return "refund";
				case BrisaroPaymentProcessor.TypeCancel:
					return "cancel";
				case BrisaroPaymentProcessor.TypeCheckResult:
					return "check result";
				case BrisaroPaymentProcessor.TypeRequestId:
					return "request ID";
				default:
					return "unknown";
			}
		}
	}
}
