// Stand-in for a Brisaro card terminal, which can't be had here. It plays the terminal's side of the wire
// format that the plug-in's own code fixes: requests as UdpProvider sends them, answers as PosResponseModel
// reads them, and documents printed to the plug-in's PrintServer as PrintClient reads them. Every card it
// is shown is approved; a cancel is approved while the open batch's payments cover it.
//   BrisaroTerminal.exe PAN [UDP port, 5757] [print server port, 7711]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace BrisaroTerminal
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length == 0)
			{
				Console.Error.WriteLine("usage: BrisaroTerminal.exe PAN [UDP port] [print server port]");
				return 2;
			}
			using (new Terminal(args[0], args.Length > 1 ? int.Parse(args[1]) : 5757, args.Length > 2 ? int.Parse(args[2]) : 7711))
			{
				Thread.Sleep(Timeout.Infinite);
			}
			return 0;
		}
	}

	/// <summary>The terminal, answering on UDP at 127.0.0.1 until it is disposed.</summary>
	public class Terminal : IDisposable
	{
		const byte Pay = 0x00, Cancel = 0x04, Reconciliation = 0xF0;
		const byte NotSuccess = 0x00, InProgress = 0x01, Success = 0x02;
		const byte EndOfTransmission = 0x04, BankCopy = 0x32, ClientCopy = 0x33, PeriodReport = 0x34, CheckList = 0x35, Notification = 0x36;
		static readonly Encoding PrintEncoding = Encoding.GetEncoding("windows-1251");

		readonly string pan;
		readonly int printPort;
		readonly UdpClient udp;
		/// <summary>Every operation by its UN.</summary>
		readonly Dictionary<long, Operation> operations = new Dictionary<long, Operation>();
		/// <summary>The approved operations since the last reconciliation.</summary>
		readonly List<Operation> batch = new List<Operation>();
		int lastReference;

		class Operation
		{
			public byte Type, Code = InProgress;
			public int Sum, Reference;
			public short Currency;
			public byte[] UserData;
		}

		public Terminal(string pan, int port = 5757, int printPort = 7711)
		{
			this.pan = pan;
			this.printPort = printPort;
			udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
			new Thread(Listen) { IsBackground = true }.Start();
			Log($"listening on UDP 127.0.0.1:{port}, printing to 127.0.0.1:{printPort}, card {Masked}");
		}

		public void Dispose() => udp.Close();

		void Listen()
		{
			try
			{
				while (true)
				{
					var from = new IPEndPoint(IPAddress.Any, 0);
					var answer = Answer(udp.Receive(ref from));
					if (answer != null)
						udp.Send(answer, answer.Length, from);
				}
			}
			catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
			{
				// closed by Dispose
			}
		}

		/// <summary>Iterator 4, UN 8, and for a new operation type 1, sum 4, currency 2, user data; iterator and UN alone ask for that UN's status.</summary>
		byte[] Answer(byte[] request)
		{
			if (request.Length != 12 && request.Length < 19)
			{
				Log($"ignored a request of {request.Length} bytes");
				return null;
			}
			var un = BitConverter.ToInt64(request, 4);
			lock (operations)
			{
				if (!operations.TryGetValue(un, out var operation) && request.Length > 12)
				{
					operation = new Operation
					{
						Type = request[12],
						Sum = BitConverter.ToInt32(request, 13),
						Currency = BitConverter.ToInt16(request, 17),
						UserData = request.Skip(19).ToArray()
					};
					operations.Add(un, operation);
					ThreadPool.QueueUserWorkItem(_ => Perform(operation));
				}
				var code = operation?.Code ?? NotSuccess;
				Log((request.Length == 12 ? "status request" : Name(request[12])) + $" UN {un}"
					+ (operation == null ? "" : $": sum {operation.Sum}, currency {operation.Currency}") + " -> " + Outcome(code, operation));

				// iterator 4, code 1, UN 8, bank response 12, cancel flag 1, type 1, sum 4, currency 2, PAN 19, user data
				var answer = request.Take(4).Concat(new[] { code }).Concat(BitConverter.GetBytes(un));
				if (operation != null)
				{
					answer = answer.Concat(Encoding.ASCII.GetBytes(operation.Reference.ToString("D12")))
						.Concat(new byte[] { (byte)(operation.Type == Cancel && code == Success ? 1 : 0), operation.Type })
						.Concat(BitConverter.GetBytes(operation.Sum))
						.Concat(BitConverter.GetBytes(operation.Currency))
						.Concat(Encoding.ASCII.GetBytes(pan.PadLeft(19)))
						.Concat(operation.UserData);
				}
				return answer.ToArray();
			}
		}

		/// <summary>Does the operation's work, printing its documents, and only then gives it its final code.</summary>
		void Perform(Operation operation)
		{
			byte code;
			lock (batch)
			{
				var paid = batch.Where(o => o.Type == Pay).Sum(o => o.Sum);
				var cancelled = batch.Where(o => o.Type == Cancel).Sum(o => o.Sum);
				switch (operation.Type)
				{
					case Pay:
						code = Approve(operation);
						break;
					case Cancel when operation.Sum <= paid - cancelled:
						code = Approve(operation);
						break;
					case Cancel:
						Print(Notification, $"Отмена на {Amount(operation.Sum)} отклонена: оплат в открытой смене на {Amount(paid - cancelled)}");
						code = NotSuccess;
						break;
					case Reconciliation:
						Print(PeriodReport, "СВЕРКА ИТОГОВ\n"
							+ $"ОПЛАТЫ: {batch.Count(o => o.Type == Pay)} НА {Amount(paid)}\n"
							+ $"ОТМЕНЫ: {batch.Count(o => o.Type == Cancel)} НА {Amount(cancelled)}\n"
							+ $"ИТОГО: {Amount(paid - cancelled)}");
						Print(CheckList, "РЕЕСТР ОПЕРАЦИЙ\n" + string.Concat(batch.Select(o =>
							$"{o.Reference:D12} {Title(o)} {Amount(o.Sum)} {Masked}\n")) + $"ВСЕГО: {batch.Count}");
						batch.Clear();
						code = Success;
						break;
					default:
						code = NotSuccess;
						break;
				}
			}
			lock (operations)
			{
				operation.Code = code;
			}
		}

		byte Approve(Operation operation)
		{
			operation.Reference = ++lastReference;
			batch.Add(operation);
			var slip = $"BRISARO\n{Title(operation)}\nСУММА: {Amount(operation.Sum)} {operation.Currency}\nКАРТА: {Masked}\nRRN: {operation.Reference:D12}\nОДОБРЕНО\n";
			Print(ClientCopy, slip + "КОПИЯ КЛИЕНТА");
			Print(BankCopy, slip + "КОПИЯ БАНКА");
			return Success;
		}

		/// <summary>One connection a document: type, text, 0x04; the 0x04 reply; end of sending; the second 0x04.</summary>
		void Print(byte type, string text)
		{
			try
			{
				using (var client = new TcpClient())
				{
					client.Connect(IPAddress.Loopback, printPort);
					client.ReceiveTimeout = 5000;
					var stream = client.GetStream();
					var document = new[] { type }.Concat(PrintEncoding.GetBytes(text)).Concat(new[] { EndOfTransmission }).ToArray();
					stream.Write(document, 0, document.Length);
					Confirmed(stream);
					client.Client.Shutdown(SocketShutdown.Send);
					Confirmed(stream);
				}
				Log($"printed document 0x{type:X2}");
			}
			catch (Exception e)
			{
				Log($"could not print document 0x{type:X2}: {e.Message}");
			}
		}

		static void Confirmed(Stream stream)
		{
			if (stream.ReadByte() != EndOfTransmission)
				throw new IOException("the print server did not confirm");
		}

		static string Title(Operation operation) => operation.Type == Pay ? "ОПЛАТА" : "ОТМЕНА";

		string Masked => pan.Length <= 4 ? pan : new string('*', pan.Length - 4) + pan.Substring(pan.Length - 4);

		static string Amount(int minorUnits) => (minorUnits / 100m).ToString("0.00", CultureInfo.InvariantCulture);

		static string Name(byte type)
		{
			switch (type)
			{
				case Pay: return "pay";
				case Cancel: return "cancel";
				case Reconciliation: return "reconciliation";
				default: return $"type 0x{type:X2}";
			}
		}

		static string Outcome(byte code, Operation operation) =>
			operation == null ? "declined (unknown UN)" : code == Success ? "approved" : code == InProgress ? "in progress" : "declined";

		static void Log(string message) => Console.WriteLine("{0:HH:mm:ss.fff} terminal: {1}", DateTime.Now, message);
	}
}
