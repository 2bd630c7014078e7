namespace Performance.DtoModels
{
    /// <summary>
    /// Sheet 中读出的一行数据
    /// </summary>
    public interface IPerData
    {
    }
}
