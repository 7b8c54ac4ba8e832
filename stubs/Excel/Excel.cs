// Stand-in for Microsoft Excel, which the program drives through Microsoft.Office.Interop.Excel.
// Excel is a host program that cannot run here (no COM), so this assembly takes the interop's
// name and holds only the members the program calls. It does the work those calls need: a
// workbook keeps the cells of its first sheet, SaveCopyAs writes that sheet as tab-separated
// text and Workbooks.Open reads such a file back. An empty cell reads as null.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlWBATemplate { xlWBATWorksheet = -4167 }

    public enum XlPlatform { xlMacintosh = 1, xlWindows = 2, xlMSDOS = 3 }

    public class Application
    {
        public Application()
        {
            Workbooks = new Workbooks();
        }

        public bool Visible { get; set; }
        public bool UserControl { get; set; }
        public bool DisplayClipboardWindow { get; set; }
        public Workbooks Workbooks { get; private set; }

        // The sheets of the workbook opened or added last, as the active workbook's.
        public Sheets Worksheets
        {
            get { return Workbooks.Count > 0 ? Workbooks[Workbooks.Count].Worksheets : null; }
        }

        public void Quit()
        {
            Workbooks.Clear();
        }
    }

    public class ApplicationClass : Application
    {
    }

    public class Workbooks
    {
        private readonly List<Workbook> books = new List<Workbook>();

        public int Count
        {
            get { return books.Count; }
        }

        // Workbooks are numbered from 1.
        public Workbook this[object index]
        {
            get { return books[Convert.ToInt32(index) - 1]; }
        }

        public Workbook Add(object Template)
        {
            Workbook book = new Workbook(this);
            books.Add(book);
            return book;
        }

        // Reads a delimited text file (tab unless Delimiter says otherwise) into sheet 1.
        public Workbook Open(string Filename, object UpdateLinks, object ReadOnly, object Format, object Password,
            object WriteResPassword, object IgnoreReadOnlyRecommended, object Origin, object Delimiter, object Editable,
            object Notify, object Converter, object AddToMru, object Local, object CorruptLoad)
        {
            string[] lines = File.ReadAllLines(Filename);
            string delimiter = Delimiter as string;
            Workbook book = Add(null);
            Worksheet sheet = (Worksheet)book.Worksheets[1];
            for (int row = 0; row < lines.Length; row++)
            {
                string[] fields = lines[row].Split(new[] { string.IsNullOrEmpty(delimiter) ? "\t" : delimiter }, StringSplitOptions.None);
                for (int col = 0; col < fields.Length; col++)
                {
                    if (fields[col].Length > 0)
                    {
                        sheet.Cells[row + 1, col + 1] = fields[col];
                    }
                }
            }
            return book;
        }

        internal void Remove(Workbook book)
        {
            books.Remove(book);
        }

        internal void Clear()
        {
            books.Clear();
        }
    }

    public class Workbook
    {
        private readonly Workbooks owner;

        internal Workbook(Workbooks owner)
        {
            this.owner = owner;
            Worksheets = new Sheets();
        }

        public Sheets Worksheets { get; private set; }

        // Writes sheet 1 as tab-separated text, one line a row, from A1 to the last cell used.
        public void SaveCopyAs(object Filename)
        {
            Worksheet sheet = (Worksheet)Worksheets[1];
            int rows = sheet.cells.Keys.Select(k => k.Key).DefaultIfEmpty(0).Max();
            int cols = sheet.cells.Keys.Select(k => k.Value).DefaultIfEmpty(0).Max();
            using (StreamWriter writer = new StreamWriter((string)Filename))
            {
                for (int row = 1; row <= rows; row++)
                {
                    string[] fields = new string[cols];
                    for (int col = 1; col <= cols; col++)
                    {
                        object value;
                        sheet.cells.TryGetValue(new KeyValuePair<int, int>(row, col), out value);
                        fields[col - 1] = Convert.ToString(value, CultureInfo.InvariantCulture);
                    }
                    writer.WriteLine(string.Join("\t", fields));
                }
            }
        }

        public void Close(object SaveChanges, object Filename, object RouteWorkbook)
        {
            owner.Remove(this);
        }
    }

    public class Sheets
    {
        private readonly Worksheet sheet = new Worksheet();

        // A workbook here has the one sheet that the program uses.
        public object this[object Index]
        {
            get
            {
                if (Convert.ToInt32(Index) != 1)
                {
                    throw new ArgumentOutOfRangeException("Index");
                }
                return sheet;
            }
        }
    }

    public class Worksheet
    {
        internal readonly Dictionary<KeyValuePair<int, int>, object> cells = new Dictionary<KeyValuePair<int, int>, object>();

        public Worksheet()
        {
            Cells = new Range(this, 1, 1);
        }

        // Cells[row, column], both from 1 (A1); setting one stores its value.
        public Range Cells { get; private set; }

        // An A1 address ("B2", "CA12"); the ranges the program reads are single cells.
        public Range get_Range(object Cell1, object Cell2)
        {
            string address = ((string)Cell1).ToUpperInvariant();
            int letters = address.TakeWhile(char.IsLetter).Count();
            int col = 0;
            foreach (char c in address.Substring(0, letters))
            {
                col = col * 26 + (c - 'A' + 1);
            }
            return new Range(this, int.Parse(address.Substring(letters), CultureInfo.InvariantCulture), col);
        }
    }

    public class Range
    {
        private readonly Worksheet sheet;
        private readonly int row, col;

        internal Range(Worksheet sheet, int row, int col)
        {
            this.sheet = sheet;
            this.row = row;
            this.col = col;
        }

        // The cell at RowIndex, ColumnIndex counted from this range's first cell as 1, 1.
        public object this[object RowIndex, object ColumnIndex]
        {
            get { return new Range(sheet, row + Convert.ToInt32(RowIndex) - 1, col + Convert.ToInt32(ColumnIndex) - 1); }
            set { ((Range)this[RowIndex, ColumnIndex]).Value2 = value; }
        }

        public Range Cells
        {
            get { return this; }
        }

        public object Value2
        {
            get
            {
                object value;
                sheet.cells.TryGetValue(new KeyValuePair<int, int>(row, col), out value);
                return value;
            }
            set
            {
                if (value == null)
                {
                    sheet.cells.Remove(new KeyValuePair<int, int>(row, col));
                }
                else
                {
                    sheet.cells[new KeyValuePair<int, int>(row, col)] = value;
                }
            }
        }
    }
}
