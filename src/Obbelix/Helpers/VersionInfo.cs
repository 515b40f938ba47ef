/*
 * Holds a five-part version number (product, hardware, software, revision, modification) and
 * converts it to and from text and an 8-byte binary form. Text comes in two shapes. The full one
 * is fixed-width digits with separators, PPP-HH.SSS-RR.MM. The legacy one is a number after "_V",
 * stored as Software only with Product and Hardware set to 0. Every parse path builds its result
 * through the range-checking constructors, which turn out-of-range fields into null. Equals and
 * GetHashCode compare all five parts, so equal versions share a hash.
 */
using System;

namespace Obbelix.Helpers {
    public sealed class VersionInfo {
        /// <summary>
        /// Every instance starts with each field at its limit's minimum, so any field a public
        /// constructor leaves alone keeps the lower bound.
        /// </summary>
        private VersionInfo() {
            Product = LIMIT_PRODUCT.Min;
            Hardware = LIMIT_HARDWARE.Min;
            Software = LIMIT_SOFTWARE.Min;
            Revision = LIMIT_REVISION.Min;
            Modification = LIMIT_MODIFCATION.Min;
        }

        /// <summary>
        /// Only Software is range-checked. Product and Hardware are forced to 0, below their
        /// minimum of 1, and ToString uses that pair to print the short legacy form.
        /// </summary>
        public VersionInfo(int version) : this() {
            if (!LIMIT_SOFTWARE.IsPassed(version)) {
                throw new ArgumentOutOfRangeException("version");
            }
            Software = version;
            Product = 0;
            Hardware = 0;
        }

        /// <summary>
        /// Each checked argument that its limit's IsPassed rejects throws
        /// ArgumentOutOfRangeException named after that argument, before any property is assigned.
        /// </summary>
        public VersionInfo(int product, int hardware, int software, int revision = 0, int modification = 0) : this() {
            if (!LIMIT_PRODUCT.IsPassed(product)) {
                throw new ArgumentOutOfRangeException("product");
            }

            if (!LIMIT_SOFTWARE.IsPassed(software)) {
                throw new ArgumentOutOfRangeException("software");
            }

            if (!LIMIT_REVISION.IsPassed(revision)) {
                throw new ArgumentOutOfRangeException("revision");
            }

            if (!LIMIT_MODIFCATION.IsPassed(modification)) {
                throw new ArgumentOutOfRangeException("modification");
            }

            Product = product;
            Hardware = hardware;
            Software = software;
            Revision = revision;
            Modification = modification;
        }

        public int Product { get; private set; }
        public int Hardware { get; private set; }
        public int Software { get; private set; }
        public int Revision { get; private set; }
        public int Modification { get; private set; }

        private const string SIGN_LEGACY_VERSION = "_V";
        /// <summary>
        /// In the full text form, '-' follows product and software and '.' follows hardware and
        /// revision, for example 001-02.003-04.05.
        /// </summary>
        private const char SIGN_SEPARATOR_P = '.';
        private const char SIGN_SEPARATOR_V = '-';
        /// <summary>
        /// Eight bytes: three UInt16 fields (6 bytes) plus one byte each for revision and
        /// modification.
        /// </summary>
        public static int BINARY_SIZE = 8;

        public static readonly Limit<int> LIMIT_PRODUCT = new Limit<int>(1, 999);
        public static readonly Limit<int> LIMIT_HARDWARE = new Limit<int>(1, 99);
        public static readonly Limit<int> LIMIT_SOFTWARE = new Limit<int>(1, 999);
        public static readonly Limit<int> LIMIT_REVISION = new Limit<int>(0, 99);
        public static readonly Limit<int> LIMIT_MODIFCATION = new Limit<int>(0, 99);

        /// <summary>
        /// Reads one fixed-width digit field at index, first consuming the separator sign unless it
        /// is the default char. It leaves start at the field's first digit and index just past its
        /// last digit, so the next call begins at the following separator.
        /// </summary>
        private static int? Parse(string data, ref int start, ref int index, int size, char sign) {
            if (sign != default(char)) {
                if (data[index++] != sign) {
                    return null;
                }
            }

            // The field must begin exactly at index. A non-digit there, or no digit at all, yields
            // null.
            if (StringHelper.CharsetWaitFor(data, "0123456789", index) != index) {
                return null;
            }

            start = index;
            index = StringHelper.CharsetWaitWhile(data, "0123456789", start);

            // The arithmetic treats the returned position as the last digit, so exactly size
            // digits must be present. For size 3 on "012" starting at 0, index is 2 and 2 - 0 == 3
            // - 1.
            if (index - start != size - 1) {
                return null;
            }

            return int.Parse(data.Substring(start, (index++) - start + 1));
        }
        /// <summary>
        /// Chains the five field reads in text order. The start argument is reused as scratch by
        /// each read.
        /// </summary>
        private static VersionInfo Parse(string data, int start) {
            var index = start;

            var product = Parse(data, ref start, ref index, 3, default(char));

            if (product == null) {
                return null;
            }

            var hardware = Parse(data, ref start, ref index, 2, SIGN_SEPARATOR_V);

            if (hardware == null) {
                return null;
            }

            var software = Parse(data, ref start, ref index, 3, SIGN_SEPARATOR_P);

            if (software == null) {
                return null;
            }

            var revision = Parse(data, ref start, ref index, 2, SIGN_SEPARATOR_V);

            if (revision == null) {
                return null;
            }

            var modification = Parse(data, ref start, ref index, 2, SIGN_SEPARATOR_P);

            if (modification == null) {
                return null;
            }

            // Well-formed text with out-of-range values, such as product 000 (below 1), yields
            // null instead of an exception.
            try {
                return new VersionInfo(product.Value, hardware.Value, software.Value, revision.Value, modification.Value);
            } catch (ArgumentOutOfRangeException) {
            }
            return null;
        }

