using System;
using SolneRen;

namespace SolneRenExample
{
    // Calls SolneRen's update calls and prints each result and error.
    // Usage: SolneRenExample.exe MODEL OSCODE LANG
    internal class Program
    {
        private static void Main(string[] args)
        {
            string err;
            Console.WriteLine("GetGDUrl: " + AlririoHTTP.GetGDUrl());

            string xml = AlririoHTTP.GetXmlData(out err);
            Console.WriteLine("GetXmlData (err \"" + err + "\"):");
            Console.WriteLine(xml);

            xml = AlririoHTTP.GetXmlDataByModelSkuLang(args[0], args[1], args[2], out err);
            Console.WriteLine("GetXmlDataByModelSkuLang(" + string.Join(", ", args) + ") (err \"" + err + "\"):");
            Console.WriteLine(xml);
        }
    }
}
