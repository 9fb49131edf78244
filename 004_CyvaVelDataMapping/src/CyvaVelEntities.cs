/*
 * Entity Framework 6 database-first context. It opens the connection named in config, builds its
 * model from the metadata carried in that connection string, and exposes one DbSet per mapped
 * table; queries and SaveChanges go through these sets. Lazy loads of the entities' virtual
 * navigations run through the context that loaded them, so that context must still be alive and
 * undisposed. A DbContext instance is not thread-safe, so use one per unit of work and dispose it
 * when done.
 */
namespace CyvaVel.Data.Mapping
{
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    
    public partial class CyvaVelEntities : DbContext
    {
        /// <summary>
        /// "name=" makes EF read the CyvaVelEntities connection string from the config file; if
        /// that entry is missing, EF throws instead of creating a database by convention. The
        /// string must carry the model metadata.
        /// </summary>
        public CyvaVelEntities()
            : base("name=CyvaVelEntities")
        {
        }
    
        /// <summary>
        /// Entity Framework calls OnModelCreating only when it builds the model from code classes,
        /// which happens if the connection string carries no model metadata. Throwing
        /// UnintentionalCodeFirstException there stops it from inferring a schema from these
        /// classes and surfaces a misconfigured connection string at once.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            throw new UnintentionalCodeFirstException();
        }
    
        /// <summary>
        /// DbContext assigns a set to every public DbSet property with a setter when the context is
        /// constructed, so these properties need no code of their own and are never null on a live
        /// context. Query through them with LINQ, and call SaveChanges on the context to write
        /// tracked changes.
        /// </summary>
        public DbSet<Attachment> Attachments { get; set; }
        public DbSet<Company> Companies { get; set; }
        public DbSet<CooCategory> CooCategories { get; set; }
        public DbSet<CooItemAuth> CooItemAuths { get; set; }
        public DbSet<CooItemColumnAuth> CooItemColumnAuths { get; set; }
        public DbSet<CooItemJoin> CooItemJoins { get; set; }
        public DbSet<CooItemPattern> CooItemPatterns { get; set; }
        public DbSet<CooMessage> CooMessages { get; set; }
        public DbSet<CooMessageOp> CooMessageOps { get; set; }
        public DbSet<CooTagAuth> CooTagAuths { get; set; }
        public DbSet<CooTagAuthList> CooTagAuthLists { get; set; }
        public DbSet<CooTagNormal> CooTagNormals { get; set; }
        public DbSet<CyvaVelFlow> CyvaVelFlows { get; set; }
        public DbSet<Department> Departments { get; set; }
        /// <summary>
        /// Set names do not follow one rule: CooCacheTime, CooViewItem, CooViewList and
        /// aspnet_Users are singular, while most others are plural.
        /// </summary>
        public DbSet<CooCacheTime> CooCacheTime { get; set; }
        public DbSet<CooViewItem> CooViewItem { get; set; }
        public DbSet<CooViewList> CooViewList { get; set; }
        public DbSet<aspnet_Users> aspnet_Users { get; set; }
        public DbSet<CooPage> CooPages { get; set; }
        public DbSet<CooPageElement> CooPageElements { get; set; }
        public DbSet<CooPageEvent> CooPageEvents { get; set; }
        public DbSet<aspnet_UsersInRoles> aspnet_UsersInRoles { get; set; }
        public DbSet<CooTagAuthUserRole> CooTagAuthUserRoles { get; set; }
        public DbSet<CooPageAuth> CooPageAuths { get; set; }
        public DbSet<CooViewJoin> CooViewJoins { get; set; }
        public DbSet<CooTemplateFile> CooTemplateFiles { get; set; }
        public DbSet<CooItemIndex> CooItemIndexes { get; set; }
        public DbSet<CooCategoryAuth> CooCategoryAuths { get; set; }
        public DbSet<CooApp> CooApps { get; set; }
        public DbSet<CooItem> CooItems { get; set; }
        public DbSet<CooCategoryGroup> CooCategoryGroups { get; set; }
        public DbSet<CooFamily> CooFamilies { get; set; }
        public DbSet<aspnet_Roles> aspnet_Roles { get; set; }
        public DbSet<CooTrigger> CooTriggers { get; set; }
        public DbSet<AttachmentMap> AttachmentMaps { get; set; }
        public DbSet<CooCloudType> CooCloudTypes { get; set; }
        public DbSet<CooLog> CooLogs { get; set; }
        public DbSet<CyvaVelFlowLog> CyvaVelFlowLogs { get; set; }
        /// <summary>
        /// CooStatus is the set of CooStatu entities; the set name adds the final s that the entity
        /// name lacks.
        /// </summary>
        public DbSet<CooStatu> CooStatus { get; set; }
        public DbSet<CooStatusGroup> CooStatusGroups { get; set; }
        public DbSet<CooStatusMap> CooStatusMaps { get; set; }
        public DbSet<CooNavigateTag> CooNavigateTags { get; set; }
        public DbSet<CooMenu> CooMenus { get; set; }
        public DbSet<CooMenuAuth> CooMenuAuths { get; set; }
        public DbSet<CooInterface> CooInterfaces { get; set; }
        public DbSet<CooConfiguration> CooConfigurations { get; set; }
        public DbSet<CooGroupInCategory> CooGroupInCategories { get; set; }
        public DbSet<CooGroupSet> CooGroupSets { get; set; }
        public DbSet<CooUsersAutoGroup> CooUsersAutoGroups { get; set; }
        public DbSet<CooUsersInGroup> CooUsersInGroups { get; set; }
        public DbSet<CooAbsctract> CooAbsctracts { get; set; }
        public DbSet<CooProcedure> CooProcedures { get; set; }
        public DbSet<CooApiAuth> CooApiAuths { get; set; }
        public DbSet<CooTransformColumn> CooTransformColumns { get; set; }
    }
}
