/*
 * Maintains guarantee rules per allotment, where each cof_guarantee row ties a Target to one
 * Source under a UnitType and a Priority. Rows that share allotment, unit type and target act as
 * one group. Guarantee and GuaranTree read the rows, either flat or grouped by unit type and
 * target. GuarantInsert, GuarantUpdate and GuarantDelete write them through the guarantee
 * repository: insert rejects a priority or target already used within the allotment and unit type,
 * and update shifts neighbouring priorities. Accounting and UnitType supply choice lists, and no
 * state is kept beyond the three injected repositories.
 */
using Performance.DtoModels;
using Performance.EntityModels;
using Performance.Infrastructure;
using Performance.Repository;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Performance.Services
{
    public class GuaranteeService : IAutoInjection
    {
        /// <summary>
        /// Read only by Accounting, to find the allotment's hospital and that hospital's other
        /// allotments.
        /// </summary>
        private readonly PerforPerallotRepository perforPerAllotRepository;
        /// <summary>
        /// Read only by Accounting, as the source of accounting unit names.
        /// </summary>
        private readonly PerforImdataRepository perforImdataRepository;
        /// <summary>
        /// Holds the cof_guarantee rows that every other method reads or writes.
        /// </summary>
        private readonly PerforCofguaranteeRepository perforCofguaranteeRepository;

        public GuaranteeService(PerforPerallotRepository perforPerAllotRepository,
            PerforImdataRepository perforImdataRepository,
            PerforCofguaranteeRepository perforCofguaranteeRepository)
        {
            this.perforPerAllotRepository = perforPerAllotRepository;
            this.perforImdataRepository = perforImdataRepository;
            this.perforCofguaranteeRepository = perforCofguaranteeRepository;
        }

        public List<cof_guarantee> Guarantee(int allotId)
        {
            var guarantee = perforCofguaranteeRepository.GetEntities(t => t.AllotId == allotId);
            // Returns null, not an empty list, when the repository gives null. Rows sort by
            // Priority, then by Target within equal priorities.
            if (guarantee == null) { return null; }
            return guarantee.OrderBy(t => t.Priority).ThenBy(t => t.Target).ToList();
        }

        public List<GuaranteeResponse> GuaranTree(int allotId)
        {
            var guarantee = perforCofguaranteeRepository.GetEntities(t => t.AllotId == allotId);
            if (guarantee != null && guarantee.Any())
            {
                // Rows missing a Target or Source are dropped. Rows sharing unit type and target
                // become one response whose Source lists each row's Source and Id, and whose
                // Priority is the group's smallest. For example, rows (A, S1, 2) and (A, S2, 3)
                // give target A with sources S1 and S2 at priority 2.
                return guarantee.Where(t => !string.IsNullOrEmpty(t.Target) && !string.IsNullOrEmpty(t.Source))
                    .GroupBy(t => new { t.UnitType, t.Target })
                    .Select(g => new GuaranteeResponse
                    {
                        UnitType = g.Key.UnitType,
                        Target = g.Key.Target,
                        Source = g.Select(t => new GuaranItems
                        {
                            GValue = t.Source,
                            GId=t.Id,
                        }).ToList(),
                        AllotId = allotId,
                        Priority = g.Min(m => m.Priority.Value),
                    }).OrderBy(t => t.UnitType).ThenBy(t => t.Priority).ToList();
            }
            else
            {
                // No rows gives an empty list, unlike Guarantee, which may return null.
                return new List<GuaranteeResponse>();
            }
        }

        public List<cof_guarantee> GuarantInsert(GuaranteeRequest request)
        {
            // Both checks look only at rows of the same allotment and unit type, so a priority or
            // target may repeat under another unit type.
            var guarantee = perforCofguaranteeRepository.GetEntities(t => t.AllotId == request.AllotId && t.UnitType == request.UnitType);
            if (guarantee != null)
            {
                // A priority already held by any row in that scope is rejected; the message names
                // the unit type, the target holding it and the priority.
                var same = guarantee.FirstOrDefault(t => t.Priority == request.Priority);
                if (same != null)
                {
                    throw new PerformanceException("[" + ((UnitType)request.UnitType).ToString() + "]" + "已存在优先级" + "\"" + same.Target + "(" + request.Priority + ")" + "\"" + ",请重新选择");
                }
                // A target that already has rows is rejected too. Extra sources for an existing
                // target go through GuarantUpdate, which inserts entries whose GId is 0.
                var sameTarget = guarantee.FirstOrDefault(t => t.Target == request.Target);
                if (sameTarget != null)
                {
                    throw new PerformanceException("[" + ((UnitType)request.UnitType).ToString() + "]" + "已存在优先级" + "\"" + request.Target + "(" + sameTarget.Priority + ")" + "\"" + ",请重新选择");
                }
            }
            var model = new List<cof_guarantee>();
            // One row is built per requested source, each with the same allotment, priority, unit
            // type and target; the added rows are returned.
            model.AddRange(request.Source.Select(t => new cof_guarantee { Source = t.GValue }));
            model.ForEach(t => { t.AllotId = request.AllotId; t.Priority = request.Priority; t.UnitType = request.UnitType; t.Target = request.Target; });
            perforCofguaranteeRepository.AddRange(model.ToArray());
            return model;
        }

        public List<cof_guarantee> GuarantUpdate(GuaranteeRequest request)
        {
            // The group is found from the row named by the first requested source's GId. That
            // row's stored allotment, unit type and target, not the request's, select the rows
            // loaded as guarantee.
            var model = perforCofguaranteeRepository.GetEntity(t => t.Id == request.Source.FirstOrDefault().GId);
            var guarantee = perforCofguaranteeRepository.GetEntities(t => t.AllotId == model.AllotId && t.UnitType == model.UnitType && t.Target == model.Target);
            if (guarantee == null) { throw new PerformanceException("提交数据无效"); }
            // filterList holds the rows already under the requested unit type and target, which
            // are the group's own rows when neither changes.
            var filterList = perforCofguaranteeRepository.GetEntities(t => t.AllotId == model.AllotId && t.UnitType == request.UnitType && t.Target == request.Target);
            // Moving a group to another unit type fails if that unit type already has the
            // requested target.
            if (request.UnitType != model.UnitType)
            {
                if (filterList != null && filterList.Count > 0) {throw new PerformanceException("[" + ((UnitType)request.UnitType).ToString() + "]" + "已存在" + "\"" + request.Target + "\"" + ",请重新选择"); }
            }
            // Shifts happen only when just the priority changes; other rows of the same allotment
            // and unit type then move so the new slot is free.
            if (request.AllotId == model.AllotId && request.Target == model.Target && request.UnitType == model.UnitType && request.Priority != model.Priority)
            {
                var originalPriority = guarantee.FirstOrDefault().Priority.Value;
                // Moving up, e.g. from 5 to 2: rows at 2, 3 and 4 become 3, 4 and 5, freeing 2.
                if (originalPriority > request.Priority)
                {
                    var moveBefore = perforCofguaranteeRepository.GetEntities(t => t.AllotId == request.AllotId && t.UnitType == request.UnitType && t.Priority >= request.Priority && t.Priority < originalPriority);
                    if (moveBefore != null && moveBefore.Any())
                    {
                        moveBefore?.ForEach(t => t.Priority = t.Priority + 1);
                        perforCofguaranteeRepository.UpdateRange(moveBefore.ToArray());
                    }
                }
                else if (originalPriority < request.Priority)
                {
                    // Moving down, e.g. from 2 to 5: rows at 3, 4 and 5 become 2, 3 and 4, freeing
                    // 5.
                    var moveAfter = perforCofguaranteeRepository.GetEntities(t => t.AllotId == request.AllotId && t.UnitType == request.UnitType && t.Priority <= request.Priority && t.Priority > originalPriority);
                    if (moveAfter != null && moveAfter.Any())
                    {
                        moveAfter.ForEach(t => t.Priority = t.Priority - 1);
                        perforCofguaranteeRepository.UpdateRange(moveAfter.ToArray());
                    }
                }
                else if (originalPriority == request.Priority)
                {
                    // Reached when the group's first row already holds the requested priority
                    // though the looked-up row does not; every row of the requested group is
                    // raised by one.
                    if (filterList != null && filterList.Any())
                    {
                        filterList?.ForEach(t => t.Priority = t.Priority + 1);
                        perforCofguaranteeRepository.UpdateRange(filterList.ToArray());
                    }
                }
            }
            else
            {
                // Otherwise rows already under the requested unit type and target take the
                // requested priority, and no other rows shift.
                if (filterList != null && filterList.Any())
                {
                    filterList?.ForEach(t => t.Priority = request.Priority);
                    perforCofguaranteeRepository.UpdateRange(filterList.ToArray());
                }
            }
            // Sources with GId 0 are new and are inserted as rows carrying the requested
            // allotment, priority, unit type and target.
            var tmpNew = request.Source.Where(t => t.GId == 0)
                .Select(t => new cof_guarantee { Source = t.GValue })
                .ToList();
            tmpNew.ForEach(t => { t.AllotId = request.AllotId; t.Priority = request.Priority; t.UnitType = request.UnitType; t.Target = request.Target; });
            perforCofguaranteeRepository.AddRange(tmpNew.ToArray());
            var delItem = new List<int>();
            // GIds in the request mark which existing group rows may survive; unlisted rows are
            // queued for deletion.
            var exist = request.Source.Where(t => t.GId != 0)
                .Select(t => t.GId);
            guarantee.ForEach(t =>
            {
                if (exist.Contains(t.Id))
                {
                    // A listed row is kept, with its Source replaced by the requested value, when
                    // the requested unit type and target have no rows yet or its current Source
                    // appears among those rows; otherwise it is deleted.
                    if (filterList == null || filterList.Select(s => s.Source).Contains(t.Source))
                    {
                        t.Source = request.Source.FirstOrDefault(s => s.GId == t.Id).GValue;
                    }
                    else
                    {
                        delItem.Add(t.Id);
                    }
                }else
                {
                    delItem.Add(t.Id);
                }
                // Every group row, including those queued for deletion, takes the requested
                // priority, unit type and target.
                t.Priority = request.Priority;
                t.UnitType = request.UnitType;
                t.Target = request.Target;
            });
            // All group rows are saved first, and a failed save throws before anything is removed.
            var result = perforCofguaranteeRepository.UpdateRange(guarantee.ToArray());
            if (!result) { throw new PerformanceException("保存失败"); }
            if (delItem != null && delItem.Count() > 0)
            {
                perforCofguaranteeRepository.RemoveRange(guarantee.Where(t => delItem.Contains(t.Id)).ToArray());
            }
            // The result is the surviving rows plus the newly inserted ones.
            guarantee.AddRange(tmpNew);
            var twoInOne = guarantee.Where(t => !delItem.Contains(t.Id));
            if (twoInOne != null)
            {
                return twoInOne.ToList();
            }
            else
            {
                return null;
            }
        }

        public bool GuarantDelete(GuaranteeRequest request)
        {
            // Matches on allotment, unit type, target and priority together, so all sources of a
            // group go at once. A null query result returns false; otherwise RemoveRange's result
            // is returned, and other rows keep their priorities.
            var model = perforCofguaranteeRepository.GetEntities(t => t.AllotId == request.AllotId && t.UnitType == request.UnitType && t.Target == request.Target && t.Priority == request.Priority);
            if (model == null)
            {
                return false;
            }
            else
            {
                return perforCofguaranteeRepository.RemoveRange(model.ToArray());
            }
        }

        public List<TitleValue> Accounting(int allotId)
        {
            var response = new List<TitleValue>();
            var allot = perforPerAllotRepository.GetEntity(t => t.ID == allotId);
            // An unknown allotment id gives an empty list.
            if (allot == null) { return response; }
            // Units are gathered across every allotment of the same hospital, not only the given
            // one.
            var allotIds = perforPerAllotRepository.GetEntities(t => t.HospitalId == allot.HospitalId).Select(t => t.ID);
            var imds = perforImdataRepository.GetEntities(t => allotIds.Contains(t.AllotID.Value));
            var accounting = imds?.Select(t => t.AccountingUnit);
            if (accounting != null && accounting.Any())
            {
                // Names are de-duplicated, blanks dropped and the rest sorted, so B, A, B and an
                // empty name give A, B.
                accounting = accounting.Distinct().Where(t => !string.IsNullOrEmpty(t)).OrderBy(t => t).ToList();
                response.AddRange(accounting.Select(t =>
                {
                    var model = new TitleValue();
                    model.Title = t;
                    // Title and Value both carry the unit name.
                    model.Value = t;
                    return model;
                }));
            }
            return response;
        }

        public List<EnumItem> UnitType()
        {
            // Lists the DtoModels UnitType enum, the same enum that GuarantInsert and
            // GuarantUpdate cast request.UnitType to in their error messages.
            return EnumHelper.GetItems<DtoModels.UnitType>();
        }
    }
}
