/*
 * Declares one thin repository per entity type; each only passes the PerformanceDbContext up to
 * PerforRepository<TEntity>, so the shared BaseRepository members such as CompileQuery run against
 * that entity's set. None adds members of its own, so the classes differ only by TEntity. Names
 * are Perfor, then the entity name with underscores removed and its first letter capitalised, then
 * Repository; for example, im_employee_clinic gives PerforImemployeeclinicRepository. The sys_
 * entities drop that prefix, as sys_user_hospital gives PerforUserhospitalRepository. A new entity
 * type must be a class with a public parameterless constructor to meet the base constraint.
 */
using Performance.EntityModels;

namespace Performance.Repository
{
    public class PerforAgagainsituationRepository : PerforRepository<ag_againsituation>
    {
        /// <summary>
        /// Every constructor here only forwards the context. Repositories given the same context
        /// instance share its change tracker, so a tracked entity loaded through one is the same
        /// instance another sees.
        /// </summary>
        public PerforAgagainsituationRepository(PerformanceDbContext context) : base(context)
        {
        }
    }

    public class PerforAgcomputeRepository : PerforRepository<ag_compute>
    {
        public PerforAgcomputeRepository(PerformanceDbContext context) : base(context)
        {
        }
    }

    public class PerforAgdataRepository : PerforRepository<ag_data>
    {
        public PerforAgdataRepository(PerformanceDbContext context) : base(context)
        {
        }
    }

    public class PerforAgemployeeRepository : PerforRepository<ag_employee>
    {
        public PerforAgemployeeRepository(PerformanceDbContext context) : base(context)
        {
        }
    }

    public class PerforAgfixatitemRepository : PerforRepository<ag_fixatitem>
    {
        public PerforAgfixatitemRepository(PerformanceDbContext context) : base(context)
        {
        }
    }

    public class PerforAgheaderRepository : PerforRepository<ag_header>
    {
        public PerforAgheaderRepository(PerformanceDbContext context) : base(context)
        {
        }
    }

    public class PerforAgothersourceRepository : PerforRepository<ag_othersource>
    {
        public PerforAgothersourceRepository(PerformanceDbContext context) : base(context)
        {
        }
    }

    public class PerforAgsecondallotRepository : PerforRepository<ag_secondallot>
    {
        public PerforAgsecondallotRepository(PerformanceDbContext context) : base(context)
        {
        }
    }

    public class PerforAgtempRepository : PerforRepository<ag_temp>
    {
        public PerforAgtempRepository(PerformanceDbContext context) : base(context)
        {
        }
    }

    public class PerforAgtempitemRepository : PerforRepository<ag_tempitem>
    {
        public PerforAgtempitemRepository(PerformanceDbContext context) : base(context)
        {
        }
    }

    public class PerforAgusetempRepository : PerforRepository<ag_usetemp>
    {
        public PerforAgusetempRepository(PerformanceDbContext context) : base(context)
        {
        }
    }

    public class PerforAgworkloadRepository : PerforRepository<ag_workload>
    {
        public PerforAgworkloadRepository(PerformanceDbContext context) : base(context)
        {
        }
    }

    public class PerforAsassessRepository : PerforRepository<as_assess>
    {
        public PerforAsassessRepository(PerformanceDbContext context) : base(context)
        {
        }
    }

    public class PerforAscolumnsRepository : PerforRepository<as_columns>
    {
        public PerforAscolumnsRepository(PerformanceDbContext context) : base(context)
        {
        }
    }

    public class PerforAsdataRepository : PerforRepository<as_data>
    {
        public PerforAsdataRepository(PerformanceDbContext context) : base(context)
        {
        }
    }

    public class PerforAstempassessRepository : PerforRepository<as_tempassess>
    {
        public PerforAstempassessRepository(PerformanceDbContext context) : base(context)
        {
        }
    }

    public class PerforAstempcolumnsRepository : PerforRepository<as_tempcolumns>
    {
        public PerforAstempcolumnsRepository(PerformanceDbContext context) : base(context)
        {
        }
    }

    public class PerforCofagainRepository : PerforRepository<cof_again>
    {
        public PerforCofagainRepository(PerformanceDbContext context) : base(context)
        {
        }
    }

