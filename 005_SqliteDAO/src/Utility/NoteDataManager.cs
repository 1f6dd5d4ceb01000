/*
 * Converts between note text and a layered byte format. WirteNoteDateToContent encodes the text as
 * UTF-8, surrounds it with fixed byte tables that ConvertHexStringToBytes builds from
 * space-separated hex, and prefixes several length fields; AnalysisNoteData optionally
 * decompresses such bytes, skips to the length field before the text, copies up to the next 0x1A
 * byte and strips tags with the shared regex. Lengths under 128 take one byte; larger ones take
 * two, n - (n / 128 - 1) * 128 first and n / 128 second.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SqliteDAO.Utility
{
    public static class NoteDataManager
    {
        /// <summary>
        /// Returns null for null, empty or all-space input, since the split drops empty entries;
        /// otherwise each token is read as base 16, so "0A 04" gives {10, 4}. A non-hex token
        /// throws FormatException and one above FF, such as "1FF", throws OverflowException;
        /// nothing is caught.
        /// </summary>
        private static byte[] ConvertHexStringToBytes(string HexString)
        {
            if (string.IsNullOrEmpty(HexString))
            {
                return null;
            }
            List<byte> lstbytes = new List<byte>();

            string[] hexStringArray = HexString.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
            if (hexStringArray != null && hexStringArray.Count() > 0)
            {
                for (int i = 0; i < hexStringArray.Count(); i++)
                {
                    lstbytes.Add(Convert.ToByte(Convert.ToInt32(hexStringArray[i], 16)));

                }
                return lstbytes.ToArray();
            }
            return null;
        }


        /// <summary>
        /// Matches from "&lt;" to the next "&gt;", so "&lt;b&gt;x&lt;/b&gt;" becomes "x" while a
        /// "&lt;" with no later "&gt;" stays. As a public, non-readonly static field, assigning it
        /// changes every later AnalysisNoteData call.
        /// </summary>
        public static Regex regex = new Regex("<\\/?[^>]+>");

        public static byte[] WirteNoteDateToContent(string noteContent)
        {
            byte[] noteStart = new byte[3];
            noteStart[0] = 8;
            noteStart[1] = 0;
            noteStart[2] = 18;

            byte[] noteVersion = new byte[4];
            noteVersion[0] = 8;
            noteVersion[1] = 0;
            noteVersion[2] = 16;
            noteVersion[3] = 0;

            byte[] noteData = new byte[1];
            noteData[0] = 26;

            byte[] noteMiddle = new byte[1];
            noteMiddle[0] = 0x12;

            List<byte> noteContentDateLength = new List<byte>();

            byte[] noteContentDate = Encoding.UTF8.GetBytes(noteContent);

            if (noteContentDate.Length < 128)
            {
                noteContentDateLength.Add((byte)noteContentDate.Length);
            }
            else
            {
                // For 300 bytes count is 2 and last is 300 - 128 = 172, so 172 then 2 are added;
                // for 200 bytes, 200 then 1. The same arithmetic recurs for every two-byte length
                // below.
                int count = noteContentDate.Length / 128;
                int last = noteContentDate.Length - ((count - 1) * 128);
                noteContentDateLength.Add((byte)last);
                noteContentDateLength.Add((byte)count);
            }



            byte[] noteMiddleData = ConvertHexStringToBytes("1A 10 0A 04 08 00 10 00 10 00 1A 04 08 00 10 00");


            List<byte> contentDetail = new List<byte>();
            contentDetail.Add(0x28);
            contentDetail.Add(0x01);
            contentDetail.Add(0x1A);

            // This is the UTF-16 character count, not the UTF-8 byte count used above; the two are
            // equal only when every character takes one UTF-8 byte, and this count is what goes
            // into contentLenghth.
            int length = noteContent.Length;

            int noteLib = 0;
            if (length < 128)
            {
                noteLib = 0;
            }
            else
            {
                noteLib = 1;
            }


            List<byte> contentLenghth = new List<byte>();
            // In the two-byte case noteLib picks byte values one higher than in the one-byte case:
            // 0x11 for 0x10 here, and 0x1D, 0x1B and 0x03 below.
            if (noteLib != 0)
            {
                contentDetail.Add(0x11);
            }
            else
            {
                contentDetail.Add(0x10);
            }

            byte[] middle = ConvertHexStringToBytes("0A 04 08 01 10 00 10");

            contentDetail.AddRange(middle);

            if (noteLib != 0)
            {
                int count = length / 128;
                int last = length - ((count - 1) * 128);
                contentLenghth.Add((byte)last);
                contentLenghth.Add((byte)count);
            }
            else
            {
                contentLenghth.Add((byte)length);
            }

            contentDetail.AddRange(contentLenghth);

            byte[] contentContinue = ConvertHexStringToBytes("1A 04 08 01 10 01");
            contentDetail.AddRange(contentContinue);

            List<byte> ourterLast = new List<byte>();
            ourterLast.Add((byte)0x28);
            ourterLast.Add((byte)0x02);
            ourterLast.Add((byte)0x1A);

            byte[] lastHead = ConvertHexStringToBytes("16 0A 08 08 00 10 FF FF FF FF 0F 10 00 1A 08 08 00 10 FF FF FF FF 0F 22");

            ourterLast.AddRange(lastHead);
            if (noteLib != 0)
            {
                ourterLast.Add(0x1D);
                ourterLast.Add(0x0A);
            }
            else
            {
                ourterLast.Add(0x1C);
                ourterLast.Add(0x0A);
            }
            List<byte> lastData = new List<byte>();
            if (noteLib != 0)
            {
                lastData.Add((byte)0x1B);
                lastData.Add((byte)0x0A);
            }
            else
            {
                lastData.Add((byte)0x1A);
                lastData.Add((byte)0x0A);
            }

            byte[] lastMiddle = ConvertHexStringToBytes("10 F6 EA 70 26 8E F8 40 C2 A9 9A A9 6E CD 73 31 E6");

            lastData.AddRange(lastMiddle);
            if (noteLib != 0)
            {
                lastData.Add(0x12);
                lastData.Add(0x03);

            }
            else
            {
                lastData.Add(0x12);
                lastData.Add(0x02);
            }
            lastData.Add(0x08);
            lastData.AddRange(contentLenghth);

            byte[] lastTailMiddle = ConvertHexStringToBytes("12 02 08 01 2A");
            lastData.AddRange(lastTailMiddle);

            List<byte> lastTail = new List<byte>();
            lastTail.Add((byte)0x08);
            lastTail.AddRange(contentLenghth);
            // Chooses the ending by comparing character and byte counts: "abc" gives 3 and 3 and
            // takes the four-byte ending, while "é" gives 1 and 2 and takes the two-byte one.
            if (length == noteContentDate.Count())
            {
                lastTail.Add((byte)0x12);
                lastTail.Add(0x02);
                lastTail.Add(0x18);
                lastTail.Add(0x01);
            }
            else
            {
                lastTail.Add((byte)0x12);
                lastTail.Add(0x00);
            }
            // Taken only after the tail is complete, because this count is written just ahead of
            // it.
            int tailLenght = lastTail.Count;

            lastData.Add((byte)tailLenght);
            lastData.AddRange(lastTail);




            List<byte> allBtyes = new List<byte>();
            int curLength = 0;
            // Sums every piece written after the inner length field, so each piece must be
            // finished before this line or the written length would not cover it.
            curLength = noteContentDate.Length + noteContentDateLength.Count + noteMiddle.Length + noteMiddleData.Length + contentDetail.Count + ourterLast.Count + lastData.Count;

            allBtyes.AddRange(noteStart);

            // The outer length adds the noteVersion and noteData bytes plus the one or two bytes
            // holding curLength: curLength 100 gives 100 + 4 + 1 + 1 = 106, and 130 gives 130 + 5
            // + 2 = 137, written as 137 then 1.
            int noteStartLength = curLength + noteVersion.Length + noteData.Length;

            noteStartLength = (curLength >= 128) ? noteStartLength + 2 : noteStartLength + 1;

            if (noteStartLength >= 128)
            {
                int count = noteStartLength / 128;
                int last = noteStartLength - ((count - 1) * 128);
                allBtyes.Add((byte)last);
                allBtyes.Add((byte)count);
            }
            else
            {
                allBtyes.Add((byte)noteStartLength);
            }

            allBtyes.AddRange(noteVersion);
            allBtyes.AddRange(noteData);

            if (curLength >= 128)
            {

                int count = curLength / 128;
                int last = curLength - ((count - 1) * 128);
                allBtyes.Add((byte)last);
                allBtyes.Add((byte)count);
            }
            else
            {
                allBtyes.Add((byte)curLength);
            }



            allBtyes.AddRange(noteMiddle);

            allBtyes.AddRange(noteContentDateLength);
            allBtyes.AddRange(noteContentDate);
            allBtyes.AddRange(noteMiddleData);
            allBtyes.AddRange(contentDetail);
            allBtyes.AddRange(ourterLast);
            allBtyes.AddRange(lastData);

            return allBtyes.ToArray();
        }

        /// <summary>
        /// Returns "" if decompression throws or yields null, or if nothing is copied; with
        /// isdeCompress false the bytes are parsed as given.
        /// </summary>
        public static string AnalysisNoteData(byte[] noteData, bool isdeCompress)
        {
            byte[] decompressData = null;
            if (isdeCompress)
            {
                try
                {
                    decompressData = ZipHelper.Decompress(noteData);

                }
                catch (Exception)
                {

                    decompressData = null;
                }
            }
            else
            {
                decompressData = noteData;
            }

            if (decompressData == null)
            {
                return "";
            }

            // The sum places contentStart on the first length byte before the text in the layout
            // WirteNoteDateToContent writes; for a 100-byte array both 96 and 88 are under 128,
            // giving 2 + 1 + 5 + 1 + 2 = 11. An array no longer than contentStart copies nothing
            // and returns "".
            int curLength = decompressData.Length - 4;
            int contentStart = 2;



            if (curLength > 128)
            {
                contentStart += 2;
            }
            else
            {
                contentStart += 1;
            }

            contentStart += 5;

            if (decompressData.Length - 12 >= 128)
            {
                contentStart += 2;
            }
            else
            {
                contentStart += 1;
            }

            contentStart += 2;

            List<byte> allConcentBtyes = new List<byte>();
            // Copies the length bytes and the text, stopping at the first byte equal to 26 (hex
            // 1a) after the length bytes, which are two when the first is 128 or more; the hex
            // string comparison tests exactly that value. Without such a byte the copy runs to the
            // end.
            for (int i = contentStart; i < decompressData.Count(); i++)
            {
                if (i >= contentStart + (decompressData[contentStart] >= 128 ? 2 : 1) && String.Format("{0:x}", decompressData[i]) == "1a")
                {
                    break;
                }
                allConcentBtyes.Add(decompressData[i]);

            }

            if (allConcentBtyes.Count == 0)
            {
                return "";
            }

            // Removes the copied length bytes: two when more than 129 bytes were copied, else one,
            // so 150 copied bytes lose two. Index 1 goes before index 0 so the second removal
            // still hits the original first byte.
            if ((allConcentBtyes.Count - 1) > 128)
            {

                allConcentBtyes.RemoveAt(1);
                allConcentBtyes.RemoveAt(0);
            }
            else
            {
                allConcentBtyes.RemoveAt(0);
            }


            // Entities are replaced before tags are stripped, and &amp; last, so "&amp;nbsp;"
            // comes out as "&nbsp;" rather than as a space.
            string noteRecvallDate = regex.Replace(Encoding.UTF8.GetString(allConcentBtyes.ToArray()).Replace("&nbsp;", " ").Replace("&amp;", "&"), "");

            return noteRecvallDate;
        }


    }
}
