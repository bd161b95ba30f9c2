/*
 * Pairs an optional CodeOKPO number with NameOrganization text; CodeRecord is its only required
 * field.
 */
using System;

namespace ERespondent.Entity
{
    public partial class OKPO
    {
        public Nullable<long> CodeOKPO { get; set; }
        public string NameOrganization { get; set; }
        public int CodeRecord { get; set; }
    }
}