        /// <summary>
        /// Null or blank input gives null. Otherwise the input is trimmed, the legacy "_V" form is
        /// tried first, and then each digit run is tried as the start of the full form until one
        /// parses.
        /// </summary>
        public static VersionInfo Parse(string data) {
            if (string.IsNullOrWhiteSpace(data)) {
                return null;
            }

            data = data.Trim();
            var v = data.IndexOf(SIGN_LEGACY_VERSION);
            if (v >= 0) {
                v += SIGN_LEGACY_VERSION.Length;

                if (StringHelper.CharsetWaitFor(data, "0123456789", v) != v) {
                    return null;
                }

                // "App_V12" gives Software 12, and ToString prints "12". A non-digit right after
                // "_V" gives null, while a number above 999 throws from the constructor because
                // nothing here catches it.
                return new VersionInfo(int.Parse(
                    data.Substring(v, StringHelper.CharsetWaitWhile(data, "0123456789", v) - v + 1)));
            }

            v = 0;
            while (v < data.Length) {
                v = StringHelper.CharsetWaitFor(data, "0123456789", v);

                // The full form needs 16 characters: 3+2+3+2+2 digits plus four separators. A
                // shorter remainder cannot match, so scanning stops.
                if (v < 0 || data.Length - v < 16) {
                    break;
                }

                var result = Parse(data, v);

                if (result != null) {
                    return result;
                }

                // Skips past the digit run that failed and resumes the search one character after
                // its last digit.
                v = StringHelper.CharsetWaitWhile(data, "0123456789", v) + 1;
            }

            return null;
        }

        public static VersionInfo Parse(byte[] source, int offset = 0) {
            if (source == null) {
                throw new ArgumentNullException("source");
            }

            if (offset < 0) {
                throw new ArgumentOutOfRangeException("offset");
            }

            // Too few bytes after offset gives null. A null source or negative offset throws
            // instead.
            if (source.Length < (offset + BINARY_SIZE)) {
                return null;
            }

            // BitConverter reads in the machine's byte order.
            var product = BitConverter.ToUInt16(source, offset);
            offset += sizeof(UInt16);

            var hardware = BitConverter.ToUInt16(source, offset);
            offset += sizeof(UInt16);

            var software = BitConverter.ToUInt16(source, offset);
            offset += sizeof(UInt16);

            // Single bytes allow 0..255, so a revision or modification above 99 makes the
            // constructor throw, and the catch below turns that into null.
            var revision = source[offset++];
            var modification = source[offset++];

            try {
                return new VersionInfo(product, hardware, software, revision, modification);
            } catch (ArgumentOutOfRangeException) {
            }
            return null;
        }

        public override string ToString() {
            // Product 1, Hardware 2, Software 3, Revision 4, Modification 5 prints
            // "001-02.003-04.05", which Parse(string) reads back.
            return ((Product == 0) && (Hardware == 0)) ?
                string.Format("{0}", Software) :
                string.Format("{0:D3}{6}{1:D2}{5}{2:D3}{6}{3:D2}{5}{4:D2}",
                    Product,
                    Hardware,
                    Software,
                    Revision,
                    Modification,
                SIGN_SEPARATOR_P, SIGN_SEPARATOR_V);
        }

        public override bool Equals(object obj) {
            var options = obj as VersionInfo;

            return (options != null) &&
                (Product == options.Product) &&
                (Hardware == options.Hardware) &&
                (Software == options.Software) &&
                (Revision == options.Revision) &&
                (Modification == options.Modification);
        }
        public override int GetHashCode() {
            return
                Product.GetHashCode() +
                Hardware.GetHashCode() +
                Software.GetHashCode() +
                Revision.GetHashCode() +
                Modification.GetHashCode();
        }
    }
}
