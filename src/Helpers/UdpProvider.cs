/*
 * Exchanges UDP datagrams with the payment terminal, using the address, port and receive timeout
 * from settings. Every request starts with a random 4-byte iterator, and the terminal's reply
 * carries one back so that CommitOperation can match replies to requests. CommitOperation builds
 * the operation body once and then resends it under new or repeated iterators. It stops at a final
 * answer, too many failed exchanges, or too many requests. SendShortUn sends one datagram and
 * ignores the reply, and SendByUdp turns timeouts and errors into null.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using ValtaRo.Extensions;
using ValtaRo.Models;
using ValtaRo.Properties;

namespace ValtaRo.Helpers
{
    public class UdpProvider
    {
        private readonly UdpClient _udpClient;
        /// <summary>
        /// Not readonly, because Receive overwrites it with the sender of each datagram.
        /// </summary>
        private IPEndPoint _endPoint;

        public UdpProvider()
        {
            try
            {
                var ipAddr = IPAddress.Parse(Settings.Default.BrisaroIp);
                _udpClient = new UdpClient();
                _udpClient.Client.ReceiveTimeout = Settings.Default.BrisaroTimeout;
                _endPoint = new IPEndPoint(ipAddr, Settings.Default.BrisaroPort);
                // Connect fixes the remote peer, so Send needs no address.
                _udpClient.Connect(_endPoint);
                Resto.Front.Api.PluginContext.Log.InfoFormat("Success connect to Brisaro Ip = {0}:{1}", Settings.Default.BrisaroIp, Settings.Default.BrisaroPort);
            }
            catch (Exception e)
            {
                Resto.Front.Api.PluginContext.Log.Error("Error in constructor UdpProvider", e);
                // The cause is logged and replaced by a plain exception, so callers must handle a
                // failed construction.
                throw new Exception("Error in constructor UdpProvider");
            }
        }

        public void Close()
        {
            _udpClient.Close();
        }

        private static readonly Random rnd = new Random();

        /// <summary>
        /// Four random bytes that CommitOperation compares with the iterator in each response.
        /// </summary>
        private static byte[] NextIterator()
        {
            var res = new byte[4];
            rnd.NextBytes(res);
            return res;
        }

        public void SendShortUn(long un)
        {
            var iter = NextIterator();
            // The datagram is 12 bytes: the iterator, then the 8-byte long in machine byte order.
            // The response returned by SendByUdp is ignored.
            var unBytes = BitConverter.GetBytes(un);
            var transaction = iter.Concat(unBytes).ToArray();
            SendByUdp(transaction);
        }

        public CommitResult CommitOperation(byte typeOperation, Guid transactionId, decimal sum, string userData)
        {
            try
            {
                // Only the first 8 bytes of the transaction GUID are sent.
                var guid = transactionId.ToByteArray().SubArray(0, 8);

                // The sum becomes an Int32 in minor units. With BrisaroSumRound at 2, 12.34 gives
                // 1234. With 0, Decimal.Round rounds halves to even, so 12.5 gives 12 and 13.5
                // gives 14. A sum too large for Int32 throws and ends in the catch below.
                var sumByte =
                    (BitConverter.GetBytes(Settings.Default.BrisaroSumRound == 0
                        ? Convert.ToInt32(Decimal.Round(sum))
                        : Convert.ToInt32(Math.Round(Math.Pow(10, Settings.Default.BrisaroSumRound) * (double)sum))));
                var currency = BitConverter.GetBytes(Settings.Default.BrisaroCurrency);
                // User data is ASCII-encoded and cut to 100 bytes, and any non-ASCII character
                // becomes '?'.
                var userDataBytes = Encoding.ASCII.GetBytes(userData).Take(100);
                // The body is laid out as GUID bytes, type byte, 4-byte sum, currency bytes and
                // user data. The iterator is added in front on each send.
                var message = guid.Add(typeOperation).Concat(sumByte).Concat(currency).Concat(userDataBytes).ToArray();

                var sourceMessage = message;

                PosResponseModel posResponse = null;
                var countBad = 0;
                var countRequest = 0;
                var iter = NextIterator();
                // The loop repeats while failures stay within BrisaroMaxCountBadRequest and the
                // last reply is either missing, Busy, InProgress, or carrying a different
                // iterator.
                while (countBad <= Settings.Default.BrisaroMaxCountBadRequest
                    && (posResponse == null
                    || posResponse.Code == CodePosResponseEn.Busy
                    || posResponse.Code == CodePosResponseEn.InProgress
                    || !IterIsEqual(iter, posResponse.Iterator)))
                {
                    // A new iterator is drawn after a timeout or after a reply to the current
                    // iterator. A reply carrying another iterator keeps the current one, so the
                    // same request is sent again.
                    if (posResponse == null || IterIsEqual(iter, posResponse.Iterator))
                    {
                        iter = NextIterator();
                    }

                    message = iter.Concat(sourceMessage).ToArray();
                    posResponse = SendByUdp(message);
                    if (posResponse == null) { countBad++; }
                    countRequest++;
                    // MaxCountRequest caps all sends, successful or failed. Past that cap the
                    // outcome is reported as Unknown.
                    if (countRequest > Settings.Default.MaxCountRequest)
                    {
                        Resto.Front.Api.PluginContext.Log.Warn("Количество запросов превысило максимально допустимое. Статус операции неизвестен");
                        return new CommitResult
                        {
                            Status = TransctionStatusEn.Unknown
                        };
                    }
                    System.Threading.Thread.Sleep(Settings.Default.BrisaroRequestDelay);
                }

                if (countBad > Settings.Default.BrisaroMaxCountBadRequest)
                {
                    Resto.Front.Api.PluginContext.Log.ErrorFormat("Too many badRequest for transcActionId = {0}", transactionId);
                }

                // This is null exactly when the loop ended because the bad-request limit was
                // exceeded, since countBad grows only on a null response.
                if (posResponse == null)
                {
                    return new CommitResult();
                }

                var status = new CommitResult
                {
                    Status = posResponse.GetStatus()
                };

                // The bank reference and PAN are copied only for pay and cancel operations, and
                // only when the response holds them.
                if (typeOperation == BrisaroPaymentProcessor.TypePay || typeOperation == BrisaroPaymentProcessor.TypeCancel)
                {
                    if (!string.IsNullOrEmpty(posResponse.BankResponse))
                    {
                        Resto.Front.Api.PluginContext.Log.InfoFormat("BankId = {0}", posResponse.BankResponse);
                        status.BankId = posResponse.BankResponse;
                    }

                    if (!string.IsNullOrEmpty(posResponse.Pan))
                    {
                        // Only the masked PAN is written to the log.
                        Resto.Front.Api.PluginContext.Log.InfoFormat("PAN card = {0}", MaskPan(posResponse.Pan));
                        status.PanCard = posResponse.Pan;
                    }
                }

                return status;
            }
            catch (Exception e)
            {
                Resto.Front.Api.PluginContext.Log.Error(e.ToString());
            }

            return new CommitResult();
        }

        /// <summary>
        /// Keeps the last four characters: a 16-digit PAN shows 12 asterisks and its last four
        /// digits. A value of four characters or fewer is masked completely.
        /// </summary>
        private static string MaskPan(string pan)
        {
            return pan.Length <= 4
                ? new string('*', pan.Length)
                : new string('*', pan.Length - 4) + pan.Substring(pan.Length - 4);
        }

        private bool IterIsEqual(byte[] reqIter, byte[] respIter)
        {
            // The Base64 strings are equal exactly when the byte arrays are equal.
            return Convert.ToBase64String(reqIter) == Convert.ToBase64String(respIter);
        }

        private PosResponseModel SendByUdp(byte[] sourceMessage)
        {
            try
            {
                var request = new PosRequestModel(sourceMessage);
                request.LogInfo();

                _udpClient.Send(sourceMessage, sourceMessage.Length);

                // Blocks for at most the ReceiveTimeout set in the constructor. When that time
                // runs out, a SocketException with TimedOut is thrown.
                var posResponse = new PosResponseModel(_udpClient.Receive(ref _endPoint));
                posResponse.LogInfo();

                return posResponse;
            }
            catch (SocketException e)
            {
                if (e.SocketErrorCode == SocketError.TimedOut)
                {
                    Resto.Front.Api.PluginContext.Log.InfoFormat("RecieveTimeOut Exception in UdpClient. May be connect with Brisaro disappear.");
                }
                else
                {
                    Resto.Front.Api.PluginContext.Log.Error("SocketException in SendByUdp", e);
                }
            }
            catch (Exception e)
            {
                Resto.Front.Api.PluginContext.Log.Error("Error in SendByUdp", e);
            }

            // A null result makes CommitOperation count a bad request.
            return null;
        }
    }
}