    public class PerforCofcheckRepository : PerforRepository<cof_check>
    {
        public PerforCofcheckRepository(PerformanceDbContext context) : base(context)
        {
        }
    }

    public class PerforCofdrugpropRepository : PerforRepository<cof_drugprop>
    {
        public PerforCofdrugpropRepository(PerformanceDbContext context) : base(context)
        {
        }
    }

    public class PerforCofdrugtypeRepository : PerforRepository<cof_drugtype>
    {
        public PerforCofdrugtypeRepository(PerformanceDbContext context) : base(context)
        {
        }
    }

    public class PerforCofguaranteeRepository : PerforRepository<cof_guarantee>
    {
        public PerforCofguaranteeRepository(PerformanceDbContext context) : base(context)
        {
        }
    }

    public class PerforCofincomeRepository : PerforRepository<cof_income>
    {
        public PerforCofincomeRepository(PerformanceDbContext context) : base(context)
        {
        }
    }

    public class PerforCofworkitemRepository : PerforRepository<cof_workitem>
    {
        public PerforCofworkitemRepository(PerformanceDbContext context) : base(context)
        {
        }
    }

    public class PerforCofworkyearRepository : PerforRepository<cof_workyear>
    {
        public PerforCofworkyearRepository(PerformanceDbContext context) : base(context)
        {
        }
    }

    /// <summary>
    /// hos_personfee rows stored through this repository are what PerforReportRepository aggregates
    /// for fee reports, grouped by Year, Month, Source, Category and DeptName.
    /// </summary>
    public class PerforHospersonfeeRepository : PerforRepository<hos_personfee>
    {
        public PerforHospersonfeeRepository(PerformanceDbContext context) : base(context)
        {
        }
    }

    public class PerforHospitalRepository : PerforRepository<sys_hospital>
    {
        public PerforHospitalRepository(PerformanceDbContext context) : base(context)
        {
        }
    }

    /// <summary>
    /// sys_hospitalconfig holds the DataBaseType value that the DatabaseType enum numbers.
    /// </summary>
    public class PerforHospitalconfigRepository : PerforRepository<sys_hospitalconfig>
    {
        public PerforHospitalconfigRepository(PerformanceDbContext context) : base(context)
        {
        }
    }

    public class PerforImaccountbasicRepository : PerforRepository<im_accountbasic>
    {
        public PerforImaccountbasicRepository(PerformanceDbContext context) : base(context)
        {
        }
    }

    public class PerforImemployeeRepository : PerforRepository<im_employee>
    {
        public PerforImemployeeRepository(PerformanceDbContext context) : base(context)
        {
        }
    }

    public class PerforImemployeeclinicRepository : PerforRepository<im_employee_clinic>
    {
        public PerforImemployeeclinicRepository(PerformanceDbContext context) : base(context)
        {
        }
    }

    public class PerforImheaderRepository : PerforRepository<im_header>
    {
        public PerforImheaderRepository(PerformanceDbContext context) : base(context)
        {
        }
    }

    public class PerforImspecialunitRepository : PerforRepository<im_specialunit>
    {
        public PerforImspecialunitRepository(PerformanceDbContext context) : base(context)
        {
        }
    }

    public class PerforLogcheckRepository : PerforRepository<log_check>
    {
        public PerforLogcheckRepository(PerformanceDbContext context) : base(context)
        {
        }
    }

    public class PerforModdicRepository : PerforRepository<mod_dic>
    {
        public PerforModdicRepository(PerformanceDbContext context) : base(context)
        {
        }
    }

    public class PerforModextractRepository : PerforRepository<mod_extract>
    {
        public PerforModextractRepository(PerformanceDbContext context) : base(context)
        {
        }
    }

    public class PerforModitemRepository : PerforRepository<mod_item>
    {
        public PerforModitemRepository(PerformanceDbContext context) : base(context)
        {
        }
    }

    public class PerforModmoduleRepository : PerforRepository<mod_module>
    {
        public PerforModmoduleRepository(PerformanceDbContext context) : base(context)
        {
        }
    }

