namespace Performance.EntityModels
{
    /// <summary>
    /// 核算单元（查询结果）
    /// </summary>
    public class AccountUnitEntity
    {
        public string SheetName { get; set; }
        public string AccountingUnit { get; set; }
        public string Department { get; set; }
        /// <summary>
        /// 1 医生组 2 护理组 3 医技组
        /// </summary>
        public int UnitType { get; set; }
    }
}
