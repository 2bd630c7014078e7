SET NAMES utf8mb4;

CREATE TABLE `ag_againsituation` (
    `ID` int NOT NULL AUTO_INCREMENT,
    `AllotID` int NULL,
    `AgainAllotID` int NULL,
    `NightShift` decimal(65,30) NULL,
    `DepartmentTotal` decimal(65,30) NULL,
    `BossPerfor` decimal(65,30) NULL,
    `Award` decimal(65,30) NULL,
    `Allowance` decimal(65,30) NULL,
    `AllotPerfor` decimal(65,30) NULL,
    `JobPerfor` decimal(65,30) NULL,
    `WorkloadPerfor` decimal(65,30) NULL,
    `AlonePerfor` decimal(65,30) NOT NULL,
    `Attendance` decimal(65,30) NULL,
    `DepartmentFactorAvg` decimal(65,30) NULL,
    CONSTRAINT `PK_ag_againsituation` PRIMARY KEY (`ID`)
) CHARACTER SET=utf8mb4;

CREATE TABLE `ag_compute` (
    `Id` int NOT NULL AUTO_INCREMENT,
    `AllotId` int NULL,
    `SecondId` int NULL,
    `Department` longtext CHARACTER SET utf8mb4 NULL,
    `WorkPost` longtext CHARACTER SET utf8mb4 NULL,
    `JobNumber` longtext CHARACTER SET utf8mb4 NULL,
    `PersonName` longtext CHARACTER SET utf8mb4 NULL,
    `RealGiveFee` decimal(65,30) NULL,
    CONSTRAINT `PK_ag_compute` PRIMARY KEY (`Id`)
) CHARACTER SET=utf8mb4;

CREATE TABLE `ag_data` (
    `ID` int NOT NULL AUTO_INCREMENT,
    `AllotID` int NULL,
    `AgainAllotID` int NULL,
    `RowNumber` int NULL,
    `TypeName` longtext CHARACTER SET utf8mb4 NULL,
    `CellValue` decimal(65,30) NULL,
    `IsTotal` int NULL,
    `IsFactor` int NULL,
    `FactorValue` decimal(65,30) NULL,
    `Annotation` longtext CHARACTER SET utf8mb4 NULL,
    `Remark` longtext CHARACTER SET utf8mb4 NULL,
    `SignID` longtext CHARACTER SET utf8mb4 NULL,
    CONSTRAINT `PK_ag_data` PRIMARY KEY (`ID`)
) CHARACTER SET=utf8mb4;

CREATE TABLE `ag_employee` (
    `ID` int NOT NULL AUTO_INCREMENT,
    `AllotID` int NULL,
    `AgainAllotID` int NULL,
    `RowNumber` int NULL,
    `Name` longtext CHARACTER SET utf8mb4 NULL,
    `JobTitle` longtext CHARACTER SET utf8mb4 NULL,
    `JobFactor` decimal(65,30) NULL,
    `Attendance` decimal(65,30) NULL,
    `YearFactor` decimal(65,30) NULL,
    `Award` decimal(65,30) NULL,
    `Allowance` decimal(65,30) NULL,
    `AlonePerfor` decimal(65,30) NULL,
    `NightShift` decimal(65,30) NULL,
    `JobAttendanceFactor` decimal(65,30) NULL,
    `YearAttendanceFactor` decimal(65,30) NULL,
    `JobAttendancePerfor` decimal(65,30) NULL,
    `GiveFee` decimal(65,30) NULL,
    `RealGiveFee` decimal(65,30) NULL,
    CONSTRAINT `PK_ag_employee` PRIMARY KEY (`ID`)
) CHARACTER SET=utf8mb4;

CREATE TABLE `ag_fixatitem` (
    `ID` int NOT NULL AUTO_INCREMENT,
    `AllotId` int NULL,
    `SecondId` int NULL,
    `UnitType` longtext CHARACTER SET utf8mb4 NULL,
    `RowNumber` int NULL,
    `ItemName` longtext CHARACTER SET utf8mb4 NULL,
    `ItemValue` longtext CHARACTER SET utf8mb4 NULL,
    `FactorValue` decimal(65,30) NULL,
    `Sort` decimal(65,30) NULL,
    `Type` int NULL,
    `SourceType` int NULL,
    CONSTRAINT `PK_ag_fixatitem` PRIMARY KEY (`ID`)
) CHARACTER SET=utf8mb4;

CREATE TABLE `ag_header` (
    `ID` int NOT NULL AUTO_INCREMENT,
    `AllotID` int NULL,
    `AgainAllotID` int NULL,
    `ParentID` int NULL,
    `PointRow` int NULL,
    `PointCell` int NULL,
    `IsMerge` int NULL,
    `MergeRow` int NULL,
    `MergeCell` int NULL,
    `CellValue` longtext CHARACTER SET utf8mb4 NULL,
    `SignID` longtext CHARACTER SET utf8mb4 NULL,
    `IsTotal` int NULL,
    CONSTRAINT `PK_ag_header` PRIMARY KEY (`ID`)
) CHARACTER SET=utf8mb4;

CREATE TABLE `ag_itemvalue` (
    `Id` int NOT NULL AUTO_INCREMENT,
    `AllotId` int NULL,
    `SecondId` int NULL,
    `SourceType` int NULL,
    `Value` longtext CHARACTER SET utf8mb4 NULL,
    CONSTRAINT `PK_ag_itemvalue` PRIMARY KEY (`Id`)
) CHARACTER SET=utf8mb4;

CREATE TABLE `ag_othersource` (
    `Id` int NOT NULL AUTO_INCREMENT,
    `SecondId` int NULL,
    `WorkNumber` longtext CHARACTER SET utf8mb4 NULL,
    `Name` longtext CHARACTER SET utf8mb4 NULL,
    `Department` longtext CHARACTER SET utf8mb4 NULL,
    `WorkPost` longtext CHARACTER SET utf8mb4 NULL,
    `Amount` decimal(65,30) NULL,
    CONSTRAINT `PK_ag_othersource` PRIMARY KEY (`Id`)
) CHARACTER SET=utf8mb4;

CREATE TABLE `ag_secondallot` (
    `Id` int NOT NULL AUTO_INCREMENT,
    `AllotId` int NULL,
    `UseTempId` int NULL,
    `UnitType` longtext CHARACTER SET utf8mb4 NULL,
    `Year` int NULL,
    `Month` int NULL,
    `Department` longtext CHARACTER SET utf8mb4 NULL,
    `RealGiveFee` decimal(65,30) NULL,
    `Status` int NULL,
    `SubmitType` int NULL,
    `SubmitTime` datetime(6) NULL,
    `AuditTime` datetime(6) NULL,
    `AuditUser` int NULL,
    `Remark` longtext CHARACTER SET utf8mb4 NULL,
    CONSTRAINT `PK_ag_secondallot` PRIMARY KEY (`Id`)
) CHARACTER SET=utf8mb4;

