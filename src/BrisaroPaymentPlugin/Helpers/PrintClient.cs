/*
 * Receives one print document from a TCP client and hands it to PrintServer. ReadClient reads a
 * first chunk whose byte 0 is the document type and whose rest is windows-1251 text, and answers
 * with one EndOfTransmission byte. It then appends later chunks until the peer closes its side,
 * and answers again. The document is printed unless settings switch off its type. PrintServer's
 * CountCurrentClients and DateLastClient are updated on entry and in the finally block, which also
 * closes the client.
 */
using System.Diagnostics;
using System.Net.Sockets;
using System.Text;
using ValtaRo.Properties;

namespace ValtaRo.Helpers
{
	using System;

	internal static class PrintClient
	{
		private const int SizeBuffer = 4096;

		private static readonly Random rnd = new Random();

		public static void ReadClient(TcpClient client, PrintServer printServer)
		{
			var timerElapsed = Stopwatch.StartNew();

			Resto.Front.Api.PluginContext.Log.Info("Start watch PrintClient.ReadClient");

			// Tags log lines only; values 0–99 can repeat across clients.
			int Id = rnd.Next(100);
			try
			{
				Resto.Front.Api.PluginContext.Log.InfoFormat("Start work with PrintClient with ID = {0} ...", Id);
				printServer.DateLastClient = DateTime.Now;
				printServer.CountCurrentClients++;
				var bytes = new byte[SizeBuffer];
				var encoding = System.Text.Encoding.GetEncoding("windows-1251");

				if (Properties.Settings.Default.WriteByteLog)
				{
					Resto.Front.Api.PluginContext.Log.Info($"ID = {Id} (1) Start watch PrintClient.ReadClient before .GetStream().Read to document");
				}

				var timerRead = Stopwatch.StartNew();
				var i = client.GetStream().Read(bytes, 0, bytes.Length);
				var trimBytes = bytes.TrimTailingZeros();
				var printDocument = new PrintDocument
				{
					Type = trimBytes[0],
					Buffer = string.Empty
				};
				if (i > 1)
				{
					// Byte 0 is the type; the text runs from byte 1 and drops a trailing
					// EndOfTransmission. For example, i = 5 with bytes T,a,b,c,EOT gives "abc"
					// (length 5 - 2 = 3).
					printDocument.Buffer += encoding.GetString(trimBytes, 1, trimBytes[i - 1] != PrintDocument.EndOfTransmission ? i - 1 : i - 2);
				}

				if (Properties.Settings.Default.WriteByteLog)
				{
					Resto.Front.Api.PluginContext.Log.Info($"ID = {Id} buffer(1) {i} = {BitConverter.ToString(trimBytes).Replace("-", "")}");
				}

				timerRead.Stop();
				
				// Acknowledges the first chunk before the remaining chunks are read.
				client.GetStream().WriteByte(PrintDocument.EndOfTransmission);
				client.GetStream().Flush();

				if (Settings.Default.WriteByteLog)
				{
					Resto.Front.Api.PluginContext.Log.Info($"ID = {Id} buffer(1) PrintClient.ReadClient after .GetStream().Read to document {timerRead.ElapsedMilliseconds}");
				}
				
				if (Settings.Default.WriteByteLog)
				{
					Resto.Front.Api.PluginContext.Log.Info($"ID = {Id} (2) Start watch PrintClient.ReadClient before .GetStream().Read to document");
				}
				timerRead = Stopwatch.StartNew();
				// Read returns 0 only when the peer closes its sending side, so the loop collects
				// every later chunk; a trailing EndOfTransmission byte in a chunk is left out of
				// the text.
				while ((i = client.GetStream().Read(bytes, 0, bytes.Length)) > 0)
				{
					var trimBytes2 = bytes.TrimTailingZeros();
					printDocument.Buffer += encoding.GetString(trimBytes2, 0, trimBytes2[i - 1] != PrintDocument.EndOfTransmission ? i : i - 1);
					if (Settings.Default.WriteByteLog)
					{
						Resto.Front.Api.PluginContext.Log.Info($"ID = {Id} buffer(2) {i} = {BitConverter.ToString(trimBytes2).Replace("-", "")}");
					}
				}
				timerRead.Stop();
				if (Properties.Settings.Default.WriteByteLog)
				{
					Resto.Front.Api.PluginContext.Log.Info($"ID = {Id} (2) PrintClient.ReadClient after .GetStream().Read to document {timerRead.ElapsedMilliseconds}");
				}

				client.GetStream().WriteByte(PrintDocument.EndOfTransmission);
				client.GetStream().Flush();

				// Both acknowledgements are already sent, so a filtered period report or bill list
				// is dropped without telling the peer.
				if (Properties.Settings.Default.EnablePrintPeriodReport != true && printDocument.Type == PrintDocument.PeriodReport)
				{
					return;
				}

				if (Properties.Settings.Default.EnablePrintBillList != true && printDocument.Type == PrintDocument.CheckList)
				{
					return;
				}

				printServer.Print(printDocument);
			}
			catch (Exception ex)
			{
				Resto.Front.Api.PluginContext.Log.Error("Error with TCP Client", ex);
			}
			finally
			{
				printServer.CountCurrentClients--;
				printServer.DateLastClient = DateTime.Now;
				client.Close();
				timerElapsed.Stop();
				Resto.Front.Api.PluginContext.Log.Info($"PrintClient.ReadClient : {timerElapsed.ElapsedMilliseconds} ms");
				Resto.Front.Api.PluginContext.Log.InfoFormat("Finish work with PrintClient with ID = {0} ...", Id);
			}
		}
	}
}
