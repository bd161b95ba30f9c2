/*
 * Pairs a required CodeRecord with an optional CodeTypeFuel number and a TypeFuel name.
 */
using System;

namespace ERespondent.Entity
{
    public partial class TypeFuelEnergy
    {
        public int CodeRecord { get; set; }
        public Nullable<int> CodeTypeFuel { get; set; }
        public string TypeFuel { get; set; }
    }
}
