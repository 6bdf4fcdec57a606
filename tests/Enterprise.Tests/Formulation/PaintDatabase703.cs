using System;
using System.IO;
using System.Linq;
using System.Text;
using SoldaTix;

namespace Enterprise.Tests.Formulation
{
    /// <summary>
    /// A 703 paint database folder with one colorant file, A.XCC (in the Form32 stand-in's format:
    /// two bases and the colorants B and R as Kubelka-Munk K/S per ounce in a gallon), and an empty
    /// Form32 working folder beside it, or in the given folder alone. Both are removed when the test ends.
    /// </summary>
    internal sealed class PaintDatabase703 : IDisposable
    {
        public const string ColorantFile = "A.XC";

        private readonly string _root = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "formulation_" + Guid.NewGuid().ToString("N"));

        public PaintDatabase703(double prefillPercent = 96, bool redInStock = true, string path = null)
        {
            _root = path ?? _root;
            Path = path ?? System.IO.Path.Combine(_root, "paint");
            WorkFolder = System.IO.Path.Combine(_root, "Form32");
            Directory.CreateDirectory(Path);
            const string nameDat = "CF703-0001\n1.0\nTest Paint\nmajor title=Ounces\nmajor unit=1\nmajor prefix=\nmajor suffix=Y\n" +
                                   "minor title=Shots\nminor unit=48\nminor prefix=\nminor suffix=\ntermination string=\n";
            Write("NAME.DAT", nameDat);
            Write("name.dat", nameDat);
            Write("OPTIONS.DAT", "OPTIONS\n1\n0,1,0,0,Use,INT,Interior\n0,A.XC\nA.XC,11,0,Base 1,Base 2\n");
            Write("BASE_TBL.DAT", "[A.XC]\n;bases by can size: quart, gallon\nBASE=Base 1,Base 1,Base 1\nBASE=Base 2,Base 2,n/a\n");
            Write("FormulaDisplay.xml", "<FormulaDisplay><ColorantSetName>Test</ColorantSetName><AvailablePigments>" +
                                        "<Pigment ID=\"B\"><RGB>#0000FF</RGB><InStock>true</InStock></Pigment>" +
                                        $"<Pigment ID=\"R\"><RGB>#FF0000</RGB><InStock>{redInStock.ToString().ToLower()}</InStock></Pigment>" +
                                        "</AvailablePigments></FormulaDisplay>");
            Write("A.XCC", $"[Base 1]\nName=Base 1\nType=Opaque\nPrefill={prefillPercent}\nRefl={List(Enumerable.Repeat(88.0, 16))}\n" +
                           $"[Base 2]\nName=Base 2\nType=Clear\nPrefill={prefillPercent}\nRefl={List(Enumerable.Repeat(40.0, 16))}\n" +
                           $"[Pigment 1]\nName=B\nKS={List(Blue)}\n[Pigment 2]\nName=R\nKS={List(Red)}\n");
            Database = new Database("Test Paint", Path, "CF703-0001", "1.0", EDatabaseType.ColorMatchingDB);
        }

        /// <summary>K/S added by one ounce of B in a gallon: it absorbs the long wavelengths.</summary>
        public static readonly double[] Blue = Enumerable.Range(0, 16).Select(i => 0.9 * i / 16 + 0.02).ToArray();

        /// <summary>K/S added by one ounce of R in a gallon: it absorbs the short wavelengths.</summary>
        public static readonly double[] Red = Enumerable.Range(0, 16).Select(i => 0.9 * (16 - i) / 16 + 0.02).ToArray();

        public string Path { get; }

        public string WorkFolder { get; }

        public IDatabase Database { get; }

        /// <summary>
        /// Reflectances (percent, 16 points) of base 1 with the given ounces per gallon of B and R,
        /// by single-constant Kubelka-Munk.
        /// </summary>
        public static double[] Mix(double blueOunces, double redOunces)
        {
            const double white = 0.88;
            var baseKs = (1 - white) * (1 - white) / (2 * white);
            return Enumerable.Range(0, 16).Select(i =>
            {
                var ks = baseKs + blueOunces * Blue[i] + redOunces * Red[i];
                return 100 * (1 + ks - Math.Sqrt(ks * ks + 2 * ks));
            }).ToArray();
        }

        public string Write(string fileName, string text)
        {
            var file = System.IO.Path.Combine(Path, fileName);
            File.WriteAllText(file, text.Replace("\n", "\r\n"), Encoding.ASCII);
            return file;
        }

        public string ReadWorkFile(string fileName)
        {
            return File.ReadAllText(System.IO.Path.Combine(WorkFolder, fileName));
        }

        private static string List(System.Collections.Generic.IEnumerable<double> values)
        {
            return string.Join(",", values.Select(v => v.ToString("0.0000", System.Globalization.CultureInfo.InvariantCulture)));
        }

        public void Dispose()
        {
            if (Directory.Exists(_root)) Directory.Delete(_root, true);
        }
    }
}