CREATE TABLE `ag_temp` (
    `Id` int NOT NULL AUTO_INCREMENT,
    `TempName` longtext CHARACTER SET utf8mb4 NULL,
    `UnitType` longtext CHARACTER SET utf8mb4 NULL,
    CONSTRAINT `PK_ag_temp` PRIMARY KEY (`Id`)
) CHARACTER SET=utf8mb4;

CREATE TABLE `ag_tempitem` (
    `Id` int NOT NULL AUTO_INCREMENT,
    `TempId` int NULL,
    `FiledId` longtext CHARACTER SET utf8mb4 NULL,
    `FiledName` longtext CHARACTER SET utf8mb4 NULL,
    `Sort` decimal(65,30) NULL,
    `Type` int NULL,
    `SourceType` int NULL,
    `IsBring` int NULL,
    CONSTRAINT `PK_ag_tempitem` PRIMARY KEY (`Id`)
) CHARACTER SET=utf8mb4;

CREATE TABLE `ag_usetemp` (
    `Id` int NOT NULL AUTO_INCREMENT,
    `HospitalId` int NULL,
    `Department` longtext CHARACTER SET utf8mb4 NULL,
    `UnitType` longtext CHARACTER SET utf8mb4 NULL,
    `UseTempId` int NULL,
    CONSTRAINT `PK_ag_usetemp` PRIMARY KEY (`Id`)
) CHARACTER SET=utf8mb4;

CREATE TABLE `ag_workload` (
    `Id` int NOT NULL AUTO_INCREMENT,
    `HospitalId` int NULL,
    `Department` longtext CHARACTER SET utf8mb4 NULL,
    `UnitType` longtext CHARACTER SET utf8mb4 NULL,
    `ItemId` longtext CHARACTER SET utf8mb4 NULL,
    `ItemName` longtext CHARACTER SET utf8mb4 NULL,
    `FactorValue` decimal(65,30) NULL,
    `Sort` decimal(65,30) NULL,
    CONSTRAINT `PK_ag_workload` PRIMARY KEY (`Id`)
) CHARACTER SET=utf8mb4;

CREATE TABLE `as_assess` (
    `ID` int NOT NULL AUTO_INCREMENT,
    `AllotID` int NULL,
    `AssessName` longtext CHARACTER SET utf8mb4 NULL,
    CONSTRAINT `PK_as_assess` PRIMARY KEY (`ID`)
) CHARACTER SET=utf8mb4;

CREATE TABLE `as_columns` (
    `ID` int NOT NULL AUTO_INCREMENT,
    `AssessID` int NULL,
    `ParentID` int NULL,
    `ColumnName` longtext CHARACTER SET utf8mb4 NULL,
    `TempColumnID` int NULL,
    `Sort` int NULL,
    CONSTRAINT `PK_as_columns` PRIMARY KEY (`ID`)
) CHARACTER SET=utf8mb4;

CREATE TABLE `as_data` (
    `ID` int NOT NULL AUTO_INCREMENT,
    `AllotID` int NULL,
    `AssessID` int NULL,
    `Department` longtext CHARACTER SET utf8mb4 NULL,
    `RowData` longtext CHARACTER SET utf8mb4 NULL,
    CONSTRAINT `PK_as_data` PRIMARY KEY (`ID`)
) CHARACTER SET=utf8mb4;

CREATE TABLE `as_tempassess` (
    `ID` int NOT NULL AUTO_INCREMENT,
    `AssessName` longtext CHARACTER SET utf8mb4 NULL,
    CONSTRAINT `PK_as_tempassess` PRIMARY KEY (`ID`)
) CHARACTER SET=utf8mb4;

CREATE TABLE `as_tempcolumns` (
    `ID` int NOT NULL AUTO_INCREMENT,
    `AssessID` int NULL,
    `ParentID` int NULL,
    `ColumnName` longtext CHARACTER SET utf8mb4 NULL,
    `Sort` int NULL,
    CONSTRAINT `PK_as_tempcolumns` PRIMARY KEY (`ID`)
) CHARACTER SET=utf8mb4;

CREATE TABLE `cof_again` (
    `ID` int NOT NULL AUTO_INCREMENT,
    `AllotID` int NULL,
    `Department` longtext CHARACTER SET utf8mb4 NULL,
    `Type` int NULL,
    `TypeName` longtext CHARACTER SET utf8mb4 NULL,
    `Value` decimal(65,30) NULL,
    CONSTRAINT `PK_cof_again` PRIMARY KEY (`ID`)
) CHARACTER SET=utf8mb4;

CREATE TABLE `cof_check` (
    `ID` int NOT NULL AUTO_INCREMENT,
    `Type` int NULL,
    `CellName` longtext CHARACTER SET utf8mb4 NULL,
    CONSTRAINT `PK_cof_check` PRIMARY KEY (`ID`)
) CHARACTER SET=utf8mb4;

CREATE TABLE `cof_director` (
    `ID` int NOT NULL AUTO_INCREMENT,
    `AllotID` int NULL,
    `Department` longtext CHARACTER SET utf8mb4 NULL,
    `TypeName` longtext CHARACTER SET utf8mb4 NULL,
    `JobTitle` longtext CHARACTER SET utf8mb4 NULL,
    `Value` decimal(65,30) NULL,
    CONSTRAINT `PK_cof_director` PRIMARY KEY (`ID`)
) CHARACTER SET=utf8mb4;

CREATE TABLE `cof_drugprop` (
    `ID` int NOT NULL AUTO_INCREMENT,
    `AllotID` int NULL,
    `MaxRange` decimal(65,30) NULL,
    `MinRange` decimal(65,30) NULL,
    `Value` decimal(65,30) NULL,
    CONSTRAINT `PK_cof_drugprop` PRIMARY KEY (`ID`)
) CHARACTER SET=utf8mb4;

CREATE TABLE `cof_drugtype` (
    `ID` int NOT NULL AUTO_INCREMENT,
    `AllotID` int NULL,
    `Charge` longtext CHARACTER SET utf8mb4 NULL,
    `ChargeType` longtext CHARACTER SET utf8mb4 NULL,
    CONSTRAINT `PK_cof_drugtype` PRIMARY KEY (`ID`)
) CHARACTER SET=utf8mb4;

