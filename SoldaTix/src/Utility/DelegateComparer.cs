using System;
using System.Collections.Generic;

namespace SoldaTix.Utility {
	/// <summary>
	/// This adapts delegates to IEqualityComparer for LINQ Distinct and similar uses.
	/// </summary>
	public class DelegateComparer<T> : IEqualityComparer<T> {
        private readonly Func<T, T, bool> _equals;
        private readonly Func<T, int> _getHashCode;

        public DelegateComparer(Func<T, T, bool> equals) {
            _equals = equals;
        }

        public DelegateComparer(Func<T, T, bool> equals, Func<T,int> getHashCode) {
            _equals = equals;
            _getHashCode = getHashCode;
        }

        public bool Equals(T a, T b) {
            return _equals(a, b);
        }

        /// <summary>
        /// Without a hash delegate every item shares one hash code, so the equality delegate decides.
        /// </summary>
        public int GetHashCode(T a) {
            if (_getHashCode == null) {
                return 0;
            }
            return _getHashCode(a);
        }
    }
}
