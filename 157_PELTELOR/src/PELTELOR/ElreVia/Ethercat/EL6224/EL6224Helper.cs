/*
 * Converts between a cycle time in milliseconds and a one-byte code. The top two bits of the code
 * select a range and the low six bits count steps: 0.1 ms steps from 0, 0.4 ms steps from 6.4, 1.6
 * ms steps from 32 and 6.4 ms steps from 134.4. Encoding truncates to the step below, so 10.1 ms
 * gives (10.1 − 6.4) / 0.4 = 9.25, which becomes 9 and then 0x49. That code decodes back to 10.0
 * ms.
 */
namespace PELTELOR.ElreVia.Ethercat.EL6224
{
    class EL6224Helper
    {
        public static byte ConvertCycleTimeToByte(decimal cycleTime)
        {
            byte val = 0;

            // Example: 5.0 ms gives 50 steps, which is byte 0x32.
            if (cycleTime <= (decimal)6.3)
            {
                //0.1(ms)から0.1(ms) X 63刻み 
                val = (byte)(cycleTime / 0.1M); 
            }
            else if (cycleTime <= (decimal)31.6)
            {
                decimal tmpVal = cycleTime - (decimal)6.4;
                val = (byte)(tmpVal / 0.4M);
                val |= 0x40;
            }
            else if (cycleTime <= (decimal)132.8)
            {
                decimal tmpVal = cycleTime - (decimal)32.0;
                val = (byte)(tmpVal / 1.6M);
                val |= 0x80;
            }
            else if (cycleTime <= (decimal)537.6)
            {
                decimal tmpVal = cycleTime - (decimal)134.4;
                val = (byte)(tmpVal / 6.4M);
                val |= 0xC0;
            }
            else
            {
                // Any time above 537.6 ms saturates to 0xFF, which decodes to 63 × 6.4 + 134.4 =
                // 537.6 ms.
                val = 0xFF;
            }
            return val;
        }

        public static decimal ConvertByteToCycleTime(byte byValue)
        {
            decimal reValue = 0.0M;

            // Exactly one of the four checks matches, because the top two bits can take only these
            // four values.
            if ((byValue & 0xC0) == 0x00)
            {
                reValue = (byValue & 0x3F) * 0.1M;
            }

            if ((byValue & 0xC0) == 0x40)
            {
                reValue = (byValue & 0x3F) * 0.4M + 6.4M;
            }

            if ((byValue & 0xC0) == 0x80)
            {
                reValue = (byValue & 0x3F) * 1.6M + 32M;
            }

            if ((byValue & 0xC0) == 0xC0)
            {
                reValue = (byValue & 0x3F) * 6.4M + 134.4M;
            }

            return reValue;
        }//ConvertByteToCycleTime()
    }
}
