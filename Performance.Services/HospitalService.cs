/*
 * Reads and maintains hospital records and the links between users and hospitals through the
 * injected repositories. GetUserHopital builds the hospitals linked to a user and grades how far
 * each one's setup has got by checking the config, per_first and per_allot tables in turn. The
 * write methods look up the hospital first and throw PerformanceException when it is missing.
 * Insert and Update also throw when the save fails, while Delete and Disabled return the
 * repository's result.
 */
using AutoMapper;
using Performance.EntityModels;
using Performance.DtoModels;
using Performance.Repository;
using System.Collections.Generic;
using System.Linq;

namespace Performance.Services
{
    public class HospitalService : IAutoInjection
    {
        PerforHospitalRepository _hospitalRepository;
        PerforUserhospitalRepository _joinRepository;
        PerforHospitalconfigRepository _hospitalconfigRepository;
        PerforPerfirstRepository _perfirstRepository;
        PerforPerallotRepository _perallotRepository;
        
        public HospitalService(PerforHospitalRepository hospitalRepository, PerforUserhospitalRepository joinRepository, PerforHospitalconfigRepository hospitalconfigRepository, PerforPerfirstRepository perfirstRepository, PerforPerallotRepository perallotRepository)
        {
            _hospitalRepository = hospitalRepository;
            _joinRepository = joinRepository;       
            _hospitalconfigRepository = hospitalconfigRepository;       
            _perfirstRepository = perfirstRepository;  
            _perallotRepository = perallotRepository;
            
        }

        /// <summary>
        /// Returns null when the user has no hospital links. Otherwise it returns one response per
        /// linked hospital, with HasConfig 0 for no hospital config, 1 for config only, 2 for
        /// config plus a per_first row, and 3 when any per_allot row exists, which overrides 1 or
        /// 2.
        /// </summary>
        public List<HospitalResponse> GetUserHopital(int userid)
        {
            // Ids of zero or below throw before any query runs.
            if (userid <= 0)
            {
                throw new PerformanceException(string.Format("userid：{0} 错误", userid));
            }
            List<sys_user_hospital> joinList = _joinRepository.GetEntities(t=>t.UserID==userid);
            if(joinList == null || joinList.Count == 0)
            {
                return null;
            }
            List<sys_hospital> hosList = _hospitalRepository.GetEntities(t=>joinList.Select(j=>j.HospitalID).Contains(t.ID));
            List<int> hosId = hosList?.Select(item => item.ID).ToList();
            List<sys_hospitalconfig> hosconfigList = _hospitalconfigRepository.GetEntities(t=>hosId.Contains((int)t.HospitalId));
            // hosId is reused and from here holds only the hospitals that have a config row, which
            // is the set tested further down.
            hosId = hosconfigList?.Select(t => (int)t.HospitalId).ToList();
            List<per_first> perfirstList = _perfirstRepository.GetEntities(t=>hosId.Contains((int)t.HospitalId));
            var firstId = perfirstList?.Select(t => (int)t.HospitalId).ToList();
            var result = Mapper.Map<List<sys_hospital>, List<HospitalResponse>>(hosList);
            result.ForEach(t =>
            {
                // Example: a user is linked to hospitals 1 and 2, and only hospital 1 has a config
                // and a per_first row, so 1 gets 2 and 2 gets 0. If hospital 1 also has an
                // allotment, it gets 3.
                if (hosId != null && hosId.Contains(t.HosID))
                {
                    if (firstId != null && firstId.Count > 0)
                    {
                        t.HasConfig = firstId.Contains(t.HosID) ?  2 : 1;
                    }
                    else
                    {
                        t.HasConfig = 1;
                    }
                    // One allotment query runs per configured hospital, and any match lifts the
                    // grade to 3 whatever per_first showed.
                    var perallot = _perallotRepository.GetEntities(item => item.HospitalId == t.HosID);
                    if (perallot != null && perallot.Count > 0)
                    {
                        t.HasConfig = 3;
                    }
                }
                else
                {
                    t.HasConfig = 0;
                }
            });
            return result;
        }

        public sys_hospital GetHopital(int hosid)
        {
            if (hosid <= 0)
            {
                throw new PerformanceException(string.Format("hosid：{0} 错误", hosid));
            }
            return _hospitalRepository.GetEntity(t => t.ID == hosid);
        }

        /// <summary>
        /// Adds the link as given, without checking the IDs or existing links, and returns the
        /// repository's Add result.
        /// </summary>
        public bool InsertUserHospital(int userid, int hospitalid)
        {
            sys_user_hospital request = new sys_user_hospital()
            {
                UserID = userid,
                HospitalID = hospitalid
            };
            return _joinRepository.Add(request);
        }

        /// <summary>
        /// Hospital names must be unique. New records get the current local time, the creating user
        /// and States 1.
        /// </summary>
        public HospitalResponse Insert(HospitalRequest request,int userid)
        {
            if (_hospitalRepository.GetEntity(t => t.HosName == request.HosName) != null)
            {
                throw new PerformanceException("医院名称重复");
            }
            sys_hospital hospital = Mapper.Map<sys_hospital>(request);
            hospital.CreateDate = System.DateTime.Now;
            hospital.CreateUser = userid;
            hospital.States = 1;
            if (!_hospitalRepository.Add(hospital))
            {
                throw new PerformanceException("保存失败");
            }
            // Mapped after Add, so the response carries the values set above.
            return Mapper.Map<HospitalResponse>(hospital);
        }

        /// <summary>
        /// Only the fields listed below are copied from the request; the creation date and creating
        /// user stay as stored.
        /// </summary>
        public HospitalResponse Update(HospitalRequest request)
        {
            sys_hospital hospital = _hospitalRepository.GetEntity(t => t.ID == request.ID);
            if (hospital == null)
            {
                throw new PerformanceException(string.Format("医院不存在 ID：{0}", request.ID));
            }
            hospital.HosName = request.HosName;
            hospital.ShortName = request.ShortName;
            hospital.HosLevel = request.HosLevel;
            hospital.HosType = request.HosType;
            hospital.AreaCode = request.AreaCode;
            hospital.States = request.States;
            hospital.IsOpenDrugprop = request.IsOpenDrugprop;
            if (!_hospitalRepository.Update(hospital))
            {
                throw new PerformanceException("保存失败");
            }
            return Mapper.Map<HospitalResponse>(hospital);
        }

        public bool Delete(HospitalRequest request)
        {
            sys_hospital hospital = _hospitalRepository.GetEntity(t => t.ID == request.ID);
            if (hospital == null)
            {
                throw new PerformanceException(string.Format("医院不存在 ID：{0}", request.ID));
            }
            return _hospitalRepository.Remove(hospital);
        }

        /// <summary>
        /// Sets States to whatever the request carries, so the same call can also re-enable a
        /// hospital.
        /// </summary>
        public bool Disabled(HospitalRequest request)
        {
            sys_hospital hospital = _hospitalRepository.GetEntity(t => t.ID == request.ID);
            if (hospital == null)
            {
                throw new PerformanceException(string.Format("医院不存在 ID：{0}", request.ID));
            }
            hospital.States = request.States;
            return _hospitalRepository.Update(hospital);
        }
    }
}
