/*
 * Exposes every entity class of the model to Entity Framework Core through one DbSet property
 * each, so all reads and writes for these tables go through a single context. The database
 * provider and connection come from the options passed to the constructor; nothing here selects
 * them. Each table name and primary key come from the [Table] and [Key] attributes on the entity
 * classes. Those classes declare no navigation properties, so id columns such as AllotID or
 * SecondId are plain values that queries must join by hand.
 */
using Microsoft.EntityFrameworkCore;

namespace Performance.EntityModels
{
    /// <summary>
    /// A DbContext tracks the entities it loads or adds until SaveChanges writes them, so one
    /// instance holds per-operation state and must not be used by concurrent operations at the same
    /// time.
    /// </summary>
    public class PerformanceDbContext : DbContext
    {
        /// <summary>
        /// The generic options type binds the settings to this class, so options built for a
        /// different context type do not fit; passing them to base lets EF Core configure the
        /// provider before the first query runs.
        /// </summary>
        public PerformanceDbContext(DbContextOptions<PerformanceDbContext> options) : base(options)
        {
        }

        /// <summary>
        /// EF Core builds its model from these properties, so an entity class becomes a mapped
        /// table by being listed here. The properties are virtual so a derived context or a test
        /// double can substitute a set. Property names equal class names, so the set for ag_data is
        /// reached as context.ag_data.
        /// </summary>
        public virtual DbSet<ag_againsituation> ag_againsituation { get; set; }
        /// <summary>
        /// Id spelling varies between classes, for example AllotID in ag_againsituation against
        /// AllotId in ag_compute; C# names are case-sensitive, so each query must use the spelling
        /// of the class it targets.
        /// </summary>
        public virtual DbSet<ag_compute> ag_compute { get; set; }
        public virtual DbSet<ag_data> ag_data { get; set; }
        public virtual DbSet<ag_employee> ag_employee { get; set; }
        public virtual DbSet<ag_fixatitem> ag_fixatitem { get; set; }
        public virtual DbSet<ag_header> ag_header { get; set; }
        public virtual DbSet<ag_itemvalue> ag_itemvalue { get; set; }
        public virtual DbSet<ag_othersource> ag_othersource { get; set; }
        public virtual DbSet<ag_secondallot> ag_secondallot { get; set; }
        public virtual DbSet<ag_temp> ag_temp { get; set; }
        public virtual DbSet<ag_tempitem> ag_tempitem { get; set; }
        public virtual DbSet<ag_usetemp> ag_usetemp { get; set; }
        public virtual DbSet<ag_workload> ag_workload { get; set; }
        public virtual DbSet<as_assess> as_assess { get; set; }
        public virtual DbSet<as_columns> as_columns { get; set; }
        public virtual DbSet<as_data> as_data { get; set; }
        public virtual DbSet<as_tempassess> as_tempassess { get; set; }
        public virtual DbSet<as_tempcolumns> as_tempcolumns { get; set; }
        public virtual DbSet<cof_again> cof_again { get; set; }
        public virtual DbSet<cof_check> cof_check { get; set; }
        public virtual DbSet<cof_director> cof_director { get; set; }
        public virtual DbSet<cof_drugprop> cof_drugprop { get; set; }
        public virtual DbSet<cof_drugtype> cof_drugtype { get; set; }
        public virtual DbSet<cof_guarantee> cof_guarantee { get; set; }
        public virtual DbSet<cof_income> cof_income { get; set; }
        public virtual DbSet<cof_singlefactor> cof_singlefactor { get; set; }
        public virtual DbSet<cof_workitem> cof_workitem { get; set; }
        public virtual DbSet<cof_workyear> cof_workyear { get; set; }
        public virtual DbSet<hos_personfee> hos_personfee { get; set; }
        public virtual DbSet<im_accountbasic> im_accountbasic { get; set; }
        public virtual DbSet<im_data> im_data { get; set; }
        public virtual DbSet<im_employee> im_employee { get; set; }
        public virtual DbSet<im_employee_clinic> im_employee_clinic { get; set; }
        public virtual DbSet<im_header> im_header { get; set; }
        public virtual DbSet<im_specialunit> im_specialunit { get; set; }
        public virtual DbSet<log_check> log_check { get; set; }
        public virtual DbSet<log_dbug> log_dbug { get; set; }
        public virtual DbSet<mod_dic> mod_dic { get; set; }
        public virtual DbSet<mod_extract> mod_extract { get; set; }
        public virtual DbSet<mod_item> mod_item { get; set; }
        public virtual DbSet<mod_module> mod_module { get; set; }
        public virtual DbSet<mod_special> mod_special { get; set; }
        public virtual DbSet<per_againallot> per_againallot { get; set; }
        public virtual DbSet<per_allot> per_allot { get; set; }
        public virtual DbSet<per_budget_amount> per_budget_amount { get; set; }
        public virtual DbSet<per_budget_ratio> per_budget_ratio { get; set; }
        public virtual DbSet<per_budget_result> per_budget_result { get; set; }
        public virtual DbSet<per_first> per_first { get; set; }
        public virtual DbSet<per_sheet> per_sheet { get; set; }
        public virtual DbSet<rep_group> rep_group { get; set; }
        public virtual DbSet<rep_group_selection> rep_group_selection { get; set; }
        public virtual DbSet<rep_importconfig> rep_importconfig { get; set; }
        public virtual DbSet<rep_report> rep_report { get; set; }
        public virtual DbSet<rep_selection> rep_selection { get; set; }
        public virtual DbSet<res_account> res_account { get; set; }
        public virtual DbSet<res_accountdoctor> res_accountdoctor { get; set; }
        public virtual DbSet<res_accountnurse> res_accountnurse { get; set; }
        public virtual DbSet<res_baiscnorm> res_baiscnorm { get; set; }
        public virtual DbSet<res_compute> res_compute { get; set; }
        public virtual DbSet<res_specialunit> res_specialunit { get; set; }
        public virtual DbSet<sys_extract> sys_extract { get; set; }
        public virtual DbSet<sys_hospital> sys_hospital { get; set; }
        public virtual DbSet<sys_hospitalconfig> sys_hospitalconfig { get; set; }
        public virtual DbSet<sys_menu> sys_menu { get; set; }
        public virtual DbSet<sys_role> sys_role { get; set; }
        public virtual DbSet<sys_role_menu> sys_role_menu { get; set; }
        public virtual DbSet<sys_sms> sys_sms { get; set; }
        public virtual DbSet<sys_task> sys_task { get; set; }
        public virtual DbSet<sys_user> sys_user { get; set; }
        public virtual DbSet<sys_user_hospital> sys_user_hospital { get; set; }
        public virtual DbSet<sys_user_role> sys_user_role { get; set; }
    }
}
