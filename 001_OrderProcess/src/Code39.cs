/*
 * Turns a string into Code 39 barcode pattern text. encode calls generateCode, which drops
 * characters outside the 43-symbol set and truncates the data. It can then append a mod-43 check
 * character, and it wraps the result in '*' marks. Each character of that framed string is
 * replaced by its fixed 12-character pattern from the switch, and the patterns are joined in
 * order. generateCode also stores the framed string in _humanText, so getHumanText reflects only
 * the most recent encode call and returns null before the first one.
 */
using System;

namespace OrderProcess
{
    public class Code39
    {
        /// <summary>
        /// Order matters here. A character's position is its value in the check-digit sum, and
        /// c43Character maps a remainder back through the same positions: digits are 0 to 9, 'A' is
        /// 10 and '%' is 42.
        /// </summary>
        private readonly string _codearray = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ-. $/+%";
        private string _humanText;

        /// <summary>
        /// A chk of 1 adds a check character; any other value leaves it out. The result holds 12
        /// pattern characters per framed character, so "AB" with a check character becomes "*ABL*",
        /// which is 60 pattern characters.
        /// </summary>
        public string encode(string data, int chk)
        {
            string txt = generateCode(data, chk);
            string code = "";
            string wtx = "";

            // Every character reaching this loop is '*' or one of the 43 symbols kept by
            // cleanUpData, so each one matches a case below and wtx is always replaced before it
            // is appended.
            for (int i = 0; i < txt.Length; i++)
            {
                char c = txt[i];

                switch (c)
                {
                    case '1':
                        wtx = "001000010001";
                        break;
                    case '2':
                        wtx = "000010010001";
                        break;
                    case '3':
                        wtx = "010000010000";
                        break;
                    case '4':
                        wtx = "001010000001";
                        break;

                    case '5':
                        wtx = "011000000000";
                        break;
                    case '6':
                        wtx = "000011000000";
                        break;
                    case '7':
                        wtx = "001001010000";
                        break;
                    case '8':
                        wtx = "000001010001";

                        break;
                    case '9':
                        wtx = "010001010000";
                        break;
                    case '0':
                        wtx = "000001110000";

                        break;
                    case 'A':
                        wtx = "100001000010";

                        break;
                    case 'B':
                        wtx = "000101000010";

                        break;
                    case 'C':
                        wtx = "100101000000";

                        break;
                    case 'D':
                        wtx = "000011000010";

                        break;
                    case 'E':
                        wtx = "100011000000";

                        break;
                    case 'F':
                        wtx = "000111000000";

                        break;
                    case 'G':
                        wtx = "000001010010";

                        break;
                    case 'H':
                        wtx = "100001010000";

                        break;
                    case 'I':
                        wtx = "000101010000";

                        break;
                    case 'J':
                        wtx = "000011010000";

                        break;
                    case 'K':
                        wtx = "100000010101";

                        break;
                    case 'L':
                        wtx = "000100010101";

                        break;
                    case 'M':
                        wtx = "100100010100";

                        break;
                    case 'N':
                        wtx = "000010010101";

                        break;
                    case 'O':
                        wtx = "100010010100";

                        break;
                    case 'P':
                        wtx = "000110010100";

                        break;
                    case 'Q':
                        wtx = "000000011101";

                        break;
                    case 'R':
                        wtx = "100000011100";

                        break;
                    case 'S':
                        wtx = "000100011100";

                        break;
                    case 'T':
                        wtx = "000010011100";

                        break;
                    case 'U':
                        wtx = "110000000101";

                        break;
                    case 'V':
                        wtx = "011000000101";

                        break;
                    case 'W':
                        wtx = "111000000100";

                        break;
                    case 'X':
                        wtx = "010010000101";

                        break;
                    case 'Y':
                        wtx = "110010000100";

                        break;
                    case 'Z':
                        wtx = "011010000100";

                        break;
                    case '-':
                        wtx = "010000100101";

                        break;
                    case '.':
                        wtx = "110000100100";

                        break;
                    case ' ':
                        wtx = "011000100100";

                        break;
                    case '*':
                        wtx = "010000101100";

                        break;
                    case '$':
                        wtx = "010101000100";

                        break;
                    case '/':
                        wtx = "010100010100";

                        break;
                    case '+':
                        wtx = "010001010100";

                        break;
                    case '%':
                        wtx = "000101010100";
                        break;
                }
                // Appending at the current end keeps the patterns in the same order as the framed
                // characters.
                code = code.Insert(code.Length, wtx);
            }
            return code;
        }

        /// <summary>
        /// e carries the check-character mode passed to encode as chk.
        /// </summary>
        private string generateCode(string c, int e)
        {
            string checkdigit = "";
            string encode = "";
            string data = c;
            data = cleanUpData(data);
            int datalength = data.Length;

            // The two limits keep the data plus the optional check character at 255 characters at
            // most, before the two '*' marks are added.
            if (e == 1)
            {
                if (datalength > 254)
                {
                    data = data.Remove(254, datalength - 254);
                }
                checkdigit = checkDigit(data);
            }

            else
            {
                if (datalength > 255)
                {
                    data = data.Remove(255, datalength - 255);
                }
            }

            // The check character, when present, sits between the data and the closing '*'.
            encode = "*" + data + checkdigit + "*";
            // Saved for getHumanText and overwritten on every call.
            _humanText = encode;
            return encode;
        }

        public string getHumanText()
        {
            return _humanText;
        }

        /// <summary>
        /// Sums each character's position in _codearray and takes the remainder mod 43. For
        /// example, "AB" gives 10 + 11 = 21, and position 21 is 'L'. An empty string gives 0, which
        /// maps to '0'. The input has already passed through cleanUpData, so indexOfCharacter never
        /// adds -1 here.
        /// </summary>
        private string checkDigit(String barcodes)
        {
            int total = 0;
            int c43;
            int tote = 0;
            string checkDigit;

            tote = barcodes.Length;
            for (int i = 0; i < tote; i++)
            {
                total += indexOfCharacter(barcodes[i]);
            }
            c43 = total % 43;
            checkDigit = c43Character(c43).ToString();
            return checkDigit;
        }

        /// <summary>
        /// c43 must be in the range 0 to 42; the modulo in checkDigit guarantees this.
        /// </summary>
        private char c43Character(int c43)
        {
            return _codearray[c43];
        }

        /// <summary>
        /// A case-sensitive linear search. A return of -1 marks a character outside the set, and
        /// cleanUpData uses that to drop it.
        /// </summary>
        private int indexOfCharacter(char ch)
        {
            int i;
            for (i = 0; i < 43; i++)
            {
                if (_codearray[i] == ch)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Removes every character not in _codearray, including lowercase letters and '*', so input
        /// can't place a '*' mark inside the data. The remaining characters keep their order. Input
        /// with no valid characters becomes an empty string, which is framed as "**", or as "*0*"
        /// when a check character is requested.
        /// </summary>
        private string cleanUpData(string data)
        {
            string dataout = "";

            for (int i = data.Length, x = 0; x < i; x++)
            {
                char c = data[x];
                if (indexOfCharacter(c) != -1)
                {
                    dataout = dataout.Insert(dataout.Length, c.ToString());
                }
            }
            return dataout;
        }
    }
}
