namespace Performance.Services
{
    /// <summary>
    /// 自动注入标记，AddPerformanceService 注册所有实现类
    /// </summary>
    public interface IAutoInjection
    {
    }
}
