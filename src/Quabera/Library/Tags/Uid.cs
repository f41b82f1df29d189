/*
 * Wraps a hex identifier string, where equality ignores letter case and a null wrapper converts to
 * a null string.
 */
namespace Quabera {

    /// <summary>
    /// Unique identifier of a transponder (UID or EPC), as hex string.
    /// </summary>
    public class Uid {

        private readonly string _hex;

        public Uid(string hex) {
            _hex = hex;
        }

        public override string ToString() {
            return _hex;
        }

        public static implicit operator string(Uid uid) {
            return uid == null ? null : uid._hex;
        }

        public override bool Equals(object obj) {
            Uid other = obj as Uid;
            return other != null && string.Equals(_hex, other._hex, System.StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Upper-casing keeps hashing in step with Equals: "0a" and "0A" compare equal, so both
        /// must hash the same.
        /// </summary>
        public override int GetHashCode() {
            return _hex == null ? 0 : _hex.ToUpperInvariant().GetHashCode();
        }
    }
}
