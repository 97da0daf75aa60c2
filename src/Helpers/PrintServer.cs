/*
 * Runs a TCP listener that turns documents from print clients into receipt slips or cashier
 * notifications. The constructor binds the port on all interfaces and starts a background thread.
 * That thread accepts clients one at a time and hands each one, together with this server, to
 * PrintClient.ReadClient. CountCurrentClients and DateLastClient are public so they can be shared
 * with that handler. StopListen waits on both before it stops the listener, which ends the accept
 * loop. A failure in the constructor is only logged, which leaves a server that is not listening.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using Resto.Front.Api.Data.Cheques;
using ValtaRo.Properties;

namespace ValtaRo.Helpers
{
    /// <summary>Класс TCP сервера для печати карт-чека</summary>
    internal class PrintServer
    {
        /// <summary>
        /// Stopping it from StopListen or from the finalizer makes a blocked AcceptTcpClient throw
        /// a SocketException, which ends StartListen.
        /// </summary>
        private readonly TcpListener Listener;
        /// <summary>Количество текущих подключенных клиентов</summary>
        public int CountCurrentClients { get; set; }
        /// <summary>Время последней транзакции</summary>
        public DateTime DateLastClient { get; set; }
        /// <summary>Интерфейс для принтера</summary>
        private readonly Resto.Front.Api.IReceiptPrinter _printer;
        /// <summary>Поток для сервера</summary>
        private readonly Thread _threadServer;
        /// <summary>Тип операций для которых сервер запущен</summary>
        private readonly byte _typeOperation;
        /// <summary>Запуск сервера</summary>
        public PrintServer(int port, byte typeOperation, Resto.Front.Api.IReceiptPrinter printer)
        {
            try
            {
                _printer = printer;
                CountCurrentClients = 0;
                _typeOperation = typeOperation;
                Listener = new TcpListener(IPAddress.Any, port);
                Listener.Start();
                // A background thread, so an accept loop that is still blocked does not keep the
                // process alive.
                _threadServer = new Thread(StartListen) { IsBackground = true };
                _threadServer.Start();
                Resto.Front.Api.PluginContext.Log.InfoFormat("PrintSever start on port {0} ...", port);
            }
            catch (Exception e)
            {
                Resto.Front.Api.PluginContext.Log.Error("Error in PrintServer", e);
            }
        }
        /// <summary>Остановка сервера</summary>
        ~PrintServer()
        {
            try
            {
                // Listener is null when the constructor failed before creating it.
                if (Listener != null)
                {
                    Listener.Stop();
                }
            }
            catch (Exception e)
            {
                Resto.Front.Api.PluginContext.Log.Error("Error when PrintServer dispose ", e);
            }
        }

        public void Print(PrintDocument document)
        {
            try
            {
                if (_printer != null)
                {
                    switch (document.Type)
                    {
                        // Availability checks and service documents produce no output here.
                        case PrintDocument.CheckAvailability:
                        case PrintDocument.Service:
                            break;
                        // Для обычных тикетов
                        case PrintDocument.CheckBankCopy:
                        case PrintDocument.CheckClientCopy:
                        case PrintDocument.PeriodReport:
                        case PrintDocument.CheckList:
                            // Each buffer line becomes a left element under a doc root, so a
                            // buffer with the lines A and B gives two left elements, A then B.
                            // ReadLine splits on \n, \r or \r\n.
                            XElement xml = new XElement("doc");
                            var reader = new System.IO.StringReader(document.Buffer);
                            var line = reader.ReadLine();
                            var lines = new System.Collections.Generic.List<string>();
                            while (line != null)
                            {
                                line = RemoveTroublesomeCharacters(line);
                                xml.Add(new XElement("left", line));
                                lines.Add(line);
                                line = reader.ReadLine();
                            }

                            // The cleaned lines are logged between 50-dash rulers, and only when
                            // the WriteCheckLog setting is on.
                            if (Settings.Default.WriteCheckLog)
                            {
                                Resto.Front.Api.PluginContext.Log.Info(document.TypeToString() + "\n" + new string('-',50) + "\n" + string.Join("\n",lines) + "\n" + new string('-', 50));
                            }

                            var slip = new ReceiptSlip {Doc = xml};
                            _printer?.Print(slip);
                            break;
                        case PrintDocument.Notification:
                            if (_printer != null)
                            {
                                // The buffer text is shown to the cashier as a four-second
                                // notification instead of being printed.
                                Resto.Front.Api.PluginContext.Operations.AddNotificationMessage(document.Buffer, "Brisaro", TimeSpan.FromSeconds(4));
                            }
                            break;
                    }

                }
                else
                {
                    // Reached when no printer was passed to the constructor, and the document is
                    // dropped.
                    Resto.Front.Api.PluginContext.Log.Error("CallPrint when _service or _print dispose");
                }
            }
            catch (Exception e)
            {
                Resto.Front.Api.PluginContext.Log.Error("Error with PrintDocument", e);
            }
        }

        private void StartListen()
        {
            try
            {
                // Clients are served in turn: the next connection is not accepted until
                // ReadWriteClient returns.
                while (true)
                {
                    var tcpClient = Listener.AcceptTcpClient();
                    ReadWriteClient(tcpClient);
                }
            }
            catch (SocketException se)
            {
                // A blocked accept fails with Interrupted when Listener.Stop is called, so this
                // case is logged as a normal stop.
                if (se.SocketErrorCode == SocketError.Interrupted)
                {
                    Resto.Front.Api.PluginContext.Log.InfoFormat("PrintServer success stopped");
                }
                else
                {
                    Resto.Front.Api.PluginContext.Log.Error("SocketException when listen TCP print clients", se);
                }
            }
            catch (Exception e)
            {
                Resto.Front.Api.PluginContext.Log.Error("Common Exception when listen TCP print clients", e);
            }
        }
        /// <summary> Остановка сервера </summary>
        public void StopListen()
        {
            try
            {
                Resto.Front.Api.PluginContext.Log.InfoFormat("Waiting PrintServer...");
                // Resetting the timestamp makes the wait last at least timeToDelay seconds from
                // now. Any later update to DateLastClient pushes the end further out.
                DateLastClient = DateTime.Now;

                // Result-check operations use the report grace period, and every other operation
                // type uses the payment grace period.
                var timeToDelay = _typeOperation == BrisaroPaymentProcessor.TypeCheckResult
                    ? Settings.Default.ReportTimeOutBeforeStopPrintServer
                    : Settings.Default.PayTimeOutBeforeStopPrintServer;
                // For example, with timeToDelay at 10 and no clients connected, the loop sleeps
                // about ten times for one second each before stopping.
                while (CountCurrentClients > 0 || DateLastClient.AddSeconds(timeToDelay) > DateTime.Now)
                {
                    Thread.Sleep(1000);
                }

                if (Listener != null)
                {
                    Listener.Stop();
                }

                // Stopping the listener should end StartListen. If the thread is still alive after
                // five seconds, it is aborted.
                _threadServer.Join(TimeSpan.FromSeconds(5));
                if (_threadServer.IsAlive)
                {
                    Resto.Front.Api.PluginContext.Log.Info("Need server abort");
                    _threadServer.Abort();
                }
            }
            catch (Exception e)
            {
                Resto.Front.Api.PluginContext.Log.Error("Error in PrintServer stop", e);
            }
        }
        /// <summary>TCP метод для биндинга</summary>
        private void ReadWriteClient(TcpClient tcpClient)
        {
            try
            {
                // Exceptions from one client are logged here so the accept loop keeps running for
                // the next client.
                PrintClient.ReadClient(tcpClient, this);
            }
            catch (Exception e)
            {
                Resto.Front.Api.PluginContext.Log.Error("Error with run tcp print client", e);
            }
        }

        /// <summary> Удаление недопустимых для XML символов </summary>
        private static string RemoveTroublesomeCharacters(string inString)
        {
            if (inString == null) { return null; }

            var newString = new StringBuilder();
            // IsXmlChar tests each UTF-16 unit on its own. As a result, control characters such as
            // 0x01 are removed, and so are both halves of any surrogate pair.
            foreach (var ch in inString.Where(c => XmlConvert.IsXmlChar(c) ))
            {
                newString.Append(ch);
            }
            return newString.ToString();
        }
    }
}