CREATE TABLE `cof_guarantee` (
    `Id` int NOT NULL AUTO_INCREMENT,
    `AllotId` int NULL,
    `Priority` int NULL,
    `UnitType` int NULL,
    `Target` longtext CHARACTER SET utf8mb4 NULL,
    `Source` longtext CHARACTER SET utf8mb4 NULL,
    CONSTRAINT `PK_cof_guarantee` PRIMARY KEY (`Id`)
) CHARACTER SET=utf8mb4;

CREATE TABLE `cof_income` (
    `ID` int NOT NULL AUTO_INCREMENT,
    `AllotID` int NULL,
    `SheetNameKeyword` longtext CHARACTER SET utf8mb4 NULL,
    `UnitName` longtext CHARACTER SET utf8mb4 NULL,
    `Value` decimal(65,30) NULL,
    CONSTRAINT `PK_cof_income` PRIMARY KEY (`ID`)
) CHARACTER SET=utf8mb4;

CREATE TABLE `cof_singlefactor` (
    `Id` int NOT NULL AUTO_INCREMENT,
    `Type` int NULL,
    `TypeName` longtext CHARACTER SET utf8mb4 NULL,
    `AccountingUnit` longtext CHARACTER SET utf8mb4 NULL,
    `ItemName` longtext CHARACTER SET utf8mb4 NULL,
    `FactorValue` decimal(65,30) NULL,
    CONSTRAINT `PK_cof_singlefactor` PRIMARY KEY (`Id`)
) CHARACTER SET=utf8mb4;

CREATE TABLE `cof_workitem` (
    `ID` int NOT NULL AUTO_INCREMENT,
    `AllotID` int NULL,
    `Item` longtext CHARACTER SET utf8mb4 NULL,
    CONSTRAINT `PK_cof_workitem` PRIMARY KEY (`ID`)
) CHARACTER SET=utf8mb4;

CREATE TABLE `cof_workyear` (
    `ID` int NOT NULL AUTO_INCREMENT,
    `AllotID` int NULL,
    `MaxRange` decimal(65,30) NULL,
    `MinRange` decimal(65,30) NULL,
    `Value` decimal(65,30) NULL,
    CONSTRAINT `PK_cof_workyear` PRIMARY KEY (`ID`)
) CHARACTER SET=utf8mb4;

CREATE TABLE `hos_personfee` (
    `Id` int NOT NULL AUTO_INCREMENT,
    `HospitalId` int NOT NULL,
    `Year` int NOT NULL,
    `Month` int NOT NULL,
    `Source` longtext CHARACTER SET utf8mb4 NULL,
    `DeptName` longtext CHARACTER SET utf8mb4 NULL,
    `Category` longtext CHARACTER SET utf8mb4 NULL,
    `PersonTime` int NULL,
    `Fee` decimal(65,30) NULL,
    CONSTRAINT `PK_hos_personfee` PRIMARY KEY (`Id`)
) CHARACTER SET=utf8mb4;

CREATE TABLE `im_accountbasic` (
    `ID` int NOT NULL AUTO_INCREMENT,
    `AllotID` int NULL,
    `SheetID` int NULL,
    `UnitType` int NULL,
    `DoctorAccountingUnit` longtext CHARACTER SET utf8mb4 NULL,
    `NurseAccountingUnit` longtext CHARACTER SET utf8mb4 NULL,
    `Department` longtext CHARACTER SET utf8mb4 NULL,
    `IncludeAvgCalculate` longtext CHARACTER SET utf8mb4 NULL,
    `PermanentStaff` decimal(65,30) NULL,
    `DoctorDirectorNumber` decimal(65,30) NULL,
    `DoctorNumber` decimal(65,30) NULL,
    `DoctorBasicFactor` decimal(65,30) NULL,
    `DoctorSlopeFactor` decimal(65,30) NULL,
    `DoctorScale` decimal(65,30) NULL,
    `DoctorEffic` decimal(65,30) NULL,
    `DoctorGrant` decimal(65,30) NULL,
    `DoctorOtherPerfor1` decimal(65,30) NULL,
    `DoctorOtherPerfor2` decimal(65,30) NULL,
    `DoctorExtra` decimal(65,30) NULL,
    `DoctorScoringAverage` decimal(65,30) NULL,
    `DoctorAdjustFactor` decimal(65,30) NULL,
    `MinimumReference` longtext CHARACTER SET utf8mb4 NULL,
    `MinimumFactor` decimal(65,30) NULL,
    `NurseHeadNumber` decimal(65,30) NULL,
    `NurseNumber` decimal(65,30) NULL,
    `NurseBasicFactor` decimal(65,30) NULL,
    `NurseSlopeFactor` decimal(65,30) NULL,
    `NurseScale` decimal(65,30) NULL,
    `NurseEffic` decimal(65,30) NULL,
    `NurseGrant` decimal(65,30) NULL,
    `NurseOtherPerfor1` decimal(65,30) NULL,
    `NurseOtherPerfor2` decimal(65,30) NULL,
    `NurseExtra` decimal(65,30) NULL,
    `NurseScoringAverage` decimal(65,30) NULL,
    `NurseAdjustFactor` decimal(65,30) NULL,
    `WorkSlopeFactor` decimal(65,30) NULL,
    CONSTRAINT `PK_im_accountbasic` PRIMARY KEY (`ID`)
) CHARACTER SET=utf8mb4;

CREATE TABLE `im_data` (
    `ID` int NOT NULL AUTO_INCREMENT,
    `AllotID` int NULL,
    `SheetID` int NULL,
    `UnitType` int NULL,
    `RowNumber` int NULL,
    `AccountingUnit` longtext CHARACTER SET utf8mb4 NULL,
    `Department` longtext CHARACTER SET utf8mb4 NULL,
    `TypeName` longtext CHARACTER SET utf8mb4 NULL,
    `CellValue` decimal(65,30) NULL,
    `ComputRule` int NULL,
    `IsTotal` int NULL,
    `IsFactor` int NULL,
    `FactorValue` decimal(65,30) NULL,
    `Annotation` longtext CHARACTER SET utf8mb4 NULL,
    `Remark` longtext CHARACTER SET utf8mb4 NULL,
    `SignID` longtext CHARACTER SET utf8mb4 NULL,
    CONSTRAINT `PK_im_data` PRIMARY KEY (`ID`)
) CHARACTER SET=utf8mb4;

