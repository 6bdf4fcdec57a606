/*
 * Pairs a can name with its id, held as a Guid or as an integer.
 */
using System;

namespace GalsaRio.MelbeZa
{
    class CanNameId
    {
        public string CanName { get; set; }
        public Guid CanId { get; set; }
    }

    class CanNameId2
    {
        public string CanName { get; set; }
        public int CanId { get; set; }
    }
}
