/*
 * Parses command-line tokens into a name-to-value table. A name starts with -, -- or /, and its
 * value comes either after = or : in the same token, or in the next token. A name with no value is
 * stored as "true". The indexer reads the table, so each name keeps the first value parsed for it.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text.RegularExpressions;

namespace SoldaTix.Utility
{
    public class Arguments
    {
        /// <summary>
        /// StringDictionary matches keys case-insensitively, so "Silent" and "silent" name the same
        /// entry; a missing key reads back as null.
        /// </summary>
        private readonly StringDictionary _parameters;

        /// <summary>
        /// Parse the arguments supplied on the command line.
        /// </summary>
        public Arguments(IEnumerable<string> args)
        {
            _parameters = new StringDictionary();

            // Split with a limit of 3 gives one, two or three parts. For example, "value" gives
            // ["value"], "-Silent" gives ["", "Silent"], and "-ZipFile:Example.zip" gives ["",
            // "ZipFile", "Example.zip"].
            var spliter = new Regex(@"^-{1,2}|^/|=|:", RegexOptions.IgnoreCase | RegexOptions.Compiled);

            // Captures the text between one optional leading quote and one optional trailing
            // quote, so "\"a b\"" becomes "a b".
            var trimmer = new Regex(@"^['""]?(.*?)['""]?$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

            // Holds a name that has been seen but whose value has not been found yet.
            string parameter = null;
            foreach (var txt in args)
            {
                //Look for new parameters (-, / or --) and a possible enclosed value (=) or (:).
                var parts = spliter.Split(txt, 3);

                switch (parts.Length)
                {
                    // A bare value fills in the pending name. If no name is pending, the value is
                    // dropped.
                    case 1:
                        if (parameter != null)
                        {
                            // When a name is repeated, the first value is kept and later values
                            // are ignored.
                            if (!_parameters.ContainsKey(parameter))
                            {
                                parts[0] = trimmer.Replace(parts[0], "$1");
                                _parameters.Add(parameter, parts[0]);
                            }
                            parameter = null;
                        }
                        break;
                    // A new name arrives first, so the name still pending gets "true" before it is
                    // replaced.
                    case 2:
                        //Found just a parameter.
                        if (parameter != null)
                        {
                            if (!_parameters.ContainsKey(parameter))
                                _parameters.Add(parameter, "true");
                        }
                        parameter = parts[1];
                        break;

                    // Name and value in one token, as in "/ZipFile=x.zip". Any pending name
                    // becomes "true", and this name is finished at once.
                    case 3:
                        //Found a value (for the last parameter) (equals or colon delimited).
                        if (parameter != null)
                        {
                            if (!_parameters.ContainsKey(parameter))
                                _parameters.Add(parameter, "true");
                        }
                        parameter = parts[1];

                        if (!_parameters.ContainsKey(parameter))
                        {
                            parts[2] = trimmer.Replace(parts[2], "$1");
                            _parameters.Add(parameter, parts[2]);
                        }
                        parameter = null;
                        break;
                }
            }

            //In case a parameter is still waiting
            if (parameter != null)
            {
                // A name at the very end of the list, such as a trailing "-Silent", still becomes
                // "true".
                if (!_parameters.ContainsKey(parameter))
                    _parameters.Add(parameter, "true");
            }
        }

        // Retrieve a parameter value if it exists
        public string this[string param]
        {
            // Returns null when the name was not given, which callers test to detect flags.
            get { return (_parameters[param]); }
        }
    }
}
