/*
 * Entity Framework 6 context over the SQLite cache, with one DbSet per mapped table. The path
 * constructor opens its own connection with the shared connection-string settings and disposes it
 * along with the context. The connection constructor borrows an existing connection, as
 * DatabaseDataSource does with its in-memory copy, and leaves it open. OnModelCreating adds column
 * settings that the attributes on the mapped classes do not set.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Common;
using System.Data.Entity;
using System.Data.SQLite;
using ElvaVio.Common;

namespace ElvaVio.Planning.DataAccess
{
    internal class PlanningDbContext : DbContext
    {
        /// <summary>
        /// Passing true lets the context own the connection, so disposing the context also disposes
        /// this new connection.
        /// </summary>
        public PlanningDbContext(string databaseFilePath)
            : base(new SQLiteConnection(ElementDatabaseHelper.GetConnectionString(databaseFilePath)), true)
        {
        }

        /// <summary>
        /// Passing false leaves the connection with the caller, who remains responsible for closing
        /// and disposing it.
        /// </summary>
        public PlanningDbContext(SQLiteConnection connection)
            : base(connection, false)
        {
        }

        public virtual DbSet<Element> Elements { get; set; }

        public virtual DbSet<Entity> Entities { get; set; }

        public virtual DbSet<Stratum> Strata { get; set; }

        public virtual DbSet<InstanceProperty> InstanceProperties { get; set; }

        public virtual DbSet<LevelProperty> LevelProperties { get; set; }

        public virtual DbSet<PeriodProperty> PeriodProperties { get; set; }

        public virtual DbSet<VersionProperty> VersionProperties { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            if (modelBuilder == null)
            {
                throw new ArgumentNullException(nameof(modelBuilder));
            }

            // IsUnicode(false) maps the listed string columns as non-Unicode text. Every other
            // string property keeps the default Unicode mapping.
            modelBuilder.Entity<LevelProperty>().Property(e => e.Currency).IsUnicode(false);

            modelBuilder.Entity<PeriodProperty>().Property(e => e.EncodedTimePeriod).IsUnicode(false);
            modelBuilder.Entity<PeriodProperty>().Property(e => e.LegacySheetTimeId).IsUnicode(false);

            modelBuilder.Entity<VersionProperty>().Property(e => e.StartVersion).IsUnicode(false);
            modelBuilder.Entity<VersionProperty>().Property(e => e.LeftScroll).IsUnicode(false);
            modelBuilder.Entity<VersionProperty>().Property(e => e.StartScroll).IsUnicode(false);
            modelBuilder.Entity<VersionProperty>().Property(e => e.StartPlan).IsUnicode(false);
            modelBuilder.Entity<VersionProperty>().Property(e => e.EndVersion).IsUnicode(false);
            modelBuilder.Entity<VersionProperty>().Property(e => e.EndPlan).IsUnicode(false);
        }
    }
}