CREATE TABLE `im_employee` (
    `ID` int NOT NULL AUTO_INCREMENT,
    `AllotID` int NULL,
    `SheetID` int NULL,
    `RowNumber` int NULL,
    `AccountType` longtext CHARACTER SET utf8mb4 NULL,
    `AccountingUnit` longtext CHARACTER SET utf8mb4 NULL,
    `Department` longtext CHARACTER SET utf8mb4 NULL,
    `FitPeople` longtext CHARACTER SET utf8mb4 NULL,
    `FitPeopleRatio` decimal(65,30) NULL,
    `PersonnelNumber` longtext CHARACTER SET utf8mb4 NULL,
    `DoctorName` longtext CHARACTER SET utf8mb4 NULL,
    `JobTitle` longtext CHARACTER SET utf8mb4 NULL,
    `PostCoefficient` decimal(65,30) NULL,
    `WorkTime` datetime(6) NULL,
    `ScoreAverageRate` decimal(65,30) NULL,
    `Attendance` decimal(65,30) NULL,
    `PeopleNumber` int NULL,
    `Workload` decimal(65,30) NULL,
    `OtherPerfor` decimal(65,30) NULL,
    `Punishment` decimal(65,30) NULL,
    `Adjust` decimal(65,30) NULL,
    `Grant` decimal(65,30) NULL,
    CONSTRAINT `PK_im_employee` PRIMARY KEY (`ID`)
) CHARACTER SET=utf8mb4;

CREATE TABLE `im_employee_clinic` (
    `ID` int NOT NULL AUTO_INCREMENT,
    `AllotID` int NULL,
    `SheetID` int NULL,
    `RowNumber` int NULL,
    `UnitType` longtext CHARACTER SET utf8mb4 NULL,
    `AccountingUnit` longtext CHARACTER SET utf8mb4 NULL,
    `Department` longtext CHARACTER SET utf8mb4 NULL,
    `PersonnelNumber` longtext CHARACTER SET utf8mb4 NULL,
    `DoctorName` longtext CHARACTER SET utf8mb4 NULL,
    `JobTitle` longtext CHARACTER SET utf8mb4 NULL,
    `Basics` decimal(65,30) NULL,
    `PostCoefficient` decimal(65,30) NULL,
    `Efficiency` decimal(65,30) NULL,
    `Scale` decimal(65,30) NULL,
    `Management` decimal(65,30) NULL,
    `ScoreAverageRate` decimal(65,30) NULL,
    `Attendance` decimal(65,30) NULL,
    `PeopleNumber` int NULL,
    `Workload` decimal(65,30) NULL,
    `OtherPerfor` decimal(65,30) NULL,
    `Punishment` decimal(65,30) NULL,
    `Adjust` decimal(65,30) NULL,
    `Grant` decimal(65,30) NULL,
    CONSTRAINT `PK_im_employee_clinic` PRIMARY KEY (`ID`)
) CHARACTER SET=utf8mb4;

CREATE TABLE `im_header` (
    `ID` int NOT NULL AUTO_INCREMENT,
    `AllotID` int NULL,
    `SheetID` int NULL,
    `ParentID` int NULL,
    `PointRow` int NULL,
    `PointCell` int NULL,
    `IsMerge` int NULL,
    `MergeRow` int NULL,
    `MergeCell` int NULL,
    `CellValue` longtext CHARACTER SET utf8mb4 NULL,
    `SignID` longtext CHARACTER SET utf8mb4 NULL,
    `IsTotal` int NULL,
    CONSTRAINT `PK_im_header` PRIMARY KEY (`ID`)
) CHARACTER SET=utf8mb4;

CREATE TABLE `im_specialunit` (
    `ID` int NOT NULL AUTO_INCREMENT,
    `AllotID` int NULL,
    `SheetID` int NULL,
    `AccountingUnit` longtext CHARACTER SET utf8mb4 NULL,
    `Department` longtext CHARACTER SET utf8mb4 NULL,
    `Number` decimal(65,30) NULL,
    `QuantitativeIndicators` longtext CHARACTER SET utf8mb4 NULL,
    `Quantity` decimal(65,30) NULL,
    `QuantitativeIndicatorsValue` decimal(65,30) NULL,
    `ScoringAverage` decimal(65,30) NULL,
    `OtherPerfor` decimal(65,30) NULL,
    `Punishment` decimal(65,30) NULL,
    `Adjust` decimal(65,30) NULL,
    CONSTRAINT `PK_im_specialunit` PRIMARY KEY (`ID`)
) CHARACTER SET=utf8mb4;

CREATE TABLE `log_check` (
    `ID` int NOT NULL AUTO_INCREMENT,
    `AllotID` int NULL,
    `CreateTime` datetime(6) NULL,
    `Type` int NULL,
    `Level` int NULL,
    `Titile` longtext CHARACTER SET utf8mb4 NULL,
    `Message` longtext CHARACTER SET utf8mb4 NULL,
    CONSTRAINT `PK_log_check` PRIMARY KEY (`ID`)
) CHARACTER SET=utf8mb4;

CREATE TABLE `log_dbug` (
    `ID` int NOT NULL AUTO_INCREMENT,
    `AllotID` int NULL,
    `CreateTime` datetime(6) NULL,
    `Title` longtext CHARACTER SET utf8mb4 NULL,
    `Message` longtext CHARACTER SET utf8mb4 NULL,
    `Level` int NULL,
    CONSTRAINT `PK_log_dbug` PRIMARY KEY (`ID`)
) CHARACTER SET=utf8mb4;

CREATE TABLE `mod_dic` (
    `Id` int NOT NULL AUTO_INCREMENT,
    `HospitalId` int NULL,
    `Type` longtext CHARACTER SET utf8mb4 NULL,
    `Content` longtext CHARACTER SET utf8mb4 NULL,
    `ConfigId` int NULL,
    `Remark` longtext CHARACTER SET utf8mb4 NULL,
    CONSTRAINT `PK_mod_dic` PRIMARY KEY (`Id`)
) CHARACTER SET=utf8mb4;

CREATE TABLE `mod_extract` (
    `Id` int NOT NULL AUTO_INCREMENT,
    `HospitalId` int NULL,
    `EName` longtext CHARACTER SET utf8mb4 NULL,
    `ExecuteScript` longtext CHARACTER SET utf8mb4 NULL,
    `ExecuteType` int NULL,
    `SourceType` int NULL,
    `Description` longtext CHARACTER SET utf8mb4 NULL,
    `IsEnable` int NULL,
    CONSTRAINT `PK_mod_extract` PRIMARY KEY (`Id`)
) CHARACTER SET=utf8mb4;

