/*
 * Builds report SQL as text and runs it through DapperQuery, returning rows of period Y, series X
 * and Value. Period turns the Year and Month columns into a period key, and Filter optionally
 * matches that key against a bound @dates list. The public methods therefore differ only in which
 * shared helper they call and which fixed source, category or date set they pass. Performance
 * figures come from res_account and res_baiscnorm joined to per_allot, and fee figures come from
 * hos_personfee. Every division goes through nullif and ifnull, so a zero denominator gives 0
 * instead of null.
 */
using Performance.DtoModels;
using Performance.EntityModels;
using System.Collections.Generic;
using System.Linq;

namespace Performance.Repository
{
    /// <summary>
    /// 报表查询。Y 为期间 "yyyy-MM"，X 为系列名，Value 保留两位小数，占比为百分数。
    /// 绩效数据只取 States 为 6、8 的批次（per_allot）。
    /// hos_personfee 约定：Source 为 "门诊" 或 "住院"；Category 为收费类别，药费记为 "药费"，材料费记为 "材料费"；
    /// PersonTime 为该科室当月该来源的总人次，可在该科室各类别行上重复填写或只填一行（按科室取最大值）。
    /// res_account.UnitType：1 医生组、2 护理组、3 医技组。
    /// </summary>
    public class PerforReportRepository : PerforRepository<per_allot>
    {
        public PerforReportRepository(PerformanceDbContext context) : base(context)
        {
        }

        /// <summary>
        /// 各岗位人均绩效（res_baiscnorm.AvgValue，不含保底）
        /// </summary>
        public List<PerReport> GetAvgPerfor(int hospitalid)
        {
            // Rows are not aggregated, so two finished allots in the same period both appear under
            // the same Y; a null AvgValue reports as 0.
            var sql = $@"select {Period("a")} Y, b.PositionName X, round(ifnull(b.AvgValue,0),2) Value
                from res_baiscnorm b join per_allot a on a.ID = b.AllotID
                where a.HospitalId = @hospitalid and a.States in (6,8) and b.PositionName not like '%保底%'
                order by Y, X";
            return DapperQuery<PerReport>(sql, new { hospitalid }).ToList();
        }

        /// <summary>
        /// 各岗位人均绩效与同批次全部岗位人均（总金额/总人数，不含保底）之比
        /// </summary>
        public List<PerReport> AvgRatio(int hospitalid)
        {
            // The window sums run after WHERE, so the all-position average also excludes 保底 rows.
            // For example, A with avg 6000 (total 60000, 10 people) and B with avg 4000 (40000,
            // 10) give an overall average of 100000/20 = 5000, so A reports 1.2 and B 0.8. This is
            // a plain ratio, not multiplied by 100, and zero total people yields 0.
            var sql = $@"select {Period("a")} Y, b.PositionName X,
                round(ifnull(b.AvgValue / nullif(sum(b.TotelValue) over (partition by b.AllotID) / nullif(sum(b.TotelNumber) over (partition by b.AllotID),0),0),0),2) Value
                from res_baiscnorm b join per_allot a on a.ID = b.AllotID
                where a.HospitalId = @hospitalid and a.States in (6,8) and b.PositionName not like '%保底%'
                order by Y, X";
            return DapperQuery<PerReport>(sql, new { hospitalid }).ToList();
        }

        /// <summary>
        /// 门诊次均费用
        /// </summary>
        public List<PerReport> OutFeeAvg(int hospitalId, List<string> date)
        {
            return FeeAvg(hospitalId, "门诊", date);
        }

        /// <summary>
        /// 住院次均费用
        /// </summary>
        public List<PerReport> InpatFeeAvg(int hospitalId, List<string> date)
        {
            return FeeAvg(hospitalId, "住院", date);
        }

        /// <summary>
        /// 药占比，按来源
        /// </summary>
        public List<PerReport> Medicine(int hospitalId, List<string> date)
        {
            // Unlike the single-source FeeAvg wrappers, this yields a row for every Source, each
            // giving the 药费 share of that source's own fee total.
            return CategoryRatio(hospitalId, "药费", date);
        }

        /// <summary>
        /// 各收费类别收入
        /// </summary>
        public List<PerReport> Income(int hospitalId, List<string> date)
        {
            // Every Category present in the selected periods gets its own row; a null date list
            // would return all months.
            var sql = $@"select {Period(null)} Y, Category X, round(ifnull(sum(Fee),0),2) Value
                from hos_personfee where HospitalId = @hospitalId{Filter(null, date)}
                group by Year, Month, Category order by Y, X";
            return DapperQuery<PerReport>(sql, new { hospitalId, dates = date }).ToList();
        }

        /// <summary>
        /// 门诊、住院收入占比（当月）
        /// </summary>
        public List<PerReport> InHosIncome(int hospitalId, string currentDate)
        {
            // Wrapping the single date in a list restricts Filter to that one period, while the
            // overload below passes null and drops the period condition.
            return Share(hospitalId, "Source", new List<string> { currentDate });
        }

