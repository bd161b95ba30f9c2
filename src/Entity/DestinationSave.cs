/*
 * Pairs a required CodeRecord number and an optional CodeDirection with DestinationsSave and Unit
 * text; it has no navigation properties.
 */
using System;

namespace ERespondent.Entity
{
    public partial class DestinationSave
    {
        public int CodeRecord { get; set; }
        public Nullable<int> CodeDirection { get; set; }
        public string DestinationsSave { get; set; }
        public string Unit { get; set; }
    }
}