CREATE TABLE `mod_item` (
    `Id` int NOT NULL AUTO_INCREMENT,
    `ModuleId` int NULL,
    `ItemName` longtext CHARACTER SET utf8mb4 NULL,
    `FactorValue1` decimal(65,30) NULL,
    `FactorValue2` decimal(65,30) NULL,
    `FactorValue3` decimal(65,30) NULL,
    `ExtractId` int NULL,
    `ConfigId` int NULL,
    `SelectionRange` longtext CHARACTER SET utf8mb4 NULL,
    `ReadOnly` int NULL,
    CONSTRAINT `PK_mod_item` PRIMARY KEY (`Id`)
) CHARACTER SET=utf8mb4;

CREATE TABLE `mod_module` (
    `Id` int NOT NULL AUTO_INCREMENT,
    `HospitalId` int NULL,
    `SheetType` int NULL,
    `ModuleName` longtext CHARACTER SET utf8mb4 NULL,
    `Description` longtext CHARACTER SET utf8mb4 NULL,
    `ExtractId` int NULL,
    `ConfigId` int NULL,
    `ReadOnly` int NULL,
    `IsGenerated` int NULL,
    CONSTRAINT `PK_mod_module` PRIMARY KEY (`Id`)
) CHARACTER SET=utf8mb4;

CREATE TABLE `mod_special` (
    `Id` int NOT NULL AUTO_INCREMENT,
    `HospitalId` int NULL,
    `Department` longtext CHARACTER SET utf8mb4 NULL,
    `Target` longtext CHARACTER SET utf8mb4 NULL,
    `TargetFactor` decimal(65,30) NULL,
    `AdjustFactor` decimal(65,30) NULL,
    `ExtractId` int NULL,
    `ConfigId` int NULL,
    CONSTRAINT `PK_mod_special` PRIMARY KEY (`Id`)
) CHARACTER SET=utf8mb4;

CREATE TABLE `per_againallot` (
    `ID` int NOT NULL AUTO_INCREMENT,
    `AllotID` int NULL,
    `CreateUser` int NULL,
    `CreateDateTime` datetime(6) NULL,
    `UploadDateTime` datetime(6) NULL,
    `Department` longtext CHARACTER SET utf8mb4 NULL,
    `Path` longtext CHARACTER SET utf8mb4 NULL,
    `States` int NULL,
    `Remark` longtext CHARACTER SET utf8mb4 NULL,
    CONSTRAINT `PK_per_againallot` PRIMARY KEY (`ID`)
) CHARACTER SET=utf8mb4;

CREATE TABLE `per_allot` (
    `ID` int NOT NULL AUTO_INCREMENT,
    `HospitalId` int NOT NULL,
    `CreateUser` int NULL,
    `CreateDate` datetime(6) NULL,
    `Year` int NOT NULL,
    `Month` int NOT NULL,
    `AllotFee` decimal(65,30) NULL,
    `Path` longtext CHARACTER SET utf8mb4 NULL,
    `UploadDate` datetime(6) NULL,
    `States` int NOT NULL,
    `Remark` longtext CHARACTER SET utf8mb4 NULL,
    `ExtractPath` longtext CHARACTER SET utf8mb4 NULL,
    `IsExtracting` int NULL,
    CONSTRAINT `PK_per_allot` PRIMARY KEY (`ID`)
) CHARACTER SET=utf8mb4;

CREATE TABLE `per_budget_amount` (
    `Id` int NOT NULL AUTO_INCREMENT,
    `HospitalId` int NOT NULL,
    `MainYear` int NOT NULL,
    `Year` int NOT NULL,
    `HospitalRevenue` decimal(65,30) NULL,
    `TotalLaborCost` decimal(65,30) NULL,
    `StaffSpendingFixed` decimal(65,30) NULL,
    `StaffSpendingBonus` decimal(65,30) NULL,
    `TotalMeritPay` decimal(65,30) NULL,
    `AmountOfStaff` decimal(65,30) NULL,
    `ThePerCapitaMerit` decimal(65,30) NULL,
    `TheIncrementCapita` decimal(65,30) NULL,
    `TheDrugIncome` decimal(65,30) NULL,
    `MaterialIncome` decimal(65,30) NULL,
    `TheCostInTotal` decimal(65,30) NULL,
    `DepreOfFixedAssets` decimal(65,30) NULL,
    `AmortOfIntangibleAssets` decimal(65,30) NULL,
    `MedicalRisk` decimal(65,30) NULL,
    `OtherExpenses` decimal(65,30) NULL,
    `BalanceOfPayments` decimal(65,30) NULL,
    `FiscalSubsidies` decimal(65,30) NULL,
    `TheTotalHospitalBalance` decimal(65,30) NULL,
    `CreateTime` datetime(6) NULL,
    `CreateUser` int NULL,
    CONSTRAINT `PK_per_budget_amount` PRIMARY KEY (`Id`)
) CHARACTER SET=utf8mb4;

CREATE TABLE `per_budget_ratio` (
    `Id` int NOT NULL AUTO_INCREMENT,
    `HospitalId` int NOT NULL,
    `MainYear` int NOT NULL,
    `Year` int NOT NULL,
    `HospitalRevenue` decimal(65,30) NULL,
    `TotalLaborCost` decimal(65,30) NULL,
    `StaffSpendingFixed` decimal(65,30) NULL,
    `StaffSpendingBonus` decimal(65,30) NULL,
    `MeritPayIncrement` decimal(65,30) NULL,
    `TotalMeritPay` decimal(65,30) NULL,
    `Amplification` decimal(65,30) NULL,
    `IncrementCapitaRatio` decimal(65,30) NULL,
    `TheDrugIncome` decimal(65,30) NULL,
    `TheDrugIncomeBudget` decimal(65,30) NULL,
    `MaterialIncome` decimal(65,30) NULL,
    `MaterialIncomeBudget` decimal(65,30) NULL,
    `TheCostInTotal` decimal(65,30) NULL,
    `DepreOfFixedAssets` decimal(65,30) NULL,
    `AmortOfIntangibleAssets` decimal(65,30) NULL,
    `MedicalRisk` decimal(65,30) NULL,
    `OtherExpenses` decimal(65,30) NULL,
    `BalanceOfPayments` decimal(65,30) NULL,
    `TheTotalHospitalBalance` decimal(65,30) NULL,
    `CreateTime` datetime(6) NULL,
    `CreateUser` int NULL,
    CONSTRAINT `PK_per_budget_ratio` PRIMARY KEY (`Id`)
) CHARACTER SET=utf8mb4;

