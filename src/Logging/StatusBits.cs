/*
 * Defines 27 single-bit uint masks, FlagBit0 through FlagBit26, each equal to 1 shifted left by
 * its index, for setting and testing bits in a status word.
 */
namespace Logging
{
    internal sealed class StatusBits
    {
        public static readonly uint FlagBit0;
        public static readonly uint FlagBit1;
        public static readonly uint FlagBit2;
        public static readonly uint FlagBit3;
        public static readonly uint FlagBit4;
        public static readonly uint FlagBit5;
        public static readonly uint FlagBit6;
        public static readonly uint FlagBit7;
        public static readonly uint FlagBit8;
        public static readonly uint FlagBit9;
        public static readonly uint FlagBit10;
        public static readonly uint FlagBit11;
        public static readonly uint FlagBit12;
        public static readonly uint FlagBit13;
        public static readonly uint FlagBit14;
        public static readonly uint FlagBit15;
        public static readonly uint FlagBit16;
        public static readonly uint FlagBit17;
        public static readonly uint FlagBit18;
        public static readonly uint FlagBit19;
        public static readonly uint FlagBit20;
        public static readonly uint FlagBit21;
        public static readonly uint FlagBit22;
        public static readonly uint FlagBit23;
        public static readonly uint FlagBit24;
        public static readonly uint FlagBit25;
        public static readonly uint FlagBit26;

        /// <summary>
        /// These are static readonly fields rather than const, so the values are assigned here on
        /// first use of the class and are not copied into calling code at compile time.
        /// </summary>
        static StatusBits()
        {
            // Combine with OR and test with AND: FlagBit0 | FlagBit3 is 1 + 8 = 9, and (status &
            // FlagBit3) != 0 checks bit 3.
            FlagBit0 = 1;
            FlagBit1 = 2;
            FlagBit2 = 4;
            FlagBit3 = 8;
            FlagBit4 = 0x10;
            FlagBit5 = 0x20;
            FlagBit6 = 0x40;
            FlagBit7 = 0x80;
            FlagBit8 = 0x100;
            FlagBit9 = 0x200;
            FlagBit10 = 0x400;
            FlagBit11 = 0x800;
            FlagBit12 = 0x1000;
            FlagBit13 = 0x2000;
            FlagBit14 = 0x4000;
            FlagBit15 = 0x8000;
            FlagBit16 = 0x10000;
            FlagBit17 = 0x20000;
            FlagBit18 = 0x40000;
            FlagBit19 = 0x80000;
            FlagBit20 = 0x100000;
            FlagBit21 = 0x200000;
            FlagBit22 = 0x400000;
            FlagBit23 = 0x800000;
            FlagBit24 = 0x1000000;
            FlagBit25 = 0x2000000;
            // The highest mask, 0x4000000 or 67108864; bits 27 to 31 have no field here.
            FlagBit26 = 0x4000000;
        }
    }
}
