namespace Cyrolia {

    public static class Version {
        // Example: 30903 (3.09.03) (major, then minor, then revision - major can have as many digits needed, and minor and revision should be padded to 2 digits)
        public const int AsInt = 13001;
        /// <summary>
        /// Formats AsInt with a leading "v"; for example, 13001 gives "v1.30.01".
        /// </summary>
        public static string AsString => $"v{GetVersionAsString(AsInt)}";

        /// <summary>
        /// Minor and revision take two digits each and are zero-padded; for example, 30903 gives
        /// "3.09.03".
        /// </summary>
        public static string GetVersionAsString (int version) {
            return $"{version / 10000}.{(version / 100) % 100:00}.{version % 100:00}";
        }
    }
}