    /// <summary>
    /// mod_special is also the element type of SpecialListRequest.Items, so request items are
    /// already this repository's entity type.
    /// </summary>
    public class PerforModspecialRepository : PerforRepository<mod_special>
    {
        public PerforModspecialRepository(PerformanceDbContext context) : base(context)
        {
        }
    }

    public class PerforPeragainallotRepository : PerforRepository<per_againallot>
    {
        public PerforPeragainallotRepository(PerformanceDbContext context) : base(context)
        {
        }
    }

    public class PerforPerbudgetamountRepository : PerforRepository<per_budget_amount>
    {
        public PerforPerbudgetamountRepository(PerformanceDbContext context) : base(context)
        {
        }
    }

    public class PerforPerbudgetratioRepository : PerforRepository<per_budget_ratio>
    {
        public PerforPerbudgetratioRepository(PerformanceDbContext context) : base(context)
        {
        }
    }

    public class PerforPerbudgetresultRepository : PerforRepository<per_budget_result>
    {
        public PerforPerbudgetresultRepository(PerformanceDbContext context) : base(context)
        {
        }
    }

    public class PerforPerfirstRepository : PerforRepository<per_first>
    {
        public PerforPerfirstRepository(PerformanceDbContext context) : base(context)
        {
        }
    }

    public class PerforPersheetRepository : PerforRepository<per_sheet>
    {
        public PerforPersheetRepository(PerformanceDbContext context) : base(context)
        {
        }
    }

    public class PerforRepgroupRepository : PerforRepository<rep_group>
    {
        public PerforRepgroupRepository(PerformanceDbContext context) : base(context)
        {
        }
    }

    public class PerforRepgroupselectionRepository : PerforRepository<rep_group_selection>
    {
        public PerforRepgroupselectionRepository(PerformanceDbContext context) : base(context)
        {
        }
    }

    public class PerforRepimportconfigRepository : PerforRepository<rep_importconfig>
    {
        public PerforRepimportconfigRepository(PerformanceDbContext context) : base(context)
        {
        }
    }

    public class PerforRepreportRepository : PerforRepository<rep_report>
    {
        public PerforRepreportRepository(PerformanceDbContext context) : base(context)
        {
        }
    }

    public class PerforRepselectionRepository : PerforRepository<rep_selection>
    {
        public PerforRepselectionRepository(PerformanceDbContext context) : base(context)
        {
        }
    }

    /// <summary>
    /// res_account rows feed the report queries: RealGiveFee is summed for payment and group
    /// totals, Avg and AccountingUnit back the per-unit averages, and UnitType splits doctor from
    /// nursing units.
    /// </summary>
    public class PerforResaccountRepository : PerforRepository<res_account>
    {
        public PerforResaccountRepository(PerformanceDbContext context) : base(context)
        {
        }
    }

    /// <summary>
    /// res_baiscnorm rows feed the per-position average reports, which read PositionName, AvgValue,
    /// TotelValue and TotelNumber.
    /// </summary>
    public class PerforResbaiscnormRepository : PerforRepository<res_baiscnorm>
    {
        public PerforResbaiscnormRepository(PerformanceDbContext context) : base(context)
        {
        }
    }

    public class PerforRescomputeRepository : PerforRepository<res_compute>
    {
        public PerforRescomputeRepository(PerformanceDbContext context) : base(context)
        {
        }
    }

    public class PerforResspecialunitRepository : PerforRepository<res_specialunit>
    {
        public PerforResspecialunitRepository(PerformanceDbContext context) : base(context)
        {
        }
    }

    public class PerforRoleRepository : PerforRepository<sys_role>
    {
        public PerforRoleRepository(PerformanceDbContext context) : base(context)
        {
        }
    }

    public class PerforUserRepository : PerforRepository<sys_user>
    {
        public PerforUserRepository(PerformanceDbContext context) : base(context)
        {
        }
    }

    public class PerforUserhospitalRepository : PerforRepository<sys_user_hospital>
    {
        public PerforUserhospitalRepository(PerformanceDbContext context) : base(context)
        {
        }
    }

    public class PerforUserroleRepository : PerforRepository<sys_user_role>
    {
        public PerforUserroleRepository(PerformanceDbContext context) : base(context)
        {
        }
    }
}
