/*
 * Builds filter dropdowns and runs SQL-backed reports for a report group. GetReportSelection turns
 * a group's selection rows into option lists, and GetReportInfo lists the group's reports with
 * their titles. GetReportData takes each report's stored SQL text, turns the user's chosen values
 * into a where-clause fragment and placeholder substitutions, runs the text and wraps the rows as
 * chart data. For users whose role matches the configured director or nurse role, option lists
 * lose one entry and queries are limited to the user's own department. Each user-chosen string
 * spliced into the SQL passes through EscapeSqlValue first.
 */
using AutoMapper;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Performance.DtoModels;
using Performance.DtoModels.AppSettings;
using Performance.EntityModels;
using Performance.Infrastructure;
using Performance.Repository;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Performance.Services
{
    public class ReportDataService:IAutoInjection
    {
        private readonly ILogger<ReportDataService> logger;
        private readonly PerforRepreportRepository reportRepository;
        private readonly PerforRepselectionRepository selectionRepository;
        private readonly PerforRepgroupRepository groupRepository;
        private readonly PerforRepgroupselectionRepository groupselectionRepository;
        private readonly PerforUserroleRepository userroleRepository;
        private readonly PerforRoleRepository roleRepository;
        private readonly PerforUserRepository userRepository;
        private readonly Application application;
        public ReportDataService(ILogger<ReportDataService> logger
            , PerforRepreportRepository reportRepository
            , PerforRepselectionRepository selectionRepository
            , PerforRepgroupRepository groupRepository
            , PerforRepgroupselectionRepository groupselectionRepository
            , PerforUserroleRepository userroleRepository
            , PerforRoleRepository roleRepository
            , PerforUserRepository userRepository
            , IOptions<Application> application
            )
        {
            this.logger = logger;
            this.reportRepository = reportRepository;
            this.selectionRepository = selectionRepository;
            this.groupRepository = groupRepository;
            this.groupselectionRepository = groupselectionRepository;
            this.userroleRepository = userroleRepository;
            this.roleRepository = roleRepository;
            this.userRepository = userRepository;
            // The options value is read once here, so the role settings stay fixed for the life of
            // this instance.
            this.application = application.Value;
        }

        /// <summary>
        /// Returns one SelectionOptions per linked selection, ordered by Sort; an empty list comes
        /// back when the repository returns null.
        /// </summary>
        public List<SelectionOptions> GetReportSelection(int groupId,int userId)
        {
            List<SelectionOptions> data = new List<SelectionOptions>();
            var selectionLinks = groupselectionRepository.GetEntities(w => w.GroupId == groupId);
            var selectionIds = selectionLinks.Select(w => w.SelectionId);
            var selections = selectionRepository.GetEntities(w => selectionIds.Contains(w.ID))?.OrderBy(w => w.Sort);
            if (selections == null)
            {
                return data;
            }
            var medical = IsMedical(userId);
            // Selections with no State, or with State 2 or 3, are left out of the option list;
            // GetReportData keeps a different set (1 and 2) when deciding which selections filter
            // the query.
            var dispaly = new int[] { 2, 3 };
            foreach (var selection in selections.Where(t => t.State.HasValue && !dispaly.Contains(t.State.Value)))
            {
                var selectionOption = new SelectionOptionDefault();
                var selectionOptions = new SelectionOptions(selection);
                selectionOptions.Options = selectionOption.GetOptions(selection);
                if (medical)
                {
                    // Users in the configured director or nurse role cannot pick the option titled
                    // "全院"; GetReportData also confines their queries to their department.
                    selectionOptions.Options.RemoveAll(t => t.Title == "全院");
                }
                data.Add(selectionOptions);
            }
            return data;
        }
        /// <summary>
        /// Pairs each group row with its report's title, which is null when no report has that ID.
        /// The Select is not materialised, so the title lookup runs when the caller enumerates the
        /// result.
        /// </summary>
        public object GetReportInfo(int groupId)
        {
            var groups = groupRepository.GetEntities(w => w.GroupId == groupId);
            var reportIds = groups.Select(w =>w.ReportId);
            var reports = reportRepository.GetEntities(w=>reportIds.Contains(w.ID));
            return groups.Select(w => new {
                GroupId = w.GroupId,
                ReportId = w.ReportId,
                ReportName = reports.FirstOrDefault(r=>r.ID == w.ReportId)?.Title
            });
        }
        /// <summary>
        /// Runs every report in the group, or only reportId when it is positive, and returns one
        /// ReportData per report. Throws PerformanceException when the group has no reports; a
        /// positive reportId outside the group yields an empty list.
        /// </summary>
        public List<ReportData> GetReportData(int hospitalId,int groupId,int reportId,List<SelectionValues> values,int userId)
        {
            var groups = groupRepository.GetEntities(w=>w.GroupId == groupId);
            var reportIds = groups.Select(w => w.ReportId);
            var reports = reportRepository.GetEntities(w => reportIds.Contains(w.ID));
            if (reports == null || !reports.Any())
            {
                throw new PerformanceException("报表信息无效");
            }
            if (reportId > 0)
            {
                reports = reports.Where(w => w.ID == reportId).ToList();
            }
            var formats = GetParameterFormats();
            // A null link result becomes an empty list, so the selection query then matches
            // nothing.
            var selctionIds = groupselectionRepository.GetEntities(w=>w.GroupId == groupId)?.Select(w => w.SelectionId) ?? new List<int?>();
            var dispaly = new int[] { 1, 2 };
            var selections = selectionRepository.GetEntities(w => selctionIds.Contains(w.ID) && w.State.HasValue && dispaly.Contains(w.State.Value)) ?? new List<rep_selection>();
            var medical = IsMedical(userId);
            var department = GetUserDepartment(userId);
            List<ReportData> data = new List<ReportData>();
            foreach (var report in reports)
            {
                // Lowercasing the whole SQL makes the placeholder and table-name checks
                // case-insensitive; user values are inserted afterwards and keep their case.
                string content = report.Content.ToLower();
                string selectionWhereCase = "";
                var noRepeatSelections = selections;
                if (selections != null && selections.Any())
                {
                    // Selections whose placeholder is in the SQL are filled in below instead.
                    noRepeatSelections = GetNoRepeatSelections(content, formats, selections);
                    selectionWhereCase = GetFilterSelection(noRepeatSelections, values);//逻辑处理后的selections
                }
                // The hospital filter is appended even when no selection applies, so the wh
                // fragment always contains " and hospitalid=N".
                selectionWhereCase += $" and hospitalid={hospitalId}";
                // The department restriction is skipped when the SQL reads report_allot_crowd.
                if (medical && content.IndexOf("report_allot_crowd")<0)
                {
                    selectionWhereCase += $" and accountingunit='{EscapeSqlValue(department)}'";
                }
                var pairs = PredefinePlaceholder(values);//注意参数替换时没有添加相应的{{.}} 格式
                // Adding wh before w matters: @w is a prefix of @wh, so @wh has to be substituted
                // first, which relies on the dictionary handing back entries in the order they
                // were added. The w entry is prefixed with "where 1=1 " so the fragment, which
                // starts with " and", forms a valid clause.
                pairs.Add("wh", selectionWhereCase);
                pairs.Add("w", "where 1=1 " + selectionWhereCase);
                pairs.Add("hospitalid", hospitalId);
                pairs = CopyToFormats(pairs, formats);
                // Uses the full selection list: selections whose placeholder appears in the SQL
                // get their quoted values here, and the others find no placeholder to replace.
                content = ReplacePlaceholder(selections, values, content, formats);
                foreach (var p in pairs)
                {
                    var replacement = p.Value.ToString();
                    // The match evaluator returns the text as is, so a $ in a value is not read as
                    // a substitution reference.
                    content = Regex.Replace(content, p.Key, m => replacement, RegexOptions.IgnoreCase);
                }
                // Runs the assembled SQL with no parameters; a null or empty result becomes an
                // empty ChartData list below.
                var chartdata = reportRepository.DapperQuery<ChartData>(content, null);
                var reportData = new ReportData(report);
                reportData.Title = AddSelectionToReportTitle(noRepeatSelections, values, report.Title);
                reportData.ChartData = chartdata != null && chartdata.Any() ? chartdata.ToList() : new List<ChartData>();
                data.Add(reportData);
            }
            return data;
        }

        /// <summary>
        /// Builds the " and ..." fragment from selections whose placeholder is not in the SQL. For
        /// each one with values, its Joint, matched case-insensitively against SQLOperator names,
        /// picks the operator; Equal and the two like forms use only the first value, In and NotIn
        /// use all of them. Example: Joint In, InputName dept, values a and b give " and dept in
        /// ('a','b')". An unknown Joint adds nothing, and null or empty values give "".
        /// </summary>
        private string GetFilterSelection(List<rep_selection> selections, List<SelectionValues> values)
        {
            string whereCase = "";
            if (values == null || !values.Any())
            {
                return whereCase;
            }
            foreach (var selection in selections)
            {
                var value = values.FirstOrDefault(w => w.Title == selection.InputName)?.Values;
                if (value == null || !value.Any())
                {
                    continue;
                }
                if ( selection.Joint.Equals(SQLOperator.Equal.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    whereCase += $" and {selection.InputName}='{EscapeSqlValue(value.First())}'";
                }
                else if ( selection.Joint.Equals(SQLOperator.InLike.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    whereCase += $" and {selection.InputName} like '%{EscapeSqlValue(value.First())}%'";
                }
                else if ( selection.Joint.Equals(SQLOperator.NoLike.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    whereCase += $" and {selection.InputName} not like '%{EscapeSqlValue(value.First())}%'";
                }
                else if ( selection.Joint.Equals(SQLOperator.In.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    whereCase += $" and {selection.InputName} in ({string.Join(",", value.Select(t => $"'{EscapeSqlValue(t)}'"))})";
                }
                else if ( selection.Joint.Equals(SQLOperator.NotIn.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    whereCase += $" and {selection.InputName} not in ({string.Join(",", value.Select(t => $"'{EscapeSqlValue(t)}'"))})";
                }

            }
            return whereCase;
        }

        /// <summary>
        /// 多格式匹配
        /// </summary>
        /// <returns></returns>
        private string[] GetParameterFormats()
        {
            // A placeholder can be written as {{name}} or @name; the doubled braces in the first
            // pattern are literal in string.Format, so it yields {{name}}.
            return new string[] { "{{{0}}}", "@{0}" };
        }

        /// <summary>
        /// Keeps the selections whose name appears in the SQL in neither format; these are applied
        /// through the where fragment, while the rest are handled by direct substitution.
        /// </summary>
        private List<rep_selection> GetNoRepeatSelections(string sql, string[] formats, List<rep_selection> selections)
        {
            Func<string[], string, bool> isIn = (patterns, inpatName) =>
            {
                foreach (var pattern in patterns)
                {
                    if (sql.IndexOf(string.Format(pattern, inpatName), StringComparison.OrdinalIgnoreCase) > 0)
                    {
                        return true;
                    }
                }
                return false;
            };
            var data = new List<rep_selection>();
            foreach (var selection in selections)
            {
                if (!isIn(formats, selection.InputName))
                {
                    data.Add(selection);
                }
            }
            return data;
        }

        /// <summary>
        /// Prefixes the title with the values of selections flagged AddTitle == 1, joined by
        /// commas, with no separator between selections or before the title: values x and y with
        /// title T give "x,yT". The name match here is case-insensitive, unlike the exact match in
        /// GetFilterSelection.
        /// </summary>
        private string AddSelectionToReportTitle(List<rep_selection> selections, List<SelectionValues> values, string title)
        {
            //标题拼接 
            if (!selections.Any(t => t.AddTitle == 1))
            {
                return title;
            }
            string head = "";
            foreach (var item in selections.Where(t => t.AddTitle == 1))
            {
                if (values.Any(w => w.Title.Equals(item.InputName, StringComparison.OrdinalIgnoreCase)))
                {
                    var contain = values.First(w => w.Title.Equals(item.InputName, StringComparison.OrdinalIgnoreCase)).Values ?? new List<string>();
                    head += string.Join(",", contain);
                }
            }
            return head + title;
        }

        /// <summary>
        /// 复制成需要替换名
        /// </summary>
        /// <param name="pairs"></param>
        /// <param name="formats"></param>
        private Dictionary<string,object> CopyToFormats(Dictionary<string, object> pairs, string[] formats)
        {
            var data = new Dictionary<string, object>();
            foreach (var pair in pairs)
            {
                foreach (var format in formats)
                {
                    data.Add(string.Format(format, pair.Key), pair.Value);
                }
            }
            return data;
        }
        /// <summary>
        /// 预定义格式处理
        /// </summary>
        /// <param name="values"></param>
        private Dictionary<string, object> PredefinePlaceholder(List<SelectionValues> values)
        {
            var data = new Dictionary<string, object>();
            var predefines = new string[] { "year", "month" };
            foreach (var key in predefines)
            {
                var value = values.FirstOrDefault(w => w.Title.ToLower() == key)?.Values;
                if (value != null && value.Any())
                {
                    var numbers = Array.ConvertAll(value.ToArray(), input => int.Parse(input));
                    data.Add(key, numbers.Max());
                }
            }
            if (data.Keys.Contains("year"))
            {
                int year = data.GetValue<int>("year",0);
                data.Add("yesteryear", year - 1);
            }
            if (data.Keys.Contains("month"))
            {
                int month = data.GetValue<int>("month", 0);
                data.Add("lastmonth", month == 1 ? 12 : month - 1);
            }
            return data;
        }
        /// <summary>
        /// Replaces each selection's placeholder with its quoted value: 'v' for Equal, '%v%' for
        /// the like forms, and a comma list 'a','b' for In and NotIn, leaving the SQL to supply the
        /// operator. Selections without values or with another Joint leave their placeholder
        /// untouched.
        /// </summary>
        private string ReplacePlaceholder(List<rep_selection> selections, List<SelectionValues> values,string content, string[] formats)
        {
            foreach (var selection in selections)
            {
                var value = values.FirstOrDefault(w => w.Title == selection.InputName)?.Values;
                if (value == null || !value.Any())
                {
                    continue;
                }
                foreach (var format in formats)
                {
                    if (selection.Joint.Equals(SQLOperator.Equal.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        var replacement = "'" + EscapeSqlValue(value.First()) + "'";
                        content = Regex.Replace(content, string.Format(format, selection.InputName), m => replacement, RegexOptions.IgnoreCase);
                    }
                    else if (selection.Joint.Equals(SQLOperator.InLike.ToString(), StringComparison.OrdinalIgnoreCase)
                        || selection.Joint.Equals(SQLOperator.NoLike.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        var replacement = "'%" + EscapeSqlValue(value.First()) + "%'";
                        content = Regex.Replace(content, string.Format(format, selection.InputName), m => replacement, RegexOptions.IgnoreCase);
                    }
                    else if (selection.Joint.Equals(SQLOperator.In.ToString(), StringComparison.OrdinalIgnoreCase)
                        || selection.Joint.Equals(SQLOperator.NotIn.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        var replacement = string.Join(",", value.Select(t => $"'{EscapeSqlValue(t)}'")) ?? "";
                        content = Regex.Replace(content, string.Format(format, selection.InputName), m => replacement, RegexOptions.IgnoreCase);
                    }
                    else
                    {
                        continue;
                    }

                }
            }
            return content;
        }

        /// <summary>
        /// Doubles backslashes and single quotes so the value stays inside a quoted SQL literal;
        /// null passes through as null.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value?.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// True when the user's role Type equals the configured DirectorRole or NurseRole.
        /// </summary>
        private bool IsMedical(int userId)
        {
            var userrole = userroleRepository.GetEntity(t => t.UserID == userId);
            var role = roleRepository.GetEntity(t => t.ID == userrole.RoleID);
            return role.Type == application.DirectorRole || role.Type == application.NurseRole;
        }
        /// <summary>
        /// Supplies the department text used for the accountingunit filter.
        /// </summary>
        private string GetUserDepartment(int userId)
        {
            var user = userRepository.GetEntity(t => t.ID == userId);
            return user.Department;
        }
    }
}
