/*
 * Decodes a terminal reply at fixed offsets and turns its code into a transaction status. The
 * constructor always reads Iterator (bytes 0–3) and the code at byte 4, and reads Un (5–12) only
 * past 5 bytes. Only past 13 bytes does it read the rest: a 12-byte ASCII bank response, the
 * cancel flag at 25, type at 26, sum at 27 and currency at 31, a 19-byte ASCII PAN at 33, and user
 * data from 52. LogInfo prints fields under the same length checks, and GetStatus maps the code.
 */
using System;
using System.Linq;
using System.Text;
using ValtaRo.Extensions;
using ValtaRo.Helpers;

#pragma warning disable 659

namespace ValtaRo.Models
{
    public class PosResponseModel
    {
        public PosResponseModel(byte[] response)
        {
            try
            {
                Length = response.Length;
                Iterator = response.SubArray(0, 4);
                // Any byte is accepted by the cast; one outside the enum gives Unknown in
                // GetStatus and no code text in LogInfo.
                Code = (CodePosResponseEn) response[4];
                if (Length > 5)
                {
                    Un = response.SubArray(5, 8);
                    if (Length > 13)
                    {
                        BankResponse = Encoding.ASCII.GetString(response.SubArray(13, 12));
                        FlagCancel = GetFlagCancel(response[25]);
                        Type = response[26];
                        // BitConverter uses the machine's byte order; on little-endian hardware
                        // the bytes 10 27 00 00 (hex) read as 10000.
                        Sum = BitConverter.ToInt32(response.SubArray(27, 4), 0);
                        Currency = BitConverter.ToInt16(response.SubArray(31, 2), 0);
                        Pan = Encoding.ASCII.GetString(response.SubArray(33, 19));
                        if (Length > 52)
                        {
                            // Take(100) caps user data at 100 bytes however long the reply is.
                            UserData = Encoding.ASCII.GetString(response.SubArray(52, Length - 52).Take(100).ToArray());

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Parsing stops at the first failure; fields read before it keep their values, and
                // later ones keep their defaults.
                Resto.Front.Api.PluginContext.Log.Error("Not valid response", ex);
            }
        }

        public void LogInfo()
        {
            var sb = new StringBuilder();
            sb.Append("Код ответа = ");
            switch (Code)
            {
                case CodePosResponseEn.NotSuccess:
                    sb.Append("Cancel");
                    break;
                case CodePosResponseEn.Success:
                    sb.Append("Finish");
                    break;
                case CodePosResponseEn.InProgress:
                    sb.Append("In progress");
                    break;
                case CodePosResponseEn.Busy:
                    sb.Append("Busy");
                    break;
            }
            sb.Append(" Iterator = " + Convert.ToBase64String(Iterator));
            // Uses the constructor's length thresholds, so fields that were never parsed are not
            // printed.
            if (Length > 5)
            {
                sb.Append(" UN = " + Convert.ToBase64String(Un));
                if (Length > 13)
                {
                    sb.Append(" BankId = " + BankResponse);
                    sb.Append(" FlagCancel = " + FlagCancel);
                    sb.Append(" Type = " + Type);
                    sb.Append(" Sum = " + Sum);
                    sb.Append(" Currency = " + Currency);
                    sb.Append(" PanCard = " + Pan);
                }
            }
            Resto.Front.Api.PluginContext.Log.Info(sb.ToString());
        }

        #region Properties

        public int Length { get; private set; }
        public CodePosResponseEn Code { get; private set; }
        public byte[] Iterator { get; private set; }
        public byte[] Un { get; private set; }
        public string BankResponse { get; private set; }
        public FlagCancelEn FlagCancel { get; private set; }
        public byte Type { get; private set; }
        public int Sum { get; private set; }
        public Int16 Currency { get; private set; }
        public string Pan { get; private set; }
        public string UserData { get; private set; }
        #endregion

        public TransctionStatusEn GetStatus()
        {
            switch (Code)
            {
                case CodePosResponseEn.NotSuccess:
                    return TransctionStatusEn.NotSuccess;
                case CodePosResponseEn.InProgress:
                    return TransctionStatusEn.InProgress;
                case CodePosResponseEn.Success:
                    return TransctionStatusEn.Success;
                // Busy has no status of its own and maps to Unknown, the same as any unlisted
                // code.
                case CodePosResponseEn.Busy:
                    return TransctionStatusEn.Unknown;
                default:
                    return TransctionStatusEn.Unknown;
            }
        }

        private string StatusToString()
        {
            switch (Code)
            {
                case CodePosResponseEn.NotSuccess:
                    return "Not success";
                case CodePosResponseEn.InProgress:
                    return "In progress";
                case CodePosResponseEn.Success:
                    return "Success";
                case CodePosResponseEn.Busy:
                    return "Busy";
                default:
                    return "Unknown";
            }
        }

        /// <summary>
        /// Only 0x01 means Canceled; 0x00 and every other byte give NoNeed.
        /// </summary>
        private static FlagCancelEn GetFlagCancel(byte flagCancel)
        {
            switch (flagCancel)
            {
                case 0x00:
                    return FlagCancelEn.NoNeed;
                case 0x01:
                    return FlagCancelEn.Canceled;
                default:
                    return FlagCancelEn.NoNeed;
            }
        }
        /// <summary>
        /// Iterator and Un are shown in Base64, with the code as text from StatusToString.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Brisaro Response: Iterator = {0} , UN = {1} , Status = {2} ", Convert.ToBase64String(Iterator), Convert.ToBase64String(Un), StatusToString());
        }
    }
}
