/*
 * Parses a MIF text file into MifColor objects, one for each [STANDARD] (or, optionally, [SAMPLE])
 * section that is followed by a [MEASUREMENT] section. Open runs a loop that dispatches on the
 * current line's header. CreateColor reads the key=value lines of a colour section, and
 * AddMeasurementToColor reads the ANGL and TAGS lines of a measurement. Both helpers stop at the
 * next line starting with "[" and return that line through their out parameter, so Open can act on
 * it without losing it. A colour enters Colors only after its measurement block has been read.
 */
using System.Collections.Generic;
using System.IO;
using SoldaTix.Utility;

namespace EvreRo.Mif
{
    public class MifReader
    {
        /// <summary>
        /// Cleared at the start of every Open, so it only holds colours from the most recent file.
        /// </summary>
        public List<MifColor> Colors { get; } = new List<MifColor>();

        public void Open(string fileName, bool includeSamples = false)
         {
            Colors.Clear();
            using(TextReader reader = new StreamReader(fileName, System.Text.Encoding.Default))
            {
                string line = string.Empty;
                MifColor color = null;   
                // The three header checks run in sequence within one pass, so a [MEASUREMENT] line
                // returned by CreateColor is handled in the same pass. Only a line exactly equal
                // to "[STANDARD]" or "[SAMPLE]" is carried over to the next pass; any other line
                // leads to a fresh read.
                var readNewLine = true;

                while (true)
                {
                    if (readNewLine)
                    {
                        line = reader.ReadLine();
                        if (line == null) return;
                    }

                    if (line.StartsWith("[STANDARD]"))
                    {
                        color = CreateColor(reader, true, out line);
                        if (line == null) return;
                        readNewLine = !line.Equals("[STANDARD]") && !line.Equals("[SAMPLE]");
                    }

                    if (line.StartsWith("[SAMPLE]"))
                    {
                        if (includeSamples)
                        {
                            color = CreateColor(reader, false, out line);
                            if (color == null) continue;
                            // A sample with neither DESC nor PNAME falls back to its NAME as
                            // description.
                            if (StringUtils.IsEmpty(color.Description))
                            {
                                color.Description = color.Name;
                            }
                        }
                        else
                        {
                            // Clearing color means the sample's [MEASUREMENT] block is not
                            // attached or added. Its lines then match no header and are passed
                            // over until the next section.
                            color = null;
                            line = reader.ReadLine();
                            if (line == null) return;
                        }
                        if (line == null) return;
                        readNewLine = !line.Equals("[STANDARD]") && !line.Equals("[SAMPLE]");
                    }

                    if (line.StartsWith("[MEASUREMENT]"))
                    {
                        if (color != null)
                        {
                            AddMeasurementToColor(reader, color, out line);
                            Colors.Add(color);
                        }
                        if (line == null) return;
                        readNewLine = !line.Equals("[STANDARD]") && !line.Equals("[SAMPLE]");
                    }
                }
            }
        }

        /// <summary>
        /// Reads measurement lines up to the next "[" line. Only the first ANGL line that is stored
        /// counts, because the null checks fail once Reflectance31 is set. A leading all-zero ANGL
        /// line stores nothing, so a later one can still be used.
        /// </summary>
        private static void AddMeasurementToColor(TextReader reader, MifColor mifColor, out string line)
        {
            while ((line = reader.ReadLine()) != null)
            {
                if (line.StartsWith("[")) break;
                if (line.StartsWith("ANGL") && mifColor.Reflectance31 == null && mifColor.Reflectance16 == null)
                {
                    mifColor.AddReflectance(line);
                }

                if (line.StartsWith("TAGS"))
                {
                    // The tag is the text between the first and second "=". For example, "TAGS=Do
                    // Not Use for Lookup" adds the NoLookupTag value.
                    var split = line.Split('=');
                    mifColor.Tags.Add(split[1]);
                }
            }
        }

        /// <summary>
        /// Every line before the next header must split on "=" into exactly two parts; a blank line
        /// or a value containing "=" throws MifReaderException. Unknown keys are ignored. DESC and
        /// PNAME both set Description, so whichever comes later wins.
        /// </summary>
        private static MifColor CreateColor(TextReader reader, bool isMifStandard, out string line)
        {
            var color = new MifColor {IsStandard = isMifStandard};
            color.Tags.Clear();

            while ((line=reader.ReadLine()) != null)
            {
                if (line.StartsWith("[")) break;

                var parts = line.Split('=');
                if (parts.Length != 2) throw new MifReaderException("KeyValue not found where expected");

                switch (parts[0])
                {
                    case "NAME":
                        color.Name = parts[1];
                        break;
                    case "DESC":
                        color.Description = parts[1];
                        break;
                    case "CTYPE":
                        // Case-insensitive, so "m" or "M" marks a match and any other value clears
                        // IsMatch.
                        color.IsMatch = parts[1].ToUpper() == "M";
                        break;

                    case "PNAME":
                        color.Description = parts[1];
                        break;
                }

                // Samples stop right after PNAME and return that line through `line`. Open then
                // reads on and skips any remaining keys of the sample until a header appears.
                if (!isMifStandard && parts[0] == "PNAME")
                {
                    break;
                }
            }

            return color;
        }

    }
}
