namespace UnityEngine.Purchasing.Security {
    public class AppleTangle
    {
        /// <summary>
        /// The Base64 text is decoded once, when the type initializes, and the field holds the
        /// decoded bytes rather than the text.
        /// </summary>
        private static byte[] data = System.Convert.FromBase64String("rQLXtuMsdhcAR2jsAGntSeyr1Fr59/676O/69f/66f+77/7p9ui7+tJD7QSoj/467A9StpmYmpuaOBma6fr47/L4/rvo7/rv/vb+9e/otauuqaqvq6itwYyWqK6rqauiqaqvq97lhNfwyw3aEl/v+ZCLGNocqBEa8v3y+Prv8vT1u9ru7/P06fLv4qq0qxpYnZOwnZqenpyZmasaLYEaKJPFqxmaip2Yzoa7nxmak6sZmp+rhB4YHoACptysaTIA2xW3TyoLiUMzR+W5rlG+TkKUTfBPOb+4imw6N8n+9/L69fj+u/T1u+/z8ui7+P7plAamaLDSs4FTZVUuIpVCxYdNUKa7+vX/u/j+6e/y/fL4+u/y9PW76/+uuI7QjsKGKA9sbQcFVMshWsPLvau/nZjOn5CIhtrr6/f+u9j+6e+dmM6GlZ+Nn4+wS/LcD+2SZW/wFp+diJnOyKqIq4qdmM6fkYiR2uvr9f+7+PT1//Lv8vT16Lv0/bvu6P7r9/67yfT077vY2quFjJarrauvqasZnyCrGZg4O5iZmpmZmpmrlp2SQq3kWhzOQjwCIqnZYENO6gXlOsns7LX66+v3/rX49Pa0+uvr9/74+px35qIYEMi7SKNfKiQB1JHwZLBnsR3THWyWmpqenpur+aqQq5KdmM6dq5SdmM6GiJqaZJ+eq5iammSrhiVv6AB1Sf+UUOLUr0M5pWLjZPBTk7Cdmp6enJmajYXz7+/r6KG0tOwuoTZvlJWbCZAquo21706nlkD5je/z9Ony7+KqjauPnZjOn5iIltrrEIISRWLQ926cMLmrmXODpWPLkkjCPJ6S54zbzYqF70gsELig3DhO9I2rj52Yzp+YiJba6+v3/rvJ9PTv5NozA2JKUf0Hv/CKSzggf4CxWIRb+KjsbKGct81wQZS6lUEh6ILULrvY2qsZmrmrlp2SsR3THWyWmpqaFOga+12AwJK0CSlj39Nr+6MFjm4qq8N3wZ+pF/MoFIZF/uhk/MX+J5adkrEd0x1slpqanp6bmBmampvHu/T9u+/z/rvv8/71u/rr6/fy+Prhqxma7auVnZjOhpSammSfn5iZmr95cEos60SU3nq8UWr243Z8LoyMDgXhlz/cEMBPjayoUF+U1lWP8kqrip2Yzp+RiJHa6+v3/rvS9fi1qlKC6W7GlU7kxABpvpghzhTWxpZq/BSTL7tsUDe3u/TrLaSaqxcs2FTv8v3y+Prv/rv54rv69eK76/rp7xuPsEvy3A/tkmVv8Ba12z1s3Nbk4rv66Oju9v7ou/r4+P7r7/r1+P6ECkCF3MtwnnbF4h+2cK05zNfOd56bmBmalJurGZqRmRmampt/CjKSqK3Bq/mqkKuSnZjOn52Imc7IqogZmpudkrEd0x1s+P+emqsaaauxnbe7+P7p7/L98vj67/676/T38vjiLIAmCNm/ibFclIYt1gfF+FPQG4wwOOoJ3MjOWjS02ihjYHjrVn0417XbPWzc1uSTxauEnZjOhrifg6uN6/f+u9j+6e/y/fL4+u/y9PW72u6mvfy7EajxbJYZVEVwOLRiyPHA//f+u9L1+LWqvau/nZjOn5CIhtrryzERTkF/Z0uSnKwr7u66");
        /// <summary>
        /// This array is passed unchanged alongside data and key, and its contents are used only by
        /// the called routine.
        /// </summary>
        private static int[] order = new int[] { 48,42,27,46,7,25,11,37,33,49,54,38,22,45,20,54,30,27,43,38,48,58,36,51,42,29,50,35,51,29,30,52,36,35,57,45,55,50,47,41,51,53,43,49,47,58,53,55,51,54,51,58,57,55,59,59,57,58,58,59,60 };
        private static int key = 155;

        public static readonly bool IsPopulated = true;

        /// <summary>
        /// Each call makes a fresh call with the same static inputs, and nothing here caches the
        /// result.
        /// </summary>
        public static byte[] Data() {
        	if (IsPopulated == false)
        		return null;
            return Obfuscator.DeObfuscate(data, order, key);
        }
    }
}
