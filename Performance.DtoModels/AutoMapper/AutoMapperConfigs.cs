/*
 * Registers the AutoMapper conversions between the sys_, per_, im_, res_ and ag_ entity classes
 * and the request, response and sheet-data models, all in one Profile constructor, so they take
 * effect once the profile is added to a mapper configuration. Members with matching names are
 * copied by AutoMapper's convention. ForMember rules cover the rest: renamed keys such as ID and
 * UserID, 1/2 integer flags turned into booleans, and UnitType held as an enum name in the models
 * but as a numeric value in the entities. Each CreateMap is one-way unless ReverseMap is added, so
 * most pairs are declared twice.
 */
using AutoMapper;
using Performance.EntityModels;
using Performance.Infrastructure;
using System;
using System.Linq;

namespace Performance.DtoModels.AutoMapper
{
    public class AutoMapperConfigs : Profile
    {
        public AutoMapperConfigs()
        {
            // Only the key is renamed (UserID to ID). Every other member is copied because the
            // names match, so a renamed member on either side is left unset without any error
            // here.
            CreateMap<UserIdentity, sys_user>()
                .ForMember(dest => dest.ID, opt => { opt.MapFrom(src => src.UserID); });
            CreateMap<sys_user, UserIdentity>()
                .ForMember(dest => dest.UserID, opt => { opt.MapFrom(src => src.ID); });

            CreateMap<UserResponse, sys_user>()
                .ForMember(dest => dest.ID, opt => { opt.MapFrom(src => src.UserID); });
            CreateMap<sys_user, UserResponse>()
                .ForMember(dest => dest.UserID, opt => { opt.MapFrom(src => src.ID); });

            // No ForMember is given, so only members with the same name on UserRequest and
            // sys_user are copied.
            CreateMap<UserRequest, sys_user>();
            CreateMap<sys_user, UserRequest>();

            CreateMap<HospitalResponse, sys_hospital>()
              .ForMember(dest => dest.ID, opt => { opt.MapFrom(src => src.HosID); });
            CreateMap<sys_hospital, HospitalResponse>()
                .ForMember(dest => dest.HosID, opt => { opt.MapFrom(src => src.ID); });
            CreateMap<HospitalRequest, sys_hospital>();
            CreateMap<sys_hospital, HospitalRequest>();

            CreateMap<RoleResponse, sys_role>()
              .ForMember(dest => dest.ID, opt => { opt.MapFrom(src => src.RoleID); });
            CreateMap<sys_role, RoleResponse>()
                .ForMember(dest => dest.RoleID, opt => { opt.MapFrom(src => src.ID); });

            CreateMap<MenuResponse, sys_menu>()
              .ForMember(dest => dest.ID, opt => { opt.MapFrom(src => src.MenuID); });
            CreateMap<sys_menu, MenuResponse>()
                .ForMember(dest => dest.MenuID, opt => { opt.MapFrom(src => src.ID); });

            // per_allot maps to and from both AllotRequest and AllotResponse purely by member
            // name.
            CreateMap<AllotRequest, per_allot>();
            CreateMap<per_allot, AllotRequest>();
            CreateMap<AllotResponse, per_allot>();
            CreateMap<per_allot, AllotResponse>();

            CreateMap<SheetResponse, per_sheet>()
             .ForMember(dest => dest.ID, opt => { opt.MapFrom(src => src.SheetID); });
            CreateMap<per_sheet, SheetResponse>()
                .ForMember(dest => dest.SheetID, opt => { opt.MapFrom(src => src.ID); });

            // A boolean becomes 1 for true and 2 for false. The reverse map further down treats
            // only 1 as true, so a stored 0 also reads back as false.
            CreateMap<PerHeader, im_header>()
            .ForMember(dest => dest.IsMerge, opt => { opt.MapFrom(src => src.IsMerge ? 1 : 2); });
            // UnitType arrives as an enum name and is stored as its value. FirstOrDefault matches
            // the text against each item's Name, for example the item whose Name equals
            // src.UnitType supplies its Value.
            CreateMap<PerData, im_data>()
         .ForMember(dest => dest.IsFactor, opt => { opt.MapFrom(src => src.IsFactor ? 1 : 2); })
          .ForMember(dest => dest.UnitType, opt => { opt.MapFrom(src => EnumHelper.GetItems<UnitType>().FirstOrDefault(t => t.Name == src.UnitType).Value); });

            CreateMap<im_header, PerHeader>()
            .ForMember(dest => dest.IsMerge, opt => { opt.MapFrom(src => src.IsMerge == 1 ? true : false); });
            // This is the inverse lookup: the stored number is matched against each item's Value
            // and that item's Name is returned as the text.
            CreateMap<im_data, PerData>()
            .ForMember(dest => dest.IsFactor, opt => { opt.MapFrom(src => src.IsFactor == 1 ? true : false); })
             .ForMember(dest => dest.UnitType, opt => { opt.MapFrom(src => EnumHelper.GetItems<UnitType>().FirstOrDefault(t => t.Value == src.UnitType).Name); });

            CreateMap<PerDataEmployee, im_employee>();
            // The entity's OtherPerfor is copied into the model's OthePerfor because their names
            // differ. The forward map above has no such rule.
            CreateMap<im_employee, PerDataEmployee>()
                .ForMember(dest => dest.OthePerfor, opt => { opt.MapFrom(src => src.OtherPerfor); });

            // The sheet's generic columns land in the entity's Doctor-prefixed columns; for
            // example ManagerNumber goes to DoctorDirectorNumber and Number goes to DoctorNumber.
            // UnitType uses First rather than FirstOrDefault, so text that matches no item's Name
            // throws InvalidOperationException and the map fails.
            CreateMap<PerDataAccountBaisc, im_accountbasic>()
                .ForMember(dest => dest.UnitType, opt => { opt.MapFrom(src => EnumHelper.GetItems<UnitType>().First(t => t.Name == src.UnitType).Value); })
                .ForMember(dest => dest.DoctorAccountingUnit, opt => { opt.MapFrom(src => src.AccountingUnit); })
                .ForMember(dest => dest.Department, opt => { opt.MapFrom(src => src.Department); })
                .ForMember(dest => dest.DoctorDirectorNumber, opt => { opt.MapFrom(src => src.ManagerNumber); })
                .ForMember(dest => dest.DoctorNumber, opt => { opt.MapFrom(src => src.Number); })
                .ForMember(dest => dest.DoctorBasicFactor, opt => { opt.MapFrom(src => src.BasicFactor); })
                .ForMember(dest => dest.DoctorSlopeFactor, opt => { opt.MapFrom(src => src.SlopeFactor); })
                .ForMember(dest => dest.DoctorOtherPerfor1, opt => { opt.MapFrom(src => src.OtherPerfor1); })
                .ForMember(dest => dest.DoctorOtherPerfor2, opt => { opt.MapFrom(src => src.OtherPerfor2); })
                .ForMember(dest => dest.DoctorExtra, opt => { opt.MapFrom(src => src.Extra); })
                .ForMember(dest => dest.DoctorScoringAverage, opt => { opt.MapFrom(src => src.ScoringAverage); })
                .ForMember(dest => dest.DoctorAdjustFactor, opt => { opt.MapFrom(src => src.AdjustFactor); })
                .ForMember(dest => dest.DoctorScale, opt => { opt.MapFrom(src => src.Scale); })
                .ForMember(dest => dest.DoctorEffic, opt => { opt.MapFrom(src => src.Effic); })
                .ForMember(dest => dest.DoctorGrant, opt => { opt.MapFrom(src => src.Grant); });

            // This mirrors the map above, reading each Doctor-prefixed column back into its
            // generic member. UnitType is looked up by Value with FirstOrDefault.
            CreateMap<im_accountbasic, PerDataAccountBaisc>()
                .ForMember(dest => dest.UnitType, opt => { opt.MapFrom(src => EnumHelper.GetItems<UnitType>().FirstOrDefault(t => t.Value == src.UnitType).Name); })
                .ForMember(dest => dest.AccountingUnit, opt => { opt.MapFrom(src => src.DoctorAccountingUnit); })
                .ForMember(dest => dest.Department, opt => { opt.MapFrom(src => src.Department); })
                .ForMember(dest => dest.ManagerNumber, opt => { opt.MapFrom(src => src.DoctorDirectorNumber); })
                .ForMember(dest => dest.Number, opt => { opt.MapFrom(src => src.DoctorNumber); })
                .ForMember(dest => dest.BasicFactor, opt => { opt.MapFrom(src => src.DoctorBasicFactor); })
                .ForMember(dest => dest.SlopeFactor, opt => { opt.MapFrom(src => src.DoctorSlopeFactor); })
                .ForMember(dest => dest.OtherPerfor1, opt => { opt.MapFrom(src => src.DoctorOtherPerfor1); })
                .ForMember(dest => dest.OtherPerfor2, opt => { opt.MapFrom(src => src.DoctorOtherPerfor2); })
                .ForMember(dest => dest.Extra, opt => { opt.MapFrom(src => src.DoctorExtra); })
                .ForMember(dest => dest.ScoringAverage, opt => { opt.MapFrom(src => src.DoctorScoringAverage); })
                .ForMember(dest => dest.AdjustFactor, opt => { opt.MapFrom(src => src.DoctorAdjustFactor); })
                .ForMember(dest => dest.Scale, opt => { opt.MapFrom(src => src.DoctorScale); })
                .ForMember(dest => dest.Effic, opt => { opt.MapFrom(src => src.DoctorEffic); })
                .ForMember(dest => dest.Grant, opt => { opt.MapFrom(src => src.DoctorGrant); });

            // Copies PerDataSpecialUnit into im_specialunit by matching member names only.
            CreateMap<PerDataSpecialUnit, im_specialunit>();
            // The code is cast to UnitType and printed with ToString, so a code with no enum
            // member, such as 99, yields the text "99", and a map that looks the UnitType item up
            // by name then finds none.
            CreateMap<res_account, PerDataAccountBaisc>()
                .ForMember(dest => dest.UnitType, opt => { opt.MapFrom(src => ((UnitType)src.UnitType).ToString()); });
            // First throws when the text matches no item's Name. For example, the "99" produced by
            // the map above for an unknown code cannot be mapped back here.
            CreateMap<PerDataAccountBaisc, res_account>()
                .ForMember(dest => dest.UnitType, opt => { opt.MapFrom(src => EnumHelper.GetItems<UnitType>().First(t => t.Name == src.UnitType).Value); });

            // PersonnelNumber fills JobNumber, and the remaining members are copied by name.
            CreateMap<im_employee, ComputeEmployee>()
               .ForMember(dest => dest.JobNumber, opt => { opt.MapFrom(src => src.PersonnelNumber); });
            CreateMap<ComputeResult, res_compute>();
            CreateMap<res_account, DeptResponse>();


            // The ag_ entities and their models share member names, so each direction needs only a
            // bare CreateMap.
            CreateMap<ag_header, PerHeader>();
            CreateMap<PerHeader, ag_header>();
            CreateMap<PerAgainData, ag_data>();
            CreateMap<ag_data, PerAgainData>();
            CreateMap<PerAgainEmployee, ag_employee>();
            CreateMap<ag_employee, PerAgainEmployee>();
            CreateMap<PerAgainSituation, ag_againsituation>();
            CreateMap<ag_againsituation, PerAgainSituation>();

            CreateMap<per_againallot, AgainAllotResponse>();

            CreateMap<res_compute, ComputeResponse>();
            CreateMap<EmployeeRequest, im_employee>();
            CreateMap<res_compute, ResComputeResponse>();



            // ReverseMap also registers ag_usetemp to UseTempRequest. AutoMapper inverts this
            // simple MapFrom, so UseTempId flows back into TempId.
            CreateMap<UseTempRequest, ag_usetemp>()
                 .ForMember(dest => dest.UseTempId, opt => { opt.MapFrom(src => src.TempId); })
                 .ReverseMap();

            CreateMap<ag_tempitem, HeadItem>();
            // Workload items become header columns: ItemId feeds FiledId and ItemName feeds
            // FiledName.
            CreateMap<ag_workload, HeadItem>()
                 .ForMember(dest => dest.FiledId, opt => { opt.MapFrom(src => src.ItemId); })
                 .ForMember(dest => dest.FiledName, opt => { opt.MapFrom(src => src.ItemName); });
            // Fixed items become body cells, with ItemName as FiledName and ItemValue as Value.
            CreateMap<ag_fixatitem, BodyItem>()
                 .ForMember(dest => dest.FiledName, opt => { opt.MapFrom(src => src.ItemName); })
                  .ForMember(dest => dest.Value, opt => { opt.MapFrom(src => src.ItemValue); });
            // HeadItem and BodyItem are converted both ways by matching member names.
            CreateMap<HeadItem, BodyItem>()
                 .ReverseMap();

            CreateMap<ag_temp, SecondTempResponse>();
            CreateMap<ag_secondallot, SecondListResponse>()
                .ReverseMap();

            CreateMap<im_employee_clinic, PerDataClinicEmployee>()
               .ReverseMap();
            // PersonnelNumber feeds JobNumber, and ReverseMap turns that rule around for
            // ComputeEmployee to im_employee_clinic.
            CreateMap<im_employee_clinic, ComputeEmployee>()
               .ForMember(dest => dest.JobNumber, opt => { opt.MapFrom(src => src.PersonnelNumber); })
               .ReverseMap();

            // Type is a constant, not read from the entity, so results from both budget tables can
            // be told apart in one list: 1 marks rows from per_budget_amount and 2 marks rows from
            // per_budget_ratio.
            CreateMap<per_budget_amount, BudgetResponse>()
                .ForMember(dest => dest.Type, opt => { opt.MapFrom(src => 1); });
            CreateMap<BudgetResponse, per_budget_amount>();
            CreateMap<per_budget_ratio, BudgetResponse>()
                .ForMember(dest => dest.Type, opt => { opt.MapFrom(src => 2); });
            CreateMap<BudgetResponse, per_budget_ratio>();

        }




    }
}
