/*
 * Byte-order reversal helpers for 16-, 32- and 64-bit integers; each signed overload reinterprets
 * its value as unsigned, reverses it and casts back.
 */
namespace PELTELOR.ElreVia.OnlineManager
{
    class Util
    {
        internal static short Swap( short s )
        {
            return (short) Swap( (ushort) s );
        }
        internal static ushort Swap( ushort us )
        {
            // Moves the low byte up and the high byte down, e.g. 0x1234 becomes 0x3412.
            ushort usRes = (ushort) ( ( us & 0xFF ) << 8 );
            usRes |= (ushort) ( ( us >> 8 ) & 0xFF );
            return usRes;
        }
        internal static int Swap( int n )
        {
            return (int) Swap( (uint) n );
        }
        internal static uint Swap( uint ui )
        {
            uint uiRes = 0;
            // Each pass shifts the result left a byte and appends the input's lowest byte, e.g.
            // 0x11223344 becomes 0x44332211.
            for( int n = 0; n < 4; n++ )
            {
                uiRes = ( uiRes << 8 ) | ( ui & 0xFF );
                ui >>= 8;
            }
            return uiRes;
        }
        internal static long Swap( long l )
        {
            return (long) Swap( (ulong) l );
        }
        internal static ulong Swap( ulong ul )
        {
            ulong ulRes = 0;
            for( int n = 0; n < 8; n++ )
            {
                ulRes = ( ulRes << 8 ) | ( ul & 0xFF );
                ul >>= 8;
            }
            return ulRes;
        }

    }
}
