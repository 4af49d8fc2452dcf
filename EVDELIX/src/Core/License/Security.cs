/*
 * Encodes and decodes strings with a substitution alphabet built from four small numbers. A
 * constructor stores the numbers, capped at upper bounds, and calls Init, which builds the
 * alphabet in MAGICALKEY and sets czChars; Encode and Decode both depend on that state. Encode
 * rewrites the text through two reversible substitutions, then maps each character to its alphabet
 * position plus a rolling shift and writes the result as a letter or two digits. Decode undoes
 * these steps in the opposite order. GetMagicalWord writes the four numbers as a short prefix that
 * the string constructor parses back, so a prefixed string carries its own settings.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using EVDELIX.Common;
using EVDELIX.Gui;
using EVDELIX.Util.Extensions;

namespace EVDELIX.Core.License
{
    [Obfuscation(Feature = "default", Exclude = true, StripAfterObfuscation = false)]
    internal class Security
    {
        /// <summary>
        /// Alphabet used by Encode and Decode; a character's index here, plus the rolling shift, is
        /// what gets written out. Set by Init.
        /// </summary>
        private string MAGICALKEY = "";
        /// <summary>
        /// Characters that SubEncodeCZ replaces with '~' and their index; assigned in
        /// GenerateMagicalKey, so it stays empty until Init runs.
        /// </summary>
        private string czChars = "";
        private int zf;
        private int zg;
        private int zh;
        private int zi;

        public int MagicNumber1
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.zf; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.zf = value; }
        }

        public int MagicNumber2
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.zg; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.zg = value; }
        }

        public int MagicNumber3
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.zh; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.zh = value; }
        }

        public int MagicNumber4
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.zi; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.zi = value; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Security(int magicNumber1, int magicNumber2, int magicNumber3, int magicNumber4)
        {
            // Only upper bounds are applied, so negative values pass through unchanged; the caps
            // keep each number within two decimal digits, the width DecodeMagicNumber reads.
            this.MagicNumber1 = Math.Min(25, magicNumber1);
            this.MagicNumber2 = Math.Min(25, magicNumber2);
            this.MagicNumber3 = Math.Min(20, magicNumber3);
            this.MagicNumber4 = Math.Min(74, magicNumber4);
            this.Init();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Security() : this(0, 0, 0, 0)
        {
        }

        /// <summary>
        /// Parses the four numbers from the start of magicalWord in the order GetMagicalWord writes
        /// them and returns the remainder through keyword; "FcDe..." gives 5, 14, 3, 40, and
        /// keyword starts at the fifth character.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Security(string magicalWord, out string keyword)
        {
            // Read cursor shared by the four DecodeMagicNumber calls; each call advances it by one
            // or two characters.
            int num = 0;
            keyword = magicalWord;
            this.MagicNumber1 = Math.Min(25, this.DecodeMagicNumber(magicalWord, 0, ref num));
            // Offsets mirror GetMagicalWord: a lowercase second number means 12..25, a lowercase
            // fourth number means 36..61.
            this.MagicNumber2 = Math.Min(25, this.DecodeMagicNumber(magicalWord, 12, ref num));
            this.MagicNumber3 = Math.Min(20, this.DecodeMagicNumber(magicalWord, 0, ref num));
            this.MagicNumber4 = Math.Min(74, this.DecodeMagicNumber(magicalWord, 36, ref num));
            keyword = magicalWord.Substring(num);
            this.Init();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Init()
        {
            this.MAGICALKEY = this.GenerateMagicalKey(this.MagicNumber1, this.MagicNumber2, this.MagicNumber3);
        }

        /// <summary>
        /// Reads two digits as decimal, a lowercase letter as its alphabet position plus offset, an
        /// uppercase letter as its position alone; any other character yields -1 and leaves index
        /// unmoved.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private int DecodeMagicNumber(string word, int offset, ref int index)
        {
            int num = -1;
            if (char.IsDigit(word, index))
            {
                num = Convert.ToInt32(word.Substring(index, 2));
                index += 2;
            }
            else if (char.IsLower(word, index))
            {
                num = (int)word[index] - 97 + offset;
                ++index;
            }
            else if (char.IsUpper(word, index))
            {
                num = (int)word[index] - 65;
                ++index;
            }
            return num;
        }

        /// <summary>
        /// Each number becomes one letter when it falls in that number's letter range, else
        /// decimal: (5, 14, 3, 40) gives "FcDe", while (13, 5, 15, 70) gives "13051570", which
        /// parses back to the same four values.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetMagicalWord()
        {
            string str1 = "";
            string str2 = this.MagicNumber1.ToString();
            if (this.MagicNumber1 >= 0 && this.MagicNumber1 <= 12)
                str2 = ((char)(this.MagicNumber1 + 65)).ToString();
            str1 += str2;
            str2 = this.MagicNumber2.ToString("00");
            if (this.MagicNumber2 >= 12 && this.MagicNumber2 <= 25)
                str2 = ((char)(this.MagicNumber2 - 12 + 97)).ToString();
            str1 += str2;
            str2 = this.MagicNumber3.ToString();
            if (this.MagicNumber3 >= 0 && this.MagicNumber3 <= 10)
                str2 = ((char)(this.MagicNumber3 + 65)).ToString();
            str1 += str2;
            str2 = this.MagicNumber4.ToString("00");
            if (this.MagicNumber4 >= 36 && this.MagicNumber4 <= 61)
                str2 = ((char)(this.MagicNumber4 - 36 + 97)).ToString();
            str1 += str2;
            return str1;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Obfuscation(Feature = "default", Exclude = true, StripAfterObfuscation = false)]
        private string GenerateMagicalKey(int magicNumber1, int magicNumber2, int magicNumber3)
        {
            this.czChars = "CZ_CHARS_PLACEHOLDER";
            string str1 = "";
            string str3 = "MAGICAL_KEY_PLACEHOLDER";

            // num1 walks the 26 characters '0'..'9' then 'a'..'p', starting magicNumber1 steps in:
            // 12 gives 48+12=60, past '9', so 97+(60-58) = 'c'.
            int num1 = 48 + magicNumber1;
            if (num1 > 57)
                num1 = 97 + (num1 - 58);
            if (num1 > 112)
                num1 = 48;
            // num2 walks 'A'..'Z' starting magicNumber2 letters in; a start past 'Z' falls back to
            // 'A'.
            int num2 = 65 + magicNumber2;
            if (num2 > 90)
                num2 = 65;
            // Each of the 26 passes appends one pair, so str1 is 52 characters; with both numbers
            // 0 it reads "0A1B...9JaK...pZ".
            for (int index = 65; index <= 90; ++index)
            {
                str1 = str1 + ((char)num1).ToString() + ((char)num2).ToString();
                ++num1;
                if (num1 >= 58 && num1 < 97)
                    num1 = 97;
                if (num1 > 112)
                    num1 = 48;
                ++num2;
                if (num2 > 90)
                    num2 = 65;
            }

            // The first magicNumber3 generated characters pass through unmixed; afterwards every
            // two generated characters are followed by one str3 character, taken in turn from
            // position magicNumber3 and wrapping to 0.
            string str2 = str1.Substring(0, magicNumber3);
            int keyIndex = magicNumber3;
            for (int startIndex = 0; startIndex < str3.Length; ++startIndex)
            {
                // length is 2 while generated characters remain, then 1 or 0, after which str3
                // characters keep being appended alone.
                int length = Math.Max(0, Math.Min(str1.Length - (magicNumber3 + startIndex * 2), 2));
                if (length > 0)
                    str2 += str1.Substring(magicNumber3 + startIndex * 2, length);
                str2 += str3[keyIndex].ToString();
                if (++keyIndex >= str3.Length)
                    keyIndex = 0;
            }
            // Appends any generated characters the loop did not reach, so the key holds all 52
            // plus one character per str3 position.
            if (str3.Length * 2 + magicNumber3 < str1.Length)
                str2 += str1.Substring(str3.Length * 2 + magicNumber3);
            return str2;
        }

        /// <summary>
        /// Same reading rules as DecodeMagicNumber, but lowercase letters are offset by
        /// MagicNumber4, matching Encode's lowercase range.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private int DecodeIndex(string word, ref int index)
        {
            int num = -1;
            if (char.IsDigit(word, index))
            {
                num = Convert.ToInt32(word.Substring(index, 2));
                index += 2;
            }
            else if (char.IsLower(word, index))
            {
                num = (int)word[index] - 97 + this.MagicNumber4;
                ++index;
            }
            else if (char.IsUpper(word, index))
            {
                num = (int)word[index] - 65;
                ++index;
            }
            return num;
        }

        /// <summary>
        /// Characters found in czChars become '~' and their index in decimal; others pass through,
        /// and with czChars empty the input returns unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string SubEncodeCZ(string data)
        {
            int num = 0;
            string str = "";
            if (!this.czChars.IsEmpty())
            {
                for (int index = 0; index < data.Length; ++index)
                {
                    num = this.czChars.IndexOf(data[index]);
                    if (num == -1)
                        str += data[index].ToString();
                    else
                        str = str + "~" + num.ToString();
                }
                return str;
            }
            return data;
        }

        /// <summary>
        /// Runs before CZ encoding; SubDecodeSpecial applies the reverse swap as the last decoding
        /// step.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string SubEncodeSpecial(string data)
        {
            string str = "";
            str = data.Replace("4e", "kq");
            return str;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string Encode(string data)
        {
            data = this.SubEncodeSpecial(data);
            data = this.SubEncodeCZ(data);
            string key = this.MAGICALKEY;
            string str = "";
            int num = 0;
            int shift = 0;
            // Position is at most key length minus 1 and shift at most 99 minus key length, so
            // their sum stays at most 98 and any value from 26 up prints as exactly two digits.
            int maxShift = Math.Max(0, 99 - this.MAGICALKEY.Length);
            string part = "";
            for (int index = 0; index < data.Length; ++index)
            {
                // IndexOf returns the first occurrence, so a character repeated in the key always
                // encodes to its earliest position.
                int position = key.IndexOf(data[index]);
                // One character missing from the key aborts the whole call: it is logged, shown in
                // an error dialog, and an empty string is returned.
                if (position == -1)
                {
                    Logger.Instance.Log("" + data[index].ToString() + "");
                    Dialogs.ShowErrorDialog("" + data[index].ToString() + "", "", false, false);
                    return "";
                }
                num = position + shift;
                part = num.ToString();
                // With MagicNumber4 40: position 3 and shift 2 give 5, written 'F'; 45 gives 'f';
                // 30 stays "30". The lowercase range wins where it overlaps 0..25.
                if (num >= 0 && num <= 25)
                    part = ((char)(num + 65)).ToString();
                if (num >= this.MagicNumber4 && num <= this.MagicNumber4 + 25)
                    part = ((char)(num - this.MagicNumber4 + 97)).ToString();
                str += part;
                // Shift runs 0, 1, ..., maxShift and wraps to 0; Decode must step it identically,
                // one per character.
                if (++shift > maxShift)
                    shift = 0;
            }
            return str;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string Encode(string data, bool IncludeMagicalWord)
        {
            // The prefix lets the string constructor rebuild the same numbers and hand back the
            // encoded rest as keyword.
            return IncludeMagicalWord ? this.GetMagicalWord() + this.Encode(data) : this.Encode(data);
        }

        /// <summary>
        /// A '~' followed by a digit becomes the czChars entry at the two-digit index starting
        /// there; a '~' followed by a non-digit is dropped and the next character is handled
        /// normally.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string SubDecodeCZ(string data)
        {
            if (!this.czChars.IsEmpty())
            {
                string str = "";
                for (int index1 = 0; index1 < data.Length; ++index1)
                {
                    if (data[index1] != '~')
                    {
                        str += data[index1].ToString();
                        continue;
                    }
                    ++index1;
                    if (!char.IsDigit(data[index1]))
                    {
                        --index1;
                        continue;
                    }
                    int num = Convert.ToInt32(data.Substring(index1, 2));
                    str += this.czChars[num].ToString();
                    // Together with the loop increment this skips both index digits.
                    ++index1;
                }
                return str;
            }
            return data;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string SubDecodeSpecial(string data)
        {
            string str = "";
            str = data.Replace("kq", "4e");
            return str;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string Decode(string data)
        {
            string key = this.MAGICALKEY;
            // NUL characters are removed before parsing, so NUL-padded input decodes the same as
            // unpadded input.
            data = data.Replace("\0", "");
            int shift = 0;
            int startIndex = 0;
            string str = "";
            int maxShift = Math.Max(0, 99 - this.MAGICALKEY.Length);
            int num = 0;
            int index = 0;
            while (index < data.Length)
            {
                num = this.DecodeIndex(data, ref index);
                // Subtracting the same rolling shift Encode added recovers the key position.
                startIndex = num - shift;
                str += key[startIndex].ToString();
                if (++shift > maxShift)
                    shift = 0;
            }
            // Substitutions are undone in reverse of Encode's order: CZ first, then the special
            // pair.
            str = this.SubDecodeCZ(str);
            str = this.SubDecodeSpecial(str);
            return str;
        }
    }
}