        /// <summary>
        /// 门诊、住院收入占比（全部期间）
        /// </summary>
        public List<PerReport> InHosIncome(ReportRequest request)
        {
            // Only HospitalId is read from the request, here and in the other ReportRequest
            // methods.
            return Share(request.HospitalId, "Source", null);
        }

        /// <summary>
        /// 各收费类别收入占比（当月）
        /// </summary>
        public List<PerReport> IndexStructRatio(int hospitalId, string currentDate)
        {
            return Share(hospitalId, "Category", new List<string> { currentDate });
        }

        /// <summary>
        /// 各收费类别收入占比（全部期间）
        /// </summary>
        public List<PerReport> StructRatio(ReportRequest request)
        {
            return Share(request.HospitalId, "Category", null);
        }

        /// <summary>
        /// 业务总收入
        /// </summary>
        public List<PerReport> GeneralIncome(ReportRequest request)
        {
            // Sums every hos_personfee row of the hospital per month, with no allot-state
            // condition, because fee rows are not joined to per_allot.
            var sql = $@"select {Period(null)} Y, '业务总收入' X, round(ifnull(sum(Fee),0),2) Value
                from hos_personfee where HospitalId = @HospitalId
                group by Year, Month order by Y";
            return DapperQuery<PerReport>(sql, new { request.HospitalId }).ToList();
        }

        public List<PerReport> DrugRatio(ReportRequest request)
        {
            // Null dates means every period; the category text must equal the stored value exactly
            // or the share is 0.
            return CategoryRatio(request.HospitalId, "药费", null);
        }

        public List<PerReport> MaterialRatio(ReportRequest request)
        {
            return CategoryRatio(request.HospitalId, "材料费", null);
        }

        public List<PerReport> IndexDrugRatio(int hospitalId, string currentDate, string yoyDate, string chainDate)
        {
            // The three dates become the @dates list, so up to three rows per Source come back
            // keyed by Y. A date with no fee rows yields no row, so callers must match rows by Y
            // rather than by position.
            return CategoryRatio(hospitalId, "药费", new List<string> { currentDate, yoyDate, chainDate });
        }

        public List<PerReport> IndexMaterialRatio(int hospitalId, string currentDate, string yoyDate, string chainDate)
        {
            return CategoryRatio(hospitalId, "材料费", new List<string> { currentDate, yoyDate, chainDate });
        }

        /// <summary>
        /// 绩效发放金额（res_account.RealGiveFee 合计）
        /// </summary>
        public List<PerReport> PerforPayment(int hospitalId, string currentDate, string yoyDate, string chainDate)
        {
            var dates = new List<string> { currentDate, yoyDate, chainDate };
            // The alias passed to Filter must be a, so the period key reads per_allot's Year and
            // Month, the same columns the grouping uses; duplicate dates collapse into one row.
            var sql = $@"select {Period("a")} Y, '绩效发放金额' X, round(ifnull(sum(r.RealGiveFee),0),2) Value
                from res_account r join per_allot a on a.ID = r.AllotID
                where a.HospitalId = @hospitalId and a.States in (6,8){Filter("a", dates)}
                group by a.Year, a.Month order by Y";
            return DapperQuery<PerReport>(sql, new { hospitalId, dates }).ToList();
        }

        public List<PerReport> IndexPerforRatio(int hospitalId, string currentDate, string yoyDate, string chainDate)
        {
            return PerforIncomeRatio(hospitalId, new List<string> { currentDate, yoyDate, chainDate });
        }

        public List<PerReport> PerforRatio(ReportRequest request)
        {
            return PerforIncomeRatio(request.HospitalId, null);
        }

        /// <summary>
        /// 医生组、护理组、医技组实发绩效合计
        /// </summary>
        public List<PerReport> PerforGroup(ReportRequest request)
        {
            // Grouping on the X alias merges every UnitType other than 1, 2 and 3, including null,
            // into one 其他 row per period.
            var sql = $@"select {Period("a")} Y,
                case r.UnitType when 1 then '医生组' when 2 then '护理组' when 3 then '医技组' else '其他' end X,
                round(ifnull(sum(r.RealGiveFee),0),2) Value
                from res_account r join per_allot a on a.ID = r.AllotID
                where a.HospitalId = @HospitalId and a.States in (6,8)
                group by a.Year, a.Month, X order by Y, X";
            return DapperQuery<PerReport>(sql, new { request.HospitalId }).ToList();
        }

        /// <summary>
        /// 非护理核算单元人均绩效（UnitType 不为 2）
        /// </summary>
        public List<PerReport> DoctorAvg(ReportRequest request)
        {
            // ifnull maps a null UnitType to 0 so such units count as non-nursing; a bare
            // r.UnitType <> 2 would be unknown for null and drop them, so each row lands in
            // exactly one of DoctorAvg or NurseAvg.
            return UnitAvg(request.HospitalId, "ifnull(r.UnitType,0) <> 2");
        }

