/*
 * Gives Entity Framework access to the model's tables: each DbSet queries and tracks one entity
 * class, and tracked changes are written back when SaveChanges is called on an instance.
 */
using System;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;

namespace ERespondent.Entity
{
    public partial class ERespondentEntities : DbContext
    {
        /// <summary>
        /// Looks up the connection string named ERespondentEntities in the application's config
        /// file; if it is missing, EF fails when the context is first used.
        /// </summary>
        public ERespondentEntities()
            : base("name=ERespondentEntities")
        {
        }
    
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Throwing here stops EF from building the model from the classes by convention, so
            // the context works only when its connection string supplies the mapping metadata.
            throw new UnintentionalCodeFirstException();
        }
    
        public virtual DbSet<Comment> Comments { get; set; }
        public virtual DbSet<DestinationSave> DestinationSaves { get; set; }
        public virtual DbSet<Log> Logs { get; set; }
        public virtual DbSet<OKPO> OKPOes { get; set; }
        public virtual DbSet<Report> Reports { get; set; }
        public virtual DbSet<Section1_TER> Section1_TER { get; set; }
        public virtual DbSet<Section2_MVT> Section2_MVT { get; set; }
        public virtual DbSet<Section3_Plan> Section3_Plan { get; set; }
        public virtual DbSet<Section3_ReasonFailure> Section3_ReasonFailure { get; set; }
        public virtual DbSet<Section3_Task> Section3_Task { get; set; }
        public virtual DbSet<sysdiagram> sysdiagrams { get; set; }
        public virtual DbSet<Ticket> Tickets { get; set; }
        public virtual DbSet<TypeFuelEnergy> TypeFuelEnergies { get; set; }
        public virtual DbSet<Version> Versions { get; set; }
    }
}
