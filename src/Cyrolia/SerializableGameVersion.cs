namespace Cyrolia {
    /// <summary>
    /// Wraps the version integer in a class so it can be stored as a serialized object.
    /// </summary>
    public class SerializableGameVersion {
        public int Value;
    }
}
