// Stand-in for iikoFront's plug-in SDK (Resto.Front.Api), which no registry serves. It only declares what
// the plug-in uses; the host's part (creating the plug-in, the services, calling the payment processor)
// is played by stubs/FrontHost.
using System;
using Resto.Front.Api.Data.Cheques;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
	/// <summary>The host's services, set by the host before it creates the plug-in.</summary>
	public static class PluginContext
	{
		public static IOperationService Operations { get; set; }
		public static ILog Log { get; set; }
		public static IIntegrationService Integration { get; set; }
		public static INotificationService Notifications { get; set; }
	}

	/// <summary>A plug-in: the host creates it with its public constructor and disposes it on unload.</summary>
	public interface IFrontPlugin : IDisposable
	{
	}

	public interface ILog
	{
		void Info(string message);
		void InfoFormat(string format, params object[] args);
		void Warn(string message);
		void WarnFormat(string format, params object[] args);
		void Error(string message);
		void Error(string message, Exception exception);
		void ErrorFormat(string format, params object[] args);
	}

	public interface IOperationService
	{
		IDisposable RegisterPaymentSystem(IExternalPaymentProcessor paymentSystem, bool canProcessSilently);
		void AddNotificationMessage(string message, string title, TimeSpan duration);
	}

	public interface IIntegrationService
	{
		IDisposable AddButton(string caption, Action<IViewManager, IReceiptPrinter> callback);
	}

	public interface INotificationService
	{
		IDisposable SubscribeOnCafeSessionClosing(Action<IReceiptPrinter, IProgressBar> callback);
	}

	public interface IReceiptPrinter
	{
		void Print(ReceiptSlip slip);
	}

	/// <summary>A payment system the host calls when the cashier pays, returns or cancels with it.</summary>
	public interface IExternalPaymentProcessor
	{
		string PaymentSystemKey { get; }
		string PaymentSystemName { get; }

		void Pay(decimal sum, IOrder order, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier,
			IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);

		void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier,
			IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);

		void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier,
			IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);
	}
}
