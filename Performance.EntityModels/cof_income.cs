/*
 * Maps a row of cof_income: a decimal Value for a UnitName with a SheetNameKeyword string, under
 * an AllotID.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Performance.EntityModels
{
    [Table("cof_income")]
    public class cof_income
    {
        [Key]
        public int ID { get; set; }
        public int? AllotID { get; set; }
        public string SheetNameKeyword { get; set; }
        public string UnitName { get; set; }
        public decimal? Value { get; set; }
    }
}
