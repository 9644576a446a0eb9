/*
 * The library's one short example. Reads search results from standard input, one a line, as
 * href, title, cite and snippet separated by tabs, keeps the first result of each listing and
 * prints it; a result without a Key is skipped. Then runs each argument as SQL and prints the
 * rows, one a line, the values separated by tabs.
 */
using System;
using System.Data;
using SelnoNia.parsers;
using SelnoNia.Util;

namespace SelnoNia.examples
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            GoogleResults results = new GoogleResults();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] fields = line.Split('\t');
                GoogleResult result = new GoogleResult(fields[0], fields[1], fields[2], fields[3]);
                if (String.IsNullOrEmpty(result.Key))
                    Console.WriteLine("skipped: " + result);
                else
                    results.Add(result);
            }

            foreach (GoogleResult result in results.Values)
                Console.WriteLine(result.ToLongString());

            foreach (string sql in args)
            {
                foreach (DataRow row in DBAccess.ExecuteDataTable(sql).Rows)
                    Console.WriteLine(String.Join("\t", row.ItemArray));
            }
        }
    }
}
