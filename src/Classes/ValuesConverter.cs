/*
 * Turns raw 16-bit holding-register values into float, int, long and DateTime. Float and Long go
 * through the EasyModbus converters with the high word first. DateTime packs three registers into
 * six bytes through fromIntArrayToByteArray and reads one field from each byte.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SMLogger.Classes
{
    class ValuesConverter
    {
        /// <summary>
        /// Trace on a little-endian host: registers 0x0102 and 0x0304 become the big-endian pairs
        /// 01 02 03 04. The whole array is then reversed to 04 03 02 01, so byte 0 is the low byte
        /// of the last register.
        /// </summary>
        public static byte[] fromIntArrayToByteArray(int[] input, bool reverse = false)
        {
            List<byte> returnAsByteArray = new List<byte>() ;
            //Перобразуем каждый регистр переданнго массива в последовательности Little Endian 
            for (int i = 0; i < input.Length; i++)
            {
                // A negative value is a signed register; the ushort cast keeps its 16 bits, and the
                // caller's array is left as it is.
                byte[] singleRegister = BitConverter.GetBytes((ushort)input[i]);

                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(singleRegister);
                }
                returnAsByteArray.AddRange(singleRegister);
            }
            
            byte[] final = returnAsByteArray.ToArray();

            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(final);
            }

            return final;


        }

        public static float fromIntArrayToFloat(int[] input, int startReadingFrom = 0)
        {
            return EasyModbus.ModbusClient.ConvertRegistersToFloat(input, EasyModbus.ModbusClient.RegisterOrder.HighLow); ; 
        }
        public static int fromIntArrayToInt(int[] input, int startReadingFrom = 0)
        {
            // The register is returned unchanged, with no sign conversion.
            return input[startReadingFrom];
        }

        public static long fromIntArrayToLong(int[] input, int startReadingFrom = 0)
        {
            return EasyModbus.ModbusClient.ConvertRegistersToLong(input, EasyModbus.ModbusClient.RegisterOrder.HighLow);
        }

        public static DateTime fromIntArrayToDateTime(int[] input, int startReadingFrom = 0)
        {
            // Any count other than three registers yields the default DateTime.
            if (input.Length != 3)
                return new DateTime();

            byte[] bts = ValuesConverter.fromIntArrayToByteArray(input);

            try
            {
                string year = DateTime.Now.Year.ToString().Substring(0, 2);
                // With the byte order above, the first register holds year (high byte) and month
                // (low byte), the second day and hour, and the third minute and second. The year
                // is the first two digits of the current year followed by the year byte as two
                // digits. Out-of-range fields throw and yield the default DateTime.
                DateTime value = new DateTime(int.Parse(year + bts[5].ToString("00")), bts[4], bts[3], bts[2], bts[1], bts[0]);
                return value;
            }
            catch
            {
                return new DateTime();
            }
        }
    }
}
