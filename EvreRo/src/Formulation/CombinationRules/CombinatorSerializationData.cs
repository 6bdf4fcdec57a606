/*
 * Defines the object graph that XmlSerializer reads from CombinationRules.xml and that
 * ConvertLegacyCombinationsFile builds from the older combinations.xml.
 * CombinatorSerializationData is the root: it holds named tables, message settings and two lists
 * of base names. Each TableSerializationData pairs a name with a ColorMixDatabaseData, whose
 * arrays list colorants, formulas tagged with a preference level, and named durability and hiding
 * values. The parameterless constructors and public setters let the serializer populate instances,
 * and the Equals and ToString overrides support comparing and printing loaded rules.
 */
using System;
using System.Linq;
using System.Xml.Serialization;

namespace EvreRo.Formulation.CombinationRules
{
    /// <summary>
    /// A formula given as an ordered list of entries, tagged with a preference level. The legacy
    /// converter uses -2 for "no" formulas and -1 for "avoid" formulas.
    /// </summary>
    [Serializable]
    public class FormulaPreference
    {
        public int PreferenceLevel { get; set; }

        public string[] Formula { get; set; }

        /// <summary>
        /// Starts with an empty formula at level 1, so a formula deserialized without those
        /// elements is neither null nor negative.
        /// </summary>
        public FormulaPreference()
        {
            Formula = new string[0];
            PreferenceLevel = 1;
        }

        public FormulaPreference(int preferenceLevel, string[] formula)
        {
            PreferenceLevel = preferenceLevel;
            Formula = formula;
        }

        /// <summary>
        /// Compares only the Formula entries, in order, and ignores PreferenceLevel. For example,
        /// ["A","B"] at level -1 equals ["A","B"] at level -2, but it does not equal ["B","A"]. A
        /// null Formula on either side throws.
        /// </summary>
        protected bool Equals(FormulaPreference other)
        {
            return Formula.SequenceEqual(other.Formula);
        }

        /// <summary>
        /// The exact GetType check means an instance of a derived type never equals a base
        /// FormulaPreference, even when the formulas match.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((FormulaPreference) obj);
        }

        public override int GetHashCode()
        {
            var hashCode = 0;
            if (Formula != null)
            {
                foreach (var f in Formula)
                {
                    hashCode *= f.GetHashCode();
                }
            }
            return hashCode;
        }

        /// <summary>
        /// Goes through the static object.Equals, which handles null and same-reference cases
        /// before calling the Equals override.
        /// </summary>
        public static bool operator ==(FormulaPreference left, FormulaPreference right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(FormulaPreference left, FormulaPreference right)
        {
            return !Equals(left, right);
        }
    }

    /// <summary>
    /// Serialization data for a combinator. This is file format specific, and is used to serialize and
    /// deserialize classes.
    /// </summary>
    [Serializable]
    public class CombinatorSerializationData
    {
        /// <summary>
        /// One entry per named rule table. The legacy converter fills it in file order.
        /// </summary>
        private TableSerializationData[] m_tables;

        public TableSerializationData[] Tables
        {
            get { return m_tables; }
            set { m_tables = value; }
        }

        private MessageSerializationData m_messages;

        public MessageSerializationData Messages
        {
            get { return m_messages; }
            set { m_messages = value; }
        }

        /// <summary>
        /// Base names read from the BaseAssignments node in legacy files.
        /// </summary>
        private string[] m_baseAssignments;

        public string[] BaseAssignments
        {
            get { return m_baseAssignments; }
            set { m_baseAssignments = value; }
        }

        private string[] m_availableBases;
        /// <summary>
        /// When neither rules file exists, the factory sets this to an empty array while leaving
        /// the other properties null.
        /// </summary>
        public string[] AvailableBases
        {
            get { return m_availableBases; }
            set { m_availableBases = value; }
        }
    }

    /// <summary>
    /// Serialization data for a single named table of combination rules.
    /// </summary>
    [Serializable]
    public class TableSerializationData
    {
        /// <summary>
        /// Pairs a name with a float value and is used for the durability and hiding lists.
        /// Instances sort by name alone.
        /// </summary>
        [Serializable]
        public class NamedFloatValue : IComparable
        {
            private string m_name;

            public string Name
            {
                get { return m_name; }
                set { m_name = value; }
            }

