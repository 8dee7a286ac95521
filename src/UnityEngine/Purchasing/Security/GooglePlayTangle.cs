namespace UnityEngine.Purchasing.Security {
    public class GooglePlayTangle
    {
        private static byte[] data = System.Convert.FromBase64String("Qh0GouyWTi5gbzR/Bns2QEGHCLyUJEQZSlvbePtKw4WjCK8H4r61njYluLv524RMn9rj9cV5OkbbwJOOuE1ublG+o5WwegEI4QBwgAOHyyhPzMLN/U/Mx89PzMzNbX9R2iKZ2KW0X0gJ+qTL9HT65G8zjN8suNzbtp6xB5KSyt0Bmj59PIYSXlrNNsBs9tQ7TNGaqStVd6zsuOJJWQAiGb1a7YeiuPwp3C4PKxSWzR7SgY3L/U/M7/3Ay8TnS4VLOsDMzMzIzc5o7GKw3X0vc0b9Ks1uM0sYD3fRed/PAvE9bE7g8Ve9hLY8GnvILeMB2IlpzFQx3tSqa7gzvWa7XxDx1QAoe4kttaSMxV0SMvSsQ5TReTunfId6irJThg0Izs/OzM3M");
        private static int[] order = new int[] { 12,5,2,11,5,7,11,9,13,12,10,13,12,13,14 };
        private static int key = 205;

        public static readonly bool IsPopulated = true;

        public static byte[] Data() {
        	// Callers should check for null, because this branch returns no bytes when the flag is
        	// unset.
        	if (IsPopulated == false)
        		return null;
            return Obfuscator.DeObfuscate(data, order, key);
        }
    }
}
