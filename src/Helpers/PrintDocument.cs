/*
 * A print job from the card terminal side: a one-byte type code and a text buffer. The type codes
 * are constants, and TypeToString gives each code a Russian label for logs.
 */
using System;

namespace ValtaRo.Helpers
{
    public class PrintDocument
    {
        /// <summary>
        /// Type codes that PrintServer.Print acts on: 0x32 to 0x35 are printed, 0x36 becomes a
        /// notification, and 0x30 and 0x31 produce nothing.
        /// </summary>
        public const byte EndOfTransmission = 0x04;
        public const byte CheckAvailability = 0x30;
        public const byte Service = 0x31;
        public const byte CheckBankCopy = 0x32;
        public const byte CheckClientCopy = 0x33;
        public const byte PeriodReport = 0x34;
        public const byte CheckList = 0x35;
        public const byte Notification = 0x36;
        /// <summary>Тип принтера</summary>
        public byte Type { get; set; }
        /// <summary>Буфер для печати</summary>
        public string Buffer { get; set; }
        /// <summary>Вернуть тип в строковом выражении</summary>
        public string TypeToString()
        {
            switch (Type)
            {
                case CheckAvailability:
                    return "проверка готовности";
                case Service:
                    return "служебный";
                case CheckBankCopy:
                    return "карт-чек (копия) для банка";
                case CheckClientCopy:
                    return "карт-чек (копия) для клиента";
                case PeriodReport:
                    return "сменный отчет (отчет по архиву)";
                case CheckList:
                    return "реестр карт-чеков текущей смены/архива";
                case Notification:
                    return "оповещение кассира";
                default:
                    // Codes without a label, including EndOfTransmission, are shown as their
                    // decimal value, so type 0x04 gives "неизвестно 4".
                    return string.Format("неизвестно {0}", Convert.ToInt32(Type));
            }
        }
    }
}