CREATE TABLE `per_budget_result` (
    `Id` int NOT NULL AUTO_INCREMENT,
    `HospitalId` int NOT NULL,
    `Year` int NOT NULL,
    `Month` int NOT NULL,
    `Grant` decimal(65,30) NULL,
    `Adjust` decimal(65,30) NULL,
    `MedicalIncome` decimal(65,30) NULL,
    `PersonnelExpenditure` decimal(65,30) NULL,
    `TheNewPerformance` decimal(65,30) NULL,
    `MedicineProportion` decimal(65,30) NULL,
    `MaterialCosts` decimal(65,30) NULL,
    `TotalMedicine` decimal(65,30) NULL,
    `DepreOfFixedAssets` decimal(65,30) NULL,
    `OtherExpenses` decimal(65,30) NULL,
    `TheCostInTotal` decimal(65,30) NULL,
    `TheCostCombined` decimal(65,30) NULL,
    `PersonExpendRatio` decimal(65,30) NULL,
    `NewPerformanceRatio` decimal(65,30) NULL,
    `MedicinePropRatio` decimal(65,30) NULL,
    `MaterialCostsRatio` decimal(65,30) NULL,
    `TotalMedicineRatio` decimal(65,30) NULL,
    `DepreOfFixedAssetsRatio` decimal(65,30) NULL,
    `OtherExpensesRatio` decimal(65,30) NULL,
    `TheCostInTotalRatio` decimal(65,30) NULL,
    `TheCostCombinedRatio` decimal(65,30) NULL,
    `NoPerformanceExpenditure` decimal(65,30) NULL,
    `NoPerformanceExpenditureRatio` decimal(65,30) NULL,
    `States` int NOT NULL,
    `CreateDate` datetime(6) NULL,
    `CreateUser` int NULL,
    CONSTRAINT `PK_per_budget_result` PRIMARY KEY (`Id`)
) CHARACTER SET=utf8mb4;

CREATE TABLE `per_first` (
    `Id` int NOT NULL AUTO_INCREMENT,
    `HospitalId` int NULL,
    `CreateUser` int NULL,
    `CreateDate` datetime(6) NULL,
    `Path` longtext CHARACTER SET utf8mb4 NULL,
    `UploadDate` datetime(6) NULL,
    `Remark` longtext CHARACTER SET utf8mb4 NULL,
    CONSTRAINT `PK_per_first` PRIMARY KEY (`Id`)
) CHARACTER SET=utf8mb4;

CREATE TABLE `per_sheet` (
    `ID` int NOT NULL AUTO_INCREMENT,
    `AllotID` int NULL,
    `SheetName` longtext CHARACTER SET utf8mb4 NULL,
    `SheetType` int NULL,
    `Source` int NULL,
    CONSTRAINT `PK_per_sheet` PRIMARY KEY (`ID`)
) CHARACTER SET=utf8mb4;

CREATE TABLE `rep_group` (
    `Id` int NOT NULL AUTO_INCREMENT,
    `GroupId` int NULL,
    `ReportId` int NULL,
    `GroupName` longtext CHARACTER SET utf8mb4 NULL,
    CONSTRAINT `PK_rep_group` PRIMARY KEY (`Id`)
) CHARACTER SET=utf8mb4;

CREATE TABLE `rep_group_selection` (
    `Id` int NOT NULL AUTO_INCREMENT,
    `GroupId` int NULL,
    `SelectionId` int NULL,
    CONSTRAINT `PK_rep_group_selection` PRIMARY KEY (`Id`)
) CHARACTER SET=utf8mb4;

CREATE TABLE `rep_importconfig` (
    `ID` int NOT NULL AUTO_INCREMENT,
    `TableName` longtext CHARACTER SET utf8mb4 NULL,
    `ImportScript` longtext CHARACTER SET utf8mb4 NULL,
    `DeleteScript` longtext CHARACTER SET utf8mb4 NULL,
    `ConfigId` int NULL,
    `ScriptType` int NOT NULL,
    `TimeRange` longtext CHARACTER SET utf8mb4 NULL,
    `IsEnable` int NOT NULL,
    CONSTRAINT `PK_rep_importconfig` PRIMARY KEY (`ID`)
) CHARACTER SET=utf8mb4;

CREATE TABLE `rep_report` (
    `ID` int NOT NULL AUTO_INCREMENT,
    `ChartType` int NULL,
    `Sort` int NULL,
    `Content` longtext CHARACTER SET utf8mb4 NULL,
    `Title` longtext CHARACTER SET utf8mb4 NULL,
    `XTitle` longtext CHARACTER SET utf8mb4 NULL,
    `XUnit` longtext CHARACTER SET utf8mb4 NULL,
    `YTitle` longtext CHARACTER SET utf8mb4 NULL,
    `YUnit` longtext CHARACTER SET utf8mb4 NULL,
    `VTitle` longtext CHARACTER SET utf8mb4 NULL,
    `VUnit` longtext CHARACTER SET utf8mb4 NULL,
    `NTitle` longtext CHARACTER SET utf8mb4 NULL,
    `NUnit` longtext CHARACTER SET utf8mb4 NULL,
    `Formula` longtext CHARACTER SET utf8mb4 NULL,
    `DataType` int NULL,
    `FilterValue` decimal(65,30) NULL,
    CONSTRAINT `PK_rep_report` PRIMARY KEY (`ID`)
) CHARACTER SET=utf8mb4;

CREATE TABLE `rep_selection` (
    `ID` int NOT NULL AUTO_INCREMENT,
    `Title` longtext CHARACTER SET utf8mb4 NULL,
    `Sort` decimal(65,30) NULL,
    `Content` longtext CHARACTER SET utf8mb4 NULL,
    `Type` int NOT NULL,
    `InputName` longtext CHARACTER SET utf8mb4 NULL,
    `InputType` longtext CHARACTER SET utf8mb4 NULL,
    `Required` int NULL,
    `LoadType` int NOT NULL,
    `LoadParent` longtext CHARACTER SET utf8mb4 NULL,
    `DefaultType` int NULL,
    `DefaultValue` longtext CHARACTER SET utf8mb4 NULL,
    `Joint` longtext CHARACTER SET utf8mb4 NULL,
    `State` int NULL,
    `AddTitle` int NULL,
    CONSTRAINT `PK_rep_selection` PRIMARY KEY (`ID`)
) CHARACTER SET=utf8mb4;

