/*
 * Year and month plus an optional AllotID, which stays null when not set.
 */
namespace Performance.DtoModels
{
    public class AgainAllotResponse
    {
        /// <summary>
        /// 二次绩效ID（请求中的 AgainAllotID）
        /// </summary>
        public int ID { get; set; }
        public int? AllotID { get; set; }
        public int Month { get; set; }
        public int Year { get; set; }
    }
}
