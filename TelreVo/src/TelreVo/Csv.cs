/*
 * Reads typed values by header name from CSV text held in memory, using a LumenWorks CsvReader
 * that treats the first row as headers. The caller advances the public reader with ReadNextRecord,
 * and the getters then read fields of the current record.
 */
using System;
using System.IO;
using LumenWorks.Framework.IO.Csv;

namespace TelreVo
{
    //--------------------------------------------------------------------
    public class Csv
    {
        public LumenWorks.Framework.IO.Csv.CsvReader reader;

        public Csv(String content)
        {
            reader = new CsvReader(new StringReader(content), true);
        }

        public static int GetRowCount(String content)
        {
            // Uses a separate reader over the same text and counts data records only, so text with
            // just a header row gives 0.
            CsvReader reader = new CsvReader(new StringReader(content), true);
            int count = 0;
            while (reader.ReadNextRecord())
            {
                count += 1;
            }
            return count;
        }

        public String Get(String header)
        {
            try
            {
                // Any failure here, whether the header is unknown or no record is current,
                // surfaces as the same missing-header ArgumentException.
                return reader[reader.GetFieldIndex(header)];
            }
            catch (Exception)
            {
                throw new ArgumentException("Missing header: " + header);
            }
        }

        public uint GetBoolInt(String header)
        {
            return uint.Parse(Get(header));
        }

        public bool GetBool(String header)
        {
            String value = Get(header);
            // Empty text reads as false; any other value must parse as an unsigned integer and is
            // true when non-zero.
            return !String.IsNullOrEmpty(value) && (0 != uint.Parse(value));
        }

        public int GetInt(String header)
        {
            String text = Get(header);
            // Empty fields read as 0.
            if (String.IsNullOrEmpty(text)) { return 0; }

            return int.Parse(text);
        }

        public float GetFloat(String header)
        {
            return float.Parse(Get(header));
        }

        public T GetEnum<T>(String header)
        {
            return this.GetEnum<T>(header, String.Empty);
        }

        public T GetEnum<T>(String header, String defaultEnum)
        {
            T result;
            // With no default name, an unmatched value throws; otherwise the default name is
            // parsed with Enum.Parse, which throws if it is not a member of T.
            if( !DrUtils.GetEnum<T>(out result, this.Get(header), false) )
            {
                if (String.IsNullOrEmpty(defaultEnum))
                {
                    throw new ArgumentException("Unsupported " + this.Get(header) + " for header " + header);
                }
                else
                {
                    result = (T)Enum.Parse(typeof(T), defaultEnum);
                    return result;
                }
            }
            
            return result;
        }

    }
}
