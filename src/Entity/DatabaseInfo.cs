/*
 * Holds an id and two strings; its Version is text, not the Version entity, and
 * ERespondentEntities exposes no DbSet for it.
 */
using System;

namespace ERespondent.Entity
{
    public partial class DatabaseInfo
    {
        public int IdDatabaseInfo { get; set; }
        public string Version { get; set; }
        public string Reserved { get; set; }
    }
}
