/*
 * Computes a 32-bit string hash that ignores ASCII letter case; the stat parser uses it to turn
 * names and text defaults into Ids. atStringHash copies the text with a trailing NUL, pins it and
 * runs atPartialStringHash. That method mixes each char, through the lookup table, into a running
 * value seeded by initValue. atFinalizeHash then scrambles the result once more. Passing one
 * finished hash as the seed of another chains two strings.
 */
using System;

/*************************************************************************************************************

Description:   This class implements hashing algoritm that is used for the Gtav strings.

**************************************************************************************************************/

namespace Solvitra.Ros
{
    public class atString
    {
        /// <summary>
        /// Per-char lookup applied before mixing. As its letter literals show, upper-case and
        /// lower-case ASCII letters share a value, so "Name" and "NAME" hash alike, and one slot
        /// maps to '/'. Every char must be below 256 to index the table.
        /// </summary>
        private static uint[] g_NormalizeCaseAndSlash = new uint[256]
        {
            0, 1, 2, 3, 4, 5, 6, 7,
            8, 9, 10, 11, 12, 13, 14, 15,
            16, 17, 18, 19, 20, 21, 22, 23,
            24, 25, 26, 27, 28, 29, 30, 31,
            32, 33, 34, 35, 36, 37, 38, 39,
            40, 41, 42, 43, 44, 45, 46, 47,
            48, 49, 50, 51, 52, 53, 54, 55,
            56, 57, 58, 59, 60, 61, 62, 63,
            64, 'a', 'b', 'c', 'd', 'e', 'f', 'g',
            'h', 'i', 'j', 'k', 'l', 'm', 'n', 'o',
            'p', 'q', 'r', 's', 't', 'u', 'v', 'w',
            'x', 'y', 'z', 91, '/', 93, 94, 95,
            96, 'a', 'b', 'c', 'd', 'e', 'f', 'g',
            'h', 'i', 'j', 'k', 'l', 'm', 'n', 'o',
            'p', 'q', 'r', 's', 't', 'u', 'v', 'w',
            'x', 'y', 'z', 123, 124, 125, 126, 127,
            128, 129, 130, 131, 132, 133, 134, 135,
            136, 137, 138, 139, 140, 141, 142, 143,
            144, 145, 146, 147, 148, 149, 150, 151,
            152, 153, 154, 155, 156, 157, 158, 159,
            160, 161, 162, 163, 164, 165, 166, 167,
            168, 169, 170, 171, 172, 173, 174, 175,
            176, 177, 178, 179, 180, 181, 182, 183,
            184, 185, 186, 187, 188, 189, 190, 191,
            192, 193, 194, 195, 196, 197, 198, 199,
            200, 201, 202, 203, 204, 205, 206, 207,
            208, 209, 210, 211, 212, 213, 214, 215,
            216, 217, 218, 219, 220, 221, 222, 223,
            224, 225, 226, 227, 228, 229, 230, 231,
            232, 233, 234, 235, 236, 237, 238, 239,
            240, 241, 242, 243, 244, 245, 246, 247,
            248, 249, 250, 251, 252, 253, 254, 255
        };

        /*!
	    ** \brief Creates a hash code for a string path
	    ** \param str Ascii string
	    **  \param initValue Initialization value
	    ** \return The hash code of the string
	    */

        public static unsafe uint atStringHash(string str, uint initValue)
        {
            // The appended NUL is what the pointer loops stop on, and fixed pins the array so the
            // pointer stays valid while they run.
            char[] chr = (str + '\0').ToCharArray();
            fixed (char* cPtr = chr)
            {
                return atFinalizeHash(atPartialStringHash(cPtr, initValue));
            }
        }

        /*!
        ** \brief Finalize a hash code for a string path
        ** \param partialHashValue partial hash value
        ** \return The hash code of the string
        */

        public static uint atFinalizeHash(uint partialHashValue)
        {
            uint value = partialHashValue;

            // Final mix of the partial value. In the default unchecked context each step wraps
            // modulo 2^32, and a partial value of 0 stays 0.
            value += (value << 3);
            value ^= (value >> 11);
            value += (value << 15);

            return value;
        }

        public static unsafe uint atPartialStringHash(char* str, uint initValue)
        {
            // An empty string takes this return, so its full hash is 0 whatever initValue is.
            if (str == null || *str == 0)
            {
                Console.Write("\n If string is NULL, you're going to crash.");
                return 0;
            }

            // A leading double quote makes only the text up to the next quote, or to the end,
            // count. For the input "AB"x with its quotes, only AB is hashed, which gives the same
            // result as ab.
            if (*str == '"')
            {
                str++;

                while (*str != 0 && *str != '"')
                {
                    initValue += g_NormalizeCaseAndSlash[*str++];
                    initValue += (initValue << 10);
                    initValue ^= (initValue >> 6);
                }

                return initValue;
            }

            // Hashes four chars at a time while none of the four is the terminator. Any stop falls
            // through to the per-char loop, so the result is the same.
            while (str[0] != 0 && str[1] != 0 && str[2] != 0 && str[3] != 0)
            {
                initValue += g_NormalizeCaseAndSlash[*str++];
                initValue += (initValue << 10);
                initValue ^= (initValue >> 6);

                initValue += g_NormalizeCaseAndSlash[*str++];
                initValue += (initValue << 10);
                initValue ^= (initValue >> 6);

                initValue += g_NormalizeCaseAndSlash[*str++];
                initValue += (initValue << 10);
                initValue ^= (initValue >> 6);

                initValue += g_NormalizeCaseAndSlash[*str++];
                initValue += (initValue << 10);
                initValue ^= (initValue >> 6);
            }

            // Handles the last one to three chars, or a whole string shorter than four.
            while (*str != 0)
            {
                initValue += g_NormalizeCaseAndSlash[*str++];
                initValue += (initValue << 10);
                initValue ^= (initValue >> 6);
            }

            return initValue;
        }
    }
}