CREATE TABLE `res_account` (
    `ID` int NOT NULL AUTO_INCREMENT,
    `AllotID` int NULL,
    `SheetID` int NULL,
    `UnitType` int NULL,
    `AccountingUnit` longtext CHARACTER SET utf8mb4 NULL,
    `Department` longtext CHARACTER SET utf8mb4 NULL,
    `IncludeAvgCalculate` longtext CHARACTER SET utf8mb4 NULL,
    `PermanentStaff` decimal(65,30) NULL,
    `ManagerNumber` decimal(65,30) NULL,
    `Number` decimal(65,30) NULL,
    `BasicFactor` decimal(65,30) NULL,
    `SlopeFactor` decimal(65,30) NULL,
    `MinimumReference` longtext CHARACTER SET utf8mb4 NULL,
    `MinimumFactor` decimal(65,30) NULL,
    `MinimumFee` decimal(65,30) NULL,
    `OtherPerfor1` decimal(65,30) NULL,
    `OtherPerfor2` decimal(65,30) NULL,
    `Extra` decimal(65,30) NULL,
    `ScoringAverage` decimal(65,30) NULL,
    `AdjustFactor` decimal(65,30) NULL,
    `Income` decimal(65,30) NULL,
    `PerforFee` decimal(65,30) NULL,
    `WorkloadFee` decimal(65,30) NULL,
    `PerforTotal` decimal(65,30) NULL,
    `Avg` decimal(65,30) NULL,
    `RealGiveFee` decimal(65,30) NULL,
    `Remark` longtext CHARACTER SET utf8mb4 NULL,
    `ChangeLog` longtext CHARACTER SET utf8mb4 NULL,
    CONSTRAINT `PK_res_account` PRIMARY KEY (`ID`)
) CHARACTER SET=utf8mb4;

CREATE TABLE `res_accountdoctor` (
    `ID` int NOT NULL AUTO_INCREMENT,
    `AllotID` int NULL,
    `SheetID` int NULL,
    `AccountingUnit` longtext CHARACTER SET utf8mb4 NULL,
    `Department` longtext CHARACTER SET utf8mb4 NULL,
    `ManagerNumber` int NULL,
    `Number` decimal(65,30) NULL,
    `BasicFactor` decimal(65,30) NULL,
    `SlopeFactor` decimal(65,30) NULL,
    `OtherPerfor1` decimal(65,30) NULL,
    `OtherPerfor2` decimal(65,30) NULL,
    `Extra` decimal(65,30) NULL,
    `ScoringAverage` decimal(65,30) NULL,
    `AdjustFactor` decimal(65,30) NULL,
    `Income` decimal(65,30) NULL,
    `PerforFee` decimal(65,30) NULL,
    `WorkloadFee` decimal(65,30) NULL,
    `PerforTotal` decimal(65,30) NULL,
    `Avg` decimal(65,30) NULL,
    `RealGiveFee` decimal(65,30) NULL,
    `ChangeLog` longtext CHARACTER SET utf8mb4 NULL,
    CONSTRAINT `PK_res_accountdoctor` PRIMARY KEY (`ID`)
) CHARACTER SET=utf8mb4;

CREATE TABLE `res_accountnurse` (
    `ID` int NOT NULL AUTO_INCREMENT,
    `AllotID` int NULL,
    `SheetID` int NULL,
    `AccountingUnit` longtext CHARACTER SET utf8mb4 NULL,
    `Department` longtext CHARACTER SET utf8mb4 NULL,
    `ManagerNumber` int NULL,
    `Number` decimal(65,30) NULL,
    `BasicFactor` decimal(65,30) NULL,
    `SlopeFactor` decimal(65,30) NULL,
    `OtherPerfor1` decimal(65,30) NULL,
    `OtherPerfor2` decimal(65,30) NULL,
    `Extra` decimal(65,30) NULL,
    `ScoringAverage` decimal(65,30) NULL,
    `AdjustFactor` decimal(65,30) NULL,
    `Income` decimal(65,30) NULL,
    `PerforFee` decimal(65,30) NULL,
    `WorkloadFee` decimal(65,30) NULL,
    `PerforTotal` decimal(65,30) NULL,
    `Avg` decimal(65,30) NULL,
    `RealGiveFee` decimal(65,30) NULL,
    CONSTRAINT `PK_res_accountnurse` PRIMARY KEY (`ID`)
) CHARACTER SET=utf8mb4;

CREATE TABLE `res_baiscnorm` (
    `ID` int NOT NULL AUTO_INCREMENT,
    `AllotID` int NULL,
    `SheetID` int NULL,
    `PositionName` longtext CHARACTER SET utf8mb4 NULL,
    `TotelValue` decimal(65,30) NULL,
    `AvgValue` decimal(65,30) NULL,
    `TotelNumber` decimal(65,30) NULL,
    CONSTRAINT `PK_res_baiscnorm` PRIMARY KEY (`ID`)
) CHARACTER SET=utf8mb4;

CREATE TABLE `res_compute` (
    `ID` int NOT NULL AUTO_INCREMENT,
    `AllotID` int NULL,
    `UnitType` longtext CHARACTER SET utf8mb4 NULL,
    `AccountingUnit` longtext CHARACTER SET utf8mb4 NULL,
    `AccountType` longtext CHARACTER SET utf8mb4 NULL,
    `EmployeeName` longtext CHARACTER SET utf8mb4 NULL,
    `FitPeople` longtext CHARACTER SET utf8mb4 NULL,
    `JobTitle` longtext CHARACTER SET utf8mb4 NULL,
    `JobNumber` longtext CHARACTER SET utf8mb4 NULL,
    `ScoreAverageRate` decimal(65,30) NULL,
    `Punishment` decimal(65,30) NULL,
    `OtherPerfor` decimal(65,30) NULL,
    `Number` decimal(65,30) NULL,
    `PerforTotal` decimal(65,30) NULL,
    `Avg` decimal(65,30) NULL,
    `Efficiency` decimal(65,30) NULL,
    `Scale` decimal(65,30) NULL,
    `Adjust` decimal(65,30) NULL,
    `Remark` longtext CHARACTER SET utf8mb4 NULL,
    `Grant` decimal(65,30) NULL,
    `ManagerNumber` decimal(65,30) NULL,
    `MedicalNumber` decimal(65,30) NULL,
    `PermanentStaff` decimal(65,30) NULL,
    `Attendance` decimal(65,30) NULL,
    `ShouldGiveFee` decimal(65,30) NULL,
    `PerforSumFee` decimal(65,30) NULL,
    `GiveFee` decimal(65,30) NULL,
    `RealGiveFee` decimal(65,30) NULL,
    `WorkTime` datetime(6) NULL,
    `PostCoefficient` decimal(65,30) NULL,
    `WorkYear` decimal(65,30) NULL,
    `BaiscNormValue` decimal(65,30) NULL,
    `ChangeLog` longtext CHARACTER SET utf8mb4 NULL,
    CONSTRAINT `PK_res_compute` PRIMARY KEY (`ID`)
) CHARACTER SET=utf8mb4;

