// Stands in for LumenWorks.Framework.IO.Csv's CsvReader: reads comma-separated records, with quoted fields, from a TextReader.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace LumenWorks.Framework.IO.Csv
{
	public class CsvReader
	{
		private TextReader reader;
		private bool hasHeaders;
		private bool initialized;
		private string[] headers;
		private string[] fields;
		private int fieldCount;

		public CsvReader(TextReader reader, bool hasHeaders)
		{
			if (reader == null)
			{
				throw new ArgumentNullException("reader");
			}
			this.reader = reader;
			this.hasHeaders = hasHeaders;
		}

		/// <summary>
		/// The number of fields of a record: the header's, or the first record's when there is no header.
		/// </summary>
		public int FieldCount
		{
			get
			{
				Initialize();
				return fieldCount;
			}
		}

		public string this[int field]
		{
			get
			{
				Initialize();
				if (fields == null)
				{
					throw new InvalidOperationException("No current record.");
				}
				if (field < 0 || field >= fieldCount)
				{
					throw new ArgumentOutOfRangeException("field", field, "No such field.");
				}
				return field < fields.Length ? fields[field] : string.Empty;
			}
		}

		public string[] GetFieldHeaders()
		{
			Initialize();
			return headers == null ? new string[0] : (string[])headers.Clone();
		}

		/// <summary>
		/// The index of the header's field, or -1 when no header has that name.
		/// </summary>
		public int GetFieldIndex(string header)
		{
			Initialize();
			return headers == null ? -1 : Array.IndexOf(headers, header);
		}

		public bool ReadNextRecord()
		{
			if (!initialized)
			{
				Initialize();
				if (!hasHeaders && fields != null)
				{
					// The first record was read to count the fields: it is the current one now.
					return true;
				}
			}
			fields = ReadRecord();
			return fields != null;
		}

		private void Initialize()
		{
			if (initialized)
			{
				return;
			}
			initialized = true;
			string[] first = ReadRecord();
			fieldCount = first == null ? 0 : first.Length;
			if (hasHeaders)
			{
				headers = first;
			}
			else
			{
				fields = first;
			}
		}

		/// <summary>
		/// Reads one record, skipping empty lines; null at the end of the text. A quoted field may hold
		/// commas, line breaks and doubled quotes; an unquoted field is trimmed of spaces and tabs.
		/// </summary>
		private string[] ReadRecord()
		{
			int c = reader.Peek();
			while (c == '\r' || c == '\n')
			{
				reader.Read();
				c = reader.Peek();
			}
			if (c < 0)
			{
				return null;
			}

			List<string> record = new List<string>();
			StringBuilder field = new StringBuilder();
			bool quoted = false;
			while (true)
			{
				c = reader.Read();
				if (c == '"' && field.ToString().Trim(' ', '\t').Length == 0 && !quoted)
				{
					field.Length = 0;
					quoted = true;
					ReadQuoted(field);
				}
				else if (c == ',' || c == '\r' || c == '\n' || c < 0)
				{
					record.Add(quoted ? field.ToString() : field.ToString().Trim(' ', '\t'));
					field.Length = 0;
					quoted = false;
					if (c != ',')
					{
						if (c == '\r' && reader.Peek() == '\n')
						{
							reader.Read();
						}
						return record.ToArray();
					}
				}
				else if (!quoted || (c != ' ' && c != '\t'))
				{
					field.Append((char)c);
				}
			}
		}

		private void ReadQuoted(StringBuilder field)
		{
			while (true)
			{
				int c = reader.Read();
				if (c < 0)
				{
					throw new IOException("The text ends inside a quoted field.");
				}
				if (c == '"')
				{
					if (reader.Peek() != '"')
					{
						return;
					}
					reader.Read();
				}
				field.Append((char)c);
			}
		}
	}
}
