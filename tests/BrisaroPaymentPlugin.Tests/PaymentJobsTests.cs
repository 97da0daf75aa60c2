/*
 * Runs FrontHost's cashier actions against an in-process Terminal on the tests' own ports and
 * checks the captured output and log. RunWithTerminal starts a terminal, runs
 * FrontHost.Program.Main, which builds a Host and the plug-in, and then disposes the terminal so
 * its UDP port is free for the next test. The terminal logs to Console.Out, so its lines land in
 * Output next to the cashier's results.
 */
using System;
using System.Text.RegularExpressions;
using BrisaroTerminal;
using ValtaRo.Helpers;
using ValtaRo.Properties;
using Xunit;

namespace BrisaroPaymentPlugin.Tests
{
	/// <summary>The cashier's jobs as FrontHost runs them, against the terminal stand-in on this machine.</summary>
	public class PaymentJobsTests : HostTest
	{
		const string Pan = "4111111111111111";

		string RunWithTerminal(params string[] actions)
		{
			using (new Terminal(Pan, TerminalPort, PrintServerPort))
			{
				FrontHost.Program.Main(actions);
			}
			return Output.ToString();
		}

		[Fact]
		public void PaySendsMinorUnitsAndCurrencyKeepsThePanAndPrintsBothCopies()
		{
			// 125.50 becomes 12550 minor units, and currency 643 comes from BrisaroCurrency as
			// HostTest sets it.
			var output = RunWithTerminal("pay", "125.50");

			Assert.Matches(@"pay UN -?\d+: sum 12550, currency 643 -> approved", output);
			// The terminal pads the PAN on the left to 19 characters in its answer, and that
			// padded form is expected here.
			Assert.Contains("rollback data: " + Pan.PadLeft(19), output);
			Assert.Contains("info for reports: " + Pan.PadLeft(19) + " (brisaro)", output);
			Assert.Contains("КОПИЯ КЛИЕНТА", output);
			Assert.Contains("КОПИЯ БАНКА", output);
			Assert.Contains("pay 125.50: OK", output);
		}

		[Fact]
		public void ReturnAndEmergencyCancelAreApprovedWithinTheBatchOnly()
		{
			// Pay 40 puts 4000 in the batch; return 25 is approved since 2500 ≤ 4000; cancel 15 is
			// approved since 1500 ≤ 4000 − 2500; return 0.01 is declined since 1 > 0.
			var output = RunWithTerminal("pay", "40", "return", "25", "cancel", "15", "return", "0.01");

			Assert.Matches(@"cancel UN -?\d+: sum 2500, currency 643 -> approved", output);
			Assert.Matches(@"cancel UN -?\d+: sum 1500, currency 643 -> approved", output);
			Assert.Contains("return 25: OK", output);
			Assert.Contains("cancel 15: OK", output);
			Assert.Contains("notification [Brisaro]: Отмена на 0.01 отклонена", output);
			Assert.Contains("return 0.01: Операция не выполнена", output);
		}

		[Fact]
		public void ButtonPrintsPeriodReportAndCheckList()
		{
			// A fresh terminal has an empty batch, but it still prints both reconciliation
			// documents.
			var output = RunWithTerminal("button");

			Assert.Contains("СВЕРКА ИТОГОВ", output);
			Assert.Contains("РЕЕСТР ОПЕРАЦИЙ", output);
			Assert.Contains("button: OK", output);
		}

		[Theory]
		[InlineData("EnablePrintPeriodReport", "РЕЕСТР ОПЕРАЦИЙ", "СВЕРКА ИТОГОВ")]
		[InlineData("EnablePrintBillList", "СВЕРКА ИТОГОВ", "РЕЕСТР ОПЕРАЦИЙ")]
		public void SessionClosingLeavesOutTheDisabledSlip(string setting, string printed, string leftOut)
		{
			// xUnit builds a new HostTest for each case, so this setting returns to true in the
			// next test.
			Settings.Default[setting] = false;

			var output = RunWithTerminal("close-session");

			Assert.Contains(printed, output);
			Assert.DoesNotContain(leftOut, output);
			Assert.Contains("close-session: OK", output);
		}

		[Fact]
		public void StatusRequestByUnLogsTheTerminalsAnswer()
		{
			using (new Terminal(Pan, TerminalPort, PrintServerPort))
			{
				FrontHost.Program.Main(new[] { "pay", "10" });
				// The UN is taken from the terminal's log line in Output.
				var un = long.Parse(Regex.Match(Output.ToString(), @"pay UN (-?\d+)").Groups[1].Value);
				// Only the log written after this point, by SendShortUn, is checked.
				var logged = Log.ToString().Length;

				new UdpProvider().SendShortUn(un);

				var answer = Log.ToString().Substring(logged);
				Assert.Contains("Код ответа = Finish", answer);
				// A fresh terminal gives its first approval reference 1, written with 12 digits.
				Assert.Contains("BankId = 000000000001", answer);
			}
		}

		[Fact]
		public void PayWithoutTerminalTellsTheCashierToCheckTheConnection()
		{
			// No Terminal is started here, so nothing answers on TerminalPort.
			FrontHost.Program.Main(new[] { "pay", "10" });

			Assert.Contains("pay 10: Ошибка выполнения операции. Проверьте подключение.", Output.ToString());
		}

		[Fact]
		public void WithoutPrintServerPayIsApprovedAndNothingPrinted()
		{
			// The terminal's printing fails and is only logged, so the payment is still approved.
			Settings.Default["BrisaroUseCustomPrintServer"] = false;

			var output = RunWithTerminal("pay", "10");

			Assert.Contains("pay 10: OK", output);
			Assert.DoesNotContain("---- slip ----", output);
		}
	}
}
