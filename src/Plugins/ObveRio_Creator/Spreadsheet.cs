/*
 * Collects rows of string cells under labelled columns and renders them as tab-separated text, or
 * logs that text. Every record keeps one cell per header, because adding a header appends an empty
 * cell to each existing record. AddData writes into the record made by the latest CreateRecord, so
 * CreateRecord must be called first.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

namespace ObveRio.Creator
{
	public class Spreadsheet
	{
		private class Record
		{
			public Record (int size)
			{
				columns = new List<string>(size);
				for(int i = 0; i < size; i++)
				{
					columns.Add(string.Empty);
				}
			}

			public List<string> columns;
		}

		private List<SpreadsheetHeader> headers;
		private List<Record> records;
		private Record currentRecord;

		public Spreadsheet ()
		{
			headers = new List<SpreadsheetHeader>();
			records = new List<Record>();
		}

		public SpreadsheetHeader AddHeader (string label)
		{
			// A duplicate label returns the existing header and adds no column.
			var alreadyExistingHeader = headers.FirstOrDefault(item => item.Label == label);
			if(alreadyExistingHeader != null)
			{
				return alreadyExistingHeader;
			}

			var header = new SpreadsheetHeader (label);
			headers.Add(header);

			records.ForEach(record =>
			{
				record.columns.Add(string.Empty);
			});

			return header;
		}

		/// <summary>
		/// There is no duplicate check here, so each call adds another blank-labelled column.
		/// </summary>
		public void AddEmptyHeader ()
		{
			headers.Add(new SpreadsheetHeader(string.Empty));

			records.ForEach(record =>
			{
				record.columns.Add(string.Empty);
			});
		}

		public void CreateRecord ()
		{
			currentRecord = new Record(headers.Count);
			records.Add(currentRecord);
		}

		public void AddData (string label, object value)
		{
			var header = headers.FirstOrDefault(item => item.Label == label);
			if(header != null)
			{
				AddData(header, value);
			}
		}

		public void AddData (SpreadsheetHeader header, object value)
		{
			var index = headers.IndexOf(header);
			// IndexOf compares headers by reference, so the header must come from this instance;
			// the other overload has already dropped unknown labels.
			currentRecord.columns[index] = value.ToString();
		}

		public void SendToConsole ()
		{
			Debug.Log(ToTSV());
		}

		public string ToTSV ()
		{
			var builder = new StringBuilder();

			//Write the headers
			builder.AppendLine(string.Join("\t", headers.Select(header => header.Label).ToArray()));

			//Write the records
			records.ForEach(record =>
			{
				builder.AppendLine(string.Join("\t", record.columns.ToArray()));
			});

			return builder.ToString();
		}
	}
}
