// Stand-in for iikoFront's plug-in SDK (Resto.Front.Api): the data, UI and attribute types the plug-in names.
using System;
using System.Xml.Linq;

namespace Resto.Front.Api.Attributes
{
	/// <summary>The licence module that the host checks before it loads the plug-in.</summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class PluginLicenseModuleIdAttribute : Attribute
	{
		public PluginLicenseModuleIdAttribute(int moduleId)
		{
		}
	}
}

namespace Resto.Front.Api.Exceptions
{
	/// <summary>Thrown by a payment processor; the host shows its message to the cashier.</summary>
	public class PaymentActionFailedException : Exception
	{
		public PaymentActionFailedException(string message) : base(message)
		{
		}
	}
}

namespace Resto.Front.Api.Extensions
{
	/// <summary>The plug-in imports this namespace and calls nothing in it; this type only lets the import resolve.</summary>
	public static class FrontExtensions
	{
	}
}

namespace Resto.Front.Api.Data.Cheques
{
	/// <summary>A document for the receipt printer: &lt;doc&gt; with one element a line.</summary>
	public class ReceiptSlip
	{
		public XElement Doc { get; set; }
	}
}

namespace Resto.Front.Api.Data.Orders
{
	public interface IOrder
	{
		Guid Id { get; }
	}
}

namespace Resto.Front.Api.Data.Payments
{
	public interface IPaymentDataContext
	{
		void SetRollbackData(string data);
		void SetInfoForReports(string info, string source);
	}

	public interface IPaymentItem
	{
	}
}

namespace Resto.Front.Api.Data.Organization
{
	public interface IPointOfSale
	{
	}
}

namespace Resto.Front.Api.Data.Security
{
	public interface IUser
	{
	}
}

namespace Resto.Front.Api.UI
{
	public interface IViewManager
	{
	}

	public interface IProgressBar
	{
	}
}
