/*
 * Connects the POS front to a card terminal as an external payment system. The plugin constructor
 * creates one BrisaroPaymentProcessor and registers it, then wires a reconciliation button and the
 * cafe-session-closing event to its Report method, keeping every returned handle so Dispose can
 * release them. Pay, PaySilently, Report, EmergencyCancelPayment and ReturnPayment each log, then
 * call PassOperation with a one-byte operation code. PassOperation sends it through the shared
 * UdpProvider, optionally with a PrintServer open around the exchange, turns failed statuses into
 * PaymentActionFailedException and saves the returned PAN in the payment context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;
using ValtaRo.Helpers;

namespace ValtaRo
{
	public static class BrisaroPaymentExtension
	{
		/// <summary>
		/// Drops only the zero bytes at the end by reversing, skipping leading zeros and reversing
		/// back. For example, {5,0,7,0,0} gives {5,0,7}, inner zeros stay, and an all-zero array
		/// gives an empty array; null or empty input is returned unchanged as the same reference.
		/// </summary>
		public static byte[] TrimTailingZeros(this byte[] arr)
		{
			if (arr == null || arr.Length == 0)
				return arr;
			return arr.Reverse().SkipWhile(x => x == 0).Reverse().ToArray();
		}
	}

	[PluginLicenseModuleId(21012508)]
	public class BrisaroPaymentPlugin : IFrontPlugin
	{
		/// <summary>
		/// Handles returned by the registration calls, kept so Dispose can release them; if
		/// payment-system registration throws, nothing is added and the list stays empty.
		/// </summary>
		readonly List<IDisposable> resources = new List<IDisposable>();

		public BrisaroPaymentPlugin()
		{
			// пример регистрации платежной системы
			var paymentSystem = new BrisaroPaymentProcessor();
			try
			{
				resources.Add(PluginContext.Operations.RegisterPaymentSystem(paymentSystem, false));
			}
			catch (Exception e)
			{
				PluginContext.Log.Error("Can't register brisaro payment system", e);
				// Returning here skips the button and session-closing hooks, so Report is wired up
				// only when the payment system itself registered; the plugin still loads.
				return;
			}

			// пример подключения плагина к кнопкам интеграции (в данном случае всё это делается насильно, исходя из того, что плагин делает)
			resources.Add(PluginContext.Integration.AddButton("Brisaro cверка", (v, printer) => paymentSystem.Report(null, printer, null)));

			// пример подключения плагина к событиям всякий раз когда будет закрыватся кассовая смена будет идти сверка  
			resources.Add(PluginContext.Notifications.SubscribeOnCafeSessionClosing(
				(printer, progressBar) => paymentSystem.Report(null, printer, null)));

			PluginContext.Log.Info($"Payment system brisaro registred successful");
		}

		public void Dispose()
		{
			foreach (var res in resources) res.Dispose();
		}
	}

	//пример класса для работы с платежной системой
	public class BrisaroPaymentProcessor : MarshalByRefObject, IExternalPaymentProcessor
	{
		/// <summary>
		/// Shared by every operation; stays null if its constructor throws, and then each
		/// PassOperation call ends in the generic PaymentActionFailedException.
		/// </summary>
		private readonly UdpProvider _udpProvider;

		/// <summary>
		/// One-byte operation codes passed to CommitOperation; PosRequestModel.TypeToString maps
		/// the same values back to names for logging.
		/// </summary>
		public const byte TypePay = 0x00;
		public const byte TypeRefund = 0x01;
		public const byte TypeCancel = 0x04;
		public const byte TypeCheckResult = 0xf0;
		public const byte TypeRequestId = 0xF1;
		/// <summary>
		/// A null lease keeps this MarshalByRefObject alive for as long as the host holds its
		/// proxy, instead of letting the remoting lease expire.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}

		public BrisaroPaymentProcessor()
		{
			try
			{
				_udpProvider = new UdpProvider();
			}
			catch (Exception ex)
			{
				PluginContext.Log.Error("Error in constructor PaymentProcessor", ex);
			}
		}


		/// <summary>
		/// Runs one terminal operation and returns normally only when the status is neither Unknown
		/// nor NotSuccess; every failure leaves as PaymentActionFailedException, so callers need to
		/// catch just that type.
		/// </summary>
		private void PassOperation(byte type, Guid transactionId, decimal sum, IReceiptPrinter printer, IPaymentDataContext context, string userData = "")
		{
			try
			{
				PluginContext.Log.InfoFormat("PassOperation BEGIN: transactionId = {0}", transactionId);

				CommitResult result;

				if (Properties.Settings.Default.BrisaroUseCustomPrintServer)
				{
					var timerElapsed = System.Diagnostics.Stopwatch.StartNew();

					// The print server is created before CommitOperation and stopped after it
					// returns, so the terminal can send receipts to it while the operation runs.
					var server = new PrintServer(Properties.Settings.Default.BrisaroPrintServerPort, type, printer);
					result = _udpProvider.CommitOperation(type, transactionId, sum, userData);
					server.StopListen();

					timerElapsed.Stop();

					if (Properties.Settings.Default.WriteByteLog)
					{
						// Milliseconds to seconds with three decimals, e.g. 12345 ms logs 12.345.
						PluginContext.Log.Info($"Elapsed time to Pay : {Math.Round((decimal)timerElapsed.ElapsedMilliseconds / 1000, 3, MidpointRounding.ToEven)} (sec)");
					}
				}
				else
				{
					result = _udpProvider.CommitOperation(type, transactionId, sum, userData);
				}

				PluginContext.Log.InfoFormat("PassOperation END response= {0}: transactionId = {1}", result, transactionId);

				// Unknown and NotSuccess throw; Success, InProgress and any other status fall to
				// default and count as done.
				switch (result.Status)
				{
					case TransctionStatusEn.Unknown:
						throw new PaymentActionFailedException("Ошибка выполнения операции. Проверьте подключение.");
					case TransctionStatusEn.NotSuccess:
						throw new PaymentActionFailedException("Операция не выполнена");
					default:
						// The PAN is saved both as rollback data and as report info, only when
						// there is a context and the terminal returned a non-empty PAN; the button
						// and closing event call Report with a null context, so nothing is stored
						// there.
						if ((context != null) && !string.IsNullOrEmpty(result.PanCard))
						{
							context.SetRollbackData(result.PanCard);
							context.SetInfoForReports(result.PanCard, "brisaro");
						}
						break;
				}
			}
			catch (PaymentActionFailedException e)
			{
				// This exception already carries a message for the cashier, so it is logged and
				// rethrown as is; the next handler wraps everything else in a generic one.
				PluginContext.Log.WarnFormat("Not Success Operation with transactionId = {0}", transactionId);
				throw;
			}
			catch (Exception e)
			{
				PluginContext.Log.Error(e.ToString());
				throw new PaymentActionFailedException("Ошибка выполнения операции");
			}
		}

		#region Члены IExternalPaymentProcessor

		// Метод который вызывается если плагина выбран для оплаты заказа 
		public void Pay(decimal sum, IOrder order, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier,
			IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
		{
			// Delegates to PaySilently; order must not be null because its Id is read, and
			// operationService and viewManager are not used.
			PaySilently(sum, order.Id, paymentTypeId, transactionId, pointOfSale, cashier, printer, context);
		}

		// Выполняется сверка итогов 
		public void Report(IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
		{
			try
			{

				// Reconciliation has no host transaction, so a fresh id is made for each call and
				// sent with sum 0.
				var transactionId = Guid.NewGuid();

				PluginContext.Log.InfoFormat("Report BEGIN transactionId = {0}", transactionId);

				PassOperation(TypeCheckResult, transactionId, 0, printer, context);

				PluginContext.Log.InfoFormat("Report END transactionId = {0}", transactionId);
			}
			catch (PaymentActionFailedException e)
			{
				PluginContext.Log.InfoFormat("Not Success Operation with Report");
				throw;
			}
			catch (Exception e)
			{
				PluginContext.Log.Error(e.ToString());
				throw new PaymentActionFailedException("Непредвиденная ошибка. Обратитесь к разработчику системы.");
			}
		}

		public void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
		{
			try
			{
				PluginContext.Log.InfoFormat("({0}) EmergencyCancelPayment BEGIN transactionId = {1}", DateTime.Now.ToLongTimeString(), transactionId);
				PassOperation(TypeCancel, transactionId, sum, printer, context);
				PluginContext.Log.InfoFormat("({0}) EmergencyCancelPayment END transactionId = {1}", DateTime.Now.ToLongTimeString(), transactionId);
			}
			catch (PaymentActionFailedException e)
			{
				PluginContext.Log.InfoFormat("Not Success Operation with transactionId = {0}", transactionId);
				throw;
			}
			catch (Exception e)
			{
				PluginContext.Log.Error(e.ToString());
				throw new PaymentActionFailedException("Непредвиденная ошибка. Обратитесь к разработчику системы.");
			}
		}

		public void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager,
			IPaymentDataContext context)
		{
			try
			{
				PluginContext.Log.InfoFormat("(ReturnPayment BEGIN transactionId = {0}, orderId = {1}", transactionId, orderId);
				// Uses the same TypeCancel code as EmergencyCancelPayment, with the return's
				// transaction id and sum.
				PassOperation(TypeCancel, transactionId, sum, printer, context); //0x04
				PluginContext.Log.InfoFormat("ReturnPayment END transactionId = {0}, orderId = {1}", transactionId, orderId);
			}
			catch (PaymentActionFailedException e)
			{
				PluginContext.Log.InfoFormat("Not Success Operation with transactionId = {0}", transactionId);
				throw;
			}
			catch (Exception e)
			{
				PluginContext.Log.Error(e.ToString());
				throw new PaymentActionFailedException("Непредвиденная ошибка. Обратитесь к разработчику системы.");
			}
		}

		public void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
		{
		}
		public void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
		{
		}
		/// <summary>
		/// Returning true lets the payment item be edited with no check.
		/// </summary>
		public bool OnPreliminaryPaymentEditing(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
		{
			return true;
		}
		/// <summary>
		/// Returns without an order are refused with NotSupportedException.
		/// </summary>
		public void ReturnPaymentWithoutOrder(decimal sum, Guid paymentTypeId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager)
		{
			throw new NotSupportedException();
		}

		public void PaySilently(decimal sum, Guid orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
		{
			try
			{
				PluginContext.Log.InfoFormat("Pay BEGIN transactionId = {0}, orderId = {1}", transactionId, orderId);

				PassOperation(TypePay, transactionId, sum, printer, context);

				PluginContext.Log.InfoFormat("Pay END transactionId = {0}, orderId = {1}", transactionId, orderId);
			}
			catch (PaymentActionFailedException e)
			{
				PluginContext.Log.InfoFormat("Not Success Operation with transactionId = {0}, orderId = {1}", transactionId, orderId);
				throw;

			}
			catch (Exception e)
			{
				PluginContext.Log.Error(e.ToString());
				throw new PaymentActionFailedException("Непредвиденная ошибка. Обратитесь к разработчику системы.");
			}
		}

		public void EmergencyCancelPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
		{
		}

		/// <summary>
		/// Always true, so PaySilently is offered for any sum and order.
		/// </summary>
		public bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context)
		{
			return true;
		}

		public string PaymentSystemKey => "brisaro_v2";
		public string PaymentSystemName => "Brisaro";


		#endregion
	}
}
