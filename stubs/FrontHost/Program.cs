// Stand-in for iikoFront, the restaurant POS that loads this plug-in, which can't be had here. It does the
// host's part and no more: it sets its services on PluginContext, creates the plug-in, runs the cashier's
// actions given on its command line and disposes the plug-in. It starts where iikoFront has already passed
// its licence check for the plug-in's module; it makes no key and passes no check of its own.
//   FrontHost.exe pay SUM | return SUM | cancel SUM | button | close-session ...
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Resto.Front.Api;
using Resto.Front.Api.Data.Cheques;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;
using ValtaRo;

namespace FrontHost
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			var host = new Host();
			using (new BrisaroPaymentPlugin())
			{
				host.Run(args);
			}
		}
	}

	/// <summary>The host's services, set on PluginContext when it is created.</summary>
	public class Host
	{
		public readonly OperationService Operations = new OperationService();
		public readonly IntegrationService Integration = new IntegrationService();
		public readonly NotificationService Notifications = new NotificationService();
		readonly ReceiptPrinter printer = new ReceiptPrinter();

		public Host()
		{
			PluginContext.Log = new ConsoleLog();
			PluginContext.Operations = Operations;
			PluginContext.Integration = Integration;
			PluginContext.Notifications = Notifications;
		}

		/// <summary>Runs the cashier's actions in order, printing each result as the cashier would see it.</summary>
		public void Run(params string[] actions)
		{
			for (var i = 0; i < actions.Length; i++)
			{
				var action = actions[i];
				try
				{
					switch (action)
					{
						case "pay":
							action += " " + actions[++i];
							PaymentSystem.Pay(Sum(actions[i]), new Order(), Guid.NewGuid(), Guid.NewGuid(), null, null,
								Operations, printer, null, new PaymentDataContext());
							break;
						case "return":
							action += " " + actions[++i];
							PaymentSystem.ReturnPayment(Sum(actions[i]), Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), null, null,
								printer, null, new PaymentDataContext());
							break;
						case "cancel":
							action += " " + actions[++i];
							PaymentSystem.EmergencyCancelPayment(Sum(actions[i]), Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), null, null,
								printer, null, new PaymentDataContext());
							break;
						case "button":
							Integration.Buttons["Brisaro cверка"](null, printer);
							break;
						case "close-session":
							foreach (var handler in Notifications.CafeSessionClosing.ToList())
							{
								handler(printer, null);
							}
							break;
						default:
							Console.WriteLine("unknown action '{0}': use pay SUM, return SUM, cancel SUM, button, close-session", action);
							return;
					}
					Console.WriteLine("{0}: OK", action);
				}
				catch (PaymentActionFailedException e)
				{
					Console.WriteLine("{0}: {1}", action, e.Message);
				}
			}
		}

		IExternalPaymentProcessor PaymentSystem => Operations.PaymentSystems.Values.First();

		static decimal Sum(string text) => decimal.Parse(text, CultureInfo.InvariantCulture);
	}

	/// <summary>Undoes a registration when disposed.</summary>
	class Registration : IDisposable
	{
		readonly Action remove;

		public Registration(Action remove)
		{
			this.remove = remove;
		}

		public void Dispose() => remove();
	}

	public class OperationService : IOperationService
	{
		public readonly Dictionary<string, IExternalPaymentProcessor> PaymentSystems = new Dictionary<string, IExternalPaymentProcessor>();

		public IDisposable RegisterPaymentSystem(IExternalPaymentProcessor paymentSystem, bool canProcessSilently)
		{
			var key = paymentSystem.PaymentSystemKey;
			if (PaymentSystems.ContainsKey(key))
				throw new InvalidOperationException($"Payment system '{key}' is already registered");
			PaymentSystems.Add(key, paymentSystem);
			return new Registration(() => PaymentSystems.Remove(key));
		}

		public void AddNotificationMessage(string message, string title, TimeSpan duration)
		{
			Console.WriteLine("notification [{0}]: {1}", title, message);
		}
	}

	public class IntegrationService : IIntegrationService
	{
		public readonly Dictionary<string, Action<IViewManager, IReceiptPrinter>> Buttons = new Dictionary<string, Action<IViewManager, IReceiptPrinter>>();

		public IDisposable AddButton(string caption, Action<IViewManager, IReceiptPrinter> callback)
		{
			Buttons.Add(caption, callback);
			return new Registration(() => Buttons.Remove(caption));
		}
	}

	public class NotificationService : INotificationService
	{
		public readonly List<Action<IReceiptPrinter, IProgressBar>> CafeSessionClosing = new List<Action<IReceiptPrinter, IProgressBar>>();

		public IDisposable SubscribeOnCafeSessionClosing(Action<IReceiptPrinter, IProgressBar> callback)
		{
			CafeSessionClosing.Add(callback);
			return new Registration(() => CafeSessionClosing.Remove(callback));
		}
	}

	class ReceiptPrinter : IReceiptPrinter
	{
		public void Print(ReceiptSlip slip)
		{
			lock (this)
			{
				Console.WriteLine("---- slip ----");
				foreach (var line in slip.Doc.Elements())
				{
					Console.WriteLine(line.Value);
				}
				Console.WriteLine("--------------");
			}
		}
	}

	class PaymentDataContext : IPaymentDataContext
	{
		public void SetRollbackData(string data)
		{
			Console.WriteLine("rollback data: {0}", data);
		}

		public void SetInfoForReports(string info, string source)
		{
			Console.WriteLine("info for reports: {0} ({1})", info, source);
		}
	}

	class Order : IOrder
	{
		public Guid Id { get; } = Guid.NewGuid();
	}

	/// <summary>The host's log, to standard error, so that the cashier's results stand alone on standard output.</summary>
	class ConsoleLog : ILog
	{
		public void Info(string message) => Write("INFO", message);
		public void InfoFormat(string format, params object[] args) => Write("INFO", string.Format(format, args));
		public void Warn(string message) => Write("WARN", message);
		public void WarnFormat(string format, params object[] args) => Write("WARN", string.Format(format, args));
		public void Error(string message) => Write("ERROR", message);
		public void Error(string message, Exception exception) => Write("ERROR", message + ": " + exception.Message);
		public void ErrorFormat(string format, params object[] args) => Write("ERROR", string.Format(format, args));

		static void Write(string level, string message) => Console.Error.WriteLine("{0:HH:mm:ss.fff} {1} {2}", DateTime.Now, level, message);
	}
}
