/*
 * Reads a text file line by line with a one-line pushback: ReturnLine stores a line, and the next
 * ReadLine returns it before reading on. A second ReturnLine replaces the first, and null means
 * end of file.
 */
using System.IO;

namespace PendingLineReader
{
    public class LineReader
    {
        string PendingLine;
        StreamReader Reader;

        public LineReader(string filename)
        {
            Reader = File.OpenText(filename);
            PendingLine = null;
        }

        public string ReadLine()
        {
            if (PendingLine != null)
            {
                string s = PendingLine;
                PendingLine = null;
                return s;
            }

            return Reader.ReadLine();
        }

        public void ReturnLine(string s)
        {
            PendingLine = s;
        }
    }
}
