SET NAMES utf8mb4;

-- 管理员登录 admin / 123456（Password 为 MD5 小写十六进制）
INSERT INTO `sys_hospital` (`ID`, `HosName`, `ShortName`, `HosLevel`, `HosType`, `AreaCode`, `States`, `CreateDate`, `CreateUser`, `IsOpenDrugprop`, `IsOpenDirector`, `IsOpenIncome`, `IsOpenWorkYear`)
VALUES (1, '示例人民医院', '示例医院', '三级甲等', '综合医院', '000000', 1, NOW(), 1, 1, 1, 1, 1);

INSERT INTO `sys_user` (`ID`, `Login`, `Password`, `RealName`, `Mail`, `Department`, `States`, `CreateDate`, `CreateUser`)
VALUES (1, 'admin', MD5('123456'), '管理员', 'admin@localhost', NULL, 1, NOW(), 1);

INSERT INTO `sys_role` (`ID`, `RoleName`, `Type`, `States`, `CreateDate`, `CreateUser`)
VALUES (1, '管理员', 1, 1, NOW(), 1),
-- 二次分配按角色 Type 判断：Application.DirectorRole = 2 科主任，Application.NurseRole = 3 护士长
(2, '科主任', 2, 1, NOW(), 1),
(3, '护士长', 3, 1, NOW(), 1);

INSERT INTO `sys_user_role` (`UserID`, `RoleID`) VALUES (1, 1);
INSERT INTO `sys_user_hospital` (`UserID`, `HospitalID`) VALUES (1, 1);

-- ConfigService.Copy 在医院首次绩效时复制的默认配置（AllotID = -1）
INSERT INTO `cof_director` (`AllotID`, `TypeName`, `JobTitle`, `Value`) VALUES
(-1, '临床科室', '科主任', 1.5),
(-1, '临床科室', '副主任', 1.2),
(-1, '临床科室', '护士长', 1.2);

-- 药占比区间 (MinRange, MaxRange]
INSERT INTO `cof_drugprop` (`AllotID`, `MinRange`, `MaxRange`, `Value`) VALUES
(-1, 0, 0.3, 1),
(-1, 0.3, 0.5, 0.9),
(-1, 0.5, 1, 0.8);

-- 计算时读取全部 cof_income 行并连乘，默认值取 1
INSERT INTO `cof_income` (`AllotID`, `SheetNameKeyword`, `UnitName`, `Value`) VALUES
(-1, '门诊', '医生组', 1),
(-1, '门诊', '护理组', 1),
(-1, '住院', '医生组', 1),
(-1, '住院', '护理组', 1);

-- 工龄区间（年）(MinRange, MaxRange]
INSERT INTO `cof_workyear` (`AllotID`, `MinRange`, `MaxRange`, `Value`) VALUES
(-1, 0, 5, 1),
(-1, 5, 10, 1.1),
(-1, 10, 100, 1.2);

-- 数据校验：1.x 收入表（SheetType 3）必须有“科室名称”列
INSERT INTO `cof_check` (`Type`, `CellName`) VALUES (3, '科室名称');

INSERT INTO `cof_drugtype` (`AllotID`, `Charge`, `ChargeType`) VALUES
(-1, '西药费', '药费'),
(-1, '中成药费', '药费'),
(-1, '中草药费', '药费');

-- Type 为 PerAgainTypeEnum：1 Doctor（工作量绩效占比）、2 Nurse（职称绩效占比）、3 Workload（满勤天数）
INSERT INTO `cof_again` (`AllotID`, `Department`, `Type`, `TypeName`, `Value`) VALUES
(-1, NULL, 1, '工作量绩效占比', 0.5),
(-1, NULL, 2, '职称绩效占比', 0.5),
(-1, NULL, 3, '满勤天数', 30);

-- 二次分配模板：Type 为 HeadType（1 Config 表头行取配置、2 UserWrite 按人填写），SourceType 1 Person；
-- 模板 6 为“其他来源”，数据存 ag_othersource（SecondAllotService.AuditSubmit 按 UseTempId == 6 判断）
INSERT INTO `ag_temp` (`Id`, `TempName`, `UnitType`) VALUES
(1, '科室二次分配模板', NULL),
(6, '其他来源', NULL);

INSERT INTO `ag_tempitem` (`TempId`, `FiledId`, `FiledName`, `Sort`, `Type`, `SourceType`, `IsBring`) VALUES
(1, 'Temp1Field1', '发放月份', 1, 1, NULL, 0),
(1, 'Temp1Field2', '绩效合计(考核后)', 2, 1, NULL, 0),
(1, 'Temp1Field3', '满勤天数', 3, 1, NULL, 0),
(1, 'Temp1Field4', '姓名', 1, 2, 1, 1),
(1, 'Temp1Field5', '岗位', 2, 2, 1, 1),
(1, 'Temp1Field6', '实发绩效工资金额', 9, 2, 1, 0);

-- 医院 1 的 HIS（scripts/db.sh his 建的 his 库，DataBaseType 2 = MySql）；itemsql 为收入模板默认收费项查询（ModExtractService.AddItems，每行一项）
INSERT INTO `sys_hospitalconfig` (`HospitalId`, `DbSource`, `DbName`, `DbUser`, `DbPassword`, `DataBaseType`)
VALUES (1, '127.0.0.1', 'his', 'perf', 'perf', 2);
INSERT INTO `mod_dic` (`HospitalId`, `Type`, `Content`, `ConfigId`, `Remark`)
VALUES (1, 'itemsql', 'select distinct fee_type from dic_fee order by fee_type', LAST_INSERT_ID(), '默认收费项');
