/*
 * FluentValidation rules for request DTOs, grouped into named rule sets such as Insert, Update,
 * Delete and Query. Every rule sits inside a rule set, so a validation run that names no rule set
 * checks nothing here. The caller chooses the set that matches the operation.
 */
using FluentValidation;
using Performance.DtoModels;

namespace Performance.Api
{
    public class UserRequestValidator : AbstractValidator<UserRequest>
    {
        public UserRequestValidator()
        {
            // Self：ID 取自 token，其余字段可空
            RuleSet("Self", () => { });
            RuleSet("Insert", () =>
            {
                // NotEmpty fails on null, on an empty or whitespace-only string, and on the
                // property type's default value.
                RuleFor(x => x.Login).NotEmpty();
                RuleFor(x => x.Password).NotEmpty();
                RuleFor(x => x.RealName).NotEmpty();
                RuleFor(x => x.Mail).NotEmpty();
                RuleFor(x => x.Role).NotEmpty();
            });
            RuleSet("Delete", () =>
            {
                // Delete checks only the ID, and 0, the int default when ID is omitted, fails.
                RuleFor(x => x.ID).GreaterThan(0);
            });
            RuleSet("Update", () =>
            {
                RuleFor(x => x.ID).GreaterThan(0);
                RuleFor(x => x.Role).NotEmpty();
            });
        }
    }

    public class AllotRequestValidator : AbstractValidator<AllotRequest>
    {
        public AllotRequestValidator()
        {
            RuleSet("Insert", () =>
            {
                // HospitalId is int?: NotNull rejects a missing value, and GreaterThan(0) then
                // rejects 0 and negatives.
                RuleFor(x => x.HospitalId).NotNull().GreaterThan(0);
                RuleFor(x => x.Year).GreaterThan(0);
                // Both ends are inclusive: 1 and 12 pass, while 0 and 13 fail.
                RuleFor(x => x.Month).InclusiveBetween(1, 12);
            });
            RuleSet("Update", () =>
            {
                RuleFor(x => x.ID).GreaterThan(0);
                RuleFor(x => x.HospitalId).NotNull().GreaterThan(0);
                RuleFor(x => x.Year).GreaterThan(0);
                RuleFor(x => x.Month).InclusiveBetween(1, 12);
            });
            RuleSet("Delete", () =>
            {
                RuleFor(x => x.ID).GreaterThan(0);
            });
        }
    }

    public class AgainAllotRequestValidator : AbstractValidator<AgainAllotRequest>
    {
        public AgainAllotRequestValidator()
        {
            RuleSet("Generate", () =>
            {
                // AgainAllotID must be positive, so the omitted default of 0 fails.
                RuleFor(x => x.AgainAllotID).GreaterThan(0);
            });
        }
    }

    public class ModModuleRequestValidator : AbstractValidator<ModModuleRequest>
    {
        public ModModuleRequestValidator()
        {
            RuleSet("Query", () =>
            {
                RuleFor(x => x.HospitalId).NotNull().GreaterThan(0);
            });
            RuleSet("Add", () =>
            {
                RuleFor(x => x.HospitalId).NotNull().GreaterThan(0);
                RuleFor(x => x.ModuleName).NotEmpty();
                RuleFor(x => x.SheetType).NotNull();
            });
        }
    }

    public class ReportRequestValidator : AbstractValidator<ReportRequest>
    {
        public ReportRequestValidator()
        {
            RuleSet("Query", () =>
            {
                // Query, Index and Menu all require HospitalId greater than 0. Index and Menu also
                // need a non-empty Source.
                RuleFor(x => x.HospitalId).GreaterThan(0);
            });
            RuleSet("Index", () =>
            {
                RuleFor(x => x.HospitalId).GreaterThan(0);
                RuleFor(x => x.Source).NotEmpty();
            });
            RuleSet("Menu", () =>
            {
                RuleFor(x => x.HospitalId).GreaterThan(0);
                RuleFor(x => x.Source).NotEmpty();
            });
        }
    }
}