CREATE TABLE `res_specialunit` (
    `ID` int NOT NULL AUTO_INCREMENT,
    `AllotID` int NULL,
    `AccountingUnit` longtext CHARACTER SET utf8mb4 NULL,
    `Department` longtext CHARACTER SET utf8mb4 NULL,
    `Number` decimal(65,30) NULL,
    `QuantitativeIndicators` longtext CHARACTER SET utf8mb4 NULL,
    `Quantity` decimal(65,30) NULL,
    `QuantitativeIndicatorsValue` decimal(65,30) NULL,
    `ScoringAverage` decimal(65,30) NULL,
    `OtherPerfor` decimal(65,30) NULL,
    `Punishment` decimal(65,30) NULL,
    `Adjust` decimal(65,30) NULL,
    `GiveFee` decimal(65,30) NULL,
    `RealGiveFee` decimal(65,30) NULL,
    `Avg` decimal(65,30) NULL,
    `ResultsTotalFee` decimal(65,30) NULL,
    CONSTRAINT `PK_res_specialunit` PRIMARY KEY (`ID`)
) CHARACTER SET=utf8mb4;

CREATE TABLE `sys_extract` (
    `ID` int NOT NULL AUTO_INCREMENT,
    `HospitalId` int NOT NULL,
    `SheetName` longtext CHARACTER SET utf8mb4 NULL,
    `ExecuteScript` longtext CHARACTER SET utf8mb4 NULL,
    `IsEnable` int NOT NULL,
    CONSTRAINT `PK_sys_extract` PRIMARY KEY (`ID`)
) CHARACTER SET=utf8mb4;

CREATE TABLE `sys_hospital` (
    `ID` int NOT NULL AUTO_INCREMENT,
    `HosName` longtext CHARACTER SET utf8mb4 NULL,
    `ShortName` longtext CHARACTER SET utf8mb4 NULL,
    `HosLevel` longtext CHARACTER SET utf8mb4 NULL,
    `HosType` longtext CHARACTER SET utf8mb4 NULL,
    `AreaCode` longtext CHARACTER SET utf8mb4 NULL,
    `States` int NULL,
    `CreateDate` datetime(6) NULL,
    `CreateUser` int NULL,
    `IsOpenDrugprop` int NULL,
    `IsOpenDirector` int NULL,
    `IsOpenIncome` int NULL,
    `IsOpenWorkYear` int NULL,
    CONSTRAINT `PK_sys_hospital` PRIMARY KEY (`ID`)
) CHARACTER SET=utf8mb4;

CREATE TABLE `sys_hospitalconfig` (
    `Id` int NOT NULL AUTO_INCREMENT,
    `HospitalId` int NULL,
    `DbSource` longtext CHARACTER SET utf8mb4 NULL,
    `DbName` longtext CHARACTER SET utf8mb4 NULL,
    `DbUser` longtext CHARACTER SET utf8mb4 NULL,
    `DbPassword` longtext CHARACTER SET utf8mb4 NULL,
    `DataBaseType` int NOT NULL,
    CONSTRAINT `PK_sys_hospitalconfig` PRIMARY KEY (`Id`)
) CHARACTER SET=utf8mb4;

CREATE TABLE `sys_menu` (
    `ID` int NOT NULL AUTO_INCREMENT,
    `ParentID` int NOT NULL,
    `MenuName` longtext CHARACTER SET utf8mb4 NULL,
    `MenuUrl` longtext CHARACTER SET utf8mb4 NULL,
    `Sort` int NULL,
    `States` int NULL,
    CONSTRAINT `PK_sys_menu` PRIMARY KEY (`ID`)
) CHARACTER SET=utf8mb4;

CREATE TABLE `sys_role` (
    `ID` int NOT NULL AUTO_INCREMENT,
    `RoleName` longtext CHARACTER SET utf8mb4 NULL,
    `Type` int NULL,
    `States` int NULL,
    `CreateDate` datetime(6) NULL,
    `CreateUser` int NULL,
    CONSTRAINT `PK_sys_role` PRIMARY KEY (`ID`)
) CHARACTER SET=utf8mb4;

CREATE TABLE `sys_role_menu` (
    `ID` int NOT NULL AUTO_INCREMENT,
    `RoleID` int NOT NULL,
    `MenuID` int NOT NULL,
    CONSTRAINT `PK_sys_role_menu` PRIMARY KEY (`ID`)
) CHARACTER SET=utf8mb4;

CREATE TABLE `sys_sms` (
    `ID` int NOT NULL AUTO_INCREMENT,
    CONSTRAINT `PK_sys_sms` PRIMARY KEY (`ID`)
) CHARACTER SET=utf8mb4;

CREATE TABLE `sys_task` (
    `ID` int NOT NULL AUTO_INCREMENT,
    CONSTRAINT `PK_sys_task` PRIMARY KEY (`ID`)
) CHARACTER SET=utf8mb4;

CREATE TABLE `sys_user` (
    `ID` int NOT NULL AUTO_INCREMENT,
    `Login` longtext CHARACTER SET utf8mb4 NULL,
    `Password` longtext CHARACTER SET utf8mb4 NULL,
    `RealName` longtext CHARACTER SET utf8mb4 NULL,
    `Mail` longtext CHARACTER SET utf8mb4 NULL,
    `Department` longtext CHARACTER SET utf8mb4 NULL,
    `States` int NULL,
    `CreateDate` datetime(6) NULL,
    `CreateUser` int NULL,
    CONSTRAINT `PK_sys_user` PRIMARY KEY (`ID`)
) CHARACTER SET=utf8mb4;

CREATE TABLE `sys_user_hospital` (
    `ID` int NOT NULL AUTO_INCREMENT,
    `UserID` int NULL,
    `HospitalID` int NULL,
    CONSTRAINT `PK_sys_user_hospital` PRIMARY KEY (`ID`)
) CHARACTER SET=utf8mb4;

CREATE TABLE `sys_user_role` (
    `ID` int NOT NULL AUTO_INCREMENT,
    `UserID` int NOT NULL,
    `RoleID` int NOT NULL,
    CONSTRAINT `PK_sys_user_role` PRIMARY KEY (`ID`)
) CHARACTER SET=utf8mb4;
