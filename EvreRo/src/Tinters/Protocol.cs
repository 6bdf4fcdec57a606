/*
 * Value types describing tinters: Protocol holds an id and a name and counts two objects of
 * exactly that type as equal when both strings match. SupportedTinter pairs a tinter name with a
 * fixed, read-only list of protocols.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace EvreRo.Tinters {
    public class Protocol : IProtocol {
        #region Constructor

        public Protocol(string id, string name) {
            ID = id;
            Name = name;
        }

        #endregion Constructor

        #region Public methods

        public string ID { get; private set; }

        public string Name { get; private set; }

        public bool Equals(Protocol other) {
            if (ReferenceEquals(null, other)) {
                return false;
            }

            if (ReferenceEquals(this, other)) {
                return true;
            }

            // Static object.Equals is null-safe, so two null IDs count as equal.
            return Equals(other.ID, ID) && Equals(other.Name, Name);
        }

        public override bool Equals(object obj) {
            if (obj == null) {
                return false;
            }

            if (ReferenceEquals(this, obj)) {
                return true;
            }

            // An exact type check, so an instance of a derived type never equals a Protocol.
            if (obj.GetType() != typeof(Protocol)) {
                return false;
            }

            return Equals((Protocol)obj);
        }

        public override int GetHashCode() {
            unchecked {
                // The 397 multiplier makes position matter, so swapping ID and Name usually
                // changes the hash; a null part counts as 0.
                return ((ID != null ? ID.GetHashCode() : 0) * 397) ^ (Name != null ? Name.GetHashCode() : 0);
            }
        }

        #endregion Public methods
    }

    public class SupportedTinter {
        #region Constructor

        public SupportedTinter(string name, IEnumerable<IProtocol> protocols) {
            Name = name;
            // Copies the sequence, so later changes to the caller's collection are not seen.
            Protocols = new List<IProtocol>(protocols).AsReadOnly();
        }

        #endregion

        public string Name { get; private set; }

        public ReadOnlyCollection<IProtocol> Protocols { get; private set; }
    }
}