        /// <summary>
        /// 护理核算单元人均绩效（UnitType 为 2）
        /// </summary>
        public List<PerReport> NurseAvg(ReportRequest request)
        {
            return UnitAvg(request.HospitalId, "r.UnitType = 2");
        }

        private static string Period(string alias)
        {
            // A null alias leaves the columns unqualified, which only works when a single table in
            // the query has Year and Month.
            var p = alias == null ? "" : alias + ".";
            // Month 3 becomes '03', so the key reads Year-03, and Year itself is not padded; date
            // strings passed to Filter must use this exact form or they never match.
            return $"concat({p}Year,'-',lpad({p}Month,2,'0'))";
        }

        /// <summary>
        /// dates 为 null 时不限期间
        /// </summary>
        private static string Filter(string alias, List<string> dates)
        {
            // A null list drops the condition entirely, while any non-null list adds it. Every
            // query that uses Filter must bind a value named dates.
            return dates == null ? "" : $" and {Period(alias)} in @dates";
        }

        private List<PerReport> FeeAvg(int hospitalId, string source, List<string> dates)
        {
            // The inner query first collapses each department to one row per period: it sums Fee
            // but takes max(PersonTime), so a count repeated on several category rows is counted
            // once. For example, department A with fees 300 and 200, both showing 50, and
            // department B with fee 400 and 30 give (500+400)/(50+30) = 11.25.
            var sql = $@"select Y, Source X, round(ifnull(sum(Fee) / nullif(sum(PersonTime),0),0),2) Value
                from (select {Period(null)} Y, Source, sum(Fee) Fee, max(PersonTime) PersonTime
                    from hos_personfee where HospitalId = @hospitalId and Source = @source{Filter(null, dates)}
                    group by Year, Month, Source, DeptName) t
                group by Y, Source order by Y";
            return DapperQuery<PerReport>(sql, new { hospitalId, source, dates }).ToList();
        }

        private List<PerReport> CategoryRatio(int hospitalId, string category, List<string> dates)
        {
            // Divides the chosen category's fee by all fee of the same Source and month, then
            // multiplies by 100; for example, 350 of 1000 gives 35.00, and a zero total gives 0.
            var sql = $@"select {Period(null)} Y, Source X,
                round(ifnull(sum(case when Category = @category then Fee else 0 end) / nullif(sum(Fee),0),0) * 100,2) Value
                from hos_personfee where HospitalId = @hospitalId{Filter(null, dates)}
                group by Year, Month, Source order by Y, X";
            return DapperQuery<PerReport>(sql, new { hospitalId, category, dates }).ToList();
        }

        /// <summary>
        /// column 为 Source 或 Category：各项收入占当月总收入的百分比
        /// </summary>
        private List<PerReport> Share(int hospitalId, string column, List<string> dates)
        {
            // column is pasted into the SQL text and must be a hos_personfee column name; callers
            // pass only Source or Category. sum(sum(Fee)) over the month adds up the grouped
            // totals, so 门诊 600 and 住院 400 give 60.00 and 40.00.
            var sql = $@"select {Period(null)} Y, {column} X,
                round(ifnull(sum(Fee) / nullif(sum(sum(Fee)) over (partition by Year, Month),0),0) * 100,2) Value
                from hos_personfee where HospitalId = @hospitalId{Filter(null, dates)}
                group by Year, Month, {column} order by Y, X";
            return DapperQuery<PerReport>(sql, new { hospitalId, dates }).ToList();
        }

        private List<PerReport> PerforIncomeRatio(int hospitalId, List<string> dates)
        {
            // Income subquery i is not date-filtered, but the inner join keeps only periods
            // present in p, and a period with no fee rows drops out. For example, 150000 paid
            // against 1000000 of income gives 15.00.
            var sql = $@"select {Period("p")} Y, '绩效发放金额占全院收入占比' X, round(ifnull(p.Fee / nullif(i.Fee,0),0) * 100,2) Value
                from (select a.Year, a.Month, sum(r.RealGiveFee) Fee from res_account r join per_allot a on a.ID = r.AllotID
                    where a.HospitalId = @hospitalId and a.States in (6,8){Filter("a", dates)} group by a.Year, a.Month) p
                join (select Year, Month, sum(Fee) Fee from hos_personfee where HospitalId = @hospitalId group by Year, Month) i
                    on i.Year = p.Year and i.Month = p.Month
                order by Y";
            return DapperQuery<PerReport>(sql, new { hospitalId, dates }).ToList();
        }

        private List<PerReport> UnitAvg(int hospitalId, string unitType)
        {
            // unitType is spliced into WHERE as raw SQL and must be a complete condition over
            // alias r. Rows are one per res_account row, ordered by period and then by highest
            // average first.
            var sql = $@"select {Period("a")} Y, r.AccountingUnit X, round(ifnull(r.Avg,0),2) Value
                from res_account r join per_allot a on a.ID = r.AllotID
                where a.HospitalId = @hospitalId and a.States in (6,8) and {unitType}
                order by Y, Value desc";
            return DapperQuery<PerReport>(sql, new { hospitalId }).ToList();
        }
    }
}
