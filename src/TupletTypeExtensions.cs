    /// <summary>
    /// Gives each tuplet kind the numerator that TimeModification pairs with the enum's integer
    /// value, which serves as the denominator.
    /// </summary>
    public static class TupletTypeExtensions
    {
        public static int GetNumeratorForTupletType(this TupletType tupletType)
        {
            switch (tupletType)
            {
                case TupletType.Duplet:     return 3;
                case TupletType.Triplet:    return 2;
                case TupletType.Quadruplet: return 6;
                case TupletType.Quintuplet: return 4;
                case TupletType.Sextuplet:  return 4;
                case TupletType.Septuplet:  return 4;
                case TupletType.Octuplet:   return 12;
                case TupletType.Nonuplet:   return 8;
                case TupletType.None:       return 1;
                default:
                    // Unknown and any value outside the enum throw rather than return a numerator.
                    throw new System.Exception("Wrong TupletType " + tupletType);
            }
        }
    }
