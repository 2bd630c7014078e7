/*
 * Manages assessment categories for an allot, the tree of assessment items under each category,
 * the departments each category applies to and the per-department row data, and copies a category
 * with its item tree from the template tables. Methods look up rows through the injected
 * repositories, check the IDs they are given where an entity must exist, then add, update or
 * remove entities and wrap the outcome in an ApiResponse with error text for invalid IDs or
 * duplicates; Department returns a plain list instead. Items form a tree through ParentID and are
 * ordered among siblings by Sort. No state is kept between calls beyond the repository references
 * set in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Performance.DtoModels;
using Performance.EntityModels;
using Performance.Repository;

namespace Performance.Services
{
    public class AssessService : IAutoInjection
    {
        /// <summary>
        /// Repositories for categories, department data rows, item columns, their template
        /// counterparts, allots, and the employee rows read by Department; the constructor sets
        /// them and later code only reads them.
        /// </summary>
        private PerforAsassessRepository perforAsassessRepository;
        private PerforAsdataRepository perforAsdataRepository;
        private PerforAscolumnsRepository perforAscolumnsRepository;
        private PerforAstempassessRepository perforAstempassessRepository;
        private PerforAstempcolumnsRepository perforAstempcolumnsRepository;
        private PerforPerallotRepository perforPerallotRepository;
        private PerforImemployeeRepository perforImemployeeRepository;

        public AssessService(PerforAsassessRepository perforAsassessRepository,
            PerforAsdataRepository perforAsdataRepository,
            PerforAscolumnsRepository perforAscolumnsRepository,
            PerforAstempassessRepository perforAstempassessRepository,
            PerforAstempcolumnsRepository perforAstempcolumnsRepository,
            PerforPerallotRepository perforPerallotRepository,
            PerforImemployeeRepository perforImemployeeRepository)
        {
            this.perforAsassessRepository = perforAsassessRepository;
            this.perforAsdataRepository = perforAsdataRepository;
            this.perforAscolumnsRepository = perforAscolumnsRepository;
            this.perforAstempassessRepository = perforAstempassessRepository;
            this.perforAstempcolumnsRepository = perforAstempcolumnsRepository;
            this.perforPerallotRepository = perforPerallotRepository;
            this.perforImemployeeRepository = perforImemployeeRepository;
        }

        /// <summary>
        /// 考核类型列表
        /// </summary>
        public ApiResponse AssessList(int allotID)
        {
            // Every category of the allot is returned as fetched, without ordering.
            var data = perforAsassessRepository.GetEntities(t => t.AllotID == allotID);

            return new ApiResponse(ResponseType.OK, data);
        }

        /// <summary>
        /// 添加考核类型
        /// </summary>
        public ApiResponse AddAssess(int allotID, string assessName)
        {
            // A name already used in the same allot is rejected, so names are unique within an
            // allot but may repeat across allots.
            var assessList = perforAsassessRepository.GetEntities(t => t.AllotID == allotID && t.AssessName == assessName);
            if (assessList != null && assessList.Count > 0)
            {
                return new ApiResponse(ResponseType.Error, "考核类别重复");
            }

            as_assess request = new as_assess()
            {
                AllotID = allotID,
                AssessName = assessName
            };

            if (!perforAsassessRepository.Add(request))
            {
                return new ApiResponse(ResponseType.Error);
            }

            return new ApiResponse(ResponseType.OK, request);
        }

        /// <summary>
        /// 编辑考核类型
        /// </summary>
        public ApiResponse EditAssess(int assessID, string assessName)
        {
            var assess = perforAsassessRepository.GetEntity(t => t.ID == assessID);
            if (assess is null)
            {
                return new ApiResponse(ResponseType.Error, "考核类别ID无效");
            }
            // Category names must stay unique within an allot, as AddAssess requires.
            if (perforAsassessRepository.GetEntity(t => t.AllotID == assess.AllotID && t.AssessName == assessName && t.ID != assessID) != null)
            {
                return new ApiResponse(ResponseType.Error, "考核类别重复");
            }

            assess.AssessName = assessName;

            if (!perforAsassessRepository.Update(assess))
            {
                return new ApiResponse(ResponseType.Error);
            }

            return new ApiResponse(ResponseType.OK, assess);
        }

        /// <summary>
        /// 删除考核类型
        /// </summary>
        public ApiResponse DelAssess(int assessID)
        {
            var assess = perforAsassessRepository.GetEntity(t => t.ID == assessID);
            if (assess is null)
            {
                return new ApiResponse(ResponseType.Error, "考核类别ID无效");
            }

            // The category is removed first, and its item columns are removed only if that
            // succeeded; as_data rows carrying this AssessID are not touched here.
            bool isSuccessed = perforAsassessRepository.Remove(assess);
            var columns = perforAscolumnsRepository.GetEntities(t => t.AssessID == assessID);

            if (isSuccessed && columns != null && columns.Count > 0)
                isSuccessed = perforAscolumnsRepository.RemoveRange(columns.ToArray());

            if (!isSuccessed)
            {
                return new ApiResponse(ResponseType.Error);
            }

            return new ApiResponse(ResponseType.OK);
        }

        /// <summary>
        /// 设置考核使用范围
        /// </summary>
        public ApiResponse SetAssessType(SetAssessRequest request)
        {
            var assess = perforAsassessRepository.GetEntity(t => t.ID == request.AssessID);
            if (assess is null)
            {
                return new ApiResponse(ResponseType.Error, "考核类别ID无效");
            }
            // The request's department list is taken as the full wanted set for this category.
            // Stored departments that are still requested are kept and removed from
            // request.Department, which changes the caller's list. Stored ones not requested are
            // deleted, and whatever remains in the request is inserted. Example: stored A and B
            // with request B and C keeps B, deletes A and adds C.
            var allotList = perforAsdataRepository.GetEntities(t => t.AllotID == request.AllotID);
            if (allotList != null)
            {
                var intersectList = allotList.Where(t => t.AssessID == request.AssessID).Select(t => t.Department).Intersect(request.Department).ToList();
                if (intersectList != null && intersectList.Count() > 0)
                {
                    intersectList.ForEach(t =>
                    {
                        request.Department.Remove(t);
                    });
                }

                // This query filters on AssessID only, so the kept set is compared against this
                // category's rows in every allot.
                var removeList = perforAsdataRepository.GetEntities(t => !intersectList.Contains(t.Department) && t.AssessID == request.AssessID);
                if (removeList != null && removeList.Count() > 0)
                {
                    perforAsdataRepository.RemoveRange(removeList.ToArray());
                }
            }
            // If allotList was null nothing is removed and every requested department is added.
            var addList = request.Department.Select(t => new as_data()
            {
                AllotID = request.AllotID,
                AssessID = request.AssessID,
                Department = t
            }).ToArray();

            // An empty add list counts as success, so a request equal to the stored set returns OK
            // without inserting anything.
            if (!(addList != null && addList.Count() > 0 ? perforAsdataRepository.AddRange(addList) : true))
            {
                return new ApiResponse(ResponseType.Error);
            }

            return new ApiResponse(ResponseType.OK);
        }

        /// <summary>
        /// 考核项目列表
        /// </summary>
        public ApiResponse ColumnList(int assessID)
        {
            // Sorting by ParentID and then Sort puts siblings next to each other, with each group
            // in display order.
            var data = perforAscolumnsRepository.GetEntities(t => t.AssessID == assessID)?.OrderBy(t => t.ParentID).ThenBy(t => t.Sort);

            return new ApiResponse(ResponseType.OK, data);
        }

        /// <summary>
        /// 添加考核项目
        /// </summary>
        public ApiResponse AddColumn(int assessID, int parentID, string columnName, int sort)
        {
            var assess = perforAsassessRepository.GetEntity(t => t.ID == assessID);
            if (assess is null)
            {
                return new ApiResponse(ResponseType.Error, "考核类别ID无效");
            }
            // A parentID of 0 or below marks a top-level item and skips the parent check; a given
            // parent is only checked to exist, not to belong to the same category.
            if (parentID > 0)
            {
                var pcolumns = perforAscolumnsRepository.GetEntity(t => t.ID == parentID);
                if (pcolumns is null)
                {
                    return new ApiResponse(ResponseType.Error, "考核项目父级ID无效");
                }
            }

            // Siblings at or after the insert position are renumbered consecutively from sort + 1.
            // Example: siblings at Sort 2, 3 and 5 with an insert at 3 renumber the rows at 3 and
            // 5 to 4 and 5, and the new item takes 3, so gaps after the insert point close up.
            var columnList = perforAscolumnsRepository.GetEntities(t => t.ParentID == parentID && t.AssessID == assessID && t.Sort >= sort)?.OrderBy(t => t.Sort).ToList();
            if (columnList != null && columnList.Count > 0)
            {
                int newsort = sort;
                columnList.ForEach(t =>
                {
                    t.Sort = (newsort + 1);
                    newsort++;
                });
                // The shifted siblings are saved before the new item is added.
                perforAscolumnsRepository.UpdateRange(columnList.ToArray());
            }

            as_columns request = new as_columns()
            {
                AssessID = assessID,
                ParentID = parentID,
                ColumnName = columnName,
                Sort = sort
            };

            if (!perforAscolumnsRepository.Add(request))
            {
                return new ApiResponse(ResponseType.Error);
            }

            return new ApiResponse(ResponseType.OK, request);
        }

        /// <summary>
        /// 编辑考核项目
        /// </summary>
        public ApiResponse EditColumn(int columnID, string columnName, int sort)
        {
            var column = perforAscolumnsRepository.GetEntity(t => t.ID == columnID);
            if (column is null)
            {
                return new ApiResponse(ResponseType.Error, "考核项目父级ID无效");
            }

            column.ColumnName = columnName;
            // Sort is written as given without renumbering siblings, unlike AddColumn, so two
            // siblings can end up with the same Sort.
            column.Sort = sort;

            if (!perforAscolumnsRepository.Update(column))
            {
                return new ApiResponse(ResponseType.Error);
            }

            return new ApiResponse(ResponseType.OK, column);
        }

        /// <summary>
        /// 删除考核项目
        /// </summary>
        public ApiResponse DelColumn(int columnID)
        {
            var column = perforAscolumnsRepository.GetEntity(t => t.ID == columnID);
            if (column is null)
            {
                return new ApiResponse(ResponseType.Error, "考核项目父级ID无效");
            }

            // Child items go with their parent, down to the last level.
            var removes = new List<as_columns> { column };
            // The loop runs over removes while it grows: each pass appends the children of the
            // current entry, so the list ends holding the whole subtree in breadth-first order.
            // Example: item 7 with children 8 and 9, and 12 under 8, yields 7, 8, 9, 12, all
            // removed in one call.
            for (int i = 0; i < removes.Count; i++)
            {
                var parentId = removes[i].ID;
                removes.AddRange(perforAscolumnsRepository.GetEntities(t => t.ParentID == parentId) ?? new List<as_columns>());
            }
            if (!perforAscolumnsRepository.RemoveRange(removes.ToArray()))
            {
                return new ApiResponse(ResponseType.Error);
            }

            return new ApiResponse(ResponseType.OK);
        }

        /// <summary>
        /// 考核项目数据列表
        /// </summary>
        public ApiResponse DataList(int assessID)
        {
            var assess = perforAsassessRepository.GetEntity(t => t.ID == assessID);
            if (assess is null)
            {
                return new ApiResponse(ResponseType.Error, "考核类别ID无效");
            }
            var list = perforAsdataRepository.GetEntities(t => t.AssessID == assessID);

            // Each row is projected to AssessDataResponse with its raw RowData; when the
            // repository returns null the response is OK with no data.
            if (list != null)
            {
                var assessList = list.Select(t => new AssessDataResponse()
                {
                    ID = t.ID,
                    AssessID = t.AssessID,
                    Department = t.Department,
                    RowData = t.RowData
                });

                return new ApiResponse(ResponseType.OK, assessList);
            }

            return new ApiResponse(ResponseType.OK);
        }

        /// <summary>
        /// 考核项目数据编辑
        /// </summary>
        public ApiResponse EditAssessData(List<AssessRow> request)
        {
            // Entries whose DataID matches no stored row are skipped, and each matching row is
            // updated separately.
            List<int> dataIDList = request.Select(t => t.DataID).ToList();

            var data = perforAsdataRepository.GetEntities(t => dataIDList.Contains(t.ID));

            foreach (var item in request)
            {
                var model = data.FirstOrDefault(t => t.ID == item.DataID);
                if (model != null)
                {
                    model.RowData = item.DataValue;
                    perforAsdataRepository.Update(model);
                }
            }
            return new ApiResponse(ResponseType.OK);
        }

        /// <summary>
        /// 模版考核类型列表
        /// </summary>
        public ApiResponse TempAssessList()
        {
            // Template categories are not tied to an allot, so all of them are returned.
            var data = perforAstempassessRepository.GetEntities();

            return new ApiResponse(ResponseType.OK, data);
        }

        /// <summary>
        /// 模版考核项目列表
        /// </summary>
        public ApiResponse TempColumnList(int assessID)
        {
            var data = perforAstempcolumnsRepository.GetEntities(t => t.AssessID == assessID)?.OrderBy(t => t.ParentID).ThenBy(t => t.Sort);

            return new ApiResponse(ResponseType.OK, data);
        }

        /// <summary>
        /// 使用模版
        /// </summary>
        public ApiResponse UseTemplate(int allotID, int assessID)
        {
            // Here assessID names a template category, not an as_assess row.
            var allot = perforPerallotRepository.GetEntity(t => t.ID == allotID);
            var tempassess = perforAstempassessRepository.GetEntity(t => t.ID == assessID);

            if (tempassess != null && allot != null)
            {
                var assessName = tempassess.AssessName;

                // An existing category with the template's name in this allot blocks reuse,
                // whether it was copied from the template or added by hand.
                var assess = perforAsassessRepository.GetEntity(t => t.AssessName == assessName && t.AllotID == allotID);
                if (assess != null)
                {
                    return new ApiResponse(ResponseType.Error, "该模版已经被使用");
                }

                assess = new as_assess()
                {
                    AllotID = allotID,
                    AssessName = assessName
                };

                var isSuccessed = perforAsassessRepository.Add(assess);

                var templateColumnList = perforAstempcolumnsRepository.GetEntities(t => t.AssessID == assessID);
                // Copied columns keep the template's ParentID for now and record the template row
                // in TempColumnID; they take assess.ID as read after the Add call.
                var columnList = templateColumnList?.Select(t => new as_columns()
                {
                    AssessID = assess.ID,
                    ParentID = t.ParentID,
                    ColumnName = t.ColumnName,
                    TempColumnID = t.ID,
                    Sort = t.Sort
                }).ToList();

                if (isSuccessed && columnList != null && columnList.Count > 0)
                {
                    isSuccessed = perforAscolumnsRepository.AddRange(columnList.ToArray());
                    if (isSuccessed)
                    {
                        // Once the copies are stored, each template parent ID is mapped to the ID
                        // of the copied row whose TempColumnID equals it, and children are
                        // rewritten through that map. Example: template rows 10 (top level) and 11
                        // (under 10), copied as 50 and 51, give the map 10 to 50, and row 51's
                        // ParentID 10 becomes 50.
                        var parentList = columnList.Select(t => t.ParentID).Distinct();
                        var keyvalue = new Dictionary<int?, int>();
                        foreach (var item in columnList.Where(t => parentList.Contains(t.TempColumnID)))
                        {
                            keyvalue.Add(item.TempColumnID, item.ID);
                        }

                        // Top-level rows, with ParentID null or 0, keep their value and are left
                        // out of the second update; a ParentID with no copied counterpart makes
                        // the dictionary lookup throw KeyNotFoundException.
                        columnList = columnList.Where(t => t.ParentID != null && t.ParentID != 0).ToList();

                        columnList?.ForEach(t =>
                        {
                            t.ParentID = keyvalue[t.ParentID];
                        });

                        isSuccessed = perforAscolumnsRepository.UpdateRange(columnList.ToArray());
                    }
                }

                if (!isSuccessed)
                {
                    return new ApiResponse(ResponseType.Error);
                }

                return new ApiResponse(ResponseType.OK);
            }
            else if (allot != null)
            {
                return new ApiResponse(ResponseType.Error, "模版信息不存在");
            }
            else
            {
                return new ApiResponse(ResponseType.Error, "绩效ID无效");
            }
        }

        /// <summary>
        /// 考核科室获取
        /// </summary>
        public List<TitleValue> Department(AssessRequest request)
        {
            var allot = perforPerallotRepository.GetEntity(t => t.ID == request.AllotID);
            if (allot != null)
            {
                // Builds the department picker for one category. Departments assigned to it are
                // marked Choosed, those assigned to other categories of the same allot are marked
                // Other, and the remaining employee departments are marked Noneed. The list is
                // sorted by State and then by Title.
                List<TitleValue> DepartmentList = new List<TitleValue>();
                // Employee departments are collected across every allot of the same hospital, with
                // empty names dropped and duplicates removed.
                var allotidList = perforPerallotRepository.GetEntities(t => t.HospitalId == allot.HospitalId).Select(s => s.ID).ToList();
                var list = perforImemployeeRepository.GetEntities(t => t.Department != "" && allotidList.Contains(t.AllotID.Value))?.Select(t => t.Department).Distinct().ToList();
                // If no employee department is found the result is empty, even when the category
                // has assigned departments.
                if (list != null && list.Count > 0)
                {
                    // Departments assigned to the category are read by AssessID alone, not
                    // narrowed to request.AllotID.
                    var DepartmentAssess = perforAsdataRepository.GetEntities(t => t.AssessID == request.AssessID)?.Select(t => t.Department).ToList();
                    if (DepartmentAssess != null && DepartmentAssess.Count > 0)
                    {
                        DepartmentList = DepartmentAssess.Select(t => new TitleValue()
                        {
                            Title = t,
                            Value = t,
                            State = (int)StateEnum.Choosed
                        }).ToList();
                    }

                    var changemodelList = perforAsassessRepository.GetEntities(t => t.AllotID == request.AllotID)?.Select(t => t.ID).ToList();
                    if (changemodelList.Count > 0 && changemodelList != null)
                    {
                        // The current category's ID is taken out of this list, so Other covers
                        // only the allot's other categories.
                        changemodelList.Remove(request.AssessID);
                        var other = perforAsdataRepository.GetEntities(t => changemodelList.Contains(t.AssessID.Value))?.Select(t => t.Department).ToList();
                        if (other != null && other.Count > 0)
                        {
                            DepartmentList = DepartmentList.Union(other.Select(t => new TitleValue()
                            {
                                Title = t,
                                Value = t,
                                State = (int)StateEnum.Other
                            })).ToList();
                        }
                    }
                    if (DepartmentList != null || DepartmentList.Count > 0)
                        list = list.Except(DepartmentList.Select(t => t.Title)).ToList();
                    DepartmentList = DepartmentList.Union(list.Select(t => new TitleValue()
                    {
                        Title = t,
                        Value = t,
                        State = (int)StateEnum.Noneed
                    })).OrderBy(t => t.State).ThenBy(t => t.Title).ToList();
                }

                return DepartmentList;
            }
            // An unknown allot yields an empty list rather than an error.
            return new List<TitleValue>();

        }
    }
}
