namespace Performance.Infrastructure.Helper
{
    /// <summary>
    /// 占位：引用方有 using Performance.Infrastructure.Helper，跨程序集的命名空间须至少包含一个类型
    /// </summary>
    internal static class HelperNamespace { }
}
