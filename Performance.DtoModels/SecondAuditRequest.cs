/*
 * Carries an audit decision for a second allocation: pass flag, remark and id.
 */
namespace Performance.DtoModels
{
    public class SecondAuditRequest
    {
        public int IsPass { get; set; }
        public string Remark { get; set; }
        public int SecondId { get; set; }
    }
}