            private float m_value;

            public float Value
            {
                get { return m_value; }
                set { m_value = value; }
            }

            /// <summary>
            /// Parameterless constructor needed by XmlSerializer. It starts with an empty name and
            /// a value of zero.
            /// </summary>
            public NamedFloatValue()
            {
                m_name = "";
                m_value = 0.0F;
            }

            /// <summary>
            /// Rejects an empty name with ApplicationException. A null name throws
            /// NullReferenceException when Length is read.
            /// </summary>
            public NamedFloatValue(string name, float value)
            {
                if (name.Length == 0)
                {
                    throw new ApplicationException("Name is zero length");
                }
                m_name = name;
                m_value = value;
            }

            /// <summary>
            /// Orders by name using the culture-sensitive string.CompareTo, so two entries with the
            /// same name and different values sort as equal. Passing anything other than a
            /// NamedFloatValue throws InvalidCastException.
            /// </summary>
            public int CompareTo(object obj)
            {
                return m_name.CompareTo(((NamedFloatValue) obj).m_name);
            }

            /// <summary>
            /// Unlike CompareTo, equality requires both the name and the value to match, so ["Red",
            /// 1] and ["Red", 2] are not equal.
            /// </summary>
            public override bool Equals(object obj)
            {
                var namedFloat = obj as NamedFloatValue;
                if (namedFloat == null)
                    return false;

                return Name.Equals(namedFloat.Name) && Value.Equals(namedFloat.Value);
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }

            public override string ToString()
            {
                return "[" + Name + ", " + Value + "]";
            }
        }

        /// <summary>
        /// The rule contents of one table. The public fields and array types let XmlSerializer map
        /// each array to a child element.
        /// </summary>
        [Serializable]
        public class ColorMixDatabaseData
        {
            public string[] Colorants;
            public FormulaPreference[] NoFormulas;
            public FormulaPreference[] AvoidFormulas;
            public FormulaPreference[] PreferredFormulas;
            public NamedFloatValue[] DurabilityValues;
            public NamedFloatValue[] HidingValues;

            /// <summary>
            /// Every array starts empty rather than null, so ToString can loop over a freshly built
            /// or partly deserialized instance.
            /// </summary>
            public ColorMixDatabaseData()
            {
                Colorants = new string[] {};
                NoFormulas = new FormulaPreference[] {};
                AvoidFormulas = new FormulaPreference[] {};
                PreferredFormulas = new FormulaPreference[] {};
                DurabilityValues = new NamedFloatValue[] {};
                HidingValues = new NamedFloatValue[] {};
            }

            /// <summary>
            /// PreferredFormulas starts empty, since this constructor takes no preferred list.
            /// </summary>
            public ColorMixDatabaseData(string[] colorants, FormulaPreference[] noFormulas, FormulaPreference[] avoidFormulas, NamedFloatValue[] durabilityValues, NamedFloatValue[] hidingValues)
            {
                Colorants = colorants;
                NoFormulas = noFormulas;
                AvoidFormulas = avoidFormulas;
                PreferredFormulas = new FormulaPreference[] {};
                DurabilityValues = durabilityValues;
                HidingValues = hidingValues;
            }

            /// <summary>
            /// Compares Colorants, NoFormulas, AvoidFormulas and PreferredFormulas element by
            /// element, with order mattering. DurabilityValues and HidingValues do not take part,
            /// and formula comparison ignores preference levels.
            /// </summary>
            public override bool Equals(object obj)
            {
                var colorMixData = obj as ColorMixDatabaseData;
                if (colorMixData == null)
                {
                    return false;
                }

                if (ArraysAreEqual(Colorants, colorMixData.Colorants) &&
                    ArraysAreEqual(NoFormulas, colorMixData.NoFormulas) &&
                    ArraysAreEqual(AvoidFormulas, colorMixData.AvoidFormulas) &&
                    ArraysAreEqual(PreferredFormulas, colorMixData.PreferredFormulas))
                {
                    return true;
                }
                return false;
            }

            private bool ArraysOfArraysAreEqual(object[][] these, object[][] others)
            {
                if (these != null &&
                    others != null &&
                    these.Length == others.Length)
                {
                    for (var i = 0; i < these.Length; ++i)
                    {
                        if (!ArraysAreEqual(these[i], others[i]))
                        {
                            return false;
                        }
                    }

                    return true;

                }
                else
                    return false;
            }

