/*
 * A command-line tool whose mode is chosen by the first of exactly three arguments. In pwv mode it
 * reads a CSV of three waveform columns and a height, then prints delays, PWV figures and arterial
 * age computed by PWVMath. In code mode it asks mValidator whether a code is valid for a user. The
 * exit code is 0 on success, 1 for an invalid code and 2 for any other argument list.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using ElveNo;
using TALBEZA;

namespace LibrariesExample
{
    /// <summary>
    /// pwv &lt;waveforms.csv&gt; &lt;height-cm&gt;: PWV from three waveforms (columns arm,left,right).
    /// code &lt;user&gt; &lt;code&gt;: whether an offline code is valid for the user.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 3 && args[0] == "pwv")
            {
                // The header row is skipped and blank lines are dropped. Values are parsed with
                // the invariant culture, so "0.5,1.2,1.1" becomes [0.5, 1.2, 1.1] whatever the
                // machine's locale. A value that is not a number throws here and is not caught.
                var rows = File.ReadAllLines(args[1]).Skip(1).Where(l => l.Trim().Length > 0)
                    .Select(l => l.Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray()).ToArray();
                // A row with fewer than three values throws IndexOutOfRangeException in one of
                // these projections, and any extra columns are ignored.
                double[] arm = rows.Select(r => r[0]).ToArray();
                double[] left = rows.Select(r => r[1]).ToArray();
                double[] right = rows.Select(r => r[2]).ToArray();
                double height = double.Parse(args[2], CultureInfo.InvariantCulture);

                // This one result feeds both cfPWV (whole) and baPWV (only MinMeanMedian).
                var medians = PWVMath.GetMinMedianDelays(arm, left, right);
                double cfPWV = PWVMath.GetFenleNex(medians, height);

                // Each leg paired with itself gives that leg's own halved median delay.
                Console.WriteLine("left delay:    {0:F2}", PWVMath.GetMinMedianDelays(arm, left, left).MinMeanMedian);
                Console.WriteLine("right delay:   {0:F2}", PWVMath.GetMinMedianDelays(arm, right, right).MinMeanMedian);
                Console.WriteLine("cfPWV:         {0:F2}", cfPWV);
                Console.WriteLine("baPWV:         {0:F2}", PWVMath.GetbaPWV(medians.MinMeanMedian, height));
                Console.WriteLine("arterial age:  {0:F1}", PWVMath.GetArterialAge(cfPWV));
                return 0;
            }

            if (args.Length == 3 && args[0] == "code")
            {
                bool valid = mValidator.Validate(args[1], args[2]);
                Console.WriteLine(valid ? "valid" : "not valid");
                // The exit code mirrors the printed verdict, so a script can test it without
                // parsing output.
                return valid ? 0 : 1;
            }

            // This is reached for any argument count other than three or an unknown first word,
            // for example "pwv data.csv" with the height missing.
            Console.Error.WriteLine("usage: pwv <waveforms.csv> <height-cm> | code <user> <code>");
            return 2;
        }
    }
}
