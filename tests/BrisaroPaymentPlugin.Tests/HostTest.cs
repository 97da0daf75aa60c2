using System;
using System.IO;
using ValtaRo.Properties;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrisaroPaymentPlugin.Tests
{
	/// <summary>
	/// Runs the plug-in in FrontHost's services with what the host prints to the cashier (standard output)
	/// and to its log (standard error) captured. Mono's test host reads no App.config, so the settings are set here:
	/// the terminal stand-in on this machine at ports of the tests' own, with short delays.
	/// </summary>
	public abstract class HostTest : IDisposable
	{
		/// <summary>
		/// Each test binds these two ports and changes the shared Settings.Default and Console.
		/// That is why the assembly turns off test parallelization.
		/// </summary>
		protected const int TerminalPort = 15757, PrintServerPort = 17711;
		protected readonly StringWriter Output = new StringWriter(), Log = new StringWriter();
		readonly TextWriter oldOut = Console.Out, oldError = Console.Error;

		protected HostTest()
		{
			// Every setting a test may change is set again here, so a change made by one test does
			// not carry into the next.
			Settings.Default["BrisaroIp"] = "127.0.0.1";
			Settings.Default["BrisaroPort"] = TerminalPort;
			Settings.Default["BrisaroPrintServerPort"] = PrintServerPort;
			Settings.Default["BrisaroTimeout"] = 500;
			Settings.Default["BrisaroRequestDelay"] = 50;
			Settings.Default["BrisaroMaxCountBadRequest"] = 2;
			Settings.Default["PayTimeOutBeforeStopPrintServer"] = 0;
			Settings.Default["ReportTimeOutBeforeStopPrintServer"] = 0;
			Settings.Default["BrisaroUseCustomPrintServer"] = true;
			Settings.Default["EnablePrintPeriodReport"] = true;
			Settings.Default["EnablePrintBillList"] = true;
			Settings.Default["BrisaroCurrency"] = (short)643;
			// The terminal's listener thread, its thread-pool work and the plug-in all write at
			// once, so the writers are synchronized.
			Console.SetOut(TextWriter.Synchronized(Output));
			Console.SetError(TextWriter.Synchronized(Log));
		}

		public void Dispose()
		{
			Console.SetOut(oldOut);
			Console.SetError(oldError);
		}
	}
}