            /// <summary>
            /// Returns true only when both arrays are non-null, have the same length, and each pair
            /// of elements at the same position is Equal. Two null arrays therefore compare
            /// unequal. String and FormulaPreference arrays reach this method through array
            /// covariance.
            /// </summary>
            private bool ArraysAreEqual(object[] these, object[] others)
            {
                if (these != null &&
                    others != null &&
                    these.Length == others.Length)
                {
                    for (var i = 0; i < these.Length; ++i)
                    {
                        if (!these[i].Equals(others[i]))
                        {
                            return false;
                        }
                    }

                    return true;

                }
                else
                    return false;
            }


            public override int GetHashCode()
            {
                return base.GetHashCode();
            }

            /// <summary>
            /// Prints one labelled section per array. For example, Colorants ["W"] with avoid
            /// formula ["A","B"] gives "Colorants:\n\tW\n" followed by "Avoid
            /// Formulas:\n\t[A,B,]\n", with a comma after every entry.
            /// </summary>
            public override string ToString()
            {
                var retVal = new System.Text.StringBuilder();
                retVal.Append("Colorants:\n");
                foreach (var c in Colorants)
                {
                    retVal.Append("\t" + c + "\n");
                }

                retVal.Append("Avoid Formulas:\n");
                foreach (var avoid in AvoidFormulas)
                {
                    retVal.Append("\t[");
                    foreach (var c in avoid.Formula)
                    {
                        retVal.Append(c + ",");
                    }
                    retVal.Append("]\n");
                }

                retVal.Append("No Formulas:\n");
                foreach (var no in NoFormulas)
                {
                    retVal.Append("\t[");
                    foreach (var c in no.Formula)
                    {
                        retVal.Append(c + ",");
                    }
                    retVal.Append("]\n");
                }

                retVal.Append("Preferred Formulas:\n");
                foreach (var prefer in PreferredFormulas)
                {
                    retVal.Append("\t[");
                    foreach (var c in prefer.Formula)
                    {
                        retVal.Append(c + ",");
                    }
                    retVal.Append("]\n");
                }
                retVal.Append("Durability:\n");
                foreach (var d in DurabilityValues)
                {
                    retVal.Append("\t" + d.ToString() + "\n");
                }

                retVal.Append("Hiding:\n");
                foreach (var d in HidingValues)
                {
                    retVal.Append("\t" + d.ToString() + "\n");
                }

                return retVal.ToString();
            }
        }

        /// <summary>
        /// Backing fields for Name and Database. Both stay null after the parameterless constructor
        /// until they are set.
        /// </summary>
        private string m_name;
        private ColorMixDatabaseData m_database;

        /// <summary>
        /// Parameterless constructor for XmlSerializer and the legacy converter, which fill Name
        /// and Database afterwards.
        /// </summary>
        public TableSerializationData()
        {
            
        }

        public TableSerializationData(string name, ColorMixDatabaseData database)
        {
            m_name = name;
            m_database = database;
        }

        public string Name
        {
            get
            {
                return m_name;
            }
            set
            {
                m_name = value;
            }
        }

        public ColorMixDatabaseData Database
        {
            get
            {
                return m_database;
            }
            set
            {
                m_database = value;
            }
        }

        /// <summary>
        /// Equal when the names match and the databases are Equal. A null Name or Database on this
        /// instance throws.
        /// </summary>
        public override bool Equals(object obj)
        {
            var tableData = obj as TableSerializationData;
            if (tableData == null)
            {
                return false;
            }

            return Name.Equals(tableData.Name) && Database.Equals(tableData.Database);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Writes the name on its own line, then the database's multi-line ToString output.
        /// </summary>
        public override string ToString()
        {
            var retVal = new System.Text.StringBuilder();
            retVal.Append(Name + "\n");
            retVal.Append(Database);
            return retVal.ToString();
        }


        /// <summary>
        /// Compares two string arrays element by element in order. Unequal lengths return false,
        /// and a null array or null element throws.
        /// </summary>
        protected bool StringArraysAreEqual(string[] these, string[] others)
        {
            if (these.Length == others.Length)
            {
                for (var i = 0; i < these.Length; ++i)
                {
                    if (!these[i].Equals(others[i]))
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }
    }
}
