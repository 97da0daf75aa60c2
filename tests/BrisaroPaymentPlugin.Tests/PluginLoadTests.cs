/*
 * Checks what the plug-in registers with Host's services when it is built, and that disposing it
 * removes each registration.
 */
using FrontHost;
using Xunit;

namespace BrisaroPaymentPlugin.Tests
{
	public class PluginLoadTests : HostTest
	{
		[Fact]
		public void RegistersPaymentSystemButtonAndSessionClosingUntilDisposed()
		{
			// The Host is built first because its constructor sets the PluginContext services.
			var host = new Host();
			var plugin = new ValtaRo.BrisaroPaymentPlugin();

			var paymentSystem = Assert.Single(host.Operations.PaymentSystems.Values);
			Assert.Equal("brisaro_v2", paymentSystem.PaymentSystemKey);
			Assert.Equal("Brisaro", paymentSystem.PaymentSystemName);
			Assert.Contains("Brisaro cверка", host.Integration.Buttons.Keys);
			Assert.Single(host.Notifications.CafeSessionClosing);

			plugin.Dispose();
			Assert.Empty(host.Operations.PaymentSystems);
			Assert.Empty(host.Integration.Buttons);
			Assert.Empty(host.Notifications.CafeSessionClosing);
		}

		[Fact]
		public void RefusedRegistrationIsLoggedAndAddsNoButton()
		{
			var host = new Host();
			// The second plug-in registers under the same key, brisaro_v2, which OperationService
			// refuses by throwing.
			using (new ValtaRo.BrisaroPaymentPlugin())
			using (new ValtaRo.BrisaroPaymentPlugin())
			{
				Assert.Contains("Can't register brisaro payment system", Log.ToString());
				// After the refusal, only the first plug-in's button and session-closing handler
				// are expected to remain.
				Assert.Single(host.Integration.Buttons);
				Assert.Single(host.Notifications.CafeSessionClosing);
			}
		}
	}
}
