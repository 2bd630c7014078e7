/*
 * Reads and maintains the employee rows of a performance allotment, kept as two parallel sets:
 * im_employee, which is mapped from an EmployeeRequest, and im_employee_clinic, which is taken as
 * an entity directly. Lists either use the given allotment or fall back to the latest finished
 * allotment of the user's hospital. Inserts first check that the allotment exists, then find or
 * create the allotment's sheet of the matching type, so every new row gets a SheetID. Updates and
 * deletes load the stored row by ID and throw PerformanceException when it is absent.
 */
using AutoMapper;
using Dapper;
using Performance.DtoModels;
using Performance.EntityModels;
using Performance.Infrastructure;
using Performance.Repository;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Performance.Services
{
  /// <summary>
  /// Two repository fields share the PerforPerallotRepository type: perforPerallotRepository serves
  /// the insert checks, and perallotRepository serves the fallback allotment lookup in the list
  /// methods.
  /// </summary>
  public class EmployeeService : IAutoInjection
  {
    private PerforImemployeeRepository perforImemployeeRepository;
    private PerforPersheetRepository perforPersheetRepository;
    private PerforPerallotRepository perforPerallotRepository;
    private PerforImemployeeclinicRepository perforImemployeeclinicRepository;
    private PerforUserhospitalRepository perforUserhospitalRepository;
    private PerforPerallotRepository perallotRepository;

    public EmployeeService(PerforImemployeeRepository perforImemployeeRepository,
       PerforPersheetRepository perforPersheetRepository,
       PerforPerallotRepository perforPerallotRepository,
       PerforImemployeeclinicRepository perforImemployeeclinicRepository,
   PerforUserhospitalRepository perforUserhospitalRepository,
       PerforPerallotRepository perallotRepository)
    {
      this.perforImemployeeRepository = perforImemployeeRepository;
      this.perforPersheetRepository = perforPersheetRepository;
      this.perforPerallotRepository = perforPerallotRepository;
      this.perforImemployeeclinicRepository = perforImemployeeclinicRepository;
      this.perforUserhospitalRepository = perforUserhospitalRepository;
      this.perallotRepository = perallotRepository;
    }

    /// <summary>
    /// 获取
    /// </summary>
    /// <returns></returns>
    public im_employee GetEmployee(EmployeeRequest request)
    {
      // Looks up the row by primary key only, so any AllotID in the request is ignored here.
      im_employee employee = perforImemployeeRepository.GetEntity(t => t.ID == request.ID);
      if (employee == null)
      {
        throw new PerformanceException("该人员不存在");
      }
      return employee;
    }

    public List<im_employee> GetEmployeeList(int? allotId, int userId)
    {
      // A missing allotId and an allotId of 0 are treated alike, as a request for the hospital's
      // newest usable allotment.
      if (!allotId.HasValue || allotId == 0)
      {
        var userHospital = perforUserhospitalRepository.GetEntity(t => t.UserID == userId);
        if (userHospital == null)
        {
          throw new PerformanceException("用户未绑定医院！");
        }
        // Only allotments in the Archive or GenerateSucceed state qualify, so one still being
        // processed is never chosen by default.
        var pers = perallotRepository.GetEntities(t => t.HospitalId == userHospital.HospitalID && new List<int> { (int)AllotStates.Archive, (int)AllotStates.GenerateSucceed }.Contains(t.States));
        if (pers != null && pers.Any())
        {
          // Year decides first and Month breaks ties: given 2019/12 and 2020/3, the 2020/3
          // allotment is picked. If nothing qualifies, allotId stays null or 0 and the query below
          // runs with that value.
          allotId = pers.OrderByDescending(t => t.Year).ThenByDescending(t => t.Month).First().ID;
        }
      }
      var list = perforImemployeeRepository.GetEntities(t => t.AllotID == allotId);
      if (list == null)
      {
        return null;
      }
      // Rows are returned in RowNumber order.
      return list.OrderBy(t => t.RowNumber).ToList();
    }

 

    /// <summary>
    /// 添加
    /// </summary>
    /// <returns></returns>
    public im_employee Insert(EmployeeRequest request)
    {
      var allot = perforPerallotRepository.GetEntity(t => t.ID == request.AllotID);
      if (allot == null)
      {
        throw new PerformanceException("绩效方案不存在");
      }
      //查询表单
      var sheet = perforPersheetRepository.GetEntity(t => t.AllotID == request.AllotID && t.SheetType == (int)SheetName.RandlEmployee);
      if (sheet == null)
      {
        sheet = new per_sheet
        {
          AllotID = allot.ID,
          SheetName = "行政人员名单",
          SheetType = (int)SheetName.RandlEmployee,
          Source = (int)SheetSourceType.DefaultAdd
        };
        perforPersheetRepository.Add(sheet);
      }
      // AutoMapper copies the matching request fields. WorkTime is converted separately from the
      // request value into a nullable DateTime.
      var entity = Mapper.Map<im_employee>(request);
      entity.WorkTime = request.WorkTime.To<DateTime?>();
      // SheetID is read from the sheet object after it has been added, so a newly created sheet
      // must already have its ID at this point.
      entity.SheetID = sheet.ID;
      perforImemployeeRepository.Add(entity);
      return entity;
    }
    /// <summary>
    /// 修改
    /// </summary>
    /// <returns></returns>
    public im_employee Update(EmployeeRequest request)
    {
      im_employee entity = perforImemployeeRepository.GetEntity(t => t.ID == request.ID);
      if (entity == null)
      {
        throw new PerformanceException("该人员不存在");
      }
      // Only the fields listed here are overwritten. AllotID, SheetID and RowNumber keep their
      // stored values, so an update cannot move a row to another allotment or sheet.
      entity.AccountingUnit = request.AccountingUnit;
      entity.DoctorName = request.DoctorName;
      entity.AccountType = request.AccountType;
      entity.Department = request.Department;
      entity.FitPeople = request.FitPeople;
      entity.JobTitle = request.JobTitle;
      entity.PostCoefficient = request.PostCoefficient;
      entity.WorkTime = request.WorkTime.To<DateTime?>();
      entity.ScoreAverageRate = request.ScoreAverageRate;
      entity.Attendance = request.Attendance;
      entity.PeopleNumber = request.PeopleNumber;
      entity.Workload = request.Workload;
      entity.OtherPerfor = request.OtherPerfor;
      entity.Punishment = request.Punishment;
      entity.Adjust = request.Adjust;
      entity.Grant = request.Grant;
      perforImemployeeRepository.Update(entity);

      return entity;
    }
    /// <summary>
    /// 删除
    /// </summary>
    /// <returns></returns>
    public bool Delete(EmployeeRequest request)
    {
      im_employee entity = perforImemployeeRepository.GetEntity(t => t.ID == request.ID);
      if (entity == null)
      {
        throw new PerformanceException("该人员不存在");
      }
      // Returns whatever the repository reports for the removal. A missing row throws instead of
      // returning false.
      return perforImemployeeRepository.Remove(entity);
    }

    /// <summary>
    /// Mirrors GetEmployeeList, with the same hospital-based allotment fallback and RowNumber
    /// ordering, but reads the clinic table.
    /// </summary>
    public List<im_employee_clinic> GetEmployeeClinicList(int? allotId, int userId)
    {
      if (!allotId.HasValue || allotId == 0)
      {
        var userHospital = perforUserhospitalRepository.GetEntity(t => t.UserID == userId);
        if (userHospital == null)
        {
          throw new PerformanceException("用户未绑定医院！");
        }
        var pers = perallotRepository.GetEntities(t => t.HospitalId == userHospital.HospitalID && new List<int> { (int)AllotStates.Archive, (int)AllotStates.GenerateSucceed }.Contains(t.States));
        if (pers != null && pers.Any())
        {
          allotId = pers.OrderByDescending(t => t.Year).ThenByDescending(t => t.Month).First().ID;
        }
      }
      var list = perforImemployeeclinicRepository.GetEntities(t => t.AllotID == allotId);
      if (list == null)
      {
        return null;
      }
      return list.OrderBy(t => t.RowNumber).ToList();
    }
    public im_employee_clinic InsertClinic(im_employee_clinic request)
    {
      var allot = perforPerallotRepository.GetEntity(t => t.ID == request.AllotID);
      if (allot == null)
      {
        throw new PerformanceException("绩效方案不存在");
      }
      //查询表单
      var sheet = perforPersheetRepository.GetEntity(t => t.AllotID == request.AllotID && t.SheetType == (int)SheetName.CliniccalEmployee);
      if (sheet == null)
      {
        sheet = new per_sheet
        {
          AllotID = allot.ID,
          SheetName = "临床人员名单",
          SheetType = (int)SheetName.CliniccalEmployee,
          Source = (int)SheetSourceType.DefaultAdd
        };
        perforPersheetRepository.Add(sheet);
      }
      // The incoming request object itself is stored, so the caller's instance is given the
      // SheetID and is the same object that is returned.
      request.SheetID = sheet.ID;
      perforImemployeeclinicRepository.Add(request);
      return request;
    }

    /// <summary>
    /// 修改
    /// </summary>
    /// <returns></returns>
    public im_employee_clinic UpdateClinic(im_employee_clinic request)
    {
      im_employee_clinic entity = perforImemployeeclinicRepository.GetEntity(t => t.ID == request.ID);
      if (entity == null)
      {
        throw new PerformanceException("该人员不存在");
      }
      // The field set differs from Update: UnitType, Efficiency, Scale and Management are copied,
      // while WorkTime and FitPeople are not touched.
      entity.AccountingUnit = request.AccountingUnit;
      entity.DoctorName = request.DoctorName;
      entity.UnitType = request.UnitType;
      entity.Department = request.Department;
      entity.JobTitle = request.JobTitle;
      entity.PostCoefficient = request.PostCoefficient;
      entity.ScoreAverageRate = request.ScoreAverageRate;
      entity.Efficiency = request.Efficiency;
      entity.Scale = request.Scale;
      entity.Management = request.Management;
      entity.Attendance = request.Attendance;
      entity.PeopleNumber = request.PeopleNumber;
      entity.Workload = request.Workload;
      entity.OtherPerfor = request.OtherPerfor;
      entity.Punishment = request.Punishment;
      entity.Adjust = request.Adjust;
      entity.Grant = request.Grant;
      perforImemployeeclinicRepository.Update(entity);
      return entity;
    }
    /// <summary>
    /// 删除
    /// </summary>
    /// <returns></returns>
    public bool DeleteClinic(im_employee_clinic request)
    {
      // Only request.ID is used to find the row to delete. The other fields of the passed entity
      // are ignored.
      im_employee_clinic entity = perforImemployeeclinicRepository.GetEntity(t => t.ID == request.ID);
      if (entity == null)
      {
        throw new PerformanceException("该人员不存在");
      }
      return perforImemployeeclinicRepository.Remove(entity);
    }
  }
}
